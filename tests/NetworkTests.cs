/*
 * Tests the networking, remote data loading and client state list components entirely on this
 * machine. The connect tests pick a free loopback port, build a node with a client and, if it
 * hosts, a server, and then watch for the connected callback or the failure message. The data
 * tests run a small HTTP proxy that answers every request with one fixed XML document. They check
 * that each typed stat takes its value from that document and that a restart makes no second
 * request. The state list tests drive a subclass's hooks to record full buffers and the reuse of
 * states. All waiting goes through WaitFor, which steps frames against wall-clock time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// Network jobs on this machine only: sockets on 127.0.0.1, HTTP through a local proxy.
public abstract class NetWorld : World
{
    // Frames until the condition holds within the wall time (sockets answer in real time, not game time).
    protected static bool WaitFor(Func<bool> inCondition, int inMilliseconds = 3000)
    {
        // The condition is checked before every frame, so a condition that is already true returns
        // at once without stepping. On timeout the method returns false instead of throwing, which
        // lets a test assert that something never happens.
        var watch = Stopwatch.StartNew();
        while (!inCondition())
        {
            if (watch.ElapsedMilliseconds > inMilliseconds) return false;
            Engine.Step(kFrame);
            // The short sleep yields this thread so socket and proxy work on other threads can
            // progress between frames.
            Thread.Sleep(2);
        }
        return true;
    }

    /// <summary>
    /// The object stays inactive while the component is added and the setup runs, so Unity holds
    /// back the component's Awake and OnEnable until activation, and they see the configured
    /// fields.
    /// </summary>
    protected static T Build<T>(string inName, Action<T> inSetup = null) where T : Component
    {
        var go = new GameObject(inName);
        go.SetActive(false);
        T c = go.AddComponent<T>();
        if (inSetup != null) inSetup(c);
        go.SetActive(true);
        return c;
    }
}

public class NetworkConnectTests : NetWorld
{
    /// <summary>
    /// Unity sends the failed-to-connect message to the components on the node's object, and this
    /// flag lets a test poll for it.
    /// </summary>
    class FailProbe : MonoBehaviour
    {
        public bool mFailed;
        void OnFailedToConnect(NetworkConnectionError inError) { mFailed = true; }
    }

    static int FreePort()
    {
        // Port 0 makes the OS choose a free loopback port, and the listener is stopped at once so
        // the port is released for the test to use.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static NoNetwork Node(bool inIsServer, int inPort, Action inConnected)
    {
        // The server component is added only to the hosting node. Every node gets a client aimed
        // at loopback and the given port, plus the failure probe.
        return Build<NoNetwork>("Network", net =>
        {
            if (inIsServer) net.gameObject.AddComponent<NoNetworkServer>();
            NoNetworkClient client = net.gameObject.AddComponent<NoNetworkClient>();
            client.mServerIP = "127.0.0.1";
            client.mServerPort = inPort;
            net.gameObject.AddComponent<FailProbe>();
            net.HandleClientConnected += () => inConnected();
        });
    }

    [Fact]
    public void ServerStartsAndClientConnectsOnLoopback()
    {
        int port = FreePort();
        int starts = 0;
        bool connected = false;
        NoNetwork net = Node(true, port, () => connected = true);
        net.HandleServerStarted += () => starts++;
        // A listener bound to the same port makes the first start fail, so starts must stay 0.
        // Once it is released, the next start succeeds, and the repeated call made before
        // initialization must not start a second server, so starts stays at 1.
        var busy = new TcpListener(IPAddress.Loopback, port);
        busy.Start();
        net.FireStartServer("Squad", "Test", 4, port); // the port is in use: no server
        busy.Stop();
        Assert.Equal(0, starts);
        net.FireStartServer("Squad", "Test", 4, port);
        net.FireStartServer("Squad", "Test", 4, port); // asked again before it reports itself initialized
        Assert.Equal(1, starts);
        net.FireStartClient("Squad");
        Assert.True(WaitFor(() => connected));
        // Both outcomes are checked: the connected callback fired and no failure message arrived.
        Assert.False(net.GetComponent<FailProbe>().mFailed);
    }

    [Fact]
    public void ClientWithNoServerFailsToConnect()
    {
        bool connected = false;
        // Nothing listens on the fresh port, so the client's attempt must end in the failure
        // message and never in the connected callback.
        NoNetwork net = Node(false, FreePort(), () => connected = true);
        net.FireStartClient("Squad");
        Assert.True(WaitFor(() => net.GetComponent<FailProbe>().mFailed));
        Assert.False(connected);
    }
}

public class NetworkDataTests : NetWorld
{
    const string kXml = "<stats><coins>7</coins><lives>3</lives><speed>2.5</speed><title>Ace</title><vip>true</vip></stats>";

    // A local HTTP proxy answering every GET with the XML; the WWW's client goes through it.
    sealed class Web : IDisposable
    {
        /// <summary>
        /// The proxy listens on a port the OS chooses, and the previous default proxy is kept so
        /// Dispose can restore it. Request lines are recorded under a lock because Serve runs on a
        /// pool thread while the test reads them.
        /// </summary>
        readonly TcpListener mListener = new TcpListener(IPAddress.Loopback, 0);
        readonly IWebProxy mOldProxy = HttpClient.DefaultProxy;
        readonly List<string> mRequests = new List<string>();

        public Web()
        {
            mListener.Start();
            // Pointing the process-wide default proxy at the listener sends the loader's HTTP
            // requests here instead of to the host in the URL.
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)mListener.LocalEndpoint).Port);
            Task.Run(Serve);
        }

        public string[] requests { get { lock (mRequests) return mRequests.ToArray(); } }

        async Task Serve()
        {
            try
            {
                for (;;)
                    using (TcpClient client = await mListener.AcceptTcpClientAsync())
                    {
                        NetworkStream stream = client.GetStream();
                        var reader = new StreamReader(stream);
                        string line = await reader.ReadLineAsync();
                        // Header lines are read and dropped up to the blank line that ends the
                        // request, and only the request line is recorded.
                        while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }
                        lock (mRequests) mRequests.Add(line);
                        byte[] body = Encoding.UTF8.GetBytes(kXml);
                        // Content-Length and Connection: close tell the client where the body
                        // ends, and disposing the client after the write closes the connection.
                        await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
                        await stream.WriteAsync(body);
                    }
            }
            catch (Exception) { } // stopped
        }

        public void Dispose()
        {
            // The old proxy is restored before the listener stops. Stopping the listener makes the
            // pending accept throw, which ends Serve through its catch.
            HttpClient.DefaultProxy = mOldProxy;
            mListener.Stop();
        }
    }

    // The scene as the app starts (sIsFirstStart is true again after a restart); the loader is created first.
    static void Loader()
    {
        // The private static flag is set through reflection because it outlives scene resets and
        // would otherwise carry over from earlier tests.
        typeof(NoNetworkLoadData).GetField("sIsFirstStart", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        Build<NoNetworkLoadData>("Data", l => { l.mName = "remote"; l.mXML = "stats.xml"; });
    }

    static T Stat<T>(string inTag, Action<T> inSetup, bool inIsOverride = false) where T : Component
    {
        // Each stat gets its own object with a NoNetworkDataStat whose mNoLoadDataName matches the
        // loader's mName. The as casts fill only the slot that matches T and leave the other three
        // null.
        return Build<NoNetworkDataStat>(inTag, d =>
        {
            T stat = d.gameObject.AddComponent<T>();
            inSetup(stat);
            d.mNoLoadDataName = "remote";
            d.mTag = inTag;
            d.mIsInitialOverride = inIsOverride;
            d.mIntStat = stat as NoStatInt;
            d.mFloatStat = stat as NoStatFloat;
            d.mStringStat = stat as NoStatString;
            d.mBoolStat = stat as NoStatBool;
        }).GetComponent<T>();
    }

    [Fact]
    public void LoadedXmlSetsIntFloatStringAndBoolStats()
    {
        using (var web = new Web())
        {
            Loader();
            NoStatInt coins = Stat<NoStatInt>("coins", s => s.mKey = "coins");
            // lives starts at 1 with the initial-override flag set, and the assertion below
            // expects the loaded 3 to end up in it.
            NoStatInt lives = Stat<NoStatInt>("lives", s => { s.mKey = "lives"; s.mInitialInt = 1; }, true);
            NoStatFloat speed = Stat<NoStatFloat>("speed", s => s.mKey = "speed");
            NoStatString title = Stat<NoStatString>("title", s => s.mKey = "title");
            NoStatBool vip = Stat<NoStatBool>("vip", s => s.mKey = "vip");
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a comma marks the decimals here, the data has a point
            // The wait runs inside the try so the German culture is in force while the values are
            // parsed. The finally restores the culture even when the wait fails.
            try { Assert.True(WaitFor(() => vip.value)); }
            finally { CultureInfo.CurrentCulture = culture; }
            // Exactly one GET went through the proxy for all five stats.
            Assert.Equal(new[] { "GET http://games.example/stats.xml HTTP/1.1" }, web.requests);
            Assert.Equal(7, coins.value);
            Assert.Equal(3, lives.value);
            Assert.Equal(2.5f, speed.value);
            Assert.Equal("Ace", title.value);
        }
    }

    [Fact]
    public void DataLoadedOnlyOnceIsNotFetchedAgainAfterARestart()
    {
        using (var web = new Web())
        {
            Loader();
            NoStatInt coins = Stat<NoStatInt>("coins", s => s.mKey = "coins");
            Assert.True(WaitFor(() => coins.value == 7));
            Engine.Reset();
            Loader();
            coins = Stat<NoStatInt>("coins", s => s.mKey = "coins");
            // After Engine.Reset the scene is rebuilt with the first-start flag set again. No
            // second request may reach the proxy within 300 ms, so WaitFor must time out, yet the
            // new coins stat still reads 7.
            Assert.False(WaitFor(() => web.requests.Length > 1, 300));
            Assert.Equal(7, coins.value);
        }
    }
}

public class ClientStateListTests : NetWorld
{
    // The caller's subclass: a state per shot, two spare states, a record of each full buffer.
    class ShotStates : NoClientStateList
    {
        /// <summary>
        /// mFullBuffers keeps the ids of each buffer passed to BufferFull. mSpares are the only two
        /// states GetCustomInactiveStates offers.
        /// </summary>
        public readonly List<int[]> mFullBuffers = new List<int[]>();
        public readonly State[] mSpares = { new State(), new State() };

        protected override State GetCurrentCustomState() { return new State(); }
        protected override State[] GetCustomInactiveStates() { return mSpares; }
        protected override void BufferFull(State[] inStates) { mFullBuffers.Add(Array.ConvertAll(inStates, s => s.mId)); }

        /// <summary>
        /// Take and Receive expose the protected GetState, GetInactiveState and ActivateState calls
        /// to the tests.
        /// </summary>
        public State Take() { return GetState(); }
        public State Receive(int inId) { State state = GetInactiveState(); ActivateState(state, inId); return state; }
    }

    [Fact]
    public void ClientHandsOverEachFullBufferOfFiveStates()
    {
        ShotStates states = Build<ShotStates>("Shots", s => s.isClient = true);
        // Ids count from 0. Nine takes fill one buffer of five, ids 0 to 4, and the tenth take
        // completes the second buffer, ids 5 to 9.
        for (int i = 0; i < 9; i++) states.Take();
        Assert.Equal(new[] { new[] { 0, 1, 2, 3, 4 } }, states.mFullBuffers);
        states.Take();
        Assert.Equal(new[] { 5, 6, 7, 8, 9 }, states.mFullBuffers[1]);
    }

    [Fact]
    public void ServerMovesOldestActiveStateToInactiveForReuse()
    {
        ShotStates states = Build<ShotStates>("Shots");
        // Without isClient set, the two spares are handed out in array order, so a and b are the
        // spare instances themselves.
        NoClientStateList.State a = states.Receive(1), b = states.Receive(2);
        Assert.Equal(states.mSpares, new[] { a, b });
        Assert.Same(a, states.Receive(3)); // no spare left: the oldest active one is taken
        // Take returns b with id 2, the oldest active state now that a was reactivated with id 3.
        // The next Receive reuses b, and this non-client list never reports a full buffer.
        NoClientStateList.State old = states.Take();
        Assert.Same(b, old);
        Assert.Equal(2, old.mId);
        Assert.Same(b, states.Receive(4));
        Assert.Empty(states.mFullBuffers);
    }
}
