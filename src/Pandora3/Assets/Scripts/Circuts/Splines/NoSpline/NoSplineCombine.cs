/*
 * Holds an inspector-set array of NoSpline components and adds no behaviour.
 */
using UnityEngine;


public class NoSplineCombine : MonoBehaviour
{
    #region Public Vars
    public NoSpline[] mSplines;
    #endregion //Public Vars
}
