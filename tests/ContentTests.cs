/*
 * Tests for content components: buttons, swipe pads, text, XML and JSON files, a particle fluid
 * with its baker and player, splines and the meshes swept along them, and physics helpers. Each
 * test builds its objects with ContentWorld.Scene, drives time with Run or Engine.Step, then reads
 * results back from component fields, the gizmos the scene view draws, files on disk or captured
 * console output. Spheres turns the drawn wire spheres into particle positions, and Near and Same
 * compare vectors and rotations within a tolerance.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// Content components in scenes as the editor saves them: objects built inactive, fields set, then woken.
public abstract class ContentWorld : World
{
    /// <summary>
    /// Position is set before AddComponent, and the object is activated only after inSetup has run.
    /// The component therefore wakes already at its place and with every field the lambda assigned,
    /// along with any sibling components such as colliders that the lambda added.
    /// </summary>
    protected static T Scene<T>(string inName, System.Action<T> inSetup = null, Vector3 inPos = default(Vector3)) where T : Component
    {
        var go = new GameObject(inName);
        go.SetActive(false);
        go.transform.position = inPos;
        T c = go.AddComponent<T>();
        inSetup?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    // The centres of the spheres the scene view draws.
    protected static List<Vector3> Spheres()
    {
        // The recorded list is cleared first, so the result holds only this draw and none left
        // from an earlier call.
        Gizmos.drawn.Clear();
        Engine.DrawGizmos();
        // Other gizmo shapes are dropped, so the count is the number of drawn particles.
        return Gizmos.drawn.Where(d => d.shape == "WireSphere").Select(d => d.from).ToList();
    }

    protected static Vector3 V(float inX, float inY, float inZ) { return new Vector3(inX, inY, inZ); }

    /// <summary>
    /// Compares the length of the difference, so the tolerance bounds the distance over all three
    /// axes together.
    /// </summary>
    protected static void Near(Vector3 inExpected, Vector3 inActual, float inTolerance = 1e-3f) { Assert.True((inExpected - inActual).magnitude < inTolerance, inExpected + " != " + inActual); }

    /// <summary>
    /// q and -q are the same rotation, so the absolute dot product is used and anything above
    /// 0.9999 counts as equal.
    /// </summary>
    protected static void Same(Quaternion inExpected, Quaternion inActual) { Assert.True(Mathf.Abs(Quaternion.Dot(inExpected, inActual)) > 0.9999f, inExpected + " != " + inActual); }
}

public class ButtonTests : ContentWorld
{
    [Fact]
    public void ButtonEventsRaisePointerDragSelectSubmitAndTheDelayedClick()
    {
        var log = new List<string>();
        NoButtonEvents b = Scene<NoButtonEvents>("Button", e => e.mDelay = 0.5f);
        var data = new PointerEventData(EventSystem.current);
        // Each entry is the event name plus a suffix: none when the handler got this very data
        // object, "(null)" for null and "(?)" for any other object.
        System.Action<string, object> add = (n, d) => log.Add(n + (d == data ? "" : d == null ? "(null)" : "(?)"));
        b.HandlePointerDown += d => add("down", d); b.HandlePointerDrag += d => add("drag", d); b.HandlePointerUp += d => add("up", d);
        b.HandlePointerClick += d => add("click", d); b.HandlePointerClickGameObject += (d, g) => add("go" + (g == b.gameObject), d);
        b.HandleSelect += d => add("select", d); b.HandleDeselect += d => add("deselect", d); b.HandlePointerClickDelay += d => add("late", d);

        b.OnPointerDown(data); b.OnDrag(data); b.OnPointerUp(data); b.OnPointerClick(data); b.OnSelect(data); b.OnDeselect(data); // as the event system calls them
        // All six handlers run at once in call order, and the delayed click has not fired yet.
        Assert.Equal("down drag up click goTrue select deselect", string.Join(" ", log));
        Run(0.4f);
        Assert.DoesNotContain("late", log);
        Run(0.2f);
        Assert.Equal("late", log.Last());
        log.Clear();
        // Submit passes no pointer data, so both the click and the delayed click carry null, and
        // 0.6 s covers the 0.5 s delay.
        b.OnSubmit(data);
        Run(0.6f);
        Assert.Equal("click(null) late(null)", string.Join(" ", log));
    }

    [Fact]
    public void SwipeReportsTheDirectionAndLengthOfEachDragStepInTheWorld()
    {
        // Orthographic size 5 makes the view 10 units high, so on a 720-pixel screen one unit is
        // 72 pixels.
        Camera cam = Scene<Camera>("Camera", c => { c.orthographic = true; c.orthographicSize = 5f; }, V(0, 0, -10));
        NoButtonSwipe swipe = Scene<NoButtonSwipe>("Pad");
        var swipes = new List<(Vector2, float)>();
        swipe.HandleSwipe += (d, m) => swipes.Add((d, m));
        // The test relies on the pad's object carrying a NoButtonEvents, which it drives as the
        // event system would.
        NoButtonEvents b = swipe.GetComponent<NoButtonEvents>();
        var data = new PointerEventData(EventSystem.current) { pressEventCamera = cam, position = new Vector2(640, 360) };
        b.OnPointerDown(data); // then a tenth of the 1280x720 screen (10 * 16/9 / 10 world units) right, then 1 down
        foreach (Vector2 at in new[] { new Vector2(768, 360), new Vector2(768, 288) }) { data.position = at; b.OnDrag(data); }
        // Each step is measured from the previous position, not from the press: 128 px right is
        // 128 / 72 = 16/9 units along (1, 0), then 72 px down is one unit along (0, -1).
        Assert.True(swipes[0].Item1 == new Vector2(1, 0) && Mathf.Abs(swipes[0].Item2 - 16f / 9f) < 1e-3f);
        Assert.True(swipes[1].Item1 == new Vector2(0, -1) && Mathf.Abs(swipes[1].Item2 - 1f) < 1e-3f);
    }

    [Fact]
    public void APressUnderAnOrthographicCameraFindsTheSwipePadAwayFromTheCentre()
    {
        Camera cam = Scene<Camera>("Camera", c => { c.orthographic = true; c.orthographicSize = 5f; }, V(0, 0, -10));
        NoButtonSwipe pad = Scene<NoButtonSwipe>("Pad", p => p.gameObject.AddComponent<BoxCollider>(), V(4, 2, 0));
        // The press lands on the screen point of the pad at (4, 2), away from the centre, so the
        // single hit shows the ray is cast through that point of the orthographic view.
        var data = new PointerEventData(EventSystem.current) { position = cam.WorldToScreenPoint(V(4, 2, 0)) };
        var hits = new List<RaycastResult>();
        EventSystem.current.RaycastAll(data, hits);
        Assert.Same(pad.gameObject, hits.Single().gameObject);
    }

    [Fact]
    public void VRClickClicksTheButtonTheCameraLooksAtAndMoreGamesLogsIt()
    {
        // At the origin with default rotation the camera looks along +z, so only Ahead at (0, 0,
        // 5) is straight in front; Aside is 3 units to the side.
        Scene<Camera>("Camera");
        NoButtonMoreGames ahead = Scene<NoButtonMoreGames>("Ahead", m => m.gameObject.AddComponent<BoxCollider>(), V(0, 0, 5));
        NoButtonEvents aside = Scene<NoButtonEvents>("Aside", m => m.gameObject.AddComponent<BoxCollider>(), V(3, 0, 5));
        int aheadClicks = 0, asideClicks = 0;
        ahead.GetComponent<NoButtonEvents>().HandlePointerClick += d => aheadClicks++;
        aside.HandlePointerClick += d => asideClicks++;
        // Console output is captured around the first VRClick so the MoreGames log line can be
        // checked, then restored.
        TextWriter o = System.Console.Out, sw = new StringWriter();
        System.Console.SetOut(sw);
        NoUtil.VRClick();
        System.Console.SetOut(o);
        Assert.True(aheadClicks == 1 && asideClicks == 0 && sw.ToString().Contains("MoreGamesButton"));
        // Turning the camera toward Aside moves the click there, while Ahead's count stays at one.
        Camera.main.transform.rotation = Quaternion.LookRotation(V(3, 0, 5));
        NoUtil.VRClick();
        Assert.True(aheadClicks == 1 && asideClicks == 1);
    }
}

public class FileTests : ContentWorld
{
    [Fact]
    public void TextFilesAreSavedUnderAssetsOverwrittenOnlyWhenAskedAndXmlTagsRead()
    {
        // Paths given to SaveTextFile are relative to Assets, as the File.ReadAllText check shows,
        // so the folder must exist first.
        Directory.CreateDirectory("Assets/Notes");
        NoFile.SaveTextFile("Notes/", "a.txt", "hello", false);
        // With false, an existing file is left alone and keeps "hello".
        NoFile.SaveTextFile("Notes/", "a.txt", "bye", false);
        Assert.Equal("hello", File.ReadAllText("Assets/Notes/a.txt"));
        NoFile.SaveTextFile("Notes/", "a.txt", "bye", true);
        Assert.Equal("bye", NoFile.LoadTextFile("Notes/", "a.txt"));
        // A missing file loads as an empty string, not null.
        Assert.Equal(string.Empty, NoFile.LoadTextFile("Notes/", "b.txt"));

        var xml = NoFileXML.GetXml("<data><coins>12</coins><name>Bob</name><name>Al</name></data>");
        // For a repeated tag the first node's text is returned: "Bob", not "Al".
        Assert.Equal("12 Bob", NoFileXML.GetXmlNodeString("coins", xml) + " " + NoFileXML.GetXmlNodeString("name", xml));
        Assert.False(NoFileXML.IsTagInXML("gems", xml));
        Assert.Equal(string.Empty, NoFileXML.GetXmlNodeString("gems", xml));
        // An unclosed tag makes GetXml return null.
        Assert.Null(NoFileXML.GetXml("<data><coins>12</data>"));
    }

    [Fact]
    public void JsonRoundTripsTablesListsNumbersAndEscapedStrings()
    {
        // Quotes, a backslash, newline, tab, a control character, a non-ASCII letter and a slash
        // cover every escaping path in one round trip.
        string odd = "say \"hi\"\\ \n\t\u0001 é/";
        var table = new Hashtable { { "name", odd }, { "count", 3 }, { "t", 0.1f }, { "yes", true }, { "none", null },
            { "list", new ArrayList { 1, "two", false, new Hashtable { { "k", -2.5 } } } } };
        Hashtable back = table.toJson().hashtableFromJson();
        Assert.Equal(odd, back["name"]);
        // Numbers are compared through their text because the decoded type differs from the int
        // and float that went in.
        Assert.True(int.Parse(back["count"].ToString()) == 3 && float.Parse(back["t"].ToString()) == 0.1f);
        // A null value survives as a present key holding null.
        Assert.True((bool)back["yes"] && back.ContainsKey("none") && back["none"] == null);
        var list = (ArrayList)back["list"];
        // Decoded numbers are doubles: the int 1 returns as 1.0, and the nested table keeps -2.5.
        Assert.Equal(new object[] { 1.0, "two", false, -2.5 }, new[] { list[0], list[1], list[2], ((Hashtable)list[3])["k"] });

        Assert.Equal("b\"", new Dictionary<string, string> { { "a", "b\"" } }.toJson().hashtableFromJson()["a"]);
        Assert.Equal("é/", "[\"\\u00e9\\/\"]".arrayListFromJson()[0]);
        Assert.Null("[1,2]".hashtableFromJson());
        // Empty text, a bare word, an unclosed array, trailing text, an unquoted key and a
        // trailing comma each decode to null.
        foreach (string bad in new[] { "", "hello", "[1,2", "{\"a\":1} x", "{a:1}", "[1,]" }) Assert.Null(NoFileJSON.JSONDecode(bad));
    }
}

public class SphTests : ContentWorld
{
    [Fact]
    public void SimulationFallsWithinItsBoundsBakesFramesThePlayerPlaysAndRestoresItsInitialState()
    {
        // The seed makes particle placement repeatable, so positions before and after baking can
        // be compared exactly.
        Random.InitState(5);
        Directory.CreateDirectory("Assets/SaveDir/Bake");
        NoSphSimulation sim = Scene<NoSphSimulation>("Fluid");
        sim.Init();
        sim.AddParticles();
        List<Vector3> start = Spheres();
        // Saved after AddParticles and before any Step, so LoadInitialState later restores exactly
        // the start positions.
        sim.SaveInitialState();
        for (int i = 0; i < 30; i++) sim.Step();
        List<Vector3> fallen = Spheres();
        // After 30 steps all 500 particles remain, and their mean height has dropped by more than
        // two units.
        Assert.True(fallen.Count == 500 && fallen.Average(p => p.y) < start.Average(p => p.y) - 2f);
        Assert.All(fallen, p => Assert.True(p.x > -0.1f && p.x < 10.1f && p.y > -0.1f && p.y < 10.1f, p.ToString()));
        // Two frames are baked: the fallen state, then the state one step later.
        sim.BakeFrame();
        sim.Step();
        List<Vector3> next = Spheres();
        sim.BakeFrame();
        sim.LoadInitialState();
        Assert.Equal(start, Spheres());
        sim.Init();
        for (int i = 0; i < 11; i++) sim.AddParticles(); // no more than its 5000 particles
        // Eleven calls at 500 each would make 5500, so the count shows the cap.
        Assert.Equal(5000, Spheres().Count);

        // The simulation is switched off so its particles stop drawing and Spheres sees only the
        // player's.
        sim.gameObject.SetActive(false);
        NoSphPlayer player = Scene<NoSphPlayer>("Player", p => p.mDir = "/SaveDir/Bake/");
        // The player steps through the baked frames in order and then wraps to the first, so the
        // third step shows the fallen state again.
        foreach (List<Vector3> frame in new[] { fallen, next, fallen })
        {
            player.Step();
            Assert.Equal(frame, Spheres());
        }
    }

    [Fact]
    public void SourceEmitsAtItsSpeedOnceInitialisedUpToItsParticleCount()
    {
        Random.InitState(5);
        NoSphSource source = Scene<NoSphSource>("Source");
        Run(kFrame);
        Assert.Empty(Spheres());
        source.Init(10, 10);
        Run(kFrame);
        List<Vector3> first = Spheres(); // 3 a sub-step, moving at speed 5 along (4, 1) for 4 sub-steps on average
        // 21 particles are 3 per sub-step over 7 sub-steps in the frame; the mean x is checked
        // within 0.02.
        Assert.True(first.Count == 21 && Mathf.Abs(first.Average(p => p.x) - 5f * 4f / 210f * 0.97f) < 0.02f, first.Average(p => p.x).ToString());
        Run(0.9f);
        // After a further 0.9 s the count has stopped at 500 instead of growing with time.
        Assert.Equal(500, Spheres().Count);
    }
}

public class SplineTests : ContentWorld
{
    // Points with their position, facing and the steps of the segment that starts there.
    static NoSpline Spline(string inName, params (Vector3 pos, float yaw, int steps)[] inPoints)
    {
        NoSpline spline = Scene<NoSpline>(inName);
        // Each rotation is a pure yaw about y, so every point faces along the x/z plane.
        foreach (var p in inPoints) spline.points.Add(new NoSplinePoint(spline, p.pos, Quaternion.Euler(0, p.yaw, 0), 1f, p.steps));
        return spline;
    }

    /// <summary>
    /// The profile spans x = -1 to 1 in 3 samples, so each swept row has 3 vertices, with the
    /// middle one on the path.
    /// </summary>
    static NoSpline Profile() { return Spline("Profile", (V(-1, 0, 0), 90, 3), (V(1, 0, 0), 90, 3)); }

    static Mesh Build(MonoBehaviour inBuilder)
    {
        // Build is reached through SendMessage, so it need not be public; the mesh is read back
        // from the object's MeshFilter.
        inBuilder.gameObject.SendMessage("Build");
        return inBuilder.GetComponent<MeshFilter>().sharedMesh;
    }

    [Fact]
    public void PointHandlesStayOppositeWhileLockedAndMoveFreelyWhenUnlocked()
    {
        NoSplinePoint p = new NoSplinePoint(Scene<NoSpline>("Track"), Vector3.zero, Quaternion.identity, 1f);
        p.UpdateMovement();
        Assert.False(p.isChanged);
        p.mRoot.position = V(1, 0, 0);
        p.UpdateMovement();
        // isChanged reads true once after a move and false on the next read.
        Assert.True(p.isChanged && !p.isChanged);
        // The handles sit one unit behind and ahead of the root along z, and keep that offset when
        // the root moves to (1, 0, 0).
        Near(V(1, 0, -1), p.mHandle0.position);
        Near(V(1, 0, 1), p.mHandle1.position);
        foreach (bool locked in new[] { true, false })
        {
            if (!locked) p.UnlockHandles();
            // While locked, handle 1 goes to (3, 0, 0), which is +x from the root, and handle 0
            // turns opposite while keeping its length of 1, landing at (0, 0, 0); once unlocked,
            // moving handle 1 leaves it there.
            p.mHandle1.position = locked ? V(3, 0, 0) : V(1, 0, 5);
            p.UpdateMovement();
            Near(Vector3.zero, p.mHandle0.position); // opposite while locked, left alone when not
        }
        p.mRoot.position = V(1, 1, 0);
        p.UpdateMovement();
        Near(V(0, 1, 0), p.mHandle0.position);
        Near(V(1, 1, 5), p.mHandle1.position);
        // Locking aims handle 1 opposite handle 0, which points along -x, and keeps handle 1's
        // length of 5 from the root at (1, 1, 0), giving (6, 1, 0).
        p.LockHandles();
        Near(V(6, 1, 0), p.mHandle1.position);

        NoSpline turned = Scene<NoSpline>("Turned");
        NoSplinePoint q = new NoSplinePoint(turned, Vector3.zero, Quaternion.identity, 1f);
        // The turn and scale come after the point was made; the next UpdateMovement takes them in,
        // putting the handles 2 units either side of the root along world x, so a root at (1, 0,
        // 0) gives (-1, 0, 0) and (3, 0, 0).
        turned.transform.rotation = Quaternion.Euler(0, 90, 0);
        turned.transform.localScale = V(2, 2, 2);
        q.UnlockHandles();
        q.UpdateMovement();
        q.mRoot.position = V(1, 0, 0);
        q.UpdateMovement();
        Near(V(-1, 0, 0), q.mHandle0.position); // unlocked handles follow the root in the world on a turned, scaled spline
        Near(V(3, 0, 0), q.mHandle1.position);
    }

    [Fact]
    public void LineTakesEachSegmentInItsStartPointsStepsAndUtilSpacesPointsEvenly()
    {
        // Samples per segment include both ends, and neighbouring segments share their end point,
        // so steps 4 and 6 give 4 + 6 - 1 = 9 points; the last point's 9 starts no segment.
        NoSpline spline = Spline("Road", (Vector3.zero, 0, 4), (V(5, 0, 10), 90, 6), (V(15, 0, 10), 90, 9));
        Vector3[] points = spline.line.points;
        Quaternion[] rotations = spline.line.rotations;
        Assert.True(points.Length == 9 && rotations.Length == 9);
        // Point 1 lands at index 3, the end of the first segment, and point 2 at the last index 8.
        foreach ((int i, int point) in new[] { (0, 0), (3, 1), (8, 2) })
        {
            Near(spline.points[point].mRoot.position, points[i]);
            Near(spline.points[point].mRoot.forward, rotations[i] * Vector3.forward);
        }
        // Resampling into 7 points keeps the last one at the final point facing +x, and the test
        // requires every gap to be within 5% of the first.
        NoSplineUtil.GetPointsAndRotations(spline, 7, out points, out rotations);
        Near(V(15, 0, 10), points[6]);
        Near(Vector3.right, rotations[6] * Vector3.forward);
        float step = Vector3.Distance(points[0], points[1]);
        for (int i = 2; i < points.Length; i++) Assert.InRange(Vector3.Distance(points[i], points[i - 1]), step * 0.95f, step * 1.05f);
    }

    [Fact]
    public void RailSweepsTheProfileAlongThePathInBothTypes()
    {
        // The path's single segment has 5 samples; mRows only matters for the user-defined type
        // below.
        NoSpline path = Spline("Path", (Vector3.zero, 0, 5), (V(10, 0, 10), 90, 5)), profile = Profile();
        NoMeshRail rail = Scene<NoMeshRail>("Rail", r => { r.mPathSpline = path; r.mProfileSpline = profile; r.mRows = 4; });
        Mesh mesh = Build(rail);
        Vector3[] v = mesh.vertices, line = path.line.points;
        // 5 rows of 3 profile points make 15 vertices; 4 row gaps times 2 profile gaps, two
        // triangles each, make 48 indices, and the last vertex gets uv (1, 1).
        Assert.True(v.Length == 15 && mesh.triangles.Length == 4 * 2 * 6 && mesh.uv[14] == new Vector2(1, 1));
        for (int row = 0; row < 5; row++) Near(line[row], v[row * 3 + 1]);
        // At the end the path faces +x, so the profile's x = +1 end is carried to -z: (10, 0, 10)
        // + (0, 0, -1).
        Near(V(10, 0, 9), v[14]); // the profile turns with the path
        Assert.All(mesh.normals, n => Near(Vector3.up, n));

        rail.mType = NoMeshRail.Type.kUserDefined;
        v = Build(rail).vertices;
        // The user-defined type uses mRows = 4 rows, not the 5 line samples: 12 vertices, still
        // ending at (10, 0, 9).
        Assert.Equal(12, v.Length);
        Near(V(10, 0, 9), v[11]);
        float step = Vector3.Distance(v[1], v[4]);
        // The gaps between middle vertices of successive rows must stay within 5% of the first, so
        // the rows are spread evenly along the path.
        for (int row = 2; row < 4; row++) Assert.InRange(Vector3.Distance(v[row * 3 - 2], v[row * 3 + 1]), step * 0.95f, step * 1.05f);
    }

    [Fact]
    public void BirailSpansTheProfileFromTheOutsideToTheInsideRailInBothTypes()
    {
        NoSpline inside = Spline("In", (Vector3.zero, 0, 5), (V(0, 0, 10), 0, 5));
        NoSpline outside = Spline("Out", (V(4, 0, 0), 0, 5), (V(4, 0, 10), 0, 5)), profile = Profile();
        NoMeshBirail birail = Scene<NoMeshBirail>("Birail", r => { r.mInsideSpline = inside; r.mOutsideSpline = outside; r.mProfileSpline = profile; r.mRows = 4; });
        foreach (var type in new[] { NoMeshBirail.Type.kLinePoints, NoMeshBirail.Type.kUserDefined })
        {
            birail.mType = type;
            Mesh mesh = Build(birail);
            Vector3[] v = mesh.vertices;
            int rows = v.Length / 3;
            // Line points give one row per rail sample (5); the user-defined type gives mRows (4).
            Assert.True(rows == (type == NoMeshBirail.Type.kLinePoints ? 5 : 4) && mesh.triangles.Length == (rows - 1) * 2 * 6);
            // Each row runs from the outside rail at x = 4, through x = 2, to the inside rail at x
            // = 0, all at the z of the row's first vertex.
            for (int i = 0; i < v.Length; i++) Near(V(4 - 2 * (i % 3), 0, v[i - i % 3].z), v[i]);
            Near(V(4, 0, 10), v[rows * 3 - 3]);
        }
    }

    [Fact]
    public void PlaneIsBuiltOnceWithItsWindingFacingUpWhenClockwise()
    {
        // 3 by 2 vertices spaced 0.5 apart; the second plane passes false, and the test expects
        // its normals to point down.
        NoMeshPlane plane = NoMeshPlane.Create("Plane", 3, 2, 0.5f, NoMeshPlane.TriangleDir.kLeftRight);
        NoMeshPlane back = NoMeshPlane.Create("Back", 3, 2, 0.5f, NoMeshPlane.TriangleDir.kLeftRight, false);
        Run(kFrame);
        Mesh mesh = plane.GetComponent<MeshFilter>().mesh;
        Assert.True(mesh == plane.mesh && mesh.vertices[0] == V(0, 0, 0.5f) && mesh.uv[0] == new Vector2(0, 1));
        // Vertices are numbered row by row, 0 to 2 then 3 to 5, and each quad is split into (a, b,
        // d) and (d, b, e), for example 0, 1, 3 and 3, 1, 4.
        Assert.Equal(new[] { 0, 1, 3, 3, 1, 4, 1, 2, 4, 4, 2, 5 }, mesh.triangles);
        Assert.True(mesh.normals.All(n => n == Vector3.up) && back.mesh.normals.All(n => n == Vector3.down));
    }
}

public class PhysicsHelperTests : ContentWorld
{
    /// <summary>
    /// Scene adds the Rigidbody itself, so inSetup works on its game object and adds colliders
    /// before the body wakes.
    /// </summary>
    static Rigidbody Body(string inName, Vector3 inPos, System.Action<GameObject> inSetup = null) { return Scene<Rigidbody>(inName, b => inSetup?.Invoke(b.gameObject), inPos); }

    [Fact]
    public void BuoyantSpheresAndVolumesBelowTheSurfacePushUpAndThoseAboveOnlyDrag()
    {
        // Under starts below the surface, Above starts over it, and Raft starts below with a mass
        // of 300.
        System.Action<GameObject> buoy = go => { go.AddComponent<NoPhysicsBuoyantSphere>(); go.AddComponent<NoPhysicsBuoyantForce>(); };
        Rigidbody under = Body("Under", V(0, -2, 0), buoy), above = Body("Above", V(5, 2, 0), buoy);
        Rigidbody raft = Body("Raft", V(10, -2, 0), go => { buoy(go); go.GetComponent<Rigidbody>().mass = 300; });
        var reports = new List<(Vector3 pos, Vector3 force, Rigidbody body, float part)>();
        NoPhysicsBuoyantVolume.OnBuoyancyUpdated report = (p, f, b, s) => reports.Add((p, f, b, s));
        // Hull belongs to Under and sits 3 units down; Dry, 3 units up with no body, is expected
        // to report nothing.
        Scene<NoPhysicsBuoyantVolume>("Hull", v => { v.mRadius = 1; v.mRigidbody = under; v.mOnBuoyancyUpdated = report; }, V(0, -3, 0));
        Scene<NoPhysicsBuoyantVolume>("Dry", v => v.mOnBuoyancyUpdated = report, V(0, 3, 0));
        Run(kFrame);
        var r = Assert.Single(reports);
        Assert.True(r.pos == V(0, -3, 0) && r.body == under && r.part == 1f);
        // 4/3 π × 1 × 1030 × 9.81 ≈ 42,325 N, checked within 1 N.
        Near(V(0, 4f / 3f * Mathf.PI * 1030f * 9.81f, 0), r.force, 1f); // the weight of the water it displaces
        Run(0.2f);
        // 0.2 s later, Under is rising faster than 10 m/s and is above y = -1.
        Assert.True(under.velocity.y > 10f && under.position.y > -1f, under.velocity.ToString());
        Assert.True(raft.velocity.y > 0f, raft.velocity.ToString()); // 300 kg rises: its sphere displaces 539 kg of water
        Assert.InRange(above.velocity.y, -9.81f * 0.22f - 0.01f, -9.81f * 0.22f + 0.01f); // 11 fixed steps of free fall
    }

    [Fact]
    public void AVolumeHalfUnderTheSurfaceIsHalfSubmergedAndHalfPushed()
    {
        float part = 0f;
        Vector3 force = Vector3.zero;
        Scene<NoPhysicsBuoyantVolume>("Buoy", v => { v.mRadius = 1; v.mOnBuoyancyUpdated = (p, f, b, s) => { force = f; part = s; }; }, V(3, 0, 4));
        Run(kFrame);
        // Centred on y = 0, the sphere of radius 1 is half under the surface.
        Assert.Equal(0.5f, part, 3);
        // Half the volume displaces half the water: 2/3 π × 1030 × 9.81 ≈ 21,162 N.
        Near(V(0, 2f / 3f * Mathf.PI * 1030f * 9.81f, 0), force, 1f);
    }

    [Fact]
    public void JointRigDrivesTheJointsTargetRotation()
    {
        var go = new GameObject("Arm");
        go.SetActive(false);
        Transform upper = new GameObject("Upper").transform, lower = new GameObject("Lower").transform;
        upper.parent = lower.parent = go.transform;
        lower.rotation = Quaternion.Euler(0, 0, 30);
        NoPhysicsJoint joint = go.AddComponent<NoPhysicsJoint>(); // its private fields as the inspector sets them
        foreach ((string f, Transform t) in new[] { ("mParent", upper), ("mChild", lower) })
            typeof(NoPhysicsJoint).GetField(f, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(joint, t.gameObject);
        go.AddComponent<NoPhysicsJointRig>();
        go.SetActive(true);
        // Waking leaves exactly one ConfigurableJoint among the children, connected to a Rigidbody
        // on Lower.
        ConfigurableJoint drive = go.GetComponentsInChildren<ConfigurableJoint>().Single();
        Assert.True(drive.connectedBody == lower.GetComponent<Rigidbody>());

        // CreateRig builds "ArmRig", whose first child is a control for Lower that starts with
        // Lower's rotation.
        go.SendMessage("CreateRig");
        Transform control = ((Transform[])Object.FindObjectsOfType(typeof(Transform))).Single(t => t.name == "ArmRig").GetChild(0);
        Assert.Equal("Lower", control.name);
        Same(lower.rotation, control.rotation);
        Run(kFrame);
        Same(Quaternion.identity, drive.targetRotation); // the untouched control holds the joint as it started
        control.rotation = Quaternion.Euler(45, 0, 0);
        Run(kFrame);
        // The target is the control's rotation undone by Lower's starting 30° turn about z.
        Same(Quaternion.Inverse(Quaternion.Euler(0, 0, 30)) * Quaternion.Euler(45, 0, 0), drive.targetRotation); // in the joint's frame
    }

    [Fact]
    public void JointAnimationKeysAreSavedLoadedAndPlayedInterpolated()
    {
        Directory.CreateDirectory("Assets/Anim");
        Transform a = new GameObject("A").transform, b = new GameObject("B").transform;
        NoPhysicsJointAnimation rec = Scene<NoPhysicsJointAnimation>("Recorder", r => { r.mDir = "Anim"; r.mName = "Wave"; r.mControls = new[] { a, b }; r.mIsRecording = true; });
        // Keys come out of time order, and 0.5 appears twice, first at 10° and then at 30°.
        foreach ((float t, float angle) in new[] { (0f, 0f), (1f, 90f), (0.5f, 10f), (0.5f, 30f) })
        {
            rec.mT = t;
            a.rotation = Quaternion.Euler(0, angle, 0);
            b.rotation = Quaternion.Euler(angle, 0, 0);
            rec.gameObject.SendMessage("AddKey");
        }
        rec.gameObject.SendMessage("SaveKeys");

        Transform c = new GameObject("C").transform, d = new GameObject("D").transform;
        NoPhysicsJointAnimation play = Scene<NoPhysicsJointAnimation>("Player", p => { p.mControls = new[] { c, d }; p.mAnimationFiles = new[] { new TextAsset(File.ReadAllText("Assets/Anim/Wave.txt")) }; });
        // 0.25 plays 15°, halfway from 0° to 30°, and 0.75 plays 60°, halfway from 30° to 90°, so
        // the keys were sorted and the later 0.5 key replaced the earlier one.
        foreach ((float t, float angle) in new[] { (0.25f, 15f), (0.75f, 60f), (1f, 90f) })
        {
            play.mT = t;
            Run(kFrame);
            Same(Quaternion.Euler(0, angle, 0), c.rotation);
            Same(Quaternion.Euler(angle, 0, 0), d.rotation);
        }
    }

    [Fact]
    public void BounceOffsetIsTheLagOfItsBodyInTheObjectsFrame()
    {
        NoPhysicsBounce bounce = Scene<NoPhysicsBounce>("Antenna", null, V(0, 1, 0));
        Run(kFrame);
        Near(Vector3.zero, bounce.offset);
        // The object jumps by (1, 0.5, 2); one frame later the body has not followed, so the
        // offset is the negated move.
        bounce.transform.position = V(1, 1.5f, 2);
        Run(kFrame);
        Near(V(-1, -0.5f, -2), bounce.offset);
        // No frame runs after the turn, yet the offset changes, so it is worked out when read.
        bounce.transform.rotation = Quaternion.Euler(0, 180, 0);
        Near(V(1, -0.5f, 2), bounce.offset); // x and z in the object's frame, y in the world's
    }

    [Fact]
    public void CollisionEventRaisesTriggerEnterAndExitForABodyPassingThrough()
    {
        var log = new List<string>();
        NoPhysicsCollisionEvent zone = Scene<NoPhysicsCollisionEvent>("Zone", z => z.gameObject.AddComponent<BoxCollider>().isTrigger = true);
        zone.HandleTriggerEnter += (g, c) => log.Add("enter " + g.name + " " + c.name);
        zone.HandleTriggerExit += (g, c) => log.Add("exit " + g.name + " " + c.name);
        Body("Ball", V(0, 2, 0), go => go.AddComponent<SphereCollider>().radius = 0.25f);
        Assert.True(RunUntil(() => log.Count == 2, 1f));
        Assert.Equal(new[] { "enter Zone Ball", "exit Zone Ball" }, log);
    }

    [Fact]
    public void CollisionEventRaisesTriggerStayAndCollisionEnterStayExitForBodiesPassingThrough()
    {
        var log = new List<string>();
        NoPhysicsCollisionEvent zone = Scene<NoPhysicsCollisionEvent>("Zone", z => z.gameObject.AddComponent<BoxCollider>().isTrigger = true);
        NoPhysicsCollisionEvent wall = Scene<NoPhysicsCollisionEvent>("Wall", w => w.gameObject.AddComponent<BoxCollider>(), V(5, 0, 0));
        zone.HandleTriggerStay += (g, c) => log.Add("trigger stay " + c.name);
        wall.HandleCollisionEnter += (g, c) => log.Add("enter " + g.name + (c != null));
        wall.HandleCollisionStay += (g, c) => log.Add("stay " + g.name + (c != null));
        wall.HandleCollisionExit += (g, c) => log.Add("exit " + g.name + (c != null));
        Body("Ball", V(0, 2, 0), go => go.AddComponent<SphereCollider>().radius = 0.25f);
        Body("Rock", V(5, 2, 0), go => go.AddComponent<SphereCollider>().radius = 0.25f);
        Run(1f);
        // Distinct collapses repeated stays, leaving the kinds of wall events in order; the zone's
        // entries are kept whole so they can be counted.
        string[] wallLog = log.Where(l => !l.StartsWith("trigger")).Distinct().ToArray(), zoneLog = log.Where(l => l.StartsWith("trigger")).ToArray();
        Assert.Equal(new[] { "enter WallTrue", "stay WallTrue", "exit WallTrue" }, wallLog);
        Assert.True(zoneLog.Length > 2 && zoneLog.All(l => l == "trigger stay Ball"));
    }

    [Fact]
    public void ResimulateRunsTheFixedStepsAtOnceThenCallsTheEndAndRestoresTime()
    {
        Rigidbody body = Body("Rock", Vector3.zero);
        NoPhysicsResimulate sim = NoPhysicsResimulate.Instance();
        var log = new List<string>();
        sim.HandleStart += () => log.Add("start");
        sim.Resimulate(10, () => log.Add("end " + body.velocity.y.ToString("0.000") + " " + Time.timeScale));
        // A second request while one is pending is expected not to run, so "again" never appears.
        sim.Resimulate(5, () => log.Add("again"));
        Engine.Step(kFrame);
        // Ten 0.02 s steps of gravity give -9.81 × 0.02 × 10 = -1.962 m/s, and the time scale
        // reads 1 inside the callback.
        Assert.Equal(new[] { "start", "end " + (-9.81f * 0.02f * 10).ToString("0.000") + " 1" }, log);
        Assert.True(Time.captureFramerate == 0 && sim == NoPhysicsResimulate.Instance());
    }

    [Fact]
    public void UtilPhysicsBouncesSpheresSumsVolumeMassAndAddsForceByMode()
    {
        var r = new NoUtilPhysics.SphereCollisionResults();
        foreach ((float elastic, Vector3 velA) in new[] { (1f, Vector3.left), (0f, Vector3.zero) })
        {
            // The spheres meet head-on at speed 1 each: fully elastic, they swap velocities; with
            // elasticity 0, both stop.
            Assert.True(NoUtilPhysics.SphereCollision(Vector3.zero, Vector3.right, V(3, 0, 0), Vector3.left, 1, 1, 1, 1, ref r, elastic));
            Near(velA, r.mVelA);
            Near(-velA, r.mVelB);
        }
        // Three units apart in y, they miss, yet the results still place A at (1, 0, 0).
        Assert.False(NoUtilPhysics.SphereCollision(Vector3.zero, Vector3.right, V(3, 3, 0), Vector3.left, 1, 1, 1, 1, ref r));
        Near(Vector3.right, r.mPosA);

        var root = new GameObject("Crate");
        root.transform.localScale = V(2, 1, 1);
        root.AddComponent<BoxCollider>().size = V(1, 2, 3);
        var child = new GameObject("Parts");
        child.transform.parent = root.transform;
        child.AddComponent<SphereCollider>().radius = 0.5f;
        child.AddComponent<CapsuleCollider>().height = 4;
        float sphere = 4f / 3f * Mathf.PI; // radius 0.5 * 2, the largest of the root's scale
        // The box is 1 × 2 × 3 = 6, doubled by the x scale to 12; the sphere and the capsule each
        // add the radius-1 sphere term, the capsule also 2π; the sum is multiplied by density 2.
        Assert.Equal((12f + sphere + sphere + 2f * Mathf.PI) * 2f, NoUtilPhysics.GetVolumeMass(root.transform, 2f), 3);
        var ball = new GameObject("Ball");
        ball.transform.localScale = V(2, 2, 2);
        ball.AddComponent<SphereCollider>().radius = 0.5f;
        ball.AddComponent<MeshCollider>(); // a unit box, 2 on a side in the world
        // Without a density the volume itself comes back: the radius-1 sphere plus 2 × 2 × 2 = 8
        // for the mesh.
        Assert.Equal(sphere + 8f, NoUtilPhysics.GetVolumeMass(ball.transform), 3);

        foreach ((ForceMode mode, float change) in new[] { (ForceMode.Force, 0.1f), (ForceMode.Acceleration, 0.2f), (ForceMode.Impulse, 5f), (ForceMode.VelocityChange, 10f) })
        {
            Vector3 velocity = Vector3.up;
            NoUtilPhysics.AddForce(V(10, 0, 0), mode, ref velocity, 2f);
            // With mass 2 and a 0.02 s step: force 10 / 2 × 0.02 = 0.1, acceleration 10 × 0.02 =
            // 0.2, impulse 10 / 2 = 5, velocity change 10; y keeps its 1.
            Near(V(change, 1, 0), velocity);
        }
    }
}
