/*
 * String stat component. Awake loads the value under mKey from PlayerPrefs or NoMathEncryption,
 * falling back to mInitialString, and Start passes it once to HandleStatChanged. Destroy, quit and
 * pause each write it back, raise HandleSaveStat and flush PlayerPrefs.
 */
using UnityEngine;

public class NoStatString : MonoBehaviour {

    public delegate void OnStatChanged(string inString);

    public event OnStatChanged HandleStatChanged;
    public event OnStatChanged HandleSaveStat;
	
	public bool mIsEncrypted = false;
	
    public string mKey = "NoStatString";
    public string mInitialString = string.Empty;

    private string mString = string.Empty;

    public string value {
        get {
            return mString;
        }
    }

	void Awake() {
		
		if (mIsEncrypted) {
			mString = NoMathEncryption.GetString(mKey, mInitialString);
		} else {
			mString = PlayerPrefs.GetString(mKey, mInitialString);
		}         
		
	}
	
	
	void Start() {
		
		if (HandleStatChanged != null) {
			HandleStatChanged(mString);
		}

	}

    void OnDestroy() {

        if (mIsEncrypted) {
            NoMathEncryption.SetString(mKey, mString);
        } else {
            PlayerPrefs.SetString(mKey, mString);
        }

        if (this.HandleSaveStat != null) {
            this.HandleSaveStat(this.mString);
        }

        PlayerPrefs.Save();

    }

	void OnApplicationQuit() {

        if (mIsEncrypted) {
            NoMathEncryption.SetString(mKey, mString);
        } else {
            PlayerPrefs.SetString(mKey, mString);
        }

        if (this.HandleSaveStat != null) {
            this.HandleSaveStat(this.mString);
        }

        PlayerPrefs.Save();
	}

	void OnApplicationPause(bool inIsPaused) {

        if (!inIsPaused) {
            return; // the game is resuming so do not save
        }

        if (mIsEncrypted) {
            NoMathEncryption.SetString(mKey, mString);
        } else {
            PlayerPrefs.SetString(mKey, mString);
        }

        if (this.HandleSaveStat != null) {
            this.HandleSaveStat(this.mString);
        }

        PlayerPrefs.Save();
	}

    public void Init() {
        // Reloads from storage, replacing any value not yet saved.
        this.Awake();
    }

    public void Reset() {
        // Restores mInitialString and writes it at once.
        this.SetStat(this.mInitialString, true);
    }
	
	public void SetStat(string inString) {
	
		// Only updates memory and notifies listeners; nothing reaches storage until a save hook
		// runs or SetStat is called with inIsSave.
		this.mString = inString;
		
		if (this.HandleStatChanged != null) {
			this.HandleStatChanged(this.mString);
		}
	
	}

    public void SetStat(string inString, bool inIsSave) {

        this.SetStat(inString);

        if (inIsSave) {

            // Save listeners run before the value is written below.
            if (this.HandleSaveStat != null) {
                this.HandleSaveStat(this.mString);
            }
			
			if (mIsEncrypted) {
				NoMathEncryption.SetString(mKey, this.mString);
			} else {
            	PlayerPrefs.SetString(mKey, this.mString);
			}
			
            PlayerPrefs.Save();
        }

    }
}
