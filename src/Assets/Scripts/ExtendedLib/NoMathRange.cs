/*
 * Holds a serialized float range and a current value that the setters keep clamped between min and
 * max, and draws random numbers from that range. Changing min or max pulls the stored value back
 * inside the range, and the value setter clamps its input before storing it.
 */
using System;
using UnityEngine;

[Serializable]
public class NoMathRange
{
    [SerializeField]
    private float mMin;
    [SerializeField]
    private float mMax;
    [SerializeField]
    private float mValue;

    public NoMathRange()
    {
        min = mMin;
        max = mMax;
    }

    public NoMathRange(float inMin, float inMax)
    {
        min = inMin;
        max = inMax;
    }


    public float distance
    {
        get { return Mathf.Abs(mMax - mMin); }
    }

    public float min
    {
        get { return mMin; }
        set
        {
            mMin = value;
            if (mValue < mMin) mValue = mMin;
        }
    }

    public float max
    {
        get { return mMax; }
        set
        {
            mMax = value;
            if (mValue > mMax) mValue = mMax;
        }
    }

    public float value
    {
        get { return mValue; }
        set
        {
            if (value < mMin)
            {
                value = mMin;
            }
            else if (value > mMax)
            {
                value = mMax;
            }

            mValue = value;
        }
    }


    public float GetRandomFloat()
    {
        return UnityEngine.Random.Range(mMin, mMax);
    }

    /// <summary>
    /// Unity's int overload of Random.Range excludes the max, and both bounds are truncated toward
    /// zero first, so a range of 1.9 to 4.7 yields 1, 2 or 3.
    /// </summary>
    public int GetRandomInt()
    {
        return UnityEngine.Random.Range((int) mMin, (int) mMax);
    }
}
