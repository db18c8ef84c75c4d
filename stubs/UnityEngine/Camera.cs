// Stand-in for the Unity engine: the camera's projection, recorded drawing (Graphics, Gizmos) and GUILayout (no pixels).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A camera at its transform looking along its forward; screen pixels from (0,0) bottom-left
    /// to (Screen.width, Screen.height); a screen point's z is the distance along the view direction. The view
    /// rectangle at distance z has the half-height z * tan(fieldOfView / 2), or orthographicSize when orthographic.</summary>
    public class Camera : Behaviour
    {
        static List<Camera> sCameras = new List<Camera>();

        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, orthographicSize = 5f;
        public bool orthographic;

        static Camera() { Engine.sReset += () => sCameras.Clear(); }

        public Camera() { sCameras.Add(this); }

        /// <summary>The first live enabled camera.</summary>
        public static Camera main
        {
            get
            {
                sCameras.RemoveAll(c => c == null);
                foreach (Camera c in sCameras)
                    if (c.isLive && c.enabled) return c;
                return null;
            }
        }

        public float aspect { get { return (float)Screen.width / Screen.height; } }

        float HalfHeight(float inZ) { return orthographic ? orthographicSize : inZ * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }

        public Vector3 WorldToScreenPoint(Vector3 inPosition)
        {
            Vector3 aView = Quaternion.Inverse(transform.rotation) * (inPosition - transform.position);
            float aHalfH = HalfHeight(aView.z), aHalfW = aHalfH * aspect;
            return new Vector3((aView.x / aHalfW + 1f) * 0.5f * Screen.width, (aView.y / aHalfH + 1f) * 0.5f * Screen.height, aView.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 inPosition)
        {
            float aHalfH = HalfHeight(inPosition.z), aHalfW = aHalfH * aspect;
            var aView = new Vector3((inPosition.x / Screen.width * 2f - 1f) * aHalfW, (inPosition.y / Screen.height * 2f - 1f) * aHalfH, inPosition.z);
            return transform.position + transform.rotation * aView;
        }
    }

    /// <summary>DrawMesh records each draw; drawn holds the draws of the current frame (cleared as a frame begins).</summary>
    public static class Graphics
    {
        public struct Drawn
        {
            public Mesh mesh; public Vector3 position; public Quaternion rotation; public Material material; public int layer; public Camera camera;
        }

        public static readonly List<Drawn> drawn = new List<Drawn>();

        static Graphics()
        {
            Engine.sUpdate += () => drawn.Clear();
            Engine.sReset += () => drawn.Clear();
        }

        public static void DrawMesh(Mesh inMesh, Vector3 inPosition, Quaternion inRotation, Material inMaterial, int inLayer, Camera inCamera)
        {
            drawn.Add(new Drawn { mesh = inMesh, position = inPosition, rotation = inRotation, material = inMaterial, layer = inLayer, camera = inCamera });
        }
    }

    /// <summary>Each draw is recorded in drawn with the colour of the moment (kept until Engine.Reset or the host clears it).
    /// shape: "Line"/"Ray" from..to, "Sphere"/"WireSphere" centre from and radius, "WireCube" centre from and size to.</summary>
    public static class Gizmos
    {
        public struct Drawn
        {
            public string shape; public Vector3 from, to; public float radius; public Color color;
        }

        public static readonly List<Drawn> drawn = new List<Drawn>();
        public static Color color = Color.white;

        static Gizmos() { Engine.sReset += () => { drawn.Clear(); color = Color.white; }; }

        static void Add(string inShape, Vector3 inFrom, Vector3 inTo, float inRadius)
        {
            drawn.Add(new Drawn { shape = inShape, from = inFrom, to = inTo, radius = inRadius, color = color });
        }

        public static void DrawLine(Vector3 inFrom, Vector3 inTo) { Add("Line", inFrom, inTo, 0f); }
        public static void DrawRay(Vector3 inFrom, Vector3 inDirection) { Add("Ray", inFrom, inFrom + inDirection, 0f); }
        public static void DrawSphere(Vector3 inCenter, float inRadius) { Add("Sphere", inCenter, inCenter, inRadius); }
        public static void DrawWireSphere(Vector3 inCenter, float inRadius) { Add("WireSphere", inCenter, inCenter, inRadius); }
        public static void DrawWireCube(Vector3 inCenter, Vector3 inSize) { Add("WireCube", inCenter, inSize, 0f); }
    }

    public sealed class GUILayoutOption { internal GUILayoutOption() { } }

    /// <summary>Nothing is shown, so no button is ever clicked.</summary>
    public static class GUILayout
    {
        public static void Box(string inText, params GUILayoutOption[] inOptions) { }
        public static bool Button(string inText, params GUILayoutOption[] inOptions) { return false; }
        public static GUILayoutOption Width(float inWidth) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float inHeight) { return new GUILayoutOption(); }
    }
}
