// Stand-in for the Unity engine: colliders (box, sphere, capsule, mesh by a unit box, character controller) and their ray tests.

namespace UnityEngine
{
    /// <summary>
    /// Colliders in this stub have no enabled flag, unlike Unity's Collider, which can be disabled
    /// so that it takes part in no raycasts or contacts.
    /// </summary>
    public abstract class Collider : Component
    {
        public bool isTrigger;
        /// <summary>
        /// A plain field in this stub: reading it gives the assigned material itself, unlike Unity,
        /// which duplicates a shared material on first read and offers sharedMaterial for the
        /// shared one.
        /// </summary>
        public PhysicMaterial material;

        protected Collider() { Physics.sColliders.Add(this); }

        // World axis-aligned box.
        public Bounds bounds
        {
            get
            {
                Vector3 min, max;
                GetBox(out min, out max);
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        // The Rigidbody on this object or the nearest one above it.
        internal Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody b = t.GetComponent<Rigidbody>();
                    if (b != null) return b;
                }
                return null;
            }
        }

        // The ray (unit direction) enters the shape at outT in [0, inMaxDistance]; a ray that starts inside does not hit.
        internal abstract bool Cast(Vector3 inOrigin, Vector3 inDir, float inMaxDistance, out float outT, out Vector3 outNormal);

        internal abstract void GetBox(out Vector3 outMin, out Vector3 outMax);

        // The transform's world pose, read once a query: collider space to world is position + rotation * (scale * local).
        internal struct Pose
        {
            public Vector3 pos, scale;
            public Quaternion rot;

            // One walk up the hierarchy (as Transform.position, rotation and lossyScale compute it).
            public Pose(Transform inT)
            {
                pos = inT.localPosition;
                rot = inT.localRotation;
                scale = inT.localScale;
                for (Transform p = inT.mParent; !ReferenceEquals(p, null); p = p.mParent)
                {
                    Quaternion r = p.localRotation;
                    Vector3 s = p.localScale, l = p.localPosition;
                    pos = Rotate(r, s.x * pos.x, s.y * pos.y, s.z * pos.z);
                    pos.x += l.x;
                    pos.y += l.y;
                    pos.z += l.z;
                    rot = r * rot;
                    scale = new Vector3(s.x * scale.x, s.y * scale.y, s.z * scale.z);
                }
            }

            // inQ * (x, y, z) in plain arithmetic: raycasts run this for every collider, and vector operators are slow in a debug build.
            internal static Vector3 Rotate(Quaternion inQ, float inX, float inY, float inZ)
            {
                float tx = 2f * (inQ.y * inZ - inQ.z * inY), ty = 2f * (inQ.z * inX - inQ.x * inZ), tz = 2f * (inQ.x * inY - inQ.y * inX);
                return new Vector3(inX + inQ.w * tx + inQ.y * tz - inQ.z * ty, inY + inQ.w * ty + inQ.z * tx - inQ.x * tz, inZ + inQ.w * tz + inQ.x * ty - inQ.y * tx);
            }

            public Vector3 ToWorld(Vector3 inLocal)
            {
                Vector3 v = Rotate(rot, scale.x * inLocal.x, scale.y * inLocal.y, scale.z * inLocal.z);
                return new Vector3(pos.x + v.x, pos.y + v.y, pos.z + v.z);
            }
        }

        static Vector3 Abs(Vector3 inV) { return new Vector3(Mathf.Abs(inV.x), Mathf.Abs(inV.y), Mathf.Abs(inV.z)); }

        static Vector3 Div(Vector3 inA, Vector3 inB) { return new Vector3(inA.x / inB.x, inA.y / inB.y, inA.z / inB.z); }

        static Vector3 Min(Vector3 inA, Vector3 inB) { return new Vector3(Mathf.Min(inA.x, inB.x), Mathf.Min(inA.y, inB.y), Mathf.Min(inA.z, inB.z)); }

        static Vector3 Max(Vector3 inA, Vector3 inB) { return new Vector3(Mathf.Max(inA.x, inB.x), Mathf.Max(inA.y, inB.y), Mathf.Max(inA.z, inB.z)); }

        // Cheap rejection: does the ray segment come within inRadius of inCenter?
        static bool Near(Vector3 inOrigin, Vector3 inDir, float inMaxDistance, Vector3 inCenter, float inRadius)
        {
            float mx = inCenter.x - inOrigin.x, my = inCenter.y - inOrigin.y, mz = inCenter.z - inOrigin.z;
            float t = mx * inDir.x + my * inDir.y + mz * inDir.z;
            t = t < 0f ? 0f : t > inMaxDistance ? inMaxDistance : t;
            mx -= inDir.x * t;
            my -= inDir.y * t;
            mz -= inDir.z * t;
            return mx * mx + my * my + mz * mz <= inRadius * inRadius;
        }

        // Oriented box: slabs in the box's own space, where the ray keeps its parameter.
        internal static bool CastBox(Pose inP, Vector3 inCenter, Vector3 inSize, Vector3 inOrigin, Vector3 inDir, float inMaxDistance,
            out float outT, out Vector3 outNormal)
        {
            outT = 0f;
            outNormal = Vector3.zero;
            if (!Near(inOrigin, inDir, inMaxDistance, inP.ToWorld(inCenter), Vector3.Scale(inP.scale, inSize).magnitude * 0.5f)) return false;
            Quaternion inv = Quaternion.Inverse(inP.rot);
            Vector3 o = Div(inv * (inOrigin - inP.pos), inP.scale) - inCenter, d = Div(inv * inDir, inP.scale);
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int axis = 0;
            for (int i = 0; i < 3; i++)
            {
                float h = Mathf.Abs(inSize[i]) * 0.5f;
                if (d[i] == 0f)
                {
                    if (o[i] < -h || o[i] > h) return false;
                    continue;
                }
                float t0 = (-h - o[i]) / d[i], t1 = (h - o[i]) / d[i];
                if (t0 > t1) { float s = t0; t0 = t1; t1 = s; }
                if (t0 > near) { near = t0; axis = i; }
                if (t1 < far) far = t1;
            }
            if (near > far || near < 0f || near > inMaxDistance) return false;
            Vector3 n = Vector3.zero;
            n[axis] = d[axis] > 0f ? -1f : 1f;
            outT = near;
            outNormal = (inP.rot * Div(n, inP.scale)).normalized;
            return true;
        }

        internal static void BoxOf(Pose inP, Vector3 inCenter, Vector3 inSize, out Vector3 outMin, out Vector3 outMax)
        {
            Quaternion rot = inP.rot;
            Vector3 h = Vector3.Scale(inP.scale, inSize) * 0.5f;
            Vector3 e = Abs(rot * new Vector3(h.x, 0f, 0f)) + Abs(rot * new Vector3(0f, h.y, 0f)) + Abs(rot * new Vector3(0f, 0f, h.z));
            Vector3 c = inP.ToWorld(inCenter);
            outMin = c - e;
            outMax = c + e;
        }

        internal static bool CastSphere(Vector3 inCenter, float inRadius, Vector3 inOrigin, Vector3 inDir, float inMaxDistance, out float outT, out Vector3 outNormal)
        {
            outT = 0f;
            outNormal = Vector3.zero;
            Vector3 m = inOrigin - inCenter;
            float b = Vector3.Dot(m, inDir), c = Vector3.Dot(m, m) - inRadius * inRadius;
            if (c < 0f || b > 0f) return false;
            float disc = b * b - c;
            if (disc < 0f) return false;
            outT = -b - Mathf.Sqrt(disc);
            if (outT > inMaxDistance) return false;
            outNormal = (inOrigin + inDir * outT - inCenter) / inRadius;
            return true;
        }

        // Sphere radius scaled by the largest scale component.
        internal static float SphereRadius(Pose inP, float inRadius)
        {
            Vector3 s = Abs(inP.scale);
            return Mathf.Abs(inRadius) * Mathf.Max(s.x, Mathf.Max(s.y, s.z));
        }

        // Capsule as a segment and a radius: the radius scaled by the larger cross-axis scale, the height by the axis scale.
        internal static void Segment(Pose inP, Vector3 inCenter, float inRadius, float inHeight, int inDirection,
            out Vector3 outA, out Vector3 outB, out float outRadius)
        {
            Vector3 s = Abs(inP.scale);
            outRadius = Mathf.Abs(inRadius) * Mathf.Max(s[(inDirection + 1) % 3], s[(inDirection + 2) % 3]);
            float half = Mathf.Max(Mathf.Abs(inHeight) * s[inDirection] * 0.5f - outRadius, 0f);
            Vector3 axis = Pose.Rotate(inP.rot, inDirection == 0 ? half : 0f, inDirection == 1 ? half : 0f, inDirection == 2 ? half : 0f);
            Vector3 c = inP.ToWorld(inCenter);
            outA = c - axis;
            outB = c + axis;
        }

        // Capsule: the nearest entry into its two end spheres and its cylinder between them.
        internal static bool CastCapsule(Vector3 inA, Vector3 inB, float inRadius, Vector3 inOrigin, Vector3 inDir, float inMaxDistance,
            out float outT, out Vector3 outNormal)
        {
            outT = 0f;
            outNormal = Vector3.zero;
            Vector3 ba = inB - inA, oa = inOrigin - inA;
            float baba = Vector3.Dot(ba, ba), r2 = inRadius * inRadius;
            if (!Near(inOrigin, inDir, inMaxDistance, (inA + inB) * 0.5f, Mathf.Sqrt(baba) * 0.5f + inRadius)) return false;
            float k = baba > 0f ? Mathf.Clamp(Vector3.Dot(oa, ba) / baba, 0f, 1f) : 0f;
            if ((oa - ba * k).sqrMagnitude < r2) return false;
            bool hit = false;
            float t;
            Vector3 n;
            if (CastSphere(inA, inRadius, inOrigin, inDir, inMaxDistance, out t, out n)) { hit = true; inMaxDistance = outT = t; outNormal = n; }
            if (CastSphere(inB, inRadius, inOrigin, inDir, inMaxDistance, out t, out n)) { hit = true; inMaxDistance = outT = t; outNormal = n; }
            float bard = Vector3.Dot(ba, inDir), baoa = Vector3.Dot(ba, oa);
            float a = baba - bard * bard;
            if (a > baba * 1e-6f)
            {
                float b = baba * Vector3.Dot(oa, inDir) - baoa * bard, c = baba * Vector3.Dot(oa, oa) - baoa * baoa - r2 * baba;
                float h = b * b - a * c;
                if (h >= 0f)
                {
                    t = (-b - Mathf.Sqrt(h)) / a;
                    float y = baoa + t * bard;
                    if (t >= 0f && t <= inMaxDistance && y > 0f && y < baba)
                    {
                        hit = true;
                        outT = t;
                        outNormal = (oa + inDir * t - ba * (y / baba)) / inRadius;
                    }
                }
            }
            return hit;
        }

        internal static void CapsuleBox(Vector3 inA, Vector3 inB, float inRadius, out Vector3 outMin, out Vector3 outMax)
        {
            Vector3 r = new Vector3(inRadius, inRadius, inRadius);
            outMin = Min(inA, inB) - r;
            outMax = Max(inA, inB) + r;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override bool Cast(Vector3 inOrigin, Vector3 inDir, float inMaxDistance, out float outT, out Vector3 outNormal)
        {
            return CastBox(new Pose(transform), center, size, inOrigin, inDir, inMaxDistance, out outT, out outNormal);
        }

        internal override void GetBox(out Vector3 outMin, out Vector3 outMax) { BoxOf(new Pose(transform), center, size, out outMin, out outMax); }
    }

    // Taken as a unit box around its object (no mesh is read).
    public class MeshCollider : Collider
    {
        internal override bool Cast(Vector3 inOrigin, Vector3 inDir, float inMaxDistance, out float outT, out Vector3 outNormal)
        {
            return CastBox(new Pose(transform), Vector3.zero, Vector3.one, inOrigin, inDir, inMaxDistance, out outT, out outNormal);
        }

        internal override void GetBox(out Vector3 outMin, out Vector3 outMax) { BoxOf(new Pose(transform), Vector3.zero, Vector3.one, out outMin, out outMax); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override bool Cast(Vector3 inOrigin, Vector3 inDir, float inMaxDistance, out float outT, out Vector3 outNormal)
        {
            Pose p = new Pose(transform);
            return CastSphere(p.ToWorld(center), SphereRadius(p, radius), inOrigin, inDir, inMaxDistance, out outT, out outNormal);
        }

        internal override void GetBox(out Vector3 outMin, out Vector3 outMax)
        {
            Vector3 c;
            float r;
            GetSphere(out c, out r);
            Vector3 e = new Vector3(r, r, r);
            outMin = c - e;
            outMax = c + e;
        }

        // World centre and radius.
        internal void GetSphere(out Vector3 outCenter, out float outRadius)
        {
            Pose p = new Pose(transform);
            outCenter = p.ToWorld(center);
            outRadius = SphereRadius(p, radius);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        internal override bool Cast(Vector3 inOrigin, Vector3 inDir, float inMaxDistance, out float outT, out Vector3 outNormal)
        {
            Vector3 a, b;
            float r;
            Segment(new Pose(transform), center, radius, height, direction, out a, out b, out r);
            return CastCapsule(a, b, r, inOrigin, inDir, inMaxDistance, out outT, out outNormal);
        }

        internal override void GetBox(out Vector3 outMin, out Vector3 outMax)
        {
            Vector3 a, b;
            float r;
            Segment(new Pose(transform), center, radius, height, direction, out a, out b, out r);
            CapsuleBox(a, b, r, out outMin, out outMax);
        }
    }

    // An upright capsule around its object.
    public class CharacterController : Collider
    {
        /// <summary>
        /// This stub has no center, skinWidth or Move: the capsule sits at the object's origin and
        /// moves only with its transform, unlike Unity's CharacterController, whose Move slides it
        /// along colliders.
        /// </summary>
        public float radius = 0.5f;
        public float height = 2f;

        internal override bool Cast(Vector3 inOrigin, Vector3 inDir, float inMaxDistance, out float outT, out Vector3 outNormal)
        {
            Vector3 a, b;
            float r;
            Segment(new Pose(transform), Vector3.zero, radius, height, 1, out a, out b, out r);
            return CastCapsule(a, b, r, inOrigin, inDir, inMaxDistance, out outT, out outNormal);
        }

        internal override void GetBox(out Vector3 outMin, out Vector3 outMax)
        {
            Vector3 a, b;
            float r;
            Segment(new Pose(transform), Vector3.zero, radius, height, 1, out a, out b, out r);
            CapsuleBox(a, b, r, out outMin, out outMax);
        }
    }
}
