/*
 * Runs one shared engine connection against an in-process SensorServer and checks the
 * VirtualBlackfin requests end to end. Each Write... call returns true once its reply has been
 * handled, and the test then compares the parsed state with what the server's matching unit holds
 * or recorded. xUnit builds DeviceFixture once and hands the same instance to every test, so all
 * tests talk to the same three units in no fixed order, and any change a test makes on the server
 * stays for the tests after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DorlaTia.BlackfinCore;
using IxtaRia;
using SensorStandIn;
using Xunit;

namespace PeopleCounterSetupTool.Tests.DorlaTia
{
    /// <summary>One engine connected to a sensor stand-in on 127.0.0.1 (free port): two counters and a validation camera.</summary>
    public sealed class DeviceFixture : IDisposable
    {
        /// <summary>
        /// The server built here presents the three units with CanIDs 1 to 3 that
        /// ConnectRegistersEveryUnitOnTheBus expects; unit 3 is the one the camera test drives.
        /// </summary>
        public readonly SensorServer Server = new SensorServer(3, 1);
        internal readonly BlackfinEngine Engine = new BlackfinEngine();
        internal BlackfinConnectionPoint Point;
        /// <summary>
        /// Complete is set through the first engine callback, when initial discovery ends, and
        /// Resumed through the fifth, which the rediscovery test waits on; being manual-reset, both
        /// stay signalled until Reset is called.
        /// </summary>
        public readonly ManualResetEvent Complete = new ManualResetEvent(false), Resumed = new ManualResetEvent(false);

        public DeviceFixture()
        {
            // Port 0 asks for a free port; Server.Port then reports the one chosen, which the
            // socket below connects to.
            Server.Start(0);
            Engine.StartEngine();
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(IPAddress.Loopback, Server.Port);
            // The engine is given an already connected socket; only the first and fifth callbacks
            // are supplied, the rest are null.
            Point = Engine.AddNewCounterEndPoint(socket, () => Complete.Set(), null, null, () => Resumed.Set(), null);
            // The result of the wait is ignored, so a discovery timeout shows up as the failed
            // check in ConnectRegistersEveryUnitOnTheBus rather than as a constructor error.
            Complete.WaitOne(15000);
        }

        /// <summary>
        /// First throws InvalidOperationException when no unit has the ID, for example while unit 2
        /// is readdressed to 9.
        /// </summary>
        internal VirtualBlackfin Unit(int canId) { return Point.VirtualBlackfins.First(v => v.CanID == canId); }

        public void Dispose()
        {
            (Engine.RemoveCounterEndPoint(Point) as Socket)?.Close();
            // The endpoint is removed and its socket closed before the engine shuts down, and the
            // server stops last.
            Engine.ShutdownEngine();
            Server.Stop();
        }
    }

    public class DeviceJobsTests : IClassFixture<DeviceFixture>
    {
        readonly DeviceFixture fx;
        public DeviceJobsTests(DeviceFixture fx) { this.fx = fx; }

        [Fact]
        public void ConnectRegistersEveryUnitOnTheBus()
        {
            // WaitOne(0) only tests the event without blocking, so this passes only if discovery
            // finished inside the fixture constructor.
            Assert.True(fx.Complete.WaitOne(0));
            // IDs are sorted before comparing so the order in which units were discovered doesn't
            // matter.
            Assert.Equal(new[] { 1, 2, 3 }, fx.Point.VirtualBlackfins.Select(v => (int)v.CanID).OrderBy(i => i));
            foreach (var u in fx.Server.Units) Assert.Equal(u.RandomId, fx.Unit(u.CanId).RandomID);
            Assert.True(fx.Point.WriteGetTopology());
        }

        [Fact]
        public void ReadsTheFlashTable()
        {
            var vbf = fx.Unit(1);
            // The table read here is what later tests also start from; Height is expected to
            // mirror flash entry 6144 as a short.
            Assert.True(vbf.WriteGetFlashTable());
            Assert.Equal(fx.Server.Unit(1).Flash.Count, vbf.FlashTable.FlashEntries.Count);
            Assert.Equal(fx.Server.Unit(1).String(0), vbf.FlashTable.Name);
            Assert.Equal(fx.Server.Unit(1).Short(6144), vbf.FlashTable.Height);
        }

        [Fact]
        public void SetsWritesAndResetsFlashEntries()
        {
            var vbf = fx.Unit(2);
            var unit = fx.Server.Unit(2);
            Assert.True(vbf.WriteGetFlashTable());
            short height = 2500;
            vbf.FlashTable.Height = height;
            // Only the single entry returned by FindFlashEntry(6144) is sent, and the unit stores
            // it at once while Programmed turns true.
            Assert.True(vbf.WriteSetFlashTableEntry(vbf.FlashTable.FindFlashEntry(6144)));
            Assert.Equal(height, unit.Short(6144));
            Assert.True(vbf.FlashTable.Programmed);
            // Reading the entry back overwrites the local Height with the unit's copy, so the
            // equality proves the round trip.
            Assert.True(vbf.WriteGetFlashTableEntry(6144));
            Assert.Equal(height, vbf.FlashTable.Height);
            // The permanent write is checked against the server's Written record, not its live
            // values.
            Assert.True(vbf.WriteFlashWriteTable());
            Assert.True(vbf.FlashTable.Permanent);
            Assert.Equal(height, BitConverter.ToInt16(unit.Written[6144].Data, 0));
            // After the reset the unit returns the Defaults entry, so the re-read Height is the
            // default and no longer 2500.
            Assert.True(vbf.WriteFlashReset());
            Assert.True(vbf.WriteGetFlashTableEntry(6144));
            Assert.Equal(BitConverter.ToInt16(unit.Defaults[6144].Data, 0), vbf.FlashTable.Height);
            Assert.Equal(2, vbf.CanID);
        }

        [Fact]
        public void ANewIdInTheSetReplyReaddressesTheUnit()
        {
            var vbf = fx.Unit(2);
            Assert.True(vbf.WriteGetFlashTable());
            byte announced = 0;
            // The handler keeps the new ID that CanIDChangingEvent passes in m_Data.
            BlackfinEventHandler<byte> h = (s, e) => announced = e.m_Data;
            vbf.CanIDChangingEvent += h;
            // The ID property lives in flash entry 1, so writing that entry readdresses the unit.
            vbf.FlashTable.ID = 9;
            Assert.True(vbf.WriteSetFlashTableEntry(vbf.FlashTable.FindFlashEntry(1)));
            Assert.Equal(9, announced);
            Assert.Equal(9, vbf.CanID);
            Assert.True(vbf.WriteGetBuildVersion());   // the unit answers under its new ID
            // Setting the ID back to 2 lets fx.Unit(2) and the other tests still find the unit;
            // Units[1] is the server's second unit.
            vbf.FlashTable.ID = 2;
            Assert.True(vbf.WriteSetFlashTableEntry(vbf.FlashTable.FindFlashEntry(1)));
            vbf.CanIDChangingEvent -= h;
            Assert.Equal(2, fx.Server.Units[1].CanId);
        }

        [Fact]
        public void DelayedSetIsWrittenAndReportedByTheUnit()
        {
            var vbf = fx.Unit(1);
            Assert.True(vbf.WriteGetFlashTable());
            // The write count is taken first so the test can require exactly one more write after
            // the delayed set.
            int writes = fx.Server.Unit(1).FlashWrites;
            var changed = new ManualResetEvent(false);
            bool inTime = false;
            BlackfinEventHandler<bool> h = (s, e) => { inTime = e.m_Data; changed.Set(); };
            vbf.FlashTableChanged += h;
            // Entry 6146 is queued with a delay of 0; the outcome arrives later through
            // FlashTableChanged, not through the return value.
            Assert.True(vbf.WriteSetFlashTableEntriesDelayed(new List<ushort> { 6146 }, 0));
            Assert.True(changed.WaitOne(5000));
            vbf.FlashTableChanged -= h;
            Assert.True(inTime);
            Assert.Equal(writes + 1, fx.Server.Unit(1).FlashWrites);
        }

        [Fact]
        public void ReadsWarmupAndUptimeFromTheDiagnosticsTable()
        {
            var vbf = fx.Unit(2);
            // The warmup is set on the server's second unit, the one fx.Unit(2) talks to.
            fx.Server.Units[1].WarmupSeconds = 3600;
            // Entries 2 and 0x120 are made active so that stream 2 carries them; with a 3600
            // warmup the unit must report WARMING_UP and an uptime from 1 to 3600.
            Assert.True(vbf.WriteDiagnosticsTableSetActiveEntries(new List<ushort> { 2, 0x120 }));
            Assert.True(vbf.WriteSingleStreamRequest(vbf.StreamList[2]));
            Assert.Equal(VirtualBlackfin.WarmupState.WARMING_UP, vbf.InWarmup);
            Assert.InRange(vbf.Uptime, 1ul, 3600ul);
        }

        [Fact]
        public void ReadsBuildProtocolAndProductionData()
        {
            var vbf = fx.Unit(1);
            Assert.True(vbf.WriteGetBuildVersion());
            Assert.True(vbf.WriteGetProtocolVersion());
            Assert.True(vbf.WriteGetProductionData());
            Assert.True(vbf.WriteListDevices());
            Assert.Equal(fx.Server.Unit(1).Build, vbf.Build);
            // 42 is the device type these counter units report.
            Assert.Equal(42u, vbf.DeviceType);
            Assert.Equal(fx.Server.Unit(1).ProtocolVersion, vbf.ProtocolVersion);
            Assert.Equal(fx.Server.Unit(1).Long(6), vbf.SerialNumber);
        }

        [Fact]
        public void ReadsWorldInfoAndAPathMap()
        {
            var master = fx.Unit(1);
            Assert.True(master.WriteWorldInfo());
            Assert.True(master.WorldPosition.Master);
            Assert.Equal(new byte[] { 2, 3 }, master.Slaves.ToArray());
            // The extended request on unit 2 also fills its X position, which must equal the
            // server's flash entry 6145.
            Assert.True(fx.Unit(2).WriteWorldInfoExtended());
            Assert.False(fx.Unit(2).WorldPosition.Master);
            Assert.Equal(fx.Server.Unit(2).Short(6145), fx.Unit(2).WorldPosition.X);

            var got = new ManualResetEvent(false);
            PathMapData map = null;
            // The path map comes back asynchronously on the connection point, not on the unit, so
            // the handler is attached before the request and removed afterwards.
            BlackfinConnectionPoint.PathMapReceivedHandler h = (v, d) => { map = d; got.Set(); };
            fx.Point.PathMapReceivedEvent += h;
            master.WriteWorldInfoPathMapAsync(RTCCMapType.PATH, 1);
            Assert.True(got.WaitOne(5000));
            fx.Point.PathMapReceivedEvent -= h;
            Assert.Equal(64, map.PathMap.Length);
            // Besides the event, the map is also stored under ID 1 in the master's
            // WorldPosition.PathMaps.
            Assert.Contains(master.WorldPosition.PathMaps, m => m.ID == 1);
        }

        [Fact]
        public void SetsAndReadsTheDateAndTime()
        {
            var vbf = fx.Unit(2);
            // t is 3600 ahead of the current time in the IxtaRiaConversion encoding.
            uint t = IxtaRiaConversion.DateTimeToIxtaRia(DateTime.UtcNow) + 3600;
            // With true the value t is written; with false the unit's time is read back into
            // UnitTime, and the range leaves up to 5 units for time that passes in between.
            Assert.True(vbf.WriteDateTime(true, t));
            Assert.True(vbf.WriteDateTime(false, 0));
            Assert.InRange(vbf.UnitTime, t, t + 5);
        }

        [Fact]
        public void ReadsAndClearsTheCountAndDeviceLogs()
        {
            var vbf = fx.Unit(1);
            Assert.True(vbf.WriteGetCountLogInfo());
            // NextEntry is one past the last entry, so the range first to next-1 holds next minus
            // first entries.
            uint first = vbf.CountLog.FirstEntry, next = vbf.CountLog.NextEntry;
            Assert.True(next > first);
            Assert.True(vbf.WriteGetCountLog(first, next - 1));
            Assert.Equal((int)(next - first), vbf.CountLog.Entries.Count);
            Assert.Equal(8u, vbf.CountLog.Entries[first].Size);   // one count line: in and out
            Assert.True(vbf.WriteClearCountLog());
            Assert.True(vbf.WriteGetCountLogInfo());
            // Once the log is cleared, FirstEntry equals NextEntry, which means the log is empty.
            Assert.Equal(vbf.CountLog.FirstEntry, vbf.CountLog.NextEntry);

            Assert.True(vbf.WriteGetDiagnosticsLogInfo());
            Assert.True(vbf.WriteGetDiagnosticsLog(vbf.DeviceLog.FirstEntry, vbf.DeviceLog.NextEntry));
            Assert.Equal(1u, vbf.DeviceLog.Entries[vbf.DeviceLog.FirstEntry].Type);   // power up
            // Even with an empty ID list, the test expects the text for message 1 to be filled in.
            Assert.True(vbf.WriteGetDiagnosticsLogMessageStrings(new List<uint>()));
            Assert.Equal(SensorUnit.Messages[1], vbf.DiagnosticsStrings[1]);
            Assert.True(vbf.WriteGetErrorLevel());
            Assert.Equal(fx.Server.Unit(1).ErrorLevel, vbf.ErrorLevel);
        }

        [Fact]
        public void GetsAndSetsTheNetworkConfiguration()
        {
            var vbf = fx.Unit(1);
            Assert.True(vbf.WriteGetColdfireNetConfig());
            Assert.Equal("127.0.0.1", vbf.IPBoardData.IPAddress);
            Assert.Equal((ushort)fx.Server.Port, vbf.IPBoardData.CPort);
            vbf.IPBoardData.CHostname = "counter-one";
            vbf.IPBoardData.DHCP = true;
            // SetPassed must turn true, and the server keeps each setting as text, so the DHCP
            // flag reads back as "True".
            Assert.True(vbf.WriteSetColdfireNetConfig());
            Assert.True(vbf.IPBoardData.SetPassed);
            Assert.Equal("counter-one", fx.Server.Unit(1).Setting("CHostname"));
            Assert.Equal("True", fx.Server.Unit(1).Setting("DHCP"));
        }

        [Fact]
        public void StreamsCountsAndTargets()
        {
            var vbf = fx.Unit(1);
            // Counts are reset first; stream 0 then returns two counts and stream 1 returns two
            // targets.
            Assert.True(vbf.WriteResetStreamCounts());
            Assert.True(vbf.WriteSingleStreamRequest(vbf.StreamList[0]));
            Assert.Equal(2, vbf.ResultData.Counts.Count);
            Assert.True(vbf.WriteSingleStreamRequest(vbf.StreamList[1]));
            Assert.Equal(2, vbf.TargetList.Count);

            int events = 0;
            // Interlocked is used because events are raised on the engine's thread, not the
            // test's.
            BlackfinEventHandler<ResultDataCommsStruct> h = (s, d) => Interlocked.Increment(ref events);
            vbf.CurrentCountDataEvent += h;
            vbf.ToggleStream(Commands.PEOPLE_COUNTER, true);
            Thread.Sleep(1500);
            vbf.ToggleStream(Commands.PEOPLE_COUNTER, false);
            vbf.CurrentCountDataEvent -= h;
            // After 1.5 s of streaming, at least three count events are required.
            Assert.True(events >= 3);
        }

        [Fact]
        public void CameraRecordsListsReplaysAndDeletesVideo()
        {
            var vbf = fx.Unit(3);
            // The build version is read before VideoCapabilities is used.
            Assert.True(vbf.WriteGetBuildVersion());
            var video = vbf.VideoCapabilities;
            Assert.True(video.WriteGetVideoSchedule());
            uint now = IxtaRiaConversion.DateTimeToIxtaRia(DateTime.UtcNow);
            // The scheduled slot starts 60 and ends 30 before now, so it is already over and the
            // recording shows in the list with Start now-60 and 150 frames.
            video.VideoSchedule.Add(new VideoScheduleEntry(now - 60, now - 30, VideoScheduleEntry.SCHEDULE_END_CONDITION.END_AT_TIME, TimeSpan.Zero));
            Assert.True(video.WriteSetVideoSchedule());
            Assert.True(video.WriteGetStoredVideoList());
            var file = video.VideoDirectory.VideoFiles.Single();
            Assert.Equal(now - 60, file.Start);
            Assert.Equal(150u, file.Frames);
            Assert.True(video.WriteVideoCapacity());
            Assert.Equal(SensorUnit.MaxSessions - 1, video.AvailableSessions);

            var frames = new List<VideoFrame>();
            VideoCapabilities.VideoFrameReceivedHandler h = f => { lock (frames) frames.Add(f); };
            video.VideoFrameReceivedEvent += h;
            // Frames 0 to 2 inclusive are requested, so three frames are expected; they arrive
            // through the event, which is why the loop polls for up to 5 s.
            video.WriteGetStoredVideo(file.ID, 0, 2);
            for (int i = 0; i < 50 && frames.Count < 3; i++) Thread.Sleep(100);
            video.VideoFrameReceivedEvent -= h;
            Assert.Equal(new uint[] { 0, 1, 2 }, frames.Select(f => f.Frame));
            Assert.Equal(2, frames[2].Targets.Count);

            Assert.True(video.WriteDeleteAllStoredVideo());
            Assert.True(video.WriteGetStoredVideoList());
            Assert.Empty(video.VideoDirectory.VideoFiles);
        }

        [Fact]
        public void RediscoveryKeepsTheSameUnits()
        {
            var before = fx.Point.VirtualBlackfins.ToList();
            // Resumed is reset so that only the signal from this rediscovery counts.
            fx.Resumed.Reset();
            fx.Point.RediscoverUnits();
            Assert.True(fx.Resumed.WaitOne(15000));
            // The lists are compared element by element, so the units and their order must both be
            // kept.
            Assert.Equal(before, fx.Point.VirtualBlackfins.ToList());
            Assert.All(before, v => Assert.True(v.Enabled));
        }
    }
}
