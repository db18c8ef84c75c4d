/*
 * Replays baked particle frames, also in edit mode. While mIsPlaying is set, Update calls Step
 * roughly every tenth of a second. Step parses the next numbered JSON file under Assets plus mDir,
 * and OnDrawGizmos draws each position as a small wire sphere.
 */
using UnityEngine;
using System.Collections;
using System.IO;

[ExecuteInEditMode]
public class NoSphPlayer : MonoBehaviour {

	// Directory to load
	public string mDir = "/Bake/";

    public bool mIsPlaying;
	
	private Vector3[] mParticlePositions;

 	private float mT;
    private int mBakeIndex;

    void OnDrawGizmos() {
        if (mParticlePositions == null) return;
		Gizmos.color = Color.white;
		for (int i=0; i<mParticlePositions.Length; i++) {
			Gizmos.DrawWireSphere(mParticlePositions[i],0.050f);
		}
	}

    public void Step() {
        // Reset
        if (!File.Exists("Assets" + mDir + "Bake" + mBakeIndex.ToString())) {
            mBakeIndex = 0;
        }

        string aText = File.ReadAllText("Assets" + mDir + "Bake" + mBakeIndex.ToString());
        Hashtable aJSON = NoFileJSON.JSONDecode(aText) as Hashtable;

        // Set if necessary
        string aData = string.Empty;

        int aSize = int.Parse(aJSON["Count"].ToString());
        if (mParticlePositions == null || mParticlePositions.Length != aSize) {
            mParticlePositions = new Vector3[aSize];
        }

        // Only X and Y are read, from keys such as 0X and 1Y. So z keeps its previous value, which
        // is zero in a newly allocated array.
        for (int i = 0; i < aSize; i++) {
            aData = i.ToString();
            mParticlePositions[i].x = float.Parse(aJSON[aData+"X"].ToString());
            mParticlePositions[i].y = float.Parse(aJSON[aData+"Y"].ToString());
        }

        mBakeIndex++;
    }

    void Update() {
        if (!mIsPlaying) {
            return;
        }

        mT+=Time.deltaTime;
        if (mT>0.1f) {
            mT = 0.0f;
            Step();
        }
	}
}
