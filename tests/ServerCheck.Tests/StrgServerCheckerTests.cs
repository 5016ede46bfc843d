/*
 * Runs StrgServerChecker against local TCP servers on free loopback ports and steers it by
 * rewriting MSInfo.ini. xUnit builds a fresh instance for each test, so the constructor adds a
 * listener that captures trace output, and Dispose removes that listener and restores the INI
 * file. StorageServer.Serve answers every request with OK. The private Serve scripts the login and
 * heartbeat results or leaves them unanswered. The tests check CheckHeartBeat's result, the events
 * raised, the log text and the timer's behaviour.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ServerCheck;
using Xunit;

// One class, so the tests that rewrite the INI file run one at a time.
public class StrgServerCheckerTests : IDisposable
{
    static readonly string Ini = Path.Combine(AppContext.BaseDirectory, "MSInfo.ini");
    /// <summary>
    /// Read when each test's instance is built, so Dispose can put the file back after a test
    /// rewrites it.
    /// </summary>
    readonly string m_ShippedIni = File.ReadAllText(Ini);
    readonly StringWriter m_Log = new StringWriter();
    readonly TraceListener m_Listener;

    public StrgServerCheckerTests()
    {
        m_Listener = new TextWriterTraceListener(m_Log);
        Trace.Listeners.Add(m_Listener);
    }

    public void Dispose()
    {
        Trace.Listeners.Remove(m_Listener);
        File.WriteAllText(Ini, m_ShippedIni);
    }

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // Points MasterPort at a free port and returns MasterPort + 1, the port the checker connects to.
    static int UseFreeMasterPort()
    {
        int port = FreePort();
        // For example, a free port of 50001 writes MasterPort=50000.
        File.WriteAllText(Ini, "[Common]\nMasterPort=" + (port - 1) + "\n");
        return port;
    }

    static (bool result, List<bool> events) Check()
    {
        var checker = new StrgServerChecker(1000, 1000, 500, 2);
        var events = new List<bool>();
        checker.Event += e => events.Add(e.ResponseCode);
        return (checker.CheckHeartBeat(), events);
    }

    [Fact]
    public void CheckAgainstTheStorageServerIsTrue()
    {
        StorageServer.Serve(UseFreeMasterPort());
        var (result, events) = Check();
        Assert.True(result);
        // A single check raises exactly one event, and here that event is true.
        Assert.Equal(new[] { true }, events);
        Assert.Contains("CheckHeartBeat End : True", m_Log.ToString());
    }

    [Fact]
    public void TimerRaisesEventEachTickUntilStopped()
    {
        StorageServer.Serve(UseFreeMasterPort());
        var checker = new StrgServerChecker(1000, 500, 250, 2); // a check takes at most 1 s, less than a tick
        var events = new System.Collections.Concurrent.ConcurrentQueue<bool>();
        checker.Event += e => events.Enqueue(e.ResponseCode);
        checker.StartTimer(1200);
        Thread.Sleep(3000);
        checker.StopTimer();
        // The count is taken right after stopping; the later sleep shows that no tick adds an
        // event after StopTimer. Three seconds at a 1.2 s interval allows ticks near 1.2 s and 2.4
        // s, hence stopped >= 2.
        int stopped = events.Count;
        Thread.Sleep(1500);
        Assert.True(stopped >= 2);
        Assert.Equal(stopped, events.Count);
        Assert.All(events, Assert.True);
    }

    [Fact]
    public void TimerTicksDoNotOverlapALongerCheck()
    {
        StorageServer.Serve(UseFreeMasterPort());
        var checker = new StrgServerChecker(1000, 500, 250, 2);
        int running = 0, most = 0;
        var events = new System.Collections.Concurrent.ConcurrentQueue<bool>();
        checker.Event += e =>
        {
            // most keeps the highest number of handlers running at once. With a 500 ms handler on
            // a 100 ms timer, it would reach 2 or more if ticks overlapped.
            most = Math.Max(most, Interlocked.Increment(ref running));
            events.Enqueue(e.ResponseCode);
            Thread.Sleep(500); // the check outlasts the 100 ms tick
            Interlocked.Decrement(ref running);
        };
        checker.StartTimer(100);
        Thread.Sleep(1500);
        checker.StopTimer();
        Assert.Equal(1, most);
        Assert.All(events, Assert.True);
    }

    [Fact]
    public void NothingListeningIsFalse()
    {
        // The port is released again, so nothing listens where the INI points.
        UseFreeMasterPort();
        var (result, events) = Check();
        Assert.False(result);
        Assert.Equal(new[] { false }, events);
    }

    [Fact]
    public void MissingMasterPortFallsBackTo4505()
    {
        // The Common section has no MasterPort, so the check must still pass on port 4506, and the
        // log must show the MasterPort error.
        File.WriteAllText(Ini, "[Common]\n");
        try { StorageServer.Serve(4506); }
        catch (SocketException) { } // a stand-in started by hand listens there already
        Assert.True(Check().result);
        Assert.Contains("[ERROR] CheckHeartBeat ConnectSession MasterPort", m_Log.ToString());
    }

    // A server that answers the login with loginResult and each heartbeat with heartBeatResult; null leaves it unanswered.
    static void Serve(int port, int? loginResult, int? heartBeatResult)
    {
        // Unlike StorageServer.Serve, this accepts a single connection and picks the answer by
        // command: 1 is the login, and anything else is a heartbeat.
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(() =>
        {
            using TcpClient client = listener.AcceptTcpClient();
            NetworkStream stream = client.GetStream();
            var head = new byte[8];
            try
            {
                while (true)
                {
                    stream.ReadExactly(head);
                    stream.ReadExactly(new byte[BitConverter.ToInt32(head, 4)]);
                    int? result = BitConverter.ToInt32(head, 0) == 1 ? loginResult : heartBeatResult;
                    // The reply repeats the command's low byte, sets BodyLength to 4 and writes
                    // the result as a little-endian int; for example, result 1 gives the body 01
                    // 00 00 00.
                    if (result != null)
                        stream.Write(new byte[] { head[0], 0, 0, 0, 4, 0, 0, 0, (byte)result, 0, 0, 0 });
                }
            }
            catch (IOException)
            {
                // the checker closed the session
            }
        }) { IsBackground = true }.Start();
    }

    /// <summary>
    /// ControlSession treats only a result of 0 as OK, so a 1 is a refusal. Each case must make
    /// CheckHeartBeat return false.
    /// </summary>
    [Theory]
    [InlineData(1, 0)]       // login refused
    [InlineData(null, 0)]    // login unanswered
    [InlineData(0, 1)]       // heartbeat refused on every retry
    [InlineData(0, null)]    // heartbeat unanswered
    public void RefusedOrUnansweredIsFalse(int? loginResult, int? heartBeatResult)
    {
        Serve(UseFreeMasterPort(), loginResult, heartBeatResult);
        Assert.False(Check().result);
    }
}
