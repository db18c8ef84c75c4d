/*
 * Gives an object a lagging companion point that springs back toward it, and reports how far that
 * point sits from the object on each axis. Start builds two rigidbodies: a kinematic base parented
 * to this transform, which follows it, and an unparented light body tied to the base by a
 * ConfigurableJoint whose linear drives pull it back toward the base. The offset properties read
 * the light body's simulated position, so they can only be read once Start has created it.
 */
using UnityEngine;

public class NoPhysicsBounce : MonoBehaviour
{
    /// <summary>
    /// Spring and damper are copied into the joint drives once, in Start; changing them afterwards
    /// has no effect on the joint.
    /// </summary>
    public float mSpring = 0.5f;
    public float mDamper = 0.01f;

    /// <summary>
    /// When an axis is relative, its offset is measured along this transform's local axis;
    /// otherwise it is the plain world-space difference on that axis.
    /// </summary>
    public bool mIsXRelative = true;
    public bool mIsYRelative = false;
    public bool mIsZRelative = true;

    private Rigidbody mBaseBody;
    private Rigidbody mBounceBody;

    private Transform mTransform;

    public bool mIsDebugDraw = false;

    public float xOffset
    {
        get
        {
            if (mIsXRelative)
            {
                // worldToLocalMatrix also applies this transform's rotation and scale, so a
                // relative offset shrinks as the object is scaled up, while the world-space branch
                // ignores both.
                return transform.worldToLocalMatrix.MultiplyPoint(mBounceBody.position).x;
            }
            else
            {
                return mBounceBody.position.x - mTransform.position.x;
            }
        }
    }

    public float yOffset
    {
        get
        {
            if (mIsYRelative)
            {
                return transform.worldToLocalMatrix.MultiplyPoint(mBounceBody.position).y;
            }
            else
            {
                return mBounceBody.position.y - mTransform.position.y;
            }
        }
    }

    public float zOffset
    {
        get
        {
            if (mIsZRelative)
            {
                return transform.worldToLocalMatrix.MultiplyPoint(mBounceBody.position).z;
            }
            else
            {
                return mBounceBody.position.z - mTransform.position.z;
            }
        }
    }

    public Vector3 offset
    {
        get
        {
            return new Vector3(xOffset, yOffset, zOffset);
        }
    }

    void Start()
    {
        mTransform = transform;

        GameObject go;
        go = new GameObject("NoBounceBase");
        go.transform.position = transform.position;
        go.transform.rotation = transform.rotation;
        // Parenting makes the kinematic base move with this object, which drags the joint anchor
        // along with it.
        go.transform.parent = transform;
        mBaseBody = go.AddComponent<Rigidbody>();
        mBaseBody.useGravity = false;
        mBaseBody.isKinematic = true;
        
        // Left unparented so it keeps its own world position and only the joint drive pulls it
        // after the moving base.
        go = new GameObject("NoBounceBody");
        go.transform.position = transform.position;
        go.transform.rotation = transform.rotation;
        mBounceBody = go.AddComponent<Rigidbody>();
        mBounceBody.mass = 0.01f;
        mBounceBody.useGravity = false;
        // Interpolation smooths the drawn position between physics steps; the offsets read
        // Rigidbody.position, the last simulated value.
        mBounceBody.interpolation = RigidbodyInterpolation.Interpolate;
        ConfigurableJoint joint = go.AddComponent<ConfigurableJoint>();
        joint.connectedBody = mBaseBody;
        joint.xMotion = ConfigurableJointMotion.Free;
        joint.yMotion = ConfigurableJointMotion.Free;
        joint.zMotion = ConfigurableJointMotion.Free;
        // Rotation is locked so only linear displacement from the base is simulated.
        joint.angularXMotion = ConfigurableJointMotion.Locked;
        joint.angularYMotion = ConfigurableJointMotion.Locked;
        joint.angularZMotion = ConfigurableJointMotion.Locked;
        joint.targetPosition = new Vector3(0, 0, 0);

        JointDrive jd;
        jd = new JointDrive();
        jd.positionSpring = mSpring;
        jd.positionDamper = mDamper;
        jd.maximumForce = 1000f;
        joint.xDrive = jd;
        joint.yDrive = jd;
        joint.zDrive = jd;
    }

    void OnDrawGizmos()
    {
        // mBounceBody is created in Start, so gizmos drawn in edit mode or before Start skip
        // drawing.
        if (!mIsDebugDraw || mBounceBody == null)
        {
            return;
        }
        Gizmos.DrawWireSphere(mBounceBody.position, 0.1f);
    }

}
