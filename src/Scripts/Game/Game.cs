/*
 * Game exposes itself as sInstance, starts the automatic spawning of every Base at Start and keeps
 * a count of living soldiers for teams 0 and 1. Soldier spawns and deaths update that count and
 * are passed on as events. FireGameOverCheck raises HandleGameOver once all bases report the same
 * non-neutral team. The Request methods answer through ref parameters: whether a team may spawn, a
 * random base of a team, and a named object from the NoPool on this object.
 */
using UnityEngine;
using System.Collections.Generic;

public class Game : MonoBehaviour
{
	public static Game sInstance;

	public delegate void OnAction();
	public delegate void OnAction<T>(T inT);

	public event OnAction HandleGameOver;
	public event OnAction<int> HandleSoldierDeath;
	public event OnAction<Soldier> HandleSoldierSpawn;

	public int mSoldierLimit = 10; // living soldiers per team
	public int mSpawnCount = 1;
	public int mSpawnTime = 10;

	private bool mIsGameOver;
	/// <summary>
	/// Index is the team id, so ids must be 0 or 1; the neutral id -1 has no slot.
	/// </summary>
	private int[] mSoldierCounts = new int[2]; // living soldiers of team 0 and 1
	private Base[] mBases;
	private List<Base> mTeamBases = new List<Base>();
	private NoPool mPool;

	private void Awake()
	{
		sInstance = this;
		// Fetched in Awake so that RequestWorldGameObject can use the pool as soon as Start has
		// run.
		mPool = GetComponent<NoPool>();
	}

	private void Start()
	{
		// start the bases
		mBases = (Base[])FindObjectsOfType(typeof(Base));
		// mBases is filled only here, so FireGameOverCheck and RequestRandomBase need Start to
		// have run.
		for(int i = 0; i < mBases.Length; i++)
		{
			mBases[i].FireSpawnCount(mSpawnCount);
			mBases[i].FireSpawnTime(mSpawnTime);
			mBases[i].FireAutoSpawn();
		}
	}

	public void FireGameOverCheck()
	{
		if(mIsGameOver)
		{
			return;
		}

		// over when one team holds every base
		int teamId = -1;
		// The first base's team is the reference; with teams 1, 1, 0 the loop returns at the third
		// base.
		mBases[0].RequestTeamId(ref teamId);
		for(int i = 1; i < mBases.Length; i++)
		{
			int baseTeamId = -1;
			mBases[i].RequestTeamId(ref baseTeamId);
			if(baseTeamId != teamId)
			{
				return;
			}
		}

		// All bases neutral (-1) match each other but do not end the game.
		if(teamId == -1)
		{
			return;
		}

		// Set before the event is raised, so any later call returns at the check above and
		// HandleGameOver fires once.
		mIsGameOver = true;
		if(HandleGameOver != null)
		{
			HandleGameOver();
		}
	}

	public void FireSoldierDeath(int inTeamId)
	{
		mSoldierCounts[inTeamId]--;
		if(HandleSoldierDeath != null)
		{
			HandleSoldierDeath(inTeamId);
		}
	}

	public void FireSoldierSpawn(Soldier inSoldier)
	{
		int teamId = -1;
		inSoldier.RequestTeamId(ref teamId);
		mSoldierCounts[teamId]++;
		if(HandleSoldierSpawn != null)
		{
			HandleSoldierSpawn(inSoldier);
		}
	}

	public void RequestIsSoldierSpawnAllowed(ref bool inIsAllowed, int inTeamId)
	{
		// With mSoldierLimit 10, a team at 9 may spawn and a team at 10 may not.
		inIsAllowed = mSoldierCounts[inTeamId] < mSoldierLimit;
	}

	public void RequestRandomBase(ref Base inBase, int inTeamId) // a random base held by the team (-1 neutral), null when none
	{
		// The list is reused between calls, so it is cleared first.
		mTeamBases.Clear();
		for(int i = 0; i < mBases.Length; i++)
		{
			int teamId = -1;
			mBases[i].RequestTeamId(ref teamId);
			if(teamId == inTeamId)
			{
				mTeamBases.Add(mBases[i]);
			}
		}

		inBase = null;
		if(mTeamBases.Count > 0)
		{
			// The int overload of Random.Range excludes its maximum, so the index runs from 0 to
			// Count - 1.
			inBase = mTeamBases[Random.Range(0, mTeamBases.Count)];
		}
	}

	public void RequestWorldGameObject(ref GameObject inGameObject, string inName)
	{
		inGameObject = mPool.GetGameObject(inName);
	}
}
