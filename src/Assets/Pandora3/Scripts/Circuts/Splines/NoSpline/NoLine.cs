/*
 * Turns a NoSpline's points into a polyline. Each consecutive pair of spline points forms one
 * segment, sampled by NoSplineUtil with the start point's mLineSteps, and the samples are joined
 * with each shared end kept once. Rotations follow the same segment walk. Both are recomputed on
 * every read, so they reflect the spline points' current transforms.
 */
using System.Collections.Generic;
using UnityEngine;


// The spline's line: each segment in the mLineSteps of its start point, worked out from the spline when read
[System.Serializable]
public class NoLine
{
    #region Priv Vars

    NoSpline mSpline; // handed over by NoSpline.line

    #endregion //Priv Vars

    #region Functions

    /// <summary>
    /// Four control points of segment inIndex: start root, the start's outgoing handle, the end's
    /// incoming handle, end root. inIndex must be below the point count minus one.
    /// </summary>
    Vector3[] GetHandles(int inIndex)
    {
        NoSplinePoint p0 = mSpline.points[inIndex];
        NoSplinePoint p1 = mSpline.points[inIndex + 1];
        return new Vector3[] { p0.mRoot.position, p0.mHandle1.position, p1.mHandle0.position, p1.mRoot.position };
    }

    int GetSteps(int inIndex)
    {
        return Mathf.Max(mSpline.points[inIndex].mLineSteps, 2); // a segment needs its two ends
    }

    #endregion //Functions

    #region Accessors

    public NoSpline spline
    {
        set { mSpline = value; }
    }

    public Vector3[] points
    {
        get
        {
            List<Vector3> result = new List<Vector3>();
            int count = mSpline.points.Count;

            // Fewer than two spline points give no segment and an empty array.
            for (int i = 0; i < count - 1; ++i)
            {
                result.AddRange(NoSplineUtil.GetPoints(GetHandles(i), GetSteps(i)));
                if (i < count - 2) { result.RemoveAt(result.Count - 1); } // the next segment starts there
            }

            return result.ToArray();
        }
    }

    public Quaternion[] rotations
    {
        get
        {
            List<Quaternion> result = new List<Quaternion>();
            List<NoSplinePoint> splinePoints = mSpline.points;
            int count = splinePoints.Count;

            for (int i = 0; i < count - 1; ++i)
            {
                // Neighbour rotations outside the segment are clamped at the ends: with four
                // points, segment 0 uses points 0, 0, 1, 2 and segment 2 uses 1, 2, 3, 3.
                Quaternion q0 = splinePoints[(i > 0) ? i - 1 : 0].mRoot.rotation; // as NoSplineUtil.GetPointsAndRotations
                Quaternion q1 = splinePoints[(i < count - 2) ? i + 2 : count - 1].mRoot.rotation;
                result.AddRange(NoSplineUtil.GetRotations(GetHandles(i), GetSteps(i), q0, splinePoints[i].mRoot.rotation, splinePoints[i + 1].mRoot.rotation, q1));
                if (i < count - 2) { result.RemoveAt(result.Count - 1); }
            }

            return result.ToArray();
        }
    }

    #endregion //Accessors
}
