/*
 * Registers itself with the NoFPSTargets registry when it awakes and marks itself active while
 * enabled. It exposes aim points picked by index or at random, and tracks its movement each frame.
 */
using UnityEngine;

public class NoFPSTarget : MonoBehaviour
{
    public Transform[] mAimTranforms;
    public Vector3 mVelocity;

    public int mTeamId = -1;

    bool mIsActive;

    Vector3 mLastPos;

    public bool isActive
    {
        get
        {
            return mIsActive;
        }
    }

    void Awake()
    {
        NoFPSTargets.Instance().AddTarget(this);
    }

    public Vector3 GetAimPos(int inId)
    {
        return mAimTranforms[inId].position;
    }

    public int GetRandomAimId()
    {
        return UnityEngine.Random.Range(0, mAimTranforms.Length);
    }

    /// <summary>
    /// With no aim transforms, falls back to the object's own position.
    /// </summary>
    public Vector3 GetRandomAimPos()
    {
        if (mAimTranforms.Length == 0)
        {
            return transform.position;
        }
        return mAimTranforms[UnityEngine.Random.Range(0, mAimTranforms.Length)].position;
    }

    void OnDisable()
    {
        mIsActive = false;
    }

    void OnEnable()
    {
        // Resetting the last position on enable keeps the first Update from reporting a jump.
        mVelocity = Vector3.zero;
        mLastPos = transform.position;
        mIsActive = true;
    }

    void Update()
    {
        // Displacement since the previous frame, not a per-second rate.
        mVelocity = transform.position - mLastPos;
        mLastPos = transform.position;
    }
}
