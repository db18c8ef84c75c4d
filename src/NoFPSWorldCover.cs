/*
 * Models a piece of cover as a closed outline of points kept in the object's local space, and
 * works out which of its edges are shielded from a danger direction. UpdateAllInfo turns the local
 * points into world points and derives, for each edge i (point i to point i+1, the last edge
 * wrapping to point 0), a direction, a horizontal normal and a length. IsUpdateNeeded reports when
 * those caches are stale. Edge safety is tested against the other edges of the same outline, and
 * GetClosestSafeEdge and GetNextEdge fill an EdgeInfo with a segment held back from the chosen
 * edge. The static GetNextCover picks among several covers toward a goal, while OnDrawGizmos keeps
 * the caches current in the editor and draws them.
 */
using UnityEngine;
using System.Collections.Generic;

public class NoFPSWorldCover : MonoBehaviour {
    /// <summary>
    /// Result filled by GetClosestSafeEdge and GetNextEdge. Only GetNextEdge sets mIsSafe. The
    /// offset positions are the edge pulled in by the radius at both ends and pushed out by the
    /// radius along the normal.
    /// </summary>
    public struct EdgeInfo {
        public bool mIsFound;
        public bool mIsSafe;
        public float mDis;
        public int mIndex;
        public Vector3 mClosestSafePoint;
        public Vector3 mForward;
        public Vector3 mEndPos;
        public Vector3 mNormal;
        public Vector3 mOffsetStartPos;
        public Vector3 mOffsetEndPos;
        public Vector3 mStartPos;
    }

    /// <summary>
    /// Shared by every instance and cleared at the start of each GetNextCover call; its entries
    /// line up by index with inCovers.
    /// </summary>
    private static List<float> sRayDistances;

    //constants, debug.
    public bool mIsDebug;
    [HideInInspector]
    public bool mIsDirty; //for editor use to save asset
    [HideInInspector]
    public bool mIsDebugAfterEdit;

    //variables
    [HideInInspector]
    public float[] mDistances = new float[0];

    /// <summary>
    /// Safety per edge from the last UpdateAllIsSafes call. Only EditPointChangeCheck resizes it,
    /// and UpdateAllIsSafes needs it to have at least as many entries as mWorldPoints.
    /// </summary>
    [HideInInspector]
    public bool[] mIsSafes = new bool[0];

    /// <summary>
    /// Scene handles whose positions are copied into mPoints by EditPointChangeCheck when one of
    /// them is destroyed.
    /// </summary>
    [HideInInspector]
    public List<Transform> mEditPointTransforms = new List<Transform>();

    /// <summary>
    /// Angle in degrees, turned about the up axis from forward to give the debug danger direction.
    /// </summary>
    [Range(0, 360)]
    public float mDebugDangerAngle;
    private float mLastDebugDangerAngle;

    /// <summary>
    /// Transform snapshot taken by UpdateAllInfo and compared by IsUpdateNeeded.
    /// </summary>
    private Quaternion mLastRot;
    private Vector3 mLastPos;
    /// <summary>
    /// Normalized direction recorded by GetClosestSafeEdge; the gizmos keep drawing it until the
    /// slider angle changes.
    /// </summary>
    private Vector3 mLastDangerDir;
    
    //in local space.
    [HideInInspector]
    public Vector3[] mPoints = new Vector3[0];

    [HideInInspector]
    public Vector3[] mWorldPoints = new Vector3[0];

    /// <summary>
    /// Example: an edge running along +X gets normal +Z, since it is the edge direction crossed
    /// with up, so the side the normal faces depends on the winding order of the points.
    /// </summary>
    [HideInInspector]
    public Vector3[] mWorldNormals = new Vector3[0];

    [HideInInspector]
    public Vector3[] mWorldForwards = new Vector3[0];

    /// <summary>
    /// True while the gizmos use the slider angle; set to false once a runtime query records a
    /// direction.
    /// </summary>
    private bool mIsDrawDebugDangerAngle = true;

    /// <summary>
    /// Walks backward so RemoveAt does not skip entries. Only when a handle was removed does it
    /// rebuild mPoints, mWorldPoints and mIsSafes, marking every edge safe. Normals, forwards and
    /// distances keep their old length, so IsUpdateNeeded sees the mismatch and the next gizmo pass
    /// rebuilds them.
    /// </summary>
    private void EditPointChangeCheck() {
        bool isChange = false;

        for (int i = mEditPointTransforms.Count - 1; i >= 0; i--) {
            if (mEditPointTransforms[i] == null) {
                isChange = true;
                mEditPointTransforms.RemoveAt(i);
            }
        }

        if (isChange) {
            mPoints = new Vector3[mEditPointTransforms.Count];
            mIsSafes = new bool[mEditPointTransforms.Count];
            mWorldPoints = new Vector3[mEditPointTransforms.Count];
            for (int i = 0; i < mEditPointTransforms.Count; i++) {
                mPoints[i] = transform.InverseTransformPoint(mEditPointTransforms[i].position);
                mWorldPoints[i] = mEditPointTransforms[i].position;
                mIsSafes[i] = true;
            }
        }
    }

    public void GetClosestSafeEdge(Vector3 inDangerDir, Vector3 inPos, ref EdgeInfo inEdgeInfo, float inRadius = 0.5f) {
        // Refreshes every edge's safety first and records the direction for the gizmos.
        UpdateAllIsSafes(inDangerDir, inRadius, true);

        float dis, shortestDis = float.MaxValue;
        int id = -1;

        for (int i = 0; i < mIsSafes.Length; i++) {
            if (mIsSafes[i]) {
                if (i == mIsSafes.Length - 1) {
                    // Compares squared distances to the edge midpoints, which gives the same order
                    // as true distances.
                    dis = Vector3.SqrMagnitude(Vector3.Lerp(mWorldPoints[i], mWorldPoints[0], 0.5f) - inPos);
                } else {
                    dis = Vector3.SqrMagnitude(Vector3.Lerp(mWorldPoints[i], mWorldPoints[i + 1], 0.5f) - inPos);
                }

                if (dis < shortestDis) {
                    shortestDis = dis;
                    id = i;
                }
            }
        }

        // When no edge is safe, only mIsFound is cleared and the other fields keep their previous
        // values.
        if (id != -1) {
            inEdgeInfo.mIndex = id;
            inEdgeInfo.mIsFound = true;
            inEdgeInfo.mStartPos = mWorldPoints[id];
            if (id == mWorldPoints.Length - 1) {
                inEdgeInfo.mEndPos = mWorldPoints[0];
            } else {
                inEdgeInfo.mEndPos = mWorldPoints[id + 1];
            }
            inEdgeInfo.mForward = mWorldForwards[id];
            inEdgeInfo.mNormal = mWorldNormals[id];
            // Example: for an edge of length 3 and radius 0.5, the offset segment runs from 0.5 to
            // 2.5 along the edge, 0.5 out along the normal.
            inEdgeInfo.mOffsetStartPos = inEdgeInfo.mStartPos + (inEdgeInfo.mForward * inRadius) + (mWorldNormals[id] * inRadius);
            inEdgeInfo.mOffsetEndPos = inEdgeInfo.mStartPos + (inEdgeInfo.mForward * (mDistances[id] - inRadius)) + (mWorldNormals[id] * inRadius);

            //if safe zone small, set closest pt at middle.
            if (mDistances[id] <= inRadius * 2) {
                // Example: for an edge of length 0.8 and radius 0.5, the test is 0.8 <= 1. The
                // inset ends would cross (0.5 and 0.3), so the midpoint pushed out by the radius
                // is used instead.
                inEdgeInfo.mClosestSafePoint = Vector3.Lerp(inEdgeInfo.mStartPos, inEdgeInfo.mEndPos, 0.5f);
                inEdgeInfo.mClosestSafePoint += (mWorldNormals[id] * inRadius);
            } else {
                // Otherwise the point on the offset segment nearest to inPos, taken from
                // NoUtil.GetClosestPointOnLine.
                inEdgeInfo.mClosestSafePoint = NoUtil.GetClosestPointOnLine(inEdgeInfo.mOffsetStartPos, inEdgeInfo.mOffsetEndPos, inPos);
            }

        } else {
            inEdgeInfo.mIsFound = false;
        }        
    }

    //check whether edge at index is safe from danger or not
    private bool GetIsEdgeSafe(int inIndex, Vector3 inDangerDir, float inRadius) {
        Vector3 p1 = mWorldPoints[inIndex];
        Vector3 p2;

        if (inIndex == mWorldPoints.Length - 1) {
            p2 = mWorldPoints[0];
        } else {
            p2 = mWorldPoints[inIndex + 1];
        }

        // The test point is the edge midpoint pushed out by the radius along the edge normal.
        Vector3 point = Vector3.Lerp(p1, p2, 0.5f) + (mWorldNormals[inIndex] * inRadius);

        // The segment is 1000 units long only for a unit direction. UpdateAllIsSafes normalizes
        // the direction, but GetNextEdge passes it on as given.
        Vector3 dangerPoint = point + (inDangerDir * 1000f);

        // The edge counts as safe as soon as any other edge of the outline crosses the segment
        // toward the danger. With a single point there are no other edges, so the result is false.
        for (int i = 0; i < mWorldPoints.Length; i++) {
            if (i != inIndex) {
                if (i == mWorldPoints.Length - 1) {
                    if (NoUtil.GetIsLinesIntersect(point, dangerPoint, mWorldPoints[i], mWorldPoints[0])) {
                        return true;
                    }
                } else {
                    if (NoUtil.GetIsLinesIntersect(point, dangerPoint, mWorldPoints[i], mWorldPoints[i + 1])) {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    public void GetNextEdge(Vector3 inDangerDir, int inDir, Vector3 inPos, ref EdgeInfo inCurrentEdgeInfo, float inRadius = 0.5f) {
        // The compound assignment advances mIndex and copies the result into id.
        int id = inCurrentEdgeInfo.mIndex += inDir;

        // Example with 4 points: index 3 + 1 gives 4 and wraps to 0, and 0 - 1 wraps to 3. A step
        // that lands more than one past either end also becomes 0 or the last index, not a modulo.
        if (id >= mWorldPoints.Length) {
            id = 0;
        } else if (id < 0) {
            id = mWorldPoints.Length - 1;
        }

        inCurrentEdgeInfo.mIndex = id;

        inCurrentEdgeInfo.mIsFound = true;
        // Tests only this edge, leaving mIsSafes and mLastDangerDir untouched, and fills the info
        // whether or not the edge is safe.
        inCurrentEdgeInfo.mIsSafe = GetIsEdgeSafe(id, inDangerDir, inRadius);
        inCurrentEdgeInfo.mStartPos = mWorldPoints[id];

        if (id == mWorldPoints.Length - 1) {
            inCurrentEdgeInfo.mEndPos = mWorldPoints[0];
        } else {
            inCurrentEdgeInfo.mEndPos = mWorldPoints[id + 1];
        }

        inCurrentEdgeInfo.mForward = mWorldForwards[id];
        inCurrentEdgeInfo.mNormal = mWorldNormals[id];
        inCurrentEdgeInfo.mOffsetStartPos = inCurrentEdgeInfo.mStartPos + (inCurrentEdgeInfo.mForward * inRadius) + (mWorldNormals[id] * inRadius);
        inCurrentEdgeInfo.mOffsetEndPos = inCurrentEdgeInfo.mStartPos + (inCurrentEdgeInfo.mForward * (mDistances[id] - inRadius)) + (mWorldNormals[id] * inRadius);

        //if safe zone small, set closest pt at middle.
        if (mDistances[id] <= inRadius * 2) {
            inCurrentEdgeInfo.mClosestSafePoint = Vector3.Lerp(inCurrentEdgeInfo.mStartPos, inCurrentEdgeInfo.mEndPos, 0.5f);
            inCurrentEdgeInfo.mClosestSafePoint += (mWorldNormals[id] * inRadius);
        } else {
            inCurrentEdgeInfo.mClosestSafePoint = NoUtil.GetClosestPointOnLine(inCurrentEdgeInfo.mOffsetStartPos, inCurrentEdgeInfo.mOffsetEndPos, inPos);
        }
    }

    public static NoFPSWorldCover GetNextCover(List<NoFPSWorldCover> inCovers, Vector3 inCurrentPos, Vector3 inGoalPos, float inMaxDisFromPath, List<int> inExcludeIds = null) {
        float dist, dist2;
        // Every distance here is squared.
        float goalDis = Vector3.SqrMagnitude(inGoalPos - inCurrentPos);
        float distInUse = float.MaxValue;
        int idInUse = -1;

        if (sRayDistances == null) {
            sRayDistances = new List<float>();
        } else {
            sRayDistances.Clear();
        }

        Ray r = new Ray(inCurrentPos, Vector3.Normalize(inGoalPos - inCurrentPos));
        // The limit is squared before it is compared with the values from NoUtil.GetDistanceToRay.
        inMaxDisFromPath *= inMaxDisFromPath;
        for (int i = 0; i < inCovers.Count; i++) {
            // Excluded covers get float.MaxValue so they fail the path test while keeping the list
            // aligned with inCovers.
            if (inExcludeIds != null && inExcludeIds.Contains(inCovers[i].GetInstanceID())) {
                sRayDistances.Add(float.MaxValue);
            } else {
                sRayDistances.Add(NoUtil.GetDistanceToRay(r, inCovers[i].transform.position, true));
            }
        }
        
        for (int i = 0; i < sRayDistances.Count; i++) {
            if (sRayDistances[i] < inMaxDisFromPath) {
                dist = Vector3.SqrMagnitude(inCovers[i].transform.position - inCurrentPos);
                dist2 = Vector3.SqrMagnitude(inGoalPos - inCovers[i].transform.position);

                // Keeps the cover nearest the current position among those nearer the goal than
                // the current position is. Example: with the start at x = 0 and the goal at x =
                // 10, a cover at x = -2 gives 144 against 100 and is rejected.
                if (dist < distInUse && dist2 < goalDis) {
                        idInUse = i;
                        distInUse = dist;
                }
            }
        }

        // Returns null when no cover passes both tests.
        if (idInUse == -1) {
            return null;
        }
        return inCovers[idInUse];
    }

    /// <summary>
    /// Compares the transform's position and rotation with the last snapshot, then checks that each
    /// cache has as many entries as mPoints.
    /// </summary>
    public bool IsUpdateNeeded() {
        if (mLastPos != this.transform.position) {
            return true;
        }
        if (mLastRot != this.transform.rotation) {
            return true;
        }
        if (mWorldPoints.Length != mPoints.Length) {
            return true;
        }
        if (mWorldNormals.Length != mPoints.Length) {
            return true;
        }
        if (mWorldForwards.Length != mPoints.Length) {
            return true;
        }
        if (mDistances.Length != mPoints.Length) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs in the editor. Apart from drawing, it keeps the caches current and flags them through
    /// mIsDirty.
    /// </summary>
    void OnDrawGizmos() {
        if (mPoints == null) {
            return;
        }

        if (IsUpdateNeeded()) {
            UpdateAllInfo();
            mIsDirty = true;
        }

        if (!mIsDebug) {
            return;
        }

        // Moving the slider switches the drawing back from a recorded runtime direction to the
        // slider angle.
        if (mDebugDangerAngle != mLastDebugDangerAngle) {
            mIsDrawDebugDangerAngle = true;
        }

        Vector3 dir;
        if (mIsDrawDebugDangerAngle) {
            dir = NoUtil.RotateVector(mDebugDangerAngle, Vector3.forward, Vector3.up);
            mLastDebugDangerAngle = mDebugDangerAngle;
        } else {
            dir = mLastDangerDir;
        }

        NoDebug.DrawArrow(transform.position + dir, transform.position, Vector3.up, 0.2f, Color.red, false);

        // Uses a radius of 0.5, the same default as the runtime queries, and records nothing.
        UpdateAllIsSafes(dir, 0.5f);

        if (mEditPointTransforms != null) {
            EditPointChangeCheck();

            Gizmos.color = Color.magenta;
            for (int i = 0; i < mEditPointTransforms.Count; i++) {
                Gizmos.DrawSphere(mEditPointTransforms[i].position, 0.05f);
                if (i < mEditPointTransforms.Count - 1) {
                    Gizmos.DrawLine(mEditPointTransforms[i].position, mEditPointTransforms[i + 1].position);
                }
                if (i == mEditPointTransforms.Count - 1) {
                    Gizmos.DrawLine(mEditPointTransforms[i].position, mEditPointTransforms[0].position);
                }
            }
        }

        Gizmos.color = Color.white;
        for (int i = 0; i < mWorldPoints.Length; i++) {
            Gizmos.DrawWireSphere(mWorldPoints[i], 0.01f);
        }

        Vector3 p2;
        for (int i = 0; i < mWorldPoints.Length; i++) {
            if (i == mWorldPoints.Length - 1) {
                p2 = mWorldPoints[0];
            } else {
                p2 = mWorldPoints[i + 1];
            }

            // Safe edges are drawn white and unsafe edges red.
            if (mIsSafes[i]) {
                Gizmos.color = Color.white;
                Gizmos.DrawLine(mWorldPoints[i], p2);
            } else {
                Gizmos.color = Color.red;
                Gizmos.DrawLine(mWorldPoints[i], p2);
            }
        }

        Gizmos.color = Color.cyan;
        for (int i = 0; i < mWorldPoints.Length; i++) {
            if (i == mWorldPoints.Length - 1) {
                Gizmos.DrawRay(Vector3.Lerp(mWorldPoints[i], mWorldPoints[0], 0.5f), mWorldNormals[i] * 0.1f);
            } else {
                Gizmos.DrawRay(Vector3.Lerp(mWorldPoints[i], mWorldPoints[i + 1], 0.5f), mWorldNormals[i] * 0.1f);
            }
        }
    }

    /// <summary>
    /// World points have to come first because normals, forwards and distances all read them; the
    /// snapshot is taken last.
    /// </summary>
    public void UpdateAllInfo() {
        UpdateWorldPoints();
        UpdateWorldNormals();
        UpdateWorldForwards();
        UpdateDistances();

        mLastPos = this.transform.position;
        mLastRot = this.transform.rotation;
    }

    /// <summary>
    /// Example: points (0,0,0) and (3,0,4) give an edge length of 5.
    /// </summary>
    private void UpdateDistances() {
        if (mDistances.Length != mWorldPoints.Length) {
            mDistances = new float[mWorldPoints.Length];
        }

        for (int i = 0; i < mWorldPoints.Length; i++) {
            if (i == mWorldPoints.Length - 1) {
                mDistances[i] = Vector3.Distance(mWorldPoints[0], mWorldPoints[i]);
            } else {
                mDistances[i] = Vector3.Distance(mWorldPoints[i + 1], mWorldPoints[i]);
            }
        }
    }

    private void UpdateAllIsSafes(Vector3 inDangerDir, float inRadius, bool inIsRecordLastDangerDir = false) {
        // Normalized so the segment in GetIsEdgeSafe is exactly 1000 units long.
        inDangerDir = inDangerDir.normalized;

        if (inIsRecordLastDangerDir) {
            mLastDangerDir = inDangerDir;
            mIsDrawDebugDangerAngle = false;
        }

        for (int i = 0; i < mWorldPoints.Length; i++) {
            mIsSafes[i] = GetIsEdgeSafe(i, inDangerDir, inRadius);
        }
    }

    private void UpdateWorldPoints() {
        // Reallocates only when the count changes, then transforms each local point with the full
        // transform, scale included.
        if (mWorldPoints == null || mWorldPoints.Length != mPoints.Length) {
            mWorldPoints = new Vector3[mPoints.Length];
        }

        for (int i = 0; i < mPoints.Length; i++) {
            mWorldPoints[i] = this.transform.TransformPoint(mPoints[i]);
        }
    }

    private void UpdateWorldNormals() {
        if (mWorldNormals.Length != mWorldPoints.Length) {
            mWorldNormals = new Vector3[mWorldPoints.Length];
        }

        for (int i = 0; i < mWorldPoints.Length; i++) {
            if (i == mWorldPoints.Length - 1) {
                // Two identical consecutive points give a zero direction, since Vector3.Normalize
                // returns zero for a near-zero vector, so the normal is zero too.
                mWorldNormals[i] = Vector3.Cross(Vector3.Normalize(mWorldPoints[0] - mWorldPoints[i]), Vector3.up);
            } else {
                mWorldNormals[i] = Vector3.Cross(Vector3.Normalize(mWorldPoints[i + 1] - mWorldPoints[i]), Vector3.up);
            }
        }
    }

    private void UpdateWorldForwards() {
        if (mWorldForwards.Length != mWorldPoints.Length) {
            mWorldForwards = new Vector3[mWorldPoints.Length];
        }

        for (int i = 0; i < mWorldPoints.Length; i++) {
            if (i == mWorldPoints.Length - 1) {
                // Unit direction from each point toward the next; GetClosestSafeEdge and
                // GetNextEdge scale it by the radius and the edge length.
                mWorldForwards[i] = Vector3.Normalize(mWorldPoints[0] - mWorldPoints[i]);
            } else {
                mWorldForwards[i] = Vector3.Normalize(mWorldPoints[i + 1] - mWorldPoints[i]);
            }
        }
    }
}
