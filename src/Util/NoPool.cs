using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// Pool management of game objects
public class NoPool : MonoBehaviour {

    // Resource directory to autoload.
    public string mResourceDir = string.Empty;

    // Hashtable of prefabs.
    private Hashtable mPrefabsTable;
    // Hashtable of inactive game objects.
    private Hashtable mInactiveTable;
    // Hashtable of active game objects.
    private Hashtable mActiveTable;

    // Awake is called when the script instance is being loaded.
    void Awake() {

        mPrefabsTable = new Hashtable();
        mActiveTable = new Hashtable();
        mInactiveTable = new Hashtable();

        // If resource directory is set, initialize with it.
        if (this.mResourceDir != string.Empty) {
            Init(this.mResourceDir);
        }
    }
	
    // Method to retrieve game object by name.
    // param inPrefabName - Target game object's prefab name.
    // param inIsBuildNewOnNull - If set as true, a new game object is built when no inactive one is left.
    public GameObject GetGameObject(string inPrefabName, bool inIsBuildNewOnNull = true) {
		
        if (inPrefabName == null || inPrefabName == string.Empty || !mPrefabsTable.ContainsKey(inPrefabName)) {
            if (inPrefabName == null
                || inPrefabName == string.Empty) {
                inPrefabName = "inPrefabNameIsNullOrBlank";
            }
            Debug.LogError("NoPool: no prefab with the name " + inPrefabName + " exists!");
            return null;
        }
		
        GameObject aGameObject = null;
        List<NoPoolInstance> aInactiveList = mInactiveTable [inPrefabName] as List<NoPoolInstance>;
        Object aPrefab = mPrefabsTable [inPrefabName] as Object;
		
        if (aInactiveList.Count > 0) {
            aGameObject = aInactiveList[0].gameObject;
        }
		
        if (aGameObject == null) {
            if (inIsBuildNewOnNull) {
                aGameObject = Create(aPrefab);
            } else {
                return null;
            }
        }
		
        MoveToActiveList(aGameObject.GetComponent<NoPoolInstance>(), inPrefabName);
        return aGameObject;
    }

    // Method to retrieve count of active game object by prefab name.
    // param inPrefabName - Target game object's prefab name.
    public int GetActiveCount(string inPrefabName) {
        if (mActiveTable.ContainsKey(inPrefabName)) {
            List<NoPoolInstance> nList = mActiveTable[inPrefabName] as List<NoPoolInstance>;
            return nList.Count;
        }
        return 0;
    }

    // Method to retrieve a active game object by index.
    // param inIndex - Target game object's index in active list.
    // param inPrefabName - Target game object's prefab name.
    public GameObject GetActiveGameObject(int inIndex, string inPrefabName) {
        if (mActiveTable.ContainsKey(inPrefabName)) {
            List<NoPoolInstance> nList = mActiveTable[inPrefabName] as List<NoPoolInstance>;
            if (inIndex < nList.Count) {
                return nList[inIndex].gameObject;
            }
            else {
                return null;
            }
        }
        else {
            return null;
        }
    }

    // Method to retrieve every prefab's name.
    public List<string> GetPrefabNames() {
        List<string> nNames = new List<string>();
        Object p;
        foreach (DictionaryEntry de in mPrefabsTable) {
            p = de.Value as Object;
            nNames.Add(p.name);
        }
        return nNames;
    }

    // Method to initialize from target resources directory.
    // param inResourceDir - Directory of resource.
    public void Init(string inResourceDir) {
        Object[] nPrefabs = Resources.LoadAll(inResourceDir);
		
        for (int i = 0; i < nPrefabs.Length; i++) {
            mPrefabsTable.Add(nPrefabs[i].name, nPrefabs[i]);
            mInactiveTable.Add(nPrefabs[i].name, new List<NoPoolInstance>());
            mActiveTable.Add(nPrefabs[i].name, new List<NoPoolInstance>());
        }
		
        GameObject go;
        NoPoolInstance nc;
        for (int i = 0; i < nPrefabs.Length; i++) {
            go = nPrefabs[i] as GameObject;
            nc = go.GetComponent<NoPoolInstance>();
            if (nc != null) {
                for (int j = 0; j < nc.mInstanceCount; j++) {
                    Create(nPrefabs[i]);
                }
            }
        }
    }

    // Private method to build a game object.
    private GameObject Create(Object prefab) {
        GameObject newObj = Object.Instantiate(prefab) as GameObject;
        newObj.name = prefab.name;
        newObj.SetActive(false);
        NoPoolInstance nNoPoolInstance = newObj.GetComponent<NoPoolInstance>();
        List<NoPoolInstance> nNoPoolInstances = mInactiveTable [prefab.name] as List<NoPoolInstance>;
        if (nNoPoolInstance == null) {
            nNoPoolInstance = newObj.AddComponent<NoPoolInstance>();
        }
        nNoPoolInstance.key = prefab.name;
        nNoPoolInstance.HandleReturnToPool += OnInstanceReturned;
        nNoPoolInstances.Add(nNoPoolInstance);
        return newObj;
    }

    // Private method to move a game object from inactive list to active list.
    // param inInstance - A game object that will be moved. 
    // param inKey - Key of prefabname.
    private void MoveToActiveList(NoPoolInstance inInstance, string inKey) {
        List<NoPoolInstance> nInactives = mInactiveTable [inKey] as List<NoPoolInstance>;
        List<NoPoolInstance> nActives = mActiveTable [inKey] as List<NoPoolInstance>;
        for (int j = 0; j < nInactives.Count; j++) {
            if (nInactives[j] == inInstance) {
                nActives.Add(nInactives[j]);
                nInactives.RemoveAt(j);
                break;
            }
        }
    }

    // Private method move a game object from active list to inactive list.
    // param inInstance - A game object that will be moved. 
    // param inKey - Key of prefabname.
    private void OnInstanceReturned(NoPoolInstance inInstance, string inKey) {
        List<NoPoolInstance> nInactives = mInactiveTable [inKey] as List<NoPoolInstance>;
        List<NoPoolInstance> nActives = mActiveTable [inKey] as List<NoPoolInstance>;
        if (inInstance.gameObject.activeInHierarchy) {
            inInstance.gameObject.SetActive(false);
        }
        for (int j = 0; j < nActives.Count; j++) {
            if (nActives[j] == inInstance) {
                nInactives.Add(nActives[j]);
                nActives.RemoveAt(j);
                break;
            }
        }
    }
}
