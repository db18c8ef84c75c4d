/*
 * Keeps one persistent background music player. The first instance to wake becomes sInstance and
 * survives scene loads, and later copies destroy themselves. Clips come from Resources and are
 * unloaded before they are replaced.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class NoSoundMusic : MonoBehaviour {
    //private member variables

    public static NoSoundMusic sInstance = null;
    private AudioSource mAudioSource = null;

    //private member functions
    void Awake() {
        if (NoSoundMusic.sInstance == null) {
            NoSoundMusic.sInstance = this;
            this.mAudioSource = GetComponent<AudioSource>();
            DontDestroyOnLoad(gameObject);
        }
        else {
            Destroy(gameObject);
        }
    }

    public bool isMusicLoaded {
        get {
            return (this.mAudioSource.clip == null) ? false : true;
        }
    }

    public void LoadMusic(string inFileDir) {
        // The old clip is unloaded first, so a failed load leaves no clip rather than the old one.
        if (this.mAudioSource.clip != null) {
            this.UnloadMusic();
        }

        AudioClip aClip = Resources.Load(inFileDir) as AudioClip;

        if (aClip != null) {
            this.mAudioSource.clip = aClip;
        }
    }

    public void Mute(bool inIsMute) {
        this.mAudioSource.mute = inIsMute;
    }

    public void Play() {
        // Returning early keeps a repeated Play call from restarting a running track from the
        // beginning.
        if (this.mAudioSource.isPlaying) {
            return;
        }
        this.mAudioSource.Play();
    }

    public void Pause() {
        this.mAudioSource.Pause();
    }

    public void Stop() {
        this.mAudioSource.Stop();
    }

    public void UnloadMusic() {
        if (this.mAudioSource.clip != null) {
            AudioClip aClip = this.mAudioSource.clip;
            this.mAudioSource.clip = null;
            Resources.UnloadAsset(aClip);
        }
    }
}
