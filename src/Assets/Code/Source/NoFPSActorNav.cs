/*
 * Drives a NavMeshAgent that lives on its own GameObject as the path guide for an NoFPSActor, and
 * is wired to the actor only through the handler events hooked in Awake. Goals and positions
 * arrive in world space and are stored in agent space, which is world minus NoFPSOrigin.offset;
 * reported positions add the offset back. A periodic ManualUpdate requests the route in legs of at
 * most 10 units and accumulates travel time. The stuck query compares that time against a budget
 * worked out when the goal was set.
 */
using UnityEngine;
using UnityEngine.AI;

/**
 * @class NoFPSActorNav
 */
public class NoFPSActorNav : MonoBehaviour
{
	private const float kMaxStuckTime = 1.0f;
	private const float kManualUpdateTime = 0.1f;

	public struct Info
	{
		public float mAccel;
		public float mSpeed;
		public Quaternion mRot;
		public Vector3 mNavAgentWorldPos;
		public Vector3 mGoalWorldPos;
	}

	public enum AvoidancePriority
	{
		kTier0,
		kTier1,
		kTier2,
		kTier3,
		kTier4,
		kTier5,
		kTier6,
		kTier7,
		kTier8,
		kTier9,
		kTier10
	}

	private bool mIsSettingGoal;
	private float mTravelTime;
	/// <summary>
	/// Budget checked by OnIsStuck; it stays at float.MaxValue until the first goal, so the actor
	/// never reads as stuck before then.
	/// </summary>
	private float mMaxTravelTime;
	private NavMeshAgent mNavAgent;
	private NoFPSActor mActor;
	private Vector3 mGoalPos;

	private void Awake()
	{
		// create navigation agent
		var aNavMeshAgentObj = new GameObject();
		aNavMeshAgentObj.name = "NavMeshAgent";
		mNavAgent = aNavMeshAgentObj.AddComponent<NavMeshAgent>();
		// Zero speed and acceleration keep the agent still until OnNavAgentGoal supplies values;
		// with autoRepath off, new routes come only from ManualUpdate.
		mNavAgent.speed = 0.0f;
		mNavAgent.acceleration = 0.0f;
		mNavAgent.angularSpeed = 360.0f;
		mNavAgent.autoBraking = true;
		mNavAgent.autoRepath  = false;
		mNavAgent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
		mMaxTravelTime = float.MaxValue;

		// setup action functions
		mActor = GetComponent<NoFPSActor>();
		mActor.HandleNavAgentGoal += OnNavAgentGoal;
		mActor.HandleNavAgentPos  += OnNavAgentPos;
		mActor.HandleNavInfoRequest += OnNavInfoRequest;
		mActor.HandleMoveInputRequest += OnMoveInputRequest;
		mActor.HandleAvoidancePriority += OnAvoidancePriority;
		mActor.HandleIsStuckRequest += OnIsStuck;
		mActor.HandleNavAgentReset += OnNavAgentReset;

		// manually update our agent
		NoUpdate.Instance().AddUpdate(kManualUpdateTime, ManualUpdate);
	}

	private void Start()
	{
		mNavAgent.name = gameObject.name + "NavMeshAgent";
	}

	/// <summary>
	/// Integer Random.Range excludes its upper bound, so each tier draws from its own band: kTier1
	/// gives 1 to 9, kTier5 gives 40 to 49, kTier10 gives 90 to 99, and kTier0 is always 0.
	/// </summary>
	private void OnAvoidancePriority(AvoidancePriority inPriority)
	{
		switch(inPriority)
		{
		case AvoidancePriority.kTier0:
			mNavAgent.avoidancePriority = 0;
		break;
		case AvoidancePriority.kTier1:
			mNavAgent.avoidancePriority = Random.Range(1, 10);
		break;
		case AvoidancePriority.kTier2:
			mNavAgent.avoidancePriority = Random.Range(10, 20);
		break;
		case AvoidancePriority.kTier3:
			mNavAgent.avoidancePriority = Random.Range(20, 30);
		break;
		case AvoidancePriority.kTier4:
			mNavAgent.avoidancePriority = Random.Range(30, 40);
		break;
		case AvoidancePriority.kTier5:
			mNavAgent.avoidancePriority = Random.Range(40, 50);
		break;
		case AvoidancePriority.kTier6:
			mNavAgent.avoidancePriority = Random.Range(50, 60);
		break;
		case AvoidancePriority.kTier7:
			mNavAgent.avoidancePriority = Random.Range(60, 70);
		break;
		case AvoidancePriority.kTier8:
			mNavAgent.avoidancePriority = Random.Range(70, 80);
		break;
		case AvoidancePriority.kTier9:
			mNavAgent.avoidancePriority = Random.Range(80, 90);
		break;
		case AvoidancePriority.kTier10:
			mNavAgent.avoidancePriority = Random.Range(90, 100);
		break;
		}
	}

	private void OnDrawGizmos()
	{
		if (mNavAgent == null)
		{
			return;
		}

		Gizmos.color = Color.magenta;
		Gizmos.DrawWireSphere(mNavAgent.transform.position, 0.25f);
		Gizmos.DrawSphere(mNavAgent.destination, 0.25f);
	}

	private void OnDestroy()
	{
		// Must use the same interval and callback as the AddUpdate call in Awake. The agent object
		// has no parent, so it is destroyed explicitly.
		NoUpdate.Instance().RemoveUpdate(kManualUpdateTime, ManualUpdate);
		if (mNavAgent != null)
		{
			Destroy(mNavAgent.gameObject);
		}
	}

	private void OnIsStuck(ref bool inT)
	{
		if (mTravelTime > mMaxTravelTime)
		{
			inT = true;
		}
		else
		{
			inT = false;
		}
	}

	/// <summary>
	/// inGoalPos is a by-value copy rewritten by RequestYawLocalPos; its x and z become axis input
	/// clamped to [-1, 1], and inInput.y is untouched.
	/// </summary>
	private void OnMoveInputRequest(ref Vector3 inInput, Vector3 inGoalPos)
	{
		mActor.RequestYawLocalPos(ref inGoalPos);
		inInput.x = Mathf.Clamp(inGoalPos.x, -1.0f, 1.0f);
		inInput.z = Mathf.Clamp(inGoalPos.z, -1.0f, 1.0f);
	}

	private void OnNavAgentPos(Vector3 inT)
	{
		mNavAgent.Warp(inT - NoFPSOrigin.offset);
	}

	private void OnNavAgentGoal(Vector3 inT, float inSpeed, float inAccel)
	{
		mGoalPos = inT - NoFPSOrigin.offset;
		mNavAgent.speed = inSpeed;
		mNavAgent.acceleration = inAccel;
		mTravelTime = 0.0f;
		// Budget is three times the straight-line travel time from the agent's current position:
		// 20 units at speed 5 takes 4 seconds, so the actor counts as stuck after 12.
		mMaxTravelTime = 3.0f * (Vector3.Distance(mNavAgent.transform.position, mGoalPos) / mNavAgent.speed);
	}

	private void OnNavAgentReset()
	{
		// Warps the agent onto the actor and makes that spot the goal with zero speed, which halts
		// the agent.
		OnNavAgentPos(transform.position);
		OnNavAgentGoal(transform.position, 0.0f, 0.0f);
	}

	private void OnNavInfoRequest(ref Info inT)
	{
		inT.mAccel = mNavAgent.acceleration;
		inT.mSpeed = mNavAgent.speed;
		inT.mRot = mNavAgent.gameObject.transform.rotation;
		inT.mNavAgentWorldPos = mNavAgent.transform.position + NoFPSOrigin.offset;
		inT.mGoalWorldPos = mGoalPos + NoFPSOrigin.offset;
	}

	private void ManualUpdate()
	{
		if (mNavAgent.isOnNavMesh)
		{
			// Plans only when there is no path and none is pending, so each leg is followed to its
			// end before the next is requested.
			if (!mNavAgent.hasPath && !mNavAgent.pathPending)
			{
				var aDistance = Vector3.Distance(mNavAgent.transform.position, mGoalPos);
				Vector3 aGoal;

				// A goal 25 units away yields a destination 10 units along the straight line
				// toward it; a further leg is requested once that path is finished.
				if(aDistance > 10.0f)
				{
					aGoal = mNavAgent.transform.position + Vector3.Normalize(mGoalPos - mNavAgent.transform.position) * 10.0f;
				}
				else
				{
					aGoal = mGoalPos;
				}
				mNavAgent.SetDestination(aGoal);
			}
		}
		// Accumulates even when the agent is off the navmesh, so an agent that cannot path still
		// runs past its budget.
		mTravelTime += kManualUpdateTime;
	}
}
