/*
 * Tests a battle game by building a scene with Battle.Build, advancing it with Run, RunUntil or
 * Engine.Step, and checking spawning, soldier AI, base capture and a soldier's parts. BattleWorld
 * gives the test classes static helpers that read soldier, actor and base state through Request
 * methods filled by ref, place pooled soldiers, and fake projectile hits. A typical test seeds
 * Random where the outcome depends on it, builds a scene, subscribes to Handle events to record
 * what happens, steps time and asserts on the record. Tests that place their own soldiers often
 * disable the scene's player or remove the spawn marker first, so that no other soldier takes
 * part.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The game's jobs through the example's battle scene (Battle.Build), adjusted from the test as a level designer would.
public abstract class BattleWorld : World
{
    /// <summary>
    /// The starting values (-2 for team, -1 for health, 0 for radius) come back unchanged if the
    /// Request call leaves the ref argument unwritten.
    /// </summary>
    protected static int Team(Soldier inSoldier) { int t = -2; inSoldier.RequestTeamId(ref t); return t; }
    protected static int Team(Base inBase) { int t = -2; inBase.RequestTeamId(ref t); return t; }
    protected static float Health(Soldier inSoldier) { float h = -1f; inSoldier.RequestHealth(ref h); return h; }
    protected static NoFPSActor Actor(Component inC) { return inC.GetComponent<NoFPSActor>(); }
    /// <summary>
    /// Both Vector3 arguments are struct copies, so zeroing y leaves the caller's vectors alone;
    /// (3,5,4) and (0,-2,0) give 5.
    /// </summary>
    protected static float Flat(Vector3 inA, Vector3 inB) { inA.y = inB.y = 0f; return Vector3.Distance(inA, inB); }

    /// <summary>
    /// Returns null if nothing fills the ref, and Anim would then throw on the GetComponent call.
    /// </summary>
    protected static SoldierRig Rig(Soldier inSoldier) { SoldierRig r = null; inSoldier.RequestRig(ref r); return r; }
    protected static Animator Anim(Soldier inSoldier) { return Rig(inSoldier).GetComponent<Animator>(); }

    protected static NoFPSActorAim.Info Aim(Soldier inSoldier)
    {
        var info = new NoFPSActorAim.Info();
        Actor(inSoldier).RequestAimInfo(ref info);
        return info;
    }

    protected static NoFPSActorNav.Info Nav(Soldier inSoldier)
    {
        var info = new NoFPSActorNav.Info();
        Actor(inSoldier).RequestNavInfo(ref info);
        return info;
    }

    protected static NoFPSActorPhysics.Info Body(Soldier inSoldier)
    {
        var info = new NoFPSActorPhysics.Info();
        Actor(inSoldier).RequestPhysicsInfo(ref info);
        return info;
    }

    protected static float Radius(Base inBase) { float r = 0f; inBase.RequestRadius(ref r); return r; }

    // A pooled soldier placed as BaseSpawn places one; a still one answers as a player, so no AI drives it.
    protected static Soldier Place(int inTeamId, Vector3 inPos, bool inIsStill = false)
    {
        // The soldier comes from the game's world object pool by the name "Soldier".
        GameObject go = null;
        Game.sInstance.RequestWorldGameObject(ref go, "Soldier");
        Soldier soldier = go.GetComponent<Soldier>();
        if (inIsStill) soldier.HandleIsPlayerRequest += (ref bool p) => p = true;
        go.transform.position = inPos;
        // A yaw of 90 degrees faces the soldier along +x, which is where the AI tests put the
        // enemy relative to the shooter (-60 toward -40 or -20).
        go.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        // The team is set while the object is still inactive, and the nav agent is reset only
        // after the move and the activation, so the reset sees the placed position.
        Actor(go.transform).FireTeamId(inTeamId);
        go.SetActive(true);
        Actor(go.transform).FireNavAgentReset();
        return soldier;
    }

    // A projectile hit on the soldier's rig hitbox, as NoFPSProjectilesPhysics reports it.
    protected static void Shoot(Soldier inSoldier, int inShooterId)
    {
        // One hit of 2.5 damage at the Spine2 joint; the spawn test expects a single hit to leave
        // health at exactly 0, and the shooter id is an actor instance id.
        SoldierRig rig = Rig(inSoldier);
        rig.GetComponent<NoFPSProjectileHitbox>().FireHit(new NoFPSProjectilesPhysics.HitInfo
        {
            mActorInstanceId = inShooterId, mDamage = 2.5f, mPos = rig.mSpine2Joint.position,
            mProjectileRot = Quaternion.identity, mDir = Vector3.forward
        });
    }

    /// <summary>
    /// Indexing [0] throws if no active SpawnSoldier is found.
    /// </summary>
    protected static void RemoveMarker()
    {
        ((SpawnSoldier[])Object.FindObjectsOfType(typeof(SpawnSoldier)))[0].gameObject.SetActive(false);
    }

    /// <summary>
    /// FindObjectsOfType returns only active objects, so deactivated pooled soldiers are not
    /// counted.
    /// </summary>
    protected static Soldier[] Soldiers() { return (Soldier[])Object.FindObjectsOfType(typeof(Soldier)); }
}

public class SpawnTests : BattleWorld
{
    [Fact]
    public void SpawningStopsAtTheLimitAndResumesAfterADeath()
    {
        Random.InitState(1);
        // A limit of 4 minus the player and the marker's soldier leaves room for exactly 2 base
        // spawns.
        Battle.Scene scene = Battle.Build(4, 1); // the player and the marker's soldier count too
        scene.mBases[2].FireChangeTeamId(-1); // only team 0 spawns: nobody fights
        Engine.Step(kFrame);
        var spawned = new List<Soldier>();
        scene.mGame.HandleSoldierSpawn += spawned.Add;

        Assert.True(RunUntil(() => spawned.Count == 2, 3f));
        // The extra 3 seconds show the count stays at 2 because of the limit, not because spawning
        // is slow.
        Run(3f);
        Assert.Equal(2, spawned.Count);

        // Killing one spawned soldier frees one slot, so exactly one replacement spawn is expected
        // and no more.
        Shoot(spawned[0], Actor(scene.mPlayer).GetInstanceID());
        Assert.Equal(0f, Health(spawned[0]));
        Assert.True(RunUntil(() => spawned.Count == 3, 2f));
        Run(3f);
        Assert.Equal(3, spawned.Count);
        // Every spawn is team 0 because base 2 was made neutral above.
        Assert.All(spawned, s => Assert.Equal(0, Team(s)));
    }

    [Fact]
    public void BasesSpawnOnTheGroundInTheirRadiusWithTheirTeamAndANeutralBaseSpawnsNobody()
    {
        Random.InitState(2);
        Battle.Scene scene = Battle.Build();
        Engine.Step(kFrame);
        var spawns = new List<(Soldier, Vector3, NoFPSActorNav.Info)>();
        scene.mGame.HandleSoldierSpawn += s => spawns.Add((s, s.transform.position, Nav(s)));
        // Within one second bases 0 and 2 spawn once each and the neutral base 1 spawns nobody.
        Run(1f);

        Assert.Equal(2, spawns.Count);
        var bases = new List<Base>();
        foreach ((Soldier s, Vector3 pos, NoFPSActorNav.Info nav) in spawns)
        {
            // The spawning base is taken to be the nearest one on the ground plane.
            Base b = scene.mBases.OrderBy(x => Flat(x.transform.position, pos)).First();
            bases.Add(b);
            float dis = Flat(b.transform.position, pos);
            // The spawn must lie between half the radius and the full radius; a radius of 10
            // accepts 4.99 to 10.01.
            Assert.InRange(dis, Radius(b) * 0.5f - 0.01f, Radius(b) + 0.01f);
            Assert.Equal(0f, pos.y, 3);
            Assert.Equal(Team(b), Team(s));
            // Both the nav agent and its goal sit on the spawn point, so a fresh soldier has no
            // walk goal yet.
            Assert.Equal(0f, Vector3.Distance(pos, nav.mNavAgentWorldPos), 3);
            Assert.Equal(0f, Vector3.Distance(pos, nav.mGoalWorldPos), 3);
            Assert.True(Body(s).mIsGrounded);
            Assert.InRange(s.transform.position.y, -0.1f, 0.1f);
        }
        // Sorted by team, the bases found must be base 0 then base 2, one spawn each.
        Assert.Equal(new[] { scene.mBases[0], scene.mBases[2] }, bases.OrderBy(b => Team(b)));
    }

    [Fact]
    public void TheSpawnSoldierMarkerSpawnsOneSoldierOfItsTeamAtItsPlace()
    {
        Battle.Scene scene = Battle.Build(0);
        Run(0.1f);
        // The player is excluded so that only the marker's soldier remains.
        Soldier[] spawned = Soldiers().Where(s => s != scene.mPlayer).ToArray();
        Assert.Single(spawned);
        Assert.Equal(0, Team(spawned[0]));
        // Checked on the ground plane, within half a metre of the marker's spot.
        Assert.InRange(Flat(spawned[0].transform.position, new Vector3(-45f, 0f, 20f)), 0f, 0.5f);
        Run(2f);
        // After two more seconds only the player and the marker's soldier exist, so the marker
        // spawns once and no base spawns.
        Assert.Equal(2, Soldiers().Length);
    }
}

public class SoldierAITests : BattleWorld
{
    [Fact]
    public void ASoldierWithNoTargetWalksToABaseItsTeamDoesNotHold()
    {
        Random.InitState(3);
        Battle.Scene scene = Battle.Build(0);
        Soldier soldier = Place(0, new Vector3(-60f, 0f, 0f));
        Base neutral = scene.mBases[1];

        // The goal moving more than a metre from the soldier shows the AI has picked a
        // destination.
        Assert.True(RunUntil(() => Flat(Nav(soldier).mGoalWorldPos, soldier.transform.position) > 1f, 1f));
        // The goal lies within the neutral base's radius, not at a base team 0 already holds.
        Assert.InRange(Flat(Nav(soldier).mGoalWorldPos, neutral.transform.position), 0f, Radius(neutral));
        // Reaching a metre inside the radius within 20 seconds shows it actually walks there.
        Assert.True(RunUntil(() => Flat(soldier.transform.position, neutral.transform.position) < Radius(neutral) - 1f, 20f));
        Assert.InRange(soldier.transform.position.y, -0.1f, 0.1f);
    }

    [Fact]
    public void ASoldierWithAnEnemyInItsConeFiresAtIt()
    {
        Random.InitState(4);
        Battle.Scene scene = Battle.Build(0);
        // With the player off and the marker gone, the only enemy is the placed still soldier 20 m
        // ahead along +x.
        scene.mPlayer.gameObject.SetActive(false);
        RemoveMarker();
        Soldier shooter = Place(0, new Vector3(-60f, 0f, 0f));
        Soldier enemy = Place(1, new Vector3(-40f, 0f, 0f), true);
        int shooterId = Actor(shooter).GetInstanceID();
        var shots = new List<(Vector3, Quaternion)>();
        // Filtering by the shooter's actor id ignores any projectile from other actors.
        NoFPSProjectiles.Instance().HandleFireProjectile += (def, id, vel, pos, rot) => { if (id == shooterId) shots.Add((pos, rot)); };

        Assert.True(RunUntil(() => shots.Count > 0, 6f));
        (Vector3 from, Quaternion dir) = shots[0];
        NoFPSTarget target = Rig(enemy).GetComponent<NoFPSTarget>();
        // The smallest angle between the first shot's direction and any of the enemy target's aim
        // transforms must be under a degree.
        float angle = target.mAimTranforms.Min(t => Vector3.Angle(dir * Vector3.forward, t.position - from));
        Assert.InRange(angle, 0f, 1f);
        // The shot must then bring the enemy's health to 0 within a second.
        Assert.True(RunUntil(() => Health(enemy) <= 0f, 1f));
    }

    [Fact]
    public void ASoldierLeadsAnEnemyWalkingAcrossItsView()
    {
        Random.InitState(4);
        Battle.Scene scene = Battle.Build(0);
        scene.mPlayer.gameObject.SetActive(false);
        RemoveMarker();
        Soldier shooter = Place(0, new Vector3(-60f, 0f, 0f));
        Soldier enemy = Place(1, new Vector3(-20f, 0f, -6f), true);
        int shots = 0, shooterId = Actor(shooter).GetInstanceID();
        NoFPSProjectiles.Instance().HandleFireProjectile += (def, id, vel, pos, rot) => { if (id == shooterId) shots++; };

        Assert.True(RunUntil(() =>
        {
            // Each step moves the still enemy 4.7 m/s times kFrame along +z, from 6 m on one side
            // across the shooter's line.
            enemy.transform.position += new Vector3(0f, 0f, 4.7f * kFrame); // walking across at 4.7 m/s
            enemy.FireUpdateVis();
            // The loop stops at the enemy's death or at a second shot, whichever comes first.
            return Health(enemy) <= 0f || shots > 1;
        }, 6f));
        // One shot and zero health together mean the first shot, fired at a moving target, hit it.
        Assert.Equal(1, shots);
        Assert.Equal(0f, Health(enemy));
    }
}

public class CaptureTests : BattleWorld
{
    [Fact]
    public void ABaseChangesTeamOnlyWhileOneTeamsSoldiersStandInIt()
    {
        Battle.Scene scene = Battle.Build(0);
        RemoveMarker();
        Base neutral = scene.mBases[1];
        var changes = new List<int>();
        neutral.HandleChangeTeamId += changes.Add;
        // Player at +5 and enemy at -5 both stand inside the neutral base's radius.
        scene.mPlayer.transform.position = new Vector3(5f, 0f, 0f);
        Soldier enemy = Place(1, new Vector3(-5f, 0f, 0f), true);

        // With both teams inside for 11 seconds, the base must not change team.
        Run(11f);
        Assert.Empty(changes);
        // Moving the enemy 60 m away leaves only team 0 inside, so a single change to team 0 is
        // expected.
        enemy.transform.position = new Vector3(0f, 0f, 60f);
        Assert.True(RunUntil(() => changes.Count > 0, 11f));
        Assert.Equal(new[] { 0 }, changes);
        Assert.Equal(0, Team(neutral));
        // The capturing team's flag is raised to 3 m while the other flag stays on the ground.
        Assert.Equal(3f, neutral.GetComponent<BaseCapture>().mFlag0.transform.position.y, 2);
        Assert.Equal(0f, neutral.GetComponent<BaseCapture>().mFlag1.transform.position.y, 2);
    }

    [Fact]
    public void ASoldierLeavingTheRadiusDiagonallyStopsItsCapture()
    {
        Battle.Scene scene = Battle.Build(0);
        RemoveMarker();
        Base neutral = scene.mBases[1];
        var log = new List<string>();
        neutral.HandleCaptureStart += (id, team) => log.Add("start");
        neutral.HandleCaptureStop += (id, team) => log.Add("stop");
        Soldier soldier = Place(1, new Vector3(5f, 0f, 5f), true);
        Run(0.2f);
        soldier.transform.position = new Vector3(18.4f, 0f, 18.4f); // 26 m out, inside the radius's bounding box
        Run(0.2f);
        // 18.4 on each axis is within the radius, but the diagonal is 18.4 × √2 ≈ 26.0 m, so the
        // stop shows the check uses the distance.
        Assert.Equal(new[] { "start", "stop" }, log);
    }

    [Fact]
    public void GameOverWhenOneTeamHoldsEveryBaseStopsSpawning()
    {
        Random.InitState(5);
        Battle.Scene scene = Battle.Build(20, 2);
        scene.mBases[2].FireChangeTeamId(0); // team 0 holds both ends: its soldiers take the neutral base
        int overs = 0, spawns = 0;
        scene.mGame.HandleGameOver += () => overs++;
        scene.mGame.HandleSoldierSpawn += s => spawns++;

        // Team 0 holds both ends, so its soldiers taking the middle base ends the game within 30
        // seconds.
        Assert.True(RunUntil(() => overs > 0, 30f));
        Assert.All(scene.mBases, b => Assert.Equal(0, Team(b)));
        int spawnsAtOver = spawns;
        bool allowed = false;
        // The request still reports spawning allowed for team 0, so the stop seen below is not
        // caused by this check.
        scene.mGame.RequestIsSoldierSpawnAllowed(ref allowed, 0);
        Assert.True(allowed);
        Run(5f);
        // A second game-over check must not raise HandleGameOver again, leaving one.
        scene.mGame.FireGameOverCheck();
        Assert.Equal(spawnsAtOver, spawns);
        Assert.Equal(1, overs);
    }
}

public class SoldierPartTests : BattleWorld
{
    [Fact]
    public void SoldierMovementClampsMoveInputByStanceAndSprint()
    {
        Battle.Scene scene = Battle.Build(0);
        Run(0.1f);
        Soldier s = scene.mPlayer;
        // per stance 2, 1, 0: forward, backward, lateral max walking, then sprinting
        float[][] max = { new[] { 0.8f, -0.5f, 0.4f, 1f, -0.55f, 0.8f }, new[] { 0.5f, -0.25f, 0.2f, 0.7f, -0.3f, 0.4f }, new[] { 0.2f, -0.1f, 0.1f, 0.4f, -0.15f, 0.2f } };
        // The loop's increment fires StanceDown after each stance, so stances run 2, 1, 0 and row
        // 2 - stance of the table applies.
        for (int stance = 2; stance >= 0; stance--, s.FireStanceDown())
            for (int sprint = 0; sprint < 2; sprint++)
            {
                float[] m = max[2 - stance];
                Vector3 fwd = new Vector3(5f, 0f, 5f), back = new Vector3(-5f, 0f, -5f), small = new Vector3(0.05f, 0f, 0.05f);
                s.RequestClampedMoveInput(ref fwd, sprint == 1);
                s.RequestClampedMoveInput(ref back, sprint == 1);
                s.RequestClampedMoveInput(ref small, sprint == 1);
                // For stance 2 walking, (5,0,5) clamps to (0.4,0,0.8) and (-5,0,-5) to
                // (-0.4,0,-0.5); sprinting gives (0.8,0,1) and (-0.8,0,-0.55).
                Assert.Equal(new Vector3(m[3 * sprint + 2], 0f, m[3 * sprint]), fwd);
                Assert.Equal(new Vector3(-m[3 * sprint + 2], 0f, m[3 * sprint + 1]), back);
                // An input below every limit passes through unchanged.
                Assert.Equal(new Vector3(0.05f, 0f, 0.05f), small);
                // Starting isSprinting at the wrong value shows the request writes it, matching
                // the sprint flag of the last clamp call.
                bool isSprinting = sprint == 0;
                s.RequestIsSprinting(ref isSprinting);
                Assert.Equal(sprint == 1, isSprinting);
            }
    }

    [Fact]
    public void SoldierVisDrivesTheAnimatorAndTheTeamMaterials()
    {
        Battle.Scene scene = Battle.Build(0);
        RemoveMarker();
        Soldier s = scene.mPlayer;
        Run(0.1f);
        Animator anim = Anim(s);
        SoldierRig rig = Rig(s);

        s.FireStanceDown();
        // One StanceDown from 2 gives 1, and two StanceUp calls end at 2, so the stance does not
        // go above 2.
        Assert.Equal(1, anim.GetInteger("Stance"));
        s.FireStanceUp();
        s.FireStanceUp();
        Assert.Equal(2, anim.GetInteger("Stance"));

        Actor(s).FireAimAt(s.transform.position + new Vector3(10f, 11.6f, 0f), 1f);
        Run(0.5f);
        Assert.Equal(0.75f, anim.GetFloat("AimPitch"), 2);

        Input.Press(KeyCode.W);
        Input.Press(KeyCode.D);
        Input.Press(KeyCode.LeftShift);
        // Holding W, D and shift must set IsSprint with both forward and lateral speed parameters
        // positive.
        Assert.True(RunUntil(() => anim.GetBool("IsSprint"), 3f));
        Assert.InRange(anim.GetFloat("MoveSpeedZ"), 0.5f, 1f);
        Assert.InRange(anim.GetFloat("MoveSpeedX"), 0.3f, 1f);
        Input.Release(KeyCode.LeftShift);
        Assert.True(RunUntil(() => !anim.GetBool("IsSprint"), 3f));
        Input.Release(KeyCode.W);
        Input.Release(KeyCode.D);

        Input.Press(KeyCode.Mouse0);
        // Holding Mouse0 must fire exactly one Fire trigger within a second.
        Assert.True(RunUntil(() => anim.GetTriggerCount("Fire") == 1, 1f));
        Input.Release(KeyCode.Mouse0);
        s.FireReload();
        Assert.Equal(1, anim.GetTriggerCount("Reload"));

        // The team material starts at team 0 and swaps with the team id, which also reaches the
        // rig's target.
        Assert.Same(rig.mTeam0Mat, rig.mMeshRenderer.material);
        Actor(s).FireTeamId(1);
        Assert.Same(rig.mTeam1Mat, rig.mMeshRenderer.material);
        Assert.Equal(1, rig.GetComponent<NoFPSTarget>().mTeamId);
        Assert.Equal(1, Team(s));
    }

    [Fact]
    public void TheActorWalksToItsNavGoalOnTheGround()
    {
        Battle.Scene scene = Battle.Build(0);
        RemoveMarker();
        Soldier s = scene.mPlayer;
        // Input is disabled so the loop below alone drives the movement each step.
        s.GetComponent<NoFPSInput>().enabled = false;
        NoFPSActor actor = Actor(s);
        Vector3 goal = new Vector3(-35f, 0f, 5f);
        Run(0.1f);
        actor.FireNavAgentGoal(goal, 4f, 20f);

        float top = 0f;
        Assert.True(RunUntil(() =>
        {
            Vector3 input = Vector3.zero;
            // Each step asks for input toward the nav agent's position, clamps it as sprinting,
            // then moves.
            actor.RequestMoveInput(ref input, Nav(s).mNavAgentWorldPos);
            s.RequestClampedMoveInput(ref input, true);
            actor.FireMove(input);
            top = Mathf.Max(top, Body(s).mSpeed);
            return Flat(s.transform.position, goal) < 0.5f;
        }, 10f));
        // The top speed seen must lie between 2 and 6.5.
        Assert.InRange(top, 2f, 6.5f);
        Assert.InRange(s.transform.position.y, -0.1f, 0.1f);
        Assert.True(Body(s).mIsGrounded);
    }

    [Fact]
    public void AimingTurnsUntilTheDifferencesAreNearZeroAndKeepsPitchInItsLimits()
    {
        Battle.Scene scene = Battle.Build(0);
        RemoveMarker();
        Soldier s = scene.mPlayer;
        s.GetComponent<NoFPSInput>().enabled = false;
        Run(0.1f);
        // The point is 10 m back-left, 5 m up and 10 m forward, so the yaw should end along
        // (-1,0,1).
        Vector3 eye = Aim(s).mAimPos, point = eye + new Vector3(-10f, 5f, 10f);
        Assert.True(RunUntil(() =>
        {
            Actor(s).FireAimAt(point, 0.1f);
            // Aim is re-requested every step until both yaw and pitch differences fall below 0.1.
            return Aim(s).mAutoAimYawDiff < 0.1f && Aim(s).mAutoAimPitchDiff < 0.1f;
        }, 3f));
        Assert.InRange(Vector3.Angle(Aim(s).mAimRot * Vector3.forward, point - eye), 0f, 0.2f);
        Assert.InRange(Vector3.Angle(Aim(s).mYawRot * Vector3.forward, new Vector3(-1f, 0f, 1f)), 0f, 0.2f);

        // far above: the pitch stops at the up limit (70)
        for (int i = 0; i < 60; i++) { Actor(s).FireAimAt(eye + new Vector3(0f, 1000f, 1f), 0.1f); Engine.Step(kFrame); }
        NoFPSActorAim.Info aim = Aim(s);
        // 90 minus the angle to up gives the pitch, which stops at 70.
        Assert.Equal(70f, 90f - Vector3.Angle(aim.mAimRot * Vector3.forward, Vector3.up), 1);
        Assert.Equal(1f, aim.mNormalizedPitchInLimits, 2);
        // 160/180 equals (70 + 90) / 180 at the 70-degree limit.
        Assert.Equal(160f / 180f, aim.mNormalizedPitch, 2);
        // The target is about 89.9 degrees up (1000 up, 1 forward), so about 20 degrees of pitch
        // remain unreached.
        Assert.InRange(aim.mAutoAimPitchDiff, 19f, 21f);
    }
}
