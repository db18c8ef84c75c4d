// Stand-in for the Unity engine: Transform and RectTransform.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps a parent-child tree of local position, rotation and scale, and works out world values
    /// by walking up through the parents with TransformPoint, InverseTransformPoint and lossyScale.
    /// </summary>
    public class Transform : Component
    {
        internal Transform mParent;
        internal List<Transform> mChildren = new List<Transform>();

        Vector3 mLocalPosition;
        Quaternion mLocalRotation = Quaternion.identity;
        Vector3 mLocalScale = new Vector3(1f, 1f, 1f);

        public Vector3 localPosition { get { return mLocalPosition; } set { mLocalPosition = value; } }

        public Quaternion localRotation { get { return mLocalRotation; } set { mLocalRotation = value; } }

        public Vector3 localScale { get { return mLocalScale; } set { mLocalScale = value; } }

        public Vector3 position
        {
            get { return mParent == null ? mLocalPosition : mParent.TransformPoint(mLocalPosition); }
            set { mLocalPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
            set { mLocalRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 right { get { return rotation * Vector3.right; } }

        public Transform parent { get { return mParent; } set { SetParent(value, true); } }

        public Transform root { get { return mParent == null ? this : mParent.root; } }

        public int childCount { get { return mChildren.Count; } }

        public Transform GetChild(int inIndex) { return mChildren[inIndex]; }

        public Transform Find(string inName)
        {
            Transform t = this;
            foreach (var part in inName.Split('/'))
            {
                Transform found = null;
                foreach (var child in t.mChildren)
                    if (child.name == part) { found = child; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }

        public void SetParent(Transform inParent) { SetParent(inParent, true); }

        public void SetParent(Transform inParent, bool inIsWorldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool was = gameObject.activeInHierarchy;
            if (mParent != null) mParent.mChildren.Remove(this);
            mParent = inParent;
            if (mParent != null) mParent.mChildren.Add(this);
            if (inIsWorldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = mParent == null ? Vector3.one : mParent.lossyScale;
                mLocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool now = gameObject.activeInHierarchy;
            if (!was && now) Engine.Activate(gameObject);
            else if (was && !now) Engine.Deactivate(gameObject);
        }

        /// <summary>
        /// This is internal in this stub, whereas Unity exposes lossyScale as a public read-only
        /// property.
        /// </summary>
        internal Vector3 lossyScale { get { return mParent == null ? mLocalScale : Vector3.Scale(mParent.lossyScale, mLocalScale); } }

        static float Div(float inA, float inB) { return inB == 0f ? 0f : inA / inB; }

        public Vector3 TransformPoint(Vector3 inPoint)
        {
            Vector3 p = mLocalPosition + mLocalRotation * Vector3.Scale(mLocalScale, inPoint);
            return mParent == null ? p : mParent.TransformPoint(p);
        }

        public Vector3 TransformPoint(float inX, float inY, float inZ) { return TransformPoint(new Vector3(inX, inY, inZ)); }

        public Vector3 InverseTransformPoint(Vector3 inPoint)
        {
            Vector3 p = mParent == null ? inPoint : mParent.InverseTransformPoint(inPoint);
            p = Quaternion.Inverse(mLocalRotation) * (p - mLocalPosition);
            return new Vector3(Div(p.x, mLocalScale.x), Div(p.y, mLocalScale.y), Div(p.z, mLocalScale.z));
        }

        public Vector3 InverseTransformDirection(Vector3 inDirection) { return Quaternion.Inverse(rotation) * inDirection; }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Vector3 o = InverseTransformPoint(Vector3.zero);
                Vector3 x = InverseTransformPoint(Vector3.right) - o, y = InverseTransformPoint(Vector3.up) - o, z = InverseTransformPoint(Vector3.forward) - o;
                return new Matrix4x4(new Vector4(x.x, x.y, x.z, 0f), new Vector4(y.x, y.y, y.z, 0f), new Vector4(z.x, z.y, z.z, 0f), new Vector4(o.x, o.y, o.z, 1f));
            }
        }

        public void Rotate(Vector3 inEulers, Space inSpace = Space.Self) { Rotate(Quaternion.Euler(inEulers), inSpace); }

        public void Rotate(float inX, float inY, float inZ, Space inSpace = Space.Self) { Rotate(Quaternion.Euler(inX, inY, inZ), inSpace); }

        public void Rotate(Vector3 inAxis, float inAngle, Space inSpace = Space.Self) { Rotate(Quaternion.AngleAxis(inAngle, inAxis), inSpace); }

        void Rotate(Quaternion inRot, Space inSpace)
        {
            if (inSpace == Space.Self) mLocalRotation = mLocalRotation * inRot;
            else rotation = inRot * rotation;
        }

        public void Translate(float inX, float inY, float inZ) { position += rotation * new Vector3(inX, inY, inZ); }

        public void LookAt(Vector3 inWorldPosition, Vector3 inWorldUp)
        {
            Vector3 dir = inWorldPosition - position;
            if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir, inWorldUp);
        }

        // AddComponent<RectTransform>() replaces the object's Transform, as in Unity.
        internal void TakeOver(Transform inOld)
        {
            mParent = inOld.mParent;
            mChildren = inOld.mChildren;
            foreach (var child in mChildren) child.mParent = this;
            if (mParent != null) mParent.mChildren[mParent.mChildren.IndexOf(inOld)] = this;
            mLocalPosition = inOld.mLocalPosition;
            mLocalRotation = inOld.mLocalRotation;
            mLocalScale = inOld.mLocalScale;
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// These are plain fields in this stub, so setting anchoredPosition3D does not move
        /// localPosition, and the anchors and pivot start at zero. In Unity these are properties
        /// that update the transform, and a new RectTransform starts with its anchors and pivot
        /// centred at 0.5.
        /// </summary>
        public Vector3 anchoredPosition3D;
        public Vector2 anchorMin;
        public Vector2 anchorMax;
        public Vector2 offsetMin;
        public Vector2 offsetMax;
        public Vector2 pivot;
    }
}
