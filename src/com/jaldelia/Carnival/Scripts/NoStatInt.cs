/*
 * Int stat persisted under mKey in the same way as the other stat components, with two additions.
 * mIsConstant pins the value to mInitialInt. OverrideInitial lets a caller supply a starting
 * value, but only when no saved value existed at load time. Loading, the one-time Start
 * notification and the destroy, quit and pause saves follow the same pattern.
 */
using UnityEngine;

public class NoStatInt : MonoBehaviour {

    public delegate void OnStatChanged(int inInt);

    public event OnStatChanged HandleStatChanged;
    public event OnStatChanged HandleSaveStat;
    
	public bool mIsDebugLog = false;

	public bool mIsEncrypted = false;
    public bool mIsConstant = false;

    public string mKey = "NoStatInt";
	public int mInitialInt = 0;

    private bool mIsInitial;

    private int mInt = 0;

    public int value {
        get {
            return mInt;
        }
    }

    void Awake() {

        // Checks PlayerPrefs for mKey whatever mIsEncrypted is; OverrideInitial relies on this
        // flag.
        mIsInitial = PlayerPrefs.HasKey(mKey) ? false : true; // is it set?

        // A constant ignores storage on load, though the save hooks still write mInt back.
        if (mIsConstant) {
            mInt = mInitialInt;
        } else {

            if (mIsEncrypted) {
                mInt = NoMathEncryption.GetInt(mKey, mInitialInt);
            } else {
                
                mInt = PlayerPrefs.GetInt(mKey, mInitialInt);
            }
        }

        if (mIsDebugLog) {
			Debug.Log(mInt);
		}
		
    }

    void Start() {

		if (HandleStatChanged != null) {
			HandleStatChanged(mInt);
		}
		
		if (mIsDebugLog) {
			Debug.Log("NoStatInt:" + mKey + ": " + mInt);
		}
	}
	
	/// <summary>
	/// Replaces the value only if the key was missing at Awake and the value still equals
	/// mInitialInt. For example, with mInitialInt 0, OverrideInitial(5) sets 5 without saving, and
	/// a later OverrideInitial(7) does nothing.
	/// </summary>
	public void OverrideInitial(int inInitial) {
		
		// if the initial hasn't been set set it here!
		
		if (mIsInitial && mInt == mInitialInt) {
			SetStat(inInitial, false);
		}

        mIsInitial = false; // shouldn't be initialized again!
	}
	
    void OnDestroy() {

        if (mIsEncrypted) {
            NoMathEncryption.SetInt(mKey, mInt);
        } else {
            PlayerPrefs.SetInt(mKey, mInt);
        }

		if (this.HandleSaveStat != null) {
			this.HandleSaveStat(this.mInt);
		}

        PlayerPrefs.Save();
	}
	
	void OnApplicationQuit() {

        if (mIsEncrypted) {
            NoMathEncryption.SetInt(mKey, mInt);
        } else {
            PlayerPrefs.SetInt(mKey, mInt);
        }

		if (this.HandleSaveStat != null) {
			this.HandleSaveStat(this.mInt);
		}

        PlayerPrefs.Save();
	}
	
	void OnApplicationPause(bool inIsPaused) {
        
        if (!inIsPaused) {
            return; // the game is resuming so do not save
        }

        if (mIsEncrypted) {
            NoMathEncryption.SetInt(mKey, mInt);
        } else {
            PlayerPrefs.SetInt(mKey, mInt);
        }

		if (this.HandleSaveStat != null) {
			this.HandleSaveStat(this.mInt);
		}

        PlayerPrefs.Save();

	}
    
	public static NoStatInt Find(string inKey) {

		NoStatInt[] stats = GameObject.FindObjectsOfType(typeof(NoStatInt)) as NoStatInt[];
		
		for (int i = 0; i < stats.Length; ++i) {
			
			if(inKey == stats[i].mKey) {
                
                // Make sure this NoStat dosent get used twice as initial value shit will occur
                return stats[i];
			}
		}
		
		return null;
	}

    public void Init() {
        // Re-running Awake reloads the value and recomputes mIsInitial, so OverrideInitial can
        // apply again if the key is still absent.
        this.Awake();
    }

    public void Reset() {
        this.SetStat(this.mInitialInt, true);
    }
	
	public void SetStat(int inInt) {
		
		// A constant drops every change, including one from Reset.
		if (mIsConstant) {
			return;
		}
		
		if (mIsDebugLog) {
			Debug.Log("NoStatInt:SetStat:" + mKey + ":" + inInt);
		}

        this.mInt = inInt;


        if (this.HandleStatChanged != null) {
            this.HandleStatChanged(this.mInt);
        }

    }

    public void SetStat(int inInt, bool inIsSave) {

		if (mIsConstant) {
			return;
		}
		
        SetStat(inInt); // refresh values and or persist them immediately!

        if (inIsSave) {
            
            if (mIsEncrypted) {
                NoMathEncryption.SetInt(mKey, this.mInt);
            } else {
                PlayerPrefs.SetInt(mKey, this.mInt);
            }

            if (this.HandleSaveStat != null) {
                this.HandleSaveStat(this.mInt);
            }

            PlayerPrefs.Save();
        }
    }

}
