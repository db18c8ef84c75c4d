/*
 * Central hub of a soldier: its parts reach each other through the Fire methods, which broadcast
 * events, and the Request methods, which pass a ref value through every subscriber and return the
 * caller's starting value when none answers. It also tracks captures: entering or leaving a Base's
 * trigger tells that base to start or stop counting this soldier, keyed by instance id and team.
 * Death and disabling both run StopCaptures, so a dead or disabled soldier leaves every base it
 * was in. Start decides once whether the AI runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class Soldier : MonoBehaviour
{
    /// <summary>
    /// Same delegate shapes as NoFPSActor: OnAction broadcasts, and OnRequest lets listeners write
    /// into a ref argument.
    /// </summary>
    public	    delegate	void			    OnAction                ();
    public	    delegate    void                OnAction<T>             ( T inT );
    public	    delegate    void                OnAction<T,U>           ( T inT, U inU );
    public		delegate	void				OnRequest<T>			( ref T inT );
    public		delegate	void				OnRequest<T,U>			( ref T inT, U inU );

    public  event OnAction		                                        HandleBirth;
    public  event OnAction		                                        HandleDeath;
    public  event OnAction		                                        HandleItemFireStart;
    public  event OnAction		                                        HandleItemFireStop;
    public  event OnAction		                                        HandleNextWeaponMode;
    public  event OnAction		                                        HandleReload;
    public  event OnAction		                                        HandleReloadStarted;
    public  event OnAction		                                        HandleStanceDown;
    public  event OnAction		                                        HandleStanceUp;
    public  event OnAction		                                        HandleUpdateVis;
    public  event OnAction<bool,bool>	                                HandleIsTriggerPulled;
    public  event OnAction<float>	                                    HandleLean;
    public  event OnAction<NoFPSProjectilesPhysics.HitInfo>	            HandleProjectileDeath;
    public  event OnAction<SoldierRig>	                                HandleRigLoaded;
    public  event OnRequest<Vector3>	                                HandleChestPosRequest;
    public  event OnRequest<Vector3,bool>	                            HandleClampedMoveInputRequest;
    public  event OnRequest<Vector3>	                                HandleEyePosRequest;
    public  event OnRequest<Vector3>	                                HandleHeadPosRequest;
    public  event OnRequest<float>	                                    HandleHealthRequest;
    public  event OnRequest<bool>	                                    HandleIsPlayerRequest;
    public  event OnRequest<bool>	                                    HandleIsReloadAvailableRequest;
    public  event OnRequest<bool>	                                    HandleIsSprintingRequest;
    public  event OnRequest<SoldierRig>	                                HandleRigRequest;
    public  event OnRequest<int>	                                    HandleStanceRequest;
    public  event OnRequest<NoFPSProjectileTargetSolution>	            HandleTargetSolutionRequest;
    public  event OnRequest<int>	                                    HandleTeamIdRequest;

    /// <summary>
    /// True from OnEnable until death or disable; while it is false, entering a base's trigger is
    /// ignored.
    /// </summary>
    bool                        mIsAlive;
    List<Base>                  mBases      = new List<Base>();         // bases whose capture radius it stands in

    void Awake()
    {
        // Death releases bases through the same path as disabling. The subscription is made once
        // per object, so it holds across repeated enabling.
        HandleDeath += StopCaptures;
    }

    void Start() // once per soldier, though pooled soldiers are enabled many times
    {
        bool    is_player = false;
        // The flag stays false when no part answers, so such a soldier is run by the AI.
        RequestIsPlayer(ref is_player);

        SoldierAIBehaviors  ai = GetComponent<SoldierAIBehaviors>();
        // SoldierAIBehaviors is disabled for the player; any other soldier's is initialised with
        // its actor, this hub and its PandaBehaviour.
        if ( is_player )
            ai.enabled = false;
        else
            ai.Init(GetComponent<NoFPSActor>(),this,GetComponent<Panda.PandaBehaviour>());
    }

    void                        OnDisable                               ()
    {
        // Disabling releases every base the soldier stood in, whatever the reason, and leaves
        // mIsAlive false until the next OnEnable.
        StopCaptures();
    }

    void                        OnEnable                                ()
    {
        // A soldier enabled again, such as a pooled one spawned anew, may capture again.
        mIsAlive = true;
    }

    void                        OnTriggerEnter                          ( Collider inCol )
    {
        Base    b = inCol.GetComponent<Base>();
        // Colliders without a Base, dead soldiers and bases already in the list are skipped, so a
        // base whose trigger is entered twice counts the soldier once until it is left.
        if ( b == null || !mIsAlive || mBases.Contains(b) )
            return;
        mBases.Add(b);
        // The team is read at entry time and passed along with the instance id.
        b.FireCaptureStart(GetInstanceID(),GetTeamId());
    }

    void                        OnTriggerExit                           ( Collider inCol )
    {
        Base    b = inCol.GetComponent<Base>();
        // Remove returns false for a base never entered or already released by StopCaptures, so no
        // base gets a second stop.
        if ( b != null && mBases.Remove(b) )
            b.FireCaptureStop(GetInstanceID(),GetTeamId());
    }

    int                         GetTeamId                               ()
    {
        // -1 when no team part answers.
        int     team_id = -1;
        RequestTeamId(ref team_id);
        return team_id;
    }

    void                        StopCaptures                            ()
    {
        // Set false first, so OnTriggerEnter cannot add bases while the soldier is dead.
        mIsAlive = false;
        for ( int i = 0; i < mBases.Count; i++ )
            mBases[i].FireCaptureStop(GetInstanceID(),GetTeamId());
        // The list holds no duplicates, so each base got exactly one stop before it is emptied.
        mBases.Clear();
    }

    public  void                FireBirth                               ()
    {
        if ( HandleBirth != null )
            HandleBirth();
    }

    public  void                FireDeath                               ()
    {
        // StopCaptures is among the subscribers from Awake; subscribers run in the order they were
        // added.
        if ( HandleDeath != null )
            HandleDeath();
    }

    /// <summary>
    /// Two flags: whether the trigger is pulled and whether the shot is auto-aimed.
    /// </summary>
    public  void                FireIsTriggerPulled                     ( bool inIsPulled, bool inIsAutoAim )
    {
        if ( HandleIsTriggerPulled != null )
            HandleIsTriggerPulled(inIsPulled,inIsAutoAim);
    }

    public  void                FireItemFireStart                       ()
    {
        if ( HandleItemFireStart != null )
            HandleItemFireStart();
    }

    public  void                FireItemFireStop                        ()
    {
        if ( HandleItemFireStop != null )
            HandleItemFireStop();
    }

    public  void                FireLean                                ( float inLean )
    {
        if ( HandleLean != null )
            HandleLean(inLean);
    }

    public  void                FireNextWeaponMode                      ()
    {
        if ( HandleNextWeaponMode != null )
            HandleNextWeaponMode();
    }

    public  void                FireProjectileDeath                     ( NoFPSProjectilesPhysics.HitInfo inHitInfo )
    {
        if ( HandleProjectileDeath != null )
            HandleProjectileDeath(inHitInfo);
    }

    public  void                FireReload                              ()
    {
        if ( HandleReload != null )
            HandleReload();
    }

    public  void                FireReloadStarted                       ()
    {
        if ( HandleReloadStarted != null )
            HandleReloadStarted();
    }

    public  void                FireRigLoaded                           ( SoldierRig inRig )
    {
        if ( HandleRigLoaded != null )
            HandleRigLoaded(inRig);
    }

    public  void                FireStanceDown                          ()
    {
        if ( HandleStanceDown != null )
            HandleStanceDown();
    }

    public  void                FireStanceUp                            ()
    {
        if ( HandleStanceUp != null )
            HandleStanceUp();
    }

    public  void                FireUpdateVis                           ()
    {
        if ( HandleUpdateVis != null )
            HandleUpdateVis();
    }

    /// <summary>
    /// Request methods leave the ref value untouched when nobody listens, so callers pass the
    /// fallback in.
    /// </summary>
    public  void                RequestChestPos                         ( ref Vector3 inPos )
    {
        if ( HandleChestPosRequest != null )
            HandleChestPosRequest(ref inPos);
    }

    public  void                RequestClampedMoveInput                 ( ref Vector3 inMoveInput, bool inIsSprinting )
    {
        // The sprint flag goes by value; listeners write the clamped input into the ref vector.
        if ( HandleClampedMoveInputRequest != null )
            HandleClampedMoveInputRequest(ref inMoveInput,inIsSprinting);
    }

    public  void                RequestEyePos                           ( ref Vector3 inPos )
    {
        if ( HandleEyePosRequest != null )
            HandleEyePosRequest(ref inPos);
    }

    public  void                RequestHeadPos                          ( ref Vector3 inPos )
    {
        if ( HandleHeadPosRequest != null )
            HandleHeadPosRequest(ref inPos);
    }

    public  void                RequestHealth                           ( ref float inHealth )
    {
        // Program counts a soldier as living only when a listener writes a health above 0 into its
        // zero start.
        if ( HandleHealthRequest != null )
            HandleHealthRequest(ref inHealth);
    }

    public  void                RequestIsPlayer                         ( ref bool inIsPlayer )
    {
        if ( HandleIsPlayerRequest != null )
            HandleIsPlayerRequest(ref inIsPlayer);
    }

    public  void                RequestIsReloadAvailable                ( ref bool inIsAvailable )
    {
        if ( HandleIsReloadAvailableRequest != null )
            HandleIsReloadAvailableRequest(ref inIsAvailable);
    }

    public  void                RequestIsSprinting                      ( ref bool inIsSprinting )
    {
        if ( HandleIsSprintingRequest != null )
            HandleIsSprintingRequest(ref inIsSprinting);
    }

    public  void                RequestRig                              ( ref SoldierRig inRig )
    {
        if ( HandleRigRequest != null )
            HandleRigRequest(ref inRig);
    }

    public  void                RequestStance                           ( ref int inStance )
    {
        if ( HandleStanceRequest != null )
            HandleStanceRequest(ref inStance);
    }

    public  void                RequestTargetSolution                   ( ref NoFPSProjectileTargetSolution inSolution )
    {
        if ( HandleTargetSolutionRequest != null )
            HandleTargetSolutionRequest(ref inSolution);
    }

    public	void				RequestTeamId                           ( ref int inTeamId )
    {
        // Used by GetTeamId for captures and by Program for its printouts.
        if ( HandleTeamIdRequest != null )
            HandleTeamIdRequest(ref inTeamId);
    }
}
