/*
 * Forwards Unity's particle-collision callback as an event carrying the GameObject that the
 * particles hit.
 */
using UnityEngine;

public class FxBloodCollision : MonoBehaviour
{
    public  delegate    void            OnAction<T>                         ( T inT );

    public  event OnAction<GameObject>                                      HandleCollision;

    void    OnParticleCollision                          ( GameObject inGo )
    {
        if ( HandleCollision != null )
            HandleCollision(inGo);
    }
}
