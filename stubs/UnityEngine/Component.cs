// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour, ScriptableObject and coroutines.
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject mGameObject;

        /// <summary>
        /// In Unity, reading gameObject on a destroyed component throws a
        /// MissingReferenceException; in this stub it still returns the object the component was
        /// on.
        /// </summary>
        public GameObject gameObject { get { return mGameObject; } }

        public Transform transform { get { return mGameObject.mTransform; } }

        public override string name { get { return mGameObject.name; } set { mGameObject.name = value; } }

        internal bool isLive { get { return !mIsDestroyed && mGameObject != null && mGameObject.isLive; } }

        public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }

        public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }

        public T[] GetComponentsInChildren<T>() { return mGameObject.GetComponentsInChildren<T>(); }
    }

    public class Behaviour : Component
    {
        internal bool mEnabled = true;
        internal bool mIsOnEnabled;

        public bool enabled
        {
            get { return mEnabled; }
            set
            {
                if (mEnabled == value) return;
                mEnabled = value;
                if (isLive) Engine.Wake(this);
                if (!value && mIsOnEnabled)
                {
                    mIsOnEnabled = false;
                    Engine.Call(this, "OnDisable");
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool mIsAwake;
        internal bool mIsStarted;

        public Coroutine StartCoroutine(IEnumerator inRoutine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, inRoutine);
            Engine.Advance(c);
            if (!c.mIsDone) Engine.sCoroutines.Add(c);
            return c;
        }
    }

    public class ScriptableObject : Object { }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour mOwner;
        internal readonly IEnumerator mRoutine;
        internal bool mIsDone;
        internal object mWait;
        internal int mFrame;
        internal int mFixedStep;
        internal float mResumeTime;

        internal Coroutine(MonoBehaviour inOwner, IEnumerator inRoutine)
        {
            mOwner = inOwner;
            mRoutine = inRoutine;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float mSeconds;

        public WaitForSeconds(float inSeconds) { mSeconds = inSeconds; }
    }

    public sealed class WaitForFixedUpdate { }

    // A yield instruction that holds its coroutine while keepWaiting is true (WWW).
    internal interface IYieldWait
    {
        bool keepWaiting { get; }
    }
}
