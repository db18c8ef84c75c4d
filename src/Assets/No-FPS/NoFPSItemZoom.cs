/*
 * Answers an item's zoom query. Awake subscribes to the NoFPSItem on the same object, and each
 * request fills the Info with this component's FOV limits, input multipliers and the current world
 * pose of mZoomTransform.
 */
using UnityEngine;

public class NoFPSItemZoom : MonoBehaviour
{
	public Transform mZoomTransform;

	public float mMinFOV = 10.0f;
	public float mMaxFOV = 30.0f;
	public float mMinFOVInputMultiplier = 0.1f;
	public float mMaxFOVInputMultiplier = 0.5f;
	
	/// <summary>
	/// Filled in place through a ref parameter, so any subscribed handler writes straight into the
	/// caller's struct.
	/// </summary>
	public struct Info
	{
		public bool mIsZoomable;

		public float mMinFOV;
		public float mMaxFOV;
		public float mMinFOVInputMultiplier;
		public float mMaxFOVInputMultiplier;

		public Quaternion mRot;
		public Vector3 mPos;
	}

	void Awake()
	{
		NoFPSItem aItem = GetComponent<NoFPSItem>();
		aItem.HandleZoomInfoRequest += this.OnZoomRequest;
	}

	void OnZoomRequest(ref Info inInfo)
	{
		inInfo.mIsZoomable = true;
		inInfo.mPos = mZoomTransform.position;
		inInfo.mRot = mZoomTransform.rotation;
		inInfo.mMinFOV = mMinFOV;
		inInfo.mMaxFOV = mMaxFOV;
		inInfo.mMinFOVInputMultiplier = mMinFOVInputMultiplier;
		inInfo.mMaxFOVInputMultiplier = mMaxFOVInputMultiplier;
	}
}
