/*
 * Builds a flat grid mesh on the XZ plane at y = 0, with mColums by mRows vertices spaced mSize
 * apart, either through Create or on Awake or Start. InitMesh lays out the vertices row-major with
 * row 0 at the far z edge, fills triangles with the chosen diagonal and winding, and sets UVs
 * through SetUVScale. It then assigns tangents, colors and recalculated normals. mIsBuilt keeps
 * the mesh from being built twice, and the verts and uvs setters push edited arrays straight into
 * the mesh afterwards.
 */
using UnityEngine;

public class NoMeshPlane : MonoBehaviour
{
    public bool mIsClockwise = true;

    public bool mIsBuildOnAwake = false;

    public int mColums;

    /// <summary>
    /// Set by InitMesh so that Awake or Start skip building when Create has already built the mesh.
    /// </summary>
    private bool mIsBuilt = false;

    private Color[] mColors;

    public int mRows;

    public float mSize = 1.0f;

    public TriangleDir mDir;

    private MeshFilter mMeshFilter;

    private Mesh mMesh;

    private Vector2[] mUVs;

    private Vector3[] mVerts;

    public Mesh mesh
    {
        get { return mMesh; }
    }

    public MeshFilter meshFilter
    {
        get { return mMeshFilter; }
    }

    public MeshRenderer meshRenderer
    {
        get { return GetComponent<MeshRenderer>(); }
    }

    /// <summary>
    /// 객체만 반환 한다 inQuadSize 로 생성하니 주의...
    /// </summary>
    public static NoMeshPlane Create(string inName, int inColumns, int inRows, float inQuadSize,
        TriangleDir inTriangleDir, bool inIsClockwise = true)
    {
        // AddComponent runs Awake right away, and with mIsBuildOnAwake false it does nothing.
        // InitMesh below then sets mIsBuilt, so Start later skips the build.
        var gameObject = new GameObject(inName);
        NoMeshPlane meshPlane = gameObject.AddComponent<NoMeshPlane>();
		
        meshPlane.mIsClockwise = inIsClockwise;
        meshPlane.mColums = inColumns;
        meshPlane.mRows = inRows;
        meshPlane.mSize = inQuadSize;
        meshPlane.mDir = inTriangleDir;
        meshPlane.InitMesh();
        meshPlane.gameObject.name = inName;
        return meshPlane;
    }

    public Vector2[] uvs
    {
        get { return mUVs; }
        // Needs InitMesh to have run, since it writes to mMesh.
        set
        {
            mUVs = value;
            mMesh.uv = value;
        }
    }

    public Vector3[] verts
    {
        get { return mVerts; }
        set
        {
            mVerts = value;
            mMesh.vertices = mVerts;
        }
    }

    // Use this for initialization
    private void Awake()
    {
        // Builds in Awake or in Start depending on mIsBuildOnAwake, and only once either way.
        if (mIsBuildOnAwake)
		    {
			    if (!mIsBuilt)
				    {
		       InitMesh();
				}
		    }
    }

    private void Start()
    {
	    if (!mIsBuildOnAwake)
		    {
		        if (!mIsBuilt)
			        {
			            InitMesh();
				    }
		    }
    }

    public float GetColumnX(int inColumnIndex)
    {
        // Reads the x of the vertex in row 0 from mVerts, so edits made through verts are
        // reflected.
        return mVerts[GetVertIndex(0, inColumnIndex, mColums)].x;
    }

    public static int GetVertIndex(int inRow, int inColumn, int inColumnCount)
    {
        return inRow*inColumnCount + inColumn;
    }

    private void InitMesh()
    {
        mIsBuilt = true;
	    if (gameObject.GetComponent<MeshRenderer>() == null)
		    {
			    gameObject.AddComponent<MeshRenderer>();
			}
        if (gameObject.GetComponent<MeshFilter>() == null)
        {
            mMeshFilter = gameObject.AddComponent<MeshFilter>();
        }
        else
        {
            mMeshFilter = gameObject.GetComponent<MeshFilter>();
        }
        // Each call creates a fresh Mesh and assigns it through MeshFilter.mesh.
        mMesh = new Mesh();
        mMeshFilter.mesh = mMesh;

        // Fewer than two columns or rows would leave no quads, so both are raised to 2.
        if (mColums < 2) mColums = 2;
        if (mRows < 2) mRows = 2;

        var verts = new Vector3[mRows*mColums];


        for (var rowIndex = 0; rowIndex < mRows; rowIndex++)
        {
            for (var columIndex = 0; columIndex < mColums; columIndex++)
            {
                // Row 0 sits at z = (mRows-1)*mSize, and each later row steps toward z = 0. For
                // example, 2 rows, 3 columns and size 1 give row 0 at z 1 with x 0, 1 and 2, and
                // row 1 at z 0.
                verts[rowIndex*mColums + columIndex] = new Vector3(columIndex*mSize, 0, (mRows - rowIndex - 1)*mSize);
            }
        }
        mMesh.vertices = verts;
        mVerts = verts;
        var triangles = new int[(mColums - 1)*(mRows - 1)*6];
        var bottomleft = 0;
        var bottomright = 0;
        var topleft = 0;
        var topright = 0;
        var idx = 0;

        for (var rowIndex = 0; rowIndex < mRows - 1; rowIndex++)
        {
            for (var columIndex = 0; columIndex < mColums - 1; columIndex++)
            {
                bottomleft = rowIndex*mColums + columIndex;
                bottomright = bottomleft + 1;

                topleft = (rowIndex + 1)*mColums + columIndex;
                topright = topleft + 1;

				// The clockwise branch winds each triangle clockwise when seen from +Y, so the
				// quads face up under Unity's clockwise-front rule; the other branch reverses each
				// triangle. kLeftRight splits along bottomright-topleft, and kRightLeft along
				// bottomleft-topright.
				if(mIsClockwise) 
				{
					switch (mDir)
					{
						case TriangleDir.kLeftRight:
							triangles[idx] = bottomleft;
							triangles[idx + 1] = bottomright;
							triangles[idx + 2] = topleft;

							triangles[idx + 3] = topleft;
							triangles[idx + 4] = bottomright;
							triangles[idx + 5] = topright;
							break;
						case TriangleDir.kRightLeft:
							triangles[idx] = bottomleft;
							triangles[idx + 1] = bottomright;
							triangles[idx + 2] = topright;

							triangles[idx + 3] = topright;
							triangles[idx + 4] = topleft;
							triangles[idx + 5] = bottomleft;
							break;
					}
				}
				else
				{
					switch (mDir)
					{
					case TriangleDir.kLeftRight:
						triangles[idx] = topleft;
						triangles[idx + 1] = bottomright;
						triangles[idx + 2] = bottomleft;
						
						triangles[idx + 3] = topright;
						triangles[idx + 4] = bottomright;
						triangles[idx + 5] = topleft;
						break;
					case TriangleDir.kRightLeft:
						triangles[idx] = bottomleft;
						triangles[idx + 1] = topright;
						triangles[idx + 2] = bottomright;
						
						triangles[idx + 3] = bottomleft;
						triangles[idx + 4] = topleft;
						triangles[idx + 5] = topright;
						break;
					}
				}

                idx += 6;
            }
        }

        mMesh.triangles = triangles;

        // The default scale puts U from 0 to mColums-1 and V from 1 down to 2-mRows, one UV unit
        // per quad; SetUVScaleOneToOne maps the grid onto 0..1 instead.
        SetUVScale(1.0f, 1.0f);

        var nomals = new Vector3[mColums*mRows];
        for (var i = 0; i < nomals.Length; i++)
            nomals[i] = new Vector3(0, 1, 0);

        mColors = new Color[mVerts.Length];
        for (var i = 0; i < mColors.Length; i++)
            mColors[i] = Color.black;

        var tangents = new Vector4[mRows*mColums];
        for (int i = 0; i < tangents.Length;i++ )
		    tangents[i] = new Vector4(1.0f,0.0f,0.0f,1.0f);
		
        mMesh.tangents = tangents;
        mMesh.colors = mColors;

        mMesh.normals = nomals;
        // RecalculateNormals replaces the up normals just assigned with normals derived from the
        // triangles.
        mMesh.RecalculateNormals();
    }

    public void SetUVScaleOneToOne()
    {
        // Divides by the quad counts, so with 3 columns U steps by 0.5 to give 0, 0.5 and 1; row 0
        // gets V 1 and the last row V 0.
        SetUVScale(1.0f / (mColums-1), 1.0f / (mRows-1));
    }

    public void SetUVScale(float inUScale, float inVScale)
    {
        var idx = 0;
        var uvs = new Vector2[mRows*mColums];

        for (var rowIndex = 0; rowIndex < mRows; rowIndex++)
        {
            for (var columIndex = 0; columIndex < mColums; columIndex++)
            {
                idx = GetVertIndex(rowIndex, columIndex, mColums);

                // V counts down from 1 because row 0 is the far edge of the grid.
                uvs[idx] = new Vector2(columIndex*inUScale, 1.0f - rowIndex*inVScale);
            }
        }
        mMesh.uv = uvs;

        mUVs = uvs;
    }

    public enum TriangleDir
    {
        kLeftRight,
        kRightLeft
    }
}
