using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One shared component that feeds each callback a 0..1 eased value every frame. It turns itself
/// off when no tweens remain.
/// </summary>
public class NoTween : MonoBehaviour {

	public delegate void OnAction<T>(T inT);

	public enum Type {
		
		kLinear,
		kHermite,
		kEaseIn,
		kEaseOut,
		kBounce,
		kBounceFlat,
		kSmooth
	}
	
	private class Tween {
		
		public Type mType;
		public float mTime;
		public float mT;
		public OnAction<float> mCallback;
		
		public Tween(Type inType, float inTime, OnAction<float> inCallback) {
			mType = inType;
			mTime = inTime;
			mT = 0f;
			mCallback = inCallback;
		}
	}

    private static NoTween sInstance;

	private List<Tween> mTweens;

    /// <summary>
    /// Created on first use. OnDestroy clears sInstance, so the next call builds a fresh object.
    /// </summary>
    public static NoTween Instance() {

        if (sInstance == null) {
            GameObject obj = new GameObject("NoTween");
            sInstance = obj.AddComponent<NoTween>();
        }

        return sInstance;
    }


    /// <summary>
    /// AddComponent runs Awake at once, so the list exists before Instance returns.
    /// </summary>
    void Awake() {
		mTweens = new List<Tween>();
    }

	/// <summary>
	/// At most one tween per callback, with delegates compared by target and method. Adding the
	/// same callback again restarts that tween rather than adding a second one. Only a new tween is
	/// called with 0 at once.
	/// </summary>
	public void AddTween(Type inType, float inTime, OnAction<float> inCallback) {
		inTime = Mathf.Max(inTime, float.Epsilon); // a zero time ends at the first update, not at 0/0

		for (int i = 0; i < mTweens.Count; ++i) {
			
			if (mTweens[i].mCallback == inCallback) { // a tween was already there that had the same callback so re-use that tween space
				
				mTweens[i].mType = inType;
				mTweens[i].mTime = inTime;
				mTweens[i].mT = 0f;
				
				return;
				
			}
		}
		
		mTweens.Add(new Tween(inType, inTime, inCallback)); // new tweens
		inCallback(0f);

        this.enabled = true; // start updates
    }
	
	public void RemoveTween(OnAction<float> inCallback) {

		for (int i = mTweens.Count-1; i >= 0; --i) {
			
			if (mTweens[i].mCallback == inCallback) {
				
				mTweens[i].mCallback = delegate {}; // remove the callback; Update drops the tween, so no index shifts under its loop
				mTweens[i].mT = mTweens[i].mTime;
				
				return;
				
			}
		}
	}
    
    void OnDestroy() {
        sInstance = null;
    }

    void Update() {

		for (int i = 0; i < mTweens.Count; ++i) {

            // Clamping to mTime makes the final call receive exactly ratio 1. With mTime 0.5, mT
            // 0.45 and a step of 0.1, mT becomes 0.5.
            mTweens[i].mT = Mathf.Clamp(mTweens[i].mT + Time.deltaTime, 0f, mTweens[i].mTime);

			switch (mTweens[i].mType) {
			case Type.kLinear: // Default here
					mTweens[i].mCallback(NoMathFx.Lerp(0f, 1f, mTweens[i].mT/mTweens[i].mTime));
					break;
					
			case Type.kHermite: // Hermite into linear interpolation
					mTweens[i].mCallback(NoMathFx.Hermite(0f, 1f, mTweens[i].mT/mTweens[i].mTime));
					break;
			
			case Type.kEaseIn: // Sinerp
					mTweens[i].mCallback(NoMathFx.Sinerp(0f, 1f, mTweens[i].mT/mTweens[i].mTime));
					break;
					
			case Type.kEaseOut: // Coserp
					mTweens[i].mCallback(NoMathFx.Coserp(0f, 1f, mTweens[i].mT/mTweens[i].mTime));
					break;
		
			case Type.kBounce: // Berp
					mTweens[i].mCallback(NoMathFx.Berp(0f, 1f, mTweens[i].mT/mTweens[i].mTime));
					break;
					
			case Type.kBounceFlat: // Bounce
					mTweens[i].mCallback(NoMathFx.Bounce(mTweens[i].mT/mTweens[i].mTime));
					break;
					
			case Type.kSmooth: // SmoothStep
					mTweens[i].mCallback(NoMathFx.SmoothStep(mTweens[i].mT/mTweens[i].mTime, 0f, 1f));
					break;
					
			}
		}

        // Removal happens after every callback of this frame has run. Walking backwards keeps the
        // remaining indices valid.
        for (int i = mTweens.Count-1; i >= 0; --i) { // Remove any Tweens that are done

            if (mTweens[i].mT >= mTweens[i].mTime) {
                mTweens.RemoveAt(i);
            }

        }

        if (mTweens.Count == 0) {// stop updating if there are no tweens
            this.enabled = false;
        }
	}
	
}
