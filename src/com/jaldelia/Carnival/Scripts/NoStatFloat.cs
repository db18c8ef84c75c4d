/*
 * Float counterpart of the bool stat. Awake loads the value under mKey from PlayerPrefs or
 * NoMathEncryption, Start reports it once, and Save runs on destroy, quit and pause. value is
 * read-only, so changes go through SetStat.
 */
using UnityEngine;

public class NoStatFloat : MonoBehaviour {

    public delegate void OnStatChanged(float inFloat);

    public event OnStatChanged HandleStatChanged;
    public event OnStatChanged HandleSaveStat;
	
	public bool mIsEncrypted = false;
	
    public string mKey = "NoStatFloat";
    public float mInitialFloat = 0.0f;

    private float mFloat = 0.0f;
	
    public float value {
        get {
            return mFloat;
        }
    }
	

	void Awake() {
		
		if (mIsEncrypted) {
			mFloat = NoMathEncryption.GetFloat(mKey, mInitialFloat);
		} else {
			mFloat = PlayerPrefs.GetFloat(mKey, mInitialFloat);
		}         
		
	}
	
	
	void Start() {
		
		
		if (HandleStatChanged != null) {
			HandleStatChanged(mFloat);
		}
	}
	
	void OnDestroy() {
        Save();
	}
	
	void OnApplicationQuit() {
        Save();
	}
	
	void OnApplicationPause(bool inIsPaused) {

        if (!inIsPaused) {
            return; // the game is resuming so do not save
        }

        Save();
	}
    
	
	public void Init() {
		// Reloads from storage, dropping any value not yet saved.
		this.Awake();
	}

    public void Reset() {
        // Restores mInitialFloat and saves it at once.
        this.SetStat(this.mInitialFloat, true);
    }

    /// <summary>
    /// Writes first, then raises HandleSaveStat, then flushes PlayerPrefs, which also runs on the
    /// encrypted path.
    /// </summary>
    private void Save() {

        if (mIsEncrypted) {
            NoMathEncryption.SetFloat(mKey, this.mFloat);
        } else {                        
            PlayerPrefs.SetFloat(mKey, this.mFloat);
        }

        if (this.HandleSaveStat != null) {
            this.HandleSaveStat(this.mFloat);
        }

        PlayerPrefs.Save();
    }
	
	public void SetStat(float inFloat) {

        this.mFloat = inFloat;

		if (this.HandleStatChanged != null) {
			this.HandleStatChanged(this.mFloat);
		}

	}

    public void SetStat(float inFloat, bool inIsSave) {

        SetStat(inFloat); // refresh values and or persist them immediately!

        if (inIsSave) {
            Save();
        }
       
	}

}
