using UnityEngine;
using System.Collections.Generic;

public class NoScenePrefab : MonoBehaviour {
	
	// Path of resources for setting
	public string mPath = "Resources/";
	
    public bool mIsPrefabEnabled = false;

    // Targets to be excluded
    public List<Transform> mIgnore;
}
