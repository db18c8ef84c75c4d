// Stand-in for the Unity engine: the player loop, messages by name, and the host's controls (Step, Reset, DrawGizmos).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> sObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
        static readonly List<Object> sDestroyQueue = new List<Object>();
        static readonly ConcurrentQueue<Action> sPosted = new ConcurrentQueue<Action>();
        static readonly Dictionary<(Type, string), MethodInfo> sMethods = new Dictionary<(Type, string), MethodInfo>();
        internal static int sChanges;   // components added or removed: what is cached on them is read again
        static double sFixedTime;
        static int sFixedStep;

        internal static event Action sReset;
        internal static event Action sPhysicsStep;
        internal static event Action sUpdate;

        // Host: one frame of the player loop.
        public static void Step(float inDeltaTime)
        {
            Action posted;
            while (sPosted.TryDequeue(out posted)) posted();
            Time.BeginFrame(inDeltaTime);
            Input.BeginFrame();
            foreach (var mb in sBehaviours.ToArray())
            {
                if (mb.mIsStarted || !mb.mIsAwake || !mb.mEnabled || !mb.isLive) continue;
                mb.mIsStarted = true;
                Call(mb, "Start");
            }
            sFixedTime += Time.deltaTime;
            float frameDelta = Time.deltaTime;
            // Unity caps the fixed steps in one frame by Time.maximumDeltaTime, but this loop runs
            // as many as the accumulated time allows. So a long inDeltaTime, for example 1 second
            // with a fixedDeltaTime of 0.02, runs FixedUpdate and the physics step 50 times in a
            // single Step.
            while (sFixedTime >= Time.fixedDeltaTime - 1e-6)
            {
                sFixedTime -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                CallAll("FixedUpdate");
                if (sPhysicsStep != null) sPhysicsStep();
                sFixedStep++;
                Resume(true);
            }
            Time.deltaTime = frameDelta;
            if (sUpdate != null) sUpdate();
            CallAll("Update");
            Resume(false);
            CallAll("LateUpdate");
            // Unity calls OnRenderObject after each camera renders, so several cameras give
            // several calls. In this stub it runs once per frame, and only when Camera.main finds
            // a live enabled camera.
            if (Camera.main != null) CallAll("OnRenderObject");
            // what an OnDestroy destroys goes in the same pass
            for (int i = 0; i < sDestroyQueue.Count; i++) DestroyNow(sDestroyQueue[i]);
            sDestroyQueue.Clear();
        }

        // Host: the application quits and starts again with an empty world (PlayerPrefs keep what was saved).
        public static void Reset()
        {
            for (int pass = 0; pass < 3 && sObjects.Count > 0; pass++)
                foreach (var go in sObjects.ToArray())
                    if (go.transform.mParent == null) DestroyNow(go);
            foreach (var go in sObjects) go.mIsDestroyed = true;
            sObjects.Clear();
            sBehaviours.Clear();
            sCoroutines.Clear();
            sDestroyQueue.Clear();
            Action posted;
            while (sPosted.TryDequeue(out posted)) { }
            sFixedTime = 0;
            sFixedStep = 0;
            Time.Reset();
            Input.Reset();
            Application.Reset();
            Resources.Reset();
            PlayerPrefs.Load();
            if (sReset != null) sReset();
        }

        // Host: OnDrawGizmos on every behaviour of the scene, as the editor's scene view does.
        public static void DrawGizmos()
        {
            foreach (var mb in sBehaviours.ToArray())
                if (mb.mEnabled && mb.isLive) Call(mb, "OnDrawGizmos");
        }

        internal static void Post(Action inAction) { sPosted.Enqueue(inAction); }

        internal static void Broadcast(string inMessage, object inArg = null)
        {
            foreach (var mb in sBehaviours.ToArray())
                if (mb.isLive) Call(mb, inMessage, inArg);
        }

        static void CallAll(string inMessage)
        {
            foreach (var mb in sBehaviours.ToArray())
                if (mb.mIsStarted && mb.mEnabled && mb.isLive) Call(mb, inMessage);
        }

        internal static MethodInfo Find(Type inType, string inName)
        {
            MethodInfo m;
            if (sMethods.TryGetValue((inType, inName), out m)) return m;
            for (Type t = inType; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (candidate.Name == inName && candidate.GetParameters().Length <= 1) { m = candidate; break; }
            sMethods[(inType, inName)] = m;
            return m;
        }

        // A message by name, private methods too; an exception is logged and the loop goes on, as in Unity.
        internal static void Call(Behaviour inTarget, string inMessage, object inArg = null)
        {
            if (!(inTarget is MonoBehaviour)) return;
            MethodInfo m = Find(inTarget.GetType(), inMessage);
            if (m == null) return;
            try
            {
                m.Invoke(inTarget, m.GetParameters().Length == 0 ? null : new[] { inArg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        // Awake (once) and OnEnable, for a component of an object that is in the scene.
        internal static void Wake(Component inComponent)
        {
            if (inComponent is MonoBehaviour mb && !mb.mIsAwake)
            {
                mb.mIsAwake = true;
                Call(mb, "Awake");
            }
            if (inComponent is Behaviour b && b.mEnabled && !b.mIsOnEnabled && !b.mIsDestroyed && b.gameObject.isLive)
            {
                b.mIsOnEnabled = true;
                Call(b, "OnEnable");
            }
        }

        internal static void Activate(GameObject inObject)
        {
            foreach (var c in inObject.mComponents.ToArray())
            {
                if (!inObject.isLive) return;
                Wake(c);
            }
            foreach (var child in inObject.transform.mChildren.ToArray())
                if (child.gameObject.isLive) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject inObject)
        {
            foreach (var c in inObject.mComponents.ToArray())
            {
                if (c is Behaviour b && b.mIsOnEnabled)
                {
                    b.mIsOnEnabled = false;
                    Call(b, "OnDisable");
                }
                if (c is MonoBehaviour mb) StopCoroutines(mb);
            }
            foreach (var child in inObject.transform.mChildren.ToArray()) Deactivate(child.gameObject);
        }

        static void StopCoroutines(MonoBehaviour inOwner)
        {
            foreach (var c in sCoroutines)
                if (c.mOwner == (object)inOwner) c.mIsDone = true;
        }

        internal static void Advance(Coroutine inCoroutine)
        {
            bool more;
            try
            {
                more = inCoroutine.mRoutine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                more = false;
            }
            if (!more)
            {
                inCoroutine.mIsDone = true;
                return;
            }
            object wait = inCoroutine.mRoutine.Current;
            inCoroutine.mWait = wait;
            inCoroutine.mFrame = Time.sFrameCount;
            inCoroutine.mFixedStep = sFixedStep;
            if (wait is WaitForSeconds w) inCoroutine.mResumeTime = Time.time + w.mSeconds;
        }

        static void Resume(bool inIsFixed)
        {
            foreach (var c in sCoroutines.ToArray())
            {
                if (c.mIsDone || (c.mWait is WaitForFixedUpdate) != inIsFixed) continue;
                if (!c.mOwner.isLive) { c.mIsDone = true; continue; }
                bool ready = c.mWait is WaitForFixedUpdate ? c.mFixedStep < sFixedStep
                    : c.mWait is WaitForSeconds ? Time.time >= c.mResumeTime
                    : c.mWait is IYieldWait y ? !y.keepWaiting
                    : c.mFrame < Time.sFrameCount;
                if (ready) Advance(c);
            }
            sCoroutines.RemoveAll(c => c.mIsDone);
        }

        internal static void QueueDestroy(Object inObj)
        {
            if (!ReferenceEquals(inObj, null) && !sDestroyQueue.Contains(inObj)) sDestroyQueue.Add(inObj);
        }

        internal static void DestroyNow(Object inObj)
        {
            if (ReferenceEquals(inObj, null) || inObj.mIsDestroyed) return;
            if (inObj is GameObject go)
            {
                if (go.transform.mParent != null) go.transform.mParent.mChildren.Remove(go.transform);
                go.transform.mParent = null;
                DestroyTree(go);
            }
            else if (inObj is Component c)
            {
                Retire(c);
                c.gameObject.mComponents.Remove(c);
            }
            else inObj.mIsDestroyed = true;
        }

        static void DestroyTree(GameObject inObject)
        {
            foreach (var child in inObject.transform.mChildren.ToArray()) DestroyTree(child.gameObject);
            foreach (var c in inObject.mComponents.ToArray()) Retire(c);
            inObject.mIsDestroyed = true;
            sObjects.Remove(inObject);
        }

        static void Retire(Component inComponent)
        {
            if (inComponent is Behaviour b && b.mIsOnEnabled)
            {
                b.mIsOnEnabled = false;
                Call(b, "OnDisable");
            }
            if (inComponent is MonoBehaviour mb)
            {
                StopCoroutines(mb);
                if (mb.mIsAwake) Call(mb, "OnDestroy");
                sBehaviours.Remove(mb);
            }
            inComponent.mIsDestroyed = true;
            sChanges++;
        }

        // SceneManager.LoadScene: everything but DontDestroyOnLoad goes at the end of the frame.
        internal static void UnloadScene()
        {
            foreach (var go in sObjects.ToArray())
                if (go.transform.mParent == null && !go.mIsAsset && !go.mIsDontDestroy) QueueDestroy(go);
        }
    }
}
