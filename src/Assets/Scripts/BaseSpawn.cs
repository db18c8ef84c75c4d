/*
 * Answers Base's radius, random-position and time-left requests, and spawns soldiers in waves. It
 * stays disabled until an auto-spawn event enables Update. Update counts down real time and spawns
 * mSpawnCount soldiers whenever the timer drops below zero. Each spawn asks Game for permission
 * and a Soldier object, places it on the ground in a ring around the base, sets its team,
 * activates it and reports it to Game. After game over no more soldiers spawn.
 */
using UnityEngine;
using System;

public class BaseSpawn : MonoBehaviour
{
    Base                            mBase;
    bool                            mIsGameOver                 = false;
    /// <summary>
    /// Seconds until the next wave. It starts at 0, so the first enabled Update spawns at once.
    /// </summary>
    float						    mT;
    public  float				    mRadius			            = 25f;
    /// <summary>
    /// Whole seconds between waves, copied into mT after each wave.
    /// </summary>
    int                             mSpawnTime                  = 100;
    int                             mSpawnCount                 = 1;
    int                             mGroundLayer;
    RaycastHit                      mHit;
    Vector3                         mLastPos;
    
    void Awake()
	{
        mBase = GetComponent<Base>();
        mGroundLayer    = LayerMask.GetMask("Ground");
        mBase.HandleRadiusRequest += OnRadiusRequest;
        mBase.HandleSpawnSoldier += OnSpawnSoldier;
        mBase.HandleRandomPosRequest += OnRandomPosRequest;
        mBase.HandleSpawnCount += OnSpawnCount;
        mBase.HandleSpawnTime += OnSpawnTime;
        mBase.HandleAutoSpawn += OnAutoSpawn;
        mBase.HandleForceSpawn += OnForceSpawn;
        mBase.HandleSpawnTimeRemainingRequest += OnSpawnTimeRemainingRequest;

        // Update stays off until OnAutoSpawn. OnSpawnSoldier can still run while disabled when
        // fired directly through Base.
        enabled = false;
	}

    void Start()
    {
        Game.sInstance.HandleGameOver += OnGameOver;
    }

    Vector3                     GetSpawnPos                     ()
    {
        Vector3  pos         = transform.position;
        Quaternion  rot         = Quaternion.Euler(0f,UnityEngine.Random.Range(0f,360f),0f);
        // Random yaw, then a distance between half and full radius: 12.5 to 25 units for the
        // default 25.
        pos  += (rot*Vector3.forward)*UnityEngine.Random.Range(mRadius*0.5f,mRadius);
        pos             = GetTerrainPoint(pos);
        return pos;
    }

    Vector3                     GetTerrainPoint                 ( Vector3 inPos )
    {
        // Casting from 1000 up over 2000 units finds ground from 1000 above to 1000 below the
        // point.
        if ( Physics.Raycast(inPos+Vector3.up*1000f,Vector3.down,out mHit,2000f,mGroundLayer ))
            return mHit.point;
        return Vector3.zero; // show as no terrain?
    }

    void                        OnAutoSpawn                     ()
    {
        enabled = true;
    }

    void                        OnDrawGizmos                    ()
    {
        Gizmos.color    = Color.grey;
        Gizmos.DrawWireSphere(transform.position,mRadius);

    }

    void                        OnForceSpawn                    ()
    {
        // Zeroing the timer makes the next Update spawn a wave, but only while the component is
        // enabled.
        mT = 0f;
    }

    void                        OnGameOver                      ()
    {
        mIsGameOver = true;
    }

    void                        OnRadiusRequest                 ( ref float inT )
    {
        inT = mRadius;
    }

    void                        OnRandomPosRequest              ( ref Vector3 inT)
    {
        inT = GetSpawnPos();
    }

    void                        OnSpawnSoldier                  ()
    {
        if ( mIsGameOver )
            return;

        int     team_id = -1;
        mBase.RequestTeamId(ref team_id);
        // -1 means the base is unowned or has no team handler, so neutral bases never spawn.
        if ( team_id == -1 )
            return;

        // game in control of soldier count per team

        bool    allow_spawn = false;
        Game.sInstance.RequestIsSoldierSpawnAllowed(ref allow_spawn,team_id);
        if ( !allow_spawn )
            return;
        
        GameObject go = null;
        Game.sInstance.RequestWorldGameObject(ref go,"Soldier");
        // Game returns null when it has no Soldier object to hand out.
        if ( go == null )
            return;

        Soldier soldier = go.GetComponent<Soldier>();
        Vector3  pos     = GetSpawnPos();
        soldier.gameObject.transform.position = pos;
        soldier.gameObject.transform.rotation = mBase.transform.rotation;
        // The team is set while the object is still inactive. The nav reset follows
        // SetActive(true), after the move.
        soldier.gameObject.GetComponent<NoFPSActor>().FireTeamId(team_id);
        soldier.gameObject.SetActive(true);
        soldier.gameObject.GetComponent<NoFPSActor>().FireNavAgentReset();

        Game.sInstance.FireSoldierSpawn(soldier);
    }

    void                        OnSpawnCount                    ( int inT )
    {
        mSpawnCount = inT;
    }

    void                        OnSpawnTime                     ( int inT )
    {
        mSpawnTime = inT;
    }

    void                        OnSpawnTimeRemainingRequest     ( ref float inT )
    {
        inT = mT;
    }
    
    void                        Update                          ()
	{
        // Unscaled time keeps the countdown running even when Time.timeScale is 0.
        mT -= Time.unscaledDeltaTime;

        if ( mT < 0f )
        {
            // Each call checks the allowance again, so a wave may spawn only partly. A count of 0
            // spawns nothing but still restarts the timer.
            for ( int i = 0; i < mSpawnCount; i++ )
                OnSpawnSoldier();
            // Any overshoot below zero is dropped, so with 100 the next wave comes about 100 real
            // seconds later.
            mT = mSpawnTime;
        }
	}
}
