// Stand-in for the Unity engine: Vector2, Vector3, Vector4.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float inX, float inY) { x = inX; y = inY; }

        public static Vector2 zero => new Vector2(0f, 0f);
        public float sqrMagnitude => x * x + y * y;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector2 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }

        public static float Distance(Vector2 inA, Vector2 inB) => (inA - inB).magnitude;

        public static Vector2 operator +(Vector2 inA, Vector2 inB) => new Vector2(inA.x + inB.x, inA.y + inB.y);
        public static Vector2 operator -(Vector2 inA, Vector2 inB) => new Vector2(inA.x - inB.x, inA.y - inB.y);
        public static Vector2 operator -(Vector2 inA) => new Vector2(-inA.x, -inA.y);
        public static Vector2 operator *(Vector2 inA, float inD) => new Vector2(inA.x * inD, inA.y * inD);
        public static Vector2 operator *(float inD, Vector2 inA) => inA * inD;
        public static Vector2 operator /(Vector2 inA, float inD) => new Vector2(inA.x / inD, inA.y / inD);
        public static bool operator ==(Vector2 inA, Vector2 inB) => (inA - inB).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector2 inA, Vector2 inB) => !(inA == inB);
        public static implicit operator Vector2(Vector3 inV) => new Vector2(inV.x, inV.y);
        public static implicit operator Vector3(Vector2 inV) => new Vector3(inV.x, inV.y, 0f);

        public override bool Equals(object inO) => inO is Vector2 v && x.Equals(v.x) && y.Equals(v.y);
        /// <summary>
        /// HashCode.Combine mixes in a seed chosen for each process, so these hashes change from
        /// run to run, while Unity's come from the components' own hashes alone; equal vectors
        /// still get equal hashes.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float inX, float inY, float inZ) { x = inX; y = inY; z = inZ; }

        public float this[int inI]
        {
            get => inI == 0 ? x : inI == 1 ? y : inI == 2 ? z : throw new IndexOutOfRangeException("Invalid Vector3 index!");
            set { if (inI == 0) x = value; else if (inI == 1) y = value; else if (inI == 2) z = value; else throw new IndexOutOfRangeException("Invalid Vector3 index!"); }
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public static Vector3 left => new Vector3(-1f, 0f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public static Vector3 back => new Vector3(0f, 0f, -1f);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized => Normalize(this);

        public static float Magnitude(Vector3 inV) => inV.magnitude;
        public static float SqrMagnitude(Vector3 inV) => inV.sqrMagnitude;
        public static Vector3 Normalize(Vector3 inV) { float m = inV.magnitude; return m > 1e-5f ? inV / m : zero; }
        public static float Dot(Vector3 inA, Vector3 inB) => inA.x * inB.x + inA.y * inB.y + inA.z * inB.z;
        public static Vector3 Cross(Vector3 inA, Vector3 inB) =>
            new Vector3(inA.y * inB.z - inA.z * inB.y, inA.z * inB.x - inA.x * inB.z, inA.x * inB.y - inA.y * inB.x);
        public static float Distance(Vector3 inA, Vector3 inB) => (inA - inB).magnitude;
        public static Vector3 Scale(Vector3 inA, Vector3 inB) => new Vector3(inA.x * inB.x, inA.y * inB.y, inA.z * inB.z);
        public static Vector3 Min(Vector3 inA, Vector3 inB) => new Vector3(Math.Min(inA.x, inB.x), Math.Min(inA.y, inB.y), Math.Min(inA.z, inB.z));
        public static Vector3 Max(Vector3 inA, Vector3 inB) => new Vector3(Math.Max(inA.x, inB.x), Math.Max(inA.y, inB.y), Math.Max(inA.z, inB.z));
        public static Vector3 Reflect(Vector3 inDir, Vector3 inNormal) => inDir - 2f * Dot(inNormal, inDir) * inNormal;
        public static Vector3 Lerp(Vector3 inA, Vector3 inB, float inT) => inA + (inB - inA) * Mathf.Clamp01(inT);

        public static float Angle(Vector3 inFrom, Vector3 inTo)
        {
            double d = Math.Sqrt((double)inFrom.sqrMagnitude * inTo.sqrMagnitude);
            if (d < 1e-15) return 0f;
            return (float)(Math.Acos(Math.Clamp(Dot(inFrom, inTo) / d, -1.0, 1.0)) * 180.0 / Math.PI);
        }

        public static Vector3 ProjectOnPlane(Vector3 inV, Vector3 inNormal)
        {
            float s = inNormal.sqrMagnitude;
            return s < float.Epsilon ? inV : inV - inNormal * (Dot(inV, inNormal) / s);
        }

        // Rotates the direction of inA towards inB by t of the angle between them; the length goes linearly.
        public static Vector3 Slerp(Vector3 inA, Vector3 inB, float inT)
        {
            inT = Mathf.Clamp01(inT);
            float la = inA.magnitude, lb = inB.magnitude;
            if (la < 1e-5f || lb < 1e-5f) return Lerp(inA, inB, inT);
            Vector3 a = inA / la, b = inB / lb;
            float dot = Math.Clamp(Dot(a, b), -1f, 1f), len = la + (lb - la) * inT;
            if (dot > 0.9999f) return Normalize(Lerp(a, b, inT)) * len;
            Vector3 perp = b - a * dot;
            if (perp.sqrMagnitude < 1e-10f) perp = Cross(Math.Abs(a.x) < 0.9f ? right : up, a);
            perp = Normalize(perp);
            double ang = Math.Acos(dot) * inT;
            return (a * (float)Math.Cos(ang) + perp * (float)Math.Sin(ang)) * len;
        }

        public static Vector3 operator +(Vector3 inA, Vector3 inB) => new Vector3(inA.x + inB.x, inA.y + inB.y, inA.z + inB.z);
        public static Vector3 operator -(Vector3 inA, Vector3 inB) => new Vector3(inA.x - inB.x, inA.y - inB.y, inA.z - inB.z);
        public static Vector3 operator -(Vector3 inA) => new Vector3(-inA.x, -inA.y, -inA.z);
        public static Vector3 operator *(Vector3 inA, float inD) => new Vector3(inA.x * inD, inA.y * inD, inA.z * inD);
        public static Vector3 operator *(float inD, Vector3 inA) => inA * inD;
        public static Vector3 operator /(Vector3 inA, float inD) => new Vector3(inA.x / inD, inA.y / inD, inA.z / inD);
        public static bool operator ==(Vector3 inA, Vector3 inB) => (inA - inB).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector3 inA, Vector3 inB) => !(inA == inB);

        public override bool Equals(object inO) => inO is Vector3 v && x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z);
        /// <summary>
        /// Like Vector2, the hash here varies between runs, unlike Unity's.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
    }

    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float inX, float inY, float inZ, float inW) { x = inX; y = inY; z = inZ; w = inW; }

        public override bool Equals(object inO) => inO is Vector4 v && x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z) && w.Equals(v.w);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
    }
}
