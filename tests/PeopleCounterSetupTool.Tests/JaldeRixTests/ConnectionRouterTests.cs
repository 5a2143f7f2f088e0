/*
 * Checks how Connection walks a RouterServer over HTTP and then starts and connects to a tools
 * server. The server is fed one line per entry: a device name on its own adds a device with no
 * masters, and a name followed by a serial adds a master to that device. Walk waits for the single
 * completion callback and returns the reported state.
 */
using System.Linq;
using System.Threading;
using ConnectionRouter;
using DorlaTia.BlackfinCore;
using JaldeRix;
using Xunit;

namespace PeopleCounterSetupTool.Tests.JaldeRixTests
{
    // 004's Connection against the connection router stand-in: the router walk, then starting a tools server and connecting to it.
    public class ConnectionRouterTests
    {
        static RouterServer Router(params string[] lines)
        {
            // Every line is added before Start, so the router's listing is fixed once it is
            // serving.
            var r = new RouterServer();
            foreach (var l in lines) r.Add(l);
            r.Start();
            return r;
        }

        static ConnectionRouterState Walk(Connection c, int port)
        {
            var done = new ManualResetEvent(false);
            // The cast -1 marks that no state has been reported yet.
            var state = (ConnectionRouterState)(-1);
            // Each call adds another handler to c, so the tests call Walk only once on any
            // Connection.
            c.ConnectionRouterConnectionComplete += s => { state = s; done.Set(); };
            c.ConnectToConnectionRouter("http://127.0.0.1:" + port);
            Assert.True(done.WaitOne(30000));
            return state;
        }

        [Fact]
        public void WalkListsTheMastersOfEveryDeviceAcrossPages()
        {
            // dev-A gets 23 masters, enough for the walk to page through the listing, while dev-B
            // gets three and dev-C gets none.
            var r = Router(new[] { "dev-A" }.Concat(Enumerable.Range(0, 23).Select(i => "dev-A SN" + i))
                .Concat(new[] { "dev-B SN90", "dev-B SN91", "dev-B SN92", "dev-C" }).ToArray());
            try
            {
                var c = new Connection();
                Assert.Equal(ConnectionRouterState.OK, Walk(c, r.Port));
                Assert.Equal(new[] { "dev-A", "dev-B", "dev-C" }, c.CRObjects.Select(o => o.DeviceEndPoint));
                // Master counts come out in device order: 23, 3 and 0.
                Assert.Equal(new[] { 23, 3, 0 }, c.CRObjects.Select(o => o.NumberOfMasters));
                Assert.Equal(Enumerable.Range(0, 23).Select(i => "SN" + i), c.CRObjects[0].Masters.Select(m => m.UnitSummary.MasterSerialNumber));
                Assert.Equal(new[] { "SN90", "SN91", "SN92" }, c.CRObjects[1].Masters.Select(m => m.UnitSummary.MasterSerialNumber));
                Assert.Empty(c.CRObjects[2].Masters);
            }
            finally { r.Stop(); }
        }

        [Fact]
        public void WalkReportsNoDevicesThenNetworkOnceTheRouterIsGone()
        {
            var r = Router();
            Assert.Equal(ConnectionRouterState.NO_DEVICES, Walk(new Connection(), r.Port));
            // Once the router has stopped, nothing listens on the port, so the next walk ends in
            // NETWORK instead of NO_DEVICES.
            r.Stop();
            Assert.Equal(ConnectionRouterState.NETWORK, Walk(new Connection(), r.Port));
        }

        [Fact]
        public void StartsTheToolsServerThenConnectsToIt()
        {
            var r = Router("dev-A SN7");
            var c = new Connection { Engine = new BlackfinEngine() };
            c.Engine.StartEngine();
            try
            {
                Assert.Equal(ConnectionRouterState.OK, Walk(c, r.Port));
                var master = c.CRObjects[0].Masters[0];
                // The tools server is started by serial number, and the master reports it as not
                // running until then.
                Assert.False(master.ToolsServerRunning);
                bool? started = null;
                var done = new ManualResetEvent(false);
                c.ConnectionRouterToolsServerComplete += ok => { started = ok; done.Set(); };
                c.StartToolsServer("SN7");
                Assert.True(done.WaitOne(30000));
                Assert.True(started);
                Assert.True(r.Masters[0].Running);

                var connected = new ManualResetEvent(false);
                c.ConnectionComplete += () => connected.Set();
                c.Connect(master.ToolsServerIP, master.ToolsServerPort);
                Assert.True(connected.WaitOne(30000));
                var info = c.GetCurrentConnections().Single();
                // The address reached is the sensor behind the router, not the router's own port.
                Assert.Equal("127.0.0.1:" + r.Sensor.Port, info.IPAddress);
                c.Disconnect(info.ConnectionPoint, true);
            }
            finally { c.Engine.ShutdownEngine(); r.Stop(); }
        }
    }
}
