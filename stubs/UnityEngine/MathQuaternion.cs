// Stand-in for the Unity engine: Quaternion and Matrix4x4.
using System;

namespace UnityEngine
{
    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float inX, float inY, float inZ, float inW) { x = inX; y = inY; z = inZ; w = inW; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static float Dot(Quaternion inA, Quaternion inB) => inA.x * inB.x + inA.y * inB.y + inA.z * inB.z + inA.w * inB.w;
        public static Quaternion Inverse(Quaternion inQ) => new Quaternion(-inQ.x, -inQ.y, -inQ.z, inQ.w);

        public static Quaternion AngleAxis(float inAngle, Vector3 inAxis)
        {
            Vector3 n = Vector3.Normalize(inAxis);
            if (n.sqrMagnitude == 0f) return identity;
            double h = inAngle * Math.PI / 360.0;
            float s = (float)Math.Sin(h);
            return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(h));
        }

        // Unity's order: about Z, then X, then Y.
        public static Quaternion Euler(float inX, float inY, float inZ) =>
            AngleAxis(inY, Vector3.up) * AngleAxis(inX, Vector3.right) * AngleAxis(inZ, Vector3.forward);
        public static Quaternion Euler(Vector3 inEuler) => Euler(inEuler.x, inEuler.y, inEuler.z);

        // Reads the angles back from the matrix R = Ry * Rx * Rz, each in 0..360.
        public Vector3 eulerAngles
        {
            get
            {
                double m02 = 2.0 * (x * z + w * y), m12 = 2.0 * (y * z - w * x), m22 = 1.0 - 2.0 * (x * x + y * y);
                double m10 = 2.0 * (x * y + w * z), m11 = 1.0 - 2.0 * (x * x + z * z);
                double m00 = 1.0 - 2.0 * (y * y + z * z), m20 = 2.0 * (x * z - w * y);
                double cx = Math.Sqrt(m02 * m02 + m22 * m22), ax = Math.Atan2(-m12, cx), ay, az;
                if (cx > 1e-6) { ay = Math.Atan2(m02, m22); az = Math.Atan2(m10, m11); }
                else { ay = Math.Atan2(-m20, m00); az = 0.0; }
                return new Vector3(Deg360(ax), Deg360(ay), Deg360(az));
            }
            set => this = Euler(value);
        }

        static float Deg360(double inRad)
        {
            double d = inRad * 180.0 / Math.PI;
            d -= Math.Floor(d / 360.0) * 360.0;
            return d >= 360.0 ? 0f : (float)d;
        }

        // Left-handed like Unity: z along forward, y towards up, x = Cross(up, forward).
        public static Quaternion LookRotation(Vector3 inForward) => LookRotation(inForward, Vector3.up);
        public static Quaternion LookRotation(Vector3 inForward, Vector3 inUp)
        {
            Vector3 fz = Vector3.Normalize(inForward);
            // A zero forward gives identity silently in this stub; Unity also returns identity but
            // logs that the look rotation viewing vector is zero.
            if (fz.sqrMagnitude == 0f) return identity;
            Vector3 rx = Vector3.Cross(inUp, fz);
            if (rx.sqrMagnitude < 1e-12f)
            {
                // up along forward: the shortest rotation from forward, as Unity does.
                Vector3 axis = Vector3.Cross(Vector3.forward, fz);
                if (axis.sqrMagnitude < 1e-12f) return fz.z > 0f ? identity : new Quaternion(0f, 1f, 0f, 0f);
                return AngleAxis(Vector3.Angle(Vector3.forward, fz), axis);
            }
            rx = Vector3.Normalize(rx);
            Vector3 uy = Vector3.Cross(fz, rx);
            return FromBasis(rx, uy, fz);
        }

        // Rotation whose matrix has the columns inX, inY, inZ (orthonormal).
        static Quaternion FromBasis(Vector3 inX, Vector3 inY, Vector3 inZ)
        {
            double m00 = inX.x, m10 = inX.y, m20 = inX.z, m01 = inY.x, m11 = inY.y, m21 = inY.z, m02 = inZ.x, m12 = inZ.y, m22 = inZ.z;
            double t = m00 + m11 + m22, s;
            Quaternion q;
            if (t > 0.0) { s = Math.Sqrt(t + 1.0) * 2.0; q = new Quaternion((float)((m21 - m12) / s), (float)((m02 - m20) / s), (float)((m10 - m01) / s), (float)(0.25 * s)); }
            else if (m00 > m11 && m00 > m22) { s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2.0; q = new Quaternion((float)(0.25 * s), (float)((m01 + m10) / s), (float)((m02 + m20) / s), (float)((m21 - m12) / s)); }
            else if (m11 > m22) { s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2.0; q = new Quaternion((float)((m01 + m10) / s), (float)(0.25 * s), (float)((m12 + m21) / s), (float)((m02 - m20) / s)); }
            else { s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2.0; q = new Quaternion((float)((m02 + m20) / s), (float)((m12 + m21) / s), (float)(0.25 * s), (float)((m10 - m01) / s)); }
            return Normalized(q);
        }

        static Quaternion Normalized(Quaternion inQ)
        {
            float m = (float)Math.Sqrt(Dot(inQ, inQ));
            return m < 1e-9f ? identity : new Quaternion(inQ.x / m, inQ.y / m, inQ.z / m, inQ.w / m);
        }

        // Both take the shorter way round, t clamped to 0..1.
        public static Quaternion Lerp(Quaternion inA, Quaternion inB, float inT)
        {
            float t = Mathf.Clamp01(inT), sb = Dot(inA, inB) < 0f ? -t : t, sa = 1f - t;
            return Normalized(new Quaternion(inA.x * sa + inB.x * sb, inA.y * sa + inB.y * sb, inA.z * sa + inB.z * sb, inA.w * sa + inB.w * sb));
        }

        public static Quaternion Slerp(Quaternion inA, Quaternion inB, float inT)
        {
            float t = Mathf.Clamp01(inT), d = Dot(inA, inB), sign = 1f;
            if (d < 0f) { d = -d; sign = -1f; }
            if (d > 0.9995f) return Lerp(inA, inB, t);
            double th = Math.Acos(Math.Min(d, 1f)), st = Math.Sin(th);
            float sa = (float)(Math.Sin((1.0 - t) * th) / st), sb = sign * (float)(Math.Sin(t * th) / st);
            return Normalized(new Quaternion(inA.x * sa + inB.x * sb, inA.y * sa + inB.y * sb, inA.z * sa + inB.z * sb, inA.w * sa + inB.w * sb));
        }

        public static Quaternion operator *(Quaternion inA, Quaternion inB) => new Quaternion(
            inA.w * inB.x + inA.x * inB.w + inA.y * inB.z - inA.z * inB.y,
            inA.w * inB.y + inA.y * inB.w + inA.z * inB.x - inA.x * inB.z,
            inA.w * inB.z + inA.z * inB.w + inA.x * inB.y - inA.y * inB.x,
            inA.w * inB.w - inA.x * inB.x - inA.y * inB.y - inA.z * inB.z);

        // v' = v + 2w (u x v) + 2 u x (u x v), u the vector part.
        public static Vector3 operator *(Quaternion inQ, Vector3 inV)
        {
            Vector3 u = new Vector3(inQ.x, inQ.y, inQ.z), t = 2f * Vector3.Cross(u, inV);
            return inV + inQ.w * t + Vector3.Cross(u, t);
        }

        public static bool operator ==(Quaternion inA, Quaternion inB) => Dot(inA, inB) > 0.999999f;
        public static bool operator !=(Quaternion inA, Quaternion inB) => !(inA == inB);

        public override bool Equals(object inO) => inO is Quaternion q && x.Equals(q.x) && y.Equals(q.y) && z.Equals(q.z) && w.Equals(q.w);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
    }

    public struct Matrix4x4
    {
        public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;

        public Matrix4x4(Vector4 inColumn0, Vector4 inColumn1, Vector4 inColumn2, Vector4 inColumn3)
        {
            m00 = inColumn0.x; m10 = inColumn0.y; m20 = inColumn0.z; m30 = inColumn0.w;
            m01 = inColumn1.x; m11 = inColumn1.y; m21 = inColumn1.z; m31 = inColumn1.w;
            m02 = inColumn2.x; m12 = inColumn2.y; m22 = inColumn2.z; m32 = inColumn2.w;
            m03 = inColumn3.x; m13 = inColumn3.y; m23 = inColumn3.z; m33 = inColumn3.w;
        }

        // The point as (x, y, z, 1), divided by the resulting w.
        public Vector3 MultiplyPoint(Vector3 inP)
        {
            float px = m00 * inP.x + m01 * inP.y + m02 * inP.z + m03;
            float py = m10 * inP.x + m11 * inP.y + m12 * inP.z + m13;
            float pz = m20 * inP.x + m21 * inP.y + m22 * inP.z + m23;
            float pw = 1f / (m30 * inP.x + m31 * inP.y + m32 * inP.z + m33);
            return new Vector3(px * pw, py * pw, pz * pw);
        }
    }
}
