/*
 * Relays each projectile hit passed to FireHit to HandleHit subscribers, and carries a drag value.
 */
using UnityEngine;

public class NoFPSProjectileHitbox : MonoBehaviour
{
	public delegate void OnAction<T>(T inT);

	public event OnAction<NoFPSProjectilesPhysics.HitInfo> HandleHit;

	public float mDrag = 1.0f;

	public void FireHit(NoFPSProjectilesPhysics.HitInfo inHitInfo)
	{
		if (HandleHit != null)
		{
			HandleHit(inHitInfo);
		}
	}
}
