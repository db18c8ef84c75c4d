/*
 * Relays this object's Unity collision and trigger messages to C# events, so code elsewhere can
 * listen without adding its own MonoBehaviour to this object. Each handler passes this gameObject
 * along with the Collision or Collider, letting one listener serve several sources.
 */
using UnityEngine;

public class NoPhysicsCollisionEvent : MonoBehaviour
{
    public delegate void OnColliderEvent(GameObject inGameObject, Collision inCollision);
    public delegate void OnTriggerEvent(GameObject inGameObject, Collider inCollider);

    public event OnColliderEvent HandleCollisionEnter;
    public event OnColliderEvent HandleCollisionExit;
    public event OnColliderEvent HandleCollisionStay;

    public event OnTriggerEvent HandleTriggerEnter;
    public event OnTriggerEvent HandleTriggerExit;
    public event OnTriggerEvent HandleTriggerStay;

    private void OnCollisionEnter(Collision col)
    {
        // Invoking an event that has no subscribers would throw, so each handler checks for null
        // first.
        if (HandleCollisionEnter != null)
        {
            HandleCollisionEnter.Invoke(gameObject, col);
        }
    }

    private void OnCollisionExit(Collision col)
    {
        if (HandleCollisionExit != null)
        {
            HandleCollisionExit.Invoke(gameObject, col);
        }
    }

    private void OnCollisionStay(Collision col)
    {
        if (HandleCollisionStay != null)
        {
            HandleCollisionStay.Invoke(gameObject, col);
        }
    }

    private void OnTriggerEnter(Collider col)
    {
        if (HandleTriggerEnter != null)
        {
            HandleTriggerEnter.Invoke(gameObject, col);
        }
    }

    private void OnTriggerExit(Collider col)
    {
        if (HandleTriggerExit != null)
        {
            HandleTriggerExit.Invoke(gameObject, col);
        }
    }

    private void OnTriggerStay(Collider col)
    {
        if (HandleTriggerStay != null)
        {
            HandleTriggerStay.Invoke(gameObject, col);
        }
    }

}
