/*
 * Asset holding a projectile's look and ballistics. GetDrop returns vertical displacement as half
 * of gravity times flight time squared, ignoring any loss of speed.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MyProjectileDef", menuName = "NoFPS/NoFPSProjectileDef")]
public class NoFPSProjectileDef : ScriptableObject
{
	public Mesh mMesh;
	public Material mMaterial;

	public float mSpeed = 250.0f;
	public float mMinSpeed = 10.0f;
	public float mLife = 10.0f;
	public float mGravity = -9.8f;

	[Range(0.0f, 1.0f)]
	public float mRicochetRange = 0.5f;

	[Range(0.0f, 45.0f)]
	public float mRicochetDeviation = 10.0f;

	public float mMass = 0.01f;

	public float GetDrop(float inDistance = 100.0f)
	{
		// At 100 units and speed 250, the flight takes 0.4 s.
		float aDuration = inDistance / mSpeed;
		float aDrop = 0.5f * mGravity * aDuration * aDuration;
		return aDrop;
	}
}
