// Stand-in for the Unity engine: Time, Input, Application, Screen, Cursor, Debug, PlayerPrefs, Resources, SceneManager, LayerMask, enums and attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        internal static int sFrameCount;

        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float smoothDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float fixedDeltaTime { get; set; }
        public static float timeScale { get; set; }
        public static int captureFramerate { get; set; }

        static Time() { Reset(); }

        internal static void Reset()
        {
            sFrameCount = 0;
            deltaTime = unscaledDeltaTime = smoothDeltaTime = time = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            captureFramerate = 0;
        }

        internal static void BeginFrame(float inDeltaTime)
        {
            sFrameCount++;
            unscaledDeltaTime = captureFramerate > 0 ? 1f / captureFramerate : inDeltaTime;
            deltaTime = unscaledDeltaTime * timeScale;
            smoothDeltaTime = sFrameCount == 1 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
            time += deltaTime;
        }
    }

    // The device: the host presses and releases keys and mouse buttons (Mouse0..2), moves the mouse, tilts the device.
    public static class Input
    {
        static readonly HashSet<KeyCode> sHeld = new HashSet<KeyCode>();
        static HashSet<KeyCode> sNow = new HashSet<KeyCode>();
        static HashSet<KeyCode> sBefore = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> sAxes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; private set; }
        public static Vector3 acceleration { get; private set; }

        public static void Press(KeyCode inKey) { sHeld.Add(inKey); }
        public static void Release(KeyCode inKey) { sHeld.Remove(inKey); }
        public static void SetMousePosition(Vector3 inPos) { mousePosition = inPos; }
        public static void SetAxis(string inName, float inValue) { sAxes[inName] = inValue; }
        public static void SetAcceleration(Vector3 inValue) { acceleration = inValue; }

        public static bool GetKey(KeyCode inKey) { return sNow.Contains(inKey); }
        public static bool GetKeyDown(KeyCode inKey) { return sNow.Contains(inKey) && !sBefore.Contains(inKey); }
        public static bool GetKeyUp(KeyCode inKey) { return !sNow.Contains(inKey) && sBefore.Contains(inKey); }
        public static bool GetMouseButton(int inButton) { return GetKey(KeyCode.Mouse0 + inButton); }
        public static bool GetMouseButtonDown(int inButton) { return GetKeyDown(KeyCode.Mouse0 + inButton); }

        public static float GetAxisRaw(string inName)
        {
            float v;
            // An axis the host never set reads 0 here, while Unity throws an ArgumentException for
            // an axis not set up in its input settings.
            return sAxes.TryGetValue(inName, out v) ? v : 0f;
        }

        internal static void BeginFrame()
        {
            sBefore = sNow;
            sNow = new HashSet<KeyCode>(sHeld);
        }

        internal static void Reset()
        {
            sHeld.Clear();
            sNow.Clear();
            sBefore.Clear();
            sAxes.Clear();
            mousePosition = acceleration = Vector3.zero;
        }
    }

    public static class Application
    {
        /// <summary>
        /// Settable in this stub; Unity's platform, isEditor, isPlaying and internetReachability
        /// are read-only and report the real device.
        /// </summary>
        public static RuntimePlatform platform { get; set; }
        public static bool isEditor { get; set; }
        public static bool isPlaying { get; set; }
        public static int targetFrameRate { get; set; }
        public static NetworkReachability internetReachability { get; set; }

        static Application() { Reset(); }

        internal static void Reset()
        {
            platform = RuntimePlatform.LinuxPlayer;
            isEditor = false;
            isPlaying = true;
            targetFrameRate = -1;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }

        /// <summary>
        /// Only Engine.Broadcast is called and the process keeps running; Unity's built player
        /// closes, and the editor ignores Quit.
        /// </summary>
        public static void Quit() { Engine.Broadcast("OnApplicationQuit"); }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum RuntimePlatform { OSXPlayer, WindowsPlayer, Android, LinuxPlayer }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720 here, a 16:9 aspect; Unity reports the current window or display
        /// size.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; }
    }

    public static class Debug
    {
        public static void Log(object inMessage) { Console.WriteLine(inMessage ?? "Null"); }
        /// <summary>
        /// The context is ignored here; Unity's console links the entry to that object.
        /// </summary>
        public static void Log(object inMessage, Object inContext) { Log(inMessage); }
        public static void LogWarning(object inMessage) { Console.WriteLine("Warning: " + (inMessage ?? "Null")); }
        public static void LogError(object inMessage) { Console.Error.WriteLine("Error: " + (inMessage ?? "Null")); }
    }

    // Kept in PlayerPrefs.txt in the working directory: Save writes it, a restart (Engine.Reset) reads it back.
    public static class PlayerPrefs
    {
        static Dictionary<string, string[]> sPrefs = new Dictionary<string, string[]>();
        static string sPath;

        static PlayerPrefs() { Load(); }

        internal static void Load()
        {
            sPath = Path.Combine(Environment.CurrentDirectory, "PlayerPrefs.txt");
            sPrefs = File.Exists(sPath) ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(sPath)) : new Dictionary<string, string[]>();
        }

        public static void Save() { File.WriteAllText(sPath, JsonSerializer.Serialize(sPrefs)); }

        public static bool HasKey(string inKey) { return sPrefs.ContainsKey(inKey); }

        static string Get(string inKey, string inType)
        {
            string[] v;
            return sPrefs.TryGetValue(inKey, out v) && v[0] == inType ? v[1] : null;
        }

        public static int GetInt(string inKey, int inDefault = 0) { string v = Get(inKey, "i"); return v == null ? inDefault : int.Parse(v); }
        public static float GetFloat(string inKey, float inDefault = 0f) { string v = Get(inKey, "f"); return v == null ? inDefault : float.Parse(v, System.Globalization.CultureInfo.InvariantCulture); }
        public static string GetString(string inKey, string inDefault = "") { return Get(inKey, "s") ?? inDefault; }
        public static void SetInt(string inKey, int inValue) { sPrefs[inKey] = new[] { "i", inValue.ToString() }; }
        public static void SetFloat(string inKey, float inValue) { sPrefs[inKey] = new[] { "f", inValue.ToString("R", System.Globalization.CultureInfo.InvariantCulture) }; }
        public static void SetString(string inKey, string inValue) { sPrefs[inKey] = new[] { "s", inValue }; }
    }

    // The built game's Resources folders: the host registers each asset under its path (a prefab gets no messages).
    public static class Resources
    {
        static readonly List<KeyValuePair<string, Object>> sAssets = new List<KeyValuePair<string, Object>>();

        public static void Register(string inPath, Object inAsset)
        {
            inAsset.name = inPath.Substring(inPath.LastIndexOf('/') + 1);
            if (inAsset is GameObject go) MarkAsset(go);
            sAssets.Add(new KeyValuePair<string, Object>(inPath, inAsset));
        }

        static void MarkAsset(GameObject inObject)
        {
            inObject.mIsAsset = true;
            foreach (var child in inObject.transform.mChildren) MarkAsset(child.gameObject);
        }

        public static Object Load(string inPath)
        {
            foreach (var a in sAssets)
                if (a.Key == inPath) return a.Value;
            return null;
        }

        public static Object[] LoadAll(string inPath)
        {
            var found = new List<Object>();
            foreach (var a in sAssets)
                if (a.Key.StartsWith(inPath + "/")) found.Add(a.Value);
            return found.ToArray();
        }

        /// <summary>
        /// Both do nothing in this stub; Unity frees the assets, and its UnloadUnusedAssets returns
        /// an AsyncOperation.
        /// </summary>
        public static void UnloadAsset(Object inAsset) { }

        public static void UnloadUnusedAssets() { }

        internal static void Reset() { sAssets.Clear(); }
    }

    public struct LayerMask
    {
        /// <summary>
        /// A fixed table here; Unity takes layer names from the project's settings.
        /// </summary>
        static readonly string[] sNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Ground", "Hitbox" };

        int mMask;

        public static implicit operator int(LayerMask inMask) { return inMask.mMask; }
        public static implicit operator LayerMask(int inMask) { return new LayerMask { mMask = inMask }; }

        public static int NameToLayer(string inName) { return string.IsNullOrEmpty(inName) ? -1 : Array.IndexOf(sNames, inName); }

        public static int GetMask(params string[] inNames)
        {
            int mask = 0;
            foreach (var n in inNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    /// <summary>
    /// Numbered 0, 1, 2 in order here, unlike Unity's KeyCode values (A is 97 there), so int casts
    /// map differently.
    /// </summary>
    public enum KeyCode { None, A, D, E, F, Q, R, S, V, W, Z, Tab, Escape, LeftShift, LeftControl, Mouse0, Mouse1, Mouse2 }

    public enum Space { World, Self }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float inMin, float inMax) { } }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string inItemName) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName; public string menuName; }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type mType;
        public RequireComponent(Type inType) { mType = inType; }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>The host registers how a scene is built under its name; a load unloads the scene (its objects go at the end of
    /// the frame) and builds the scene registered under the name as the next frame begins. loadedSceneName is the last loaded.</summary>
    public static class SceneManager
    {
        static readonly Dictionary<string, Action> sScenes = new Dictionary<string, Action>();

        static SceneManager() { Engine.sReset += () => { sScenes.Clear(); loadedSceneName = null; }; }

        public static string loadedSceneName { get; private set; }

        public static void Register(string inSceneName, Action inBuild) { sScenes[inSceneName] = inBuild; }

        public static void LoadScene(string inSceneName)
        {
            // Unloads and sets loadedSceneName even when no build is registered for the name;
            // Unity logs an error for a scene missing from the build and keeps the current one.
            Engine.UnloadScene();
            loadedSceneName = inSceneName;
            Action build;
            if (sScenes.TryGetValue(inSceneName, out build)) Engine.Post(build);
        }
    }
}
