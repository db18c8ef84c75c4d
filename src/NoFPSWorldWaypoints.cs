/*
 * Holds a path of points stored in the object's local space and keeps world-space copies,
 * per-segment unit directions and per-segment lengths in step with the object's transform.
 * OnDrawGizmos drives the refresh: when the transform has moved or the derived arrays' lengths
 * disagree with mPoints, UpdateAllInfo rebuilds them and records the pose. Callers walk the path
 * with a Waypoint cursor; GetClosestWaypoint seeds it and GetNextWaypoint advances it by the end
 * behavior. With debug on, edit transforms and the path are drawn, and destroyed edit transforms
 * are pruned and the local points rebuilt.
 */
using UnityEngine;
using System.Collections.Generic;

public class NoFPSWorldWaypoints : MonoBehaviour {
    /// <summary>
    /// Cursor owned by the caller; mId indexes mWorldPoints and the sign of mTravelDir picks
    /// forward (positive) or backward stepping.
    /// </summary>
    public class Waypoint {
        public bool mIsAtEnd;
        public int mId;
        public Vector3 mPos;
        public int mTravelDir = 1;
    }

    /// <summary>
    /// kDefault means unset: as the component setting GetNextWaypoint treats it as kLoop, and as
    /// the override argument it defers to the component setting.
    /// </summary>
    public enum EndBehavior {
        kDefault,
        kLoop,
        kStop,
        kReverse,
    }

    //constants, debug.
    public bool mIsDebug;
    public EndBehavior mEndBehavior; 
    [HideInInspector]
    public bool mIsDirty;  //for editor use to save asset
    [HideInInspector]
    public bool mIsDebugAfterEdit;

    //variables
    [HideInInspector]
    public float[] mDistances = new float[0];

    [HideInInspector]
    public List<Transform> mEditPointTransforms = new List<Transform>();

    /// <summary>
    /// Pose captured by UpdateAllInfo; IsUpdateNeeded compares the live transform against it.
    /// </summary>
    private Quaternion mLastRot;
    private Vector3 mLastPos;

    //in local space.
    [HideInInspector]
    public Vector3[] mPoints = new Vector3[0];

    [HideInInspector]
    public Vector3[] mWorldPoints = new Vector3[0];

    /// <summary>
    /// Unit direction from each point to the next, the last wrapping to point 0.
    /// </summary>
    [HideInInspector]
    public Vector3[] mWorldForwards = new Vector3[0];

    /// <summary>
    /// Walks backward so RemoveAt does not skip the element that shifts into the removed slot. Only
    /// mPoints and mWorldPoints are rebuilt here; the resulting length mismatch with mWorldForwards
    /// and mDistances makes the next IsUpdateNeeded call rebuild those too.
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
            mWorldPoints = new Vector3[mEditPointTransforms.Count];
            for (int i = 0; i < mEditPointTransforms.Count; i++) {
                mPoints[i] = transform.InverseTransformPoint(mEditPointTransforms[i].position);
                mWorldPoints[i] = mEditPointTransforms[i].position;
            }
        }
    }

    /// <summary>
    /// Compares squared distances, which keep the same order as real distances without a square
    /// root. On a tie the lower index wins; with no points the cursor is left unchanged, and
    /// mTravelDir and mIsAtEnd are never touched.
    /// </summary>
    public void GetClosestWaypoint(ref Waypoint inWaypoint, Vector3 inPos) {
        float shortestDis = float.MaxValue;
        float dis;

        for (int i = 0; i < mWorldPoints.Length; i++) {
            dis = Vector3.SqrMagnitude(mWorldPoints[i] - inPos);
            if (dis < shortestDis) {
                shortestDis = dis;

                inWaypoint.mId = i;
                inWaypoint.mPos = mWorldPoints[i];
            }
        }
    }

    /// <summary>
    /// With 4 points and mId 3 moving forward, kLoop gives 0, kStop keeps 3 and sets mIsAtEnd,
    /// kReverse gives 2 and flips mTravelDir. Moving backward from 0, kLoop gives 3, kStop keeps 0,
    /// kReverse gives 1.
    /// </summary>
    public void GetNextWaypoint(ref Waypoint inWaypoint, EndBehavior inOverrideEndBehavior = EndBehavior.kDefault) {
        EndBehavior behavior;
        if (mEndBehavior == EndBehavior.kDefault) {
            behavior = EndBehavior.kLoop;
        } else {
            behavior = mEndBehavior;
        }

        if (inOverrideEndBehavior != EndBehavior.kDefault) {
            behavior = inOverrideEndBehavior;
        }

        // Cleared on every call so the flag only reports the latest step.
        inWaypoint.mIsAtEnd = false;

        if (inWaypoint.mTravelDir > 0) {
            inWaypoint.mId++;
            if (inWaypoint.mId >= mWorldPoints.Length) {
                switch (behavior) {
                    case EndBehavior.kLoop:
                        inWaypoint.mId = 0;
                        inWaypoint.mPos = mWorldPoints[0];
                        break;
                    case EndBehavior.kStop:
                        inWaypoint.mId = mWorldPoints.Length - 1;
                        inWaypoint.mIsAtEnd = true;
                        break;
                    case EndBehavior.kReverse:
                        inWaypoint.mId = mWorldPoints.Length - 2;
                        inWaypoint.mTravelDir *= -1;
                        break;
                }
            }
        } else {
            inWaypoint.mId--;
            if (inWaypoint.mId < 0) {
                switch (behavior) {
                    case EndBehavior.kLoop:
                        inWaypoint.mId = mWorldPoints.Length - 1;
                        break;
                    case EndBehavior.kStop:
                        inWaypoint.mId = 0;
                        inWaypoint.mIsAtEnd = true;
                        break;
                    case EndBehavior.kReverse:
                        inWaypoint.mId = 1;
                        inWaypoint.mTravelDir *= -1;
                        break;
                }
            }
        }

        // Read after the index is settled, so every branch leaves mPos matching mId.
        inWaypoint.mPos = mWorldPoints[inWaypoint.mId];
    }

    /// <summary>
    /// True when the object moved or rotated, or any derived array's length differs from mPoints.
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
        if (mWorldForwards.Length != mPoints.Length) {
            return true;
        }
        if (mDistances.Length != mPoints.Length) {
            return true;
        }

        return false;
    }

    void OnDrawGizmos() {
        if (mPoints == null) {
            return;
        }

        // Gizmo drawing doubles as the refresh hook and runs even when debug drawing is off.
        if (IsUpdateNeeded()) {
            UpdateAllInfo();
            mIsDirty = true;
        }

        if (!mIsDebug) {
            return;
        }

        if (mEditPointTransforms != null) {
            EditPointChangeCheck();

            Gizmos.color = Color.magenta;
            for (int i = 0; i < mEditPointTransforms.Count; i++) {
                Gizmos.DrawSphere(mEditPointTransforms[i].position, 0.25f);
                if (i < mEditPointTransforms.Count - 1) {
                    Gizmos.DrawLine(mEditPointTransforms[i].position, mEditPointTransforms[i + 1].position);
                }
                // The closing line back to the first edit transform is drawn whatever the end
                // behavior.
                if (i == mEditPointTransforms.Count - 1) {
                    Gizmos.DrawLine(mEditPointTransforms[i].position, mEditPointTransforms[0].position);
                }
            }
        }

        Color pt0Color = new Color(0, 0, 0);
        Color ptNormalColor = new Color(0, 0, 0, 0.25f);
        // Point 0 is drawn opaque to mark the start; the others are translucent.
        for (int i = 0; i < mWorldPoints.Length; i++) {
            if (i == 0) {
                Gizmos.color = pt0Color;
            } else {
                Gizmos.color = ptNormalColor;
            }
            Gizmos.DrawSphere(mWorldPoints[i], 0.25f);
        }

        Gizmos.color = Color.white;
        Vector3 p2;
        for (int i = 0; i < mWorldPoints.Length; i++) {
            if (i == mWorldPoints.Length - 1) {
                p2 = mWorldPoints[0];
            } else {
                p2 = mWorldPoints[i + 1];
            }

            // For kReverse and kStop the wrap-around segment from the last point to point 0 is not
            // drawn; kReverse instead draws a short arrow on the last real segment, which needs a
            // previous point.
            if (i == mWorldPoints.Length - 1) {
                if (mEndBehavior == EndBehavior.kReverse || mEndBehavior == EndBehavior.kStop) {
                    if (mEndBehavior == EndBehavior.kReverse && mWorldPoints.Length > 1) {
                        NoDebug.DrawArrow(Vector3.Lerp(mWorldPoints[i], mWorldPoints[i - 1], 0.25f), mWorldPoints[i], Vector3.up, 0.5f, Gizmos.color, false);
                    }
                    continue;
                }
            }

            Gizmos.DrawLine(mWorldPoints[i], p2);
            NoDebug.DrawArrow(Vector3.Lerp(mWorldPoints[i], p2, 0.5f), mWorldPoints[i], Vector3.up, 0.5f, Gizmos.color, false);
        }
    }

    /// <summary>
    /// Forwards and distances read mWorldPoints, so they must follow UpdateWorldPoints; recording
    /// the pose last keeps IsUpdateNeeded from firing again on an unchanged transform.
    /// </summary>
    public void UpdateAllInfo() {
        UpdateWorldPoints();
        UpdateWorldForwards();
        UpdateDistances();

        mLastPos = this.transform.position;
        mLastRot = this.transform.rotation;
    }

    /// <summary>
    /// For points (0,0,0), (3,0,0), (3,4,0) the result is 3, 4 and 5, the last closing back to the
    /// start.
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

    private void UpdateWorldPoints() {
        if (mWorldPoints == null || mWorldPoints.Length != mPoints.Length) {
            mWorldPoints = new Vector3[mPoints.Length];
        }

        for (int i = 0; i < mPoints.Length; i++) {
            mWorldPoints[i] = this.transform.TransformPoint(mPoints[i]);
        }
    }

    /// <summary>
    /// Two coincident points give a zero vector, since Vector3.Normalize returns zero for near-zero
    /// input.
    /// </summary>
    private void UpdateWorldForwards() {
        if (mWorldForwards.Length != mWorldPoints.Length) {
            mWorldForwards = new Vector3[mWorldPoints.Length];
        }

        for (int i = 0; i < mWorldPoints.Length; i++) {
            if (i == mWorldPoints.Length - 1) {
                mWorldForwards[i] = Vector3.Normalize(mWorldPoints[0] - mWorldPoints[i]);
            } else {
                mWorldForwards[i] = Vector3.Normalize(mWorldPoints[i + 1] - mWorldPoints[i]);
            }
        }
    }
}
