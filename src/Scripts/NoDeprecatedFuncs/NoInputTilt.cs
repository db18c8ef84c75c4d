/*
 * Provides a per-frame acceleration vector and raises HandleAcceleration with it. On a device, the
 * vector is Unity's Input.acceleration. In the editor, it is simulated from the cursor position,
 * so tilt code can be tested with a mouse.
 */
using UnityEngine;

public class NoInputTilt : MonoBehaviour
{
    public delegate void OnAction<T>(T inT);
    public event OnAction<Vector3> HandleAcceleration;

    private Vector3 mAcceleration;
    private Vector2 mNormalizedMouse = Vector2.zero;

    public Vector3 acceleration
    {
        get { return mAcceleration; }
    }

    void Update()
    {
        if(Application.isEditor)
        {
            Vector3 acceleration = Vector3.zero;
        
            mNormalizedMouse.x = Input.mousePosition.x / Screen.width; // (0,0) bottom-left, (1,1) top-right.
            mNormalizedMouse.y = Input.mousePosition.y / Screen.height;
            mNormalizedMouse.x = Mathf.Clamp(mNormalizedMouse.x, 0, 1);
            mNormalizedMouse.y = Mathf.Clamp(mNormalizedMouse.y, 0, 1);

            // For example, x = 0.25 gives -(1 - 0.5) = -0.5, x = 0.5 gives 0, and x = 1 gives 1.
            if(mNormalizedMouse.x <= 0.5f)
            {
                // left half: -1 to 0
                acceleration.x = -(1-(mNormalizedMouse.x/0.5f));
            }
            else
            {
                // right half: 0 to 1
                acceleration.x = (mNormalizedMouse.x - 0.5f) / 0.5f;
            }

            if(mNormalizedMouse.y <= 0.5f)
            {
                // bottom half: -1 to 0
                acceleration.y = -(1 - (mNormalizedMouse.y/0.5f));
            }
            else
            {
                // top half: 0 to 1
                acceleration.y = (mNormalizedMouse.y - 0.5f) / 0.5f;
            }

            // Z is always the negation of y, so the cursor at the top gives (·, 1, -1) and at the
            // bottom gives (·, -1, 1).
            if(mNormalizedMouse.y <= 0.5f)
            {
                // bottom half: 1 to 0
                acceleration.z = (1 - (mNormalizedMouse.y/0.5f));
            }
            else
            {
                // top half: 0 to -1
                acceleration.z = -((mNormalizedMouse.y - 0.5f) / 0.5f);
            }

            mAcceleration = acceleration;
        }
        else
        {
            mAcceleration = Input.acceleration;
        }

        // Subscribers are called every frame with the current value, whether or not it changed.
        if(HandleAcceleration != null)
        {
            HandleAcceleration(mAcceleration);
        }
    }
}
