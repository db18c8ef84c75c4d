using UnityEngine;

// Setting Active Game Object based on current platform
public class NoPlatformSetActive : MonoBehaviour {
    // Types of Setting Active.
    public enum Type {
        kPlatform = 0,
        kNotPlatform = 1
    }
    // Type of Setting Active.
    public Type mType;
    // Active or not
    public bool mIsActive = true;
    // Platform to compare with the current platform.
    public RuntimePlatform mPlatform = RuntimePlatform.Android;
		
	// Awake is called when the script instance is being loaded.
	void Awake () {
		switch (mType) {
		case Type.kPlatform:
			if (Application.platform==mPlatform) {
				gameObject.SetActive(mIsActive);
			} else {
				gameObject.SetActive(!mIsActive);
			}
			break;		
		case Type.kNotPlatform:
			if (Application.platform!=mPlatform) {
				gameObject.SetActive(mIsActive);
			} else {
				gameObject.SetActive(!mIsActive);
			}
			break;		
		}
	}
}
