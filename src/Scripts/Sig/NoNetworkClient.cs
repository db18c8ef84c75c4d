/*
 * Connects to the configured server when NoNetwork's start-client event fires and reports success
 * back through NoNetwork on the same game object.
 */
using UnityEngine;

public class NoNetworkClient : MonoBehaviour
{
	private HostData[] mHostDatas;
	public string mServerIP = "192.168.10.4";
	public int mServerPort = 25000;
	
	void Awake () {
		NoNetwork tNetwork = GetComponent<NoNetwork>();
		tNetwork.HandleStartClient += OnStartClient;
	}
	
	void OnConnectedToServer () {
		Debug.Log("NoNetworkClient: Connected To Server");
		GetComponent<NoNetwork>().FireClientConnected();
	}
	
	void OnStartClient (string inGameType) {
		// Only the immediate result is logged; success arrives later through OnConnectedToServer.
		var myNetworkConnectionError = Network.Connect(mServerIP, mServerPort);
		Debug.Log(myNetworkConnectionError);
	}
}
