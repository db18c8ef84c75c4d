/*
 * Builds the battle headless, in code: it resets the engine, registers the soldier, weapon,
 * magazine, rig, ragdoll and blood prefabs under resource paths, then lays out the ground, three
 * bases, the game object and a spawn marker. Prefab makes each object inactive, components and
 * field values are filled in, and only then is the object activated, so each Awake sees a finished
 * object. RegisterPrefabs must run before the player is instantiated, because the player is copied
 * from the resource registered at kPoolDir + "/Soldier". The static sHitboxLayer is shared state:
 * RegisterPrefabs sets it and Joint reads it while the rig is built.
 */
using System;
using System.IO;
using Panda;
using UnityEngine;

// The host's part of the game: the battle scene and the prefabs, built with the project's components as the Unity
// editor would have saved them (blank art), the prefabs registered under the Resources paths the scripts load.
public static class Battle
{
    /// <summary>
    /// Resource folder of the pooled prefabs. Build hands the same name to NoPool.mResourceDir, and
    /// RegisterPrefabs registers the soldier, M4 and magazine under it, so the two must agree.
    /// </summary>
    public const string kPoolDir = "Pool";

    /// <summary>
    /// What Build returns to the caller: the game component, the bases in the order team 0,
    /// neutral, team 1, and the player's soldier.
    /// </summary>
    public class Scene
    {
        public Game mGame;
        public Base[] mBases;
        public Soldier mPlayer;
    }

    /// <summary>
    /// Layer index of "Hitbox", looked up at the start of RegisterPrefabs and read by Joint; it
    /// must be set before RigPrefab runs.
    /// </summary>
    static int sHitboxLayer;

    // An empty world with the prefabs registered and the scene loaded (every object awake, nothing started yet).
    public static Scene Build(int inSoldierLimit = 6, int inSpawnTime = 5)
    {
        // Engine.Reset comes first and RegisterPrefabs second, so the prefabs are in place before
        // the player is instantiated from them below.
        Engine.Reset();
        RegisterPrefabs();

        var scene = new Scene();
        GameObject ground = Prefab("Ground");
        ground.layer = LayerMask.NameToLayer("Ground");
        ground.transform.position = new Vector3(0f, -0.5f, 0f);
        // A box 400 by 400 m and one metre thick, centred at y = -0.5, so its top face lies
        // exactly at y = 0, where the bases and soldiers stand.
        ground.AddComponent<BoxCollider>().size = new Vector3(400f, 1f, 400f);
        ground.AddComponent<NoFPSOriginTransformShifter>();

        // Team 0's base sits 60 m west and is turned 90 degrees to face +x. Team 1's sits 60 m
        // east facing -x, so both face the neutral base at the origin, whose team id is -1,
        // outside the two teams.
        GameObject base0 = AddBase("Base0", new Vector3(-60f, 0f, 0f), 90f, 0);
        GameObject baseNeutral = AddBase("BaseNeutral", Vector3.zero, 0f, -1);
        GameObject base1 = AddBase("Base1", new Vector3(60f, 0f, 0f), -90f, 1);

        GameObject game = Prefab("Game");
        // NoPool and Game are added and configured while the object is still inactive, so neither
        // wakes before its fields are set.
        game.AddComponent<NoPool>().mResourceDir = kPoolDir;
        scene.mGame = game.AddComponent<Game>();
        scene.mGame.mSoldierLimit = inSoldierLimit;
        scene.mGame.mSpawnTime = inSpawnTime;

        // A spawn marker for team 0 near its base, at (-45, 0, 20).
        GameObject marker = Prefab("SpawnSoldier");
        marker.transform.position = new Vector3(-45f, 0f, 20f);
        marker.AddComponent<SpawnSoldier>().mTeamId = 0;

        // Activation happens only here, after every field is set, so each object's components wake
        // with their final configuration; the player is left out because it is built separately
        // below.
        foreach (var go in new[] { ground, base0, baseNeutral, base1, game, marker }) go.SetActive(true);
        // Order matches the layout west, centre, east; Program's game-over message reads the
        // winner from the first entry.
        scene.mBases = new[] { base0.GetComponent<Base>(), baseNeutral.GetComponent<Base>(), base1.GetComponent<Base>() };

        // the player's soldier: an instance of the soldier prefab that carries the player's part
        var player = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(kPoolDir + "/Soldier"));
        // The instance comes out active because Register activated the prefab, so it is switched
        // off to add SoldierPlayer and to set its pose and team. A component added to an inactive
        // object only wakes when the object is activated at the later SetActive(true).
        player.SetActive(false);
        player.name = "Player";
        player.AddComponent<SoldierPlayer>();
        player.transform.position = new Vector3(-50f, 0f, -5f);
        // Yaw 90 faces +x toward the enemy side. It is set while the object is inactive, so on
        // activation NoFPSActorAim.OnEnable takes 90 as its starting yaw.
        player.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        NoFPSActor actor = player.GetComponent<NoFPSActor>();
        // The team goes out through the actor's event while the object is inactive; it reaches the
        // parts that subscribed when the instance first woke.
        actor.FireTeamId(0);
        player.SetActive(true);
        // Sent after reactivation, with the object already at its spawn position.
        actor.FireNavAgentReset();
        scene.mPlayer = player.GetComponent<Soldier>();
        // The player is announced to the game by hand, and this happens inside Build, before a
        // caller can add handlers to HandleSoldierSpawn.
        scene.mGame.FireSoldierSpawn(scene.mPlayer);
        return scene;
    }

    /// <summary>
    /// Builds one base: placed and turned, with team, spawn and capture parts; both flags are empty
    /// children at the base's centre.
    /// </summary>
    static GameObject AddBase(string inName, Vector3 inPos, float inYaw, int inTeamId)
    {
        GameObject go = Prefab(inName);
        go.transform.position = inPos;
        go.transform.rotation = Quaternion.Euler(0f, inYaw, 0f);
        go.AddComponent<Base>();
        go.AddComponent<NoFPSOriginTransformShifter>();
        go.AddComponent<BaseTeam>().mTeamId = inTeamId;
        go.AddComponent<BaseSpawn>();
        BaseCapture capture = go.AddComponent<BaseCapture>();
        capture.mFlag0 = Child(go, "Flag0", Vector3.zero).gameObject;
        capture.mFlag1 = Child(go, "Flag1", Vector3.zero).gameObject;
        return go;
    }

    // Built inactive, as a saved object is deserialized before anything in it wakes up.
    static GameObject Prefab(string inName)
    {
        var go = new GameObject(inName);
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// SetParent with worldPositionStays false keeps the new object's identity local transform, so
    /// the given position is taken relative to the parent.
    /// </summary>
    static Transform Child(GameObject inParent, string inName, Vector3 inLocalPos)
    {
        var go = new GameObject(inName);
        go.transform.SetParent(inParent.transform, false);
        go.transform.localPosition = inLocalPos;
        return go.transform;
    }

    /// <summary>
    /// Shorthand for Child plus one component, used for audio sources, particle systems and ragdoll
    /// bodies.
    /// </summary>
    static T Add<T>(GameObject inParent, string inName, Vector3 inLocalPos) where T : Component
    {
        return Child(inParent, inName, inLocalPos).gameObject.AddComponent<T>();
    }

    /// <summary>
    /// The prefab is registered while still inactive and only then activated, so copies
    /// instantiated from it start active.
    /// </summary>
    static void Register(string inPath, GameObject inPrefab)
    {
        Resources.Register(inPath, inPrefab);
        inPrefab.SetActive(true);
    }

    /// <summary>
    /// Builds and registers every prefab the scripts load by path. The hitbox layer is looked up
    /// first because RigPrefab's joints need it. The soldier's behaviour tree text is read from
    /// Scripts/Soldier beside the running program, so a missing file throws here.
    /// </summary>
    static void RegisterPrefabs()
    {
        sHitboxLayer = LayerMask.NameToLayer("Hitbox");
        string script = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Scripts", "Soldier", "SoldierAI.BT.txt"));

        GameObject soldier = Prefab("Soldier");
        soldier.AddComponent<Rigidbody>();
        soldier.AddComponent<NoFPSActor>();
        soldier.AddComponent<NoFPSActorNav>();
        NoFPSActorPhysics physics = soldier.AddComponent<NoFPSActorPhysics>();
        physics.mMaxSpeed = 6f; // a run (0.8) stays at 4.8 m/s, a sprint reaches 6
        physics.mPhysicMat = new PhysicMaterial();
        physics.mGroundLayer = LayerMask.GetMask("Ground");
        soldier.AddComponent<NoFPSActorTeam>();
        soldier.AddComponent<NoFPSActorAim>();
        soldier.AddComponent<Soldier>();
        soldier.AddComponent<SoldierHealth>();
        soldier.AddComponent<SoldierInventory>();
        soldier.AddComponent<SoldierMovement>();
        soldier.AddComponent<SoldierVis>();
        soldier.AddComponent<SoldierAIBehaviors>();
        // The behaviour tree is handed over as a TextAsset built from the file text read above.
        soldier.AddComponent<PandaBehaviour>().scripts = new[] { new TextAsset(script) };
        soldier.AddComponent<NoPoolInstance>();
        // Vis gets an empty Debug child, two levels below the soldier.
        Child(Child(soldier, "Vis", Vector3.zero).gameObject, "Debug", Vector3.zero);
        Register(kPoolDir + "/Soldier", soldier);

        GameObject m4 = Prefab("M4");
        NoFPSItemWeapon weapon = m4.AddComponent<NoFPSItemWeapon>();
        // The release point and the muzzle flash share one offset, 0.6 m forward and 0.05 m up.
        weapon.mReleaseTrans = Child(m4, "Release", new Vector3(0f, 0.05f, 0.6f));
        m4.AddComponent<NoFPSItemZoom>().mZoomTransform = Child(m4, "Zoom", new Vector3(0f, 0.12f, 0.1f));
        NoFPSItemWeaponAudio audio = m4.AddComponent<NoFPSItemWeaponAudio>();
        audio.mFire = Add<AudioSource>(m4, "Fire", Vector3.zero);
        audio.mDryFire = Add<AudioSource>(m4, "DryFire", Vector3.zero);
        FxWeapon fx = m4.AddComponent<FxWeapon>();
        fx.mMuzzleFlashPS = Add<ParticleSystem>(m4, "MuzzleFlash", new Vector3(0f, 0.05f, 0.6f));
        fx.mShellPS = Add<ParticleSystem>(m4, "Shell", new Vector3(0.05f, 0.05f, 0.1f));
        Register(kPoolDir + "/M4", m4);

        GameObject magazine = Prefab("M4MagazineRed");
        // The round definition gets an empty mesh and material, since the art is blank.
        var round = new NoFPSProjectileDef { mMesh = new Mesh(), mMaterial = new Material() };
        round.name = "M4Round";
        magazine.AddComponent<NoFPSItemMagazine>().mProjectileDef = round;
        Register(kPoolDir + "/M4MagazineRed", magazine);

        // Rig and ragdoll are registered outside the pool folder, under Soldier/.
        Register("Soldier/SoldierRig", RigPrefab());
        Register("Soldier/SoldierRagdoll", RagdollPrefab());

        GameObject blood = Prefab("Blood");
        blood.AddComponent<ParticleSystem>();
        blood.AddComponent<FxBloodCollision>();
        Register("Fx/Blood", blood);

        GameObject splat = Prefab("BloodSplat0");
        splat.AddComponent<Projector>();
        Register("Fx/BloodSplat0", splat);
    }

    /// <summary>
    /// Skeleton of the soldier: each joint is nested under its parent joint at its standing-pose
    /// height. Hips, chest, head and the upper and lower arms and legs get hitbox boxes, and
    /// NoFPSTarget is given the head, Spine2 and hips as aim points.
    /// </summary>
    static GameObject RigPrefab()
    {
        GameObject go = Prefab("SoldierRig");
        go.AddComponent<Animator>();
        SoldierRig rig = go.AddComponent<SoldierRig>();
        // Hips at 1 m up; Spine2's box, 0.45 m tall, covers the chest, and the head box sits at
        // 1.7 m.
        rig.mHipsJoint = Joint(go.transform, "Hips", 0f, 1f, 0f, new Vector3(0.35f, 0.25f, 0.2f));
        rig.mSpine1Joint = Joint(rig.mHipsJoint, "Spine1", 0f, 1.1f, 0f, Vector3.zero);
        rig.mSpine2Joint = Joint(rig.mSpine1Joint, "Spine2", 0f, 1.25f, 0f, new Vector3(0.4f, 0.45f, 0.25f));
        rig.mSpine3Joint = Joint(rig.mSpine2Joint, "Spine3", 0f, 1.4f, 0f, Vector3.zero);
        rig.mNeckJoint = Joint(rig.mSpine3Joint, "Neck", 0f, 1.55f, 0f, Vector3.zero);
        rig.mHeadJoint = Joint(rig.mNeckJoint, "Head", 0f, 1.7f, 0f, new Vector3(0.22f, 0.25f, 0.22f));
        rig.mLeftUpperArmJoint = Joint(rig.mSpine3Joint, "LeftUpperArm", -0.2f, 1.45f, 0f, new Vector3(0.1f, 0.1f, 0.3f));
        rig.mLeftLowerArmJoint = Joint(rig.mLeftUpperArmJoint, "LeftLowerArm", -0.15f, 1.35f, 0.25f, new Vector3(0.08f, 0.08f, 0.25f));
        rig.mLeftHandJoint = Joint(rig.mLeftLowerArmJoint, "LeftHand", -0.05f, 1.35f, 0.45f, Vector3.zero);
        rig.mRightUpperArmJoint = Joint(rig.mSpine3Joint, "RightUpperArm", 0.2f, 1.45f, 0f, new Vector3(0.1f, 0.1f, 0.3f));
        rig.mRightLowerArmJoint = Joint(rig.mRightUpperArmJoint, "RightLowerArm", 0.2f, 1.35f, 0.2f, new Vector3(0.08f, 0.08f, 0.25f));
        rig.mRightHandJoint = Joint(rig.mRightLowerArmJoint, "RightHand", 0.15f, 1.35f, 0.35f, Vector3.zero);
        rig.mLeftUpperLegJoint = Joint(rig.mHipsJoint, "LeftUpperLeg", -0.1f, 0.75f, 0f, new Vector3(0.15f, 0.45f, 0.15f));
        rig.mLeftLowerLegJoint = Joint(rig.mLeftUpperLegJoint, "LeftLowerLeg", -0.1f, 0.3f, 0f, new Vector3(0.12f, 0.45f, 0.12f));
        rig.mLeftFootJoint = Joint(rig.mLeftLowerLegJoint, "LeftFoot", -0.1f, 0.05f, 0.05f, Vector3.zero);
        rig.mRightUpperLegJoint = Joint(rig.mHipsJoint, "RightUpperLeg", 0.1f, 0.75f, 0f, new Vector3(0.15f, 0.45f, 0.15f));
        rig.mRightLowerLegJoint = Joint(rig.mRightUpperLegJoint, "RightLowerLeg", 0.1f, 0.3f, 0f, new Vector3(0.12f, 0.45f, 0.12f));
        rig.mRightFootJoint = Joint(rig.mRightLowerLegJoint, "RightFoot", 0.1f, 0.05f, 0.05f, Vector3.zero);
        rig.mMeshRenderer = go.AddComponent<SkinnedMeshRenderer>();
        // Two team materials for the renderer, told apart only by name.
        rig.mTeam0Mat = new Material { name = "Team0" };
        rig.mTeam1Mat = new Material { name = "Team1" };
        go.AddComponent<NoFPSTarget>().mAimTranforms = new[] { rig.mHeadJoint, rig.mSpine2Joint, rig.mHipsJoint };
        go.AddComponent<NoFPSProjectileHitbox>();
        return go;
    }

    // A joint at its place in the standing pose, with a hitbox collider where the body has volume.
    static Transform Joint(Transform inParent, string inName, float inX, float inY, float inZ, Vector3 inHitboxSize)
    {
        var go = new GameObject(inName);
        go.transform.SetParent(inParent, false);
        // Uses position, not localPosition, so the point is in world space. Because the rig root
        // sits at the origin while it is built, each joint lands at its absolute pose height, e.g.
        // LeftLowerLeg at y = 0.3 whatever its parent's height.
        go.transform.position = new Vector3(inX, inY, inZ);
        // A zero size means no volume. Such joints (Spine1, Spine3, neck, hands, feet) get no
        // collider and keep the default layer.
        if (inHitboxSize != Vector3.zero)
        {
            go.layer = sHitboxLayer;
            go.AddComponent<BoxCollider>().size = inHitboxSize;
        }
        return go.transform;
    }

    /// <summary>
    /// One rigidbody per body part. All are direct children at the root's origin rather than a
    /// joint chain, and each is handed to SoldierRagdoll by name.
    /// </summary>
    static GameObject RagdollPrefab()
    {
        GameObject go = Prefab("SoldierRagdoll");
        SoldierRagdoll ragdoll = go.AddComponent<SoldierRagdoll>();
        ragdoll.mMeshRenderer = go.AddComponent<SkinnedMeshRenderer>();
        ragdoll.mHipsRigidbody = Body(go, "Hips");
        ragdoll.mSpine1Rigidbody = Body(go, "Spine1");
        ragdoll.mSpine2Rigidbody = Body(go, "Spine2");
        ragdoll.mSpine3Rigidbody = Body(go, "Spine3");
        ragdoll.mHeadRigidbody = Body(go, "Head");
        ragdoll.mLeftUpperArmRigidbody = Body(go, "LeftUpperArm");
        ragdoll.mLeftLowerArmRigidbody = Body(go, "LeftLowerArm");
        ragdoll.mLeftHandRigidbody = Body(go, "LeftHand");
        ragdoll.mLeftUpperLegRigidbody = Body(go, "LeftUpperLeg");
        ragdoll.mLeftLowerLegRigidbody = Body(go, "LeftLowerLeg");
        ragdoll.mLeftFootRigidbody = Body(go, "LeftFoot");
        ragdoll.mRightUpperArmRigidbody = Body(go, "RightUpperArm");
        ragdoll.mRightLowerArmRigidbody = Body(go, "RightLowerArm");
        ragdoll.mRightHandRigidbody = Body(go, "RightHand");
        ragdoll.mRightUpperLegRigidbody = Body(go, "RightUpperLeg");
        ragdoll.mRightLowerLegRigidbody = Body(go, "RightLowerLeg");
        ragdoll.mRightFootRigidbody = Body(go, "RightFoot");
        return go;
    }

    static Rigidbody Body(GameObject inRagdoll, string inName)
    {
        return Add<Rigidbody>(inRagdoll, inName, Vector3.zero);
    }
}
