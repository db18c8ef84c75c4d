/*
 * Links a stat to network-loaded XML: on Awake it subscribes to the NoNetworkLoadData whose mName
 * equals mNoLoadDataName, and each load then copies the text under mTag into one stat, checked in
 * the order int, float, string, bool, so only the first assigned stat is updated.
 */
using UnityEngine;  
using System.Xml;

public class NoNetworkDataStat : MonoBehaviour
{
	public string mNoLoadDataName = string.Empty;
	
	public bool mIsInitialOverride;
	public string mTag;
	public NoStatBool mBoolStat;
	public NoStatInt mIntStat;
	public NoStatFloat mFloatStat;
	public NoStatString mStringStat;
	
	void Awake () {
		NoNetworkLoadData[] tArray = FindObjectsOfType(typeof(NoNetworkLoadData)) as NoNetworkLoadData[];
		for(int i = 0; i < tArray.Length; i++){
			if(tArray[i].mName == mNoLoadDataName){
				tArray[i].HandleDataLoaded += OnDataLoaded;
				// Only the first matching loader is subscribed; with no match, OnDataLoaded never
				// runs.
				break;
			}
		}
	}
	
	void OnDataLoaded (XmlDocument inXML) {
		if(mIntStat != null){
			if(NoFileXML.IsTagInXML(mTag, inXML)){
				if(mIsInitialOverride){
					mIntStat.OverrideInitial(int.Parse(NoFileXML.GetXmlNodeString(mTag, inXML)));
				}else{
					mIntStat.SetStat(int.Parse(NoFileXML.GetXmlNodeString(mTag, inXML)), true);
				}
			}
		}else if(mFloatStat != null){
			if(NoFileXML.IsTagInXML(mTag, inXML)){
				// Invariant culture keeps a decimal point parsing the same in any locale.
				mFloatStat.SetStat(float.Parse(NoFileXML.GetXmlNodeString(mTag, inXML), System.Globalization.CultureInfo.InvariantCulture), true);
			}
		}else if(mStringStat != null){
			if(NoFileXML.IsTagInXML(mTag, inXML)){
				mStringStat.SetStat(NoFileXML.GetXmlNodeString(mTag, inXML), true);
			}
		}else if(mBoolStat != null){
			if(NoFileXML.IsTagInXML(mTag, inXML)){
				mBoolStat.SetStat(bool.Parse(NoFileXML.GetXmlNodeString(mTag, inXML)), true);
			}
		}	
	}
}
