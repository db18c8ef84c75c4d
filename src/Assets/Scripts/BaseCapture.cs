/*
 * Turns soldier presence near a base into a tug-of-war between team 0 and team 1. Capture start
 * and stop events keep per-team head counts. Each frame, Update shifts strength toward the team
 * with more soldiers present. When one team reaches full strength and the other reaches none, it
 * fires a team change through Base and asks Game to check for game over. Start sizes a trigger
 * collider to the spawn radius and gives the current owner full strength.
 */
using UnityEngine;
using System.Collections.Generic;

public class BaseCapture : MonoBehaviour
{
    public  GameObject      mFlag0;
    public  GameObject      mFlag1;

    Base                    mBase;
    int                     mTeam0Count = 0;
    int                     mTeam1Count = 0;
    List<int>               mSoldierIds;
    /// <summary>
    /// Clamped to 0..1. Raising one team's strength lowers the other's by the same delta.
    /// </summary>
    float                   mTeam0Strength;                             // 0 to 1.  Either team fully sets the other team
    float                   mTeam1Strength;
    /// <summary>
    /// Awake turns this into a rate of 0.1 strength per second per soldier of lead, so a
    /// one-soldier lead takes 0 to 1 in 10 s and a two-soldier lead takes 5 s.
    /// </summary>
    float                   mCaptureSpeed   = 10f;                      // seconds to full strength

    void Awake()
	{
        mBase = GetComponent<Base>();

        mSoldierIds = new List<int>();

        mCaptureSpeed = 1f/mCaptureSpeed;

        mBase.HandleCaptureStart += OnCaptureStart;
        mBase.HandleCaptureStop += OnCaptureStop;
	}

    void Start()
    {
        // automatically configure sphere collider

        float   r = 0f;
        mBase.RequestRadius(ref r);

        // Trigger collider is added at runtime and sized to the spawn radius.
        SphereCollider  col = gameObject.AddComponent<SphereCollider>();
        col.isTrigger   = true;
        col.radius      = r;
       
        // handle first frame

        int     team = -1;
        // A neutral base (-1) leaves both strengths at 0, so the first team to reach 1 takes it.
        mBase.RequestTeamId(ref team);

        if ( team == 0 )
            mTeam0Strength = 1f;
        else if ( team == 1 )
            mTeam1Strength = 1f;
    }

    void                        OnCaptureStart                         ( int inSoldierId, int inTeamId )
    {
        if ( inTeamId == 0 )
            mTeam0Count++;
        else if ( inTeamId == 1 )
            mTeam1Count++;

        // No duplicate check, so a soldier started twice sits in the list twice and needs two
        // stops.
        mSoldierIds.Add(inSoldierId);
    }

    void                        OnCaptureStop                          ( int inSoldierId, int inTeamId )
    {
        // A stop for an id never started changes nothing. Only the first matching entry is
        // removed.
        for ( int i = 0; i < mSoldierIds.Count; i++ )
        {
            if ( mSoldierIds[i] == inSoldierId )
            {
                if ( inTeamId == 0 )
                    mTeam0Count--;
                else if ( inTeamId == 1 )
                    mTeam1Count--;

                mSoldierIds.RemoveAt(i);
                break;
            }
        }
    }

    void                        Update                                  ()
    {
        int     total = mTeam0Count+mTeam1Count;
        // With nobody present, strengths freeze where they are.
        if ( total == 0 )
            return;
        float   team_capture_delta = 0f;
        if ( mTeam0Count > mTeam1Count )
        {
            // Example: 3 vs 1 at 60 fps gives 2 × 0.1 × 0.0167 ≈ 0.0033 per frame.
            team_capture_delta = (mTeam0Count-mTeam1Count)*mCaptureSpeed*Time.deltaTime;
            mTeam0Strength = Mathf.Clamp(mTeam0Strength+team_capture_delta,0f,1f);
            mTeam1Strength = Mathf.Clamp(mTeam1Strength-team_capture_delta,0f,1f);
        }
        else if ( mTeam1Count > mTeam0Count )
        {
            team_capture_delta = (mTeam1Count-mTeam0Count)*mCaptureSpeed*Time.deltaTime;
            mTeam0Strength = Mathf.Clamp(mTeam0Strength-team_capture_delta,0f,1f);
            mTeam1Strength = Mathf.Clamp(mTeam1Strength+team_capture_delta,0f,1f);
        }

        int     team_id = 0;
        mBase.RequestTeamId(ref team_id);

        // Exact comparisons work because Clamp returns exactly 0 or 1 at the bounds. The team_id
        // check stops the change from firing again every frame.
        if ( mTeam0Strength == 1f && mTeam1Strength == 0f && team_id != 0 )
        {
            mBase.FireChangeTeamId(0);
            Game.sInstance.FireGameOverCheck();
        }
        else if ( mTeam1Strength == 1f && mTeam0Strength == 0f && team_id != 1 )
        {
            mBase.FireChangeTeamId(1);
            Game.sInstance.FireGameOverCheck();
        }
        
        // Each flag is reset to the base position, then lifted by up to 3 units in proportion to
        // its team's strength.
        mFlag0.transform.position   = mFlag0.transform.parent.position;
        mFlag0.transform.Translate(0f,(mTeam0Strength)*3f,0f);
        mFlag1.transform.position   = mFlag0.transform.parent.position;
        mFlag1.transform.Translate(0f,(mTeam1Strength)*3f,0f);
    }   
}
