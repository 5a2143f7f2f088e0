/*
 * Tests BlackfinCore units and FlashCommsHelper tasks over a loopback TCP connection to a two-unit
 * SensorServer. UnitsFixture sets the second server unit up as a CAN I/O module before connecting,
 * then connects a BlackfinEngine and reads each unit's build. Run starts a FlashCommsHelper under
 * an inline SynchronizationContext and waits for completion. It returns null on success, otherwise
 * the error or the failing task, and it records every progress percentage. xUnit shares one
 * fixture among the tests of the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DorlaTia.BlackfinCore;
using PeopleCounterModel;
using PeopleCounterModel.Comms.Helpers;
using PeopleCounterSetupTool.Validators;
using SensorStandIn;
using Xunit;

namespace PeopleCounterSetupTool.Tests.PeopleCounterModelTests
{
    /// <summary>A people counter (unit 1) and a CAN I/O module (unit 2) of the sensor stand-in on 127.0.0.1, free port.</summary>
    public sealed class UnitsFixture : IDisposable
    {
        public readonly SensorServer Server = new SensorServer(2);
        internal readonly BlackfinEngine Engine = new BlackfinEngine();
        internal BlackfinConnectionPoint Point;

        public UnitsFixture()
        {
            Server.Start(0);
            Server.Units[1].DeviceType = 49;
            Server.Units[1].Major = 0;
            Server.Units[1].Minor = 4;
            var done = new ManualResetEvent(false);
            Engine.StartEngine();
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(IPAddress.Loopback, Server.Port);
            Point = Engine.AddNewCounterEndPoint(socket, () => done.Set(), null, null, null, null);
            done.WaitOne(15000);
            // Build read results are not checked here; BuildVersionsOfUnitsAreChecked asserts the
            // resulting strings.
            foreach (var v in Point.VirtualBlackfins) v.WriteGetBuildVersion();
        }

        /// <summary>
        /// Looks units up by CAN ID, so the tests do not depend on the order of VirtualBlackfins.
        /// </summary>
        internal VirtualBlackfin Unit(int canId) { return Point.VirtualBlackfins.First(v => v.CanID == canId); }

        public void Dispose()
        {
            (Engine.RemoveCounterEndPoint(Point) as Socket)?.Close();
            Engine.ShutdownEngine();
            Server.Stop();
        }
    }

    /// <summary>
    /// Post runs the callback immediately on the posting thread instead of queuing it to another
    /// thread.
    /// </summary>
    sealed class InlineContext : SynchronizationContext { public override void Post(SendOrPostCallback d, object s) { d(s); } }

    public class DeviceTests : IClassFixture<UnitsFixture>
    {
        readonly UnitsFixture fx;
        public DeviceTests(UnitsFixture fx) { this.fx = fx; }

        // Runs the helper as 005 does and returns the failing task (null when all succeed) and the progress reported.
        static object Run(FlashCommsHelper h, FlashCommsHelperPayload p, List<int> progress)
        {
            var done = new ManualResetEvent(false);
            // Starts as a non-null marker so that a successful completion, which gives null, is
            // distinguishable from a completion that never set a result.
            object result = "none";
            // The lock guards the list in case progress callbacks arrive from more than one
            // thread.
            h.AddProgressHandler((s, e) => { lock (progress) progress.Add(e.ProgressPercentage); });
            h.AddCompleteHandler((s, e) => { result = e.Error ?? e.Result; done.Set(); });
            var old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new InlineContext()); // events in order, as on the UI thread
            h.StartFlashCommsOperation(p);
            // The previous context is restored right after the start, so other code on this thread
            // keeps its own context.
            SynchronizationContext.SetSynchronizationContext(old);
            Assert.True(done.WaitOne(15000));
            return result;
        }

        [Fact]
        public void BuildVersionsOfUnitsAreChecked()
        {
            VirtualBlackfin counter = fx.Unit(1), canio = fx.Unit(2);
            Assert.Equal("42.1.2.460 49.1.0.4", counter.Build + " " + canio.Build);
            Assert.True(counter.BuildRevisionGreaterThan(BuildVersionValidator.CANIOSupportMinBuildVersion));
            Assert.False(canio.BuildRevisionGreaterThan(BuildVersionValidator.CANIOSupportMinBuildVersion));
            Assert.True(counter.VerifyNetworkUnitVersion(BuildVersionValidator.MinBuildVersion));
            Assert.True(canio.VerifyNetworkUnitVersion(0));
            // A build string passed directly, with no unit, fails the check against a minimum of
            // 0.
            Assert.False(BuildVersionValidator.VerifyNetworkUnitVersion("42.0.3.500", 0));
            Assert.False(counter.IsCANIOModule());
            Assert.True(canio.IsCANIOModule());
            Assert.True(canio.VerifyNetworkPlatformVersion());
        }

        [Fact]
        public void SetEntriesTasksWriteCountersToTheUnit()
        {
            var vbf = fx.Unit(1);
            var counters = F.Counters();
            BasicCounterParser.CreateBasicCounter(counters, new BasicCounterParserInfo { CounterName = "Door", LineNumber = 3 });
            var h = new FlashCommsHelper();
            // The helper holds two set-entries tasks that share one payload, so the same entries
            // are written twice.
            h.AddTask(new FlashCommsHelperSetEntriesTask());
            h.AddTask(new FlashCommsHelperSetEntriesTask());
            var p = new FlashCommsHelperPayload();
            p.VBFs.Add(vbf);
            p.FlashEntries.AddRange(counters.CreateFlashEntries(vbf.Build));
            var progress = new List<int>();
            Assert.Null(Run(h, p, progress));
            // Two tasks report 50, 100 and 100. The one-task run below reports 50 and 100, and an
            // empty helper reports only 100.
            Assert.Equal(new[] { 50, 100, 100 }, progress);
            Assert.Equal("Door|L3;", fx.Server.Unit(1).String(7696));
            // Re-reading the unit's flash table shows the counter was stored on the unit, not just
            // in the local model.
            Assert.True(vbf.WriteGetFlashTable());
            var back = new CountersModel();
            back.ParseFlashEntries(vbf.FlashTable.FlashEntries, vbf.Build);
            Assert.Equal("Door L3; BASIC_LINE", back.Counters[0].CounterName + " " + F.Script(back.Counters[0]) + " " + back.Counters[0].CounterType);
        }

        [Fact]
        public void DefaultEntriesTaskRestoresDefaultsAndAnEmptyRunCompletes()
        {
            var vbf = fx.Unit(2);
            var height = FlashEntryCreation.CreateShortFlashEntry(6144, 2500);
            // Writes 2500 first so the restore to the default value 3000 is visible.
            Assert.True(vbf.WriteSetFlashTableEntry(height));
            Assert.Equal(2500, fx.Server.Unit(2).Short(6144));
            var h = new FlashCommsHelper();
            h.AddTask(new FlashCommsHelperDefaultEntriesTask());
            var p = new FlashCommsHelperPayload();
            p.VBFs.Add(vbf);
            p.FlashEntries.Add(height);
            var progress = new List<int>();
            Assert.Null(Run(h, p, progress));
            Assert.Equal(new[] { 50, 100 }, progress);
            Assert.Equal(3000, fx.Server.Unit(2).Short(6144));
            progress.Clear();
            // Reuses the same payload with a helper that has no tasks; the run must still complete
            // with a null result.
            Assert.Null(Run(new FlashCommsHelper(), p, progress));
            Assert.Equal(new[] { 100 }, progress);
        }
    }
}
