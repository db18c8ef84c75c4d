/*
 * Starts a Unity server when NoNetwork raises HandleStartServer, then reports back through
 * FireServerStarted; mIsServerInitialized makes later start requests no-ops.
 */
using UnityEngine;  

public class NoNetworkServer : MonoBehaviour
{
	private bool mIsServerInitialized;
	
	void Awake () {
		NoNetwork tNetwork = GetComponent<NoNetwork>();
		tNetwork.HandleStartServer += OnStartServer;
	}
	
	void OnPlayerConnected (NetworkPlayer inPlayer) {
		Debug.Log("NoNetworkServer: Player Connected");
	}
	
	void OnStartServer(string inGameType, string inGameName, int inConnections, int inPortNumber){
		if(mIsServerInitialized){return;}
		// NAT is requested only when the machine has no public address; on any error the flag
		// stays false so a retry can run.
		if(Network.InitializeServer(inConnections, inPortNumber, !Network.HavePublicAddress()) != NetworkConnectionError.NoError){return;}
		mIsServerInitialized = true;
		GetComponent<NoNetwork>().FireServerStarted();
	}
	
	void OnServerInitialized () {
		Debug.Log("NoNetworkServer: Server Initialized");
		mIsServerInitialized = true;
	}
}
