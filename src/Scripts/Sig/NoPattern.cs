/*
 * Holds a grid of type indexes, one int array per row, and maps a cell to a name through
 * GetTypeNames, which subclasses can override along with the colors.
 */
using UnityEngine;

public class NoPattern : MonoBehaviour
{
	[UnityEngine.SerializeField]
	[UnityEngine.HideInInspector]
	public Row[] mRows;
	
	[HideInInspector]
	public int mColumns = 1;
	
	#region virutal functions
	public virtual string[] GetTypeNames () {
		return new string[] {" ", "Prefab0", "Prefab1"};
	}
	
	public virtual Color[] GetTypeColors () {
		return new Color[] { Color.white, Color.white , Color.white };
	}
	#endregion
	
	public string GetTypeName (int inRow, int inColumn) {
		// Row, column and stored index must all be in range or the array access throws; with the
		// default names a stored 2 gives Prefab1.
		return GetTypeNames()[mRows[inRow].mTypeIndexes[inColumn]];
	}
	
	#region Row data
	[System.Serializable]
	public struct Row
	{
		[UnityEngine.SerializeField]
		public int[] mTypeIndexes;
	}
	#endregion
}
