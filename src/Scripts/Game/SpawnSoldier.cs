/*
 * Spawns one soldier at this spawner's position on start, sets its team, nav avoidance tier and
 * nav reset, and reports the spawn to Game. The editor gizmo is blue for team 0 and red otherwise.
 */
using UnityEngine;

public class SpawnSoldier : MonoBehaviour
{
	public int mTeamId;

	// Use this for initialization
	private void Start ()
	{
		GameObject soldier = null;

		Game.sInstance.RequestWorldGameObject(ref soldier, "Soldier");

		// If Game provides no soldier, nothing is spawned.
		if(soldier == null)
		{
			return;
		}

		soldier.transform.position = transform.position;
		soldier.SetActive(true);

		NoFPSActor actor = soldier.GetComponent<NoFPSActor>();
		actor.FireTeamId(mTeamId);
		actor.FireAvoidancePriority(NoFPSActorNav.AvoidancePriority.kTier0);  //spawn as highest priority
		actor.FireNavAgentReset();
		Game.sInstance.FireSoldierSpawn(soldier.GetComponent<Soldier>());
	}
	
	
	private void OnDrawGizmos()
	{

		if(mTeamId == 0)
		{
			Gizmos.color = Color.blue;
		}
		else
		{
			Gizmos.color = Color.red;
		}

		Gizmos.DrawSphere(transform.position, 0.5f);
	}
}
