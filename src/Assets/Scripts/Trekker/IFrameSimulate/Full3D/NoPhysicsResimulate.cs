/*
 * Runs physics forward by a set number of fixed steps in a short burst and then restores normal
 * time. Resimulate raises Time.timeScale and sets captureFramerate, then a coroutine counts
 * WaitForFixedUpdate yields up to the requested count, restores time, raises HandleEnd and drops
 * the one-shot end callbacks. A single shared instance lives on a DontDestroyOnLoad object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NoPhysicsResimulate : MonoBehaviour
{
    public delegate void OnAction();
    public event OnAction HandleStart;
    public event OnAction HandleEnd;
    
    private static NoPhysicsResimulate sInstance;

    private bool mIsRunning;
    private float mStartTimeScale;
    private int mCount;
    private int mMaxCount;
    private List<OnAction> mEndDelegates;
    private WaitForFixedUpdate mWait;

    /// <summary>
    /// Creates the holder object on first use; AddComponent on an active object runs Awake at once,
    /// so the list and wait object exist before Resimulate is called.
    /// </summary>
    public static NoPhysicsResimulate Instance()
    {
        if (sInstance == null)
        {
            GameObject go = new GameObject("NoTimeUtil");
            DontDestroyOnLoad(go);
            sInstance = go.AddComponent<NoPhysicsResimulate>();
        }
        
        return sInstance;
    }

    void Awake()
    {
        mEndDelegates = new List<OnAction>();
        mWait = new WaitForFixedUpdate();
    }

    IEnumerator FixedUpdateCount()
    {
        mCount = 0;
        mIsRunning = true;
        if (HandleStart != null)
        {
            HandleStart();
        }
        while (mCount < mMaxCount)
        {
            yield return mWait;
            mCount++;
        }
        // Restoring time before HandleEnd means end listeners already run at normal speed.
        Time.captureFramerate = 0;
        Time.timeScale = mStartTimeScale;
        if (HandleEnd != null)
        {
            HandleEnd();
        }
        // Callbacks passed to Resimulate are unsubscribed after one use; handlers added directly
        // to HandleEnd stay subscribed.
        for (int i = 0; i < mEndDelegates.Count; i++)
        {
            HandleEnd -= mEndDelegates[i];
        }
        mEndDelegates.Clear();
        mIsRunning = false;
    }

    public void Resimulate(int inCount, OnAction inEnd = null)
    {
        // A call made while a run is in progress is ignored, including its inEnd callback.
        if (mIsRunning) { return; }

        mStartTimeScale = Time.timeScale;
        Time.captureFramerate = 1;
        // timeScale = inCount × fixedDeltaTime; with fixedDeltaTime 0.02 and inCount 50 this is
        // 1.0, and with captureFramerate at 1 a frame requests timeScale seconds of game time,
        // i.e. inCount fixed steps' worth.
        Time.timeScale = (float)inCount / (1 / Time.fixedDeltaTime);
        mMaxCount = inCount;
        if (inEnd != null)
        {
            mEndDelegates.Add(inEnd);
            HandleEnd += inEnd;
        }
        StartCoroutine(FixedUpdateCount());
    }

}
