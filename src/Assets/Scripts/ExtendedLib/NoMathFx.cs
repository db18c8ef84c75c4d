using UnityEngine;

// Easing curves; each goes from start at 0 to end at 1 (Bounce from 0 back to 0)
public static class NoMathFx
{
    public static float Lerp(float inStart, float inEnd, float inValue)
    {
        return ((1.0f - inValue) * inStart) + (inValue * inEnd);
    }

    // Eases in and out
    public static float Hermite(float inStart, float inEnd, float inValue)
    {
        return Lerp(inStart, inEnd, inValue * inValue * (3.0f - 2.0f * inValue));
    }

    // Eases in: starts slow, ends fast (the second quarter of a sine wave)
    public static float Sinerp(float inStart, float inEnd, float inValue)
    {
        return Lerp(inStart, inEnd, 1.0f + Mathf.Sin((inValue - 1.0f) * Mathf.PI * 0.5f));
    }

    // Eases out: starts fast, ends slow (the cosine's quarter before its peak)
    public static float Coserp(float inStart, float inEnd, float inValue)
    {
        return Lerp(inStart, inEnd, Mathf.Sin(inValue * Mathf.PI * 0.5f));
    }

    // Overshoots the end, bounces back and settles on it
    public static float Berp(float inStart, float inEnd, float inValue)
    {
        inValue = Mathf.Clamp01(inValue);
        inValue = (Mathf.Sin(inValue * Mathf.PI * (0.2f + 2.5f * inValue * inValue * inValue)) * Mathf.Pow(1.0f - inValue, 2.2f) + inValue) * (1.0f + (1.2f * (1.0f - inValue)));
        return inStart + (inEnd - inStart) * inValue;
    }

    // Flat bounce: quicker and lower bounces from 0 back to rest at 0 (at 0 and 1 it is 0, as a shake needs)
    public static float Bounce(float inValue)
    {
        return Mathf.Abs(Mathf.Sin(2.0f * Mathf.PI * inValue * (inValue + 2.0f)) * (1.0f - inValue));
    }

    public static float SmoothStep(float inX, float inMin, float inMax)
    {
        inX = Mathf.Clamp(inX, inMin, inMax);
        float v = (inX - inMin) / (inMax - inMin);
        return v * v * (3.0f - 2.0f * v);
    }
}
