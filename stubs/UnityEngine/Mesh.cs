// Stand-in for the Unity engine: meshes, mesh filters and renderers, materials and text assets (data only, no pixels).
namespace UnityEngine
{
    /// <summary>Vertex data is copied in and out as in Unity; bounds and RecalculateNormals are computed.</summary>
    public class Mesh : Object
    {
        Vector3[] mVertices = new Vector3[0], mNormals = new Vector3[0];
        Vector4[] mTangents = new Vector4[0];
        Vector2[] mUV = new Vector2[0];
        Color[] mColors = new Color[0];
        int[] mTriangles = new int[0];

        public Vector3[] vertices { get { return Copy(mVertices); } set { mVertices = Copy(value); } }
        public Vector3[] normals { get { return Copy(mNormals); } set { mNormals = Copy(value); } }
        public Vector4[] tangents { get { return Copy(mTangents); } set { mTangents = Copy(value); } }
        public Vector2[] uv { get { return Copy(mUV); } set { mUV = Copy(value); } }
        public Color[] colors { get { return Copy(mColors); } set { mColors = Copy(value); } }
        public int[] triangles { get { return Copy(mTriangles); } set { mTriangles = Copy(value); } }

        static T[] Copy<T>(T[] inArray) { return inArray == null ? new T[0] : (T[])inArray.Clone(); }

        public void Clear()
        {
            mVertices = new Vector3[0]; mNormals = new Vector3[0]; mTangents = new Vector4[0];
            mUV = new Vector2[0]; mColors = new Color[0]; mTriangles = new int[0];
        }

        /// <summary>Each vertex gets the normalised sum of the (area weighted) normals of its triangles.</summary>
        public void RecalculateNormals()
        {
            var aNormals = new Vector3[mVertices.Length];
            for (int i = 0; i + 2 < mTriangles.Length; i += 3)
            {
                int a = mTriangles[i], b = mTriangles[i + 1], c = mTriangles[i + 2];
                Vector3 aFace = Vector3.Cross(mVertices[b] - mVertices[a], mVertices[c] - mVertices[a]);
                aNormals[a] += aFace; aNormals[b] += aFace; aNormals[c] += aFace;
            }
            for (int i = 0; i < aNormals.Length; i++) aNormals[i] = aNormals[i].normalized;
            mNormals = aNormals;
        }

        /// <summary>Local bounds of the vertices.</summary>
        public Bounds bounds
        {
            get
            {
                if (mVertices.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
                Vector3 aMin = mVertices[0], aMax = mVertices[0];
                foreach (Vector3 v in mVertices) { aMin = Vector3.Min(aMin, v); aMax = Vector3.Max(aMax, v); }
                return new Bounds((aMin + aMax) * 0.5f, aMax - aMin);
            }
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Reading mesh hands back the shared mesh itself in this stub, unlike Unity, which
        /// duplicates a shared mesh on first read so that edits reach only this filter.
        /// </summary>
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class MeshRenderer : Component { }

    public class SkinnedMeshRenderer : Component
    {
        public Material material;
    }

    public class Material : Object { }

    public class TextAsset : Object
    {
        public TextAsset(string inText) { text = inText; }
        public string text { get; private set; }
    }
}
