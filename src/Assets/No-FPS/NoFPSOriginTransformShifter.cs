/*
 * Moves its GameObject by each origin shift, and unsubscribes from the static event when
 * destroyed.
 */
using UnityEngine;

public class NoFPSOriginTransformShifter : MonoBehaviour
{
	void Awake()
	{
		NoFPSOrigin.HandleOriginShift += this.OnOriginShift;
	}

	void OnDestroy()
	{
		NoFPSOrigin.HandleOriginShift -= this.OnOriginShift;
	}

	void OnOriginShift(Vector3 inT)
	{
		this.transform.position += inT;
	}
}
