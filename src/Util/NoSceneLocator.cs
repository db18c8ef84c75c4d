/*
 * Returns a name for this object. With no entries it returns the object's own name. Otherwise each
 * entry's mProbability is added as a card in entry order, so the card index picks that entry's
 * mName.
 */
using UnityEngine;

public class NoSceneLocator : MonoBehaviour {
    [System.Serializable]
    public class PrefabInfo {
        public string mName = string.Empty;
        public float mProbability = 1.0f;
    }

    public PrefabInfo[] mRandomInfos;

    public string GetName() {
        if (mRandomInfos.Length == 0) {
            return name;
        }
        NoMathDeck nd = new NoMathDeck();
        for (int i = 0; i < mRandomInfos.Length; i++) {
            nd.AddCard(mRandomInfos[i].mProbability);
        }
        return mRandomInfos[nd.GetCard(true)].mName;
    }
}
