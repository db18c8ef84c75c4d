/*
 * Gives a soldier one weapon and one magazine when its rig loads. It routes Soldier's trigger,
 * reload, weapon-mode and target-solution events to them, and relays the weapon's fire start and
 * stop back through Soldier. Every handler except the reload-availability one dereferences
 * mActiveWeapon or mActiveMagazine, so those handlers rely on OnRigLoaded having run first.
 */
using UnityEngine;

public class SoldierInventory : MonoBehaviour
{
	#region Private
	
	NoFPSActor mActor;
	NoFPSActorPhysics.Info mPhysicsInfo;
	NoFPSItemWeapon mActiveWeapon;
	NoFPSItemMagazine mActiveMagazine;
	Soldier mSoldier;
	
	void Awake()
	{
		mActor = GetComponent<NoFPSActor>();
		
		mSoldier = GetComponent<Soldier>();
		mSoldier.HandleIsTriggerPulled += OnIsTriggerPulled;
		mSoldier.HandleRigLoaded += OnRigLoaded;
		mSoldier.HandleTargetSolutionRequest += OnTargetSolutionRequest;
		mSoldier.HandleReload += OnReload;
		mSoldier.HandleIsReloadAvailableRequest += OnIsReloadAvailableRequest;
		mSoldier.HandleNextWeaponMode += OnNextWeaponMode;
	}
	
	void OnNextWeaponMode()
	{
		mActiveWeapon.NextWeaponMode();
	}
	
	void OnIsReloadAvailableRequest(ref bool inT)
	{
		// Reload is reported available unconditionally, whatever rounds remain.
		inT = true;
	}
	
	void OnIsTriggerPulled(bool inIsPulled, bool inIsAutoAim)
	{
		if (inIsPulled) mActiveWeapon.PullTriggerStart(mActor, mActiveMagazine, inIsAutoAim);
		else mActiveWeapon.PullTriggerStop();
	}
	
	void OnActiveWeaponFireStart()
	{
		mSoldier.FireItemFireStart();
	}
	
	void OnActiveWeaponFireStop()
	{
		mSoldier.FireItemFireStop();
	}
	
	void OnReload()
	{
		// The magazine is refilled to 30 rounds before the weapon's reload starts and Soldier is
		// notified.
		mActiveMagazine.mRounds = 30;
		
		mActiveWeapon.Reload();
		mSoldier.FireReloadStarted();
	}
	
	void OnRigLoaded(SoldierRig inRig)
	{
		GameObject weaponGO = null;
		Game.sInstance.RequestWorldGameObject(ref weaponGO, "M4");
		weaponGO.SetActive(true);
		
		mActiveWeapon = weaponGO.GetComponent<NoFPSItemWeapon>();
		mActiveWeapon.HandleFireStart += OnActiveWeaponFireStart;
		mActiveWeapon.HandleFireStop += OnActiveWeaponFireStop;
        // Each newly loaded weapon starts in single-shot mode.
        mActiveWeapon.mMode = NoFPSItemWeapon.Mode.kSingle;

		GameObject magazineGO = null;
		Game.sInstance.RequestWorldGameObject(ref magazineGO, "M4MagazineRed");
		magazineGO.SetActive(true);
		
		mActiveMagazine = magazineGO.GetComponent<NoFPSItemMagazine>();
		
		mActor.FireActiveItem(mActiveWeapon);
		// Zero is given 100.0 and the magazine's projectile definition, so this call needs
		// mActiveMagazine set just above.
		mActiveWeapon.Zero(100.0f, mActiveMagazine.mProjectileDef);
		
		mActiveWeapon.Attach(inRig.mRightHandJoint);
	}
	
	void OnTargetSolutionRequest(ref NoFPSProjectileTargetSolution inTargetSolution)
	{
		// The physics info is cached in a field and refreshed on each request; its velocity feeds
		// the weapon info below.
		mActor.RequestPhysicsInfo(ref mPhysicsInfo);
		
		inTargetSolution.SetProjectileInfo(mActiveMagazine.mProjectileDef.mGravity, mActiveMagazine.mProjectileDef.mSpeed);
		inTargetSolution.SetWeaponInfo(mActiveWeapon.relasePos, mActiveWeapon.releaseRot, mPhysicsInfo.mVelocity, mActiveWeapon.zeroDis);
		
		bool isPlayer = false;
		// The player flag defaults to false unless Soldier's request sets it, and
		// CalculateSolution receives it.
		mSoldier.RequestIsPlayer(ref isPlayer);
		inTargetSolution.CalculateSolution(isPlayer);
	}
	
	#endregion
}
