/*
 * Holds the actor's aim as yaw and pitch. HandleAimAt turns it smoothly toward a point and
 * HandleAimInput applies raw deltas. It also answers the actor's requests for aim data and
 * converts points and velocities into its yaw frame. It subscribes in Awake, so it needs a
 * NoFPSActor on the same object. OnEnable resets the aim to the object's yaw, level.
 */
using UnityEngine;

/**
 * @class NoFPSActorAim
 * Yaw and pitch (degrees, pitch positive up) of the actor's aim.
 */
public class NoFPSActorAim : MonoBehaviour
{
	public struct Info
	{
		public float mNormalizedPitch;
		public float mNormalizedPitchInLimits;
		public float mAutoAimYawDiff;
		public float mAutoAimPitchDiff;
		public Quaternion mAimRot;
		public Quaternion mYawRot;
		public Vector3 mAimPos;
		public Vector3 mAutoAimPos;
	}

	public float mEyeHeight = 1.6f;

	private float mYaw;
	private float mPitch;
	private float mPitchUp = 70.0f;
	/// <summary>
	/// Pitch limits in degrees, by default 70 up and 90 down; OnPitchLimits replaces them.
	/// </summary>
	private float mPitchDown = -90.0f;
	/// <summary>
	/// Last target of OnAimAt, kept for the auto-aim differences in the info.
	/// </summary>
	private Vector3 mAutoAimPos;

	private void Awake()
	{
		NoFPSActor aActor = GetComponent<NoFPSActor>();
		aActor.HandleAimAt += OnAimAt;
		aActor.HandleAimInput += OnAimInput;
		aActor.HandlePitchLimits += OnPitchLimits;
		aActor.HandleAimInfoRequest += OnAimInfoRequest;
		aActor.HandleYawLocalPosRequest += OnYawLocalPosRequest;
		aActor.HandleLocalVelRequest += OnLocalVelRequest;
	}

	private void OnEnable()
	{
		mYaw = transform.eulerAngles.y;
		mPitch = 0.0f;
	}

	private Vector3 GetAimPos()
	{
		return transform.position + Vector3.up * mEyeHeight;
	}

	// yaw and pitch from the eye to a point
	private void GetAngles(Vector3 inPos, out float outYaw, out float outPitch)
	{
		Vector3 aDir = inPos - GetAimPos();
		// Atan2(x, z) matches Unity's yaw, where +z is 0 and +x is 90: a point 1 m east at eye
		// height gives yaw 90, pitch 0.
		outYaw = Mathf.Atan2(aDir.x, aDir.z) * Mathf.Rad2Deg;
		outPitch = Mathf.Atan2(aDir.y, new Vector2(aDir.x, aDir.z).magnitude) * Mathf.Rad2Deg;
	}

	// turns the given fraction of the remaining yaw and pitch toward the point
	private void OnAimAt(Vector3 inPos, float inSpeed)
	{
		float aYaw, aPitch;
		mAutoAimPos = inPos;
		GetAngles(inPos, out aYaw, out aPitch);
		// inSpeed is the fraction of the remaining angle turned per call: 0.5 with 40 degrees left
		// turns 20. DeltaAngle takes the short way round past 180. Yaw is left unwrapped, while
		// pitch is clamped.
		mYaw += Mathf.DeltaAngle(mYaw, aYaw) * inSpeed;
		mPitch = Mathf.Clamp(mPitch + (aPitch - mPitch) * inSpeed, mPitchDown, mPitchUp);
	}

	// the input's pitch is Unity's x rotation (positive down)
	private void OnAimInput(float inYaw, float inPitch)
	{
		mYaw += inYaw;
		mPitch = Mathf.Clamp(mPitch - inPitch, mPitchDown, mPitchUp);
	}

	private void OnAimInfoRequest(ref Info inInfo)
	{
		float aYaw, aPitch;
		GetAngles(mAutoAimPos, out aYaw, out aPitch);
		inInfo.mAimPos = GetAimPos();
		// Pitch is negated because Unity's x rotation is positive down.
		inInfo.mAimRot = Quaternion.Euler(-mPitch, mYaw, 0.0f);
		inInfo.mYawRot = Quaternion.Euler(0.0f, mYaw, 0.0f);
		// The full range -90..90 maps to 0..1, with level at 0.5; within the default limits, level
		// gives 90 / 160 = 0.5625.
		inInfo.mNormalizedPitch = (mPitch + 90.0f) / 180.0f;
		inInfo.mNormalizedPitchInLimits = (mPitch - mPitchDown) / (mPitchUp - mPitchDown);
		inInfo.mAutoAimPos = mAutoAimPos;
		inInfo.mAutoAimYawDiff = Mathf.Abs(Mathf.DeltaAngle(mYaw, aYaw));
		inInfo.mAutoAimPitchDiff = Mathf.Abs(aPitch - mPitch);
	}

	private void OnLocalVelRequest(ref Vector3 inVel)
	{
		inVel = Quaternion.Inverse(Quaternion.Euler(0.0f, mYaw, 0.0f)) * inVel;
	}

	private void OnPitchLimits(float inUp, float inDown)
	{
		mPitchUp = inUp;
		mPitchDown = inDown;
		// Re-clamped at once, so the current pitch does not sit outside the new limits.
		mPitch = Mathf.Clamp(mPitch, mPitchDown, mPitchUp);
	}

	private void OnYawLocalPosRequest(ref Vector3 inPos)
	{
		inPos = Quaternion.Inverse(Quaternion.Euler(0.0f, mYaw, 0.0f)) * (inPos - transform.position);
	}
}
