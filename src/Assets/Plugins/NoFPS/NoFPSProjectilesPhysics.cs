/*
 * Simulates pooled projectiles as short straight segments stepped once per fixed update: each
 * active projectile holds a segment from mPos0 to mPos1, which FixedUpdate raycasts against the
 * collision mask. Each hit is reported to a hitbox component and can slow, deflect or stop the
 * projectile, and survivors get gravity and advance by one step. Projectiles enter through
 * OnFireProjectile, which the sibling NoFPSProjectiles component raises, along with mask changes
 * and requests for the active list. Finished projectiles move to an inactive list for reuse.
 * Update adds render-frame time to mUpdateT so drawing code can place a projectile between fixed
 * steps.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class NoFPSProjectilesPhysics : MonoBehaviour
{
    /// <summary>
    /// Per-shot state, reused from the inactive pool, so OnFireProjectile must set every field the
    /// simulation reads; mPos0 and mPos1 bound the segment tested on the next fixed step, and
    /// mUpdateT is the time since the last one.
    /// </summary>
    public class Projectile
    {
        public bool mIsFired;
        public bool mIsCollided;
        public float mSpeed;
        public float mLife;
        public float mMinSpeed;
        public float mUpdateT;
        public float mReleaseTime;
        public int mActorId;
        public NoFPSProjectileDef mDef;
        public Quaternion mRot;
        public Vector3 mPos0;
        public Vector3 mPos1;
        public Vector3 mReleaseVel;
        public Vector3 mVelocity;
    }

    /// <summary>
    /// Filled per hit and passed by value to the hitbox's FireHit.
    /// </summary>
    public struct HitInfo
    {
        public float mProjectileMass;
        public float mProjectileSpeed;
        public float mDamage;
        public int mActorInstanceId;
        public int mColliderInstanceId;
        public int mColliderTransInstanceId;
        public Quaternion mProjectileRot;
        public Vector3 mPos;
        public Vector3 mDir;
    }

    /// <summary>
    /// Ascending distance, so the hit loop meets the nearest surfaces first.
    /// </summary>
    static readonly Comparer<RaycastHit> sHitDistanceComparer = Comparer<RaycastHit>.Create((inA, inB) => inA.distance.CompareTo(inB.distance));

    int mCollisionMask;
    int mGroundLayer;

    /// <summary>
    /// Only eight hits per step are seen; any further hits along the segment are not reported.
    /// </summary>
    RaycastHit[] mHits;

    List<Projectile> mActiveProjectiles;
    List<Projectile> mInactiveProjectiles;

    NoFPSProjectiles mNoFPSProjectiles;
    
    /// <summary>
    /// Scratch transform whose forward and Rotate are used to compute the jittered ricochet
    /// direction.
    /// </summary>
    Transform mHelperTrans;

    void Awake()
    {
        mHits = new RaycastHit[8];

        mNoFPSProjectiles = GetComponent<NoFPSProjectiles>();

        // Starting mask only; OnCollisionMask replaces it at any time.
        mCollisionMask = LayerMask.GetMask("Hitbox", "Ground");
        mGroundLayer = LayerMask.NameToLayer("Ground");

        mActiveProjectiles = new List<Projectile>();
        mInactiveProjectiles = new List<Projectile>();

        GameObject lHelperObj = new GameObject("Helper");
        NoUtil.Parent(transform, lHelperObj.transform, true);

        mHelperTrans = lHelperObj.transform;
        
        NoFPSProjectiles lProjectiles = GetComponent<NoFPSProjectiles>();
        // Assumes NoFPSProjectiles sits on the same GameObject; without it these subscriptions
        // throw.
        lProjectiles.HandleFireProjectile += OnFireProjectile;
        lProjectiles.HandleCollisionMask += OnCollisionMask;
        lProjectiles.HandleActiveProjectilesRequest += OnActiveProjectilesRequest;

        // A static event, so it is unsubscribed in OnDestroy to keep it from calling a destroyed
        // component.
        NoFPSOrigin.HandleOriginShift += OnOriginShift;
    }

    void FixedUpdate()
    {
        Projectile lProjectile;

        bool lIsOk;
        float lDis;
        float lDot;
        float lDeviation;

        Vector3 lDir = Vector3.zero;
        Vector3 lReleaseOffset;
        Vector3 lReflectDir;

        HitInfo lHitInfo;

        int lHitCount;
        int lIterator;

        NoFPSProjectileHitbox lHitbox;
        for (int i=0; i<mActiveProjectiles.Count; i++)
        {
            lProjectile = mActiveProjectiles[i];

            // The segment restarts at this step, so interpolation time starts again from zero.
            lProjectile.mUpdateT = 0.0f;

            // Life counts down in seconds: with mLife 2 and a fixed step of 0.02 the projectile
            // lasts about 100 steps.
            lProjectile.mLife -= Time.fixedDeltaTime;
            if (lProjectile.mLife > 0.0f)
            {
                lIsOk = true;
                
                // Taken before the release offset, which shifts both ends equally and so leaves
                // direction and length unchanged.
                lDir = Vector3.Normalize(lProjectile.mPos1 - lProjectile.mPos0);
                lDis = Vector3.Distance(lProjectile.mPos1, lProjectile.mPos0);
                
                // First step only: moves the segment by the shooter's velocity times the time
                // elapsed since firing, e.g. velocity (10,0,0) and 0.015 s gives (0.15,0,0).
                if (!lProjectile.mIsFired)
                {
                    lProjectile.mIsFired = true;
                    lReleaseOffset = lProjectile.mReleaseVel * (Time.time - lProjectile.mReleaseTime);
                    lProjectile.mPos0 += lReleaseOffset;
                    lProjectile.mPos1 += lReleaseOffset;
                }

                // The ray is only as long as this step's segment, so surfaces past mPos1 wait for
                // the next step.
                lHitCount = Physics.RaycastNonAlloc(lProjectile.mPos0, lDir, mHits, lDis, mCollisionMask, QueryTriggerInteraction.Ignore);
                if (lHitCount > 0)
                {
                    // The renderer hides projectiles flagged here for this step.
                    lProjectile.mIsCollided = true;

                    // nearest first, and nothing behind the point where the projectile stops
                    Array.Sort(mHits, 0, lHitCount, sHitDistanceComparer);
                    for (lIterator=0; lIterator<lHitCount && lIsOk; lIterator++)
                    {
                        // Looks for the hitbox first on the root, then on the parent when that is
                        // not the root, then on the collider itself; the first one found is used.
                        lHitbox = mHits[lIterator].collider.transform.root.GetComponent<NoFPSProjectileHitbox>();
                        if (lHitbox == null &&
                            mHits[lIterator].collider != null &&
                            mHits[lIterator].collider.transform.parent != null &&
                            mHits[lIterator].collider.transform.parent != mHits[lIterator].collider.transform.root)
                        {
                            lHitbox = mHits[lIterator].collider.transform.parent.GetComponent<NoFPSProjectileHitbox>();
                        }

                        if (lHitbox == null)
                        {
                            lHitbox = mHits[lIterator].collider.GetComponent<NoFPSProjectileHitbox>();
                        }

                        if (lHitbox != null)                        
                        {
                            lHitInfo.mActorInstanceId = lProjectile.mActorId;
                            lHitInfo.mColliderInstanceId = mHits[lIterator].collider.GetInstanceID();
                            lHitInfo.mColliderTransInstanceId = mHits[lIterator].collider.transform.GetInstanceID();
                            // Damage is speed times mass: speed 300 and mass 0.01 give 3.
                            lHitInfo.mDamage = lProjectile.mSpeed * lProjectile.mDef.mMass;
                            lHitInfo.mPos = mHits[lIterator].point;
                            lHitInfo.mProjectileMass = lProjectile.mDef.mMass;
                            lHitInfo.mProjectileRot = lProjectile.mRot;
                            lHitInfo.mProjectileSpeed = lProjectile.mSpeed;
                            lHitInfo.mDir = lDir;

                            lHitbox.FireHit(lHitInfo);

                            // Equals the velocity magnitude minus drag divided by mass: magnitude
                            // 300, drag 1, mass 0.01 give 200, and later hits in this loop start
                            // from the reduced speed.
                            lProjectile.mSpeed = (lProjectile.mDef.mMass * lProjectile.mVelocity.magnitude - lHitbox.mDrag) / lProjectile.mDef.mMass;
                            lProjectile.mVelocity = lDir * lProjectile.mSpeed;
                        }

                        lReflectDir = Vector3.Reflect(lDir, mHits[lIterator].normal);
                        // The dot equals 1 minus twice the square of (direction·normal), so it is
                        // positive only when the ray meets the surface at less than 45 degrees to
                        // its plane.
                        lDot = Vector3.Dot(lDir, lReflectDir);

                        if (lDot > 0.0f)
                        {
                            // Blends a random fraction, up to mRicochetRange, of the way from the
                            // incoming to the reflected direction, then jitters pitch and yaw by
                            // up to the deviation in degrees.
                            mHelperTrans.forward = Vector3.Lerp(lDir, 
                                                                lReflectDir, 
                                                               UnityEngine.Random.Range(0.0f, lProjectile.mDef.mRicochetRange));
                            lDeviation = lProjectile.mDef.mRicochetDeviation;
                            mHelperTrans.Rotate(UnityEngine.Random.Range(-lDeviation, lDeviation),
                                                UnityEngine.Random.Range(-lDeviation, lDeviation), 0.0f, Space.World);
                            lDir = mHelperTrans.forward;
                            lProjectile.mVelocity = lDir * lProjectile.mSpeed;
                        }

                        // Ground ends the flight unless the direction, after any ricochet, points
                        // away from the surface.
                        if (mHits[lIterator].collider.gameObject.layer == mGroundLayer && Vector3.Dot(lDir, mHits[lIterator].normal) <= 0.0f)
                        {
                            lIsOk = false;
                        }

                        if (lProjectile.mSpeed <= lProjectile.mMinSpeed)
                        {
                            lIsOk = false;
                        }
                    }
                }
                else
                {
                    lProjectile.mIsCollided = false;
                }

                // Velocity is updated before position, and the next segment starts where this one
                // ended.
                if (lIsOk)
                {
                    // Gravity
                    lProjectile.mVelocity.y += lProjectile.mDef.mGravity * Time.fixedDeltaTime;

                    lProjectile.mPos0 = lProjectile.mPos1;
                    lProjectile.mPos1 += lProjectile.mVelocity * Time.fixedDeltaTime;
                }
            }
            else
            {
                lIsOk = false;
            }

            if (!lIsOk)
            {
                // Stepping i back keeps the loop on the element that RemoveAt shifted into this
                // slot.
                mActiveProjectiles.RemoveAt(i);
                mInactiveProjectiles.Add(lProjectile);
                i--;
            }
        }
    }

    void OnActiveProjectilesRequest(ref List<Projectile> inT)
    {
        // Hands out the live list itself, so the caller reads the same list this component changes
        // each step.
        inT = mActiveProjectiles;
    }

    void OnCollisionMask(int inT)
    {
        mCollisionMask = inT;
    }

    void OnDrawGizmos()
    {
        if (mActiveProjectiles == null)
        {
            return;
        }

        Gizmos.color = Color.red;
        Projectile lProjectile;
        for (int i=0; i<mActiveProjectiles.Count; i++)
        {
            lProjectile = mActiveProjectiles[i];
            if (lProjectile.mIsFired)
            {
                Gizmos.DrawLine(lProjectile.mPos0, lProjectile.mPos1);
                // Marks the position interpolated by the time since the last fixed step.
                Gizmos.DrawWireSphere(lProjectile.mPos0 + lProjectile.mVelocity * lProjectile.mUpdateT, 0.1f);
            }
        }
    }

    void OnDestroy()
    {
        NoFPSOrigin.HandleOriginShift -= OnOriginShift;
    }

    void OnFireProjectile(NoFPSProjectileDef inDef, int inActorId, Vector3 inActorVel, Vector3 inPos, Quaternion inRot)
    {
        Projectile lProjectile;
        if (mInactiveProjectiles.Count > 0)
        {
            // Takes the first pooled projectile, or allocates one when the pool is empty.
            lProjectile = mInactiveProjectiles[0];
            mInactiveProjectiles.RemoveAt(0);
        }
        else
        {
            lProjectile = new Projectile();
        }
        
        lProjectile.mDef = inDef;
        lProjectile.mActorId = inActorId;
        lProjectile.mLife = inDef.mLife;
        lProjectile.mSpeed = inDef.mSpeed;
        lProjectile.mMinSpeed = inDef.mMinSpeed;
        lProjectile.mReleaseVel = inActorVel;        
        // Velocity is aim direction times speed plus the shooter's velocity.
        lProjectile.mVelocity = inRot * Vector3.forward * lProjectile.mSpeed;
        lProjectile.mVelocity += lProjectile.mReleaseVel;
        lProjectile.mPos0 = inPos;
        // The first segment lies along the aim direction, with length equal to one fixed step of
        // the combined speed, e.g. 300 × 0.02 = 6 units.
        lProjectile.mPos1 = lProjectile.mPos0 + inRot * Vector3.forward * (lProjectile.mVelocity.magnitude * Time.fixedDeltaTime);
        lProjectile.mRot = inRot;
        lProjectile.mReleaseTime = Time.time;
        // Unfired projectiles are skipped by drawing and get the release offset on their first
        // fixed step.
        lProjectile.mIsFired = false;
        lProjectile.mUpdateT = 0.0f;

        mActiveProjectiles.Add(lProjectile);
    }

    void OnOriginShift(Vector3 inShift)
    {
        // Both segment ends move by the shift; velocity is left unchanged.
        for (int i=0; i<mActiveProjectiles.Count; i++)
        {
            mActiveProjectiles[i].mPos0 += inShift;
            mActiveProjectiles[i].mPos1 += inShift;
        }
    }

    void Update()
    {
        for (int i=0; i<mActiveProjectiles.Count; i++)
        {
            if (mActiveProjectiles[i].mIsFired)
            {
                mActiveProjectiles[i].mUpdateT += Time.deltaTime;
            }
        }
    }
}
