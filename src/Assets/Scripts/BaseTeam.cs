/*
 * Holds the base's owning team, answers Base team requests and takes new ids from team-change
 * events. The scene gizmo is grey when unowned, blue for team 0 and red otherwise.
 */
using UnityEngine;

public class BaseTeam : MonoBehaviour
{
    /// <summary>
    /// -1 means unowned. BaseCapture sets 0 or 1.
    /// </summary>
    public  int     mTeamId                 = -1;

    void Awake()
	{
        Base    b = GetComponent<Base>();
        b.HandleTeamRequest += OnTeam;
        b.HandleChangeTeamId += OnChangeTeamId;
	}

    void OnChangeTeamId(int inT)
    {
        mTeamId = inT;
    }

    void OnTeam( ref int inT )
    {
        inT = mTeamId;
    }

    void OnDrawGizmos()
    {
        if ( mTeamId < 0 ) 
            Gizmos.color = Color.grey;
        else if ( mTeamId == 0 ) 
            Gizmos.color = Color.blue;
        else
            Gizmos.color = Color.red;

        Gizmos.DrawSphere(transform.position,1f);
    }
}
