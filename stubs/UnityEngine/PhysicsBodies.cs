// Stand-in for the Unity engine: Rigidbody (plain motion, no collision response), joints and PhysicMaterial (values kept).

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public enum RigidbodyConstraints { FreezeRotation = 112 }

    public enum RigidbodyInterpolation { Interpolate = 1 }

    public enum CollisionDetectionMode { ContinuousDynamic = 2 }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public bool isKinematic;
        public bool useGravity = true;
        public RigidbodyConstraints constraints;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;

        Vector3 mVelocityChange;        // the forces of this step, as a change of velocity
        bool mIsMoving;
        Vector3 mMovePosition;

        public Rigidbody() { Physics.sBodies.Add(this); }

        /// <summary>
        /// Read only in this stub, unlike Unity, where setting it moves the body at once.
        /// </summary>
        public Vector3 position { get { return transform.position; } }

        public void AddForce(Vector3 inForce, ForceMode inMode = ForceMode.Force)
        {
            switch (inMode)
            {
                case ForceMode.Force: mVelocityChange += inForce / mass * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: mVelocityChange += inForce * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: mVelocityChange += inForce / mass; break;
                case ForceMode.VelocityChange: mVelocityChange += inForce; break;
            }
        }

        public void AddForce(float inX, float inY, float inZ, ForceMode inMode = ForceMode.Force) { AddForce(new Vector3(inX, inY, inZ), inMode); }

        // The linear part only (no rotation is simulated).
        public void AddForceAtPosition(Vector3 inForce, Vector3 inPosition, ForceMode inMode = ForceMode.Force) { AddForce(inForce, inMode); }

        // Applied at the next physics step.
        public void MovePosition(Vector3 inPosition)
        {
            mIsMoving = true;
            mMovePosition = inPosition;
        }

        // One fixed step: the move asked for, then (unless kinematic) gravity and the forces into the velocity, the velocity into the position.
        internal void Step(float inDeltaTime)
        {
            Vector3 dv = mVelocityChange;
            bool move = mIsMoving;
            mVelocityChange = Vector3.zero;
            mIsMoving = false;
            if (!isLive) return;
            if (move) transform.position = mMovePosition;
            if (isKinematic) return;
            if (useGravity) dv += Physics.gravity * inDeltaTime;
            velocity += dv;
            transform.position += velocity * inDeltaTime;
        }
    }

    public enum ConfigurableJointMotion { Locked = 0, Free = 2 }

    public enum RotationDriveMode { Slerp = 1 }

    public struct JointDrive
    {
        public float positionSpring;
        public float positionDamper;
        public float maximumForce;
    }

    /// <summary>
    /// Joints only hold their settings here and Rigidbody.Step never reads them, so bodies move
    /// independently, unlike Unity, where a joint constrains its body to connectedBody.
    /// </summary>
    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 axis = Vector3.right;
    }

    public class FixedJoint : Joint
    {
    }

    public class ConfigurableJoint : Joint
    {
        public Vector3 secondaryAxis = Vector3.up;
        public ConfigurableJointMotion xMotion = ConfigurableJointMotion.Free, yMotion = ConfigurableJointMotion.Free, zMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularXMotion = ConfigurableJointMotion.Free, angularYMotion = ConfigurableJointMotion.Free,
            angularZMotion = ConfigurableJointMotion.Free;
        public RotationDriveMode rotationDriveMode;
        public JointDrive xDrive, yDrive, zDrive, slerpDrive;
        public Quaternion targetRotation = Quaternion.identity;
        public Vector3 targetPosition;
    }

    public enum PhysicMaterialCombine { Minimum = 2 }

    public class PhysicMaterial : Object
    {
        public float dynamicFriction = 0.6f;
        public float staticFriction = 0.6f;
        public PhysicMaterialCombine frictionCombine;
    }

    // The argument of OnCollision* messages (no contact details are kept).
    public class Collision
    {
    }
}
