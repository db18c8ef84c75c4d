/*
 * Keeps one bool under mKey, stored as 1 or 0 in PlayerPrefs, or through NoMathEncryption when
 * mIsEncrypted is set. Awake loads it and Start reports it once to HandleStatChanged listeners. It
 * is written back on destroy, on quit and on pause, and each write raises HandleSaveStat and
 * flushes PlayerPrefs.
 */
using UnityEngine;

public class NoStatBool : MonoBehaviour {

	public delegate void OnStatChanged(bool inBool);

	public event OnStatChanged HandleStatChanged;
	public event OnStatChanged HandleSaveStat;

	public bool mIsEncrypted = false;
	
	public string mKey = "NoStatBool";
	public bool mInitialBool = false;

	private bool mBool = false;

	public bool value {
		get {
			return mBool;
		}
		// Setting value notifies listeners but does not save.
		set {
			SetStat(value);
		}
	}

	void Awake() {

		int defaultVal = mInitialBool ? 1 : 0;

		if (mIsEncrypted) {
			// Any stored value other than 1 reads as false.
			mBool = (NoMathEncryption.GetInt(mKey, defaultVal) == 1) ? true : false;
		} else {
			mBool = (PlayerPrefs.GetInt(mKey, defaultVal) == 1) ? true : false;
		}         

	}


	void Start() {		

		if (HandleStatChanged != null) {
			HandleStatChanged(mBool);
		}
	}
		
	void OnDestroy() {
		
		int val = mBool ? 1 : 0;

		if (mIsEncrypted) {
			NoMathEncryption.SetInt(mKey, val);
		} else {
			PlayerPrefs.SetInt(mKey, val);
		}
		
		if (HandleSaveStat != null) {
			HandleSaveStat(mBool);
		}
		
		PlayerPrefs.Save();
	}
	
	void OnApplicationQuit() {
		
		int val = mBool ? 1 : 0;
		
		if (mIsEncrypted) {
			NoMathEncryption.SetInt(mKey, val);
		} else {
			PlayerPrefs.SetInt(mKey, val);
		}
		
		if (HandleSaveStat != null) {
			HandleSaveStat(mBool);
		}
		
		PlayerPrefs.Save();
	}
	
	void OnApplicationPause(bool inIsPaused) {
		
		if (!inIsPaused) {
			return; // the game is resuming so do not save
		}

		int val = mBool ? 1 : 0;
		
		if (mIsEncrypted) {
			NoMathEncryption.SetInt(mKey, val);
		} else {
			PlayerPrefs.SetInt(mKey, val);
		}
		
		if (HandleSaveStat != null) {
			HandleSaveStat(mBool);
		}
		
		PlayerPrefs.Save();

	}
	
	public static NoStatBool Find(string inKey) {
		
		// Returns the first loaded component whose key matches, or null; FindObjectsOfType skips
		// inactive objects.
		NoStatBool[] stats = GameObject.FindObjectsOfType(typeof(NoStatBool)) as NoStatBool[];
		
		for (int i = 0; i < stats.Length; ++i) {
			
			if(stats[i].mKey == inKey) {
                
                // Make sure this NoStat dosent get used twice as initial value shit will occur
                return stats[i];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Reloads from storage, replacing any value not yet saved.
	/// </summary>
	public void Init() {
		this.Awake();
	}

    public void Reset() {
        // Restores mInitialBool and saves it at once.
        this.SetStat(this.mInitialBool, true);
    }
	
	public void SetStat(bool inBool) {
		
		this.mBool = inBool;
        		
		if (this.HandleStatChanged != null) {
			this.HandleStatChanged(this.mBool);
		}

	}

	public void SetStat(bool inBool, bool inIsSave) {
		
		SetStat(inBool); // refresh values and or persist them immediately!
		
		if (inIsSave) {
			
			// Save listeners run before the value is written below.
			if (this.HandleSaveStat != null) {
				this.HandleSaveStat(this.mBool);
			}
			
			if (mIsEncrypted) {
				NoMathEncryption.SetInt(mKey, (this.mBool ? 1 : 0));
			} else {
				PlayerPrefs.SetInt(mKey, (this.mBool ? 1 : 0));
			}
			
			PlayerPrefs.Save();
		}

	}

}
