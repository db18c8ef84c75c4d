/*
 * Loads scenes through shared static state. The two-argument Load opens a loader scene and stores
 * the real target in sLevelName. Start in that scene can then free unused assets and load the
 * stored scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class NoSceneLoader : MonoBehaviour {
	
	public static bool sIsCleanupRequired = true;
	public static bool sIsLoadOnStart = true;
	public static string sLevelName = string.Empty;
	
	public static void Load() {
		Debug.Log(sLevelName);
		Load(sLevelName);
	}
	
	public static void Load(string inLevelName) {
		sLevelName = inLevelName;
		SceneManager.LoadScene(sLevelName);
	}
	
	public static void Load(string inLevelName, string inLoaderName) {
		sLevelName = inLevelName;
		// Only the loader scene opens here; the stored level is loaded afterward by Start.
		SceneManager.LoadScene(inLoaderName);		
	}

	void Start() {
		if (sIsCleanupRequired) {
			Cleanup();
		}
		if (sIsLoadOnStart) {
			SceneManager.LoadScene(sLevelName);
		}
	}
	
	void Cleanup() {
        Resources.UnloadUnusedAssets();
        System.GC.Collect();		
	}	
}
