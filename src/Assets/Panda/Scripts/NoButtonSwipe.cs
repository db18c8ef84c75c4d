/*
 * Turns pointer drags from the sibling NoButtonEvents into swipe events. Pointer down records a
 * world position, and each drag reports the direction and distance from the previous position,
 * then stores the new one.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(NoButtonEvents))]
public class NoButtonSwipe : MonoBehaviour {

	Vector3 mLastPos;

    public delegate void OnAction<T,U>(T inT, U inU);

    public event OnAction<Vector2,float> HandleSwipe;

	void Awake()
	{
		NoButtonEvents theButton = GetComponent<NoButtonEvents>();
		theButton.HandlePointerDown += OnPointerDown;
		theButton.HandlePointerDrag += OnPointerDrag;
	}

	void OnPointerDown(PointerEventData inT)
	{
		mLastPos = inT.pressEventCamera.ScreenToWorldPoint(inT.position);
	}

	void OnPointerDrag(PointerEventData inT)
	{
		Vector3 pos = inT.pressEventCamera.ScreenToWorldPoint(inT.position);
		// A move from (0,0,0) to (3,4,0) gives direction (0.6,0.8) and magnitude 5. Converting to
		// Vector2 drops z.
		Vector2 swipe = Vector3.Normalize(pos - mLastPos);
		float mag = (pos-mLastPos).magnitude;
		if(HandleSwipe != null)
		{
			HandleSwipe(swipe,mag);
		}
		mLastPos = pos;
	}
}
