using UnityEngine;

public class NoNetworkClient : MonoBehaviour
{
	private HostData[] mHostDatas;
	
	void Awake () {
		NoNetwork tNetwork = GetComponent<NoNetwork>();
		tNetwork.HandleStartClient += OnStartClient;
	}
	
	void OnConnectedToServer () {
		Debug.Log("NoNetworkClient: Connected To Server");
		GetComponent<NoNetwork>().FireClientConnected();
	}
	
	void OnStartClient (string inGameType) {
		var myNetworkConnectionError = Network.Connect("192.168.10.4", 25000);
		Debug.Log(myNetworkConnectionError);
	}
}
