/*
 * Turns key events and mouse input into per-frame look, lean, movement and action state for a
 * first-person controller. Awake registers handlers with NoInputKey, and these handlers only
 * change fields. Update reads the mouse axes and buttons, smooths look and movement, raises
 * HandleUpdated, and then clears the one-frame flags. So a stance or weapon-mode press is visible
 * until the end of the next Update, including inside HandleUpdated subscribers. Reload works
 * differently: its flag is cleared when it is read, not by Update.
 */
using UnityEngine;

public class NoFPSInput : MonoBehaviour
{
	public delegate void OnAction();

	/// <summary>
	/// Raised once per Update, after every per-frame value has been recomputed and before the
	/// one-frame flags are cleared.
	/// </summary>
	public event OnAction HandleUpdated;
	
	bool mIsLeanLeft;
	bool mIsLeanRight;
	bool mIsReload;
	bool mIsSprint;
	bool mIsStanceDown;
	bool mIsStanceUp;
	bool mIsTrigger;
	bool mIsWalk;
	bool mIsNextWeaponModeDown;
	bool mIsZoom;
	bool mIsZoomItem;

	Vector2 mMouseInput;
	Vector2 mScreenCenter;

	float mLean;
	float mPitch;
	float mYaw;

	Vector3 mKeyInput;
	Vector3 mMove;

	public Vector2 mMouseSmoothing = new Vector2(15.0f, 15.0f);
	public Vector2 mMouseSensitivity = new Vector2(3.0f, 3.0f);
	
	public Vector3 mMoveSmoothing = new Vector3(20.0f, 20.0f, 20.0f);
	public Vector3 mMoveSensitivity = new Vector3(1.0f, 1.0f, 1.0f);

	public bool isNextWeaponMode
	{
		get { return mIsNextWeaponModeDown; }
	}

	public bool isReload
	{
		// Reading clears the flag, so only the first read after an R press returns true. Later
		// reads return false until R is pressed again, and Update never clears it.
		get { bool aValue = mIsReload; mIsReload = false; return aValue; }
	}

	public bool isStanceDown
	{
		get { return mIsStanceDown; }
	}

	public bool isStanceUp
	{
		get { return mIsStanceUp; }
	}

	public bool isSprint
	{
		get { return mIsSprint; }
	}

	public bool isTrigger
	{
		get { return mIsTrigger; }
	}
	
	public bool isWalk
	{
		get { return mIsWalk; }
	}
	
	public bool isZoom
	{
		get { return mIsZoom; }
	}

	public bool isZoomItem
	{
		get
		{
			return mIsZoomItem;
		}
		set
		{
			mIsZoomItem = value;
		}
	}

	public float lean
	{
		get { return mLean; }
	}
	
	public float pitch
	{
		get { return mPitch; }
	}
	
	public float yaw
	{
		get { return mYaw; }
	}
	
	public Vector3 move
	{
		get { return mMove; }
	}

	void Awake()
	{
		// The cursor starts free; a caller must use LockAndHideCursor to capture it.
		ShowCursor();
		mScreenCenter = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);

		// Each key gets a down handler, and most also get an up handler; all of them only set
		// fields that Update and the properties read.
		NoInputKey.Instance().AddEvent(KeyCode.A, NoInputKey.Type.kDown, this.OnLeftKeyDown);
		NoInputKey.Instance().AddEvent(KeyCode.A, NoInputKey.Type.kUp, this.OnLeftKeyUp);

		NoInputKey.Instance().AddEvent(KeyCode.W, NoInputKey.Type.kDown, this.OnForwardKeyDown);
		NoInputKey.Instance().AddEvent(KeyCode.W, NoInputKey.Type.kUp, this.OnForwardKeyUp);

		NoInputKey.Instance().AddEvent(KeyCode.S, NoInputKey.Type.kDown, this.OnBackKeyDown);
		NoInputKey.Instance().AddEvent(KeyCode.S, NoInputKey.Type.kUp, this.OnBackKeyUp);

		NoInputKey.Instance().AddEvent(KeyCode.D, NoInputKey.Type.kDown, this.OnRightKeyDown);
		NoInputKey.Instance().AddEvent(KeyCode.D, NoInputKey.Type.kUp, this.OnRightKeyUp);

		NoInputKey.Instance().AddEvent(KeyCode.Z, NoInputKey.Type.kDown, this.OnZoomItemKeyDown);
		NoInputKey.Instance().AddEvent(KeyCode.LeftShift, NoInputKey.Type.kDown, this.OnSprintKeyDown);
		NoInputKey.Instance().AddEvent(KeyCode.LeftShift, NoInputKey.Type.kUp, this.OnSprintKeyUp);
		NoInputKey.Instance().AddEvent(KeyCode.LeftControl, NoInputKey.Type.kDown, this.OnWalkKeyDown);

		NoInputKey.Instance().AddEvent(KeyCode.Q, NoInputKey.Type.kDown, this.OnLeanLeftKeyDown);
		NoInputKey.Instance().AddEvent(KeyCode.Q, NoInputKey.Type.kUp, this.OnLeanLeftKeyUp);

		NoInputKey.Instance().AddEvent(KeyCode.E, NoInputKey.Type.kDown, this.OnLeanRightKeyDown);
		NoInputKey.Instance().AddEvent(KeyCode.E, NoInputKey.Type.kUp, this.OnLeanRightKeyUp);
		
		NoInputKey.Instance().AddEvent(KeyCode.F, NoInputKey.Type.kDown, this.OnStanceUpKeyDown);
		NoInputKey.Instance().AddEvent(KeyCode.V, NoInputKey.Type.kDown, this.OnStanceDownKeyDown);

		NoInputKey.Instance().AddEvent(KeyCode.R, NoInputKey.Type.kDown, this.OnReloadKeyDown);

		NoInputKey.Instance().AddEvent(KeyCode.Tab, NoInputKey.Type.kDown, this.OnNextWeaponModeDown);
	}

	public void LockAndHideCursor()
	{
		Cursor.lockState = CursorLockMode.Locked;
		Cursor.visible = false;
	}

	void OnBackKeyDown()
	{
		mKeyInput.z = -1.0f;
	}
	
	/// <summary>
	/// Clears the axis only if it still holds the back direction. If W is pressed while S is held,
	/// releasing S keeps z at 1, so the last key pressed wins.
	/// </summary>
	void OnBackKeyUp()
	{
		if (mKeyInput.z < 0.0f)
		{
			mKeyInput.z = 0.0f;
		}
	}

	void OnForwardKeyDown()
	{
		mKeyInput.z = 1.0f;
	}
	
	void OnForwardKeyUp()
	{
		if (mKeyInput.z > 0.0f)
		{
			mKeyInput.z = 0.0f;
		}
	}

	void OnLeanLeftKeyDown()
	{
		mIsLeanLeft = true;
	}

	void OnLeanLeftKeyUp()
	{
		mIsLeanLeft = false;
	}

	void OnLeanRightKeyDown()
	{
		mIsLeanRight = true;
	}
	
	void OnLeanRightKeyUp()
	{
		mIsLeanRight = false;
	}

	void OnLeftKeyDown()
	{
		mKeyInput.x = -1.0f;
	}
	
	void OnLeftKeyUp()
	{
		if (mKeyInput.x < 0.0f)
		{
			mKeyInput.x = 0.0f;
		}
	}

	void OnNextWeaponModeDown()
	{
		mIsNextWeaponModeDown = true;
	}

	void OnReloadKeyDown()
	{
		mIsReload = true;
	}

	void OnRightKeyDown()
	{
		mKeyInput.x = 1.0f;
	}
	
	void OnRightKeyUp()
	{
		if (mKeyInput.x > 0.0f)
		{
			mKeyInput.x = 0.0f;
		}
	}

	void OnSprintKeyDown()
	{
		mIsSprint = true;
	}
	
	void OnSprintKeyUp()
	{
		mIsSprint = false;
	}

	void OnStanceDownKeyDown()
	{
		mIsStanceDown = true;
	}

	void OnStanceUpKeyDown()
	{
		mIsStanceUp = true;
	}
	
	void OnWalkKeyDown()
	{
		// Left Control toggles walk on each press and has no key-up handler; only another press or
		// Reset turns it off.
		mIsWalk = !mIsWalk;
	}

	void OnZoomItemKeyDown()
	{
		mIsZoomItem = !mIsZoomItem;
	}

	/// <summary>
	/// Clears the toggled walk and zoom-item states and the lean value, but not sprint, movement or
	/// the smoothed look. Update recomputes mLean every frame anyway.
	/// </summary>
	public void Reset()
	{
		mIsWalk = false;
		mIsZoomItem = false;
		mLean = 0.0f;
	}

	public void ShowCursor()
	{
		Cursor.lockState = CursorLockMode.None;
		Cursor.visible = true;
	}
	
	void Update()
	{
		// Multiplying lerp factors by 1/timeScale offsets slow motion, e.g. timeScale 0.5 gives 2,
		// so Time.deltaTime * 2 matches real time. A timeScale of 0 or 1 leaves the factor at 1.
		float aTimeScale = 1.0f;
		if (Time.timeScale != 1.0f && Time.timeScale > 0.0f)
		{
			aTimeScale = 1.0f / Time.timeScale;
		}

		Vector2 aMouseInput = new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y"));
		aMouseInput.x *= mMouseSensitivity.x;
		aMouseInput.y *= mMouseSensitivity.y;
		// Y is negated, so moving the mouse up gives a negative pitch.
		aMouseInput.y *= -1.0f;

		// Eases the stored value toward the sensitivity-scaled raw delta each frame; Mathf.Lerp
		// clamps t to [0,1], so a factor above 1 snaps straight to the target.
		mMouseInput.x = Mathf.Lerp(mMouseInput.x, aMouseInput.x, NoUtil.GetSmoothedT(mMouseSmoothing.x) * aTimeScale);
		mMouseInput.y = Mathf.Lerp(mMouseInput.y, aMouseInput.y, NoUtil.GetSmoothedT(mMouseSmoothing.y) * aTimeScale);
		
		mYaw = mMouseInput.x;
		mPitch = mMouseInput.y;

		// Lean is rebuilt from the held keys each frame, and left wins when Q and E are both held.
		mLean = 0.0f;
		if (mIsLeanLeft)
		{
			mLean = -1.0f;
		}
		else if (mIsLeanRight)
		{
			mLean = 1.0f;
		}
       
		Vector3 aKeyInput = mKeyInput;
		aKeyInput.x *= mMoveSensitivity.x;
		aKeyInput.y *= mMoveSensitivity.y;
		aKeyInput.z *= mMoveSensitivity.z;
		
		// With smoothing 20 and deltaTime 0.01, t is 0.2, so each frame closes 20% of the gap.
		// Pressing W moves z from 0 to 0.2, then to 0.36.
		mMove.x = Mathf.Lerp(mMove.x, aKeyInput.x, mMoveSmoothing.x * Time.deltaTime * aTimeScale);
		mMove.y = Mathf.Lerp(mMove.y, aKeyInput.y, mMoveSmoothing.y * Time.deltaTime * aTimeScale);
		mMove.z = Mathf.Lerp(mMove.z, aKeyInput.z, mMoveSmoothing.z * Time.deltaTime * aTimeScale);

		// Trigger and zoom are held states, true on every frame the left or right button is down.
		if (Input.GetMouseButtonDown(0) || Input.GetMouseButton(0))
		{
			mIsTrigger = true;
		}
		else
		{
			mIsTrigger = false;
		}

		if (Input.GetMouseButtonDown(1) || Input.GetMouseButton(1))
		{
			mIsZoom = true;
		}
		else
		{
			mIsZoom = false;
		}

		if (HandleUpdated != null)
		{
			HandleUpdated();
		}

		// Clearing after the event makes a stance or weapon-mode press count for a single Update.
		mIsStanceDown = false;
		mIsStanceUp = false;
		mIsNextWeaponModeDown = false;
	}
}
