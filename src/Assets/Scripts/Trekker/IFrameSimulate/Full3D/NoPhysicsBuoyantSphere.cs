/*
 * Estimates buoyancy and drag on a sphere each physics step and passes the force and the sphere's
 * world position to HandleBuoyancyForce subscribers, without touching any Rigidbody itself. An
 * optional HandleSurfaceInfoRequest handler supplies the water height and surface normal at the
 * sphere's position. Speed is taken from the change in position since the previous step, kept in
 * mLastPos.
 */
using UnityEngine;

public class NoPhysicsBuoyantSphere : MonoBehaviour
{
    private const float kSPHERE_DRAG_COEFFICIENT = 0.47f;

    private const float kWATER_DENSITY = 1030f;
    private const float kAIR_DENSITY = 0.96f;

    public float mRadius = 0.5f;

    public delegate void OnForceUpdate(Vector3 inForce, Vector3 inPos);

    public event OnForceUpdate HandleBuoyancyForce;
    public delegate void OnSurfaceInfoRequest(Vector3 inPos, ref float inHeight, ref Vector3 inNormal);
    public event OnSurfaceInfoRequest HandleSurfaceInfoRequest;

    private float mDiameter;
    private Transform mTransform;
    private Vector3 mLastPos;

    void Awake()
    {
        mTransform = transform;
        mDiameter = mRadius * 2;
        mLastPos = mTransform.position;
    }

    void FixedUpdate()
    {
        // With no subscriber the step is skipped entirely, and mLastPos is not refreshed either.
        if (HandleBuoyancyForce == null)
        {
            return;
        }
        bool hasSurfaceInfo = false;
        float buoyancy = 0.0f;
        float depth = 0.0f;
        float height = 0.0f;
        float volumeSubmerged = 0.0f;

        Vector3 buoyancyForce = Vector3.zero;
        Vector3 normal = Vector3.zero;

        if (HandleSurfaceInfoRequest != null)
        {
            hasSurfaceInfo = true;
            HandleSurfaceInfoRequest(mTransform.position, ref height, ref normal);
        }

        // Without a surface handler, height stays 0, so the water surface is taken as y = 0. Depth
        // is measured from the bottom of the sphere.
        depth = height - (mTransform.position.y - mRadius);

        if (depth > mDiameter)
        {
            depth = mDiameter;
        }
        // Above water, only air drag applies. Speed here is distance moved per fixed step, not per
        // second. If the sphere has not moved, Normalize yields a zero vector, so the force is
        // zero.
        if (depth <= 0)
        {
            float velocity = Vector3.Magnitude(mTransform.position - mLastPos);
            float force = 0.48f * (velocity * velocity) * kAIR_DENSITY * (mRadius * mRadius * Mathf.PI);
            Vector3 dir = -Vector3.Normalize(mTransform.position - mLastPos);
            buoyancyForce = (force * dir);
            mLastPos = mTransform.position;

            HandleBuoyancyForce(buoyancyForce, mTransform.position);
            return;
        }

        // Volume of a spherical cap of height depth. For r = 0.5 and depth clamped to 1,
        // π·1·(1.5−1)/3 ≈ 0.524, which is the volume of the whole sphere.
        volumeSubmerged = Mathf.PI * (depth * depth) * (3f * mRadius - depth) * 0.333333f;
        // Physics.gravity.y is negative under default gravity, so the negation makes buoyancy
        // positive. For example, 0.524 · 1030 · 9.81 ≈ 5290.
        buoyancy = volumeSubmerged * -(kWATER_DENSITY)  * (Physics.gravity.y);

        if (hasSurfaceInfo)
        {
            // The returned normal is used as given, so its length scales the force.
            buoyancyForce = buoyancy * normal;
        }
        else
        {
            buoyancyForce = buoyancy * Vector3.up;
        }

        float speed = Vector3.Magnitude(mTransform.position - mLastPos);
        // The drag cross-section grows until the sphere is half submerged (depth = radius), then
        // stays at a full disc.
        float percent = Mathf.Clamp(depth / mRadius, 0, 1f);
        float dragForce = 0.5f * kWATER_DENSITY * (speed * speed) * kSPHERE_DRAG_COEFFICIENT * (mRadius * mRadius * Mathf.PI * percent);
        Vector3 dragDir = -Vector3.Normalize(mTransform.position - mLastPos);
        buoyancyForce += (dragForce * dragDir);

        mLastPos = mTransform.position;

        HandleBuoyancyForce(buoyancyForce, mTransform.position);
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, mRadius);
    }

}
