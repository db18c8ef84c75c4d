/*
 * Links mParent and mChild through a generated helper object. A FixedJoint holds the helper to the
 * parent. A ConfigurableJoint with all linear motion locked drives the child toward a target
 * rotation through a stiff slerp drive. The jointRotation setter is the control input, and the
 * getter reports the child's current world rotation.
 */
using UnityEngine;

public class NoPhysicsJoint : MonoBehaviour
{

    [SerializeField]
    private GameObject mParent;
    [SerializeField]
    private GameObject mChild;
    private ConfigurableJoint mJoint;

    public string jointName
    {
        get
        {
            // Logs an error and returns a placeholder name when mChild is missing.
            if (mChild == null)
            {
                Debug.LogError("NoJoint: mChild not set");
                return "error";
            }
            return mChild.name;
        }
    }

    public Quaternion jointRotation
    {
        get
        {
            // Returns identity until Awake has built the joint.
            if (mJoint == null)
            {
                return Quaternion.identity;
            }
            return mChild.transform.rotation;
        }

        set
        {
            if (mJoint != null)
            {
                // Takes a world-space rotation and expresses it relative to the helper object's
                // current world rotation.
                mJoint.targetRotation = Quaternion.Inverse(mJoint.transform.rotation) * value;
            }
        }
    }

    public Vector3 jointPos
    {
        get
        {
            if (mChild == null)
            {
                return Vector3.zero;
            }
            return mChild.transform.position;
        }
    }

    // Use this for initialization
    void Awake()
    {
        // mParent and mChild must be assigned before Awake. A Rigidbody is added to either one
        // that lacks it, so both can take part in the joints.
        if (mParent.GetComponent<Rigidbody>() == null)
        {
            mParent.AddComponent<Rigidbody>();
        }
        if (mChild.GetComponent<Rigidbody>() == null)
        {
            mChild.AddComponent<Rigidbody>();
        }

        // The helper starts at the child's pose, so the child's starting orientation is the
        // ConfigurableJoint's rest pose.
        GameObject go = new GameObject(mParent.name + mChild.name + "Joint");
        go.transform.parent = transform;
        go.transform.position = mChild.transform.position;
        go.transform.rotation = mChild.transform.rotation;
        FixedJoint anchor = go.AddComponent<FixedJoint>();
        anchor.connectedBody = mParent.GetComponent<Rigidbody>();
        mJoint = go.AddComponent<ConfigurableJoint>();
        mJoint.connectedBody = mChild.GetComponent<Rigidbody>();
        mJoint.xMotion = ConfigurableJointMotion.Locked;
        mJoint.yMotion = ConfigurableJointMotion.Locked;
        mJoint.zMotion = ConfigurableJointMotion.Locked;
        mJoint.rotationDriveMode = RotationDriveMode.Slerp;

        JointDrive jd;
        jd = new JointDrive();
        // A high spring with a large damper makes the child follow the target rotation closely
        // without oscillating.
        jd.positionDamper = 10000;
        jd.positionSpring = 100000;
        jd.maximumForce = 100000;
        mJoint.slerpDrive = jd; 
    }

    /// <summary>
    /// Builds a joint-space basis from axis (right) and the cross products with secondaryAxis, then
    /// wraps the start-to-target rotation in that basis. In World space the order is
    /// start·inverse(target), otherwise inverse(target)·start. The result is written straight to
    /// the given joint's targetRotation.
    /// </summary>
    public void SetTargetRotation(ConfigurableJoint joint, Quaternion targetRotation, Quaternion startRotation, Space space)
    {
       Vector3 right = joint.axis;
        Vector3 forward = Vector3.Cross(joint.axis, joint.secondaryAxis).normalized;
        Vector3 up = Vector3.Cross(forward, right).normalized;
        Quaternion worldToJointSpace = Quaternion.LookRotation(forward, up);
        Quaternion resultRotation = Quaternion.Inverse(worldToJointSpace);
        
        if (space == Space.World)
        {
            resultRotation *= startRotation * Quaternion.Inverse(targetRotation);
        }
        else
        {
            resultRotation *= Quaternion.Inverse(targetRotation) * startRotation;
        }
        
        // transform into joint space
        resultRotation *= worldToJointSpace;
        
        joint.targetRotation = resultRotation;
    }
}
