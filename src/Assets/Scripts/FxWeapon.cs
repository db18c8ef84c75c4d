using UnityEngine;
using System;

public class FxWeapon : MonoBehaviour
{
    public  ParticleSystem      mMuzzleFlashPS;
    public  ParticleSystem      mShellPS;

    void Awake()
	{
        GetComponent<NoFPSItemWeapon>().HandleFire += OnFire;
	}

    void        OnFire                                  ( Vector3 inWeaponVel )
    {
        mMuzzleFlashPS.Emit(1);

        ParticleSystem.EmitParams   emit_params = new ParticleSystem.EmitParams();
        emit_params.rotation3D  = mShellPS.transform.rotation.eulerAngles;
        emit_params.velocity    = inWeaponVel+(mShellPS.transform.right*UnityEngine.Random.Range(1f,5f));

        // you need to update for a single frame to get particles to behave outside emmiter pos
        mShellPS.Simulate(0.001f,false,false);
        mShellPS.Emit(emit_params,1);
    }
}
