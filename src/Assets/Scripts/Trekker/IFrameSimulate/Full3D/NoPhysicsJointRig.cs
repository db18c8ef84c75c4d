/*
 * Builds a separate rig object with one child transform per NoPhysicsJoint on this object, each
 * placed at its joint's position and rotation. Every physics step, FixedUpdate copies each rig
 * transform's rotation into its joint's target. RigCheck drops the cached arrays once the rig
 * object is gone, so the drawing and driving code fall back to their no-rig paths.
 */
using UnityEngine;

public class NoPhysicsJointRig : MonoBehaviour
{
    [Range(0.1f, 1f)]
    public float mControlRadius = 1f;

    [HideInInspector]
    [SerializeField]
    private GameObject mRigGameObject;
    [HideInInspector]
    [SerializeField]
    private NoPhysicsJoint[] mJoints;
    [HideInInspector]
    [SerializeField]
    private Transform[] mRig;

    [ContextMenu("CreateRig")]
    void CreateRig()
    {
        if (mRigGameObject != null)
        {
            if (Application.isPlaying)
            {
                // Destroy is deferred in play mode, so the following RigCheck may still see the
                // old object.
                Destroy(mRigGameObject);
            }
            else
            {
                DestroyImmediate(mRigGameObject);
            }
            RigCheck();
        }

        mJoints = GetComponents<NoPhysicsJoint>();
        mRig = new Transform[mJoints.Length];

        GameObject rigGameObject = new GameObject(name + "Rig");
        Transform rigTransform = rigGameObject.transform;
        mRigGameObject = rigGameObject;

        for (int i = 0; i < mJoints.Length; i++)
        {
            rigGameObject = new GameObject(mJoints[i].jointName);
            rigGameObject.transform.position = mJoints[i].jointPos;
            rigGameObject.transform.rotation = mJoints[i].jointRotation;
            rigGameObject.transform.parent = rigTransform;
            mRig[i] = rigGameObject.transform;
        }
    }

    void OnDrawGizmos()
    {        
        RigCheck();

        Color c = Color.magenta;
        c.a = 0.25f;
        Gizmos.color = c;

        // Without a rig, spheres are drawn at the joints' own positions instead.
        if (mJoints == null)
        {
            NoPhysicsJoint[] joints = GetComponents<NoPhysicsJoint>();
            for (int i = 0; i < joints.Length; i++)
            {
                Gizmos.DrawSphere(joints[i].jointPos, mControlRadius);
            }
        }
        else
        {
            for (int i = 0; i < mJoints.Length; i++)
            {
                Gizmos.DrawSphere(mRig[i].position, mControlRadius);
            }
        }
    }

    void FixedUpdate()
    {
        // Nothing is driven until CreateRig has run.
        if (mJoints == null || mRig == null)
        {
            return;
        }

        for (int i = 0; i < mJoints.Length; i++)
        {
            mJoints[i].jointRotation = mRig[i].rotation;
        }
    }

    void RigCheck()
    {
        // A destroyed Unity object compares equal to null, so this clears the stale reference and
        // the arrays that depend on it.
        if (mRigGameObject == null)
        {
            mRigGameObject = null;
            if (mRig != null)
            {
                mRig = null;
            }
            if (mJoints != null)
            {
                mJoints = null;
            }
        }
    }
}
