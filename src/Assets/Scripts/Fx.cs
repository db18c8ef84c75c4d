/*
 * Lazily created singleton that relays blood-emission hit info to subscribers. The first Instance
 * call builds a GameObject carrying both Fx and FxBlood.
 */
using UnityEngine;

public class Fx : MonoBehaviour
{
    static  Fx      sInstance = null;
    
    public  static  Fx      Instance() // singleton typically adopted for similar subsystem mangement
    {
        if ( sInstance == null )
        {
            GameObject go = new GameObject("Fx");
            sInstance = go.AddComponent<Fx>();
            // FxBlood is created together with the singleton, so it exists before any
            // FireEmitBlood call.
            go.AddComponent<FxBlood>(); 
        }
        return sInstance;
    }

    public delegate     void        OnAction<T>                         ( T inT );
    public event OnAction<NoFPSProjectilesPhysics.HitInfo>              HandleEmitBlood;
    public  void        FireEmitBlood                                   ( NoFPSProjectilesPhysics.HitInfo inHitInfo )
    {
        if ( HandleEmitBlood != null )
            HandleEmitBlood(inHitInfo);
    }
}
