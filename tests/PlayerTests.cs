/*
 * Drives the battle scene through simulated keys, mouse axes and direct calls, then checks the
 * game state that results. The checks cover shots that kill and pool a soldier, round lifetime and
 * ground hits, player movement, stance and zoom, weapon modes and reload, zeroing, shifting of the
 * world origin, cover and waypoint queries, and the ballistic target solution. PlayWorld builds
 * the scene with its spawn switched off and offers helpers to press keys, list live rounds, reach
 * a soldier's rig and place pooled soldiers. Most tests call Start and then run frames between
 * actions so each effect settles before it is asserted. CoverTests and BallisticsTests build their
 * own objects instead.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The battle scene with the player and no base spawns (marker soldier off); helpers to play it.
public abstract class PlayWorld : World
{
    /// <summary>
    /// Start sets this field, and Player reads the player soldier from it, so Player is only usable
    /// after Start.
    /// </summary>
    protected Battle.Scene mScene;

    protected Soldier Player { get { return mScene.mPlayer; } }

    protected void Start()
    {
        mScene = Battle.Build(0);
        All<SpawnSoldier>()[0].gameObject.SetActive(false);
        Engine.Step(kFrame);
    }

    /// <summary>
    /// Object resolves to UnityEngine.Object here, since this file has no using System directive.
    /// </summary>
    protected static T[] All<T>() where T : Object { return (T[])Object.FindObjectsOfType(typeof(T)); }

    protected static void Click(KeyCode inKey, float inHold = kFrame, float inAfter = 0.2f)
    {
        // The key stays down for Run(inHold), a single frame by default. After release, inAfter
        // more runs (0.2 by default) so the action completes before a test asserts on it.
        Input.Press(inKey);
        Run(inHold);
        Input.Release(inKey);
        Run(inAfter);
    }

    protected static List<NoFPSProjectilesPhysics.Projectile> Rounds()
    {
        var rounds = new List<NoFPSProjectilesPhysics.Projectile>();
        // A new list is filled through the ref parameter on each call, so callers get a snapshot
        // of the rounds live at that moment.
        NoFPSProjectiles.Instance().RequestActiveProjectiles(ref rounds);
        return rounds;
    }

    protected static SoldierRig Rig(Soldier inSoldier)
    {
        SoldierRig rig = null;
        inSoldier.RequestRig(ref rig);
        return rig;
    }

    // A pooled soldier placed as BaseSpawn places one.
    protected static Soldier Spawn(int inTeamId, Vector3 inPos, float inYaw)
    {
        // The object comes from the game's Soldier pool and is placed, turned and given its team
        // before SetActive. Its nav agent is then reset and the game is told of the spawn, and one
        // frame runs before the soldier is returned.
        GameObject go = null;
        Game.sInstance.RequestWorldGameObject(ref go, "Soldier");
        go.transform.position = inPos;
        go.transform.rotation = Quaternion.Euler(0f, inYaw, 0f);
        go.GetComponent<NoFPSActor>().FireTeamId(inTeamId);
        go.SetActive(true);
        go.GetComponent<NoFPSActor>().FireNavAgentReset();
        Game.sInstance.FireSoldierSpawn(go.GetComponent<Soldier>());
        Engine.Step(kFrame);
        return go.GetComponent<Soldier>();
    }

    protected Vector3 Forward()
    {
        NoFPSActorAim.Info aim = new NoFPSActorAim.Info();
        Player.GetComponent<NoFPSActor>().RequestAimInfo(ref aim);
        // Only the yaw rotation is applied, so the result is the horizontal facing without any
        // pitch.
        return aim.mYawRot * Vector3.forward;
    }
}

public class ShotTests : PlayWorld
{
    [Fact]
    public void AShotSoldierBleedsDiesAndGoesBackToThePool()
    {
        Start();
        // The target stands 20 units straight ahead on team 1. The player aims at its rig's aim
        // position with index 1 before pulling the trigger.
        Soldier target = Spawn(1, Player.transform.position + Forward() * 20f, 0f);
        int deadTeam = -1;
        mScene.mGame.HandleSoldierDeath += inTeamId => deadTeam = inTeamId;
        Player.GetComponent<NoFPSActor>().FireAimAt(Rig(target).GetComponent<NoFPSTarget>().GetAimPos(1), 1f);
        Player.FireIsTriggerPulled(true, true);
        Assert.True(RunUntil(() => Rounds().Count == 1, 0.2f));
        // The vertical speed read now must be lower one frame later, which shows gravity acting on
        // the round.
        float fallSpeed = Rounds()[0].mVelocity.y;
        Engine.Step(kFrame);
        Assert.True(Rounds()[0].mVelocity.y < fallSpeed);

        // Within 0.3 the death event must report team 1, and the health read back must be zero.
        Assert.True(RunUntil(() => deadTeam == 1, 0.3f));
        float health = 1f;
        target.RequestHealth(ref health);
        Assert.Equal(0f, health);
        // The bleed leaves three particles. Colliding them with a wall along +x normals gives one
        // projector per collision event, eight in all, each facing within about 10 degrees of -x,
        // into the surface.
        ParticleSystem blood = All<FxBloodCollision>()[0].GetComponent<ParticleSystem>();
        Assert.Equal(3, blood.particleCount);
        blood.Collide(new GameObject("Wall"), Enumerable.Repeat(new ParticleCollisionEvent { normal = Vector3.right }, 8).ToArray());
        Assert.Equal(8, All<Projector>().Length);
        Assert.All(All<Projector>(), p => Assert.True(Vector3.Angle(p.transform.forward, Vector3.left) < 10.1f));
        // The single ragdoll takes the soldier's place while the rig and soldier objects are
        // deactivated. The next pool request hands back the same soldier object.
        SoldierRagdoll ragdoll = All<SoldierRagdoll>().Single();
        Assert.Equal(target.transform.position, ragdoll.transform.position);
        Assert.False(Rig(target).gameObject.activeSelf);
        Assert.False(target.gameObject.activeSelf);
        GameObject next = null;
        Game.sInstance.RequestWorldGameObject(ref next, "Soldier");
        Assert.Same(target.gameObject, next);
    }

    [Fact]
    public void ARoundStopsInTheGroundOrAtTheEndOfItsLife()
    {
        Start();
        // Both rounds start 2 units up with a life of 1. The one pitched 80 degrees down meets the
        // ground within 0.1. The one pitched 45 degrees up is still rising, survives past 0.9 and
        // is gone by 1.1.
        var def = new NoFPSProjectileDef { mLife = 1f };
        NoFPSProjectiles.Instance().FireProjectile(def, 0, Vector3.zero, new Vector3(0f, 2f, 0f), Quaternion.Euler(80f, 0f, 0f));
        NoFPSProjectiles.Instance().FireProjectile(def, 0, Vector3.zero, new Vector3(0f, 2f, 0f), Quaternion.Euler(-45f, 0f, 0f));
        Run(0.1f);
        Assert.True(Rounds().Single().mVelocity.y > 0f);
        Run(0.8f);
        Assert.Single(Rounds());
        Run(0.2f);
        Assert.Empty(Rounds());

        // a wall and a soldier behind it in the same step: the round stops at the wall
        Soldier target = Spawn(1, Player.transform.position + Forward() * 20f, 0f);
        Vector3 aim = Rig(target).GetComponent<NoFPSTarget>().GetAimPos(1), dir = (aim - Player.transform.position).normalized;
        GameObject wall = new GameObject("Wall");
        wall.layer = LayerMask.NameToLayer("Ground");
        // The 2-unit box is centred 1.5 units before the aim point, and the round starts 3 units
        // before it. During the 0.1 run the round therefore meets the wall before it reaches the
        // target.
        wall.transform.position = aim - dir * 1.5f;
        wall.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);
        NoFPSProjectiles.Instance().FireProjectile(new NoFPSProjectileDef(), 0, Vector3.zero, aim - dir * 3f, Quaternion.LookRotation(dir));
        Run(0.1f);
        float health = 0f;
        target.RequestHealth(ref health);
        // Full health and no live round show that the wall ended the round.
        Assert.Equal(1f, health);
        Assert.Empty(Rounds());
    }
}

public class PlayerInputTests : PlayWorld
{
    [Fact]
    public void ThePlayerMovesTurnsFiresReloadsChangesStanceAndZooms()
    {
        Start();
        NoFPSItemMagazine mag = All<NoFPSItemMagazine>().Single();
        Transform zoom = All<NoFPSItemZoom>().Single().mZoomTransform;
        Animator animator = Rig(Player).GetComponent<Animator>();
        Camera cam = Player.GetComponent<NoFPSCamera>().cam;
        // A second soldier on team 0 is placed at a fixed spot so the test can check that only the
        // player reports itself as the player and that the player's AI behaviours are off.
        Soldier ai = Spawn(0, new Vector3(-70f, 0f, -20f), 0f);
        bool isPlayer = false, isAiPlayer = false;
        Player.RequestIsPlayer(ref isPlayer);
        ai.RequestIsPlayer(ref isAiPlayer);
        Assert.True(isPlayer && !isAiPlayer && !Player.GetComponent<SoldierAIBehaviors>().enabled);

        Vector3 start = Player.transform.position, forward = Forward();
        // Holding W for one second must carry the player more than 2 units along its starting
        // facing.
        Click(KeyCode.W, 1f);
        Assert.True(Vector3.Dot(Player.transform.position - start, forward) > 2f);
        // A steady Mouse X axis of 1 for 0.5 must turn the facing by more than 20 degrees. The
        // camera's horizontal direction must follow it to within 1 degree.
        Input.SetAxis("Mouse X", 1f);
        Run(0.5f);
        Input.SetAxis("Mouse X", 0f);
        Assert.True(Vector3.Angle(forward, Forward()) > 20f);
        Assert.True(Vector3.Angle(Forward(), Vector3.ProjectOnPlane(cam.transform.forward, Vector3.up)) < 1f);

        // One click fires one round out of 30, and R refills the magazine. Two V clicks bring
        // stance back to 0, so V toggles, while F sets stance 1.
        Click(KeyCode.Mouse0);
        Assert.Equal(29, mag.mRounds);
        Assert.Single(Rounds());
        Click(KeyCode.R);
        Assert.Equal(30, mag.mRounds);
        Click(KeyCode.V);
        Click(KeyCode.V);
        Assert.Equal(0, animator.GetInteger("Stance"));
        Click(KeyCode.F);
        Assert.Equal(1, animator.GetInteger("Stance"));

        // Holding the right mouse button for 0.3 narrows the field of view to 20. Z then moves the
        // camera onto the item's zoom transform.
        Input.Press(KeyCode.Mouse1);
        Run(0.3f);
        Assert.Equal(20f, cam.fieldOfView, 3);
        Input.Release(KeyCode.Mouse1);
        Click(KeyCode.Z);
        Assert.Equal(zoom.position, cam.transform.position);
    }

    [Fact]
    public void CtrlTogglesWalkingAtHalfTheRunningSpeed()
    {
        Start();
        var speeds = new List<float>();
        // The first pass runs at normal speed, the Ctrl click then switches to walking for the
        // second pass, and the last click switches back. In each pass the first second lets the
        // speed settle and the distance over the next second is the speed. Walking must be half of
        // running, to one decimal.
        for (int walk = 0; walk < 2; walk++)
        {
            Input.Press(KeyCode.W);
            Run(1f);
            Vector3 start = Player.transform.position;
            Run(1f);
            speeds.Add(Vector3.Distance(start, Player.transform.position));
            Input.Release(KeyCode.W);
            Click(KeyCode.LeftControl, kFrame, 1f);
        }
        Assert.Equal(speeds[0] * 0.5f, speeds[1], 1);
    }

    [Fact]
    public void MoveSensitivityScalesAHeldKeyAndAPauseKeepsTheMove()
    {
        Start();
        NoFPSInput input = Player.GetComponent<NoFPSInput>();
        // With sensitivity 0.5 on every axis, a held W gives a move of 0.5 on z.
        input.mMoveSensitivity = new Vector3(0.5f, 0.5f, 0.5f);
        Input.Press(KeyCode.W);
        Run(1f);
        Assert.Equal(0.5f, input.move.z, 3);
        // Ten frames at time scale 0 must not reset the held move, and after time resumes it still
        // reads 0.5.
        Time.timeScale = 0f;
        for (int i = 0; i < 10; i++) Engine.Step(kFrame);
        Time.timeScale = 1f;
        Run(0.2f);
        Assert.Equal(0.5f, input.move.z, 3);
    }

    [Fact]
    public void ADestroyedPlayerTakesItsCameraAndNavAgentWithIt()
    {
        Start();
        Camera cam = Player.GetComponent<NoFPSCamera>().cam;
        int agents = All<UnityEngine.AI.NavMeshAgent>().Length;
        Object.Destroy(Player.gameObject);
        Run(0.3f);
        // The test compares with Unity's overloaded == so a destroyed camera counts as null, which
        // Assert.Null would not detect.
        Assert.True(cam == null);
        // Exactly one nav mesh agent goes away along with the player.
        Assert.Equal(agents - 1, All<UnityEngine.AI.NavMeshAgent>().Length);
    }
}

public class ItemZoomTests : PlayWorld
{
    [Fact]
    public void ItemZoomMovesTheCameraToTheSightAndBack()
    {
        Start();
        NoFPSCamera camera = Player.GetComponent<NoFPSCamera>();
        Transform cam = camera.cam.transform, zoom = All<NoFPSItemZoom>().Single().mZoomTransform;
        Vector3 eye = Vector3.zero;
        // After the Z click with only one frame run afterwards, the zoom flag is already set but
        // the camera is still between the eye and the sight.
        Click(KeyCode.Z, kFrame, kFrame);
        Player.RequestEyePos(ref eye);
        Assert.True(camera.isItemZoomed);
        Assert.True(Vector3.Distance(cam.position, eye) > 0.01f && Vector3.Distance(cam.position, zoom.position) > 0.01f);
        // Another 0.2 brings the camera onto the sight with a field of view of 30, and holding the
        // right button narrows it to 10.
        Run(0.2f);
        Assert.True(camera.isItemZoomed);
        Assert.Equal(zoom.position, cam.position);
        Assert.Equal(30f, camera.cam.fieldOfView, 3);
        Input.Press(KeyCode.Mouse1);
        Run(0.2f);
        Assert.Equal(10f, camera.cam.fieldOfView, 3);
        Input.Release(KeyCode.Mouse1);
        // Unzooming clears the flag at once while the camera is still away from the eye. After 0.3
        // the camera is back at the eye with the field of view at 70.
        Click(KeyCode.Z, kFrame, kFrame);
        Player.RequestEyePos(ref eye);
        Assert.False(camera.isItemZoomed);
        Assert.True(Vector3.Distance(cam.position, eye) > 0.01f);
        Run(0.3f);
        Player.RequestEyePos(ref eye);
        Assert.Equal(eye, cam.position);
        Assert.Equal(70f, camera.cam.fieldOfView, 3);
    }
}

public class WeaponTests : PlayWorld
{
    NoFPSItemMagazine mMag;
    NoFPSItemWeapon mWeapon;
    NoFPSItemWeaponAudio mAudio;
    ParticleSystem mFlash;

    /// <summary>
    /// Runs Start, then caches the only magazine and weapon along with the weapon's audio and
    /// muzzle flash for each weapon test.
    /// </summary>
    void StartArmed()
    {
        Start();
        mMag = All<NoFPSItemMagazine>().Single();
        mWeapon = All<NoFPSItemWeapon>().Single();
        mAudio = mWeapon.GetComponent<NoFPSItemWeaponAudio>();
        mFlash = mWeapon.GetComponent<FxWeapon>().mMuzzleFlashPS;
    }

    [Fact]
    public void SingleBurstAndFullModesFireTheirRoundsWithFlashAndSoundThenDryFire()
    {
        StartArmed();
        Assert.False(mAudio.mFire.isPlaying);
        // Tab cycles the modes. Holding the trigger for 0.5 fires one round in single mode (30 to
        // 29) and three in burst (29 to 26). Full mode fires more than three, leaving fewer than
        // 23.
        Click(KeyCode.Mouse0, 0.5f);
        Assert.Equal(29, mMag.mRounds);
        Assert.True(mAudio.mFire.isPlaying);
        Click(KeyCode.Tab);
        Click(KeyCode.Mouse0, 0.5f);
        Assert.Equal(26, mMag.mRounds);
        Click(KeyCode.Tab);
        Click(KeyCode.Mouse0, 0.5f);
        int rounds = mMag.mRounds;
        Assert.True(rounds < 23);
        // Once the trigger is released, no more rounds leave during the next 0.5.
        Run(0.5f);
        Assert.Equal(rounds, mMag.mRounds);
        Assert.False(mAudio.mDryFire.isPlaying);
        Input.Press(KeyCode.Mouse0);
        // Holding until the dry-fire sound plays empties the magazine. The muzzle flash then holds
        // 30 particles, one for each round fired in this test, and a third Tab returns to single
        // mode.
        Assert.True(RunUntil(() => mAudio.mDryFire.isPlaying, 5f));
        Assert.Equal(0, mMag.mRounds);
        Assert.Equal(30, mFlash.particleCount);
        Input.Release(KeyCode.Mouse0);
        Click(KeyCode.Tab);
        Assert.Equal(NoFPSItemWeapon.Mode.kSingle, mWeapon.mMode);
    }

    [Fact]
    public void ReloadRefillsTheMagazineAndTheTriggerDryFiresUntilItIsDone()
    {
        StartArmed();
        Click(KeyCode.Mouse0);
        // R refills the magazine to 30 and sets the rig's Reload animator trigger once. A trigger
        // pull during the reload dry-fires without using a round.
        Click(KeyCode.R);
        Assert.Equal(30, mMag.mRounds);
        Assert.Equal(1, Rig(Player).GetComponent<Animator>().GetTriggerCount("Reload"));
        Click(KeyCode.Mouse0);
        Assert.Equal(30, mMag.mRounds);
        Assert.True(mAudio.mDryFire.isPlaying);
        // After mReloadTime the weapon fires again, leaving 29 rounds and two flash particles for
        // the two rounds fired in this test.
        Run(mWeapon.mReloadTime);
        Click(KeyCode.Mouse0);
        Assert.Equal(29, mMag.mRounds);
        Assert.Equal(2, mFlash.particleCount);
    }

    [Fact]
    public void AZeroedRoundLeavesAimedToMeetTheSightLineAtTheZeroDistance()
    {
        StartArmed();
        Quaternion aim = Quaternion.identity, shot = Quaternion.identity;
        // When a round is fired, the handler captures the weapon's release rotation and the
        // rotation the round leaves with.
        NoFPSProjectiles.Instance().HandleFireProjectile += (inDef, inId, inVel, inPos, inRot) => { aim = mWeapon.releaseRot; shot = inRot; };
        Click(KeyCode.Mouse0);
        // dir is the round's direction in the weapon's frame. Climbing dir.y / dir.z per unit over
        // zeroDis, plus GetDrop at zeroDis, must give mSightOffset to three decimals, so the round
        // meets the sight line at the zero distance.
        Vector3 dir = Quaternion.Inverse(aim) * (shot * Vector3.forward);
        Assert.Equal(mWeapon.mSightOffset, dir.y / dir.z * mWeapon.zeroDis + mMag.mProjectileDef.GetDrop(mWeapon.zeroDis), 3);
    }
}

public class OriginTests : PlayWorld
{
    [Fact]
    public void TheCameraFarFromTheOriginShiftsEveryListenerBack()
    {
        // Built the same way as Start, except that the ground collider is looked up before the
        // first frame runs.
        mScene = Battle.Build(0);
        All<SpawnSoldier>()[0].gameObject.SetActive(false);
        Transform ground = All<BoxCollider>().Single(c => c.gameObject.layer == LayerMask.NameToLayer("Ground")).transform;
        try
        {
            Engine.Step(kFrame);
            Soldier dead = Spawn(1, new Vector3(-40f, 0f, 10f), 0f);
            // A hit on the rig's hitbox kills the soldier, so a ragdoll exists to be shifted.
            Rig(dead).GetComponent<NoFPSProjectileHitbox>().FireHit(new NoFPSProjectilesPhysics.HitInfo { mProjectileRot = Quaternion.identity });
            NoFPSCamera camera = Player.GetComponent<NoFPSCamera>();
            // With mShiftDis at 40, the assertions below expect the next frame to shift the
            // origin. The camera, player, ground, ragdoll, nav goal and a round fired along +x are
            // recorded first, while the offset is still zero.
            camera.mShiftDis = 40f;
            Vector3 cam = camera.cam.transform.position;
            Vector3 player = Player.transform.position, ground0 = ground.position, ragdoll = All<SoldierRagdoll>().Single().transform.position;
            NoFPSActorNav.Info nav = new NoFPSActorNav.Info();
            Player.GetComponent<NoFPSActor>().RequestNavInfo(ref nav);
            Vector3 goal = nav.mGoalWorldPos;
            NoFPSProjectiles.Instance().FireProjectile(new NoFPSProjectileDef(), 0, Vector3.zero, player + Vector3.up * 3f, Quaternion.Euler(0f, 90f, 0f));
            Assert.Equal(Vector3.zero, NoFPSOrigin.offset);

            Engine.Step(kFrame);
            // The shift is minus the camera's recorded x and z, with y kept at zero. For example,
            // a camera at (-60, 2, 30) gives (60, 0, -30), and every recorded position must move
            // by that amount.
            Vector3 shift = new Vector3(-cam.x, 0f, -cam.z);
            Assert.True(Vector3.Distance(shift, NoFPSOrigin.offset) < 0.01f);
            Assert.True(Vector3.Distance(player + shift, Player.transform.position) < 0.05f);
            Assert.True(Vector3.Distance(ground0 + shift, ground.position) < 0.01f);
            Assert.True(Vector3.Distance(ragdoll + shift, All<SoldierRagdoll>().Single().transform.position) < 0.01f);
            Player.GetComponent<NoFPSActor>().RequestNavInfo(ref nav);
            Assert.True(Vector3.Distance(goal + shift, nav.mGoalWorldPos) < 0.01f);
            // The round flies along +x, so its z stays at the player's z plus the shift.
            Assert.Equal(player.z + shift.z, Rounds().Single().mPos1.z, 2);
            // Half a second later no further shift has been added.
            Run(0.5f);
            Assert.True(Vector3.Distance(shift, NoFPSOrigin.offset) < 0.01f);
        }
        finally
        {
            // Shifting by minus the offset in the finally undoes this static state even when an
            // assertion fails.
            NoFPSOrigin.FireShift(-NoFPSOrigin.offset);
        }
    }
}

// Cover and waypoints as their editor leaves them: edit point children, local mPoints, then the scene view's update.
public class CoverTests : World
{
    /// <summary>
    /// Creates one child transform per local position under the owner, with the position taken as
    /// local rather than world.
    /// </summary>
    static Transform[] Points(Component inOwner, Vector3[] inLocal)
    {
        return inLocal.Select(p => { var t = new GameObject("Point").transform; t.SetParent(inOwner.transform, false); t.localPosition = p; return t; }).ToArray();
    }

    static NoFPSWorldCover Cover(Vector3 inPos)
    {
        var cover = new GameObject("Cover").AddComponent<NoFPSWorldCover>();
        cover.transform.position = inPos;
        // The four corners at plus or minus 1 around the cover become edit points, mPoints holds
        // them in local space, and mIsSafes starts all false. The gizmo pass in the test then
        // updates the cover from these points.
        cover.mEditPointTransforms.AddRange(Points(cover, new[] { new Vector3(-1f, 0f, -1f), new Vector3(-1f, 0f, 1f), new Vector3(1f, 0f, 1f), new Vector3(1f, 0f, -1f) }));
        cover.mPoints = cover.mEditPointTransforms.Select(t => cover.transform.InverseTransformPoint(t.position)).ToArray();
        cover.mIsSafes = new bool[cover.mPoints.Length];
        return cover;
    }

    [Fact]
    public void CoverGivesTheSafeEdgeItsNeighboursAndTheNextCoverOnThePath()
    {
        NoFPSWorldCover a = Cover(new Vector3(10f, 0f, 0f)), b = Cover(new Vector3(20f, 0f, 0f));
        var covers = new List<NoFPSWorldCover> { Cover(new Vector3(-10f, 0f, 0f)), b, Cover(new Vector3(15f, 0f, 10f)), a };
        Engine.DrawGizmos();
        var edge = new NoFPSWorldCover.EdgeInfo();
        // For cover a at x = 10, edge 0 runs from corner (9, 0, -1) to (9, 0, 1), the side facing
        // away from a threat along +x. Its closest safe point is expected at (8.5, 0, 0.5).
        a.GetClosestSafeEdge(Vector3.right, new Vector3(0f, 0f, 3f), ref edge);
        Assert.True(edge.mIsFound && edge.mIndex == 0);
        Assert.Equal(new Vector3(8.5f, 0f, 0.5f), edge.mClosestSafePoint);
        // GetNextEdge steps from the index already in edge. Stepping -1 from 0 wraps to 3, which
        // is not safe, and stepping +1 from 3 wraps back to 0, which is safe. A threat along +z
        // picks edge 3, the z = -1 side.
        a.GetNextEdge(Vector3.right, -1, Vector3.zero, ref edge);
        Assert.Equal(3, edge.mIndex);
        Assert.False(edge.mIsSafe);
        a.GetNextEdge(Vector3.right, 1, Vector3.zero, ref edge);
        Assert.Equal(0, edge.mIndex);
        Assert.True(edge.mIsSafe);
        a.GetClosestSafeEdge(Vector3.forward, new Vector3(0f, 0f, 3f), ref edge);
        Assert.Equal(3, edge.mIndex);

        // From the origin to (30, 0, 0), the first cover on the way is a at x = 10. Excluding a's
        // instance id gives b at x = 20, and the covers at (-10, 0, 0) and (15, 0, 10) are passed
        // over. Toward (5, 0, 0) no cover qualifies.
        Assert.Same(a, NoFPSWorldCover.GetNextCover(covers, Vector3.zero, new Vector3(30f, 0f, 0f), 2f));
        Assert.Same(b, NoFPSWorldCover.GetNextCover(covers, Vector3.zero, new Vector3(30f, 0f, 0f), 2f, new List<int> { a.GetInstanceID() }));
        Assert.Null(NoFPSWorldCover.GetNextCover(covers, Vector3.zero, new Vector3(5f, 0f, 0f), 2f));
    }

    [Fact]
    public void WaypointsGoOnByTheirEndBehaviour()
    {
        var path = new GameObject("Path").AddComponent<NoFPSWorldWaypoints>();
        // The path is moved and turned 90 degrees so its world and local positions differ. The
        // query at point 1 plus (1, 1, 1) must return id 1 with that point's world position.
        path.transform.position = new Vector3(100f, 0f, 0f);
        path.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        path.mEditPointTransforms.AddRange(Points(path, new[] { Vector3.zero, new Vector3(10f, 0f, 0f), new Vector3(10f, 0f, 10f), new Vector3(0f, 0f, 10f) }));
        path.mPoints = path.mEditPointTransforms.Select(t => path.transform.InverseTransformPoint(t.position)).ToArray();
        Engine.DrawGizmos();
        var wp = new NoFPSWorldWaypoints.Waypoint();
        path.GetClosestWaypoint(ref wp, path.mEditPointTransforms[1].position + Vector3.one);
        Assert.Equal(1, wp.mId);
        Assert.Equal(path.mEditPointTransforms[1].position, wp.mPos);

        var ids = new List<int>();
        wp.mId = 2;
        // From id 2 the plain steps give 3 and then 0, wrapping around. kStop from 0 gives 1
        // without reaching the end, and kStop from 3 reports the end. With mEndBehavior set to
        // reverse, six plain steps from 3 go 2, 1, 0, 1, 2, 3.
        for (int i = 0; i < 2; i++) { path.GetNextWaypoint(ref wp); ids.Add(wp.mId); }
        path.GetNextWaypoint(ref wp, NoFPSWorldWaypoints.EndBehavior.kStop);
        ids.Add(wp.mId);
        Assert.False(wp.mIsAtEnd);
        wp.mId = 3;
        path.GetNextWaypoint(ref wp, NoFPSWorldWaypoints.EndBehavior.kStop);
        Assert.True(wp.mIsAtEnd);
        path.mEndBehavior = NoFPSWorldWaypoints.EndBehavior.kReverse;
        for (int i = 0; i < 6; i++) { path.GetNextWaypoint(ref wp); ids.Add(wp.mId); }
        Assert.Equal(new[] { 3, 0, 1, 2, 1, 0, 1, 2, 3 }, ids);
    }
}

public class BallisticsTests : World
{
    // A round fired at the solution's aim point, where it crosses the target's distance.
    static Vector3 Crossing(NoFPSProjectileDef inDef, Vector3 inAim, float inZ)
    {
        // Fires from the origin along inAim and steps 1/30 frames until the round's latest
        // position passes inZ. It then interpolates between the previous and latest positions; for
        // example, mPos0.z = 95 and mPos1.z = 105 with inZ = 100 give the halfway point.
        NoFPSProjectiles.Instance().FireProjectile(inDef, 0, Vector3.zero, Vector3.zero, Quaternion.LookRotation(inAim));
        List<NoFPSProjectilesPhysics.Projectile> rounds = null;
        while (true)
        {
            Engine.Step(1f / 30f);
            NoFPSProjectiles.Instance().RequestActiveProjectiles(ref rounds);
            var p = rounds[0];
            if (p.mPos1.z >= inZ) return Vector3.Lerp(p.mPos0, p.mPos1, (inZ - p.mPos0.z) / (p.mPos1.z - p.mPos0.z));
        }
    }

    static Vector3 Aim(NoFPSProjectileDef inDef, Vector3 inTarget, Vector3 inVel, bool inIsZeroUsed, bool inIsFound = true)
    {
        var solution = new NoFPSProjectileTargetSolution();
        // The target speed passed is the velocity's magnitude, and the weapon sits at the origin
        // with no rotation. The assertion checks that CalculateSolution reports a solution found,
        // or not, as the caller expects.
        solution.SetTargetInfo(inTarget, inVel, inVel.magnitude);
        solution.SetProjectileInfo(inDef.mGravity, inDef.mSpeed);
        solution.SetWeaponInfo(Vector3.zero, Quaternion.identity, Vector3.zero, 100f);
        Assert.Equal(inIsFound, solution.CalculateSolution(inIsZeroUsed));
        return solution.mAimPos;
    }

    [Fact]
    public void TheSolutionLeadsAMovingTargetAndMakesUpForTheDrop()
    {
        var def = new NoFPSProjectileDef();
        Vector3 target = new Vector3(0f, 0f, 100f), vel = new Vector3(10f, 0f, 0f);
        Vector3 hit = Crossing(def, Aim(def, target, vel, false), target.z);
        // The target moves at 10 along x. The round must cross z = 100 within 0.1 of where the
        // target will be after target.z / mSpeed of flight.
        Assert.True(Vector3.Distance(target + vel * (target.z / def.mSpeed), hit) < 0.1f, hit.ToString());
    }

    [Fact]
    public void ZeroedAimIsTheTargetAtTheZeroDistanceAndARunawayHasNoSolution()
    {
        var def = new NoFPSProjectileDef();
        Vector3 target = new Vector3(0f, 0f, 100f);
        // The target at 100 gets an aim equal to the target itself. At 200 the aim height is
        // -GetDrop(200) + 2·GetDrop(100); for example, drops of -2 and -0.5 give 1. A target
        // receding at 300 along z has no solution.
        Assert.True(Vector3.Distance(target, Aim(def, target, Vector3.zero, true)) < 0.01f);
        Assert.Equal(-def.GetDrop(200f) + 2f * def.GetDrop(100f), Aim(def, target * 2f, Vector3.zero, true).y, 2);
        Aim(def, target, new Vector3(0f, 0f, 300f), false, false);
    }
}
