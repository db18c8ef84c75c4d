/*
 * Estimates how much of a sphere lies below a flat water plane at y = 0 and turns that into a
 * buoyancy force each physics step. FixedUpdate runs UpdateOceanHitData, which finds the waterline
 * height on the sphere and the submerged volume, then UpdateForces, which turns that volume into a
 * force and hands it, with mRigidbody and the fraction submerged, to mOnBuoyancyUpdated. The force
 * is not applied to any body here; the subscriber decides what to do with it. SetIsActive pauses
 * both steps and the gizmo.
 */
using UnityEngine;

public class NoPhysicsBuoyantVolume : MonoBehaviour
{
    private const float kWATER_DENSITY = 1030f;

    public float mRadius = 0.5f;
    public bool mIsHorizontalForceActive = true;
    public bool mIsDebug = false;
    public Rigidbody mRigidbody;

    public delegate void OnBuoyancyUpdated(Vector3 inPos, Vector3 inBuoyancyForce, Rigidbody inRigidBody, float inPercentSubmerged);
    public OnBuoyancyUpdated mOnBuoyancyUpdated;

    private bool mIsActive = true;
    private bool mIsUnderwater;
    private float mDepthLeft;
    private float mDepthRight;
    private float mDiameter;
    private float mVolumeSubmerged;
    private float mVolumeCompletelySubmerged;
    private Vector3 mBuoyancyForce;

    private Vector3 mSurfacePos0;
    private Vector3 mSurfacePos1;

    void Awake()
    {
        mVolumeSubmerged = 0;
        // Diameter and full volume are derived from mRadius only here, so mRadius must be set
        // before Awake; later edits to it do not update them.
        mDiameter = mRadius * 2;
        mVolumeCompletelySubmerged = 4.1887903f * Mathf.Pow(mRadius, 3);
        mBuoyancyForce = new Vector3();
    }

    float GetDepth(Vector3 inPos)
    {
        // Positive when the point is below the surface; with the surface at y = 0 this is simply
        // -inPos.y.
        return GetSurfacePos(inPos).y - inPos.y;
    }

    Vector3 GetSurfacePos(Vector3 inPos)
    {
        return new Vector3(inPos.x, 0f, inPos.z);
    }
    
    public bool IsUnderwater
    {
        get
        {
            return mIsUnderwater;
        }
    }

    public float GetVolumeCompletelySubmerged()
    {
        return mVolumeCompletelySubmerged;
    }

    void FixedUpdate()
    {
        if (mIsActive)
        {
            UpdateOceanHitData();
            UpdateForces();
        }
    }

    public Vector3 GetBuoyancyForce()
    {
        return mBuoyancyForce;
    }

    /// <summary>
    /// Returns how high the water stands on the sphere, from 0 at its bottom to mDiameter at its
    /// top. It intersects the sphere with a segment on the water plane running from z + R to z - R
    /// at the centre's x, solving |P1 + t(P2 - P1) - centre|² = R² for t; the midpoint of the
    /// resulting chord then gives the distance d from the centre to the waterline.
    /// </summary>
    private float GetHeightOfWater()
    {
        float a, b, c, discriminant, depth0, depth1;

        Vector3 surfaceP0 = transform.position;
        surfaceP0.z += mRadius;
        Vector3 surfaceP1 = GetSurfacePos(surfaceP0);

        surfaceP0.z -= mDiameter;
        Vector3 surfaceP2 = GetSurfacePos(surfaceP0);

        Vector3 directionVector;
        directionVector = new Vector3();
        Vector3 pos = transform.position;

        directionVector.x = surfaceP2.x - surfaceP1.x;
        directionVector.y = surfaceP2.y - surfaceP1.y;
        directionVector.z = surfaceP2.z - surfaceP1.z;

        a = directionVector.x * directionVector.x + directionVector.y * directionVector.y + directionVector.z * directionVector.z;
        b = 2f * (directionVector.x * (surfaceP1.x - pos.x) + directionVector.y * (surfaceP1.y - pos.y) + directionVector.z * (surfaceP1.z - pos.z));
        c = pos.x * pos.x + pos.y * pos.y + pos.z * pos.z;
        c += surfaceP1.x * surfaceP1.x + surfaceP1.y * surfaceP1.y + surfaceP1.z * surfaceP1.z;
        c -= 2f * (pos.x * surfaceP1.x + pos.y * surfaceP1.y + pos.z * surfaceP1.z);
        c -= mRadius * mRadius;

        discriminant = b * b - 4f * a * c;

        // A miss means the plane is more than a radius from the centre; since this is only called
        // once the sphere's bottom is under water, that case is treated as fully submerged. An a
        // below 0.01 (radius under 0.05) is handled the same way rather than divided by.
        if (Mathf.Abs(a) < 0.01 || discriminant < 0f)
        {
            return mDiameter;
        }

        // These are segment parameters, not depths; they mark where the segment meets the sphere.
        depth0 = (-b + Mathf.Sqrt(discriminant)) / (2f * a);
        depth1 = (-b - Mathf.Sqrt(discriminant)) / (2f * a);

        Vector3 c1 = surfaceP1 + depth0 * (surfaceP2 - surfaceP1);
        Vector3 c2 = surfaceP1 + depth1 * (surfaceP2 - surfaceP1);

        float d = Vector3.Distance(c1, c2);
        Vector3 dir = -Vector3.Normalize(c2 - c1);
        Vector3 mp = c2 + dir * (d * 0.5f);

        d = Vector3.Distance(mp, transform.position);

        // Example with R = 0.5: centre at y = -0.2 puts the chord midpoint above the centre, d =
        // 0.2, height 0.7; centre at y = 0.2 puts it below, height 0.3.
        float height = 0f;
        if (mp.y >= transform.position.y)
        {
            height = 0.5f + d / mDiameter;
        }
        else
        {
            height = (mRadius - d) / mDiameter;
        }

        return height * mDiameter;
    }

    void OnDrawGizmos()
    {
        if (!mIsActive)
        {
            return;
        }
        Gizmos.DrawWireSphere(transform.position, mRadius);
    }

    public void SetIsActive(bool inIsActive)
    {
        mIsActive = inIsActive;
    }

    void UpdateForces()
    {
        if (mIsUnderwater)
        {
            // Ratio of submerged to full volume, from 0 to 1.
            float percentSubmerged = mVolumeSubmerged / mVolumeCompletelySubmerged;

            // Upward force is displaced volume times water density times gravity's magnitude; a
            // fully submerged sphere of radius 0.5 under -9.81 gravity gets about 5290.
            mBuoyancyForce.y = mVolumeSubmerged * kWATER_DENSITY * (-Physics.gravity.y);

            if (mIsHorizontalForceActive)
            {
                // Scaled by the depth difference between the sphere's +z and -z sides relative to
                // the radius; the z component is only written while the flag is on.
                mBuoyancyForce.z = kWATER_DENSITY * Physics.gravity.y * mVolumeSubmerged * ((mDepthLeft - mDepthRight) / (mRadius));
            }

            if (mOnBuoyancyUpdated != null)
            {
                mOnBuoyancyUpdated(transform.position, mBuoyancyForce, mRigidbody, percentSubmerged);
            }
        }
    }

    void UpdateOceanHitData()
    {
        // Bottom point of the sphere; the sphere counts as in the water only once this point is
        // below the surface.
        Vector3 op = new Vector3(transform.position.x, transform.position.y - mRadius, transform.position.z);

        if (GetSurfacePos(op).y > op.y)
        {
            mIsUnderwater = true;

            // Samples depth at the centre's height, one radius toward +z (left) and one toward -z
            // (right).
            op.z += mRadius;
            op.y += mRadius;
            mDepthLeft = GetDepth(op);
            op.z -= mRadius * 2;
            mDepthRight = GetDepth(op);


            float heightOfWater = GetHeightOfWater();
            if (heightOfWater >= mDiameter)
            {
                mVolumeSubmerged = mVolumeCompletelySubmerged;
            }
            else if (heightOfWater <= 0f)
            {
                mIsUnderwater = false;
                mVolumeSubmerged = 0;
            }
            else
            {
                // Here a² = h(D - h); with R = 0.5 and h = 0.5 the result is about 0.2618, half of
                // the full volume 0.5236.
                float a = Mathf.Sqrt(heightOfWater * (mDiameter - heightOfWater));
                mVolumeSubmerged = (0.5235988f) * heightOfWater * (3 * Mathf.Pow(a, 2) + Mathf.Pow(heightOfWater, 2));
            }
        }
        else
        {
            // Zeroing the force here makes GetBuoyancyForce read zero once the sphere is out; the
            // callback itself only fires while underwater.
            mIsUnderwater = false;
            mVolumeSubmerged = 0;
            mBuoyancyForce = Vector3.zero;
        }
    }
}
