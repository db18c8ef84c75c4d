/*
 * Drives a soldier's visible body. It spawns a separate animated rig and an inactive ragdoll from
 * Resources, answers Soldier's requests for stance, rig and body points, and forwards stance,
 * lean, fire and reload to the Animator. Each HandleUpdateVis tick smooths the Vis child toward
 * the aim yaw, tilted to the ground in stance 0, smooths pitch, sets sprint and move parameters,
 * then copies the Vis pose onto the rig. Pitch limits go back to the actor on each stance change
 * and on every stance-0 tick. On a projectile death the rig is hidden and the ragdoll takes over
 * its pose, the actor's velocity and the hit impulse.
 */
using UnityEngine;

public class SoldierVis : MonoBehaviour
{
	#region Private
	
	/// <summary>
	/// Passed to NoUtil.GetSmoothedT to get the per-tick blend factor for both the rotation slerp
	/// and the pitch lerp.
	/// </summary>
	const float kFollowSmoothing = 25.0f;
	
	/// <summary>
	/// Stance runs from 0 to 2 and starts at 2, and stance 0 takes the ground-aligned and
	/// remapped-pitch paths below. Pitch starts at 0.5 on the same 0 to 1 scale as the Animator's
	/// AimPitch.
	/// </summary>
	int mStance = 2;
	float mPitch = 0.5f;
	
	Animator mAnimator;
	bool mIsSprinting = false;
	float mLean;
	
	int mTeamId;
	
	NoFPSActor mActor;
	NoFPSActorAim.Info mAimInfo;
	NoFPSActorPhysics.Info mPhysicsInfo;
	NoFPSTarget mTarget;
	
	Soldier mSoldier;
	SoldierRagdoll mRagdoll;
	SoldierRig mRig;
	Transform mVisTrans;
	
	void Awake()
	{
		mActor = GetComponent<NoFPSActor>();
		mAimInfo = new NoFPSActorAim.Info();
        
        mSoldier = GetComponent<Soldier>();
        
		// The Vis child is the smoothed pose source. The rig is a separate root object that copies
		// the Vis pose each tick.
		mVisTrans = transform.Find("Vis");
		mVisTrans.Find("Debug").gameObject.SetActive(false);
		
		// The ragdoll is created up front but stays inactive until OnProjectileDeath.
		GameObject ragdollGO = GameObject.Instantiate(Resources.Load("Soldier/SoldierRagdoll")) as GameObject;
		mRagdoll = ragdollGO.GetComponent<SoldierRagdoll>();
		ragdollGO.SetActive(false);
		
		GameObject rigGO = GameObject.Instantiate(Resources.Load("Soldier/SoldierRig")) as GameObject;
		rigGO.name = "SoliderRig";
		
		mAnimator = rigGO.GetComponent<Animator>();
		mRig = rigGO.GetComponent<SoldierRig>();
		mRig.gameObject.SetActive(true);

		mTarget = rigGO.GetComponent<NoFPSTarget>();
		
		// This runs before any team id arrives, so the rig starts with the material for mTeamId's
		// default of 0.
		SetVisMat();
		
		mActor.HandleTeamId += OnActorTeamId;
		mSoldier.HandleBirth += OnBirth;
		mSoldier.HandleProjectileDeath += OnProjectileDeath;
		mSoldier.HandleItemFireStart += OnItemFireStart;
		
		mSoldier.HandleRigRequest += OnRigRequest;
		mSoldier.HandleChestPosRequest += OnChestPosRequest;
		mSoldier.HandleHeadPosRequest += OnHeadPosRequest;
		mSoldier.HandleEyePosRequest += OnEyePosRequest;
		
		mSoldier.HandleStanceDown += OnStanceDown;
		mSoldier.HandleStanceUp += OnStanceUp;
		mSoldier.HandleLean += OnLean;
		mSoldier.HandleStanceRequest += OnStanceRequest;
		
		mSoldier.HandleReloadStarted += OnReloadStarted;
		
		mSoldier.HandleUpdateVis += OnUpdate;
	}
	
	void Start()
	{
		// Fired in Start rather than Awake, so handlers that other components register in their
		// Awake are already attached.
		mSoldier.FireRigLoaded(mRig);
		
		UpdatePitchLimits();
	}
	
	/// <summary>
	/// The VelocityChange step sets the body's velocity to inVel whatever its mass or current
	/// velocity. The impulse then adds inForce at inPos, which also spins the body by its offset
	/// from that point.
	/// </summary>
	void ApplyForce(Vector3 inVel, Vector3 inForce, Vector3 inPos, Rigidbody inRB)
	{
		inRB.AddForce(inVel - inRB.velocity, ForceMode.VelocityChange);
		inRB.AddForceAtPosition(inForce, inPos, ForceMode.Impulse);
	}
	
	void OnActorTeamId(int inTeamId)
	{
		mTeamId = inTeamId;
		mTarget.mTeamId = inTeamId;
		
		SetVisMat();
	}
	
	void OnBirth()
	{
		mRig.gameObject.SetActive(true);
	}
	
	void OnChestPosRequest(ref Vector3 inT)
	{
		inT = mRig.mSpine3Joint.position;
	}
	
	void OnDisable()
	{
		NoFPSOrigin.HandleOriginShifted -= OnOriginShifted;
	}
	
	void OnEnable()
	{
		NoFPSOrigin.HandleOriginShifted += OnOriginShifted;
	}
	
	/// <summary>
	/// The rig is not a child of this object, so after an origin shift it is snapped back onto this
	/// object's position.
	/// </summary>
	void OnOriginShifted()
	{
		mRig.transform.position = transform.position;
	}
	
	void OnEyePosRequest(ref Vector3 inT)
	{
		// With no rig, the eye falls back to one unit along this object's up axis. Otherwise it is
		// 0.15 up and 0.1 forward in the head joint's local space.
		if (mRig == null) { inT = transform.position + transform.up; return; }
		inT = mRig.mHeadJoint.TransformPoint(0.0f, 0.15f, 0.1f);
	}
	
	void OnHeadPosRequest(ref Vector3 inT)
	{
		inT = mRig.mHeadJoint.position;
	}
	
	void OnItemFireStart()
	{
		mAnimator.SetTrigger("Fire");
	}
	
	void OnLean(float inT)
	{
		mLean = inT;
	}
	
	void OnProjectileDeath(NoFPSProjectilesPhysics.HitInfo inHitInfo)
	{
		if (mRagdoll == null) return;
		
		// The rig is hidden first, and its material is then copied to the ragdoll.
		mRig.gameObject.SetActive(false);
		
		SetRagdollMat();
		
		// The bodies go kinematic so the pose below is written directly, without physics acting
		// between the writes.
		mRagdoll.mHipsRigidbody.isKinematic = true;
		mRagdoll.mSpine1Rigidbody.isKinematic = true;
		mRagdoll.mSpine2Rigidbody.isKinematic = true;
		mRagdoll.mSpine3Rigidbody.isKinematic = true;
		mRagdoll.mHeadRigidbody.isKinematic = true;
		mRagdoll.mLeftUpperArmRigidbody.isKinematic = true;
		mRagdoll.mLeftLowerArmRigidbody.isKinematic = true;
		mRagdoll.mLeftHandRigidbody.isKinematic = true;
		mRagdoll.mLeftUpperLegRigidbody.isKinematic = true;
		mRagdoll.mLeftLowerLegRigidbody.isKinematic = true;
		mRagdoll.mLeftFootRigidbody.isKinematic = true;
		mRagdoll.mRightUpperArmRigidbody.isKinematic = true;
		mRagdoll.mRightLowerArmRigidbody.isKinematic = true;
		mRagdoll.mRightHandRigidbody.isKinematic = true;
		mRagdoll.mRightUpperLegRigidbody.isKinematic = true;
		mRagdoll.mRightLowerLegRigidbody.isKinematic = true;
		mRagdoll.mRightFootRigidbody.isKinematic = true;
		
		mRagdoll.transform.position = transform.position;
		mRagdoll.transform.rotation = transform.rotation;
		
		mRagdoll.gameObject.SetActive(true);
		
		// Only the hips are placed by position. The other bones copy just the rig joints' world
		// rotations.
		mRagdoll.mHipsRigidbody.transform.position = mRig.mHipsJoint.position;
		mRagdoll.mHipsRigidbody.transform.rotation = mRig.mHipsJoint.rotation;
		
		mRagdoll.mSpine1Rigidbody.transform.rotation = mRig.mSpine1Joint.rotation;
		mRagdoll.mSpine2Rigidbody.transform.rotation = mRig.mSpine2Joint.rotation;
		mRagdoll.mSpine3Rigidbody.transform.rotation = mRig.mSpine3Joint.rotation;
		mRagdoll.mHeadRigidbody.transform.rotation = mRig.mHeadJoint.rotation;
		
		mRagdoll.mLeftUpperArmRigidbody.transform.rotation = mRig.mLeftUpperArmJoint.rotation;
		mRagdoll.mLeftLowerArmRigidbody.transform.rotation = mRig.mLeftLowerArmJoint.rotation;
		mRagdoll.mLeftHandRigidbody.transform.rotation = mRig.mLeftHandJoint.rotation;
		mRagdoll.mLeftUpperLegRigidbody.transform.rotation = mRig.mLeftUpperLegJoint.rotation;
		mRagdoll.mLeftLowerLegRigidbody.transform.rotation = mRig.mLeftLowerLegJoint.rotation;
		mRagdoll.mLeftFootRigidbody.transform.rotation = mRig.mLeftFootJoint.rotation;
		
		mRagdoll.mRightUpperArmRigidbody.transform.rotation = mRig.mRightUpperArmJoint.rotation;
		mRagdoll.mRightLowerArmRigidbody.transform.rotation = mRig.mRightLowerArmJoint.rotation;
		mRagdoll.mRightHandRigidbody.transform.rotation = mRig.mRightHandJoint.rotation;
		mRagdoll.mRightUpperLegRigidbody.transform.rotation = mRig.mRightUpperLegJoint.rotation;
		mRagdoll.mRightLowerLegRigidbody.transform.rotation = mRig.mRightLowerLegJoint.rotation;
		mRagdoll.mRightFootRigidbody.transform.rotation = mRig.mRightFootJoint.rotation;
		
		// Physics resumes only after the whole pose has been copied.
		mRagdoll.mHipsRigidbody.isKinematic = false;
		mRagdoll.mSpine1Rigidbody.isKinematic = false;
		mRagdoll.mSpine2Rigidbody.isKinematic = false;
		mRagdoll.mSpine3Rigidbody.isKinematic = false;
		mRagdoll.mHeadRigidbody.isKinematic = false;
		mRagdoll.mLeftUpperArmRigidbody.isKinematic = false;
		mRagdoll.mLeftLowerArmRigidbody.isKinematic = false;
		mRagdoll.mLeftHandRigidbody.isKinematic = false;
		mRagdoll.mLeftUpperLegRigidbody.isKinematic = false;
		mRagdoll.mLeftLowerLegRigidbody.isKinematic = false;
		mRagdoll.mLeftFootRigidbody.isKinematic = false;
		mRagdoll.mRightUpperArmRigidbody.isKinematic = false;
		mRagdoll.mRightLowerArmRigidbody.isKinematic = false;
		mRagdoll.mRightHandRigidbody.isKinematic = false;
		mRagdoll.mRightUpperLegRigidbody.isKinematic = false;
		mRagdoll.mRightLowerLegRigidbody.isKinematic = false;
		mRagdoll.mRightFootRigidbody.isKinematic = false;
		
		NoFPSActorPhysics.Info info = new NoFPSActorPhysics.Info();
		mActor.RequestPhysicsInfo(ref info);
		
		// The impulse points along the projectile's forward and is scaled by damage. For example,
		// damage 30 gives an impulse of 30 along the shot direction.
		Vector3 f = inHitInfo.mProjectileRot * Vector3.forward * inHitInfo.mDamage;
		
		// Every body gets the actor's current velocity and the same impulse at the hit point. The
		// ragdoll therefore keeps the soldier's motion and is pushed along the shot.
		ApplyForce(info.mVelocity, f, inHitInfo.mPos, mRagdoll.mHeadRigidbody);
		
		ApplyForce(info.mVelocity, f, inHitInfo.mPos, mRagdoll.mLeftFootRigidbody);
		ApplyForce(info.mVelocity, f, inHitInfo.mPos, mRagdoll.mLeftHandRigidbody);
		ApplyForce(info.mVelocity, f, inHitInfo.mPos, mRagdoll.mLeftLowerArmRigidbody);
		ApplyForce(info.mVelocity, f, inHitInfo.mPos, mRagdoll.mLeftLowerLegRigidbody);
		ApplyForce(info.mVelocity, f, inHitInfo.mPos, mRagdoll.mLeftUpperArmRigidbody);
		ApplyForce(info.mVelocity, f, inHitInfo.mPos, mRagdoll.mLeftUpperLegRigidbody);
		
		ApplyForce(info.mVelocity, f, inHitInfo.mPos, mRagdoll.mRightFootRigidbody);
		ApplyForce(info.mVelocity, f, inHitInfo.mPos, mRagdoll.mRightHandRigidbody);
		ApplyForce(info.mVelocity, f, inHitInfo.mPos, mRagdoll.mRightLowerArmRigidbody);
		ApplyForce(info.mVelocity, f, inHitInfo.mPos, mRagdoll.mRightLowerLegRigidbody);
		ApplyForce(info.mVelocity, f, inHitInfo.mPos, mRagdoll.mRightUpperArmRigidbody);
		ApplyForce(info.mVelocity, f, inHitInfo.mPos, mRagdoll.mRightUpperLegRigidbody);
		
		ApplyForce(info.mVelocity, f, inHitInfo.mPos, mRagdoll.mHipsRigidbody);
		ApplyForce(info.mVelocity, f, inHitInfo.mPos, mRagdoll.mSpine1Rigidbody);
		ApplyForce(info.mVelocity, f, inHitInfo.mPos, mRagdoll.mSpine2Rigidbody);
		ApplyForce(info.mVelocity, f, inHitInfo.mPos, mRagdoll.mSpine3Rigidbody);
	}
	
	void OnReloadStarted()
	{
		mAnimator.SetTrigger("Reload");
	}
	
	void OnRigRequest(ref SoldierRig inT)
	{
		inT = mRig;
	}
	
	void OnStanceDown()
	{
		SetStance(-1);
	}
	
	void OnStanceRequest(ref int inT)
	{
		inT = mStance;
	}
	
	void OnStanceUp()
	{
		SetStance(1);
	}
	
	void OnUpdate()
	{
		if (mRig == null) return;
		
        // Aim and physics info are refreshed into fields each tick and used throughout the rest of
        // this method.
        mActor.RequestAimInfo(ref mAimInfo);
		mActor.RequestPhysicsInfo(ref mPhysicsInfo);
        
        Quaternion rot;
		if (mStance == 0)
		{
            // In stance 0 the yaw forward is projected onto the ground plane, and up is rebuilt
            // from it and the yaw right. The body then lies along the slope while still facing the
            // aim yaw.
            Vector3 fwd = Vector3.ProjectOnPlane(mAimInfo.mYawRot * Vector3.forward, mPhysicsInfo.mGroundNormal);
            rot = Quaternion.LookRotation(fwd, Vector3.Cross(fwd, mAimInfo.mYawRot * Vector3.right));
		}
        else
		{
            rot = mAimInfo.mYawRot;
		}
        mVisTrans.rotation = Quaternion.Slerp(mVisTrans.rotation, rot, NoUtil.GetSmoothedT(kFollowSmoothing));
        
        float pitchT;
		if (mStance == 0)
		{
			// Stance-0 limits depend on the Vis tilt, which changes every tick, so they are
			// refreshed here before the pitch is read.
			UpdatePitchLimits();
			
			float kProneLimit = 5.0f;
			float kProneLimitT = kProneLimit / 180.0f;
			
		    // The 0 to 1 pitch within limits is remapped onto roughly 0.472 to 1.0. kProneLimitT
		    // is 5/180, about 0.0278, so n = 0 gives 0.472 and n = 1 gives 0.472 + 0.528 = 1.0.
		    pitchT = 0.5f - kProneLimitT + mAimInfo.mNormalizedPitchInLimits * (0.5f + kProneLimitT);
		}
		else
		{
			pitchT = mAimInfo.mNormalizedPitch;
		}
		
        mPitch = Mathf.Lerp(mPitch, pitchT, NoUtil.GetSmoothedT(kFollowSmoothing));
        mAnimator.SetFloat("AimPitch", mPitch);
		
		bool isSprinting = false;
		mSoldier.RequestIsSprinting(ref isSprinting);
		if (isSprinting && mStance == 1) OnStanceUp(); // Hack until should we stand/crouch while sprinting can be figured. Or just disallow sprint while not standing.
		if (isSprinting && mStance == 2 && mPhysicsInfo.mSpeed > 5.0f) isSprinting = true; // Start 'jogging' at a point. Player will still transition into animation smoothly if sprint key is held.
		else isSprinting = false;
		
        // The Animator bool is written only when the value changes.
        if (mIsSprinting != isSprinting)
        {
        	mIsSprinting = isSprinting;
        	mAnimator.SetBool("IsSprint", mIsSprinting);
        }
        
        mAnimator.SetFloat("AimLean", mLean);
        
        // While airborne, the move-speed parameters keep their last grounded values.
        if (mPhysicsInfo.mIsGrounded)
        {
        	mAnimator.SetFloat("MoveSpeedX", mPhysicsInfo.mNormalizedLocalVelocity.x);
        	mAnimator.SetFloat("MoveSpeedZ", mPhysicsInfo.mNormalizedLocalVelocity.z);
        }
        
		// The rig pose is copied last, so the rig uses this tick's smoothed Vis rotation.
		mRig.transform.position = mVisTrans.position;
		mRig.transform.rotation = mVisTrans.rotation;
	}
	
	void SetStance(int inDir)
	{
		// Example: stance 0 with inDir -1 stays 0, and stance 2 with +1 stays 2. The Animator and
		// pitch limits are still updated in both cases.
		mStance += inDir;
		mStance = Mathf.Clamp(mStance, 0, 2);
		mAnimator.SetInteger("Stance", mStance);
		
		UpdatePitchLimits();
	}
	
	void SetVisMat()
	{
		if (mRig == null) return;
		mRig.SetTeamMaterial(mTeamId);
	}

	void SetRagdollMat()
	{
		if (mRagdoll == null) return;
		mRagdoll.SetTeamMaterial(mRig.mMeshRenderer.material);
	}
	
	void UpdatePitchLimits()
	{
		if (mStance == 0)
		{
			float upPitchLimit = 0.0f;
			float upPitchLimitT = upPitchLimit / 180.0f;
			
			float downPitch = 0.0f;
			float upPitch = 0.0f;
			
			// Euler x runs from 0 to 360. Values of 180 or more are turned negative, so 350
			// becomes -10.
			if (mVisTrans.eulerAngles.x < 180.0f)
			{
				upPitch = mVisTrans.eulerAngles.x + upPitchLimit;
				// upPitchLimit is zero, so the up limit equals the signed Vis tilt and the down
				// limit is 90 below it. A tilt of -10 gives limits of -10 and -100.
				downPitch = upPitch - (90 + upPitchLimit);
			}
			else
			{
				upPitch = -(360.0f - mVisTrans.eulerAngles.x) + upPitchLimit;
				downPitch = upPitch - (90 + upPitchLimit);
			}
			
			mActor.FirePitchLimits(upPitch, downPitch);
		}
		else
		{
			// Stances 1 and 2 get fixed limits of 70 up and -90 down.
			mActor.FirePitchLimits(70.0f, -90.0f);
		}
	}
	
	#endregion
}
