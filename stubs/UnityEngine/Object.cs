// Stand-in for the Unity engine: Object, instantiation, destruction and the serializer's field rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int sNextId;

        internal int mId = ++sNextId;
        internal bool mIsDestroyed;
        string mName = string.Empty;

        public virtual string name { get { return mName; } set { mName = value; } }

        public int GetInstanceID() { return mId; }

        static bool IsNull(Object inObj) { return ReferenceEquals(inObj, null) || inObj.mIsDestroyed; }

        public static bool operator ==(Object inA, Object inB)
        {
            if (IsNull(inA) || IsNull(inB)) return IsNull(inA) && IsNull(inB);
            return ReferenceEquals(inA, inB);
        }

        public static bool operator !=(Object inA, Object inB) { return !(inA == inB); }

        public override bool Equals(object inOther) { return inOther is Object o ? this == o : inOther == null && IsNull(this); }

        public override int GetHashCode() { return mId; }

        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static Object Instantiate(Object inOriginal)
        {
            if (inOriginal is GameObject go) return Serializer.CloneTree(go, null);
            if (inOriginal is Component c)
            {
                var map = new Dictionary<object, object>();
                Serializer.CloneTree(c.gameObject, map);
                return (Object)map[c];
            }
            // Objects that are neither GameObjects nor components are copied shallowly here, so
            // reference fields such as arrays still point at the original's, unlike Unity, which
            // duplicates the object's serialized data.
            var copy = (Object)inOriginal.MemberwiseClone();
            copy.mId = ++sNextId;
            copy.name = inOriginal.name + "(Clone)";
            return copy;
        }

        public static void Destroy(Object inObj) { Engine.QueueDestroy(inObj); }

        public static void DestroyImmediate(Object inObj) { Engine.DestroyNow(inObj); }

        public static void DontDestroyOnLoad(Object inObj)
        {
            GameObject go = inObj as GameObject ?? (inObj as Component)?.gameObject;
            // Marks the root of the hierarchy even when inObj sits lower down, unlike Unity, which
            // keeps only root GameObjects and gives a warning for a child.
            if (go != null) go.transform.root.gameObject.mIsDontDestroy = true;
        }

        public static Object[] FindObjectsOfType(Type inType)
        {
            var found = new List<Object>();
            // Only components are searched, so asking for GameObject or for a non-component type
            // such as Material gives an empty array here, unlike Unity, which returns loaded
            // objects of those types too.
            foreach (var go in Engine.sObjects.ToArray())
            {
                if (!go.isLive) continue;
                foreach (var c in go.mComponents)
                    if (inType.IsInstanceOfType(c)) found.Add(c);
            }
            var result = Array.CreateInstance(inType, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }
    }

    // What Unity's serializer keeps: the fields Instantiate copies and the containers it never leaves null.
    static class Serializer
    {
        static readonly Assembly sEngine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> sFields = new Dictionary<Type, FieldInfo[]>();

        static bool IsEngineType(Type inType) { return inType.Assembly == sEngine; }

        static bool IsSerializable(Type inType, bool inIsElement = false)
        {
            if (inType.IsPrimitive || inType.IsEnum || inType == typeof(string) || typeof(Object).IsAssignableFrom(inType)) return true;
            if (inType.IsArray) return !inIsElement && inType.GetArrayRank() == 1 && IsSerializable(inType.GetElementType(), true);
            if (IsList(inType)) return !inIsElement && IsSerializable(inType.GetGenericArguments()[0], true);
            if (typeof(Delegate).IsAssignableFrom(inType) || inType.IsAbstract || inType.IsGenericType) return false;
            if (IsEngineType(inType)) return inType.IsValueType;
            return inType.IsDefined(typeof(SerializableAttribute), false) && inType.Assembly != typeof(object).Assembly;
        }

        static bool IsList(Type inType) { return inType.IsGenericType && inType.GetGenericTypeDefinition() == typeof(List<>); }

        // Fields below the core classes: all of them on engine types, the serialized ones on the project's types.
        static FieldInfo[] GetFields(Type inType)
        {
            FieldInfo[] fields;
            if (sFields.TryGetValue(inType, out fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = inType; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsEngineType(t) ? !typeof(Delegate).IsAssignableFrom(f.FieldType)
                        : !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
                        list.Add(f);
                }
            }
            fields = list.ToArray();
            sFields[inType] = fields;
            return fields;
        }

        static object New(Type inType)
        {
            return inType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(inType, true) : RuntimeHelpers.GetUninitializedObject(inType);
        }

        // Serialized arrays, lists, strings and [Serializable] classes are never null once deserialized.
        internal static void InitFields(object inTarget, int inDepth = 0)
        {
            if (inDepth > 7 || IsEngineType(inTarget.GetType())) return;
            foreach (var f in GetFields(inTarget.GetType()))
            {
                Type t = f.FieldType;
                object v = f.GetValue(inTarget);
                if (v == null)
                {
                    if (t == typeof(string)) v = string.Empty;
                    else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (IsList(t) || (!t.IsValueType && !typeof(Object).IsAssignableFrom(t))) v = New(t);
                    else continue;
                    f.SetValue(inTarget, v);
                }
                if (!t.IsPrimitive && !t.IsEnum && !t.IsArray && !IsList(t) && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !IsEngineType(t))
                {
                    InitFields(v, inDepth + 1);
                    if (t.IsValueType) f.SetValue(inTarget, v);
                }
            }
        }

        static object CloneValue(object inValue, Dictionary<object, object> inMap)
        {
            if (inValue == null) return null;
            object mapped;
            if (inValue is Object o) return inMap.TryGetValue(o, out mapped) ? mapped : o;
            Type t = inValue.GetType();
            if (t.IsPrimitive || t.IsEnum || inValue is string || (t.IsValueType && IsEngineType(t))) return inValue;
            if (inValue is Array a)
            {
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CloneValue(a.GetValue(i), inMap), i);
                return copy;
            }
            if (inValue is IList l)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var e in l) copy.Add(CloneValue(e, inMap));
                return copy;
            }
            if (inValue is IDictionary d)
            {
                var copy = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in d) copy.Add(e.Key, CloneValue(e.Value, inMap));
                return copy;
            }
            if (!IsEngineType(t) && !IsSerializable(t)) return inValue;
            object clone = New(t);
            CopyFields(inValue, clone, inMap);
            return clone;
        }

        static void CopyFields(object inSource, object inTarget, Dictionary<object, object> inMap)
        {
            foreach (var f in GetFields(inSource.GetType()))
                f.SetValue(inTarget, CloneValue(f.GetValue(inSource), inMap));
        }

        // Instantiate: the whole hierarchy, serialized fields copied, references inside it pointing at the copies.
        internal static GameObject CloneTree(GameObject inSource, Dictionary<object, object> inMap)
        {
            var map = inMap ?? new Dictionary<object, object>();
            GameObject root = Build(inSource, null, map);
            foreach (var pair in map)
            {
                if (!(pair.Key is Component src) || src is Transform) continue;
                var dst = (Component)pair.Value;
                CopyFields(src, dst, map);
                if (src is Behaviour b) ((Behaviour)dst).mEnabled = b.mEnabled;
                if (!IsEngineType(dst.GetType())) InitFields(dst);
            }
            root.name = inSource.name + "(Clone)";
            root.transform.localPosition = inSource.transform.position;
            root.transform.localRotation = inSource.transform.rotation;
            if (root.activeInHierarchy) Engine.Activate(root);
            return root;
        }

        static GameObject Build(GameObject inSource, Transform inParent, Dictionary<object, object> inMap)
        {
            var go = new GameObject(inSource.name);
            go.mActiveSelf = inSource.mActiveSelf;
            go.layer = inSource.layer;
            inMap[inSource] = go;
            inMap[inSource.transform] = go.transform;
            Transform t = go.transform, s = inSource.transform;
            t.mParent = inParent;
            if (inParent != null) inParent.mChildren.Add(t);
            t.localPosition = s.localPosition;
            t.localRotation = s.localRotation;
            t.localScale = s.localScale;
            foreach (var c in inSource.mComponents)
            {
                if (c is Transform) continue;
                var copy = (Component)New(c.GetType());
                go.Attach(copy);
                inMap[c] = copy;
            }
            foreach (var child in s.mChildren) Build(child.gameObject, t, inMap);
            return go;
        }
    }
}
