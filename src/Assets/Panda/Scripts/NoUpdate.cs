using System;
using System.Collections.Generic;

/// <summary>
/// This is a class that allows you to choose an update interval for a callback. Example
/// I want to update my spawner class every 5 seconds (fairly low priority), instead
/// of creating an Update() method just for this, I can sign this callback up
/// to NoUpdate and this class will update my callback at around the proper time.
/// </summary>
public class NoUpdate : UnityEngine.MonoBehaviour
{
    public delegate void OnAction();

    static NoUpdate sInstance;

    public class Updater
    {
        public float mInterval = 0.5f;
        public List<OnAction> mActions;
        public int mIndex;
        public float mUpdateAccumulator;

        public Updater()
        {
            mActions = new List<OnAction>();
        }
    }

    List<Updater> mUpdaters;

    void Awake()
    {
        mUpdaters = new List<Updater>();
    }

    public void AddUpdate(float inInterval, OnAction inCallback)
    {
        bool isFound = false;

        for (int i = 0; i < mUpdaters.Count; i++)
        {
            if (mUpdaters[i].mInterval == inInterval)
            {
                isFound = true;
                mUpdaters[i].mActions.Add(inCallback);
            }
        }

        if (!isFound)
        {
            Updater theUpdate = new Updater();
            theUpdate.mInterval = inInterval;
            theUpdate.mActions.Add(inCallback);
            mUpdaters.Add(theUpdate);
        }
    }

    public static NoUpdate Instance()
    {
        if (sInstance == null)
        {
            UnityEngine.GameObject go = new UnityEngine.GameObject("NoUpdate");
            sInstance = go.AddComponent<NoUpdate>();
        }
        return sInstance;
    }

    public void RemoveUpdate(float inInterval, OnAction inCallback)
    {
        bool removedSpecific = false;
        // Remove it from versions
        for (int i = 0; i < mUpdaters.Count; i++)
        {
            if (mUpdaters[i].mInterval == inInterval
                && mUpdaters[i].mActions.Contains(inCallback))
            {
                removedSpecific = true;
                mUpdaters[i].mActions.Remove(inCallback);
                break;
            }
        }

        // If removed already, done
        if (removedSpecific)
        {
            return;
        }

        // Else the interval didn't match, just find it and kill it
        for (int i = 0; i < mUpdaters.Count; i++)
        {
            if (mUpdaters[i].mActions.Contains(inCallback))
            {
                mUpdaters[i].mActions.Remove(inCallback);
                break;
            }
        }
    }

    void Update()
    {
        {
            float updatesPerSecond;
            float updatesDelta;
            int updatesToDo;
            for (int i = 0; i < mUpdaters.Count; i++)
            {
                updatesPerSecond = mUpdaters[i].mActions.Count / mUpdaters[i].mInterval;
                updatesDelta = updatesPerSecond * UnityEngine.Time.deltaTime;

                mUpdaters[i].mUpdateAccumulator = UnityEngine.Mathf.Min(mUpdaters[i].mUpdateAccumulator + updatesDelta,
                                                      mUpdaters[i].mActions.Count);
                updatesToDo = (int)mUpdaters[i].mUpdateAccumulator;

                for (int j = 0; j < updatesToDo; j++)
                {
                    mUpdaters[i].mIndex = (mUpdaters[i].mIndex + 1) % mUpdaters[i].mActions.Count;
                    mUpdaters[i].mActions[mUpdaters[i].mIndex]();
                }

                mUpdaters[i].mUpdateAccumulator -= updatesToDo;
            }
        }
    }
}
