/*
 * Tests for the framework's runtime services: object pool, sound and music, saved stats, key,
 * swipe and tilt input, tweens and timed updates, scene loading and small utilities. Prefab makes
 * an inactive object that Register stores in Resources and then activates, so the code under test
 * finds it by path. Scene adds a component, runs setup, then activates, so the component wakes
 * with its fields set. Captured returns whatever an action writes to the console. Engine.Reset
 * ends a run inside a test, so that a relaunch can show what PlayerPrefs kept.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Dir = NoInputSwipe.SwipeDir;
using Key = NoInputKey.Type;
using Tween = NoTween.Type;

// The framework's components in scenes built as the editor saves them: objects deserialized inactive, then woken.
public abstract class FrameworkWorld : World
{
    protected static GameObject Prefab(string inName)
    {
        var go = new GameObject(inName);
        go.SetActive(false);
        return go;
    }

    protected static void Register(string inPath, GameObject inPrefab)
    {
        Resources.Register(inPath, inPrefab);
        // Activated only after registration, once its components and fields are in place.
        inPrefab.SetActive(true);
    }

    protected static T Scene<T>(string inName, System.Action<T> inSetup = null) where T : Component
    {
        GameObject go = Prefab(inName);
        T c = go.AddComponent<T>();
        inSetup?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    // What the action writes to the console (Debug.Log and Debug.LogError).
    protected static string Captured(System.Action inAction)
    {
        TextWriter o = System.Console.Out, e = System.Console.Error, sw = new StringWriter();
        System.Console.SetOut(sw);
        System.Console.SetError(sw);
        // finally restores both streams even if the action throws; output and error share one
        // writer, so their text keeps its order.
        try { inAction(); } finally { System.Console.SetOut(o); System.Console.SetError(e); }
        return sw.ToString();
    }
}

public class PoolAndSoundTests : FrameworkWorld
{
    [Fact]
    public void PoolPrebuildsInstancesHandsThemOutAndReusesReturnedOnes()
    {
        GameObject crate = Prefab("Crate");
        // Crate asks for two prebuilt instances, while Coin has no NoPoolInstance at all.
        crate.AddComponent<NoPoolInstance>().mInstanceCount = 2;
        Register("Items/Crate", crate);
        Register("Items/Coin", Prefab("Coin"));
        NoPool pool = Scene<NoPool>("Pool", p => p.mResourceDir = "Items");

        GameObject a = pool.GetGameObject("Crate", false), b = pool.GetGameObject("Crate", false);
        Assert.True(a != null && b != null && a != b && !a.activeSelf && pool.GetActiveCount("Crate") == 2);
        // With false, no third crate is handed out once both are out.
        Assert.Null(pool.GetGameObject("Crate", false));
        a.SetActive(true);
        // Returning deactivates the crate and lowers the count, and the next default call hands
        // the same object back.
        a.GetComponent<NoPoolInstance>().ReturnToPool();
        Assert.True(!a.activeSelf && pool.GetActiveCount("Crate") == 1);
        Assert.Same(a, pool.GetGameObject("Crate"));

        // Coin has nothing prebuilt, so false gives null, while the default call makes one
        // carrying a NoPoolInstance.
        Assert.Null(pool.GetGameObject("Coin", false));
        GameObject tank = pool.GetGameObject("Coin");
        Assert.True(tank.GetComponent<NoPoolInstance>() != null && pool.GetActiveCount("Coin") == 1);
        // An unknown name logs a message that contains it and returns null.
        Assert.Contains("Tank", Captured(() => tank = pool.GetGameObject("Tank")));
        Assert.Null(tank);
    }

    [Fact]
    public void SoundPlaysRandomSourcesInTurnAndHonoursPitchPositionMutePauseAndVolume()
    {
        Random.InitState(3);
        GameObject go = Prefab("Sound");
        NoSound sound = go.AddComponent<NoSound>();
        AudioSource shot = new GameObject("Shot").AddComponent<AudioSource>(), beep = new GameObject("Beep").AddComponent<AudioSource>();
        shot.transform.parent = beep.transform.parent = go.transform;
        // One definition makes three copies of Shot, named Shot0 to Shot2, all played through the
        // key "Shot".
        sound.mRandomSourceDefinitions = new[] { new NoSound.RandomSourceDefinition { mIsAutocreateFromSingleSource = true, mAutoCreateAudioSource = shot, mAutoCreateCount = 3, mKey = "Shot" } };
        go.SetActive(true);
        AudioSource[] shots = { sound.GetAudioSource("Shot0"), sound.GetAudioSource("Shot1"), sound.GetAudioSource("Shot2") };

        var played = new List<int>();
        for (int i = 0; i < 12; i++)
        {
            sound.Play("Shot");
            // Exactly one copy plays after each call; stopping it frees every copy for the next
            // pick.
            int k = System.Array.FindIndex(shots, s => s.isPlaying);
            played.Add(k);
            shots[k].Stop(); // the clip ends
        }
        // No pick repeats the one before it, and over 12 plays all three copies are used.
        for (int i = 1; i < played.Count; i++) Assert.NotEqual(played[i - 1], played[i]);
        Assert.Equal(3, new HashSet<int>(played).Count);
        for (int i = 0; i < 3; i++) sound.Play("Shot");
        Assert.All(shots, s => Assert.True(s.isPlaying)); // a playing source is not taken again

        sound.Play("Beep", 1.5f);
        sound.Pause("Beep");
        Assert.True(!beep.isPlaying && beep.pitch == 1.5f);
        sound.Play("Beep", new Vector3(1f, 2f, 3f));
        sound.SetVolume("Beep", 0.25f);
        sound.Mute("Beep");
        // A position moves the source there; volume and mute are set on the source itself.
        Assert.True(beep.isPlaying && beep.transform.position == new Vector3(1f, 2f, 3f) && beep.volume == 0.25f && beep.mute);
        sound.UnMute("Beep");
        sound.MuteAll();
        sound.Play("Beep");
        // After MuteAll, Play leaves Beep silent without setting its mute flag, and the Shot
        // copies have stopped.
        Assert.True(!beep.isPlaying && !beep.mute && !shots[0].isPlaying);
        sound.UnMuteAll();
        sound.Play("Beep");
        Assert.True(beep.isPlaying);
    }

    [Fact]
    public void AnAddedSourcePlaysAtItsPositionAndPitchAndIsNamed()
    {
        NoSound sound = Scene<NoSound>("Sound");
        AudioSource horn = new GameObject("Horn").AddComponent<AudioSource>();
        // A source from outside the sound's hierarchy is registered under its object's name.
        sound.AddAudioSource(horn);
        sound.Play("Horn", new Vector3(1f, 2f, 3f), 0.5f);
        Assert.True(horn.isPlaying && horn.pitch == 0.5f && horn.transform.position == new Vector3(1f, 2f, 3f));
        Assert.Same(horn.transform, sound.GetTransform("Horn"));
        Assert.Contains("Horn", sound.audioSourceNames);
    }

    [Fact]
    public void MusicLoadsItsClipFromResourcesPlaysAndStops()
    {
        var clip = new AudioClip();
        Resources.Register("Music/Theme", clip);
        NoSoundMusic music = Scene<NoSoundMusic>("Music");
        AudioSource source = music.GetComponent<AudioSource>();
        music.LoadMusic("Music/Theme");
        music.Play();
        Assert.True(source.clip == clip && music.isMusicLoaded && source.isPlaying);
        music.Stop();
        music.LoadMusic("Music/Missing");
        Assert.False(source.isPlaying || music.isMusicLoaded);
    }
}

public class StatsTests : FrameworkWorld
{
    static void Stat<T>(string inKey, System.Action<T> inSetup) where T : Component
    {
        GameObject go = Prefab(inKey);
        inSetup(go.AddComponent<T>());
        Register("Stats/" + inKey, go);
    }

    // One run of the game: the stat prefabs in Resources "Stats", loaded by NoStats.
    static NoStats Launch()
    {
        // Gems, Volume and Name are encrypted, while Coins and Sound are stored as they are.
        Stat<NoStatInt>("Coins", s => { s.mKey = "Coins"; s.mInitialInt = 10; });
        Stat<NoStatInt>("Gems", s => { s.mKey = "Gems"; s.mIsEncrypted = true; });
        Stat<NoStatBool>("Sound", s => { s.mKey = "Sound"; s.mInitialBool = true; });
        Stat<NoStatFloat>("Volume", s => { s.mKey = "Volume"; s.mInitialFloat = 0.5f; s.mIsEncrypted = true; });
        Stat<NoStatString>("Name", s => { s.mKey = "Name"; s.mInitialString = "Player"; s.mIsEncrypted = true; });
        // Each relaunch after Engine.Reset registers the prefabs anew before asking for the
        // instance.
        return NoStats.Instance();
    }

    static object[] Values(NoStats inStats)
    {
        return new object[] { inStats.GetIntStat("Coins").value, inStats.GetIntStat("Gems").value, inStats.GetBoolStat("Sound").value,
            inStats.GetFloatStat("Volume").value, inStats.GetStringStat("Name").value };
    }

    [Fact]
    public void StatsKeepTheirValuesAcrossARestartAndResetToTheirInitials()
    {
        NoStats stats = Launch();
        object[] initials = { 10, 0, true, 0.5f, "Player" };
        Assert.Equal(initials, Values(stats));
        stats.GetIntStat("Coins").SetStat(25);
        stats.GetIntStat("Gems").SetStat(4242);
        stats.GetBoolStat("Sound").SetStat(false);
        stats.GetFloatStat("Volume").SetStat(0.8f);
        stats.GetStringStat("Name").SetStat("Secret Agent");
        Engine.Reset();

        string text = File.ReadAllText("PlayerPrefs.txt");
        // Encrypted values never appear as plain text in the prefs file.
        Assert.True(!text.Contains("4242") && !text.Contains("Secret Agent"));
        stats = Launch();
        Assert.Equal(new object[] { 25, 4242, false, 0.8f, "Secret Agent" }, Values(stats));
        Assert.Same(stats.GetIntStat("Gems"), NoStatInt.Find("Gems"));
        Assert.Same(stats.GetBoolStat("Sound"), NoStatBool.Find("Sound"));
        Assert.Null(NoStatInt.Find("Lives"));

        stats.ResetAllStats();
        Assert.Equal(initials, Values(stats));
    }

    [Fact]
    public void ATamperedEncryptedStatReadsAsItsInitialValue()
    {
        Launch().GetIntStat("Gems").SetStat(4242);
        Engine.Reset();
        string stored = PlayerPrefs.GetString("Gems");
        // One middle character becomes A, or B if it already was A, so the stored text always
        // changes.
        char c = stored[stored.Length / 2];
        PlayerPrefs.SetString("Gems", stored.Substring(0, stored.Length / 2) + (c == 'A' ? 'B' : 'A') + stored.Substring(stored.Length / 2 + 1));
        PlayerPrefs.Save();
        Engine.Reset();
        // A value that no longer decrypts reads as the initial 0.
        Assert.Equal(0, Launch().GetIntStat("Gems").value);
    }

    [Fact]
    public void OverrideInitialOnlySetsAStatThatWasNeverSaved()
    {
        NoStatInt coins = Launch().GetIntStat("Coins");
        // Never saved, so the override applies at once.
        coins.OverrideInitial(50);
        Assert.Equal(50, coins.value);
        coins.SetStat(10);
        Engine.Reset();
        coins = Launch().GetIntStat("Coins");
        coins.OverrideInitial(70); // saved before, though at its initial value
        Assert.Equal(10, coins.value);
    }
}

public class InputTests : FrameworkWorld
{
    [Fact]
    public void KeyEventsFireOnDownHoldAndUpUntilRemoved()
    {
        NoInputKey keys = NoInputKey.Instance();
        int down = 0, hold = 0, up = 0, gone = 0;
        NoInputKey.OnKey onGone = () => gone++;
        // onDown removes the hold handler in the very frame the key goes down, so onGone never
        // runs.
        NoInputKey.OnKey onDown = () => { down++; keys.RemoveEvent(KeyCode.A, Key.kHold, onGone); };
        keys.AddEvent(KeyCode.A, Key.kDown, onDown);
        keys.AddEvent(KeyCode.A, Key.kHold, () => hold++);
        keys.AddEvent(KeyCode.A, Key.kHold, onGone);
        keys.AddEvent(KeyCode.A, Key.kUp, () => up++);
        Input.Press(KeyCode.A);
        // Three held frames give one down and three holds, and the frames after release give one
        // up.
        Run(3 * kFrame);
        Input.Release(KeyCode.A);
        Run(2 * kFrame);
        Assert.Equal(new[] { 1, 3, 1, 0 }, new[] { down, hold, up, gone }); // removed in the frame's down event

        keys.RemoveEvent(KeyCode.A, Key.kDown, onDown);
        Input.Press(KeyCode.A);
        Run(kFrame);
        Assert.Equal(1, down);
    }

    [Fact]
    public void SwipeGivesTheDirectionOfAMouseDrag()
    {
        NoInputSwipe swipe = Scene<NoInputSwipe>("Swipe");
        Dir Drag(float inX, float inY)
        {
            Input.SetMousePosition(new Vector3(640f, 360f, 0f));
            Input.Press(KeyCode.Mouse0);
            Engine.Step(kFrame);
            Input.SetMousePosition(new Vector3(inX, inY, 0f));
            Engine.Step(kFrame);
            Dir dir = swipe.swipeDir;
            Input.Release(KeyCode.Mouse0);
            Engine.Step(kFrame);
            Assert.Equal(Dir.kNone, swipe.swipeDir);
            return dir;
        }
        // Moves of (260, 10), (10, 240) and (-240, -240) from the centre give right, up and
        // left-down; (5, 2) is too short.
        Assert.Equal(Dir.kRight, Drag(900f, 370f));
        Assert.Equal(Dir.kUp, Drag(650f, 600f));
        Assert.Equal(Dir.kLeftDown, Drag(400f, 120f));
        Assert.Equal(Dir.kNone, Drag(645f, 362f)); // under the threshold
    }

    [Fact]
    public void TiltFollowsTheMouseInTheEditorAndTheAccelerometerElsewhere()
    {
        NoInputTilt tilt = Scene<NoInputTilt>("Tilt");
        Vector3 heard = Vector3.zero;
        tilt.HandleAcceleration += v => heard = v;
        // In the editor, x is (mouse x - 640) / 640, y is (mouse y - 360) / 360, and z repeats x:
        // (1280, 0) gives (1, -1, 1), and (320, 540) gives (-0.5, 0.5, -0.5).
        Application.isEditor = true;
        Input.SetMousePosition(new Vector3(1280f, 0f, 0f));
        Engine.Step(kFrame);
        Assert.True(tilt.acceleration == new Vector3(1f, -1f, 1f) && heard == tilt.acceleration);
        Input.SetMousePosition(new Vector3(320f, 540f, 0f));
        Engine.Step(kFrame);
        Assert.Equal(new Vector3(-0.5f, 0.5f, -0.5f), tilt.acceleration);

        Application.isEditor = false;
        Input.SetAcceleration(new Vector3(0.1f, -0.9f, 0.2f));
        Engine.Step(kFrame);
        Assert.Equal(new Vector3(0.1f, -0.9f, 0.2f), heard);
    }

    [Theory]
    [InlineData(RuntimePlatform.Android, true)]
    [InlineData(RuntimePlatform.LinuxPlayer, false)]
    public void EscapeQuitsOnlyOnPlatformsWithABackOrCloseKey(RuntimePlatform inPlatform, bool inIsQuit)
    {
        Application.platform = inPlatform;
        // On Android, Escape quits and PlayerPrefs gets 7; on the Linux player nothing is written,
        // so the default -1 is read.
        Scene<NoStatInt>("Score", s => s.mKey = "Score").SetStat(7);
        Scene<NoPlatformExit>("Exit");
        Input.Press(KeyCode.Escape);
        Engine.Step(kFrame);
        Assert.Equal(inIsQuit ? 7 : -1, PlayerPrefs.GetInt("Score", -1)); // the stat saves on OnApplicationQuit
    }
}

public class TweenAndUpdateTests : FrameworkWorld
{
    [Fact]
    public void TweensOfEachTypeReachTheirEndAtTheirTimeThenTheTweenerStops()
    {
        NoTween tween = NoTween.Instance();
        // One 1 s tween per type; k is copied so each callback writes its own slot.
        var types = (Tween[])System.Enum.GetValues(typeof(Tween));
        var last = new float[types.Length];
        var lastTime = new float[types.Length];
        for (int i = 0; i < types.Length; i++)
        {
            int k = i;
            tween.AddTween(types[k], 1f, v => { last[k] = v; lastTime[k] = Time.time; });
        }
        Run(0.5f);
        float linear = last[(int)Tween.kLinear];
        // Halfway through, linear is at 0.5, ease-in is behind it and ease-out is ahead.
        Assert.Equal(0.5f, linear, 3);
        Assert.True(last[(int)Tween.kEaseIn] < linear && last[(int)Tween.kEaseOut] > linear);
        Run(1.5f);
        for (int k = 0; k < types.Length; k++)
        {
            // kBounceFlat ends at 0, and every other type ends at 1.
            Assert.Equal(types[k] == Tween.kBounceFlat ? 0f : 1f, last[k], 4);
            Assert.InRange(lastTime[k], 1f - 0.01f, 1f + 2f * kFrame); // removed once done
        }
        Assert.False(tween.enabled);

        NoTween.OnAction<float> onLate = v => last[0] = v + 1f;
        // Adding re-enables the emptied tweener, and removal comes before any frame runs.
        tween.AddTween(Tween.kLinear, 1f, onLate);
        Assert.True(tween.enabled);
        tween.RemoveTween(onLate);
        Run(0.2f);
        Assert.Equal(1f, last[0]); // only the call on adding
    }

    [Fact]
    public void UpdateCallsEachCallbackAboutOncePerIntervalUntilRemoved()
    {
        NoUpdate updater = NoUpdate.Instance();
        int a = 0, b = 0, c = 0;
        NoUpdate.OnAction onA = () => a++, onB = () => b++, onC = () => c++;
        updater.AddUpdate(0.5f, onA);
        updater.AddUpdate(0.5f, onB);
        updater.AddUpdate(0.25f, onC);
        Run(3f);
        // Over 3 s, intervals of 0.5 s and 0.25 s give about 6 and 12 calls, with one either way
        // allowed.
        Assert.True(a >= 5 && a <= 7 && b >= 5 && b <= 7 && c >= 11 && c <= 13, a + " " + b + " " + c);

        updater.RemoveUpdate(0.5f, onA);
        updater.RemoveUpdate(1f, onC); // found under its own interval
        int a0 = a, b0 = b, c0 = c;
        // Over 2 s more only onB runs, about 4 times.
        Run(2f);
        Assert.True(a == a0 && c == c0 && b - b0 >= 3 && b - b0 <= 5);
    }
}

public class SceneTests : FrameworkWorld
{
    [Fact]
    public void LoadingASceneDestroysAllButWhatIsKeptAcrossScenes()
    {
        GameObject level = new GameObject("Level");
        Resources.Register("Music/Theme", new AudioClip());
        NoSoundMusic music = Scene<NoSoundMusic>("Music");
        music.LoadMusic("Music/Theme");
        music.Play();

        // After a frame, Level is gone while the music object, kept across scenes, plays on.
        NoSceneLoader.Load("Menu");
        Engine.Step(kFrame);
        Assert.True(level == null && music != null && music.GetComponent<AudioSource>().isPlaying);
        NoSoundMusic second = Scene<NoSoundMusic>("Music"); // the new scene's own copy gives way
        Engine.Step(kFrame);
        // The duplicate destroys itself, and sInstance still points at the first.
        Assert.True(second == null && NoSoundMusic.sInstance == music);

        NoSceneLoader.Load("Game", "Loader");
        Engine.Step(kFrame);
        NoSceneLoader loader = Scene<NoSceneLoader>("Loader"); // the loader scene loads the level on its start
        Engine.Step(kFrame);
        // The loader is gone after its start frame, and Game is recorded as the level.
        Assert.True(loader == null && music != null && NoSceneLoader.sLevelName == "Game");
    }

    [Fact]
    public void LoadingThroughALoaderSceneBuildsTheLoaderWhichLoadsTheLevel()
    {
        var built = new List<string>();
        // Each registered builder runs when its scene loads and logs its name; Loading also
        // creates a loader.
        SceneManager.Register("Loading", () => { built.Add("Loading"); Scene<NoSceneLoader>("Loader"); });
        SceneManager.Register("Level2", () => built.Add("Level2"));
        GameObject menu = new GameObject("Menu");
        NoSceneLoader.Load("Level2", "Loading");
        Assert.Equal("Loading", SceneManager.loadedSceneName);
        Engine.Step(kFrame);
        // One frame later the loader has loaded Level2 and is gone, along with the menu object.
        Assert.True(menu == null && SceneManager.loadedSceneName == "Level2" && Object.FindObjectsOfType(typeof(NoSceneLoader)).Length == 0);
        Engine.Step(kFrame);
        Assert.Equal(new[] { "Loading", "Level2" }, built);
    }

    [Fact]
    public void LocatorPicksNamesInProportionToTheirProbability()
    {
        Random.InitState(7);
        NoSceneLocator.PrefabInfo Info(string inName, float inP) => new NoSceneLocator.PrefabInfo { mName = inName, mProbability = inP };
        NoSceneLocator locator = Scene<NoSceneLocator>("Spot");
        Assert.Equal("Spot", locator.GetName());
        locator.mRandomInfos = new[] { Info("Never", 0f), Info("Rare", 1f), Info("Common", 3f) };
        var counts = new Dictionary<string, int> { { "Never", 0 }, { "Rare", 0 }, { "Common", 0 } };
        for (int i = 0; i < 4000; i++) counts[locator.GetName()]++;
        Assert.Equal(0, counts["Never"]);
        // Weights 0, 1 and 3 give Common 3 / 4 = 0.75 of 4000 picks, within ±0.03, and the
        // weight-0 name is never picked.
        Assert.InRange(counts["Common"] / 4000f, 0.72f, 0.78f);
    }

    [Fact]
    public void PlatformSetActiveShowsObjectsOnlyWhereTheyBelong()
    {
        foreach (bool isAndroid in new[] { true, false })
        {
            Engine.Reset();
            Application.platform = isAndroid ? RuntimePlatform.Android : RuntimePlatform.WindowsPlayer;
            GameObject on = Scene<NoPlatformSetActive>("On").gameObject;
            GameObject off = Scene<NoPlatformSetActive>("Off", p => p.mType = NoPlatformSetActive.Type.kNotPlatform).gameObject;
            GameObject hidden = Scene<NoPlatformSetActive>("Hidden", p => p.mIsActive = false).gameObject;
            // On Android only On is active; elsewhere Off, marked kNotPlatform, is active, and so
            // is Hidden with mIsActive false.
            Assert.Equal(new[] { isAndroid, !isAndroid, !isAndroid }, new[] { on.activeSelf, off.activeSelf, hidden.activeSelf });
        }
    }
}

public class UtilityTests : FrameworkWorld
{
    [Fact]
    public void GeometryAndTextRulesOfNoUtil()
    {
        Vector3 Closest(float inX) => NoUtil.GetClosestPointOnLine(Vector3.zero, new Vector3(10f, 0f, 0f), new Vector3(inX, 3f, 1f));
        // The point is clamped to the segment: -5 gives the start, 4 projects to (4, 0, 0), and 20
        // gives the end.
        Assert.Equal(new[] { Vector3.zero, new Vector3(4f, 0f, 0f), new Vector3(10f, 0f, 0f) }, new[] { Closest(-5f), Closest(4f), Closest(20f) });

        bool Cross(float inAx, float inAy, float inBx, float inBy, float inCx, float inCy) // segments from the origin to A, B to C
            => NoUtil.GetIsLinesIntersect(Vector2.zero, new Vector2(inAx, inAy), new Vector2(inBx, inBy), new Vector2(inCx, inCy));
        // The square's diagonals cross at (1, 1).
        Assert.True(Cross(2f, 2f, 2f, 0f, 0f, 2f));
        Assert.False(Cross(1f, 1f, 3f, 0f, 2f, 1f)); // the lines cross beyond the segments
        Assert.False(Cross(1f, 0f, 0f, 1f, 1f, 1f)); // parallel
        Assert.True(NoUtil.GetIsLinesIntersect(new Vector3(0f, 5f, 0f), new Vector3(2f, 5f, 2f), new Vector3(0f, 0f, 2f), new Vector3(2f, 0f, 0f))); // on x/z

        Assert.Equal(new[] { "1st", "2nd", "3rd", "4th", "11th" }, System.Array.ConvertAll(new[] { 1, 2, 3, 4, 11 }, NoUtil.GetPlaceString));
        Assert.Equal(new[] { "123", "1,234", "1,234,567" }, System.Array.ConvertAll(new[] { "123", "1234", "1234567" }, NoUtil.GetComaSeperatedValue));

        Vector3 dis = new Vector3(1f, 2f, 0f);
        // The offset is nonzero at 0.3 but zero at 0, at 1 and at 5.
        Assert.Equal(new[] { false, true, false, false }, System.Array.ConvertAll(new[] { 0f, 0.3f, 1f, 5f }, e => NoUtil.GetShakeOffset(1f, e, dis) != Vector3.zero));

        var texture = new Color[6]; // 3 wide, 2 high
        var stamp = new[] { Color.red, default(Color), Color.green, default(Color) }; // 2 by 2, its right column past the texture's edge
        // The stamp's left column lands on texture column 2: red, stamp index 0, goes to 0 × 3 + 2
        // = 2, and green, stamp index 2, goes to 1 × 3 + 2 = 5; the right column is off the edge.
        NoUtil.StampTextureColors(ref texture, 3, 2, ref stamp, 2, 2, 2, 0);
        Assert.Equal(new[] { Color.red, Color.green }, new[] { texture[2], texture[5] });
    }

    [Fact]
    public void TimeSplitsDebugLogsRangesClampAndPatternsNameTheirCells()
    {
        NoUtilTime t = NoUtilTime.GetTime(3723.456f);
        // 3723.456 s is 1 h 2 min 3 s, with .456 split into 4 tenths, 5 hundredths and 6
        // thousandths.
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, new[] { t.mHours, t.mMinutes, t.mSeconds, t.mTenths, t.mHundreths, t.mThousanths });
        t = NoUtilTime.GetTime(1.3f);
        // 1.3 s gives 3 tenths and no hundredths or thousandths.
        Assert.Equal(new[] { 0, 0, 1, 3, 0, 0 }, new[] { t.mHours, t.mMinutes, t.mSeconds, t.mTenths, t.mHundreths, t.mThousanths });
        Assert.Equal(3723.456f, NoUtilTime.GetFloat(new NoUtilTime(1, 2, 3, 4, 5, 6)), 2);

        Assert.Contains("hp  |  3  |  True", Captured(() => NoDebug.Log("hp", 3, true)));

        var range = new NoMathRange(0f, 10f);
        range.value = 15f;
        float high = range.value;
        range.value = -5f;
        float low = range.value;
        range.value = 7f;
        range.max = 3f;
        Assert.Equal(new[] { 10f, 0f, 3f }, new[] { high, low, range.value });

        NoPattern pattern = Scene<NoPattern>("Pattern", p => p.mRows = new[] { new NoPattern.Row { mTypeIndexes = new[] { 0, 2, 1 } } });
        // Column 1 holds type index 2, named "Prefab1"; column 0 holds index 0, which names as a
        // blank.
        Assert.Equal("Prefab1", pattern.GetTypeName(0, 1));
        Assert.Equal(" ", pattern.GetTypeName(0, 0));
    }
}
