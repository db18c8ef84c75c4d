/*
 * Computes a lead aim point for a gravity-affected projectile fired at a moving target. Callers
 * fill the struct through SetWeaponInfo, SetProjectileInfo and SetTargetInfo, then call
 * CalculateSolution. CalculateSolution solves the intercept time, predicts the target and
 * projectile positions, and writes mPredictedProjectilePos and mAimPos. Because this is a struct,
 * calling the setters on a copy leaves the original unchanged.
 */
using UnityEngine;

public struct NoFPSProjectileTargetSolution
{
	public float mProjectileGravity;
	public float mProjectileSpeed;
	public float mTargetSpeed;
	public float mZeroDis;

	public Quaternion mProjectileReleaseRot;

	public Vector3 mAimPos;
	public Vector3 mTargetPos;
	public Vector3 mTargetVel;
	public Vector3 mPredictedProjectilePos;
	public Vector3 mProjectileReleasePos;
	public Vector3 mProjectileReleaseVel;

	public bool CalculateSolution(bool inIsZeroUsed = true)
	{
		// Uses position and velocity relative to the launcher, so the shooter's own motion is part
		// of the intercept.
		float aTof = GetTimeOfFlight(mProjectileSpeed, mTargetPos - mProjectileReleasePos, mTargetVel - mProjectileReleaseVel);

		// A zero time means there is no intercept, or the target is at the release point; the
		// method returns false and leaves the outputs unchanged.
		if (aTof == 0.0f)
		{
			return false;
		}

		float aDis;
		Quaternion aRot;
		Quaternion aFireRot;
		Vector3 aDrop;
		Vector3 aZeroPoint;
		Vector3 aProjectilePos;

		Vector3 aTargetPredictedPos = mTargetPos + mTargetVel * aTof;
		aDis = Vector3.Distance(aTargetPredictedPos, mProjectileReleasePos);
		aFireRot = Quaternion.LookRotation(aTargetPredictedPos - mProjectileReleasePos, mProjectileReleaseRot * Vector3.up);

		if (inIsZeroUsed)
		{
			// With zeroing, the barrel points at a spot GetDrop(mZeroDis) below the zero point,
			// measured along the fire direction's up axis.
			aZeroPoint = mProjectileReleasePos + aFireRot * Vector3.forward * mZeroDis;
			aDrop = aFireRot * Vector3.up * -GetDrop(mZeroDis);
			aRot = Quaternion.LookRotation(aZeroPoint + aDrop - mProjectileReleasePos);
		}
		else
		{
			aRot = Quaternion.LookRotation(Vector3.Normalize(aTargetPredictedPos - mProjectileReleasePos));
		}

		// Straight-line position at the target's distance; then GetDrop is added to world y, and
		// the launcher's motion over the flight time is added.
		aProjectilePos = mProjectileReleasePos + aRot * Vector3.forward * aDis;
		aProjectilePos.y += GetDrop(aDis);
		aProjectilePos += mProjectileReleaseVel * aTof;
		mPredictedProjectilePos = aProjectilePos;

		Vector3 aProjectileDelta = Quaternion.LookRotation(mTargetPos - mProjectileReleasePos) * (aTargetPredictedPos - aProjectilePos);

		// Example: delta z of 10 at speed 100 gives 0.1 s; flight time 0.5 with gravity 9.81 gives
		// aVel 4.905, so the height correction is about 0.49.
		float aTimeDiff = aProjectileDelta.z / mProjectileSpeed;
		float aVel = aTof * mProjectileGravity;
		float aHeightDiff = aTimeDiff * aVel;
		
		// Mirrors the predicted miss around the target, so a shot predicted 2 m low is aimed 2 m
		// high.
		mAimPos = aTargetPredictedPos + (aTargetPredictedPos - aProjectilePos);
		mAimPos.y += aHeightDiff;

		return true;
	}

	/// <summary>
	/// Solves |P + V·t| = s·t, which is (V²−s²)t² + 2(V·P)t + |P|² = 0, and returns 0 when there is
	/// no usable root. When relative velocity is near zero it uses distance/speed, e.g. 100 m at 50
	/// m/s gives 2 s.
	/// </summary>
	float GetTimeOfFlight(float shotSpeed, Vector3 targetRelativePosition, Vector3 targetRelativeVelocity)
	{
		float velocitySquared = targetRelativeVelocity.sqrMagnitude;

		if (velocitySquared < 0.001f)
		{
			return targetRelativePosition.magnitude / shotSpeed;
		}

		float a = velocitySquared - shotSpeed * shotSpeed;

		// When relative speed nearly equals shot speed, the quadratic term vanishes and the linear
		// equation is solved directly.
		if (Mathf.Abs(a) < 0.001f)
		{
			float t = -targetRelativePosition.sqrMagnitude /
			(
				2f * Vector3.Dot(targetRelativeVelocity, targetRelativePosition)
			);
			return Mathf.Max(t, 0f); //don't shoot back in time
		}

		float b = 2f * Vector3.Dot(targetRelativeVelocity, targetRelativePosition);
		float c = targetRelativePosition.sqrMagnitude;
		float determinant = b * b - 4f * a * c;

		if (determinant > 0f)
		{ //determinant > 0; two intercepts
			float t1 = (-b + Mathf.Sqrt(determinant)) / (2f * a);
			float t2 = (-b - Mathf.Sqrt(determinant)) / (2f * a);

			// Takes the smallest positive root, which is the earliest interception.
			if (t1 > 0f)
			{
				if (t2 > 0f)
				{
					return Mathf.Min(t1, t2); //both are positive
				}
				else
				{
					return t1; //only t1 is positive
				}
			}
			else
			{
				return Mathf.Max(t2, 0f); //don't shoot back in time
			}
		}
		else if (determinant < 0f)//determinant < 0; no intercept path
		{
			return 0f;
		}
		else//determinant = 0; one intercept path
		{
			return Mathf.Max(-b / (2f * a), 0f);  //don't shoot back in time
		}
	}

	/// <summary>
	/// Uses ½·g·t² with t = distance/speed, e.g. 100 m at 50 m/s with g 9.81 gives t = 2 and a drop
	/// of 19.62.
	/// </summary>
	float GetDrop(float inDis)
	{
		float aTof = inDis / mProjectileSpeed;
		return 0.5f * mProjectileGravity * aTof * aTof;
	}

	public void SetWeaponInfo(Vector3 inProjectileReleasePos, Quaternion inProjectileReleaseRot, Vector3 inProjectileReleaseVel, float inZeroDis)
	{
		mProjectileReleasePos = inProjectileReleasePos;
		mProjectileReleaseRot = inProjectileReleaseRot;
		mProjectileReleaseVel = inProjectileReleaseVel;
		mZeroDis = inZeroDis;
	}

	public void SetProjectileInfo(float inGravity, float inSpeed)
	{
		mProjectileGravity = inGravity;
		mProjectileSpeed = inSpeed;
	}

	public void SetTargetInfo(Vector3 inTargetPos, Vector3 inTargetVel, float inTargetSpeed)
	{
		mTargetPos = inTargetPos;
		mTargetVel = inTargetVel;
		mTargetSpeed = inTargetSpeed;
	}
}
