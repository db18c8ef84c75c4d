/*
 * Drives a soldier with a Panda behaviour tree. Init wires up the actor, soldier and tree, then
 * registers ManualUpdate to run every kManualUpdateTime seconds. Each ManualUpdate ticks the tree,
 * refreshes nav info, counts down timers, drops or picks a target and steers toward mGoalPos.
 * Update moves mAimPos every frame and aims the actor at it. The [Task] methods are the tree's
 * conditions and actions. They share mTarget, mBase, mGoalPos and mAimPos with both update loops,
 * so goals and aim points set by tasks take effect on the next update.
 */
using UnityEngine;
using System.Collections.Generic;
using Panda;

public class SoldierAIBehaviors : MonoBehaviour
{
	private const float kAimSpeed = 0.1f;
	private const float kAimErrorDisSqr = 0.001f;
	private const float kManualUpdateTime = 0.1f;
	private const float kNavAgentAccel = 20;//estimated speed increase per second squared for nav agent, used for maxSpeed control
	/// <summary>
	/// A value of 4 means the soldier counts as arrived within 2 units of the goal.
	/// </summary>
	private const float kNavGoalDisSqr = 4f;//the maximum squared distance away from the nav goal

	private bool mIsAtGoalPos;

	private Base mBase;

	private float mMaxSpeed;
	private float mTriggerPullTime;
	private float mAttackCooldown;

	private int mTargetOcclusionMask;
	private int mTeamId;
	private int mTargetAimId;

	private NoFPSActor mActor;

	private NoFPSActorAim.Info mAimInfo;
	private NoFPSActorNav.Info mNavInfo;

	private NoFPSTarget mTarget;

	private List<NoFPSTarget> mTargets;

	private Panda.PandaBehaviour mBehavior;
	private Soldier mSoldier;
	//members
	private Vector3 mAimPos;

	private Vector3 mGoalPos;


	/// <summary>
	/// Must run before Update, which uses mActor and mSoldier. The HandleTeamId subscription keeps
	/// mTeamId current after later team changes.
	/// </summary>
	public void Init(NoFPSActor inActor, Soldier inSoldier, PandaBehaviour inBehavior)
	{
		mActor = inActor;
		mSoldier = inSoldier;
		mBehavior = inBehavior;

		//initialize things
		mTargets = new List<NoFPSTarget>();
		mTargetOcclusionMask = LayerMask.GetMask("Ground");

		//initialize members
		ResetAttackCooldown();

		mAimPos = transform.position + transform.forward * 10f + transform.up * 1.5f;

		mActor.RequestMaxSpeed(ref mMaxSpeed);
		mActor.RequestTeamId(ref mTeamId);
		mActor.HandleTeamId += OnTeamId;


		NoUpdate.Instance().AddUpdate(kManualUpdateTime, ManualUpdate);
		NoFPSOrigin.HandleOriginShift += OnOriginShift;

	}

	private void ManualUpdate()
	{
		if(!gameObject.activeSelf)
		{
			return;
		}

		mBehavior.Tick();

		//update actor info
		mActor.RequestNavInfo(ref mNavInfo);

		//update timers
		mTriggerPullTime -= kManualUpdateTime;
		// The cooldown floors at 0, so GetIsAttackCooldown stays true until ResetAttackCooldown
		// runs. mTriggerPullTime is not clamped and is only compared with 0.
		mAttackCooldown = Mathf.Clamp(mAttackCooldown - kManualUpdateTime, 0f, float.MaxValue);
		
		//test target validity
		if(mTarget != null)
		{
			if(!mTarget.gameObject.activeInHierarchy || mTarget.mTeamId == mTeamId)
			{
				mTarget = null;
			}
		}

		//get new target if we have to
		mActor.RequestAimInfo(ref mAimInfo);

		if(mTarget == null || !mTarget.gameObject.activeInHierarchy)
		{
			mTarget = null;

			NoFPSTargets.Instance().GetTargets(mAimInfo.mAimPos, mAimInfo.mAimRot * Vector3.forward, 30f, mTeamId, ref mTargets, 1, 1);

			if(mTargets.Count > 0)
			{
				// One random candidate is tried per tick. If it is 300 or more units away, or the
				// Ground layer blocks the ray to it, the soldier stays without a target and tries
				// again next tick.
				NoFPSTarget potentialTarget = mTargets[UnityEngine.Random.Range(0, mTargets.Count)];

				Vector3 targetAimPos = potentialTarget.GetRandomAimPos();

				float dis = Vector3.Distance(mAimInfo.mAimPos, targetAimPos);

				if(dis < 300)
				{
					bool blocked = Physics.Raycast(mAimInfo.mAimPos, Vector3.Normalize(targetAimPos - mAimInfo.mAimPos), dis, mTargetOcclusionMask);

					if(!blocked)
					{
						mTarget = potentialTarget;
						mTargetAimId = mTarget.GetRandomAimId();
					}
				}
			}
		}

		// Stops once near the goal. Otherwise the actor's move input toward the nav agent's
		// position is clamped by the soldier and then applied.
		if(Vector3.SqrMagnitude(mGoalPos - transform.position) < kNavGoalDisSqr)
		{
			mIsAtGoalPos = true;

			mActor.FireMove(Vector3.zero);
		}
		else
		{
			
			mIsAtGoalPos = false;

			Vector3 input = Vector3.zero;
			mActor.RequestMoveInput(ref input, mNavInfo.mNavAgentWorldPos);
			mSoldier.RequestClampedMoveInput(ref input, true);
			mActor.FireMove(input);
			
		}
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.green;
		Gizmos.DrawSphere(mGoalPos, .125f);
		Gizmos.DrawWireSphere(mNavInfo.mNavAgentWorldPos, .25f);

		Gizmos.color = Color.red;
		Gizmos.DrawSphere(mAimPos, .1f);
	}

	private void OnDestroy()
	{
		NoFPSOrigin.HandleOriginShift -= OnOriginShift;
	}

	private void OnEnable()
	{
		// Each re-enable forgets the old base and target, so the tree picks new ones.
		mBase = null;
		mTarget = null;
	}

	private void OnOriginShift(Vector3 inT)
	{
		// Stored world positions move with the origin shift. mNavInfo needs no shift because
		// ManualUpdate refreshes it.
		mGoalPos += inT;
		mAimPos += inT;
	}

	private void OnTeamId(int inT)
	{
		mTeamId = inT;
	}

	private void Update()
	{
		if(mTarget != null)
		{
			// mVelocity is added once per frame here, treating it as a per-frame displacement,
			// which UpdateAimAtEnemy also assumes when it divides by Time.deltaTime.
			mAimPos += mTarget.mVelocity;
		}
		else
		{
			mAimPos = mNavInfo.mGoalWorldPos + Vector3.up;
		}

		mActor.FireAimAt(mAimPos, kAimSpeed);
		mSoldier.FireUpdateVis();
	}


	#region behaviors
	/// <summary>
	/// Panda tasks that return bool succeed on true and fail on false.
	/// </summary>
	[Task]
	private bool GetIsAtGoalPos()
	{
		return mIsAtGoalPos;
	}

	[Task]
	private bool GetIsAttackCooldown()
	{
		if(mAttackCooldown <= 0f)
		{
			return true;
		}

		return false;
	}

	[Task]
	private bool GetIsCurrentBaseCaptured()
	{
		if(mBase == null)
		{
			return true;
		}

		int teamId = -1;
		mBase.RequestTeamId(ref teamId);

		if(teamId == mTeamId)
		{
			return true;
		}

		return false;
	}

	[Task]
	private bool GetIsTarget()
	{
		if(mTarget == null)
		{
			return false;
		}
		else if(mTarget.mTeamId == mTeamId)
		{
			mTarget = null;
			return false;
		}
		
		return true;
	}

	[Task]
	private bool GetIsBase()
	{
		if(mBase == null)
		{
			return false;
		}

		return true;
	}

	[Task]
	private bool GetIsBaseCaptured()
	{
		if(mBase == null)
		{
			return true;
		}

		int teamId = -1;
		mBase.RequestTeamId(ref teamId);

		if(mTeamId == teamId)
		{
			return true;
		}

		return false;
	}

	[Task]
	private bool GetIsEnemyActor()
	{
		if(mTarget != null && mTarget.mTeamId != mTeamId)
		{
			return true;
		}

		return false;
	}

	[Task]
	private bool GetRandomBase()
	{
		// Tries -1 first, then the other team's id (team 0 asks for 1, any other team for 0), and
		// finally its own team. It fails only if all three requests leave mBase null.
		Game.sInstance.RequestRandomBase(ref mBase, -1);

		if(mBase == null)
		{
			if(mTeamId == 0)
			{
				Game.sInstance.RequestRandomBase(ref mBase, 1);
			}
			else
			{
				Game.sInstance.RequestRandomBase(ref mBase, 0);
			}
		}

		if(mBase == null)
		{
			Game.sInstance.RequestRandomBase(ref mBase, mTeamId);
		}
	

		if(mBase == null)
		{
			return false;
		}

		return true;
	}

	[Task]
	private bool ResetAttackCooldown()
	{
		// For example, a roll of 2.4 keeps GetIsAttackCooldown false for about 24 ticks of 0.1 s.
		mAttackCooldown = UnityEngine.Random.Range(1f, 3f);

		return true;
	}

	[Task]
	private bool SetAimGoalToNavGoal()
	{
		mAimPos = mGoalPos + Vector3.up * 1.7f;
		return true;
	}

	[Task]
	private bool SetNavAgentSpeed0()
	{

		// Half speed: a max speed of 6 gives the nav agent a speed of 3.
		mActor.FireNavAgentGoal(mGoalPos, mMaxSpeed * .5f, kNavAgentAccel);

		return true;
	}

	[Task]
	private bool SetNavAgentSpeed1()
	{

		mActor.FireNavAgentGoal(mGoalPos, mMaxSpeed, kNavAgentAccel);

		return true;
	}

	[Task]
	private bool SetNavAgentSpeedRandom()
	{
		if(UnityEngine.Random.Range(0f, 1f) < .5f)
		{
			SetNavAgentSpeed0();
		}
		else
		{
			SetNavAgentSpeed1();
		}


		return true;
	}

	[Task]
	private bool SetNavGoalToBase()
	{
		if(mBase == null)
		{
			return false;
		}

		mBase.RequestRandomPos(ref mGoalPos);

		return true;
	}

	[Task]
	private bool SetNavGoalToEnemy()
	{
		if(mTarget == null)
		{
			return false;
		}

		// Leads the goal by one frame of the target's displacement.
		mGoalPos = mTarget.transform.position + mTarget.mVelocity;

		return true;
	}

	[Task]
	private bool SetIsTriggerPulled(bool inIsPulled)
	{
		// Starts a 1 s window that UpdateIsItemFired waits out, which is about ten ManualUpdate
		// ticks.
		mTriggerPullTime = 1f;

		mSoldier.FireIsTriggerPulled(inIsPulled, true);

		return true;
	}

	[Task]
	private void UpdateAimAtEnemy(float inAccuracy)
	{
		if(mTarget == null)
		{
			Task.current.Fail();
		}
		else
		{
			Vector3 targetPosition = mTarget.GetAimPos(mTargetAimId);
			NoFPSProjectileTargetSolution projectileSolution = new NoFPSProjectileTargetSolution();
			projectileSolution.SetTargetInfo(targetPosition, mTarget.mVelocity / Time.deltaTime, mTarget.mVelocity.magnitude / Time.deltaTime);
			mSoldier.RequestTargetSolution(ref projectileSolution);
			mAimPos = projectileSolution.mAimPos;

			//test aim
			NoFPSActorAim.Info aiminfo = new NoFPSActorAim.Info();
			mActor.RequestAimInfo(ref aiminfo);

			if(aiminfo.mAutoAimYawDiff < inAccuracy && aiminfo.mAutoAimPitchDiff < inAccuracy)
			{
				Task.current.Succeed();
			}
		}
	}

	[Task]
	private void UpdateIsItemFired()
	{
		// Succeeds once the window started by SetIsTriggerPulled has counted down.
		if(mTriggerPullTime <= 0f)
		{
			Task.current.Succeed();
		}
	}
	#endregion
}
