/*
 * Tracks a soldier's health as a single hit point. Awake wires the actor's and rig hitbox's
 * projectile hits, plus Soldier's health and team-id requests, into this component. OnEnable
 * resets it to alive at 1.0 and fires birth, so each pooled reuse starts fresh. A lethal hit fires
 * death events, reports the team to Game, and returns the object to its pool.
 */
using UnityEngine;

public class SoldierHealth : MonoBehaviour
{
	#region Private
	
	bool mIsAlive = false;
	float mHealth;
	
	int mActorId;
	Soldier mSoldier;
	NoFPSActor mActor;
	
	void Awake()
	{
		mActor = GetComponent<NoFPSActor>();
		mActorId = mActor.GetInstanceID();
		
		mSoldier = GetComponent<Soldier>();
		
		mActor.HandleProjectileHit += OnProjectileHit;
		mSoldier.HandleRigLoaded += OnRigLoaded;
		mSoldier.HandleHealthRequest += OnHealthRequest;
		mSoldier.HandleTeamIdRequest += OnTeamIdRequest;
	}
	
	void OnEnable()
	{
		mIsAlive = true;
		mHealth = 1.0f;
		
		mSoldier.FireBirth();
	}
	
	void OnHealthRequest(ref float inT)
	{
		inT = mHealth;
	}
	
	void OnProjectileHit(NoFPSProjectilesPhysics.HitInfo inInfo)
	{
		// Hits carrying this soldier's own actor id are ignored, and so is any hit after death.
		if (inInfo.mActorInstanceId == mActorId) return;
		if (mIsAlive == false) return;
		
		// With health starting at 1.0, one hit drops it to 0.0, so every counted hit is lethal.
		mHealth--;
		Fx.Instance().FireEmitBlood(inInfo);
		
		if (mHealth <= 0.0f)
		{
			mHealth = 0.0f;
			mIsAlive = false;
			
			mSoldier.FireDeath();
			mSoldier.FireProjectileDeath(inInfo);
			
			int teamId = -1;
		    mActor.RequestTeamId(ref teamId);
			Game.sInstance.FireSoldierDeath(teamId);
			
			GetComponent<NoPoolInstance>().ReturnToPool();
		}
	}
	
	void OnRigLoaded(SoldierRig inRig)
	{
		inRig.GetComponent<NoFPSProjectileHitbox>().HandleHit += OnProjectileHit;
	}
	
	void OnTeamIdRequest(ref int inT)
	{
		mActor.RequestTeamId(ref inT);
	}
	
	#endregion
}
