/*
 * Samples cubic Bezier segments between NoSpline points. Each segment runs from one point's root,
 * through its mHandle1 and the next point's mHandle0, to the next root. GetPoint and GetTangent
 * evaluate a segment, and GetRotations pairs the tangent with an up vector Catmull-Rom blended
 * from neighbouring root rotations. GetPointsAndRotations chains all segments into one dense
 * polyline and resamples it at even arc-length steps. GetSplinePointDistances gives the cumulative
 * length at each spline point.
 */
using UnityEngine;
using System.Collections.Generic;

public class NoSplineUtil {

    /// <summary>
    /// Catmull-Rom with tension 0.5, written as a cubic in inT: t = 0 gives inPoint1 and t = 1
    /// gives inPoint2, while inPoint0 and inPoint3 only shape the curve between them.
    /// </summary>
    public static Vector2 GetCatmullRom(float inT, Vector2 inPoint0, Vector2 inPoint1, Vector2 inPoint2, Vector2 inPoint3) { 

        Vector2 v0 = 0.5f * (2f * inPoint1);
        Vector2 v1 = 0.5f * (inPoint2 - inPoint0);
        Vector2 v2 = 0.5f * (2f * inPoint0 - 5f * inPoint1 + 4f * inPoint2 - inPoint3);
        Vector2 v3 = 0.5f * (-inPoint0 + 3f * inPoint1 - 3f * inPoint2 + inPoint3);
        Vector2 v4 = v0 + v1 * inT + v2 * inT * inT + v3 * inT * inT * inT;

        return v4;
    }

    public static Vector3 GetCatmullRom(float inT, Vector3 inPoint0, Vector3 inPoint1, Vector3 inPoint2, Vector3 inPoint3) {

        Vector3 v0 = 0.5f * (2f * inPoint1);
        Vector3 v1 = 0.5f * (inPoint2 - inPoint0);
        Vector3 v2 = 0.5f * (2f * inPoint0 - 5f * inPoint1 + 4f * inPoint2 - inPoint3);
        Vector3 v3 = 0.5f * (-inPoint0 + 3f * inPoint1 - 3f * inPoint2 + inPoint3);
        Vector3 v4 = v0 + v1 * inT + v2 * inT * inT + v3 * inT * inT * inT;

        return v4;
    }

    /// <summary>
    /// Blends the up vectors of the root rotations around inStartPointIndex; the result is not
    /// normalized.
    /// </summary>
    public static Vector3 GetCatmullUp(NoSpline inSpline, int inStartPointIndex, float inT) {

        // A start at or past the last point moves back to the start of the last segment; with 4
        // points, index 3 becomes 2.
        if (inStartPointIndex >= inSpline.points.Count - 1) { // adjust for loop
            inStartPointIndex = (inSpline.points.Count - 2);
        }

        // Neighbours are clamped into the list, so at the ends a point repeats: with 4 points and
        // index 0 the indices are 0, 0, 1, 2.
        int p0 = Mathf.Clamp(inStartPointIndex - 1, 0, inSpline.points.Count - 1);
        int p1 = inStartPointIndex;
        int p2 = Mathf.Clamp(inStartPointIndex + 1, 0, inSpline.points.Count - 1);
        int p3 = Mathf.Clamp(inStartPointIndex + 2, 0, inSpline.points.Count - 1);

        return NoSplineUtil.GetCatmullRom(inT, inSpline.points[p0].mRoot.rotation * Vector3.up, inSpline.points[p1].mRoot.rotation * Vector3.up, inSpline.points[p2].mRoot.rotation * Vector3.up, inSpline.points[p3].mRoot.rotation * Vector3.up);
    }

    /// <summary>
    /// Keeps the part of inUp that is perpendicular to the tangent: the first cross product gives a
    /// side vector, and the second turns it back into an up direction. If inUp is parallel to the
    /// tangent, the result is a zero vector.
    /// </summary>
    public static Vector3 GetNormal(Vector3[] inHandlePositions, float inT, Vector3 inUp) {

        Vector3 tangent = GetTangent(inHandlePositions, inT);
        Vector3 r = Vector3.Cross(inUp, tangent).normalized;
        Vector3 result = Vector3.Cross(tangent, r).normalized;
        return result;

    }

    /// <summary>
    /// Cubic Bezier with Bernstein weights (1-t)^3, 3(1-t)^2 t, 3(1-t) t^2 and t^3 over the four
    /// handle positions.
    /// </summary>
    public static Vector3 GetPoint(Vector3[] inHandlePositions, float inT) {
        
        float v0 = (1f - inT); 
        float v1 = v0 * v0;
        float v2 = inT * inT;

        Vector3 result = inHandlePositions[0] * (v1 * v0) + inHandlePositions[1] * (3f * v1 * inT) + inHandlePositions[2] * (3f * v0 * v2) + inHandlePositions[3] * (v2 * inT);

        return result;
    }

    /// <summary>
    /// Evenly spaced in t with both ends included: inSteps = 5 gives t = 0, 0.25, 0.5, 0.75 and 1,
    /// which are not even steps in length.
    /// </summary>
    public static Vector3[] GetPoints(Vector3[] inHandlePositions, int inSteps) {

        Vector3[] points = new Vector3[inSteps];
        float tInc = 1f / (inSteps - 1);

        for (int i = 0; i < inSteps; ++i) { // could be an expensive process

            points[i] = GetPoint(inHandlePositions, i*tInc);

        }

        return points;

    }

    /// <summary>
    /// Builds a dense polyline with an index-aligned rotation list, then picks inSteps outputs
    /// evenly spaced by length, lerping between neighbouring samples. With fewer than two spline
    /// points nothing is sampled, and the out arrays keep their default values.
    /// </summary>
    public static void GetPointsAndRotations(NoSpline inSpline, int inSteps, out Vector3[] outPoints, out Quaternion[] outRotations, int inSplineResolution = 50) {

        if (inSteps < 3) {
            inSteps = 3;
        }

        float tInc = 1f / (inSteps-1);

        float totalDistance = 0f;
        
        int p0 = 0;
        int p1 = 0;

        List<float> distances = new List<float>();
        List<NoSplinePoint> splinePoints = inSpline.points;
        List<Quaternion> segmentRotations = new List<Quaternion>();
        List<Quaternion> rotations = new List<Quaternion>();


        List<Vector3> segmentPoints = new List<Vector3>();
        List<Vector3> points = new List<Vector3>();

        outPoints = new Vector3[inSteps];
        outRotations = new Quaternion[inSteps];

        NoSplinePoint splinePoint0;
        NoSplinePoint splinePoint1;
        Quaternion q0;
        Quaternion q1;

        for (int i = 0; i < splinePoints.Count - 1; ++i) {

            splinePoint0 = splinePoints[i];
            splinePoint1 = splinePoints[i + 1];

            segmentPoints.Clear();
            
            segmentPoints.AddRange(GetPoints(new Vector3[] { splinePoint0.mRoot.position, splinePoint0.mHandle1.position, splinePoint1.mHandle0.position, splinePoint1.mRoot.position }, inSplineResolution));

            
            // A segment's last sample equals the next segment's first, so it is dropped except on
            // the final segment: 3 points at resolution 50 give 49 + 50 = 99 samples.
            if (i < splinePoints.Count - 2) {
                segmentPoints.RemoveAt(segmentPoints.Count - 1);
            }

            points.AddRange(segmentPoints);   

        }

        for (int i = 0; i < splinePoints.Count - 1; ++i) {

            splinePoint0 = splinePoints[i];
            splinePoint1 = splinePoints[i + 1];

            segmentRotations.Clear();
            
            // The previous point and the point after next, clamped at the ends, supply the outer
            // up vectors for the Catmull-Rom blend of this segment.
            p0 = (i>0)?i-1:0; // start from previous point unless first
            q0 = splinePoints[p0].mRoot.rotation;

            p1 = (i < splinePoints.Count - 2)?i+2:splinePoints.Count-1; // end from after next all unless second last
            q1 = splinePoints[p1].mRoot.rotation;

            segmentRotations.AddRange(GetRotations(new Vector3[] { 
                splinePoint0.mRoot.position, 
                splinePoint0.mHandle1.position, 
                splinePoint1.mHandle0.position, 
                splinePoint1.mRoot.position 
            }, inSplineResolution, q0, splinePoint0.mRoot.rotation, splinePoint1.mRoot.rotation, q1));

            if (i < splinePoints.Count - 2) {

                segmentRotations.RemoveAt(segmentRotations.Count - 1); // get rid of last point
            }

            rotations.AddRange(segmentRotations); // remove last to get rid of overlap

        }

        distances.Add(0f); // start point
        
        for (int i = 1; i < points.Count; ++i) {

            distances.Add(distances[i - 1] + Vector3.Distance(points[i], points[i - 1]));
        }

        totalDistance = distances[distances.Count - 1];
        
        float distance = 0f;
        float t = 0f;

        for (int i = 0; i < inSteps; ++i) {
			
			// Target length for output i; inSteps = 3 over a total length of 10 gives targets 0, 5
			// and 10.
			distance = i*tInc*totalDistance;
			
			for (int j = 0; j < distances.Count-1; ++j) { // search through distance to get matching point
				
				// First chord whose end reaches the target; a target of 5 on a chord from 4 to 6
				// gives t = 0.5.
				if (distances[j+1] >= distance) {
					
					t = (distance - distances[j]) / (distances[j + 1] - distances[j]);

					outPoints[i] = Vector3.Lerp(points[j], points[j + 1], t);
                    outRotations[i] = Quaternion.Lerp(rotations[j], rotations[j + 1], t);
					
					break;
				}
				
			}
		}

	}

    public static Quaternion GetRotation(Vector3[] inHandlePositions, float inT, Vector3 inUp) {

        Vector3 tangent = GetTangent(inHandlePositions, inT);
        Vector3 normal = GetNormal(inHandlePositions, inT, inUp);
        Quaternion result = Quaternion.LookRotation(tangent, normal);
        return result;
    }

    /// <summary>
    /// Orientations at inSteps even values of t. The up at each t is a normalized Catmull-Rom blend
    /// of the four rotations' up vectors, so it matches inRot1's up at t = 0 and inRot2's at t = 1.
    /// </summary>
    public static Quaternion[] GetRotations(Vector3[] inHandlePositions, int inSteps, Quaternion inRot0, Quaternion inRot1, Quaternion inRot2, Quaternion inRot3) {

        Quaternion[] rotations = new Quaternion[inSteps];
        float tInc = 1f / (inSteps - 1);

        float t;

        Vector3[] ups = { inRot0 * Vector3.up, inRot1 * Vector3.up, inRot2 * Vector3.up, inRot3 * Vector3.up };


        for (int i = 0; i < inSteps; ++i) { // could be an expensive process

            t = i * tInc;

            rotations[i] = GetRotation(inHandlePositions, t, NoSplineUtil.GetCatmullRom(t, ups[0], ups[1], ups[2], ups[3]).normalized);

        }

        return rotations;

    }

    /// <summary>
    /// Approximates each segment with 99 chords between 100 samples. Entry 0 keeps its default 0,
    /// and entry i+1 adds segment i's length to entry i.
    /// </summary>
    public static void GetSplinePointDistances(NoSpline inSpline, out float[] outDistances) {

        float distance = 0f;

        outDistances = new float[inSpline.points.Count];

        NoSplinePoint p0;
        NoSplinePoint p1;

        Vector3[] points;

        for (int i = 0; i < inSpline.points.Count-1; ++i) {

            distance = 0f;

            p0 = inSpline.points[i];
            p1 = inSpline.points[i + 1];

            points = GetPoints(new Vector3[] { p0.mRoot.position, p0.mHandle1.position, p1.mHandle0.position, p1.mRoot.position }, 100);

            for (int j = 0; j < points.Length-1; ++j) {

                distance += Vector3.Distance(points[j], points[j + 1]);
                
            }

            outDistances[i + 1] = outDistances[i] + distance;

        }

    }

    /// <summary>
    /// The GetPoint derivative divided by 3, a factor that normalization cancels; for example, the
    /// second weight 3(1-t)^2 - 2(1-t) equals (1-t)(1-3t). Where the derivative is zero, such as t
    /// = 0 with the first handle on the first root, the result is a zero vector.
    /// </summary>
    public static Vector3 GetTangent(Vector3[] inHandlePositions, float inT) {
        
        float v0 = (1f - inT); 
        float v1 = v0 * v0;
        float v2 = inT * inT;

        Vector3 result = inHandlePositions[0] * -v1 + inHandlePositions[1] * (3f * v1 - 2f * v0) + inHandlePositions[2] * (-3f * v2 + 2f * inT) + inHandlePositions[3] * v2;
        result = result.normalized;
        return result;
    }


}
