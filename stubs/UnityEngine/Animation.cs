// Stand-in for the Unity engine: Animator parameters and the legacy Animation (kept values, no curves, no pose).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Keeps the parameters set on it; GetTriggerCount is a host control (how often a trigger was set).</summary>
    public class Animator : Behaviour
    {
        List<string> mNames = new List<string>();
        List<float> mValues = new List<float>();

        public void SetFloat(string inName, float inValue) { Set(inName, inValue); }
        public void SetBool(string inName, bool inValue) { Set(inName, inValue ? 1f : 0f); }
        public void SetInteger(string inName, int inValue) { Set(inName, inValue); }
        public void SetTrigger(string inName) { Set(inName, Get(inName) + 1f); }
        public float GetFloat(string inName) { return Get(inName); }
        public bool GetBool(string inName) { return Get(inName) != 0f; }
        public int GetInteger(string inName) { return (int)Get(inName); }
        public int GetTriggerCount(string inName) { return (int)Get(inName); }

        float Get(string inName)
        {
            int i = mNames.IndexOf(inName);
            return i < 0 ? 0f : mValues[i];
        }

        void Set(string inName, float inValue)
        {
            int i = mNames.IndexOf(inName);
            if (i < 0) { mNames.Add(inName); mValues.Add(inValue); }
            else mValues[i] = inValue;
        }
    }

    public class AnimationClip : Object { }

    /// <summary>The state of the Animation's clip: a view on the time the Animation keeps.</summary>
    public sealed class AnimationState
    {
        readonly Animation mAnimation;
        internal AnimationState(Animation inAnimation) { mAnimation = inAnimation; }
        public float time { get { return mAnimation.mTime; } set { mAnimation.mTime = value; } }
    }

    /// <summary>One clip; anim[clip.name] is its state. Play marks it playing; Sample has no curves to apply.</summary>
    public class Animation : Behaviour
    {
        public AnimationClip clip;
        internal float mTime;
        bool mIsPlaying;

        public AnimationState this[string inName]
        {
            get { return clip != null && clip.name == inName ? new AnimationState(this) : null; }
        }

        public bool isPlaying { get { return mIsPlaying; } }
        public bool Play() { mIsPlaying = clip != null; return mIsPlaying; }
        public void Sample() { }
    }
}
