/*
 * Models one spline control point as a root transform with two handle transforms, all created
 * under a Point object parented to the spline. UpdateMovement is meant to be polled: it compares
 * each transform's local position and rotation with cached last-seen values and raises a changed
 * flag when any differ. While handles are locked it keeps both handles on one line through the
 * root, on opposite sides, each at its own stored distance. LockHandles snapshots those distances
 * and the direction, and isChanged clears the flag when read.
 */
using UnityEngine;
using System;



[System.Serializable]
public class NoSplinePoint
{
    #region Public Vars

    public Transform mRoot;
    public Transform mHandle0;
    public Transform mHandle1;
    public int mLineSteps;
    #endregion //Public Vars

    #region Priv Vars

    bool mIsChanged = false;

    #endregion //Priv Vars

    #region Serialized Vars

    [SerializeField]
    bool mIsHandlesLocked = false;

    [SerializeField]
    float mHandle0LockDis;

    [SerializeField]
    float mHandle1LockDis;
    
    [SerializeField]
    Vector3 mLockVector;

    #endregion //Serialized Vars

    #region Functions

    /// <summary>
    /// Handle0 is placed inHandleDis behind the root along its rotated forward axis and Handle1 the
    /// same distance ahead; e.g. position (0,0,0), identity rotation and the default 2.5 give
    /// handles at z = -2.5 and z = 2.5.
    /// </summary>
    public NoSplinePoint(NoSpline inSpline,Vector3 inPos,Quaternion inRot,float inHandleDis = 2.5f,int inLineSteps = 10)
    {
        GameObject obj = new GameObject("Point");

        obj.transform.parent = inSpline.transform;

        mRoot = new GameObject("Root").transform;
        mHandle0 = new GameObject("Handle0").transform;
        mHandle1 = new GameObject("Handle1").transform;

        mRoot.transform.parent = obj.transform;
        mHandle0.transform.parent = obj.transform;
        mHandle1.transform.parent = obj.transform;

        mRoot.position = inPos;
        mRoot.rotation = inRot;

        mHandle0.position = inPos + inRot * Vector3.forward * -inHandleDis;
        mHandle1.position = inPos + inRot * Vector3.forward * inHandleDis;

        mLineSteps = inLineSteps;

        // Locking at once records the handle distances and the root-to-Handle0 direction that
        // UpdateMovement relies on.
        LockHandles();
    }

    /// <summary>
    /// Measures each handle's distance from the root and the unit direction towards Handle0, then
    /// re-places Handle0 along that direction and Handle1 opposite it. The last-local caches are
    /// refreshed so UpdateMovement does not read this repositioning as an edit.
    /// </summary>
    public void LockHandles()
    {
        mIsHandlesLocked = true;
        mHandle0LockDis = Vector3.Distance(mHandle0.position,mRoot.position);
        mHandle1LockDis = Vector3.Distance(mHandle1.position, mRoot.position);
        mLockVector = Vector3.Normalize(mHandle0.position - mRoot.position);
        mHandle0.position = mRoot.position + (mLockVector * mHandle0LockDis);
        mHandle0LastLocalPos = mHandle0.localPosition;
        mHandle1.position = mRoot.position + (-mLockVector * mHandle1LockDis);
        mHandle1LastLocalPos = mHandle1.localPosition;
    }

    public void UnlockHandles()
    {
        // Only clears the flag; UpdateMovement still re-measures handle distances on edits, but
        // the lock direction is left as it was until LockHandles recomputes it.
        mIsHandlesLocked = false;
    }

    /// <summary>
    /// For the end point the root looks along the direction from Handle0 through the root;
    /// otherwise it looks at Handle1. Passing mRoot.up keeps the current roll.
    /// </summary>
    public void UpdateForward(bool inIsEnd)
    {
        if(inIsEnd)
        {
            mRoot.LookAt(mRoot.position + Vector3.Normalize(mRoot.position - mHandle0.position), mRoot.up);
        }

        else
        {
            mRoot.LookAt(mHandle1.position, mRoot.up);
        }
    }

    public void UpdateMovement()
    {
        // The first call only seeds the caches from the current transforms, so nothing is compared
        // against default zero values and no change is reported.
        if(mIsInitialLocalInfoSet == false)
        {
            mIsInitialLocalInfoSet = true;
            mRootLastLocalRotation = mRoot.localRotation;
            mRootLastLocalPos = mRoot.localPosition;
            mHandle0LastLocalPos = mHandle0.localPosition;
            mHandle1LastLocalPos = mHandle1.localPosition;
        }

        if (mRoot.localPosition != mRootLastLocalPos)
        {
            mIsChanged = true;
            // Locked handles are re-placed from the stored direction and distances, so they follow
            // the root without turning with it. Their caches are not refreshed here, so the
            // Handle0 check below also fires on this call and recomputes the same distance and
            // direction.
            if (mIsHandlesLocked)
            {
                mHandle0.position = mRoot.position + (mLockVector * mHandle0LockDis);
                mHandle1.position = mRoot.position + (mLockVector * -mHandle1LockDis);
            }

            else
            {
                // Unlocked handles are shifted by the root's local delta to keep their offsets;
                // e.g. root (0,0,0) to (1,0,0) moves a handle at (0,0,2.5) to (1,0,2.5). The
                // caches are refreshed so the handle checks below skip it.
                mHandle0.localPosition += (mRoot.localPosition - mRootLastLocalPos);
                mHandle1.localPosition += (mRoot.localPosition - mRootLastLocalPos);
                mHandle0LastLocalPos = mHandle0.localPosition;
                mHandle1LastLocalPos = mHandle1.localPosition;
            }
            mRootLastLocalPos = mRoot.localPosition;
        }

        // A rotation change only raises the flag; handles are not rotated with the root.
        if (mRoot.localRotation != mRootLastLocalRotation)
        {
            mIsChanged = true;
            mRootLastLocalRotation = mRoot.localRotation;
        }

        if (mHandle0.localPosition != mHandle0LastLocalPos)
        {
            mIsChanged = true;
            mHandle0LockDis = Vector3.Distance(mHandle0.position, mRoot.position);
            mHandle0LastLocalPos = mHandle0.localPosition;

            // Handle1 is mirrored to the opposite side at its own distance, and its cache is
            // refreshed, so the Handle1 check below does not fire. If both handles were moved in
            // the same call, Handle0's edit wins.
            if(mIsHandlesLocked)
            {
                mLockVector = Vector3.Normalize(mHandle0.position - mRoot.position);
                mHandle1.position = mRoot.position + (-mLockVector * mHandle1LockDis);
                mHandle1LastLocalPos = mHandle1.localPosition;
            }
        }

        if(mHandle1.localPosition != mHandle1LastLocalPos)
        {
            mIsChanged = true;
            mHandle1LockDis = Vector3.Distance(mHandle1.position, mRoot.position);
            mHandle1LastLocalPos = mHandle1.localPosition;

            if(mIsHandlesLocked)
            {
                // The direction is taken from Handle1 towards the root so that it still points to
                // Handle0's side, as LockHandles expects.
                mLockVector = Vector3.Normalize(mRoot.position - mHandle1.position);
                mHandle0.position = mRoot.position + (mLockVector * mHandle0LockDis);
                mHandle0LastLocalPos = mHandle0.localPosition;
            }
        }
    }

    //Initial Information About The Transforms
    bool mIsInitialLocalInfoSet = false;
    /// <summary>
    /// Last-seen local values compared by UpdateMovement; any code that moves a transform without
    /// refreshing the matching cache will have that move read as an edit.
    /// </summary>
    Quaternion mRootLastLocalRotation;
    Vector3 mRootLastLocalPos;
    Vector3 mHandle0LastLocalPos;
    Vector3 mHandle1LastLocalPos;

    #endregion Functions

    #region Accessors

    /// <summary>
    /// Reading consumes the flag, so it returns true at most once per change and then false until
    /// UpdateMovement or the setter sets it again.
    /// </summary>
    public bool isChanged
    {
        get
        {
            if(mIsChanged)
            {
                mIsChanged = false;
                return true;
            }

            return false;
        }
        set
        {
            mIsChanged = value;
        }
    }

    public bool isHandlesLocked
    {
        get { return mIsHandlesLocked; }
        set
        {
            // Setting true always re-runs LockHandles, so the handles are snapped onto a line
            // again even if they were already locked.
            if(value)
            {
                LockHandles();
            }

            else
            {
                UnlockHandles();
            }
        }
    }

    #endregion Accessors

}
