/*
 * Maps a team id to one of two Inspector-assigned materials. It also holds the joint transforms
 * that SoldierVis reads for eye, head and chest positions and copies onto the ragdoll at death.
 */
using UnityEngine;

/// <summary>
/// A 3d rig of a soldier character's body.
/// Provides references to important joints / armature.
/// </summary>
public class SoldierRig : MonoBehaviour
{
	#region Public
	
	public SoldierRagdoll mRagdoll;
	
	public Material mTeam0Mat, mTeam1Mat;
	
	public SkinnedMeshRenderer mMeshRenderer;
	
	public Transform mHipsJoint;
	
	public Transform mSpine1Joint;
	
	public Transform mSpine2Joint;
	
	public Transform mSpine3Joint;
	
	public Transform mNeckJoint;
	
	public Transform mHeadJoint;

	public Transform mLeftUpperArmJoint;
	
	public Transform mLeftLowerArmJoint;
	
	public Transform mLeftHandJoint;
	
	public Transform mLeftUpperLegJoint;

	public Transform mLeftLowerLegJoint;
	
	public Transform mLeftFootJoint;
	
	public Transform mRightUpperArmJoint;
	
	public Transform mRightLowerArmJoint;
	
	public Transform mRightHandJoint;
	
	public Transform mRightUpperLegJoint;

	public Transform mRightLowerLegJoint;
	
	public Transform mRightFootJoint;
	
	/// <summary>
	/// Team 0 gets mTeam0Mat, and any other id, negatives included, gets mTeam1Mat. Assigning
	/// Renderer.material gives this renderer its own material instance.
	/// </summary>
	public void SetTeamMaterial(int inTeamId)
	{
		if (inTeamId == 0) mMeshRenderer.material = mTeam0Mat;
		else mMeshRenderer.material = mTeam1Mat;
	}
	
	#endregion
}
