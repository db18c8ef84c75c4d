/*
 * Keeps one persistent registry of bool, float, int and string stat components, built by cloning
 * every prefab under the Resources "Stats" folder and sorting each clone by the stat components it
 * carries. Instance creates the host object on first use, and Unity runs Awake during
 * AddComponent, so the lists are filled before Instance returns. A prefab carrying several stat
 * types lands in several lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class NoStats : MonoBehaviour {

    private static NoStats sInstance;
    
	private List<NoStatBool> mBoolStats;
	private List<NoStatFloat> mFloatStats;
    private List<NoStatInt> mIntStats;
	private List<NoStatString> mStringStats;

	public static NoStats Instance() {
		
		if (sInstance == null) {			
			GameObject obj = new GameObject("NoStats");
			sInstance = obj.AddComponent<NoStats>();			
		}
		
		return sInstance;
	}
	
	void Awake() {
        
		// A later copy destroys itself at once, so only the first instance owns the lists;
		// DontDestroyOnLoad keeps that one alive across scene loads.
		if (sInstance != null) {
		
            DestroyImmediate(this.gameObject);
            return;
		}
		
		sInstance = this;
		DontDestroyOnLoad(this.gameObject);
      
		mBoolStats = new List<NoStatBool>();
		mFloatStats = new List<NoStatFloat>();
		mIntStats = new List<NoStatInt>();
		mStringStats = new List<NoStatString>();

		GameObject obj;

		// Load all necessary Stat initializers from Resources.
		Object[] resources = Resources.LoadAll("Stats");
		
		for (int i = 0; i < resources.Length; ++i) {
		
			// Initialize the Stat Object

			obj = Instantiate(resources[i]) as GameObject;
			// Parenting under this object gives each stat clone the same lifetime across scene
			// loads.
			obj.transform.parent = this.transform;

			if (obj.GetComponent<NoStatBool>() != null) {
				mBoolStats.Add(obj.GetComponent<NoStatBool>());
			}
			
			if (obj.GetComponent<NoStatFloat>() != null) {
				mFloatStats.Add(obj.GetComponent<NoStatFloat>());
			}
			
			if (obj.GetComponent<NoStatInt>() != null) {
				mIntStats.Add(obj.GetComponent<NoStatInt>());
			}
			
			if (obj.GetComponent<NoStatString>() != null) {
				mStringStats.Add(obj.GetComponent<NoStatString>());
			}
		}
	}

    public NoStatBool GetBoolStat(string inKey) {

		
		// This is a linear scan in load order, so the first stat with a matching key wins and any
		// later duplicate key is never returned.
		for (int i = 0; i < mBoolStats.Count; ++i) {
			
			if (mBoolStats[i].mKey == inKey) {
				return mBoolStats[i];
			}
		}
		
		Debug.Log("NoStats: GetBoolStat: " + inKey +" Not Found");
		// An unknown key only logs a message and returns null, so callers must check the result.
		return null;


    }
	
	public NoStatFloat GetFloatStat(string inKey) {
		
		for (int i = 0; i < mFloatStats.Count; ++i) {
			
			if (mFloatStats[i].mKey == inKey) {
				return mFloatStats[i];
			}
		}
		
		Debug.Log("NoStats: GetFloatStat: " + inKey +" Not Found");
		return null;
		
		
    }

    public NoStatInt GetIntStat(string inKey) {
		
		for (int i = 0; i < mIntStats.Count; ++i) {

			if (mIntStats[i].mKey == inKey) {
				return mIntStats[i];
			}
		}

		Debug.Log("NoStats: GetIntStat: " + inKey +" Not Found");
		return null;
	}

	public NoStatString GetStringStat(string inKey) {
		
		for (int i = 0; i < mStringStats.Count; ++i) {
			
			if (mStringStats[i].mKey == inKey) {
				return mStringStats[i];
			}
		}
		
		Debug.Log("NoStats: GetStringStat: " + inKey +" Not Found");
		return null;
	}

    public void ResetAllStats() {

        for (int i = 0; i < mBoolStats.Count; ++i) {
			mBoolStats[i].Reset();
		}

		for (int i = 0; i < mFloatStats.Count; ++i) {
			mFloatStats[i].Reset();
		}
		
		for (int i = 0; i < mIntStats.Count; ++i) {
            mIntStats[i].Reset();
		}
		
		for (int i = 0; i < mStringStats.Count; ++i) {
			mStringStats[i].Reset();
		}
		
        // Pending PlayerPrefs changes are written to disk once, after every list has been reset.
        PlayerPrefs.Save();
    }
	
}
