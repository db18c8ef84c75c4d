/*
 * Subscribes to the click event of the sibling NoButtonEvents in Awake and logs a message on each
 * click.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(NoButtonEvents))]
public class NoButtonMoreGames : MonoBehaviour {
	void Awake()
	{
		NoButtonEvents theButton = GetComponent<NoButtonEvents>();
		theButton.HandlePointerClick += OnClick;
	}

	void OnClick(PointerEventData inT)
	{
		Debug.Log("MoreGamesButton");
	}
}
