/*
 * Routes start-server, start-client and connected notifications between components: callers use
 * the Fire methods, which pass their arguments to subscribed handlers and skip the call when none
 * are subscribed.
 */
using UnityEngine;  

public class NoNetwork : MonoBehaviour
{
	public delegate void OnAction ();
	public event OnAction HandleServerStarted;
	public event OnAction HandleClientConnected;
	public delegate void OnStartServer (string inGameType, string inGameName, int inConnections, int inPortNumber);
	public event OnStartServer HandleStartServer;
	public delegate void OnString (string inString);
	public event OnString HandleStartClient;
	
	// static var
	static public NoNetwork sInstance;
	
	// Functions
	public void FireClientConnected () {
		if(HandleClientConnected != null){HandleClientConnected();}
	}
	public void FireServerStarted () {
		if(HandleServerStarted != null){HandleServerStarted();}
	}
	public void FireStartClient (string inGameType) {
		if(HandleStartClient != null){HandleStartClient(inGameType);}
	}
	public void FireStartServer (string inGameType, string inGameName,  int inPlayerCount, int inPortNumber) {
		if(HandleStartServer != null){HandleStartServer(inGameType, inGameName, inPlayerCount, inPortNumber);}
	}
	
	void Awake () {
		if(sInstance != null){
			// A later copy removes its whole game object at once, so only the first instance stays
			// in sInstance and survives scene loads.
			DestroyImmediate(gameObject);
			return;
		}else{
			sInstance = this;
			DontDestroyOnLoad(gameObject);
		}
	}
}
