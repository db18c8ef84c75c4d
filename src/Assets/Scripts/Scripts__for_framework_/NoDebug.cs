/*
 * Static debugging helpers: a console logger that joins values, Gizmos drawings of circles,
 * locator diamonds, ballistic trajectories and arrows, and thin GUILayout wrappers. Gizmos calls
 * only draw where Unity allows them, such as in OnDrawGizmos. Each drawing helper sets
 * Gizmos.color itself, and several reset it to white afterwards. The circle and arrow shapes turn
 * a direction about an axis with NoUtil.RotateVector.
 */
using UnityEngine;

public class NoDebug
{
    //DEBUGGER SETTINGS
    public static float sDebugLineWidths = 1;

    //// LOG
    public static void Log(params object[] inObjects)
    {
        // Values are joined with "  |  " and the last one gets no separator, so Log("a", 1) prints
        // "a  |  1". With no arguments, an empty line is logged.
        string lofMessage = string.Empty;

        for (int i = 0; i < inObjects.Length; i++)
        {
            if (i == (inObjects.Length - 1))
            {
                lofMessage += inObjects[i].ToString();
                continue;
            }

            lofMessage += inObjects[i].ToString() + "  |  ";
        }

        Debug.Log(lofMessage);
    }

    //// GIZMOS
    public static void DrawCircle(Vector3 inPos, Vector3 inUp, Vector3 inRight, float inSize, Color inColor, int inCount = 16)
    {
        // Angle per segment: the default 16 gives 22.5 each, so after all steps the direction
        // turns a full circle and the last segment closes the loop.
        float increment = 360.0f / inCount;

        Vector3 lofOldPos = inPos + inUp * inSize;
        Gizmos.color = inColor;

        for (int i = 0; i < inCount; i++)
        {
            // inUp is a struct parameter, so rotating it here leaves the caller's vector
            // unchanged.
            inUp = NoUtil.RotateVector(increment, inUp, inRight);
            Vector3 lofCurrentPos = inPos + inUp * inSize;

            Gizmos.DrawLine(lofOldPos, lofCurrentPos);

            lofOldPos = lofCurrentPos;
        }

    }
    public static void DrawLocator(Vector3 inPos, float inSize)
    {
        DrawLocator(inPos, inSize, Color.grey);
    }
    /// <summary>
    /// Draws a green line up and a red line right from inPos, then a diamond in inColor through the
    /// four points at distance inSize along ±x and ±y.
    /// </summary>
    public static void DrawLocator(Vector3 inPos, float inSize, Color inColor)
    {
        Vector3 lofPointA = inPos;

        Gizmos.color = Color.green;
        lofPointA.y += inSize;

        Gizmos.DrawLine(inPos, lofPointA);
        // Resets y so the next point lies only along +x.
        lofPointA.y -= inSize;

        Gizmos.color = Color.red;
        lofPointA.x += inSize;

        Gizmos.DrawLine(inPos, lofPointA);

        Gizmos.color = inColor;
        // lofPointA is now inPos+(inSize,0) and inPos is moved to the bottom point, giving the
        // first diamond edge.
        inPos.y -= inSize;

        Gizmos.DrawLine(lofPointA, inPos);

        // Moves to the left point, then up to the top point, then back to the right point, so each
        // edge shares a corner with the previous one.
        lofPointA.x -= inSize * 2;

        Gizmos.DrawLine(lofPointA, inPos);

        inPos.y += inSize * 2;

        Gizmos.DrawLine(lofPointA, inPos);

        lofPointA.x += inSize * 2;

        Gizmos.DrawLine(lofPointA, inPos);

        // Leaves Gizmos in white for whatever draws next.
        Gizmos.color = Color.white;
    }
    public static void DrawLocator(Transform inTransform, float inSize, Color inColor)
    {
        Vector3 lofUp = inTransform.up;
        Vector3 lofRight = inTransform.right;

        DrawLocator(lofUp, lofRight, inTransform.position, inSize, inColor);
    }
    /// <summary>
    /// Same diamond as the world-axis version, but built along the given up and right directions,
    /// so it follows a Transform's rotation.
    /// </summary>
    public static void DrawLocator(Vector3 inUp, Vector3 inRight, Vector3 inPos, float inSize, Color inColor)
    {
        Vector3 lofPointA = inPos;
        Vector3 lofPointB = inPos;
        Gizmos.color = Color.green;

        lofPointB = lofPointA + inSize * inUp;
        Gizmos.DrawLine(lofPointA, lofPointB);

        Gizmos.color = Color.red;

        lofPointB = lofPointA + inSize * inRight;
        Gizmos.DrawLine(lofPointA, lofPointB);

        Gizmos.color = inColor;

        lofPointA = inPos + inSize * -inRight;
        lofPointB = inPos + inSize * inUp;
        Gizmos.DrawLine(lofPointA, lofPointB);

        lofPointA = inPos + inSize * inRight;
        Gizmos.DrawLine(lofPointB, lofPointA);

        lofPointB = inPos + inSize * -inUp;
        Gizmos.DrawLine(lofPointA, lofPointB);

        lofPointA = inPos + inSize * -inRight;
        Gizmos.DrawLine(lofPointB, lofPointA);

        Gizmos.color = Color.white;
    }
    /// <summary>
    /// Steps a projectile forward in fixed ticks and draws each step as a line segment; optionally
    /// it marks the first position reached after inPointTime.
    /// </summary>
    public static void DrawTrajectory(Vector3 inPos, Vector3 inVel, float inTime, Vector3 inGravity, Color inColor, bool inIsDrawPoint, float inPointTime, Color inPointColor, float inPointSize)
    {
        bool drawPoint = false;
        // Roughly one sixtieth of a second per tick; inTime 1 gives (int)(1/0.01666) = 60
        // iterations.
        float simInterval = 0.01666f;
        float timer = 0.0f;

        int iterations = (int)(inTime / simInterval);

        Gizmos.color = inColor;
        Vector3 simPos = inPos;
        Vector3 lastPos = inPos;

        for (int i = 0; i < iterations; i++)
        {
            // Velocity is updated before position, so gravity already affects the first segment.
            inVel += inGravity * simInterval;
            lastPos = simPos + inVel * simInterval;

            Gizmos.DrawLine(simPos, lastPos);
            simPos = lastPos;

            // drawPoint ensures the marker is drawn at most once; the timer stops accumulating
            // after that.
            if (inIsDrawPoint)
                if (!drawPoint)
                {
                    timer += simInterval;
                    if (timer > inPointTime)
                    {
                        DrawLocator(simPos, inPointSize, inPointColor);
                        // DrawLocator resets the colour to white, so the trajectory colour is
                        // restored before the next segment.
                        Gizmos.color = inColor;
                        drawPoint = true;
                    }
                }
        }

        Gizmos.color = Color.white;
    }
    public static void DrawArrow(Vector3 inStartPos, Vector3 inEndPos, Vector3 inUp, float inHeadSize, Color inColor, bool isFlatLined = false)
    {
        Gizmos.color = inColor;

        Gizmos.DrawLine(inStartPos, inEndPos);

        // Unit direction from start toward end, scaled to the head length.
        Vector3 lofHeadBase = Vector3.Normalize(inStartPos - inEndPos) * -inHeadSize;

        // The rays start at inStartPos. The rotations add up about inUp, to +45 and then -45
        // degrees from the line direction.
        lofHeadBase = NoUtil.RotateVector(45.0f, lofHeadBase, inUp);
        Gizmos.DrawRay(inStartPos, lofHeadBase);

        lofHeadBase = NoUtil.RotateVector(-90.0f, lofHeadBase, inUp);
        Gizmos.DrawRay(inStartPos, lofHeadBase);

        // The extra rotations reach -90 and +90 degrees, adding a crossbar perpendicular to the
        // line.
        if (isFlatLined)
        {
            lofHeadBase = NoUtil.RotateVector(-45.0f, lofHeadBase, inUp);
            Gizmos.DrawRay(inStartPos, lofHeadBase);

            lofHeadBase = NoUtil.RotateVector(180.0f, lofHeadBase, inUp);
            Gizmos.DrawRay(inStartPos, lofHeadBase);
        }
    }
    /// <summary>
    /// The shaft runs from inPos against inDir for inLength. inDir is not normalised, so head
    /// length scales with its magnitude.
    /// </summary>
    public static void DrawArrow(Vector3 inPos, Vector3 inDir, Vector3 inUp, float inHeadSize, float inLength, Color inColor, bool isFlatLined = false)
    {
        Gizmos.color = inColor;

        Gizmos.DrawLine(inPos, inPos + -inDir * inLength);

        Vector3 lofHeadBase = -inDir;

        lofHeadBase = NoUtil.RotateVector(45.0f, lofHeadBase, inUp);
        Gizmos.DrawLine(inPos, inPos + lofHeadBase * inHeadSize);

        lofHeadBase = NoUtil.RotateVector(-90.0f, lofHeadBase, inUp);
        Gizmos.DrawLine(inPos, inPos + lofHeadBase * inHeadSize);

        if (isFlatLined)
        {
            lofHeadBase = NoUtil.RotateVector(-45.0f, lofHeadBase, inUp);
            Gizmos.DrawLine(inPos, inPos + lofHeadBase * inHeadSize);

            lofHeadBase = NoUtil.RotateVector(180.0f, lofHeadBase, inUp);
            Gizmos.DrawLine(inPos, inPos + lofHeadBase * inHeadSize);
        }
    }

    //// GUI
    public static void GuiBox(int inWidth, int inHeight, string inContent)
    {
        GUILayout.Box(inContent, GUILayout.Width(inWidth), GUILayout.Height(inHeight));
    }
    public static bool GuiButton(int inWidth, int inHeight, string inContent)
    {
        // Returns whatever GUILayout.Button reports for the click this frame.
        if (GUILayout.Button(inContent, GUILayout.Width(inWidth), GUILayout.Height(inHeight)))
            return true;

        return false;
    }
    public static GUILayoutOption[] GuiOptionsArray(params GUILayoutOption[] inOptions)
    {
        // Copies into a new array, so later changes to the returned array don't touch the caller's
        // params array.
        GUILayoutOption[] lofOptions = new GUILayoutOption[inOptions.Length];

        for (int i = 0; i < inOptions.Length; i++)
        {
            lofOptions[i] = inOptions[i];
        }

        return lofOptions;
    }
}
