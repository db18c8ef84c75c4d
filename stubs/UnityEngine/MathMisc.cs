// Stand-in for the Unity engine: Mathf, Color, Ray, Plane, Bounds, Random.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static float Abs(float inF) => Math.Abs(inF);
        public static float Sin(float inF) => (float)Math.Sin(inF);
        public static float Tan(float inF) => (float)Math.Tan(inF);
        public static float Sqrt(float inF) => (float)Math.Sqrt(inF);
        public static float Pow(float inF, float inP) => (float)Math.Pow(inF, inP);
        public static float Exp(float inP) => (float)Math.Exp(inP);
        public static float Atan2(float inY, float inX) => (float)Math.Atan2(inY, inX);
        public static float Min(float inA, float inB) => inA < inB ? inA : inB;
        public static float Max(float inA, float inB) => inA > inB ? inA : inB;
        public static int Max(int inA, int inB) => inA > inB ? inA : inB;
        public static float Clamp(float inV, float inMin, float inMax) => inV < inMin ? inMin : inV > inMax ? inMax : inV;
        public static int Clamp(int inV, int inMin, int inMax) => inV < inMin ? inMin : inV > inMax ? inMax : inV;
        public static float Clamp01(float inV) => Clamp(inV, 0f, 1f);
        public static float Lerp(float inA, float inB, float inT) => inA + (inB - inA) * Clamp01(inT);
        public static float Repeat(float inT, float inLength) => Clamp(inT - (float)Math.Floor(inT / inLength) * inLength, 0f, inLength);

        // The shortest difference between two angles in degrees (-180..180).
        public static float DeltaAngle(float inCurrent, float inTarget)
        {
            float d = Repeat(inTarget - inCurrent, 360f);
            return d > 180f ? d - 360f : d;
        }
        public static float LerpAngle(float inA, float inB, float inT) => inA + DeltaAngle(inA, inB) * Clamp01(inT);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float inR, float inG, float inB, float inA) { r = inR; g = inG; b = inB; a = inA; }
        public Color(float inR, float inG, float inB) : this(inR, inG, inB, 1f) {}

        public static Color black => new Color(0f, 0f, 0f);
        public static Color white => new Color(1f, 1f, 1f);
        public static Color red => new Color(1f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color blue => new Color(0f, 0f, 1f);
        public static Color cyan => new Color(0f, 1f, 1f);
        public static Color magenta => new Color(1f, 0f, 1f);
        public static Color grey => new Color(0.5f, 0.5f, 0.5f);

        public static Color Lerp(Color inA, Color inB, float inT)
        {
            float t = Mathf.Clamp01(inT);
            return new Color(inA.r + (inB.r - inA.r) * t, inA.g + (inB.g - inA.g) * t, inA.b + (inB.b - inA.b) * t, inA.a + (inB.a - inA.a) * t);
        }
    }

    public struct Ray
    {
        Vector3 mDirection;
        public Vector3 origin { get; set; }
        public Vector3 direction { get => mDirection; set => mDirection = value.normalized; }
        public Ray(Vector3 inOrigin, Vector3 inDirection) { origin = inOrigin; mDirection = inDirection.normalized; }
        public Vector3 GetPoint(float inDistance) => origin + mDirection * inDistance;
    }

    public struct Plane
    {
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        // Clockwise a, b, c (seen from the normal's side) as in Unity's left-handed space.
        public void Set3Points(Vector3 inA, Vector3 inB, Vector3 inC)
        {
            normal = Vector3.Normalize(Vector3.Cross(inB - inA, inC - inA));
            distance = -Vector3.Dot(normal, inA);
        }
    }

    public struct Bounds
    {
        Vector3 mCenter, mExtents;
        public Bounds(Vector3 inCenter, Vector3 inSize) { mCenter = inCenter; mExtents = inSize * 0.5f; }

        public Vector3 center { get => mCenter; set => mCenter = value; }
        public Vector3 extents { get => mExtents; set => mExtents = value; }
        public Vector3 size { get => mExtents * 2f; set => mExtents = value * 0.5f; }
        public Vector3 min => mCenter - mExtents;
        public Vector3 max => mCenter + mExtents;
    }

    public static class Random
    {
        static System.Random sRandom = new System.Random(0); // fixed seed until InitState: runs repeat

        /// <summary>
        /// Seeding makes runs repeatable, but through System.Random, so a given seed yields a
        /// different sequence from the one Unity's own generator yields for that seed.
        /// </summary>
        public static void InitState(int inSeed) => sRandom = new System.Random(inSeed);
        public static float value => sRandom.Next() / (float)(int.MaxValue - 1);
        public static float Range(float inMin, float inMax) => inMin + (inMax - inMin) * value;
        public static int Range(int inMin, int inMax) => inMax <= inMin ? inMin : sRandom.Next(inMin, inMax);
    }
}
