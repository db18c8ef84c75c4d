/*
 * Manages the scene's AudioSources by name. Awake can first clone one source into several copies
 * for a random-source key. It then registers every AudioSource the scene search finds into
 * index-aligned lists and arrays, with a name-to-index dictionary. Play calls turn a random-source
 * key into one registered copy that is not playing, then look up the source by index. Awake must
 * run before any other method, because it builds all of this shared state. The global mute flag
 * blocks Play and Pause, while the per-source Mute and UnMute only toggle AudioSource.mute.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// Sound management
public class NoSound : MonoBehaviour {
	
	/// <summary>
	/// Groups several source names under one key, so that Play with the key picks one of them at
	/// random.
	/// </summary>
	[System.Serializable]
    public class RandomSourceDefinition {
		public bool mIsAutocreateFromSingleSource = false;
		public AudioSource mAutoCreateAudioSource = null;
		public int mAutoCreateCount = 2;
		public string mKey = "Key";
        public string[] mAudioSourceNames = null;
        [HideInInspector]
        public int mLastIndex = -1;
    }

    public bool mIsDebugLog;
    public bool mIsMuted = false;

    /// <summary>
    /// Set in Awake, so if several instances exist, the last one to wake overwrites it.
    /// </summary>
    public static NoSound sInstance;
	
    public RandomSourceDefinition[] mRandomSourceDefinitions;

    /// <summary>
    /// Maps a source name to one index shared by mAudioSources, mTransforms and mAudioSourceNames,
    /// which must stay aligned.
    /// </summary>
    private Dictionary<string, int> mAudioSourceIndexes;
    /// <summary>
    /// Used only as a set of random-source keys; the stored values are ignored. Hashtable.Add
    /// throws if two definitions share an mKey.
    /// </summary>
    private Hashtable mRandomSourceKeys;
    private List<AudioSource> mAudioSources;
    /// <summary>
    /// Scratch list of candidate slots, cleared and refilled on every random pick.
    /// </summary>
    private List<int> mRandomSourceIndexes;    
    private string[] mAudioSourceNames;
    private Transform[] mTransforms;
	
    void Awake () {
        sInstance = this;
        mRandomSourceIndexes = new List<int>();
		for (int i=0; i<mRandomSourceDefinitions.Length; i++) {
			RandomSourceDefinition r = mRandomSourceDefinitions[i];
			// Example: with a count of 3 and a source named "Hit", clones named "Hit1" and "Hit2"
			// are made and the original is renamed "Hit0", giving the names
			// {"Hit0","Hit1","Hit2"}.
			if (r.mIsAutocreateFromSingleSource && r.mAutoCreateCount>1 && r.mAutoCreateAudioSource!=null) {
				r.mAudioSourceNames = new string[r.mAutoCreateCount];
				// Starts at 1 because slot 0 is kept for the original source.
				for (int j=1; j<r.mAutoCreateCount; j++) {
					GameObject go = GameObject.Instantiate(r.mAutoCreateAudioSource.gameObject) as GameObject;
					go.name = r.mAutoCreateAudioSource.name+j.ToString();
					NoUtil.Parent(r.mAutoCreateAudioSource.transform.parent,go.transform,true);
					r.mAudioSourceNames[j] = go.name;
				}
				r.mAutoCreateAudioSource.name = r.mAutoCreateAudioSource.name+"0";
				r.mAudioSourceNames[0] = r.mAutoCreateAudioSource.name;
			}
		}
        // Runs after cloning, so the clones are found and registered as well. Sources added later
        // must go through AddAudioSource.
        AudioSource[] aSources = FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
        mAudioSources = new List<AudioSource>();
        for (int i = 0; i < aSources.Length; i++) {
            mAudioSources.Add(aSources[i]);
        }
        mAudioSourceIndexes = new Dictionary<string, int>();
        for (int i = 0; i < mAudioSources.Count; i++) {
            // With duplicate names, the source found later overwrites the earlier index, so only
            // that one can be reached by name.
            mAudioSourceIndexes[mAudioSources[i].name] = i;
        }
		mTransforms = new Transform[mAudioSources.Count];
		for (int i=0; i<mAudioSources.Count; i++) {
			mTransforms[i] = mAudioSources[i].transform;
		}
        mRandomSourceKeys = new Hashtable();
        for (int i = 0; i < mRandomSourceDefinitions.Length; i++) {
            mRandomSourceKeys.Add(mRandomSourceDefinitions[i].mKey, true);
        }
        mAudioSourceNames = new string[mAudioSources.Count];
        for (int i = 0; i < mAudioSources.Count; i++) {
            mAudioSourceNames[i] = mAudioSources[i].name;
        }
	}	
	
    /// <summary>
    /// Appends the source and grows both arrays by one, so all indexes stay aligned. A duplicate
    /// name repoints the lookup to the new source.
    /// </summary>
    public void AddAudioSource(AudioSource inSource) {
        mAudioSources.Add(inSource);
        mAudioSourceIndexes[inSource.name] = mAudioSources.Count - 1;
        System.Array.Resize(ref mTransforms, mAudioSources.Count);
        mTransforms[mAudioSources.Count - 1] = inSource.transform;
        System.Array.Resize(ref mAudioSourceNames, mAudioSources.Count);
        mAudioSourceNames[mAudioSources.Count - 1] = inSource.name;
    }

    // Return audio source associated with this audio source name
    public AudioSource GetAudioSource(string inAudioSourceName) {
        if (!mAudioSourceIndexes.ContainsKey(inAudioSourceName)) {
            return null;
        }
        int i = mAudioSourceIndexes[inAudioSourceName];
        return mAudioSources[i];
    }

    // Return true if this key for random source
    private bool GetIsRandomAudio(string inKey) {
        return mRandomSourceKeys.Contains(inKey);
    }

    // Return Audio source name of random source
    private string GetRandomAudioSourceName(string inKey) {
        // Candidates are slots other than mLastIndex whose name is registered and whose source is
        // not playing. Example: names {A0,A1,A2}, last pick 1, A0 playing; only slot 2 qualifies,
        // so A2 is returned and mLastIndex becomes 2. With no candidate, slot 0 is used whatever
        // its state.
        int i = 0;
        for (int j = 0; j < mRandomSourceDefinitions.Length; j++) {
            if (inKey == mRandomSourceDefinitions[j].mKey) {
                RandomSourceDefinition rsd = mRandomSourceDefinitions[j];
                mRandomSourceIndexes.Clear();
                for (int k = 0; k < rsd.mAudioSourceNames.Length; k++) {
                    if ((k != rsd.mLastIndex) && mAudioSourceIndexes.ContainsKey(rsd.mAudioSourceNames[k]) && (!mAudioSources[mAudioSourceIndexes[rsd.mAudioSourceNames[k]]].isPlaying)) {
                        mRandomSourceIndexes.Add(k);
                    }
                }
                if (mRandomSourceIndexes.Count > 0) {
                    // The int overload of Random.Range excludes its upper bound, so the result is
                    // always a valid index into the list.
                    i = mRandomSourceIndexes[Random.Range(0, mRandomSourceIndexes.Count)];
                } 
                rsd.mLastIndex = i;
                return rsd.mAudioSourceNames[i];
            }
        }
        // A key with no matching definition is returned unchanged and is then treated as a plain
        // source name.
        return inKey;
    }
	
	public Transform GetTransform(string inAudioSourceName) {
		if (!mAudioSourceIndexes.ContainsKey(inAudioSourceName)) {
			return null;
		}
		int i = mAudioSourceIndexes[inAudioSourceName];
		return mTransforms[i];
	}

    // Mute all AudioSources.
    public void MuteAll() {
        // Stops the playing sources and sets the flag, but leaves each AudioSource.mute untouched.
        // UnMuteAll only clears the flag and restarts nothing.
        this.mIsMuted = true;
        for (int ia = 0; ia < this.mAudioSources.Count; ia++) {
            if (this.mAudioSources[ia].isPlaying) {
                this.mAudioSources[ia].Stop();
            }
        }
    }

    // Mute Specific AudioSource by name.
    public void Mute(string inAudioSourceName) {
        if (!this.mAudioSourceIndexes.ContainsKey(inAudioSourceName)) {
            return;
        }
        // Only silences the output, so the source keeps playing. This is independent of mIsMuted.
        this.mAudioSources[this.mAudioSourceIndexes[inAudioSourceName]].mute = true;
    }

    // Pause Specific AudioSource by name.
    public void Pause(string inAudioSourceName) {
        // Pause is also refused while globally muted, so a source left playing cannot be paused
        // then.
        if (this.mIsMuted || !this.mAudioSourceIndexes.ContainsKey(inAudioSourceName)) {
            if (this.mIsDebugLog) {
                if (this.mIsMuted) {
                    UnityEngine.Debug.Log("NoSound: this.mIsMute");
                }
                else {
                    UnityEngine.Debug.Log("NoSound: AudioSource " + inAudioSourceName + " Not Found");
                }
            }
            return;
        }

        if (this.mIsDebugLog) {
            Debug.Log("NoSound:Play:" + inAudioSourceName);
        }

        int i = this.mAudioSourceIndexes[inAudioSourceName];
        AudioSource aSource = this.mAudioSources[i];

        if (aSource.isPlaying) {
            aSource.Pause();
        }
    }

    // Private method to play an Specific AudioSource by name.
    private void PlayAudio(string inAudioSourceName) {
        if (this.mIsDebugLog) {
            Debug.Log("NoSound:Play:" + inAudioSourceName);
        }
        int i = this.mAudioSourceIndexes[inAudioSourceName];
        AudioSource aSource = this.mAudioSources[i];

        // An already playing source is not restarted, but the pitch or position set by the
        // overloads still applies to it.
        if (!aSource.isPlaying) {
            aSource.Play();
        }
    }

    // Method to play an Specific AudioSource by name & key.
    public void Play(string inAudioSourceName) {
        // The key is resolved before the mute and name checks, so mLastIndex advances even when
        // nothing plays.
        if (GetIsRandomAudio(inAudioSourceName)) {
            inAudioSourceName = GetRandomAudioSourceName(inAudioSourceName);
        }
        if (this.mIsMuted || !this.mAudioSourceIndexes.ContainsKey(inAudioSourceName)) {
            return;
        }
        this.PlayAudio(inAudioSourceName);
    }

    // Method to play an Specific AudioSource by name & key with pitch.
    public void Play(string inAudioSourceName, float inPitch) {
        if (GetIsRandomAudio(inAudioSourceName)) {
            inAudioSourceName = GetRandomAudioSourceName(inAudioSourceName);
        }
        if (this.mIsMuted || !this.mAudioSourceIndexes.ContainsKey(inAudioSourceName)) {
            return;
        }
        int i = this.mAudioSourceIndexes[inAudioSourceName];
        this.mAudioSources[i].pitch = inPitch;
        this.PlayAudio(inAudioSourceName);
    }

    // Method to play an Specific AudioSource by name & key with position that sound will be.
    public void Play(string inAudioSourceName, Vector3 inPos) {
        if (GetIsRandomAudio(inAudioSourceName)) {
            inAudioSourceName = GetRandomAudioSourceName(inAudioSourceName);
        }
        if (this.mIsMuted || !this.mAudioSourceIndexes.ContainsKey(inAudioSourceName)) {
            return;
        }
        int i = this.mAudioSourceIndexes[inAudioSourceName];
		// Moves the source's cached transform, so later plays start from this position until it is
		// changed again.
		this.mTransforms[i].position = inPos;
        this.PlayAudio(inAudioSourceName);
    }

    // Method to play an Specific AudioSource by name & key with position and pitch.
    public void Play(string inAudioSourceName, Vector3 inPos, float inPitch) {
        if (GetIsRandomAudio(inAudioSourceName)) {
            inAudioSourceName = GetRandomAudioSourceName(inAudioSourceName);
        }
        if (this.mIsMuted || !this.mAudioSourceIndexes.ContainsKey(inAudioSourceName)) {
            return;
        }
        int i = this.mAudioSourceIndexes[inAudioSourceName];
		this.mTransforms[i].position = inPos;
        this.mAudioSources[i].pitch = inPitch;
        this.PlayAudio(inAudioSourceName);
    }

    // Method to set audio volume.
    public void SetVolume(string inAudioSourceName, float inVolume) {
        if (!this.mAudioSourceIndexes.ContainsKey(inAudioSourceName)) {
            return;
        }
        this.mAudioSources[this.mAudioSourceIndexes[inAudioSourceName]].volume = inVolume;
    }

    // Method to stop the playing AudioSource.
    public void Stop(string inAudioSourceName) {
        if (!this.mAudioSourceIndexes.ContainsKey(inAudioSourceName)) {
            return;
        }
        int i = this.mAudioSourceIndexes[inAudioSourceName];
        AudioSource aSource = this.mAudioSources[i];

        if (aSource.isPlaying) {
            aSource.Stop();
        }
    }

    // Method to set audio pitch.
    public void Pitch(string inAudioSourceName, float inPitch) {
        if (!this.mAudioSourceIndexes.ContainsKey(inAudioSourceName)) {
            return;
        }
        int i = this.mAudioSourceIndexes[inAudioSourceName];
        AudioSource aSource = this.mAudioSources[i];
        aSource.pitch = inPitch;
    }

    // Method to unmute all AudioSources.
    public void UnMuteAll() {
        mIsMuted = false;
    }

    // Method to unmute an AudioSource.
    public void UnMute(string inAudioSourceName) {
        if (!mAudioSourceIndexes.ContainsKey(inAudioSourceName)) {
            return;
        }
        mAudioSources[mAudioSourceIndexes[inAudioSourceName]].mute = false;
    }

    // Method to return an audio list.
    public string[] audioSourceNames {
        // Returns the internal array itself, so changes made by the caller alter this component's
        // list.
        get { return this.mAudioSourceNames; }
    }
}
