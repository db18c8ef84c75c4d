/*
 * Drives a firearm's trigger, fire modes, fire rate and reload timing, and launches projectiles
 * through the NoFPSProjectiles singleton. PullTriggerStart starts the UpdateFire coroutine, which
 * shoots at the interval derived from mRoundsPerMinute while the magazine has rounds. mIsFiring
 * stays true through the cooldown after the last shot, which blocks a new pull until then. Unaimed
 * shots take their rotation from a separate "ZeroRelease" transform that Zero tilts to offset
 * projectile drop.
 */
using UnityEngine;
using System.Collections;

public class NoFPSItemWeapon : NoFPSItem
{
	public delegate void OnAction();
	public delegate void OnAction<T>(T inT);

	public event OnAction HandleDryFire;
	public event OnAction HandleFireStart;
	public event OnAction HandleFireStop;
	public event OnAction<Vector3> HandleFire;

	public enum Mode
	{
		kSingle,
		kBurst,
		kFull,
	}

	bool mIsFiring;
	bool mIsTriggerHeld;
	bool mIsReloading;

	float mFireT;
	float mFireTime;
	float mZeroDis = 100.0f;
	
	int mModeIndex;

	Transform mZeroReleaseTrans;

	public float zeroDis
	{
		get { return mZeroDis; }
	}

	public Mode mMode;
	public Mode[] mModes =
	{
		Mode.kSingle, Mode.kBurst, Mode.kFull
	};

	public float mSightOffset = 0.1f;
	public float mReloadTime = 2.0f;
	public int mRoundsPerMinute = 700;
	public int mBurstCount = 3;

	public Transform mReleaseTrans;

	public Quaternion releaseRot
	{
		get { return mReleaseTrans.rotation; }
	}
	
	public Vector3 relasePos
	{
		get { return mReleaseTrans.position; }
	}

	public Vector3 mAttachOffsetPos;
	public Vector3 mAttachOffsetRot;
	
	void Awake()
	{
		// Seconds between shots: 700 rounds per minute is 11.67 per second, which gives about
		// 0.0857 s.
		mFireTime = 1.0f / (mRoundsPerMinute / 60.0f);

		if (mModes == null || mModes.Length == 0)
		{
			mModes = new Mode[1];
			mModes[0] = Mode.kSingle;
		}

		// Holds the zeroed aim rotation, so Zero must not run before Awake has created it.
		GameObject aGameObject = new GameObject("ZeroRelease");
		mZeroReleaseTrans = aGameObject.transform;
		NoUtil.Parent(mReleaseTrans, mZeroReleaseTrans, true);
	}

	public void Attach(Transform inTrans)
	{
		NoUtil.Parent(inTrans, this.transform, true);
		this.transform.localPosition = mAttachOffsetPos;
		this.transform.Rotate(mAttachOffsetRot, Space.World);
	}

	public void Detach()
	{
		this.transform.parent = null;
	}

	void OnDrawGizmos()
	{
		if (mReleaseTrans == null)
		{
			return;
		}
	}

	/// <summary>
	/// Steps through mModes and wraps around: with three modes, index 2 advances to 3 and resets to
	/// 0.
	/// </summary>
	public void NextWeaponMode()
	{
		mModeIndex++;

		if (mModeIndex >= mModes.Length)
		{
			mModeIndex = 0;
		}

		mMode = mModes[mModeIndex];
	}

	public void PullTriggerStart(NoFPSActor inActor, NoFPSItemMagazine inMag, bool inIsAutoAim = false)
	{
		// A held trigger, or a firing coroutine still in cooldown, ignores new pulls, so only one
		// UpdateFire runs at a time.
		if (mIsTriggerHeld || mIsFiring || !this.gameObject.activeInHierarchy)
		{
			return;
		}

		if (mIsReloading)
		{
			if (HandleDryFire != null)
			{
				HandleDryFire();
			}

			return;
		}

		mIsTriggerHeld = true;

		StartCoroutine(UpdateFire(inActor, inMag, inIsAutoAim));
	}

	public void PullTriggerStop()
	{
		mIsTriggerHeld = false;
	}

	/// <summary>
	/// Only starts a timer that blocks firing for mReloadTime seconds; the magazine's round count
	/// is not changed here.
	/// </summary>
	public void Reload()
	{
		if (!mIsReloading)
		{
			StartCoroutine(UpdateReload());
		}
	}

	IEnumerator UpdateFire(NoFPSActor inActor, NoFPSItemMagazine inMag, bool inIsAutoAim)
	{
		// mFireT starts at zero, so the first shot is immediate, and each later shot waits for
		// mFireTime to elapse.
		mFireT = 0.0f;
		mIsFiring = true;

		int aFireCount = 0;
		switch (mMode)
		{
			case Mode.kSingle:
				{
					aFireCount = 1;
					break;
				}
			case Mode.kBurst:
				{
					aFireCount = mBurstCount;
					break;
				}
			case Mode.kFull:
				{
					aFireCount = int.MaxValue;
					break;
				}
		}

		while (aFireCount > 0 && inMag.mRounds > 0 && this.gameObject.activeInHierarchy)
		{
			mFireT -= Time.deltaTime;

			if (mFireT <= 0.0f)
			{
				if (HandleFireStart != null)
				{
					HandleFireStart();
				}

				// HandleFireStart is raised once per shot, one frame before the round is spent and
				// the projectile is launched.
				yield return null;

				inMag.mRounds--;

				mFireT = mFireTime;
				aFireCount--;

				// Full auto starts with int.MaxValue shots and ends only on trigger release or an
				// empty magazine.
				if (mMode == Mode.kFull && !mIsTriggerHeld)
				{
					aFireCount = 0;
				}

				NoFPSActorPhysics.Info aActorPhysicsInfo = new NoFPSActorPhysics.Info();
				inActor.RequestPhysicsInfo(ref aActorPhysicsInfo);
				
				if (inIsAutoAim)
				{
					NoFPSActorAim.Info aAimInfo = new NoFPSActorAim.Info();
					inActor.RequestAimInfo(ref aAimInfo);
					// Aims straight from the release point at the actor's auto-aim position,
					// bypassing the zeroed rotation.
					Quaternion aAimRot = Quaternion.LookRotation(Vector3.Normalize(aAimInfo.mAutoAimPos - mReleaseTrans.position));
					NoFPSProjectiles.Instance().FireProjectile(inMag.mProjectileDef, inActor.GetInstanceID(), aActorPhysicsInfo.mVelocity, mReleaseTrans.position, aAimRot);
				}
				else
				{
					NoFPSProjectiles.Instance().FireProjectile(inMag.mProjectileDef, inActor.GetInstanceID(), aActorPhysicsInfo.mVelocity, mReleaseTrans.position, mZeroReleaseTrans.rotation);
				}

				if (HandleFire != null)
				{
					HandleFire(aActorPhysicsInfo.mVelocity);
				}
			}

			yield return null;
		}

		// Dry fire triggers only if the trigger is still held when the magazine runs empty.
		if (mIsTriggerHeld && inMag.mRounds == 0 && HandleDryFire != null)
		{
			HandleDryFire();
		}

		// Waits out the remaining interval, so a quick re-pull cannot beat the fire rate.
		if (mFireT > 0.0f)
		{
			while (mFireT > 0.0f)
			{
				mFireT -= Time.deltaTime;
				yield return null;
			}
		}

		mIsFiring = false;

		if (HandleFireStop != null)
		{
			HandleFireStop();
		}
	}

	IEnumerator UpdateReload()
	{
		float aT = mReloadTime;

		mIsReloading = true;

		while (aT > 0.0f)
		{
			aT -= Time.deltaTime;
			yield return null;
		}

		mIsReloading = false;
	}

	public void Zero(float inDis, NoFPSProjectileDef inProjectileDef)
	{
		mZeroDis = inDis;

		// Resetting to the release rotation first keeps repeated zeroing from compounding.
		mZeroReleaseTrans.rotation = mReleaseTrans.rotation;

		Vector3 aPoint = mZeroReleaseTrans.forward * inDis;
		float aDrop = inProjectileDef.GetDrop(inDis);
		// GetDrop is negative under default gravity, so subtracting it raises the aim point: at
		// 100 units with speed 250 the drop is -0.784, which lifts the point by 0.884 with a 0.1
		// sight offset.
		aPoint = aPoint + mZeroReleaseTrans.up * (-aDrop + mSightOffset);

		mZeroReleaseTrans.LookAt(mZeroReleaseTrans.position + aPoint, mZeroReleaseTrans.up);
	}
}
