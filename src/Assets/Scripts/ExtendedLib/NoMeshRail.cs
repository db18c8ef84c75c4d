/*
 * Sweeps a profile spline along a path spline into a grid mesh on the MeshFilter's shared mesh. It
 * rebuilds on every gizmo draw in the editor when not playing, or from the context menu. Rows come
 * from path samples and columns from profile samples, taken either from each spline's sampled line
 * or by resampling to mRows and mColums. Each vertex is the profile point rotated by the path
 * row's rotation and added to the path point; triangles, averaged face normals, path-distance UVs
 * and black colors follow.
 */
using UnityEngine;

public class NoMeshRail : MonoBehaviour
{
    public NoSpline mPathSpline;
    public NoSpline mProfileSpline;

    public int mRows = 3;
    public int mColums = 3;

    public string mSavePath = "Assets/";

    public Type mType;

    private void OnDrawGizmos()
    {
        // Clamps before each build so that kUserDefined has at least 3 rows and 3 columns.
        if (mRows < 3) mRows = 3;
        if (mColums < 3) mColums = 3;

        // Rebuilds on every gizmo draw in edit mode, without checking for changes.
        if (Application.isEditor && !Application.isPlaying) Build();
    }

    [ContextMenu("Build")]
    private void Build()
    {
        if (mPathSpline == null || mProfileSpline == null) return;

        var canRevOrder = false;
        var rowCount = 0;
        var columCount = 0;

        var rots = new Quaternion[0];
        var rots1 = new Quaternion[0];
        Vector3[] points = null;
        Vector3[] points1 = null;

        var triangleDir = TriangleDir.kRightLeft;

        switch (mType)
        {
            case Type.kLinePoints:
                {
                    // Rows follow the path's sampled points and columns follow the profile's.
                    rowCount = mPathSpline.line.points.Length;
                    columCount = mProfileSpline.line.points.Length;

                    points = mProfileSpline.line.points;
                    rots = mProfileSpline.line.rotations;

                    points1 = mPathSpline.line.points;
                    rots1 = mPathSpline.line.rotations;
                    break;
                }
            case Type.kUserDefined:
                {
                    rowCount = mRows;
                    columCount = mColums;

                    // Resamples each spline to the requested count of points and rotations.
                    NoSplineUtil.GetPointsAndRotations(mProfileSpline, columCount, out points, out rots);
                    NoSplineUtil.GetPointsAndRotations(mPathSpline, rowCount, out points1, out rots1);
                    break;
                }
        }


        // Creates the renderer, filter and mesh only when they are missing, so rebuilds overwrite
        // the same shared mesh.
        if (gameObject.GetComponent<MeshRenderer>() == null)
        gameObject.AddComponent<MeshRenderer>();
        var filter = GetComponent<MeshFilter>();
        if (filter == null)
        filter = gameObject.AddComponent<MeshFilter>();
        if (filter.sharedMesh == null)
        filter.sharedMesh = new Mesh();
        var mesh = filter.sharedMesh;

        // Vertices are stored row-major as index = row*columCount + column.
        var vertices = new Vector3[rowCount*columCount];

        for (var rowIndex = 0; rowIndex < rowCount; rowIndex++)
        {
            for (var columIndex = 0; columIndex < columCount; columIndex++)
            {
                vertices[rowIndex*columCount + columIndex] = GetPos(points1[rowIndex], rots1[rowIndex], points[columIndex]*1);
            }
        }

        // Each quad gives two triangles; 4 rows and 3 columns make 3*2 quads and 36 indices.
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

                // canRevOrder and triangleDir are fixed above, so the kRightLeft case of the else
                // branch builds every quad, split along bottomleft-topright.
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

        // Each vertex normal is the normalized sum of the plane normals of all triangles
        // containing the vertex, found by scanning the full index list.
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
        var uvs = new Vector2[rowCount * columCount];
        // dists holds cumulative distance along the path samples, and V = dists[row] / total.
        // Samples at 0, 3 and 4 units along the path give V 0, 0.75 and 1.
        var dists = new float[points1.Length];
        for (var i = 1; i < points1.Length; i++)
        {
            dists[i] = dists[i - 1] + Vector3.Distance(points1[i], points1[i - 1]);
        }

        for (var rowIndex = 0; rowIndex < rowCount; rowIndex++)
        {
            for (var columIndex = 0; columIndex < columCount; columIndex ++)
            {
                // U spreads the columns evenly from 0 to 1.
                uvs[rowIndex*columCount + columIndex] = new Vector2(1.0f*columIndex/(columCount - 1),
                    dists[rowIndex]/dists[dists.Length - 1]);
            }
        }

        var colors = new Color[vertices.Length];
        for (var i = 0; i < colors.Length; i++)
            colors[i] = Color.black;

        // Clearing first lets the new vertex array be shorter than the old triangle indices would
        // allow.
        mesh.Clear();
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.normals = nomals;
        mesh.uv = uvs;
        mesh.colors = colors;
    }

    /// <summary>
    /// Rotating the profile point by the path rotation orients the cross-section along the path
    /// before it is moved to the path point.
    /// </summary>
    private Vector3 GetPos(Vector3 inPathPoint, Quaternion inPathRotation, Vector3 inProfilePoint)
    {
        return inPathPoint + inPathRotation*inProfilePoint;
    }

    public enum Type
    {
        kLinePoints,
        kUserDefined
    }

    /// <summary>
    /// kLeftRight splits quads along bottomright-topleft, and kRightLeft along bottomleft-topright.
    /// </summary>
    private enum TriangleDir
    {
        kLeftRight,
        kRightLeft
    }
}
