/*
 * Builds a grid mesh swept between two rail splines, with a profile spline stretched across them,
 * in the editor or from the context menu. Build takes per-row rail points and rotations and
 * per-column profile points, either from each spline's sampled line or by resampling to mRows by
 * mColums. It places each vertex by blending the profile set on the outside rail with the profile
 * set on the inside rail. It then writes triangles, averaged face normals, distance-based UVs and
 * black colors into the MeshFilter's shared mesh. OnValidate and spline changes set mIsRebuild,
 * which OnDrawGizmos consumes to rebuild.
 */
using UnityEngine;

public class NoMeshBirail : MonoBehaviour
{
    public NoSpline mInsideSpline;
    public NoSpline mOutsideSpline;
    public NoSpline mProfileSpline;

    /// <summary>
    /// Pending-rebuild flag, set by OnValidate or by changed splines and cleared by OnDrawGizmos
    /// before it calls Build.
    /// </summary>
    private bool mIsRebuild;

    /// <summary>
    /// Row count along the rails and column count across the profile, used for kUserDefined;
    /// OnValidate keeps both at 3 or more.
    /// </summary>
    public int mRows = 3;
    public int mColums = 3;

    public string mSavePath = "Assets/";

    /// <summary>
    /// Selects whether rows and columns come from the splines' sampled line points or from mRows
    /// and mColums.
    /// </summary>
    public Type mType;

    [ContextMenu("Build")]
    private void Build()
    {
        if (mInsideSpline == null || mOutsideSpline == null || mProfileSpline == null) return;
        // && binds tighter than ||, so this returns when the rails have different control-point
        // counts, or when both have fewer than two.
        if (mInsideSpline.points.Count != mOutsideSpline.points.Count ||
            mInsideSpline.points.Count < 2 && mOutsideSpline.points.Count < 2)
		    {
            return;
		    }
        if (mType == Type.kLinePoints)
        {
            // Rows pair inside and outside samples by index, so the two sampled lines must have
            // the same length.
            if (mInsideSpline.line.points.Length != mOutsideSpline.line.points.Length) return;
        }

        var canRevOrder = false;
        var rowCount = 0;
        var columCount = 0;

        var rots = new Quaternion[0];
        var rots1 = new Quaternion[0];
        var rots2 = new Quaternion[0];
        Vector3[] points = null;
        Vector3[] points1 = null;
        Vector3[] points2 = null;

        var triangleDir = TriangleDir.kRightLeft;

        switch (mType)
        {
            case Type.kLinePoints:
                {
                    rowCount = mInsideSpline.line.points.Length;
                    columCount = mProfileSpline.line.points.Length;

                    points = mProfileSpline.line.points;
                    rots = mProfileSpline.line.rotations;

                    points1 = mOutsideSpline.line.points;
                    points2 = mInsideSpline.line.points;

                    rots1 = mOutsideSpline.line.rotations;
                    rots2 = mInsideSpline.line.rotations;
                    break;
                }
            case Type.kUserDefined:
                {
                    rowCount = mRows;
                    columCount = mColums;

                    NoSplineUtil.GetPointsAndRotations(mProfileSpline, columCount, out points, out rots);
                    GetUserDefinedRailPointsAndRotations(out points1, out points2, out rots1, out rots2);
                    break;
                }
        }

        // offset moves the profile so its last point lands on the profile transform's position,
        // and offset1 does the same for its first point. GetPos uses offset for the inside rail
        // and offset1 for the outside rail.
        var offset = mProfileSpline.transform.position - points[points.Length - 1];
        var offset1 = mProfileSpline.transform.position - points[0];

        // Creates the renderer, filter and mesh only when they are missing, so repeated rebuilds
        // overwrite one shared mesh.
        if (gameObject.GetComponent<MeshRenderer>() == null)
        gameObject.AddComponent<MeshRenderer>();
        var filter = GetComponent<MeshFilter>();
        if (filter == null)
        filter = gameObject.AddComponent<MeshFilter>();
        if (filter.sharedMesh == null)
        filter.sharedMesh = new Mesh();
        var mesh = filter.sharedMesh;

        // Vertices are stored row-major as index = row*columCount + column; for example, row 2,
        // column 1 of a 3-column grid is index 7.
        var vertices = new Vector3[rowCount*columCount];

        for (var rowIndex = 0; rowIndex < rowCount; rowIndex++)
        {
            for (var columIndex = 0; columIndex < columCount; columIndex++)
            {
                vertices[rowIndex*columCount + columIndex] = GetPos(points2[rowIndex], points1[rowIndex],
                    rots2[rowIndex], rots1[rowIndex], points[columIndex]*1 + offset, points[columIndex]*1 + offset1,
                    columIndex, columCount);
            }
        }

        // Each quad between adjacent rows and columns gives two triangles, or six indices; a 3 by
        // 3 grid has 4 quads and 24 indices.
        var triangles = new int[(columCount - 1)*(rowCount - 1)*6];
        var bottomleft = 0;
        var bottomright = 0;
        var topleft = 0;
        var topright = 0;
        var idx = 0;

        for (var rowIndex = 0; rowIndex < rowCount - 1; rowIndex++)
        {
            for (var columIndex = 0; columIndex < columCount - 1; columIndex ++)
            {
                bottomleft = rowIndex*columCount + columIndex;
                bottomright = bottomleft + 1;

                topleft = (rowIndex + 1)*columCount + columIndex;
                topright = topleft + 1;

                // With canRevOrder false and triangleDir kRightLeft as set above, the kRightLeft
                // case of the else branch is the one that runs.
                if (canRevOrder)
                {
                    switch (triangleDir)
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
                    switch (triangleDir)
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

        // Each vertex normal is the normalized sum of the plane normals of every triangle that
        // uses the vertex, found by scanning the whole index list for each vertex.
        // Plane.Set3Points takes its normal from the triangle's winding.
        var nomals = new Vector3[columCount*rowCount];
        var n = Vector3.zero;
        var plane = new Plane();
        for (var i = 0; i < nomals.Length; i++)
        {
            n = Vector3.zero;
            for (var j = 0; j < triangles.Length; j += 3)
            {
                if (triangles[j] == i || triangles[j + 1] == i || triangles[j + 2] == i)
                {
                    plane.Set3Points(vertices[triangles[j]], vertices[triangles[j + 1]], vertices[triangles[j + 2]]);
                    n += plane.normal;
                }
            }

            nomals[i] = n.normalized;
        }
        var uvs = new Vector2[rowCount*columCount];
        // dists holds cumulative distance along the outside rail samples and drives the V
        // coordinate. For example, samples 2 and 3 units apart give 0, 2 and 5, so the rows get V
        // 0, 0.4 and 1.
        var dists = new float[points1.Length];
        for (var i = 1; i < points1.Length; i++)
        {
            dists[i] = dists[i - 1] + Vector3.Distance(points1[i], points1[i - 1]);
        }

        for (var rowIndex = 0; rowIndex < rowCount; rowIndex++)
        {
            for (var columIndex = 0; columIndex < columCount; columIndex++)
            {
                // U runs from 0 to 1 across the profile columns, for example 0, 0.5 and 1 for
                // three columns.
                uvs[rowIndex*columCount + columIndex] = new Vector2(1.0f*columIndex/(columCount - 1),
                    dists[rowIndex]/dists[dists.Length - 1]);
            }
        }

        var colors = new Color[vertices.Length];
        for (var i = 0; i < colors.Length; i++)
            colors[i] = Color.black;

        // Clear runs before the new arrays go in, so old triangles cannot reference vertices
        // beyond the new count; vertices are set before triangles for the same reason.
        mesh.Clear();
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.normals = nomals;
        mesh.uv = uvs;
        mesh.colors = colors;
    }

    /// <summary>
    /// Places the profile point on each rail using that rail's rotation, then blends the two with t
    /// = index/(count-1). Column 0 therefore sits on the outside rail and the last column on the
    /// inside rail; with 3 columns, the middle one sits halfway.
    /// </summary>
    private Vector3 GetPos(Vector3 inInsidePoint, Vector3 inOutsidePoint, Quaternion inInsideRotation,
        Quaternion inOutsideRotation, Vector3 inInsideProfilePoint, Vector3 inOutsideProfilePoint, int inProfileIndex,
        int inProfileCount)
    {
        var v0 = inInsidePoint + inInsideRotation*inInsideProfilePoint;
        var v1 = inOutsidePoint + inOutsideRotation*inOutsideProfilePoint;

        var t = (float) inProfileIndex/(inProfileCount - 1);

        return Vector3.Lerp(v1, v0, t);
    }

    /// <summary>
    /// Resamples both rails to mRows points, spaced evenly by the mean of the two rails'
    /// per-control-point distances. Each rail is evaluated on the same segment with the same local
    /// parameter, so every row joins matching spots on the two rails.
    /// </summary>
    private void GetUserDefinedRailPointsAndRotations(out Vector3[] outOutsidePoints, out Vector3[] outInsidePoints,
        out Quaternion[] outOutsideRotations, out Quaternion[] outInsideRotations)
    {
        var currentDistance = 0.0f;
        var distIntervals = 0.0f;
        var localT = 0.0f;
        float[] travelledDistance;
        float[] outisePointsDists;
        float[] insidePointsDists;
        int point0Index = 0, point1Index = 0;


        outOutsideRotations = new Quaternion[mRows];
        outInsideRotations = new Quaternion[mRows];
        outOutsidePoints = new Vector3[mRows];
        outInsidePoints = new Vector3[mRows];

        NoSplineUtil.GetSplinePointDistances(mOutsideSpline, out outisePointsDists);
        NoSplineUtil.GetSplinePointDistances(mInsideSpline, out insidePointsDists);

        travelledDistance = new float[mOutsideSpline.points.Count];

        for (var i = 0; i < travelledDistance.Length; i++)
        {
            // Both distance arrays are indexed by control point, and the last averaged entry
            // serves as the total length; Build has already checked that both rails have the same
            // count.
            travelledDistance[i] = (outisePointsDists[i] + insidePointsDists[i])*0.5f;
        }

        // With mRows 3 and a total of 10, rows are placed at distances 0, 5 and 10.
        distIntervals = travelledDistance[travelledDistance.Length - 1]/(mRows - 1);

        for (var rowIndex = 0; rowIndex < mRows; rowIndex++)
        {
            currentDistance = rowIndex*distIntervals;

            // Finds the first segment whose end distance reaches currentDistance and maps the
            // distance linearly into it. With distances 0, 4 and 10 and a currentDistance of 5,
            // the segment is 1 and localT is (5-4)/6, about 0.17.
            for (var i = 1; i < travelledDistance.Length; i++)
            {
                if (currentDistance <= travelledDistance[i])
                {
                    point0Index = i - 1;
                    point1Index = i;

                    localT = (currentDistance - travelledDistance[i - 1])/(travelledDistance[i] - travelledDistance[i - 1]);

                    break;
                }
            }

            var point0 = mInsideSpline.points[point0Index];
            var point1 = mInsideSpline.points[point1Index];
            // These are the cubic Bezier control points for the segment: the start root, its
            // outgoing handle, the next point's incoming handle and the next root.
            var points = new[] {point0.mRoot.position, point0.mHandle1.position, point1.mHandle0.position, point1.mRoot.position};

            outInsidePoints[rowIndex] = NoSplineUtil.GetPoint(points, localT);
            // The rotation along the curve at localT uses an up vector that
            // NoSplineUtil.GetCatmullUp gives for the same segment.
            outInsideRotations[rowIndex] = NoSplineUtil.GetRotation(points, localT, NoSplineUtil.GetCatmullUp(mInsideSpline, point0Index, localT));

            point0 = mOutsideSpline.points[point0Index];
            point1 = mOutsideSpline.points[point1Index];
            points = new[] { point0.mRoot.position, point0.mHandle1.position, point1.mHandle0.position, point1.mRoot.position };

            outOutsidePoints[rowIndex] = NoSplineUtil.GetPoint(points, localT);
            outOutsideRotations[rowIndex] = NoSplineUtil.GetRotation(points, localT, NoSplineUtil.GetCatmullUp(mOutsideSpline, point0Index, localT)); 
        }
    }

    private void OnDrawGizmos()
    {
        // Spline changes trigger rebuilds only outside play mode, but a pending flag from
        // OnValidate still triggers one during play.
        if (!Application.isPlaying)
        {
            if (mInsideSpline != null && mOutsideSpline != null && mProfileSpline != null)
            {
                if (mInsideSpline.isChanged) mIsRebuild = true;
                if (mOutsideSpline.isChanged) mIsRebuild = true;
                if (mProfileSpline.isChanged) mIsRebuild = true;
            }

            
        }

        if (mIsRebuild)
	      {
            mIsRebuild = false;
            Build();
	      }
    }

    /// <summary>
    /// Any inspector change flags a rebuild and clamps rows and columns to at least 3.
    /// </summary>
    private void OnValidate()
    {
        mIsRebuild = true;
        if (mRows < 3) mRows = 3;
        if (mColums < 3) mColums = 3;
    }

    public enum Type
    {
        kLinePoints,
        kUserDefined
    }

    /// <summary>
    /// kLeftRight splits each quad along bottomright-topleft, and kRightLeft along
    /// bottomleft-topright.
    /// </summary>
    private enum TriangleDir
    {
        kLeftRight,
        kRightLeft
    }
}
