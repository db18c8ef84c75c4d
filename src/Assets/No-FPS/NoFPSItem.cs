/*
 * Lets attached components answer zoom queries for an item; with no handler subscribed,
 * RequestZoomInfo marks the item unzoomable.
 */
using UnityEngine;

public class NoFPSItem : MonoBehaviour
{
	public delegate void OnRequest<T>(ref T inT);

	public event OnRequest<NoFPSItemZoom.Info> HandleZoomInfoRequest;

	public void RequestZoomInfo(ref NoFPSItemZoom.Info inInfo)
	{
		if (HandleZoomInfoRequest != null)
		{
			HandleZoomInfoRequest(ref inInfo);
		}
		else
		{
			inInfo.mIsZoomable = false;
		}
	}
}
