/*
 * Keeps a lazily created singleton list of targets and samples it for candidates. GetTargets draws
 * inMaxTargetsSearched random indices, with repeats possible, and keeps targets that are active,
 * not on the ignored team, inside the cone and not already chosen. It stops once
 * inMaxTargetsReturned are found.
 */
using UnityEngine;
using System.Collections.Generic;

public class NoFPSTargets : MonoBehaviour
{
    static NoFPSTargets sInstance;

    List<NoFPSTarget> mTargets;
    List<int> mPossibleTargetIds;


    void Awake()
    {
        mTargets = new List<NoFPSTarget>();
        mPossibleTargetIds = new List<int>();
    }

    public void AddTarget(NoFPSTarget inTarget)
    {
        mTargets.Add(inTarget);
    }

    public static NoFPSTargets Instance()
    {
        if (sInstance == null)
        {
            // AddComponent runs Awake at once, so the lists exist before a target's AddTarget call
            // uses them.
            GameObject lObj = new GameObject("NoFPSTargets");
            sInstance = lObj.AddComponent<NoFPSTargets>();
        }

        return sInstance;
    }

    public void GetTargets(Vector3 inPos, Vector3 inAimDir, float inConeOfVisionAngle, int inIgnoreTeamId, ref List<NoFPSTarget> inTargets, uint inMaxTargetsReturned, uint inMaxTargetsSearched)
    {
        // A zero limit returns early without clearing inTargets, so the caller's previous contents
        // remain.
        if (inMaxTargetsReturned == 0 || inMaxTargetsSearched == 0)
        {
            return;
        }

        inTargets.Clear();

        mPossibleTargetIds.Clear();
        if (mTargets.Count == 0)
        {
            return;
        }

        // Indices are drawn with replacement: with 3 targets and 5 draws, some targets repeat and
        // some may never be tested.
        for (int i=0; i<inMaxTargetsSearched; i++)
        {
            mPossibleTargetIds.Add(UnityEngine.Random.Range(0, mTargets.Count));
        }

        int lReturnedTargetCount = 0;
        int lCurrentIndex = 0;
        for (int i=0; i<mPossibleTargetIds.Count; i++)
        {
            lCurrentIndex = mPossibleTargetIds[i];

            // Vector3.Angle is in degrees and measured from the aim direction, so a value of 30
            // accepts targets within 30 degrees of it; the Contains check drops repeated draws.
            if (!inTargets.Contains(mTargets[lCurrentIndex]) &&
                mTargets[lCurrentIndex].isActive &&
                mTargets[lCurrentIndex].mTeamId != inIgnoreTeamId &&
                Vector3.Angle(inAimDir, Vector3.Normalize(mTargets[lCurrentIndex].transform.position - inPos)) < inConeOfVisionAngle)
            {
                inTargets.Add(mTargets[lCurrentIndex]);
                lReturnedTargetCount++;
                if (lReturnedTargetCount == inMaxTargetsReturned)
                {
                    break;
                }
            }
        }            
    }

    void OnDestroy()
    {
        // Clearing the static lets Instance create a fresh registry after this one is destroyed.
        sInstance = null;
    }
}
