/*
 * Hub component that the other Base scripts on the same GameObject talk through, so none of them
 * need references to each other. Fire methods broadcast one-way notifications. Request methods
 * pass a caller's variable by ref for subscribers to overwrite. BaseCapture, BaseSpawn and
 * BaseTeam subscribe in Awake. If nobody has subscribed, a Request call leaves the caller's
 * initial value untouched, so that value works as the default answer.
 */
using UnityEngine;

public class Base : MonoBehaviour
{
    public	    delegate	void			    OnAction                ();
    public	    delegate    void                OnAction<T>             ( T inT );
    public	    delegate    void                OnAction<T,U>           ( T inT, U inU );
    public	    delegate    void                OnAction<T,U,V>         ( T inT, U inU, V inV );
    /// <summary>
    /// Request handlers write their answer into the caller's variable. With several subscribers,
    /// each sees the previous one's write and the last one decides the result.
    /// </summary>
    public		delegate	void				OnRequest<T>			( ref T inT );

    public  event OnAction		                                        HandleForceSpawn;
    public  event OnAction                                              HandleSpawnSoldier;
    public  event OnAction		                                        HandleAutoSpawn;
    public  event OnAction<int>		                                    HandleChangeTeamId;
    public  event OnAction<int>		                                    HandleSpawnCount;
    public  event OnAction<int>		                                    HandleSpawnTime;
    public  event OnAction<int,int>		                                HandleCaptureStop;
    public  event OnAction<int,int>		                                HandleCaptureStart;
    public  event OnRequest<float>			                            HandleRadiusRequest;
    public  event OnRequest<float>			                            HandleSpawnTimeRemainingRequest;
    public	event OnRequest<int>			                            HandleTeamRequest;
    public	event OnRequest<Vector3>    		                        HandleRandomPosRequest;

    /// <summary>
    /// The null check matters because invoking an event with no subscribers throws a
    /// NullReferenceException; every Fire and Request method here guards the same way.
    /// </summary>
    public  void                FireAutoSpawn                           ()
    {
        if ( HandleAutoSpawn != null )
            HandleAutoSpawn();
    }

    public  void                FireCaptureStart                        ( int inSoldierId, int inTeamId )
    {
        if ( HandleCaptureStart != null )
            HandleCaptureStart(inSoldierId,inTeamId);
    }

    public  void                FireCaptureStop                         ( int inSoldierId, int inTeamId )
    {
        if ( HandleCaptureStop != null )
            HandleCaptureStop(inSoldierId,inTeamId);
    }
    
    public  void                FireChangeTeamId                        ( int inTeamId )
    {
        if ( HandleChangeTeamId != null )
            HandleChangeTeamId(inTeamId);
    }
    
    public  void                FireForceSpawn                          ()
    {
        if ( HandleForceSpawn != null )
            HandleForceSpawn();
    }
    
    public  void                FireSpawnCount                          ( int inCount )
    {
        if ( HandleSpawnCount != null )
            HandleSpawnCount(inCount);
    }

    public  void                FireSpawnSoldier                        ()
    {
        if ( HandleSpawnSoldier != null )
            HandleSpawnSoldier();
    }

    public  void                FireSpawnTime                           ( int inTime )
    {
        if ( HandleSpawnTime != null )
            HandleSpawnTime(inTime);
    }
    
    /// <summary>
    /// BaseCapture calls this with 0f and gets BaseSpawn's mRadius, 25 by default. Without a
    /// BaseSpawn the radius stays 0.
    /// </summary>
    public  void                RequestRadius                           ( ref float inRadius )
	{
        if ( HandleRadiusRequest != null )
            HandleRadiusRequest(ref inRadius);
	}

    public  void                RequestRandomPos                        ( ref Vector3 inPos ) // random position within Base spawn radius
    {
        if ( HandleRandomPosRequest != null )
            HandleRandomPosRequest(ref inPos);
    }

    public  void                RequestSpawnTimeRemaining               ( ref float inTime )
	{
        if ( HandleSpawnTimeRemainingRequest != null )
            HandleSpawnTimeRemainingRequest(ref inTime);
	}

    /// <summary>
    /// Callers seed -1 or 0 before asking, and that seed is what they see when no BaseTeam is
    /// attached.
    /// </summary>
    public	void				RequestTeamId                           ( ref int inTeamId )
	{
        if ( HandleTeamRequest != null )
            HandleTeamRequest(ref inTeamId);
	}
}
