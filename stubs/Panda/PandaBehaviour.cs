// Stand-in for Panda BT: PandaBehaviour, the component that holds the script and ticks its tree "Root".
using UnityEngine;

namespace Panda
{
	public class PandaBehaviour : MonoBehaviour
	{
		public TextAsset[] scripts;// the behaviour tree scripts, assigned as the prefab assigns them

		private bool mIsParsed;
		private BTNode mRoot;// null when the script has an error: the tree then does nothing

		// One pass: from the root, or the node still running, until the tree is running or done.
		public void Tick()
		{
			if(!mIsParsed)// parsed and bound at the first Tick, once every component of the object exists
			{
				mIsParsed = true;
				mRoot = BTParser.Parse(scripts, gameObject);
			}

			if(mRoot != null)
			{
				mRoot.Tick();
			}
		}
	}
}
