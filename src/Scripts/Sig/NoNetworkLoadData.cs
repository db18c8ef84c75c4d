/*
 * Downloads an XML file at startup, keeps its raw text in a static field shared by every instance,
 * and raises HandleDataLoaded with the parsed document. Start skips the download when a saved flag
 * marks an earlier load, when there is no internet, or when another instance in this process
 * already began it.
 */
using UnityEngine;  
using System.Collections;
using System.Xml;

public class NoNetworkLoadData : MonoBehaviour
{
	public delegate void OnDataLoaded (XmlDocument inXML);
	public event OnDataLoaded HandleDataLoaded;
	
	public bool mIsDebug;
	public bool mIsDataLoadedOnFisrtStart = true;
	public bool mIsDataLoadedOnlyOnce = true;
	
	private const string kURL = "http://games.example/";
	public string mXML = ".xml";
	public string mName = string.Empty;
	
	private static bool sIsFirstStart = true;
	private static string sData = string.Empty;
	public string data{
		get{return sData;}
	}
	
	private const string kRunOnlyOnceKey = "NoLoadData:IsDataLoadedOnlyOnce:HasRun";
	
	void Start () {
		// The PlayerPrefs flag persists between app runs, so once set the data is not fetched
		// again while mIsDataLoadedOnlyOnce is true.
		if(mIsDataLoadedOnlyOnce && PlayerPrefs.GetInt(kRunOnlyOnceKey, 0) == 1){
			return;
		}
		
		if(Application.internetReachability == NetworkReachability.NotReachable){
			return;
		}
		
		if(sIsFirstStart && mIsDataLoadedOnFisrtStart){
			// Cleared before the request, so a failed download is not retried by other instances
			// in this process.
			sIsFirstStart = false;
			StartCoroutine(GetData(kURL + mXML));	
		}
	}

	IEnumerator GetData (string inURL) {
		WWW request = new WWW (inURL);

		yield return request;
		
		if (request.error != null) {
			Debug.LogWarning("NoLoadData: Something went wrong with the url request");
		}else{
			sData = request.text;
			
			if(mIsDebug){
				Debug.Log(inURL);
				Debug.Log(request.text);	
			}

			XmlDocument tXML = NoFileXML.GetXml(sData);
			// The once-only flag is saved only when parsing succeeded and a handler was
			// subscribed.
			if(tXML != null && HandleDataLoaded != null){HandleDataLoaded(NoFileXML.GetXml(sData)); if(mIsDataLoadedOnlyOnce){PlayerPrefs.SetInt(kRunOnlyOnceKey, 1);}}
			if(tXML == null){Debug.LogWarning("NoLoadData: failed to load a propper xml");}
		}
	}
	
	public string GetRawData () {
		return sData;
	}
}
