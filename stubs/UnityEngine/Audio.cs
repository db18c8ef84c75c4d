// Stand-in for the Unity engine: audio sources, clips and the listener (their state only, no sound).
namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioListener : Behaviour { }

    /// <summary>Play/Stop/Pause only change isPlaying; a source plays until stopped or paused.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool mute;
        public float volume = 1f, pitch = 1f;
        bool mIsPlaying;

        public bool isPlaying { get { return mIsPlaying; } }
        public void Play() { mIsPlaying = true; }
        public void Stop() { mIsPlaying = false; }
        public void Pause() { mIsPlaying = false; }
    }
}
