/*
 * Event hub for projectile firing: callers reach the lazily created singleton and raise events,
 * and the subscribers registered on it do the work. With no subscriber, each call does nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class NoFPSProjectiles : MonoBehaviour
{
	public delegate void OnRequest<T>(ref T inT);
	public delegate void OnAction<T>(T inT);
	public delegate void OnAction<T, U, V, W, X>(T inT, U inU, V inV, W inW, X inX);

	public event OnAction<int> HandleCollisionMask;
	public event OnAction<NoFPSProjectileDef, int, Vector3, Vector3, Quaternion> HandleFireProjectile;
	public event OnRequest<List<NoFPSProjectilesPhysics.Projectile>> HandleActiveProjectilesRequest;

	static NoFPSProjectiles sInstance;

	public void FireCollisionMask(int inMask)
	{
		if (HandleCollisionMask != null)
		{
			HandleCollisionMask(inMask);
		}
	}

	public void FireProjectile(NoFPSProjectileDef inDef, int inActorId, Vector3 inActorVel, Vector3 inReleasePos, Quaternion inReleaseRot)
	{
		if (HandleFireProjectile != null)
		{
			HandleFireProjectile(inDef, inActorId, inActorVel, inReleasePos, inReleaseRot);
		}
	}

	public static NoFPSProjectiles Instance()
	{
		// Unity's overloaded null check also catches a destroyed instance, so a fresh GameObject
		// with the physics and renderer components is created again.
		if (sInstance == null)
		{
			GameObject aGameObject = new GameObject("NoFPSProjectiles");
			sInstance = aGameObject.AddComponent<NoFPSProjectiles>();
			aGameObject.AddComponent<NoFPSProjectilesPhysics>();
			aGameObject.AddComponent<NoFPSProjectilesRenderer>();
		}

		return sInstance;
	}

	/// <summary>
	/// The handler receives the list by ref and may fill or replace it; without a handler, the
	/// caller's list comes back unchanged.
	/// </summary>
	public void RequestActiveProjectiles(ref List<NoFPSProjectilesPhysics.Projectile> inProjectiles)
	{
		if (HandleActiveProjectilesRequest != null)
		{
			HandleActiveProjectilesRequest(ref inProjectiles);
		}
	}
}
