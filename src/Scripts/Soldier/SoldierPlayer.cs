/*
 * Turns each input update from NoFPSInput into calls on the Soldier and NoFPSActor: aim, clamped
 * movement, trigger, reload, weapon mode, stance, lean and zoom. Each LateUpdate places the
 * NoFPSCamera at the soldier's eye with the actor's aim rotation and the item the actor last
 * reported as active. The component also answers the soldier's is-player request with true.
 */
using UnityEngine;

/**
 * @class SoldierPlayer
 * Hands the player's input to its soldier and moves the camera with it.
 */
[RequireComponent(typeof(NoFPSInput))]
[RequireComponent(typeof(NoFPSCamera))]
public class SoldierPlayer : MonoBehaviour
{
	private bool mIsZoomItem;

	private NoFPSActor mActor;
	private NoFPSActorAim.Info mAimInfo;
	private NoFPSCamera mCamera;
	private NoFPSInput mInput;
	private NoFPSItem mActiveItem;

	private Soldier mSoldier;

	private void Awake()
	{
		mActor = GetComponent<NoFPSActor>();
		mCamera = GetComponent<NoFPSCamera>();
		mInput = GetComponent<NoFPSInput>();
		mSoldier = GetComponent<Soldier>();

		mActor.HandleActiveItem += OnActiveItem;
		mInput.HandleUpdated += OnInputUpdated;
		mSoldier.HandleIsPlayerRequest += OnIsPlayerRequest;
	}

	private void LateUpdate()
	{
		Vector3 eyePos = Vector3.zero;
		mSoldier.RequestEyePos(ref eyePos);
		mActor.RequestAimInfo(ref mAimInfo);
		// mActiveItem stays null until the actor raises HandleActiveItem.
		mCamera.LateUpdateCamera(eyePos, mAimInfo.mAimRot, mActiveItem);
	}

	private void OnActiveItem(NoFPSItem inItem)
	{
		mActiveItem = inItem;
	}

	private void OnInputUpdated()
	{
		mActor.FireAimInput(mInput.yaw, mInput.pitch);

		Vector3 move = mInput.move;
		mSoldier.RequestClampedMoveInput(ref move, mInput.isSprint);
		if(mInput.isWalk)
		{
			// Halving is applied after the soldier's clamp, so walking halves whatever the clamp
			// returns.
			move *= 0.5f;
		}
		mActor.FireMove(move);

		mSoldier.FireIsTriggerPulled(mInput.isTrigger, false);

		if(mInput.isReload)
		{
			bool isReloadAvailable = false;
			mSoldier.RequestIsReloadAvailable(ref isReloadAvailable);
			if(isReloadAvailable)
			{
				mSoldier.FireReload();
			}
		}

		if(mInput.isNextWeaponMode)
		{
			mSoldier.FireNextWeaponMode();
		}

		if(mInput.isStanceUp)
		{
			mSoldier.FireStanceUp();
		}

		if(mInput.isStanceDown)
		{
			mSoldier.FireStanceDown();
		}

		mSoldier.FireLean(mInput.lean);
		mSoldier.FireUpdateVis();

		mCamera.Zoom(mInput.isZoom ? 1f : 0f);

		// Toggles on every change of the input, so a press from false to true toggles once and the
		// release toggles again.
		if(mInput.isZoomItem != mIsZoomItem)
		{
			mIsZoomItem = mInput.isZoomItem;
			mCamera.ZoomItemToggle(mActiveItem);
		}
	}

	private void OnIsPlayerRequest(ref bool inT)
	{
		inT = true;
	}
}
