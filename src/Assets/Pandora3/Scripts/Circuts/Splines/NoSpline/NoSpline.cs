/*
 * Groups spline points with a line renderer and reports whether any point changed since the last
 * check.
 */
using System.Collections.Generic;
using UnityEngine;


public class NoSpline : MonoBehaviour
{
    #region Public Vars

    public bool mIsDebugHandles = true;
    public float mHandleSize = 0.25f;

    #endregion //Public Vars

    #region Serialized Vars

    [SerializeField]
    List<NoSplinePoint> mPoints;

    //Renderer
    [SerializeField]
    NoLine mLine;

    #endregion //Serialized Vars

    #region Accessors

    public List<NoSplinePoint> points
    {
        get { return mPoints; }
        set { mPoints = value; }
    }

    public NoLine line
    {
        // Every read points the line's spline reference back at this spline before returning it.
        get { mLine.spline = this; return mLine; }
        set { mLine = value; }
    }

    public bool isChanged
    {
        get
        {
            bool isChanged = false;

            if (mPoints == null || mPoints.Count == 0) { return isChanged; }
            // The loop keeps going after a hit because each point's isChanged read clears that
            // point's flag, so all flags are consumed and an immediate second read returns false.
            for (int i = 0; i < mPoints.Count; ++i)
            {
                if(mPoints[i].isChanged) { isChanged = true; }
            }

            return isChanged;
        }
    }
    #endregion //Accessors
}
