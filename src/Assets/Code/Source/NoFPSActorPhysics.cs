/*
 * Drives a first-person actor's rigidbody by setting its velocity directly. Awake configures the
 * body, attaches a frictionless capsule child and schedules ManualUpdate on a 0.0333 s interval.
 * ManualUpdate raycasts for ground, builds a slope-adjusted goal velocity and caches a state
 * snapshot. FixedUpdate then applies that velocity, plus sliding on steep ground, or applies
 * manual gravity when airborne. OnMove stores the input that ManualUpdate reads, and OnInfoRequest
 * copies the snapshot out to the actor.
 */
using UnityEngine;

/**
 * @class NoFPSActorPhysics
 */
public class NoFPSActorPhysics : MonoBehaviour
{
	private const float kGroundRayHeight = 1.0f;
	private const float kGroundRayLength = 1.0f;
	private const float kGroundPushOutMultiplier = 7.5f;
	/// <summary>
	/// Slopes are normalized as angle/90, so 0.75 means 67.5 degrees; anything steeper makes the
	/// actor slide.
	/// </summary>
	private const float kMaxSlope = 0.75f;

	public struct Info
	{
		public bool mIsGrounded;
		public float mMaxSpeed;
		public float mNormalizedSpeed;
		public float mSpeed;
		public Vector3 mVelocity;
		public Vector3 mNormalizedLocalVelocity;
		public Vector3 mGroundNormal;
		public Vector3 mPos;
	}

	public LayerMask mGroundLayer;
	public PhysicMaterial mPhysicMat;
	public float mGravity = -9.8f;
	public float mMaxSpeed = 5.0f;
	public float mVelGoalTransitionSpeed = 10.0f;

	private bool mIsGrounded;
	private float mLastSlopeAngleNormalized;
	private float mSlopeAngleNormalized;
	private float mSlopeSlideSpeed;
	private Info mInfo;
	private NoFPSActor mActor;
	private NoFPSActorAim.Info mAimInfo;
	private RaycastHit mHit;
	private Rigidbody mRigidbody;
	private Transform mHitboxTransform;
	private Vector3 mForward;
	private Vector3 mInputVelocity;
	private Vector3 mGroundNormal;
	private Vector3 mGroundDownSlopeNormal;
	private Vector3 mGroundPos;
	private Vector3 mInput;

	private void Awake()
	{
		mInfo = new Info();
		mActor = GetComponent<NoFPSActor>();
		mActor.HandleMove += OnMove;
		mActor.HandlePhysicsInfoRequest += OnInfoRequest;
		mActor.HandleMaxSpeedRequest += OnSpeedsRequest;
		mRigidbody = gameObject.GetComponent<Rigidbody>();
		mRigidbody.isKinematic = false;
		mRigidbody.constraints  = RigidbodyConstraints.FreezeRotation;
		mRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
		mRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
		// Built-in gravity is off because FixedUpdate adds mGravity itself, and only while
		// airborne.
		mRigidbody.useGravity = false;

		// create capsule collider
		var aHitboxObj = new GameObject("Col");
		aHitboxObj.transform.SetParent(transform, false);
		CapsuleCollider aCollider = aHitboxObj.AddComponent<CapsuleCollider>();
		aCollider.height = 1.0f;
		aCollider.radius = 0.5f;
		aCollider.center = new Vector3(0.0f, 1.25f, 0.0f);

		// setup physic material
		mPhysicMat.dynamicFriction = 0.0f;
		mPhysicMat.staticFriction  = 0.0f;
		mPhysicMat.frictionCombine = PhysicMaterialCombine.Minimum;
		aCollider.material = mPhysicMat;

		// manually update physics
		NoUpdate.Instance().AddUpdate(0.0333f, ManualUpdate);

		// setup origin functions
		NoFPSOrigin.HandleOriginShift += OnOriginShift;
	}

	private void FixedUpdate()
	{
		if (mIsGrounded)
		{
			var aVelocity = mInputVelocity;

			// handle slope
			if (mSlopeAngleNormalized > kMaxSlope)
			{
				// accumulate slide speed down the steep slope
				mSlopeSlideSpeed += -mGravity * Time.fixedDeltaTime * ((mSlopeAngleNormalized - kMaxSlope) / (1.0f - kMaxSlope));
				// Whenever the slope value changes, the accumulated slide speed is scaled once by
				// the new slope.
				if (mLastSlopeAngleNormalized != mSlopeAngleNormalized)
				{
					mSlopeSlideSpeed *= mSlopeAngleNormalized;
					mLastSlopeAngleNormalized = mSlopeAngleNormalized;
				}
				aVelocity += mGroundDownSlopeNormal * mSlopeSlideSpeed;
			}
			else
			{
				mSlopeSlideSpeed = 0.0f;
			}

			// set our velocity
			mRigidbody.AddForce(aVelocity - mRigidbody.velocity, ForceMode.VelocityChange);

			// push out character if penetrating
			if (transform.position.y < mGroundPos.y)
			{
				var aPos = transform.position;
				// Only a fraction of the penetration is corrected each step: depth 0.1 gives
				// 0.1*7.5*0.02 = 0.015 at a 0.02 s step, minus 0.001.
				aPos.y += ((mGroundPos.y - transform.position.y) * kGroundPushOutMultiplier * Time.fixedDeltaTime) - 0.001f;
				mRigidbody.MovePosition(aPos);
			}
		}
		else
		{
			// fake gravity
			mRigidbody.AddForce(0.0f, mGravity, 0.0f, ForceMode.Acceleration);
		}
	}

	private void ManualUpdate()
	{
		mActor.RequestAimInfo(ref mAimInfo);

		// check what the ground is
		if(Physics.Raycast(transform.position + transform.up * kGroundRayHeight, -transform.up, out mHit, kGroundRayLength, mGroundLayer, QueryTriggerInteraction.Ignore))
		{
			mIsGrounded = true;
			mGroundNormal = mHit.normal;
			// Crossing the yaw's right vector with the ground normal gives a forward vector that
			// lies along the slope.
			mForward = Vector3.Cross(mAimInfo.mYawRot * Vector3.right, mGroundNormal);
			mGroundPos = mHit.point;
		}
		else
		{
			mIsGrounded = false;
			mGroundNormal = Vector3.up;
			mForward = mAimInfo.mYawRot * Vector3.forward;
		}

		// handle physics
		if(mIsGrounded)
		{
			mSlopeAngleNormalized = Mathf.Clamp(Vector3.Angle(mGroundNormal, Vector3.up) / 90.0f, 0.0f, 1.0f);
			mInputVelocity.x = mInput.x;
			mInputVelocity.y = 0.0f;
			mInputVelocity.z = mInput.z;
			// Input x/z is mapped into a frame whose forward runs along the slope and whose up is
			// the ground normal, then scaled to mMaxSpeed.
			mInputVelocity = Quaternion.LookRotation(mForward, mGroundNormal) * mInputVelocity * mMaxSpeed;
			// The goal velocity eases in from the current velocity; at 10 and a 0.02 s step it
			// moves 20% of the way.
			mInputVelocity = Vector3.Lerp(mRigidbody.velocity, mInputVelocity, mVelGoalTransitionSpeed * Time.fixedDeltaTime);
			mGroundDownSlopeNormal = NoUtil.GetGroundDownSlopeNormal(mGroundNormal);
			// The result is 1 when moving straight uphill, 0 across the slope and negative
			// downhill.
			var aSlopeDot = Mathf.Clamp(1.0f - Vector3.Angle(-mGroundDownSlopeNormal, mInputVelocity.normalized) / 90.0f, -1.0f, 1.0f);
			if (aSlopeDot > 0.0f)
			{
				// Only uphill motion is slowed; moving straight up a 45-degree slope (0.5) halves
				// the speed.
				mInputVelocity *= (1.0f - (aSlopeDot * mSlopeAngleNormalized));
			}
		}

		// setup physics info
		mInfo.mIsGrounded = mIsGrounded;
		mInfo.mGroundNormal = mGroundNormal;
		mInfo.mSpeed = mRigidbody.velocity.magnitude;
		mInfo.mNormalizedSpeed = Mathf.Clamp(mInfo.mSpeed / mMaxSpeed, 0.0f, 1.0f);
		mInfo.mPos = transform.position;
		mInfo.mVelocity = mRigidbody.velocity;

		// manually calculate forward speed
		mInfo.mNormalizedLocalVelocity = mRigidbody.velocity;
		// The vector is passed by ref so the actor's handler can rewrite it before each axis is
		// divided by mMaxSpeed and clamped to [-1, 1].
		mActor.RequestLocalVel(ref mInfo.mNormalizedLocalVelocity);
		mInfo.mNormalizedLocalVelocity.x = Mathf.Clamp(mInfo.mNormalizedLocalVelocity.x / mMaxSpeed, -1.0f, 1.0f);
		mInfo.mNormalizedLocalVelocity.y = Mathf.Clamp(mInfo.mNormalizedLocalVelocity.y / mMaxSpeed, -1.0f ,1.0f);
		mInfo.mNormalizedLocalVelocity.z = Mathf.Clamp(mInfo.mNormalizedLocalVelocity.z / mMaxSpeed, -1.0f, 1.0f);
	}

	private void OnDestroy()
	{
		NoFPSOrigin.HandleOriginShift -= OnOriginShift;
	}

	private void OnOriginShift(Vector3 inT)
	{
		// Shifts the body by the same offset as the world origin so its position stays consistent.
		transform.position += inT;
	}

	private void OnMove (Vector3 inInput)
	{

		// perform translations
		inInput.x = Mathf.Clamp(inInput.x, -1.0f, 1.0f);
		inInput.y = Mathf.Clamp(inInput.y, -1.0f, 1.0f);
		inInput.z = Mathf.Clamp(inInput.z, -1.0f, 1.0f);
		mInput = inInput;
	}

	private void OnSpeedsRequest (ref float inT)
	{
		inT = mMaxSpeed;
	}

	private void OnInfoRequest(ref Info inInfo)
	{
		// Every field except mMaxSpeed comes from the snapshot taken in the last ManualUpdate.
		inInfo.mMaxSpeed = mMaxSpeed;
		inInfo.mIsGrounded = mInfo.mIsGrounded;
		inInfo.mGroundNormal = mInfo.mGroundNormal;
		inInfo.mSpeed = mInfo.mSpeed;
		inInfo.mNormalizedSpeed = mInfo.mNormalizedSpeed;
		inInfo.mVelocity = mInfo.mVelocity;
		inInfo.mPos = mInfo.mPos;
		inInfo.mNormalizedLocalVelocity = mInfo.mNormalizedLocalVelocity;
	}
}
