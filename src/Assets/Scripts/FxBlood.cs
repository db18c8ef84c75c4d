using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Lays blood decals at the points where burst blood particles hit. It needs an Fx component on the
/// same object, and the Resources prefabs "Fx/Blood" and "Fx/BloodSplat0".
/// </summary>
public class FxBlood : MonoBehaviour
{
    List<ParticleCollisionEvent>    mParticleCollisionEvents    = null; // re-use for performance
    List<Projector>                 mProjectors;                        // will be used to apply Blood Decals.  what I found most effective
    /// <summary>
    /// Size of the decal ring. Once all 128 are placed, the oldest splat is moved to the next hit,
    /// so at most 128 are ever visible.
    /// </summary>
    const   int                     kProjectorCount             = 128;
    int                             mProjectorId                = 0;
    ParticleSystem                  mParticleSystem;

    void Awake()
	{
        mParticleCollisionEvents = new List<ParticleCollisionEvent>();

        // load blood prefab into world

        GameObject  pargo = Instantiate(Resources.Load("Fx/Blood")) as GameObject;
        mParticleSystem = pargo.GetComponent<ParticleSystem>();
        FxBloodCollision    pcb = pargo.GetComponent<FxBloodCollision>(); // adding to particle system to allow interception of OnParticleCollision messages...kinda.  halfway part of keeping separation of concerns
        pcb.HandleCollision += OnParticleCollision;

        // pre-load blood splat prefab

        UnityEngine.Object blood_splat  = Resources.Load("Fx/BloodSplat0");

        mProjectors = new List<Projector>();
        for ( int i = 0; i < kProjectorCount; i++ )
        {
            // Every decal is created up front, inactive and parented here, so a hit only moves and
            // enables one.
            pargo =  Instantiate(blood_splat) as GameObject;
            pargo.SetActive(false);
            pargo.transform.parent = transform;
            mProjectors.Add(pargo.GetComponent<Projector>());
        }
        
        Fx  fx  = GetComponent<Fx>();
        fx.HandleEmitBlood += OnEmitBlood;
	}

    void        OnParticleCollision             ( GameObject inT )
    {
        // Fills the reused list with this frame's hits on inT, so no new list is allocated per
        // message.
        mParticleSystem.GetCollisionEvents(inT,mParticleCollisionEvents);
        for ( int i = 0; i < mParticleCollisionEvents.Count; i++ ) // try to avoid enumeration
        {
            ParticleCollisionEvent  ev = mParticleCollisionEvents[i];
            Projector               p = mProjectors[mProjectorId];
            p.transform.position = ev.intersection;
            // The projector faces into the surface, then backs off 0.5 to 1 units along the normal
            // so the splat lands on it.
            p.transform.forward = -ev.normal;
            p.transform.position += ev.normal*(UnityEngine.Random.Range(0.5f,1f));
            // A random spin of 0 to 180 degrees plus a tilt of up to 10 degrees keeps repeated
            // splats from looking the same.
            p.transform.Rotate(p.transform.forward,UnityEngine.Random.Range(0f,180f),Space.World);
            p.transform.Rotate(p.transform.right,UnityEngine.Random.Range(-10f,10f),Space.World);
            p.gameObject.SetActive(true);
            mProjectorId++;
            // Wraps the ring index so the next hit reuses decal 0.
            if ( mProjectorId == mProjectors.Count )
                mProjectorId = 0;
        }
    }

    void        OnEmitBlood                     ( NoFPSProjectilesPhysics.HitInfo inHitInfo )
    {
        // you need to update for a single frame to get collision events working

        mParticleSystem.transform.position  = inHitInfo.mPos;
        mParticleSystem.transform.rotation  = inHitInfo.mProjectileRot;
        // A tiny step with withChildren and restart both false only updates this system in place.
        mParticleSystem.Simulate ( 0.001f,false,false);

        // burst emit

        float   ratio   = inHitInfo.mDamage/10f;
        // Lerp clamps its t to 0..1, so damage 5 gives 5.5, which becomes 5 particles. Damage 10
        // or more gives 10, and 0 or less gives 1.
        int     count   = (int)Mathf.Lerp(1,10,ratio);
        mParticleSystem.Emit(count);
    }
}
