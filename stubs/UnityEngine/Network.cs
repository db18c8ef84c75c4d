// Stand-in for the Unity engine: the legacy Network class (a server and clients on real TCP sockets, loopback only).
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
public enum NetworkConnectionError { NoError, ConnectionFailed, TooManyConnectedPlayers, CreateSocketOrThreadFailure }

// A client as the server sees it.
public struct NetworkPlayer
{
	public string ipAddress { get; }
	public int port { get; }
	internal NetworkPlayer(IPEndPoint inEndPoint) { ipAddress = inEndPoint.Address.ToString(); port = inEndPoint.Port; }
}

public class HostData {}

// The server listens on 127.0.0.1 and answers each client with one byte: 1 welcome, 0 full (past its connections).
// Sockets work on background tasks; their messages reach the behaviours through Engine.Post (the frame loop).
public static class Network
{
	private const int kConnectTimeoutMs = 5000;
	private static readonly List<System.IDisposable> sSockets = new List<System.IDisposable>();
	private static int sGeneration; // bumped by Engine.Reset: messages of older sockets are dropped

	static Network() { Engine.sReset += OnReset; }

	private static void OnReset() {
		lock (sSockets) { sGeneration++; foreach (System.IDisposable tSocket in sSockets) tSocket.Dispose(); sSockets.Clear(); }
	}

	public static bool HavePublicAddress() { return false; }

	public static NetworkConnectionError InitializeServer(int inConnections, int inPort, bool inUseNat) {
		TcpListener tListener = new TcpListener(IPAddress.Loopback, inPort);
		try { tListener.Start(); } catch (SocketException) { return NetworkConnectionError.CreateSocketOrThreadFailure; }
		int tGeneration = sGeneration;
		Keep(tListener, tGeneration);
		Send(tGeneration, "OnServerInitialized");
		Task.Run(() => Accept(tListener, inConnections, tGeneration));
		return NetworkConnectionError.NoError;
	}

	// Connects in the background: OnConnectedToServer once welcomed, else OnFailedToConnect.
	public static NetworkConnectionError Connect(string inIP, int inPort) {
		TcpClient tClient = new TcpClient();
		int tGeneration = sGeneration;
		Keep(tClient, tGeneration);
		Task.Run(() => Join(tClient, inIP, inPort, tGeneration));
		return NetworkConnectionError.NoError;
	}

	private static async Task Accept(TcpListener inListener, int inConnections, int inGeneration) {
		try {
			for (int tCount = 0; ; ) {
				TcpClient tClient = await inListener.AcceptTcpClientAsync();
				if (!Keep(tClient, inGeneration)) return;
				bool tHasRoom = tCount < inConnections;
				tClient.Client.Send(new byte[] { (byte)(tHasRoom ? 1 : 0) });
				if (!tHasRoom) { tClient.Dispose(); continue; }
				tCount++;
				Send(inGeneration, "OnPlayerConnected", new NetworkPlayer((IPEndPoint)tClient.Client.RemoteEndPoint));
			}
		} catch (System.Exception) {} // the listener was closed by Engine.Reset
	}

	private static async Task Join(TcpClient inClient, string inIP, int inPort, int inGeneration) {
		NetworkConnectionError tError = NetworkConnectionError.ConnectionFailed;
		try {
			using (CancellationTokenSource tTimeout = new CancellationTokenSource(kConnectTimeoutMs)) {
				await inClient.ConnectAsync(inIP, inPort, tTimeout.Token);
				byte[] tWelcome = new byte[1];
				int tRead = await inClient.GetStream().ReadAsync(tWelcome, tTimeout.Token);
				if (tRead == 1 && tWelcome[0] == 1) { Send(inGeneration, "OnConnectedToServer"); return; }
				if (tRead == 1) tError = NetworkConnectionError.TooManyConnectedPlayers;
			}
		} catch (System.Exception) {}
		inClient.Dispose();
		Send(inGeneration, "OnFailedToConnect", tError);
	}

	private static bool Keep(System.IDisposable inSocket, int inGeneration) {
		lock (sSockets) { if (inGeneration == sGeneration) { sSockets.Add(inSocket); return true; } }
		inSocket.Dispose();
		return false;
	}

	private static void Send(int inGeneration, string inMessage, object inArg = null) {
		Engine.Post(() => { if (inGeneration == sGeneration) Engine.Broadcast(inMessage, inArg); });
	}
}
}
