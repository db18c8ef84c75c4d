/*
 * Clamps a soldier's requested move input by stance and remembers whether the last clamp was a
 * sprint. Awake hooks two Soldier requests. The clamp handler reads the current stance, stores the
 * sprint flag and limits z (forward and back) and x (sideways) in place. The sprint request then
 * reports that stored flag.
 */
using UnityEngine;

public class SoldierMovement : MonoBehaviour
{
	#region Static
	
    /// <summary>
    /// Each table is indexed by stance 0 to 2, so a stance outside that range would throw. Backward
    /// values are negative and serve as the z minimum, while lateral values are mirrored to give
    /// the x range.
    /// </summary>
    static readonly float[] kBackwardMax = new float[] { -0.1f, -0.25f, -0.5f };
	static readonly float[] kBackwardSprintMax = new float[] { -0.15f, -0.3f, -0.55f };
	
    static readonly float[] kForwardMax = new float[] { 0.2f, 0.5f, 0.8f };
	static readonly float[] kForwardSprintMax = new float[] { 0.4f, 0.7f, 1.0f };
	
    static readonly float[] kLateralMax = new float[] { 0.1f, 0.2f, 0.4f };
	static readonly float[] kLateralSprintMax = new float[] { 0.2f, 0.4f, 0.8f };
	
	#endregion
	
	#region Private
	
	bool mIsSprinting = false;
	
	Soldier mSoldier;
	
	void Awake()
	{
		mSoldier = GetComponent<Soldier>();
		
		mSoldier.HandleClampedMoveInputRequest += OnClampedMoveInputRequest;
		mSoldier.HandleIsSprintingRequest += OnIsSprintingRequest;
	}
	
	void OnIsSprintingRequest(ref bool inT)
	{
		inT = mIsSprinting;
	}
	
	/// <summary>
	/// Example: with stance 2 and no sprint, input (0.6, 0, 1.0) becomes (0.4, 0, 0.8). With sprint
	/// it becomes (0.6, 0, 1.0).
	/// </summary>
	void OnClampedMoveInputRequest(ref Vector3 inMoveInput, bool inIsSprinting)
	{
		int stance = 0;
		mSoldier.RequestStance(ref stance);
		
		mIsSprinting = inIsSprinting;
		if (inIsSprinting)
		{
			inMoveInput.z = Mathf.Clamp(inMoveInput.z, kBackwardSprintMax[stance], kForwardSprintMax[stance]);
			inMoveInput.x = Mathf.Clamp(inMoveInput.x, -kLateralSprintMax[stance], kLateralSprintMax[stance]);
		}
		else
		{
			inMoveInput.z = Mathf.Clamp(inMoveInput.z, kBackwardMax[stance], kForwardMax[stance]);
			inMoveInput.x = Mathf.Clamp(inMoveInput.x, -kLateralMax[stance], kLateralMax[stance]);
		}
	}
	
	#endregion
}
