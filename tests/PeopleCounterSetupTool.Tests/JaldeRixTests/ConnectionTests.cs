/*
 * Exercises Connection and the comms task managers against a SensorServer on 127.0.0.1. xUnit
 * makes a new instance of the class for each test, so every test gets a fresh server, engine and
 * Connection and Dispose tears them down. Connect waits for ConnectionComplete and returns the
 * single connection point. Run starts a manager, waits for CommsComplete and returns the state it
 * reported.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DorlaTia.BlackfinCore;
using JaldeRix;
using JaldeRix.CommsTaskSystem;
using JaldeRix.CommsTaskSystem.CommsTaskManagers;
using JaldeRix.CommsTaskSystem.CommsTasks;
using SensorStandIn;
using Xunit;
using State = JaldeRix.CommsTaskSystem.CommsTaskManagerBase.CommsTaskManagerState;

namespace PeopleCounterSetupTool.Tests.JaldeRixTests
{
    // JaldeRix's Connection and comms-task managers against the sensor stand-in on 127.0.0.1.
    public class ConnectionTests : IDisposable
    {
        readonly SensorServer server = new SensorServer(2);
        readonly BlackfinEngine engine = new BlackfinEngine();
        readonly Connection conn = new Connection();

        public ConnectionTests()
        {
            server.Start();
            engine.StartEngine();
            conn.Engine = engine;
        }

        public void Dispose()
        {
            engine.ShutdownEngine();
            server.Stop();
        }

        BlackfinConnectionPoint Connect()
        {
            var done = new ManualResetEventSlim();
            // The handler is added on each call, so each test calls Connect at most once.
            conn.ConnectionComplete += done.Set;
            conn.Connect("127.0.0.1", server.Port);
            Assert.True(done.Wait(30000));
            return conn.GetCurrentConnections().Single().ConnectionPoint;
        }

        static State Run(CommsTaskManagerBase m, object units)
        {
            var done = new TaskCompletionSource<State>();
            // TrySetResult means a second CommsComplete cannot throw; the wait allows up to 60 s.
            m.CommsComplete += s => done.TrySetResult(s);
            m.StartCommsTasks(units);
            Assert.True(done.Task.Wait(60000));
            return done.Task.Result;
        }

        [Fact]
        public void ConnectsOverTcpToTheUnits()
        {
            var bcp = Connect();
            Assert.Equal("127.0.0.1:" + server.Port, conn.GetCurrentConnections()[0].IPAddress);
            // Units of device type 2 are left out, so only the two counters with IDs 1 and 2 are
            // compared.
            Assert.Equal(new[] { 1, 2 }, bcp.VirtualBlackfins.Where(v => v.DeviceType != 2).Select(v => (int)v.CanID).OrderBy(i => i));
        }

        [Fact]
        public void DisconnectReleasesUnitsAndSocket()
        {
            var bcp = Connect();
            var socket = conn.GetCurrentConnections()[0].Socket;
            bool? userInitiated = null;
            conn.DisconnectionComplete += u => userInitiated = u;
            conn.Disconnect(bcp, true);
            Assert.True(userInitiated);
            Assert.Empty(conn.GetCurrentConnections());
            Assert.Empty(engine.Counters);
            // The socket is closed after the disconnect, so Send throws ObjectDisposedException.
            Assert.Throws<ObjectDisposedException>(() => socket.Send(new byte[1]));
        }

        [Fact]
        public void RefusedPortFailsWithTheReasonAndNoEarlierPoint()
        {
            Connect();
            // Binding to port 0 and stopping the listener at once yields a free local port with
            // nothing listening, so the connect is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var reason = new TaskCompletionSource<string>();
            conn.ConnectionFailure += r => reason.TrySetResult(r);
            conn.Connect("127.0.0.1", port);
            Assert.True(reason.Task.Wait(10000));
            Assert.Equal("ConnectionRefused", reason.Task.Result);
            // The earlier Connect means Last picks the failed entry rather than the only one, and
            // that entry has no connection point.
            var failed = conn.GetCurrentConnections().Last();
            Assert.Equal("127.0.0.1:" + port, failed.IPAddress);
            Assert.Null(failed.ConnectionPoint);
        }

        [Fact]
        public void SerialPortThatCannotOpenIsAFailure()
        {
            string reason = null;
            conn.ConnectionFailure += r => reason = r;
            conn.Connect(new SerialPort("/dev/no-such-port"));
            // Reason is checked right after Connect, so the serial failure must be reported before
            // Connect returns.
            Assert.NotNull(reason);
            Assert.Equal("/dev/no-such-port", conn.GetCurrentConnections().Single().SerialPortName);
        }

        [Fact]
        public void LostLinkRaisesConnectionError()
        {
            var bcp = Connect();
            var error = new TaskCompletionSource<Tuple<bool, BlackfinConnectionPoint>>();
            conn.ConnectionError += (e, fatal, p) => error.TrySetResult(Tuple.Create(fatal, p));
            // Stopping the server drops the link; the error must be flagged fatal and name the
            // same connection point.
            server.Stop();
            Assert.True(error.Task.Wait(10000));
            Assert.True(error.Task.Result.Item1);
            Assert.Same(bcp, error.Task.Result.Item2);
        }

        [Fact]
        public void SingleUnitManagerRunsEveryTaskOnTheUnit()
        {
            var unit = Connect().VirtualBlackfins.First(v => v.CanID == 1);
            var tasks = new ICommsTask[] { new GetBuildVersionCommsTask(), new GetFlashTableCommsTask(),
                new GetWorldInfoCommsTask(GetWorldInfoCommsTask.GetWorldInfoType.STANDARD) };
            var m = new SingleVBFCommsTaskManager();
            foreach (var t in tasks) m.AddTask(t);
            var reported = new ConcurrentQueue<ICommsTask>();
            m.ProgressChanged += (p, t) => reported.Enqueue(t);
            Assert.Equal(State.State.PASS, Run(m, unit).EndState);
            // ProgressChanged may still be running after CommsComplete, so the test spins for up
            // to 5 s; both lists are sorted by TaskName because the order of reports is not
            // checked.
            Assert.True(SpinWait.SpinUntil(() => reported.Count == tasks.Length, 5000));
            Assert.Equal(tasks.OrderBy(t => t.TaskName), reported.OrderBy(t => t.TaskName));

            // X is changed only locally; the set task sends entry 6145, and WriteFlash follows it.
            unit.FlashTable.X = 1234;
            m = new SingleVBFCommsTaskManager();
            m.AddTask(new SetFlashTableCommsTask(new List<ushort> { 6145 }));
            m.AddTask(new WriteFlashCommsTask());
            Assert.Equal(State.State.PASS, Run(m, unit).EndState);
            Assert.Equal(1234, server.Unit(1).Short(6145));
        }

        [Fact]
        public void MultiUnitManagerPassesAndFailsOnASilentUnit()
        {
            var bcp = Connect();
            var units = bcp.VirtualBlackfins.Where(v => v.DeviceType != 2).ToList();
            var m = new MultiVBFCommsTaskManager();
            m.AddTask(new GetBuildVersionCommsTask());
            m.AddTask(new GetWorldInfoCommsTask(GetWorldInfoCommsTask.GetWorldInfoType.EXTENDED));
            Assert.Equal(State.State.PASS, Run(m, units).EndState);

            // The short timeout makes the removed unit fail quickly; the first task,
            // GetBuildVersion, must be the one reported as failing, on unit 2.
            bcp.SetTimeout(500);
            lock (server.Units) server.Units.Remove(server.Unit(2));
            var end = Run(m, units);
            Assert.Equal(State.State.FAIL, end.EndState);
            Assert.IsType<GetBuildVersionCommsTask>(end.FailureTask);
            Assert.Equal(2, ((VirtualBlackfin)end.FailureObject).CanID);
        }

        [Fact]
        public void ManagerFailsWithoutUnitOrTasks()
        {
            var m = new SingleVBFCommsTaskManager();
            // With no tasks added, the run is expected to report a DivideByZeroException as its
            // FailureObject; with a task but a null unit, and with a multi-unit manager given
            // null, it ends in FAIL.
            Assert.IsType<DivideByZeroException>(Run(m, new VirtualBlackfin()).FailureObject);
            m.AddTask(new WriteFlashCommsTask());
            Assert.Equal(State.State.FAIL, Run(m, null).EndState);
            Assert.Equal(State.State.FAIL, Run(new MultiVBFCommsTaskManager(), null).EndState);
        }
    }
}
