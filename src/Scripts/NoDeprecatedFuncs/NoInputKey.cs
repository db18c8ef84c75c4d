/*
 * Keeps a single scene object that holds a list of key bindings, each pairing a KeyCode and a
 * press phase (down, hold or up) with a callback, and polls Unity's Input every frame to fire the
 * matching callbacks. Instance() creates the object on demand, and Awake registers it as the
 * shared instance and creates the list. RemoveEvent only flags entries. The flagged entries are
 * removed at the start of the next Update, before any callbacks run.
 */
using System.Collections.Generic;
using UnityEngine;

public class NoInputKey : MonoBehaviour
{
    public delegate void OnKey();
    
    public enum Type
    {
        kDown,
        kHold,
        kUp
    };
    
    private static NoInputKey sInstance = null;

    // To prevent issues when force removing an event while in the middle of iterating through the list of events
    private bool mIsEventMarkedDead = false;

    private List<NoInputKeyEvent> mEvents;

    
    /// <summary>
    /// Lazily creates a GameObject carrying this component. AddComponent runs Awake immediately, so
    /// sInstance and mEvents are already set when this returns.
    /// </summary>
    public static NoInputKey Instance()
    {
        if(sInstance == null)
        {
            GameObject o = new GameObject("NoInputKey");
            sInstance = o.AddComponent<NoInputKey>();
        }
        return sInstance;
    }

    void Awake()
    {
        // Overwrites the static unconditionally, so a second NoInputKey placed in a scene replaces
        // the earlier one as Instance().
        sInstance = this;
        mEvents = new List<NoInputKeyEvent>();
    }

    /// <summary>
    /// Listen for the key input type.
    /// </summary>
    public void AddEvent(KeyCode inKeyCode, Type inType, OnKey inDelegate)
    {
        mEvents.Add(new NoInputKeyEvent(inKeyCode, inType, inDelegate));
    }

    void OnDestroy()
    {
        RemoveAllEvents();
        if(sInstance == this) {
            sInstance = null;
        }
    }

    public void RemoveAllEvents()
    {
        mEvents.Clear();
    }
    
    /// <summary>
    /// Stop listening for the key input type.
    /// </summary>
    public void RemoveEvent(KeyCode inKeyCode, Type inType, OnKey inDelegate)
    {
        // Flags every matching entry rather than only the first, so the same binding added twice
        // is fully stopped. Delegates are compared by target and method.
        for(int i = mEvents.Count - 1; i >= 0; i--)
        {
            if(mEvents[i].mKeyCode == inKeyCode
            && mEvents[i].mType == inType
            && mEvents[i].mDelegate == inDelegate)
            {
                mIsEventMarkedDead = true;
                // The entry stays in the list until the next Update, but UpdateEvents already
                // skips it. It therefore stops firing at once, even when removed from inside
                // another callback in the same pass.
                mEvents[i].mIsDead = true;
            }
        }
    }

    void UpdateEvents(Type inType)
    {
        // Count is read on each pass, so a binding added by a callback during this loop can still
        // be checked in the same pass.
        for(int i = 0; i < mEvents.Count; i++)
        {
            if(!mEvents[i].mIsDead && mEvents[i].mType == inType)
            {
                switch(mEvents[i].mType)
                {
                    case Type.kDown:
                        if(Input.GetKeyDown(mEvents[i].mKeyCode))  mEvents[i].mDelegate();
                        break;
                    case Type.kHold:
                        if(Input.GetKey(mEvents[i].mKeyCode))      mEvents[i].mDelegate();
                        break;
                    case Type.kUp:
                        if(Input.GetKeyUp(mEvents[i].mKeyCode))    mEvents[i].mDelegate();
                        break;
                }
            }
        }
    }

    void Update()
    {
        // Removal runs here, outside any callback loop, and walks backwards so RemoveAt does not
        // shift entries that are still to be visited.
        if(mIsEventMarkedDead)
        {
            for(int i = mEvents.Count - 1; i >= 0; i--)
            {
                if(mEvents[i].mIsDead)
                {
                    mEvents.RemoveAt(i);
                }
            }
            mIsEventMarkedDead = false;
        }

        // Order is important here

        UpdateEvents(Type.kDown);
        // Each phase gets its own pass over the list, so all down callbacks for a frame run before
        // any hold callbacks, and those run before any up callbacks.
        UpdateEvents(Type.kHold);
        UpdateEvents(Type.kUp);
    }
}

[System.Serializable]
class NoInputKeyEvent
{
    public bool mIsDead = false;
    public KeyCode mKeyCode;
    public NoInputKey.Type mType;
    public NoInputKey.OnKey mDelegate;

    public NoInputKeyEvent(KeyCode inKeyCode, NoInputKey.Type inType, NoInputKey.OnKey inDelegate)
    {
        mKeyCode = inKeyCode;
        mType = inType;
        mDelegate = inDelegate;
    }
}
