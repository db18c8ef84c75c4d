/*
 * Holds an actor's team id, which is set and read only through the sibling NoFPSActor's team
 * events.
 */
using UnityEngine;

public class NoFPSActorTeam : MonoBehaviour
{
	int mTeamId;

	private void Awake()
	{
		NoFPSActor aActor = GetComponent<NoFPSActor>();
		aActor.HandleTeamId += OnTeamId;
		aActor.HandleTeamIdRequest += OnTeamIdRequest;
	}

	private void OnTeamId(int inT)
	{
		mTeamId = inT;
	}

	private void OnTeamIdRequest(ref int inT)
	{
		inT = mTeamId;
	}
}
