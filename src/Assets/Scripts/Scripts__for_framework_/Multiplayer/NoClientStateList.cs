/*
 * Keeps a history of State objects for a networked behaviour, with subclasses supplying the
 * concrete states through the virtual hooks. On a client, GetState records a new state under a
 * rising id and writes it into a fixed ring buffer whose every fill triggers BufferFull; elsewhere
 * it moves the oldest active state into the inactive pool. mActiveStates is kept oldest first, and
 * id lookups, counting and pruning all rely on that order. Awake must run before any other call,
 * since it creates the lists.
 */
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.Networking;

public class NoClientStateList : NetworkBehaviour
{
    public class State
    {
        /// <summary>
        /// -1 until ActivateState assigns a real id.
        /// </summary>
        public int mId = -1;
    }

    private int mBufferIndex;
    /// <summary>
    /// Incremented only on clients, once per GetState, so ids of recorded states rise by one each
    /// call.
    /// </summary>
    private int mIdCounter;

    private List<State> mActiveStates;
    private List<State> mInactiveStates;

    private State[] mStateBuffer;

    /// <summary>
    /// With 5 slots, BufferFull fires on every fifth client GetState.
    /// </summary>
    private int mBufferSize = 5;


    protected virtual void Awake()
    {
        mActiveStates   = new List<State>();
        mInactiveStates = new List<State>();

        mStateBuffer    = new State[mBufferSize];

        // The subclass's pre-built states seed the pool that GetInactiveState draws from.
        mInactiveStates.AddRange(GetCustomInactiveStates());
    }

    protected void ActivateState(State inState, int inId)
    {
        inState.mId = inId;
        mActiveStates.Add(inState);
    }

    protected virtual void BufferFull(State[] inStates)
    {

    }

    protected virtual State GetCurrentCustomState()
    {
        return null;
    }

    /// <summary>
    /// Takes the front of the inactive pool; if that is empty or yields null, it reuses the oldest
    /// active state instead. At least one of the lists must hold a state, or indexing
    /// mActiveStates[0] throws.
    /// </summary>
    protected State GetInactiveState()
    {
        State state = null;

        if (mInactiveStates.Count > 0)
        {
            state = mInactiveStates[0];
            mInactiveStates.RemoveAt(0);
        }

        if (state == null)
        {
            state = mActiveStates[0];
            mActiveStates.RemoveAt(0);
        }

        return state;
    }

    protected virtual State[] GetCustomInactiveStates()
    {
        return null;
    }

    protected State GetState()
    {
        State state = null;

        if (isClient)
        {
            // Create a new state
            state = GetCurrentCustomState();
            ActivateState(state, mIdCounter);
        }
        else
        {
            // Use an old state
            if (mActiveStates.Count > 0)
            {
                state = mActiveStates[0];
                mActiveStates.RemoveAt(0);

                mInactiveStates.Add(state);
            }
        }

        if (isClient)
        {
            // Ring buffer: with ids 0..4 recorded, BufferFull receives them all and index 0 is
            // then overwritten by id 5.
            mStateBuffer[mBufferIndex] = state;
            mBufferIndex++;
            if (mBufferIndex == mBufferSize)
            {
                BufferFull(mStateBuffer);
                mBufferIndex = 0;
            }

            mIdCounter++;
        }

        return state;
    }

    /// <summary>
    /// Returns the active state with that id, otherwise the oldest active one, and calls GetState
    /// only when none are active.
    /// </summary>
    protected State GetState(int inId)
    {
        for (int i = 0; i < mActiveStates.Count; i++)
        {
            if (mActiveStates[i].mId == inId)
                return mActiveStates[i];
        }

        if (mActiveStates.Count > 0)
            return mActiveStates[0];

        return GetState();
    }

    /// <summary>
    /// Counts the states from the matching id to the newest: for ids [3,4,5,6] and start 5, the
    /// index is 2 and the result is 2. An unknown id gives 0.
    /// </summary>
    protected int GetStateCount(int inStartId)
    {
        int start = -1;
        for (int i = 0; i < mActiveStates.Count; i++)
        {
            if (mActiveStates[i].mId == inStartId)
            {
                start = i;
                break;
            }
        }

        if (start == -1)
            return 0;

        return mActiveStates.Count - start;
    }

    /// <summary>
    /// Drops every state older than the matching id; these are not returned to the inactive pool.
    /// Nothing changes if the id is absent.
    /// </summary>
    protected void RemoveOldStates(int inCurrentStateId)
    {
        for (int i = 0; i < mActiveStates.Count; i++)
        {
            if (mActiveStates[i].mId == inCurrentStateId)
            {
                mActiveStates.RemoveRange(0, i);
                break;
            }
        }
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        // Returning false reports that nothing was written.
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        
    }
}
