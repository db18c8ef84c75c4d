/*
 * Subscribes to every NoPhysicsBuoyantSphere found on this object and its descendants during
 * Awake, and applies each force they report to this object's Rigidbody at the reported world
 * position.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class NoPhysicsBuoyantForce : MonoBehaviour
{
    private Rigidbody mRigidbody;

    void Awake()
    {
        mRigidbody = GetComponent<Rigidbody>();
        FindNoBuoyantSpheres(transform);
    }

    /// <summary>
    /// Depth-first walk of the hierarchy. Spheres added after Awake are not subscribed.
    /// </summary>
    void FindNoBuoyantSpheres(Transform inTrans)
    {
        NoPhysicsBuoyantSphere npbs = inTrans.GetComponent<NoPhysicsBuoyantSphere>();
        if (npbs != null)
        {
            npbs.HandleBuoyancyForce += OnBuoyancyForce;
        }
        for (int i = 0; i < inTrans.childCount; i++)
        {
            FindNoBuoyantSpheres(inTrans.GetChild(i));
        }
    }

    void OnBuoyancyForce(Vector3 inForce, Vector3 inPos)
    {
        mRigidbody.AddForceAtPosition(inForce, inPos);
    }

}
