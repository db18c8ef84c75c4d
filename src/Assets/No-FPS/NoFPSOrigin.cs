/*
 * Keeps a global origin offset for floating-origin shifts. FireShift notifies listeners before
 * adding the shift, so handlers still read the old offset.
 */
using UnityEngine;

public class NoFPSOrigin
{
	public delegate void OnAction();
	public delegate void OnAction<T>(T inT);

	public static event OnAction HandleOriginShifted;
	public static event OnAction<Vector3> HandleOriginShift;

	static Vector3 sOriginOffset = new Vector3();

	public static Vector3 offset
	{
		get { return sOriginOffset; }
	}

	public static void FireShift(Vector3 inShift)
	{
		if (HandleOriginShift != null)
		{
			HandleOriginShift(inShift);
		}

		sOriginOffset += inShift;
	}

	public static void FireShifted()
	{
		if (HandleOriginShifted != null)
		{
			HandleOriginShifted();
		}
	}
}
