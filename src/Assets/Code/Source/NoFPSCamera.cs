/*
 * Owns a separate Camera GameObject that follows a supplied eye pose, can blend into and out of a
 * pose reported by a held item, and eases field-of-view changes. LateUpdateCamera must be called
 * every frame: it runs a four-state machine whose state ZoomItemToggle and ZoomReset set, and it
 * advances the FOV blend that those two and Zoom start. Each Update checks the camera's horizontal
 * distance from mOrigin and, once it reaches mShiftDis, tells NoFPSOrigin to shift back. The
 * camera is published through the static sCamera.
 */
using UnityEngine;

/**
 * @class NoFPSCamera
 */
public class NoFPSCamera : MonoBehaviour
{
	private enum State
	{
		kDefault,
		kDefaultToItem,
		kItem,
		kItemToDefault
	}

	// kConstants
	private const float kMinFOV = 20.0f;
	private const float kMaxFOV = 70.0f;
	private const float kMinFOVInputMultiplier = 0.5f;
	private const float kMaxFOVInputMultiplier = 1.0f;
	private const float kZoomSpeed = 10.0f;

	// static
	public static Camera sCamera;

	// accessors
	public bool isItemZoomed
	{
		// True while blending into or holding the item pose; the return blend already counts as
		// not zoomed.
		get
		{
			if (mState == State.kDefaultToItem ||
				mState == State.kItem)
			{
				return true;
			}
			return false;
		}
	}
	public Camera cam
	{
		get { return mCamera; }
	}
	public float zoom
	{
		get { return mZoom; }
	}

	// data
	public float mShiftDis = 100.0f;
	private Camera mCamera;
	/// <summary>
	/// FOV limits currently in use, either the defaults or the item's limits during an item zoom.
	/// </summary>
	private float mMaxFOV;
	private float mMinFOV;
	private float mPositionT;
	private float mZoom;
	private float mZoomGoalFOV;
	private float mZoomStartFOV;
	/// <summary>
	/// FOV blend parameter from 0 to 1; at exactly 1 the blend is idle and the FOV is left alone.
	/// </summary>
	private float mZoomT;
	private State mState;
	private Vector3 mOrigin;

	private void Awake()
	{
		mMaxFOV = kMaxFOV;
		mMinFOV = kMinFOV;
		mState = State.kDefault;
		var aObj = new GameObject("NoFPSCamera");
		mCamera = aObj.AddComponent<Camera>();
		mCamera.fieldOfView = kMaxFOV;
		mCamera.nearClipPlane = 0.1f;
		mZoomGoalFOV = kMaxFOV;
		mZoomT = 1.0f;
		sCamera = mCamera;
		aObj.AddComponent<AudioListener>();
	}

	public void LateUpdateCamera(Vector3 inPos, Quaternion inRot, NoFPSItem inItem = null)
	{
		// handle camera position
		var aNeedReset = false;
		var aZoom = new NoFPSItemZoom.Info();
		switch (mState)
		{
		case State.kDefault:
			{
				// move player camera into position
				mCamera.transform.position = inPos;
				mCamera.transform.rotation = inRot;
			}
		break;
		case State.kDefaultToItem:
			if(inItem != null)
			{
				inItem.RequestZoomInfo(ref aZoom);
				if (aZoom.mIsZoomable)
				{
					// move player camera into item zoomed position
					mPositionT = Mathf.Clamp(mPositionT + kZoomSpeed * Time.deltaTime, 0.0f, 1.0f);
					mCamera.transform.position = Vector3.Slerp(inPos, aZoom.mPos, mPositionT);
					// The target keeps the item's forward direction but takes its up vector from
					// the eye rotation.
					mCamera.transform.rotation = Quaternion.Slerp(inRot, Quaternion.LookRotation((aZoom.mRot * Vector3.forward), inRot * Vector3.up), mPositionT);

					// check if zooming has finished
					if (mPositionT == 1.0f)
					{
						mPositionT = 0.0f;
						mState = State.kItem;
					}
				}
				else
				{
					aNeedReset = true;
				}
			}
			else
			{
				aNeedReset = true;
			}
		break;
		case State.kItem:
			if(inItem != null)
			{
				inItem.RequestZoomInfo(ref aZoom);
				if (aZoom.mIsZoomable)
				{
					// move player camera into item zoomed position.
					mCamera.transform.position = aZoom.mPos;
					mCamera.transform.rotation = Quaternion.LookRotation((aZoom.mRot * Vector3.forward), inRot * Vector3.up);
				}
				else
				{
					aNeedReset = true;
				}
			}
			else
			{
				aNeedReset = true;
			}
		break;
		case State.kItemToDefault:
			if(inItem != null)
			{
				inItem.RequestZoomInfo(ref aZoom);
				if (aZoom.mIsZoomable)
				{
					// move player camera to default position
					mPositionT = Mathf.Clamp(mPositionT + kZoomSpeed * Time.deltaTime, 0.0f, 1.0f);
					mCamera.transform.position = Vector3.Slerp(aZoom.mPos, inPos, mPositionT);
					mCamera.transform.rotation = Quaternion.Slerp(Quaternion.LookRotation((aZoom.mRot * Vector3.forward), inRot * Vector3.up), inRot, mPositionT);

					// check if zooming has finished
					if (mPositionT == 1.0f)
					{
						mPositionT = 0.0f;
						mState = State.kDefault;
					}
				}
				else
				{
					aNeedReset = true;
				}
			}
			else
			{
				aNeedReset = true;
			}
		break;
		}

		// reset
		if(aNeedReset)
		{
			// Any state other than kDefault snaps straight back to the eye pose, with no blend,
			// when no item is passed or the item reports that it is not zoomable.
			mCamera.transform.position = inPos;
			mCamera.transform.rotation = inRot;
			mState = State.kDefault;
		}

		// handle lerping in fov changes
		if (mZoomT != 1.0f)
		{
			mZoomT = Mathf.Clamp(mZoomT + kZoomSpeed * Time.deltaTime, 0.0f, 1.0f);
			mCamera.fieldOfView = NoMathFx.Hermite(mZoomStartFOV, mZoomGoalFOV, mZoomT);
		}
	}

	private void OnDestroy()
	{
		sCamera = null;
		if (mCamera != null)
		{
			Destroy(mCamera.gameObject);
		}
	}

	/// <summary>
	/// Only horizontal distance counts because y is zeroed: a camera at (130, 5, 0) with mOrigin at
	/// zero is 130 away, which is at least the default 100, so a shift of (-130, 0, 0) fires,
	/// followed by FireShifted.
	/// </summary>
	private void ShiftCheck()
	{
		Vector3 aFlatPos = mCamera.transform.position;
		aFlatPos.y = 0.0f;

		// check we have distance to move
		if(Vector3.Distance(mOrigin, aFlatPos) < mShiftDis)
		{
			return ;
		}

		// shift in opposite dir until we are at origin again
		Vector3 aInvShift = -(aFlatPos - mOrigin);
		NoFPSOrigin.FireShift(aInvShift);
		NoFPSOrigin.FireShifted();
	}

	private void Update()
	{
		// perform shift check
		ShiftCheck();
	}

	public void Zoom(float inZoom)
	{
		// check need to adjust fov
		if (inZoom == mZoom)
		{
			return ;
		}

		// set zoom
		mZoom = inZoom;

		// adjust fov
		mZoomStartFOV = mCamera.fieldOfView;
		// A zoom of 0 gives mMaxFOV and 1 gives mMinFOV; with the defaults, 0.5 gives 70 - 50 *
		// 0.5 = 45.
		mZoomGoalFOV = mMaxFOV - ((mMaxFOV - mMinFOV) * inZoom);
		mZoomT = 0.0f;
	}

	public void ZoomItemToggle(NoFPSItem inItem)
	{
		if (inItem == null)
		{
			return ;
		}

		// check state
		var aZoom = new NoFPSItemZoom.Info();
		switch (mState)
		{
		case State.kDefault:
			inItem.RequestZoomInfo(ref aZoom);
			if (aZoom.mIsZoomable)
			{
				// The item's limits replace the defaults for the whole item zoom, and the kItem
				// case restores the defaults on the way out.
				mState = State.kDefaultToItem;
				mMaxFOV = aZoom.mMaxFOV;
				mMinFOV = aZoom.mMinFOV;
				mPositionT = 0.0f;
			}
			break;
		// Toggles during either blend leave the state unchanged, but the FOV blend below still
		// restarts.
		case State.kDefaultToItem:
			break;
		case State.kItem:
			mState = State.kItemToDefault;
			mMaxFOV = kMaxFOV;
			mMinFOV = kMinFOV;
			mPositionT = 0.0f;
			break;
		case State.kItemToDefault:

			break;
		}

		mZoomT = 0.0f;
		mZoomStartFOV = mCamera.fieldOfView;
		// Only a zoom of exactly 1 aims for the narrow limit; any other value goes to the wide
		// one.
		if(mZoom == 1.0f)
		{
			mZoomGoalFOV = mMinFOV;
		}
		else
		{
			mZoomGoalFOV = mMaxFOV;
		}
	}

	public void ZoomReset()
	{
		// Any non-default state, including one still blending in, switches to the return blend.
		if (mState != State.kDefault)
		{
			mState = State.kItemToDefault;
		}
		mZoomT = 0.0f;
		mMaxFOV = kMaxFOV;
		mMinFOV = kMinFOV;
		mZoomStartFOV = mCamera.fieldOfView;
		// The FOV always heads back to the default wide limit, but mZoom keeps its last value.
		mZoomGoalFOV = kMaxFOV;
	}
}
