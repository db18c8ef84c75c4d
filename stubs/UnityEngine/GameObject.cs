// Stand-in for the Unity engine: GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> mComponents = new List<Component>();
        internal Transform mTransform;
        internal bool mActiveSelf = true;
        internal bool mIsAsset;
        internal bool mIsDontDestroy;

        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string inName)
        {
            name = inName;
            mTransform = new Transform();
            Attach(mTransform);
            Engine.sObjects.Add(this);
        }

        public Transform transform { get { return mTransform; } }

        public bool activeSelf { get { return mActiveSelf; } }

        public bool activeInHierarchy
        {
            get { return mActiveSelf && (mTransform.mParent == null || mTransform.mParent.gameObject.activeInHierarchy); }
        }

        // In the scene: not destroyed, not a prefab asset, active.
        internal bool isLive { get { return !mIsDestroyed && !mIsAsset && activeInHierarchy; } }

        public void SetActive(bool inValue)
        {
            if (mActiveSelf == inValue) return;
            bool was = activeInHierarchy;
            mActiveSelf = inValue;
            bool now = activeInHierarchy;
            if (!was && now) Engine.Activate(this);
            else if (was && !now) Engine.Deactivate(this);
        }

        internal void Attach(Component inComponent)
        {
            inComponent.mGameObject = this;
            mComponents.Add(inComponent);
            Engine.sChanges++;
            if (inComponent is MonoBehaviour mb) Engine.sBehaviours.Add(mb);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type inType)
        {
            foreach (RequireComponent r in inType.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.mType) == null) AddComponent(r.mType);
            var c = (Component)Activator.CreateInstance(inType, true);
            if (c is Transform t)
            {
                t.TakeOver(mTransform);
                mComponents.Remove(mTransform);
                mTransform = t;
            }
            Attach(c);
            if (!(c is Transform)) Serializer.InitFields(c);
            if (isLive) Engine.Wake(c);
            return c;
        }

        public Component GetComponent(Type inType)
        {
            foreach (var c in mComponents)
                if (inType.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (var c in mComponents)
                if (c is T t) return t;
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (var c in mComponents)
                if (c is T t) found.Add(t);
            return found.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool inIncludeInactive = false)
        {
            var found = new List<T>();
            Collect(found, inIncludeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> inFound, bool inIncludeInactive)
        {
            if (!inIncludeInactive && !activeInHierarchy) return;
            foreach (var c in mComponents)
                if (c is T t) inFound.Add(t);
            foreach (var child in mTransform.mChildren) child.gameObject.Collect(inFound, inIncludeInactive);
        }

        // Calls the method by name on each MonoBehaviour of this object (as the editor does for [ContextMenu] items).
        public void SendMessage(string inMethodName, object inValue = null)
        {
            // Unity's SendMessage defaults to SendMessageOptions.RequireReceiver and logs an error
            // when no component has the method. In this stub a missing receiver does nothing.
            foreach (var c in mComponents.ToArray())
                if (c is MonoBehaviour mb && !mb.mIsDestroyed) Engine.Call(mb, inMethodName, inValue);
        }
    }
}
