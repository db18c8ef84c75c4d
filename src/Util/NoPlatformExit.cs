using UnityEngine;

// Quit if pressing ESC in certain platforms
public class NoPlatformExit : MonoBehaviour {

    // Awake is called when the script instance is being loaded.
    void Awake() {        
        switch (Application.platform) {
        case RuntimePlatform.Android:
        case RuntimePlatform.WindowsPlayer:
        case RuntimePlatform.OSXPlayer:
            NoInputKey.Instance().AddEvent(KeyCode.Escape,NoInputKey.Type.kDown,OnEscapeKey);
            break;
        }
    }

    void OnEscapeKey() {
        Application.Quit();
    }
}
