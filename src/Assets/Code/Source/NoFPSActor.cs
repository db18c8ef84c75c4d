/*
 * Relays calls between an actor's parts without the parts referencing each other. A Fire method
 * broadcasts an action; a Request method passes a value by ref through every subscriber. Parts
 * such as NoFPSActorAim subscribe in their Awake. A Request with no subscriber returns the
 * caller's starting value unchanged, which is why callers seed it with a default such as -1. The
 * hub's only wiring of its own forwards the hits of a hitbox on the same object to
 * HandleProjectileHit.
 */
using UnityEngine;

/**
 * @class NoFPSActor
 * The actor's event hub: its parts (Aim, Nav, Physics, Team) listen, the game calls.
 */
public class NoFPSActor : MonoBehaviour
{
	/// <summary>
	/// Delegate shapes shared by the events: OnAction carries arguments out, and OnRequest takes
	/// its first argument by ref so listeners can write the answer into it.
	/// </summary>
	public delegate void OnAction();
	public delegate void OnAction<T>(T inT);
	public delegate void OnAction<T,U>(T inT, U inU);
	public delegate void OnAction<T,U,V>(T inT, U inU, V inV);
	public delegate void OnRequest<T>(ref T inT);
	public delegate void OnRequest<T,U>(ref T inT, U inU);

	public event OnAction<NoFPSItem> HandleActiveItem;
	public event OnAction<Vector3,float> HandleAimAt;
	public event OnAction<float,float> HandleAimInput;
	public event OnAction<NoFPSActorNav.AvoidancePriority> HandleAvoidancePriority;
	public event OnAction<Vector3> HandleMove;
	public event OnAction<Vector3,float,float> HandleNavAgentGoal;
	public event OnAction<Vector3> HandleNavAgentPos;
	public event OnAction HandleNavAgentReset;
	public event OnAction<float,float> HandlePitchLimits;
	public event OnAction<NoFPSProjectilesPhysics.HitInfo> HandleProjectileHit;
	public event OnAction<int> HandleTeamId;
	/// <summary>
	/// With several subscribers, the ref value passes through them in subscription order; each sees
	/// the previous one's write, and the value after the last is what the caller gets.
	/// </summary>
	public event OnRequest<NoFPSActorAim.Info> HandleAimInfoRequest;
	public event OnRequest<bool> HandleIsStuckRequest;
	public event OnRequest<Vector3> HandleLocalVelRequest;
	public event OnRequest<float> HandleMaxSpeedRequest;
	public event OnRequest<Vector3,Vector3> HandleMoveInputRequest;
	public event OnRequest<NoFPSActorNav.Info> HandleNavInfoRequest;
	public event OnRequest<NoFPSActorPhysics.Info> HandlePhysicsInfoRequest;
	public event OnRequest<int> HandleTeamIdRequest;
	public event OnRequest<Vector3> HandleYawLocalPosRequest;

	private void Awake()
	{
		// a hitbox on the actor's own object reports its hits through the actor
		NoFPSProjectileHitbox aHitbox = GetComponent<NoFPSProjectileHitbox>();
		// Without a hitbox on this object, the actor gets projectile hits only through
		// FireProjectileHit calls from elsewhere.
		if (aHitbox != null)
			aHitbox.HandleHit += FireProjectileHit;
	}

	public void FireActiveItem(NoFPSItem inItem)
	{
		// Every Fire and Request method checks for subscribers first, since invoking an event that
		// has none throws.
		if (HandleActiveItem != null)
			HandleActiveItem(inItem);
	}

	public void FireAimAt(Vector3 inPos, float inSpeed)
	{
		if (HandleAimAt != null)
			HandleAimAt(inPos, inSpeed);
	}

	public void FireAimInput(float inYaw, float inPitch)
	{
		if (HandleAimInput != null)
			HandleAimInput(inYaw, inPitch);
	}

	public void FireAvoidancePriority(NoFPSActorNav.AvoidancePriority inPriority)
	{
		if (HandleAvoidancePriority != null)
			HandleAvoidancePriority(inPriority);
	}

	public void FireMove(Vector3 inInput)
	{
		if (HandleMove != null)
			HandleMove(inInput);
	}

	public void FireNavAgentGoal(Vector3 inPos, float inSpeed, float inAccel)
	{
		if (HandleNavAgentGoal != null)
			HandleNavAgentGoal(inPos, inSpeed, inAccel);
	}

	public void FireNavAgentPos(Vector3 inPos)
	{
		if (HandleNavAgentPos != null)
			HandleNavAgentPos(inPos);
	}

	public void FireNavAgentReset()
	{
		if (HandleNavAgentReset != null)
			HandleNavAgentReset();
	}

	public void FirePitchLimits(float inUp, float inDown)
	{
		if (HandlePitchLimits != null)
			HandlePitchLimits(inUp, inDown);
	}

	public void FireProjectileHit(NoFPSProjectilesPhysics.HitInfo inHitInfo)
	{
		if (HandleProjectileHit != null)
			HandleProjectileHit(inHitInfo);
	}

	/// <summary>
	/// Listeners are reached even while the object is inactive; Battle sends the player's team this
	/// way before activating it.
	/// </summary>
	public void FireTeamId(int inTeamId)
	{
		if (HandleTeamId != null)
			HandleTeamId(inTeamId);
	}

	public void RequestAimInfo(ref NoFPSActorAim.Info inInfo)
	{
		if (HandleAimInfoRequest != null)
			HandleAimInfoRequest(ref inInfo);
	}

	public void RequestIsStuck(ref bool inIsStuck)
	{
		if (HandleIsStuckRequest != null)
			HandleIsStuckRequest(ref inIsStuck);
	}

	public void RequestLocalVel(ref Vector3 inVel) // world velocity into the actor's yaw frame
	{
		if (HandleLocalVelRequest != null)
			HandleLocalVelRequest(ref inVel);
	}

	public void RequestMaxSpeed(ref float inSpeed)
	{
		if (HandleMaxSpeedRequest != null)
			HandleMaxSpeedRequest(ref inSpeed);
	}

	/// <summary>
	/// The goal position goes by value; listeners read it and write the move input.
	/// </summary>
	public void RequestMoveInput(ref Vector3 inInput, Vector3 inGoalPos)
	{
		if (HandleMoveInputRequest != null)
			HandleMoveInputRequest(ref inInput, inGoalPos);
	}

	public void RequestNavInfo(ref NoFPSActorNav.Info inInfo)
	{
		if (HandleNavInfoRequest != null)
			HandleNavInfoRequest(ref inInfo);
	}

	public void RequestPhysicsInfo(ref NoFPSActorPhysics.Info inInfo)
	{
		if (HandlePhysicsInfoRequest != null)
			HandlePhysicsInfoRequest(ref inInfo);
	}

	/// <summary>
	/// The starting value comes back when no team part is subscribed.
	/// </summary>
	public void RequestTeamId(ref int inTeamId)
	{
		if (HandleTeamIdRequest != null)
			HandleTeamIdRequest(ref inTeamId);
	}

	public void RequestYawLocalPos(ref Vector3 inPos) // world point into the actor's yaw frame around its position
	{
		if (HandleYawLocalPosRequest != null)
			HandleYawLocalPosRequest(ref inPos);
	}
}
