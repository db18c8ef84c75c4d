/*
 * Holds the ragdoll body's renderer and seventeen limb rigidbodies, assigned in the Inspector, so
 * SoldierVis can pose and launch them on death. The object follows origin shifts by adding each
 * shift vector to its own position. It subscribes to the static event in Awake and unsubscribes in
 * OnDestroy, so a destroyed ragdoll stays off the event.
 */
using UnityEngine;

public class SoldierRagdoll : MonoBehaviour
{
	#region Public
	
	public SkinnedMeshRenderer mMeshRenderer;
	
	public Rigidbody mHipsRigidbody;
	public Rigidbody mSpine1Rigidbody;
	public Rigidbody mSpine2Rigidbody;
	public Rigidbody mSpine3Rigidbody;
	public Rigidbody mHeadRigidbody;
	
	public Rigidbody mLeftUpperArmRigidbody;
	public Rigidbody mLeftLowerArmRigidbody;
	public Rigidbody mLeftHandRigidbody;
	
	public Rigidbody mLeftUpperLegRigidbody;
	public Rigidbody mLeftLowerLegRigidbody;
	public Rigidbody mLeftFootRigidbody;
	
	public Rigidbody mRightUpperArmRigidbody;
	public Rigidbody mRightLowerArmRigidbody;
	public Rigidbody mRightHandRigidbody;
	
	public Rigidbody mRightUpperLegRigidbody;
	public Rigidbody mRightLowerLegRigidbody;
	public Rigidbody mRightFootRigidbody;
	
	#endregion

	#region Private
	
	void Awake()
	{
		NoFPSOrigin.HandleOriginShift += OnOriginShift;
	}
	
	void Move(Rigidbody inRB, Vector3 inShift)
	{
		inRB.MovePosition(inRB.transform.position + inShift);
	}
	
	void OnDestroy()
	{
		NoFPSOrigin.HandleOriginShift -= OnOriginShift;
	}
	
	void OnOriginShift(Vector3 inT)
	{
		transform.position += inT;
	}
	
	#endregion
	
	#region Public
	
	/// <summary>
	/// Receives the rig's current material, so the ragdoll keeps the team colour the soldier had.
	/// </summary>
	public void SetTeamMaterial(Material inMat)
	{
		mMeshRenderer.material = inMat;
	}
	
	#endregion
}
