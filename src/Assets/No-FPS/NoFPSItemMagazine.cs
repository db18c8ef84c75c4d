/*
 * Holds the projectile type and the remaining round count that a weapon consumes while firing.
 */
using UnityEngine;

public class NoFPSItemMagazine : NoFPSItem
{
	public NoFPSProjectileDef mProjectileDef;
	public int mRounds = 30;
}
