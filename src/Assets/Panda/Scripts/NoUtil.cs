using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

using System;
using System.Collections.Generic;

public class NoUtil
{
    const float kColor255Multiplier = 1 / 255.0f;

	public enum Side
	{
		kFront,
		kBack,
		kLeft,
		kRight,
		kTop,
		kBottom
	}

    public static void Cleanup()
    {
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    /// <summary>
    /// Just copies localpos,rot,scale,anchored pos, anchormin, anchormax
    /// </summary>
    /// <param name="inSource">In source.</param>
    /// <param name="inDest">In destination.</param>
    public static void CopyRectTransforms(RectTransform inSource, RectTransform inDest, bool inIsParent = false)
    {
        if (inIsParent)
        {
            // Reparent first so the local values below apply relative to the new parent; rotation
            // is never copied.
            inDest.SetParent(inSource.parent);
        }
        inDest.localScale = inSource.localScale;
        inDest.anchoredPosition3D = inSource.anchoredPosition3D;
        inDest.anchorMin = inSource.anchorMin;
        inDest.anchorMax = inSource.anchorMax;
        // Offsets are measured from the anchors, so the anchors are set before them.
        inDest.offsetMax = inSource.offsetMax;
        inDest.offsetMin = inSource.offsetMin;
        inDest.pivot = inSource.pivot;
    }

    /// <summary>
    /// Copies pos,rot, and sets parent
    /// </summary>
    /// <param name="inParent">In parent.</param>
    /// <param name="inChild">In child.</param>
    public static void Parent(Transform inParent, Transform inChild, bool inIsSetToParentPosRot = true)
    {
        // Assigning parent keeps the world pose; the optional snap then puts the child on the
        // parent's position and rotation.
        inChild.parent = inParent;

        if (inIsSetToParentPosRot)
        {
            inChild.position = inParent.position;
            inChild.rotation = inParent.rotation;
        }
    }
	
    /// <summary>
    /// Figure out the signed area of a triangle given its 3 points
    /// </summary>
    /// <returns>The area2 d triangle.</returns>
    /// <param name="p1">P1.</param>
    /// <param name="p2">P2.</param>
    /// <param name="p3">P3.</param>
    public static float GetArea2DTriangle(Vector2 p1, Vector2 p2, Vector2 p3)
	{
        Vector2 v1 = p1 - p3;
        Vector2 v2 = p2 - p3;
		// Positive for counter-clockwise points: (1,0), (0,1), (0,0) give 0.5.
		return (v1.x * v2.y - v1.y * v2.x) / 2.0f;
	}

    /// <summary>
    /// Gets the angle between two transforms in world space
    /// </summary>
    /// <returns>The angle between two points.</returns>
    /// <param name="inTransform0">In transform0.</param>
    /// <param name="inTransform1">In transform1.</param>
    public static float GetAngleBetweenTwoPoints(Transform inTransform0, Transform inTransform1)
    {
        Vector3 relativePoint = inTransform1.position - inTransform0.position;
        // The offset is expressed in the second transform's local axes, so the angle is measured
        // in its local XY plane in degrees, ignoring local z.
        relativePoint = inTransform1.InverseTransformDirection(relativePoint);
        return Mathf.Atan2(relativePoint.y, relativePoint.x) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// Get the bezier point for 3 positions and an interpolant value
    /// </summary>
    /// <returns>The bezier point.</returns>
    /// <param name="inPos0">In position0.</param>
    /// <param name="inPos1">In position1.</param>
    /// <param name="inPos2">In position2.</param>
    /// <param name="inT">In t.</param>
    public static Vector3 GetBezierPoint(Vector3 inPos0, Vector3 inPos1, Vector3 inPos2, float inT)
    {
        // Clamped, so the curve starts at inPos0 and ends at inPos2; inPos1 only pulls the curve.
        inT = Mathf.Clamp01(inT);
        float omt = 1 - inT;
        return omt * omt * inPos0 + 2.0f * omt * inT * inPos1 + inT * inT * inPos2;
    }

    /// <summary>
    /// Gets the catmull rom point for 4 points and a interpolation value
    /// </summary>
    /// <returns>The catmull rom point.</returns>
    /// <param name="inPoint0">In position0.</param>
    /// <param name="inPoint1">In position1.</param>
    /// <param name="inPoint2">In position2.</param>
    /// <param name="inPoint3">In position3.</param>
    /// <param name="inT">In t value.</param>
    public static Vector3 GetCatmullRomPoint(Vector3 inPoint0, Vector3 inPoint1, Vector3 inPoint2, Vector3 inPoint3, float inT)
    {
        // Passes through inPoint1 at t 0 and inPoint2 at t 1; t is not clamped here.
        Vector3 final = (-0.5f * inPoint0 + 1.5f * inPoint1 - 1.5f * inPoint2 + 0.5f * inPoint3) * (inT * inT * inT) +
                        (1.0f * inPoint0 - 2.5f * inPoint1 + 2.0f * inPoint2 - 0.5f * inPoint3) * (inT * inT) +
                        (-0.5f * inPoint0 + 0.5f * inPoint2) * inT +
                        (1.0f * inPoint1);
        return final;
    }

    /// <summary>
    /// Gets the closest point on line.
    /// </summary>
    /// <returns>The closest point on line.</returns>
    /// <param name="inLinePoint0">In line point0.</param>
    /// <param name="inLinePoint1">In line point1.</param>
    /// <param name="inPoint">In point.</param>
    public static Vector3 GetClosestPointOnLine(Vector3 inLinePoint0, Vector3 inLinePoint1, Vector3 inPoint)
    {
        Vector3 vVector0 = inPoint - inLinePoint0;
        Vector3 vVector1 = (inLinePoint1 - inLinePoint0).normalized;
        float d = Vector3.Distance(inLinePoint0, inLinePoint1);
        float t = Vector3.Dot(vVector1, vVector0);

        // Clamps to the segment: from (0,0,0) to (10,0,0), point (4,3,0) gives (4,0,0). Equal end
        // points give t 0 and return the first point.
        if (t <= 0)
            return inLinePoint0;

        if (t >= d)
            return inLinePoint1;

        Vector3 vVector3 = vVector1 * t;

        Vector3 vClosestPoint = inLinePoint0 + vVector3;

        return vClosestPoint;
    }

    /// <summary>
    /// Get the closest points between two lines (think laser beams) ma! looks so cool
    /// </summary>
    /// <param name="inClosestPointLine0">In closest point line0.</param>
    /// <param name="inClosestPointLine2">In closest point line2.</param>
    /// <param name="inLinePoint0">In line point0.</param>
    /// <param name="inLineVec0">In line vec0.</param>
    /// <param name="inLinePoint1">In line point1.</param>
    /// <param name="inLineVec1">In line vec1.</param>
    /// <returns><c>true</c>, if closest points on two lines was gotten, <c>false</c> otherwise.</returns>
	public static bool GetClosestPointsOnTwoLines(out Vector3 inClosestPointLine0, out Vector3 inClosestPointLine2, 
	                                       Vector3 inLinePoint0, Vector3 inLineVec0, 
	                                       Vector3 inLinePoint1, Vector3 inLineVec1)
	{
		inClosestPointLine0 = Vector3.zero;
		inClosestPointLine2 = Vector3.zero;
		
		float a = Vector3.Dot(inLineVec0, inLineVec0);
		float b = Vector3.Dot(inLineVec0, inLineVec1);
		float e = Vector3.Dot(inLineVec1, inLineVec1);
		
		// Zero when the directions are parallel or either direction is zero; both outputs then
		// stay at zero.
		float d = a*e - b*b;
		
		//lines are not parallel
		if(d != 0.0f)
		{			
			Vector3 r = inLinePoint0 - inLinePoint1;
			float c = Vector3.Dot(inLineVec0, r);
			float f = Vector3.Dot(inLineVec1, r);
			
			// s and t are not clamped, so these are closest points on infinite lines, not
			// segments.
			float s = (b*f - c*e) / d;
			float t = (a*f - c*b) / d;
			
			inClosestPointLine0 = inLinePoint0 + inLineVec0 * s;
			inClosestPointLine2 = inLinePoint1 + inLineVec1 * t;
			
			return true;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Gets the collision velocity given 2 objects and there velocity vectors
	/// </summary>
	/// <returns>The collision velocity.</returns>
	/// <param name="inRes0">In res0.</param>
	/// <param name="inRes1">In res1.</param>
	/// <param name="inMass0">In mass0.</param>
	/// <param name="inMass1">In mass1.</param>
	/// <param name="inVel0">In vel0.</param>
	/// <param name="inVel1">In vel1.</param>
	public static Vector3 GetCollisionVelocity(float inRes0,float inRes1,float inMass0,float inMass1,Vector3 inVel0, Vector3 inVel1)
	{
		// With zero restitution both bodies share one velocity: masses 1 and 1, velocities (2,0,0)
		// and zero give (1,0,0). inRes1 scales the second body's relative velocity.
		return (inRes1 * inMass1 * (inVel1 - inVel0) + inMass0 * inVel0 + inMass1 * inVel1) / (inMass0 + inMass1);
	}

    /// <summary>
    /// Gets the color.
    /// </summary>
    /// <returns>The color.</returns>
    /// <param name="inR">The red (0 - 255).</param>
    /// <param name="inG">The green (0 - 255).</param>
    /// <param name="inB">The blue (0 - 255).</param>
    /// <param name="inA">The alpa (0 - 255).</param>
    public static Color GetColor(int inR, int inG, int inB, int inA)
    {
        // 255 maps to 1.0 and 128 to about 0.502; values are not clamped.
        return new Color(inR * kColor255Multiplier, inG * kColor255Multiplier, inB * kColor255Multiplier, inA * kColor255Multiplier);
    }

    /// <summary>
    /// Gets a color between a set of colors depending on the percent of the envelope and the number of intervals for the colors
    /// </summary>
    /// <returns>The color.</returns>
    /// <param name="inPercent">In percent.</param>
    /// <param name="inColors">In colors.</param>
    public static Color GetColor(float inPercent, params Color[] inColors)
    {
        Color colorLeft = Color.white;
        Color colorRight = Color.white;

        float interval = 1.0f / (inColors.Length - 1);
        float percentLerp = 0.0f;
        float intendedPercent = interval * (inColors.Length - 1);
        if (inPercent > intendedPercent)
        {
            inPercent = intendedPercent;
        }

        for (int i = 0; i < inColors.Length; i++)
        {
            // Example with three colors and 0.75: interval is 0.5, the second span is chosen and
            // it blends colors 1 and 2 at 0.5.
            if (inPercent <= (i + 1.0f) * interval)
            {
                if (i == inColors.Length - 1)
                {
                    colorLeft = inColors[i - 1];
                    colorRight = inColors[i];
                    percentLerp = (inPercent - interval * i) / interval;
                    break;
                }
                else
                {
                    colorLeft = inColors[i];
                    colorRight = inColors[i + 1];
                    percentLerp = (inPercent - interval * i) / interval;
                    break;
                }
            }
        }

        // Color.Lerp clamps its t, so a negative percent gives the first color.
        return Color.Lerp(colorLeft, colorRight, percentLerp);
    }

    /// <summary>
    /// Gets the comma seperated value.
    /// </summary>
    /// <returns>The comma seperated value.</returns>
    /// <param name="inString">In string.</param>
    public static string GetComaSeperatedValue(string inString)
    {
        int spacer = 0;
        // Walks from the right, inserting a comma every third character; inserting at i only
        // shifts text after i, so lower indices stay valid. "1234567" becomes "1,234,567".
        for (int i = inString.Length - 1; i >= 1; --i)
        {
            spacer++;
            if (spacer % 3 == 0)
            {
                inString = inString.Insert(i, ",");
            }
        }
        return inString;
    }

    /// <summary>
    /// Gets the distance to ray.
    /// </summary>
    /// <returns>The distance to ray.</returns>
    /// <param name="inRay">In ray.</param>
    /// <param name="inPoint">In point.</param>
    /// <param name="inIsSqrDis">If set to <c>true</c> in is sqr dis.</param>
    public static float GetDistanceToRay(Ray inRay, Vector3 inPoint, bool inIsSqrDis = false)
    {
        if (inIsSqrDis)
        {
            // The cross magnitude is the distance to the infinite line through the ray, since a
            // ray direction is unit length; points behind the origin are measured too.
            return Vector3.Cross(inRay.direction, inPoint - inRay.origin).sqrMagnitude;
        }
        else
        {
            return Vector3.Cross(inRay.direction, inPoint - inRay.origin).magnitude;
        }
    }

    /// <summary>
    /// Gets the drag accel for a given speed, drag coefficient, fluid density, and area
    /// </summary>
    /// <returns>The drag accel.</returns>
    /// <param name="inSpeed">In speed.</param>
    /// <param name="inDragCoefficient">In drag coefficient.</param>
    /// <param name="inFluidDensity">In fluid density.</param>
    /// <param name="inArea">In area.</param>
    public static float GetDragAccel(float inSpeed, float inDragCoefficient, float inFluidDensity, float inArea)
    {
        // Multiplied by the fixed step, so the result is a change per physics step, and mass is
        // not divided out.
        return 0.5f * inFluidDensity * inSpeed * inSpeed * inDragCoefficient * inArea * Time.fixedDeltaTime;
    }

    /// <summary>
    /// Return a version of the string of a float with the decimal places set to a certain amount
    /// </summary>
    /// <returns>The float string.</returns>
    /// <param name="inFloat">In float.</param>
    public static string GetFloatString(float inFloat, int inDecimalPlaces)
    {
        // Truncates rather than rounds: 3.14159 with 2 places gives "3.14". The separator comes
        // from the current culture, matching float.ToString.
        string origval = inFloat.ToString();
        string point = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
        if (origval.Contains(point))
        {
            if (origval.IndexOf(point) + inDecimalPlaces < origval.Length)
            {
                origval = origval.Remove(origval.IndexOf(point) + inDecimalPlaces + 1);
            }
        }
        return origval;
    }

    /// <summary>
    /// Sees if to lines overlap
    /// </summary>
    /// <returns><c>true</c>, if lines intersect was gotten, <c>false</c> otherwise.</returns>
    /// <param name="inLine0P0">In line0 point0.</param>
    /// <param name="inLine0P1">In line0 point1.</param>
    /// <param name="inLine1P0">In line1 point0.</param>
    /// <param name="inLine1P1">In line1 point1.</param>
	public static bool GetIsLinesIntersect(Vector2 inLine0P0, Vector2 inLine0P1, Vector2 inLine1P0, Vector2 inLine1P1)
	{
		Vector2 a = inLine0P1-inLine0P0;
		Vector2 b = inLine1P0-inLine1P1;
		Vector2 c = inLine0P0-inLine1P0;
		float alphaNumerator = b.y*c.x - b.x*c.y;
		float alphaDenominator = a.y*b.x - a.x*b.y;
		float betaNumerator  = a.x*c.y - a.y*c.x;
		float betaDenominator  = a.y*b.x - a.x*b.y;
		
		bool doIntersect = true;

		// Parallel or collinear segments always report false, even when they overlap.
		if (alphaDenominator == 0 || betaDenominator == 0) {
			doIntersect = false;
		} else {
			
			if (alphaDenominator > 0) {
				// Inclusive bounds, so segments that only touch at an endpoint count as
				// intersecting.
				if (alphaNumerator < 0 || alphaNumerator > alphaDenominator) {
					doIntersect = false;
				}
			} else if (alphaNumerator > 0 || alphaNumerator < alphaDenominator) {
				doIntersect = false;
			}
			
			if (doIntersect && betaDenominator > 0) {
				if (betaNumerator < 0 || betaNumerator > betaDenominator) {
					doIntersect = false;
				}
			} else if (betaNumerator > 0 || betaNumerator < betaDenominator) {
				doIntersect = false;
			}
		}

		return doIntersect;
	}
	
    /// <summary>
    /// Sees if to lines overlap
    /// </summary>
    /// <returns><c>true</c>, if lines intersect was gotten, <c>false</c> otherwise.</returns>
    /// <param name="inLine0P0">In line0 point0.</param>
    /// <param name="inLine0P1">In line0 point1.</param>
    /// <param name="inLine1P0">In line1 point0.</param>
    /// <param name="inLine1P1">In line1 point1.</param>
    public static bool GetIsLinesIntersect(Vector3 inLine0P0, Vector3 inLine0P1, Vector3 inLine1P0, Vector3 inLine1P1)
    {
        // Projects onto the XZ plane; height is ignored.
        return GetIsLinesIntersect(new Vector2(inLine0P0.x, inLine0P0.z), new Vector2(inLine0P1.x, inLine0P1.z), new Vector2(inLine1P0.x, inLine1P0.z), new Vector2(inLine1P1.x, inLine1P1.z));
    }
    
    /// <summary>
    /// Get a layer mask given the channel
    /// </summary>
    /// <returns>The mask.</returns>
    /// <param name="inMask">In mask.</param>
    public static int GetMask(int inMask)
    {
        return 1 << inMask;
    }

    /// <summary>
    /// Gets the mask inverse.
    /// </summary>
    /// <returns>The mask inverse.</returns>
    /// <param name="inMask">In mask.</param>
    public static int GetMaskInverse(int inMask)
    {
        // Takes a mask, not a layer number: ~GetMask(8) selects every layer but 8.
        return ~inMask;
    }

    /// <summary>
    /// Get an orthographic size for a constant aspect
    /// </summary>
    /// <param name="inIdealAspect">In ideal aspect.</param>
    /// <param name="inIdealSize">In ideal size.</param>
    /// <param name="inCurrentAspect">In current aspect.</param>
    public static float GetOrthoCamSizeForConstantWidth(float inIdealAspect, float inIdealSize, float inCurrentAspect)
    {
        float targetWidth = inIdealAspect * inIdealSize * 2.0f;

        // Keeps the visible width fixed: ideal aspect 16/9 at size 5 on a 4/3 screen gives about
        // 6.67.
        return targetWidth / inCurrentAspect * 0.5f;
    }

    /// <summary>
    /// Gets the place string.
    /// </summary>
    /// <returns>The place string.</returns>
    /// <param name="inPlace">In place.</param>
    public static string GetPlaceString(int inPlace)
    {
        // Teens map to 0 so 11 to 13 and 111 to 113 end in "th", while 22 gives "22nd".
        switch (inPlace % 100 / 10 == 1 ? 0 : inPlace % 10) // 11th to 13th, but 21st, 22nd, 23rd
        {
            case 1:
                return inPlace.ToString() + "st";
            case 2:
                return inPlace.ToString() + "nd";
            case 3:
                return inPlace.ToString() + "rd";
            default:
                return inPlace.ToString() + "th";
        }
    }

    /// <summary>
    /// Get a position along a line given a distance
    /// </summary>
    /// <returns>The point along line.</returns>
    /// <param name="inLinePoints">In line points.</param>
    /// <param name="inDis">In dis.</param>
    public static Vector3 GetPointAlongLine(Vector3[] inLinePoints, float inDis)
    {
        Vector3 positionAlongLine = Vector3.zero;

        float distance;

        for (int i = 0; i < inLinePoints.Length - 1; i++)
        {
            // Walks segment by segment; a distance past the total length ends on the last point,
            // and fewer than two points gives zero.
            distance = Vector3.Distance(inLinePoints[i], inLinePoints[i + 1]);
            if (distance > inDis)
            {
                positionAlongLine = Vector3.Lerp(inLinePoints[i], inLinePoints[i + 1], inDis / distance);

                break;
            }
            else
            {
                positionAlongLine = inLinePoints[i + 1];

                inDis -= distance;
            }
        }

        return positionAlongLine;
    }

    /// <summary>
    /// Gets a limited range of ints in no specific order.
    /// </summary>
    /// <returns>The random indexes.</returns>
    /// <param name="inCount">In count.</param>
    public static int[] GetRandomIndexes(int inCount)
    {
        int[] list = new int[inCount];

        List<int> tempList = new List<int>();
        for (int i = 0; i < inCount; i++)
        {
            tempList.Add(i);
        }

        {
            int randIndex;
            for (int i = 0; i < inCount; i++)
            {
                //Get a rand number
                randIndex = UnityEngine.Random.Range(0, tempList.Count);
                list[i] = tempList[randIndex];

                //Remove it and shift
                tempList.RemoveAt(randIndex);
            }
        }

        return list;
    }

    public static Vector3 GetShakeOffset(float inTime, float inTimeElapsed, Vector3 inDis)
    {
        // Progress is clamped to 0..1, so the shake holds its final offset once inTime has passed.
        return inDis * NoMathFx.Bounce(Mathf.Clamp(inTimeElapsed / inTime, 0.0f, 1.0f));
    }

    /// <summary>
    /// Smoothed interpolant
    /// </summary>
    /// <param name="inMultiplier">In multiplier.</param>
    public static float GetSmoothedT(float inMultiplier = 8.0f)
    {
        // Frame-rate independent smoothing factor: with 8 and a 1/60 s frame it is about 0.125.
        // The sign of the multiplier is ignored.
        return 1.0f - Mathf.Exp(-Mathf.Abs(inMultiplier) * Time.smoothDeltaTime);
    }

    /// <summary>
    /// Get slide vector given two basis vectors on the ground up
    /// </summary>
    /// <returns>The ground slide velocity.</returns>
    /// <param name="inGroundNormal">In ground normal.</param>
    /// <param name="inVelocity">In velocity.</param>
    /// <param name="inBounce">In bounce. 0 - no bounce, 1 - wrong direction</param>
    public static Vector3 GetGroundSlideVelocity(Vector3 inGroundNormal, Vector3 inVelocity, float inBounce = 0f)
    {
        // Assumes a unit normal. Ground up and velocity (3,-4,0) give (3,0,0) with bounce 0 and
        // (3,4,0) with bounce 1.
        return inVelocity - (1 + inBounce) * (Vector3.Dot(inGroundNormal, inVelocity) * inGroundNormal);
    }

    /// <summary>
    /// Gets the ground down slope normal. (for an up vector)
    /// </summary>
    /// <returns>The ground down slope normal.</returns>
    /// <param name="inGroundUp">In ground up.</param>
    public static Vector3 GetGroundDownSlopeNormal(Vector3 inGroundUp)
    {
        // Ground facing sideways or downward just returns world down.
        if (inGroundUp.y > 0.0f)
        {
            Vector3 downSlopeNormal = new Vector3();
            // The two crosses give the part of world down lying in the ground plane; on flat
            // ground they are zero and the normalized result is zero.
            downSlopeNormal = Vector3.Cross(inGroundUp, Vector3.down);
            downSlopeNormal = Vector3.Cross(downSlopeNormal, inGroundUp);

            downSlopeNormal = Vector3.Normalize(downSlopeNormal);

            return downSlopeNormal;
        }
        else
        {
            return Vector3.down;
        }
    }

    /// <summary>
    /// Which side of a transform a point is on. Enter in current transform forward, position, 
    /// the target position, and the transforms up vector ( up vector not needed for 2d )
    /// </summary>
    /// <returns>The side.</returns>
    /// <param name="inForward">In forward.</param>
    /// <param name="inPos">In position.</param>
    /// <param name="inTargetPos">In target position.</param>
    /// <param name="inUp">In up.</param>
    public static int GetSide(Vector3 inForward, Vector3 inPos, Vector3 inTargetPos, Vector3 inUp)
    {
        // Sign of the triple product: which sign means left follows the handedness of the inputs;
        // 0 when the target lies on the forward line.
        Vector3 lineVec = Vector3.Cross(inForward, inTargetPos - inPos);
        float upDot = Vector3.Dot(lineVec, inUp);

        if (upDot > 0)
        {
            return 1;
        }
        else if (upDot < 0)
        {
            return -1;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Gets on which side of an object a hit normal was located.
    /// </summary>
    /// <returns>The side.</returns>
    /// <param name="inLocalHitNormal">In local hit normal.</param>
	public static Side GetSide(Vector3 inLocalHitNormal)
	{
		// 0.5 accepts normals within 60 degrees of an axis; the checks run in this order, and
		// anything unmatched, including a zero vector, is kBottom.
		if(Vector3.Dot(inLocalHitNormal, Vector3.forward)> 0.5f)
		{
			return Side.kFront;
		}
		else if(Vector3.Dot(inLocalHitNormal, Vector3.back) > 0.5f)
		{
			return Side.kBack;
		}
		else if(Vector3.Dot(inLocalHitNormal, Vector3.left) > 0.5f)
		{
			return Side.kLeft;
		}
		else if(Vector3.Dot(inLocalHitNormal, Vector3.right) > 0.5f)
		{
			return Side.kRight;
		}
		else if(Vector3.Dot(inLocalHitNormal, Vector3.up) > 0.5f)
		{
			return Side.kTop;
		}
		return Side.kBottom;
	}

    /// <summary>
    /// Gets the UV world position.
    /// </summary>
    /// <returns>The UV world position.</returns>
    /// <param name="inMesh">In mesh.</param>
    /// <param name="inMeshTransform">In transform.</param>
    /// <param name="inU">In u.</param>
    /// <param name="inV">In v.</param>
	public static Vector3 GetUVWorldPos(Mesh inMesh, Transform inMeshTransform, float inU, float inV)
	{
		inU = Mathf.Clamp(inU, 0.00001f, 0.99999f);
		inV = Mathf.Clamp(inV, 0.00001f, 0.99999f);

		// These mesh properties hand back new arrays on each access, so they are read once here
		// rather than inside the loop.
		int[] theTriangles = inMesh.triangles;
		Vector2[] uv = inMesh.uv;
		Vector3[] verts = inMesh.vertices;

        Vector2 theUVPos = new Vector2(inU, inV);
        Vector2 v2Pos0 = Vector2.zero;
        Vector2 v2Pos1 = Vector2.zero;
        Vector2 v2Pos2 = Vector2.zero;
        Vector3 pos = Vector3.zero;
        float triArea;
        float alpha;
        float gama;
        float phi;
		
		// The first triangle whose UV area contains the point wins; overlapping or mirrored UVs
		// return whichever comes first in the index list.
		for(int i =0;i<theTriangles.Length;i+=3)
		{
			v2Pos0 = uv[theTriangles[i]];
			v2Pos1 = uv[theTriangles[i+1]];
			v2Pos2 = uv[theTriangles[i+2]];

			triArea = GetArea2DTriangle(v2Pos0,v2Pos1,v2Pos2);
			if(triArea == 0.0f)
			{
                continue;
			}

			// Each sub-area is divided by the signed triangle area, so the weights come out
			// positive inside the triangle whatever its winding; any negative weight means the UV
			// lies outside it.
			alpha = GetArea2DTriangle(v2Pos1,v2Pos2,theUVPos) / triArea;
			if(alpha < 0.0f)
			{
				continue;
			}

			gama = GetArea2DTriangle(v2Pos2,v2Pos0,theUVPos) / triArea;
			if(gama < 0.0f)
			{
				continue;
			}

			phi = GetArea2DTriangle(v2Pos0,v2Pos1,theUVPos) / triArea;
			if(phi < 0.0f)
			{
				continue;
			}

			pos = alpha * verts[theTriangles[i]] + 
                  gama * verts[theTriangles[i+1]] + 
                  phi * verts[theTriangles[i+2]];
            return inMeshTransform.TransformPoint(pos);
		}

		// Also returned when no triangle contains the UV, so it cannot be told apart from a real
		// hit at the world origin.
		return Vector3.zero;
	}

    /// <summary>
    /// Gets the UV world position given a triangle index.
    /// </summary>
    /// <returns>The UV world position.</returns>
    /// <param name="inMesh">In mesh.</param>
    /// <param name="inMeshTransform">In transform.</param>
    /// <param name="inTriangleIndex">In triangle index.</param>
    /// <param name="inU">In u.</param>
    /// <param name="inV">In v.</param>
    public static Vector3 GetUVWorldPos(Mesh inMesh, Transform inMeshTransform, int inTriangleIndex, float inU, float inV)
    {
        // Converts a triangle number into the position of its first vertex index in the triangle
        // list.
        inTriangleIndex *= 3;

        inU = Mathf.Clamp(inU, 0.00001f, 0.99999f);
        inV = Mathf.Clamp(inV, 0.00001f, 0.99999f);

        int[] theTriangles = inMesh.triangles;
        Vector2[] uv = inMesh.uv;
        Vector3[] verts = inMesh.vertices;

        Vector2 theUVPos = new Vector2(inU, inV);
        Vector2 v2Pos0 = Vector2.zero;
        Vector2 v2Pos1 = Vector2.zero;
        Vector2 v2Pos2 = Vector2.zero;
        Vector3 pos = Vector3.zero;
        float triArea;
        float alpha;
        float gama;
        float phi;

        v2Pos0 = uv[theTriangles[inTriangleIndex]];
        v2Pos1 = uv[theTriangles[inTriangleIndex + 1]];
        v2Pos2 = uv[theTriangles[inTriangleIndex + 2]];

        triArea = GetArea2DTriangle(v2Pos0, v2Pos1, v2Pos2);

        // Unlike the searching overload, the weights are not checked, so a UV outside this
        // triangle extrapolates past its edges.
        alpha = GetArea2DTriangle(v2Pos1, v2Pos2, theUVPos) / triArea;
        gama = GetArea2DTriangle(v2Pos2, v2Pos0, theUVPos) / triArea;
        phi = GetArea2DTriangle(v2Pos0, v2Pos1, theUVPos) / triArea;

        pos = alpha * verts[theTriangles[inTriangleIndex]] +
              gama * verts[theTriangles[inTriangleIndex + 1]] +
              phi * verts[theTriangles[inTriangleIndex + 2]];

        return inMeshTransform.TransformPoint(pos);
    }

    /// <summary>
    /// Loads the scene.
    /// </summary>
    /// <param name="inName">In name.</param>
    public static void LoadScene(string inName)
    {
        SceneManager.LoadScene(inName);
    }

    /// <summary>
    /// Sets some standard mobile defaults
    /// </summary>
    public static void MobileDefaults(int inFrameRate = 60)
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        if (Application.isEditor)
        {
            // -1 lets the editor run at the platform default rate.
            Application.targetFrameRate = -1;
        }
        else
        {
            Application.targetFrameRate = inFrameRate;
        }
    }

    /// <summary>
    /// Flies the towards rotation, like an airplane
    /// </summary>
    /// <returns>The rotation axis seperately.</returns>
    /// <param name="inStartRot">In start rot.</param>
    /// <param name="inGoalRotation">In goal rotation.</param>
    /// <param name="inDeltaTime">In delta time.</param>
    /// <param name="inPitchSpeed">In pitch speed.</param>
    /// <param name="inYawSpeed">In yaw speed.</param>
    /// <param name="inRollSpeed">In roll speed.</param>
    public static Quaternion LerpRotationAxisSeperately(Quaternion inStartRot,
                                                 Quaternion inGoalRotation,
                                                 float inDeltaTime,
                                                 float inPitchSpeed,
                                                 float inYawSpeed,
                                                 float inRollSpeed)
    {
        Vector3 startEulerAngles = inStartRot.eulerAngles;
        Vector3 goalEulerAngles = inGoalRotation.eulerAngles;
        // LerpAngle takes the short way across 0/360 and clamps its t, so a speed times delta of 1
        // or more snaps that axis.
        startEulerAngles.x = Mathf.LerpAngle(startEulerAngles.x, goalEulerAngles.x, inPitchSpeed * inDeltaTime);
        startEulerAngles.y = Mathf.LerpAngle(startEulerAngles.y, goalEulerAngles.y, inYawSpeed * inDeltaTime);
        startEulerAngles.z = Mathf.LerpAngle(startEulerAngles.z, goalEulerAngles.z, inRollSpeed * inDeltaTime);

        return Quaternion.Euler(startEulerAngles);
    }

    /// <summary>
    /// Orients to ground.
    /// </summary>
    /// <returns>The to ground.</returns>
    /// <param name="inGroundUp">In ground up.</param>
    /// <param name="inForward">In forward.</param>
    /// <param name="inRight">In right.</param>
    public static Quaternion OrientToGround(Vector3 inGroundUp, Vector3 inForward, Vector3 inRight)
    {
        // LookRotation cannot use a forward parallel to up, so an exactly aligned forward is first
        // tipped 10 degrees about right.
        if (inForward == inGroundUp)
        {
            inForward = RotateVector(10.0f, inForward, inRight);
        }
        else if (inForward == -inGroundUp)
        {
            inForward = RotateVector(-10.0f, inForward, inRight);
        }

        // The two crosses project forward onto the ground plane while keeping its side.
        Vector3 right = Vector3.Cross(inGroundUp, inForward);
        inForward = Vector3.Cross(right, inGroundUp);

        Quaternion retVal = Quaternion.LookRotation(inForward, inGroundUp);

        return retVal;
    }


    /// <summary>
    /// Rotates a vector about an axis
    /// </summary>
    /// <returns>The rotated vector.</returns>
    /// <param name="inAngleAmount">In angle amount.</param>
    /// <param name="inVector">In vector.</param>
    /// <param name="inAxisVector">In axis vector.</param>
    public static Vector3 RotateVector(float inAngleAmount, Vector3 inVector, Vector3 inAxisVector)
    {
        if (inAngleAmount == 0.0f)
        {
            return inVector;
        }

        return Quaternion.AngleAxis(inAngleAmount, inAxisVector) * inVector;
    }

    /// <summary>
    /// Stamps colors over oneanother ( paint ), must have a texture that is set to read/write enabled in the build settings
    /// </summary>
    /// <param name="inTextureColors">In texture colors.</param>
    /// <param name="inTextureWidth">In texture width.</param>
    /// <param name="inTextureHeight">In texture height.</param>
    /// <param name="inStampColors">In stamp colors.</param>
    /// <param name="inStampWidth">In stamp width.</param>
    /// <param name="inStampHeight">In stamp height.</param>
    /// <param name="inX">In x.</param>
    /// <param name="inY">In y.</param>
    public static void StampTextureColors(ref Color[] inTextureColors, int inTextureWidth, int inTextureHeight,
                                   ref Color[] inStampColors, int inStampWidth, int inStampHeight,
                                   int inX, int inY)
    {
        int index = 0;
        // Stamp rows keep their original stride after clipping: a 20-wide stamp at x 90 on a
        // 100-wide texture copies 10 columns per row but still steps 20 entries between rows.
        int stampStride = inStampWidth; // a stamp row keeps its full width when the stamp is clipped
        if (inX + inStampWidth > inTextureWidth)
        {
            inStampWidth -= (inX + inStampWidth - inTextureWidth);
        }
        if (inY + inStampHeight > inTextureHeight)
        {
            inStampHeight -= (inY + inStampHeight - inTextureHeight);
        }
        {
            Color theColor;
            for (int i = 0; i < inStampHeight; i++)
            {
                index = (inY + i) * inTextureWidth + inX;
                for (int j = 0; j < inStampWidth; j++)
                {
                    theColor = inStampColors[i * stampStride + j];
                    // Colors are added, weighted by the stamp alpha, not blended, so repeated
                    // stamps keep brightening and alpha can exceed 1.
                    inTextureColors[index].r += (theColor.r * theColor.a);
                    inTextureColors[index].g += (theColor.g * theColor.a);
                    inTextureColors[index].b += (theColor.b * theColor.a);
                    inTextureColors[index].a += theColor.a;

                    index++;
                }
            }
        }
    }

    /// <summary>
    /// Standard shake with a per-axis option
    /// </summary>
    /// <param name="inX">In x.</param>
    /// <param name="inY">In y.</param>
    /// <param name="inZ">In z.</param>
    /// <param name="inT">In t.</param>
    /// <param name="inTransform">In transform.</param>
    /// <param name="inBasePos">In base pos.</param>
    /// <param name="inSpace">In space.</param>
    public static void Shake(float inX, float inY, float inZ, float inT, Transform inTransform, Vector3 inBasePos, Space inSpace = Space.Self)
    {
        if (inX != 0.0f)
        {
            // inBasePos is a copy, so each call offsets from the same base instead of drifting; an
            // axis with zero amplitude keeps its base value.
            inBasePos.x += NoMathFx.Bounce(inT) * inX;
        }
        if (inY != 0.0f)
        {
            inBasePos.y += NoMathFx.Bounce(inT) * inY;
        }
        if (inZ != 0.0f)
        {
            inBasePos.z += NoMathFx.Bounce(inT) * inZ;
        }

        switch (inSpace)
        {
            case Space.World:
                inTransform.position = inBasePos;
                break;
            case Space.Self:
                inTransform.localPosition = inBasePos;
                break;
        }
    }

    /// <summary>
    /// Clicks for VR applications, send the camera if you have one, if not, it looks for Camera.main.
    /// Will go through and find the NoButtonEvents components and fire their click
    /// </summary>
    /// <param name="inCamera">In camera.</param>
    public static void VRClick(Camera inCamera = null)
    {
        if(inCamera == null)
        {
            inCamera = Camera.main;
        }
        if(inCamera == null)
        {
            return;
        }

        List<RaycastResult> theRayCastList = new List<RaycastResult>();
        NoButtonEvents theButton;

        PointerEventData theData = new PointerEventData(EventSystem.current);
        // A point just ahead of the camera projects to the screen center.
        theData.position = inCamera.WorldToScreenPoint(inCamera.transform.position + inCamera.transform.forward*0.01f);
        // Assumes an EventSystem exists; every hit carrying NoButtonEvents is clicked, not only
        // the top-most.
        EventSystem.current.RaycastAll(theData,theRayCastList);
        for(int i = 0;i < theRayCastList.Count;i++)
        {
            theButton = theRayCastList[i].gameObject.GetComponent<NoButtonEvents>();
            if(theButton != null)
            {
                theButton.OnPointerClick(theData);
            }
        }
    }
}
