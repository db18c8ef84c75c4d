/*
 * Plays the fire or dry-fire sound whenever the sibling weapon raises HandleFire or HandleDryFire;
 * the required weapon component is looked up in Awake.
 */
using UnityEngine;

[RequireComponent (typeof(NoFPSItemWeapon))] 
public class NoFPSItemWeaponAudio : MonoBehaviour
{
	public AudioSource mFire;
	public AudioSource mDryFire;
	
	NoFPSItemWeapon mWeapon;

	void Awake()
	{
		mWeapon = GetComponent<NoFPSItemWeapon>();
		mWeapon.HandleFire += this.OnFire;
		mWeapon.HandleDryFire += this.OnDryFire;
	}

	void OnDryFire()
	{
		mDryFire.Play();
	}

	void OnFire(Vector3 inWeaponVel)
	{
		mFire.Play();
	}
}
