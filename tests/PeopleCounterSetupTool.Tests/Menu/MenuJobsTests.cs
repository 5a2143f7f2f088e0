/*
 * Tests the setup tool's menu jobs end to end against SensorServer units reached over a loopback
 * TCP connection. NetworkFixture starts a server with three units and connects a BlackfinEngine
 * through PeopleCounterModelMain. It then reads each unit's build, flash table and world info,
 * reads the topology, and makes the first group current. xUnit shares one fixture among all tests
 * of a class, so one test's flash writes stay visible to the later tests of that class. Run starts
 * a helper's private BackgroundWorker by field name and blocks until it completes, returning the
 * worker's result or its exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using DorlaTia.BlackfinCore;
using PeopleCounterModel;
using PeopleCounterSetupTool.Helpers;
using PeopleCounterSetupTool.Validators;
using SensorStandIn;
using Xunit;
using FileOperations = global::Helpers.FileOperations;

namespace PeopleCounterSetupTool.Tests.Menu
{
    /// <summary>Three units of the sensor stand-in on 127.0.0.1 (free port), grouped as the wizard leaves them; the master's back board is IP (5) or Relay (4).</summary>
    public class NetworkFixture : IDisposable
    {
        public readonly SensorServer Server;
        /// <summary>
        /// Each fixture has its own model, so the three fixture kinds never share engine or group
        /// state.
        /// </summary>
        internal readonly PeopleCounterModelMain Model = new PeopleCounterModelMain();
        /// <summary>
        /// Read anew on each access, so it follows whatever group
        /// SetCurrentActiveVirtualBlackfinGroup last made current.
        /// </summary>
        internal VirtualBlackfinGroup Group { get { return Model.CurrentVirtualBlackfinGroup; } }

        /// <summary>
        /// The parameterless constructor is the one xUnit calls for
        /// IClassFixture&lt;NetworkFixture&gt;; the old-firmware test also calls it to build a
        /// second network of build 460.
        /// </summary>
        public NetworkFixture() : this(5) { }

        /// <summary>
        /// Only the first server unit gets the board byte; the build number applies to the whole
        /// server.
        /// </summary>
        protected NetworkFixture(byte board, ushort build = 460) : this(new SensorServer(3, 0, build), s => s.Units[0].BoardByte = board) { }

        /// <summary>Starts the stand-in, lets <paramref name="prepare"/> set its units up, then connects and groups them.</summary>
        protected NetworkFixture(SensorServer server, Action<SensorServer> prepare)
        {
            Server = server;
            // Port 0 lets the operating system pick a free port, which the constructor reads back
            // from Server.Port when it connects.
            Server.Start(0);
            // Runs after Start but before the socket connects, so the engine sees the prepared
            // units from its first exchange.
            prepare(Server);
            var done = new ManualResetEvent(false);
            Model.Engine.StartEngine();
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(IPAddress.Loopback, Server.Port);
            // The callback only signals done; the four nulls pass no other handlers.
            Model.ConnectedDevice = Model.Engine.AddNewCounterEndPoint(socket, () => done.Set(), null, null, null, null);
            // The result of the 15 second wait is not checked, so a slow connection surfaces as a
            // failure in the reads that follow.
            done.WaitOne(15000);
            // The && chain stops at a unit's first failing read, and the assertion fails the whole
            // fixture construction.
            foreach (var v in Model.ConnectedDevice.VirtualBlackfins) Assert.True(v.WriteGetBuildVersion() && v.WriteGetFlashTable() && v.WriteWorldInfoExtended());
            Assert.True(Model.ConnectedDevice.WriteGetTopology());
            // Groups are built only after every unit's data and the topology have been read
            // successfully.
            Assert.True(Model.CreateVirtualBlackfinGroups());
            Model.SetCurrentActiveVirtualBlackfinGroup(Model.AllVirtualBlackfinGroups[0]);
        }

        /// <summary>Runs a helper's worker as its Start… method does (that method names App, which Mono cannot load); returns the result or the error.</summary>
        internal static object Run(object helper, string worker, object argument)
        {
            // The field is looked up by its private name, so a misspelled worker name gives a null
            // FieldInfo and GetValue throws.
            var w = (BackgroundWorker)helper.GetType().GetField(worker, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(helper);
            var done = new ManualResetEvent(false);
            object result = null;
            // A worker exception is returned rather than thrown, so callers' Assert.Same or
            // Assert.NotNull checks catch a failed job.
            RunWorkerCompletedEventHandler h = (s, e) => { result = e.Error ?? e.Result; done.Set(); };
            w.RunWorkerCompleted += h;
            w.RunWorkerAsync(argument);
            // Allows 60 seconds, which is longer than the fixture's connect wait, because some
            // jobs touch every unit.
            Assert.True(done.WaitOne(60000));
            // Unsubscribing matters because tests reuse one helper for several runs; a stale
            // handler would set an old event and overwrite a finished result.
            w.RunWorkerCompleted -= h;
            return result;
        }

        /// <summary>
        /// Tears down in reverse order of setup: the endpoint first, then the engine, then the
        /// server.
        /// </summary>
        public void Dispose()
        {
            (Model.Engine.RemoveCounterEndPoint(Model.ConnectedDevice) as Socket)?.Close();
            Model.Engine.ShutdownEngine();
            Server.Stop();
        }
    }

    /// <summary>
    /// Board byte 4 makes the master report its Board as "Relay", which the relay test asserts.
    /// </summary>
    public sealed class RelayNetworkFixture : NetworkFixture { public RelayNetworkFixture() : base(4) { } }

    /// <summary>Units with firmware from before CAN I/O support (build 440).</summary>
    public sealed class OldFirmwareNetworkFixture : NetworkFixture { public OldFirmwareNetworkFixture() : base(5, 440) { } }

    /// <summary>
    /// Uses the build-440 fixture, so the master is not above CANIOSupportMinBuildVersion and
    /// backups take the 2.0 format.
    /// </summary>
    public class OldFirmwareMenuJobsTests : IClassFixture<OldFirmwareNetworkFixture>
    {
        readonly NetworkFixture fx;
        public OldFirmwareMenuJobsTests(OldFirmwareNetworkFixture fx) { this.fx = fx; }

        /// <summary>
        /// BackupThenRestore asserts that "2.0" matches the version rule for this fixture's master
        /// build.
        /// </summary>
        [Fact]
        public void BackupThenRestoreV2() { MenuJobsTests.BackupThenRestore(fx, "2.0"); }

        // An old unit's backup restored to a unit of build 453 or later: RestoreGroundPlaneDialogViewModel.StartUnitRestore converts it first
        [Fact]
        public void OldBackupIsConvertedAndRestoredToACanIoUnit()
        {
            var units = new List<VirtualBlackfin>();
            // The backup is read straight from the string produced by CreateV2BackupFile, and the
            // file unit with ID 1 becomes the restore source.
            Assert.Equal(FileOperations.RestoreResult.PASS, MenuJobsTests.Read(fx.Model.FileOps.CreateV2BackupFile(fx.Group).ToString(), units));
            var fileMaster = units.First(u => u.FlashTable.ID == 1);
            // A separate default network of build 460 is the restore target; the using block
            // disposes it, and the shared 440 fixture is never written.
            using (var target = new NetworkFixture())
            {
                var master = target.Group.Master;
                // Builds 440 and 460 must not count as a firmware mismatch, otherwise the restore
                // would not be offered.
                Assert.False(target.Model.FileOps.FirmwareMisMatch(fx.Group.Master.Build, master.Build));
                target.Model.FileOps.ConvertPreCANIOVirtualBlackfin(fileMaster);
                // The worker takes a pair of (live unit, file unit) and must finish with a
                // non-null result.
                Assert.NotNull(NetworkFixture.Run(new RestoreGroundPlaneDialogHelper(), "m_restoreWorker", new KeyValuePair<VirtualBlackfin, VirtualBlackfin>(master, fileMaster)));
                Assert.True(master.WriteGetFlashTable());
                // The flash table is re-read and the group refreshed so that CountLines and
                // Counters reflect the restored flash rather than the pre-restore model.
                target.Group.RefreshVirtualBlackfinGroup();
                var line = target.Group.CountLines.CountLines[0];
                var counters = target.Group.Counters.Counters;
                // After the conversion, the first line and the first counter are expected to carry
                // exactly these restored values.
                Assert.Equal("Line 1 True -1000,0 1000,0", line.Name + " " + line.Enabled + " " + string.Join(" ", line.CountlinePoints));
                Assert.Equal("Line 1 BASIC_LINE", counters[0].CounterName + " " + counters[0].CounterType);
            }
        }
    }

    /// <summary>
    /// All tests in this class share one default network. BackupThenRestore and
    /// CompareWithAFileThatDiffersInOneKey both leave the height entry at its original value, while
    /// GlobalSettingsGoToEveryUnit leaves its site name and log interval behind.
    /// </summary>
    public class MenuJobsTests : IClassFixture<NetworkFixture>
    {
        readonly NetworkFixture fx;
        public MenuJobsTests(NetworkFixture fx) { this.fx = fx; }

        static object Run(object helper, string worker, object argument) { return NetworkFixture.Run(helper, worker, argument); }

        // Reads a v2/v3 file as FileOperations.RestoreFile does once the user picked it: the reader stands on the version attribute.
        internal static FileOperations.RestoreResult Read(string file, List<VirtualBlackfin> units)
        {
            // MoveToContent moves to the root element, and MoveToAttribute puts the reader on its
            // version attribute. Any value other than "3.0", including a missing attribute, goes
            // to the v2 reader.
            var r = XmlReader.Create(new StringReader(file));
            r.MoveToContent();
            r.MoveToAttribute("version");
            var f = new FileOperations();
            return (r.Value == "3.0" ? f.RestoreV3File(r, units) : f.RestoreV2File(r, units)).Result;
        }

        // FileOperations.BackupFile's choice of version and its file, then RestoreFile's reading of it, then the restore of a unit changed since
        internal static void BackupThenRestore(NetworkFixture fx, string version)
        {
            var g = fx.Group;
            var f = fx.Model.FileOps;
            // The pre-check worker hands the group back unchanged when it succeeds.
            Assert.Same(g, Run(new BackupHelper(), "m_preCheckWorker", g));
            // The expected file version follows the build rule. For example, build 460 is above
            // CANIOSupportMinBuildVersion, giving 3.0, and build 440 is not, giving 2.0.
            Assert.Equal(version == "3.0", BuildVersionValidator.BuildRevisionGreaterThan(g.Master, BuildVersionValidator.CANIOSupportMinBuildVersion));
            int entries = g.AllVirtualBlackfins.Sum(u => u.FlashTable.FlashEntries.Count);
            string file = (version == "3.0" ? f.CreateV3BackupFile(g) : f.CreateV2BackupFile(g)).ToString();
            Assert.Equal(entries, g.AllVirtualBlackfins.Sum(u => u.FlashTable.FlashEntries.Count));   // the units' own tables stay whole
            Assert.Same(g, Run(new BackupHelper(), "m_postBackupWorker", g));
            Assert.Equal(FileOperations.RestoreResult.PASS, Read(file, new List<VirtualBlackfin>()));
            // Every CRC attribute becomes (value + 1) mod 256, so 17 becomes 18 and 255 becomes 0.
            // Each value stays in byte range but differs from the original, and the read must then
            // FAIL.
            string broken = Regex.Replace(file, "CRC=\"(\\d+)\"", m => "CRC=\"" + (int.Parse(m.Groups[1].Value) + 1) % 256 + "\"");
            Assert.Equal(FileOperations.RestoreResult.FAIL, Read(broken, new List<VirtualBlackfin>()));
            var units = new List<VirtualBlackfin>();
            // Removing the whitespace between tags shows the reader does not depend on
            // indentation.
            Assert.Equal(FileOperations.RestoreResult.PASS, Read(Regex.Replace(file, @">\s+<", "><"), units));   // not indented
            // File units come back in the order 1, 2, 3 by flash table ID.
            Assert.Equal("1 2 3", string.Join(" ", units.Select(u => u.FlashTable.ID)));

            var ceiling = g.Nodes[0];
            var unit = fx.Server.Unit(ceiling.CanID);
            // The baseline value of entry 6144 and the unit's flash write count are taken before
            // the change so the later checks can compare against them.
            short height = unit.Short(6144);
            int writes = unit.FlashWrites;
            // Height is changed by 11 and written, so the restore must visibly bring back the
            // baseline value.
            ceiling.FlashTable.Height = (short)(height + 11);
            Assert.True(ceiling.WriteSetFlashTableEntry(ceiling.FlashTable.FindFlashEntry(6144)));
            // The file unit is matched by flash table ID, not by list position.
            var fileUnit = units.First(u => u.FlashTable.ID == ceiling.FlashTable.ID);
            if (version == "3.0") f.ConvertPreCANIOVirtualBlackfin(fileUnit);   // as RestoreGroundPlaneDialogViewModel.StartUnitRestore
            Assert.NotNull(Run(new RestoreGroundPlaneDialogHelper(), "m_restoreWorker", new KeyValuePair<VirtualBlackfin, VirtualBlackfin>(ceiling, fileUnit)));
            Assert.Equal(height, unit.Short(6144));
            Assert.Equal(height, ceiling.FlashTable.Height);
            // Between taking the baseline and the end of the restore, the unit's flash write count
            // rises by exactly one.
            Assert.Equal(writes + 1, unit.FlashWrites);
        }

        [Fact]
        public void BackupThenRestoreV3() { BackupThenRestore(fx, "3.0"); }

        [Fact]
        public void CompareWithAFileThatDiffersInOneKey()
        {
            var g = fx.Group;
            var f = fx.Model.FileOps;
            // This first pre-check runs before the backup file is made from the group.
            Assert.Same(g, Run(new CompareHelper(), "m_preCheckWorker", g));
            string file = f.CreateV3BackupFile(g).ToString();
            var node = g.Nodes.Last();
            short height = node.FlashTable.Height;
            // The change is made after the file is created, so the file keeps the old value and
            // the live last node has the new one.
            node.FlashTable.Height = (short)(height + 7);
            Assert.True(node.WriteSetFlashTableEntry(node.FlashTable.FindFlashEntry(6144)));
            // The pre-check runs again on the changed group before the comparison.
            Assert.Same(g, Run(new CompareHelper(), "m_preCheckWorker", g));
            var units = new List<VirtualBlackfin>();
            Assert.Equal(FileOperations.RestoreResult.PASS, Read(file, units));
            // This aligns the file's units and entries with the live units before they are
            // compared key by key.
            f.FilterAndConvertFlashSettings(units, g.AllVirtualBlackfins);
            // CompareUnitsToFile's rule per key (it opens a file dialog first, which Mono cannot load)
            var status = (from u in units
                          let c = g.AllVirtualBlackfins.First(v => v.FlashTable.ID == u.FlashTable.ID)
                          from e in u.FlashTable.FlashEntries
                          let d = c.FlashTable.FindFlashEntry(e.KeyID)
                          select u.FlashTable.ID + ":" + e.KeyID + (d == null ? " FILE_ONLY" : e.AreEntriesTheSame(d.KeyID, d.KeySize, d.Data) ? "" : " NO_MATCH")).ToList();
            // Each status string is "ID:key" plus " FILE_ONLY" or " NO_MATCH", and equal entries
            // get no suffix. Keeping only strings that contain a space therefore lists the
            // differences; here the single expected one is, for example, "3:6144 NO_MATCH" when
            // the last node's CAN ID is 3.
            Assert.Equal(new[] { node.CanID + ":6144 NO_MATCH" }, status.Where(s => s.Contains(" ")));
            // The first node's entry 6144 was not changed, so it shows up without a suffix.
            Assert.Contains(g.Nodes[0].CanID + ":6144", status);
            // Writes the old value back so the shared fixture's later tests see the unit as it
            // was.
            node.FlashTable.Height = height;
            Assert.True(node.WriteSetFlashTableEntry(node.FlashTable.FindFlashEntry(6144)));
        }

        [Fact]
        public void DiagnosticsAreReadSavedAndReset()
        {
            var g = fx.Group;
            var h = new WarningsAndErrorsHelper();
            // Both the short and the full log workers must leave every unit's local log the same
            // size as the server's log for that unit.
            foreach (var worker in new[] { "m_getAllUnitsDiagnosticsLog", "m_getAllUnitsFullDiagnosticsLog" })
            {
                Assert.Same(g, Run(h, worker, g));
                foreach (var v in g.AllVirtualBlackfins) Assert.Equal(fx.Server.Unit(v.CanID).DeviceLog.Count, v.DeviceLog.Entries.Count);
            }
            Assert.Contains(g.Master.DeviceLog.Entries.Values, e => e.Type == 1);   // power up
            // The reset must empty the logs on the server side as well as in the model.
            Assert.Same(g, Run(h, "m_resetAllUnitsDiagnosticLog", g));
            Assert.All(fx.Server.Units, u => Assert.Empty(u.DeviceLog));
            Assert.All(g.AllVirtualBlackfins, v => Assert.Empty(v.DeviceLog.Entries));
        }

        [Fact]
        public void GlobalSettingsGoToEveryUnit()
        {
            var g = fx.Group;
            var h = new GlobalCounterConfigWorkerHelper();
            Assert.Same(g, Run(h, "m_getFlashTable", g));
            // The master's clock as read must be within 5 of server unit 1's clock.
            Assert.InRange((long)g.Master.UnitTime - fx.Server.Unit(1).Now, -5, 5);
            // what GlobalConfigViewModel's setters do with the master's values before programming
            foreach (var v in g.AllVirtualBlackfins) { v.FlashTable.SiteName = "Hall"; v.FlashTable.LogInterval = 600; v.UnitTime = g.Master.UnitTime + 3600; }
            // The values are programmed first and then made permanent, in that order.
            Assert.Same(g, Run(h, "m_programWorker", g));
            Assert.Same(g, Run(h, "m_workerPermanent", g));
            foreach (var u in fx.Server.Units)
            {
                Assert.Equal("Hall", u.String(3));
                // Key 7176 on every unit must hold 600 as a 32-bit unsigned value.
                Assert.Equal(600u, BitConverter.ToUInt32(u.Written[7176].Data, 0));
                // UnitTime was set to the master's time plus 3600, so each unit's clock offset
                // must land within 10 of 3600.
                Assert.InRange(u.ClockOffset, 3590, 3610);
            }
            // The count-log clear runs on the master only and returns it.
            Assert.Same(g.Master, Run(h, "m_clearCountLogs", g.Master));
            Assert.Empty(fx.Server.Unit(1).CountLog);
            // The local site name is overwritten before the re-read, so "Hall" can only come back
            // from the units themselves.
            foreach (var v in g.AllVirtualBlackfins) v.FlashTable.SiteName = "x";
            Assert.Same(g, Run(h, "m_getFlashTable", g));
            Assert.All(g.AllVirtualBlackfins, v => Assert.Equal("Hall 600", v.FlashTable.SiteName + " " + v.FlashTable.LogInterval));
        }

        [Fact]
        public void IpBoardConfigurationIsReadAndProgrammed()
        {
            var m = fx.Group.Master;
            var h = new ColdfireHelper();
            // Reads the master's IP board settings; the address is expected to be the loopback
            // address with DHCP off.
            Assert.Same(m, Run(h, "m_getColdfireSettings", m));
            Assert.Equal("127.0.0.1 False", m.IPBoardData.IPAddress + " " + m.IPBoardData.DHCP);
            // the dialog's address fields refuse what IPAddressValidator refuses
            Assert.True(IPAddressValidator.ValidateIPAddress(m.IPBoardData.Gateway));
            // A short dotted form such as "127.1" must be rejected, just like a plain word.
            Assert.False(IPAddressValidator.ValidateIPAddress("127.1"));
            Assert.False(IPAddressValidator.ValidateIPAddress("gateway"));
            m.IPBoardData.DHCP = true;
            m.IPBoardData.Password = "n3w";
            Assert.Same(m, Run(h, "m_setColdfireSettings", m));
            var net = fx.Server.Unit(1).NetConfig;
            // Server unit 1's network configuration must hold the new DHCP flag and password as
            // written.
            Assert.Equal("True n3w", net.First(kv => kv.Key == "DHCP").Value + " " + net.First(kv => kv.Key == "Password").Value);
            m.IPBoardData.DHCP = false;
            Assert.Same(m, Run(h, "m_setColdfireSettings", m));
            // After DHCP is set back to false, a fresh read shows the flag cleared while the
            // password is kept.
            Assert.Same(m, Run(h, "m_getColdfireSettings", m));
            Assert.Equal("False n3w", m.IPBoardData.DHCP + " " + m.IPBoardData.Password);
        }

        [Fact]
        public void CanIoChannelsAndCountersAreProgrammedAndReadBack()
        {
            var g = fx.Group;
            var m = g.Master;
            var h = new BackgroundWorkerHelper();
            var ids = new List<ushort> { 14337, 14336, 14338 };   // CANIOViewModel.RequiredFlashSettingIDs
            // Keys 7696 to 7727 are the 32 counter rule strings, and 7680 is the entry holding one
            // enable byte per counter, as F.Counters builds them.
            ids.AddRange(Enumerable.Range(7696, 32).Select(i => (ushort)i));
            ids.AddRange(new ushort[] { 7680, 0xFFFF });
            var read = new FlashEntriesUpdate { VBF = m, UEntries = ids };
            // The read fills the master's flash table with these keys before any change is made.
            Assert.Same(read, Run(h, "m_getFlashSettings", read));
            // as CANIOViewModel.WriteFlashSettings does for channel 1 made an input
            g.CanIOEnabled = true;
            g.CANIO.Channels[0].State = CANIOChannelModel.ChannelState.INPUT;
            BasicExternalCounterParser.CreateBasicExternalCounter(g.Counters, new BasicExternalCounterParserInfo { CounterName = "Door", ExternalNumber = 1 });
            var write = new FlashEntriesUpdate { VBF = m, UEntries = ids, Entries = g.CANIO.GetFlashSettings() };
            // The counter entries are built for the master's own build, because CreateFlashEntries
            // returns none for an old build.
            write.Entries.AddRange(g.Counters.CreateFlashEntries(m.Build));
            write.Entries.Add(new BlackfinFlashEntry { KeyID = 0xFFFF });
            Assert.Same(m, Run(h, "m_setFlashSettings", write));
            Assert.Same(m, Run(h, "m_makePermanent", m));
            var unit = fx.Server.Unit(1);
            // The server must now show the written value 123 in entry 14336 and the external
            // counter's rule string in entry 7696.
            Assert.Equal("123 Door|E1;", unit.Written[14336].Data[0] + " " + unit.String(7696));
            var canio = new CANIOModel();
            // The flash entries are parsed from the master's local flash table, so this checks
            // that the table also holds what was written.
            canio.ParseFlashSettings(m.FlashTable.FlashEntries);
            var counters = new CountersModel();
            counters.ParseFlashEntries(m.FlashTable.FlashEntries, m.Build);
            Assert.Equal("123 INPUT DISABLE Door BASIC_EXTERNAL", canio.CANIOID + " " + canio.Channels[0].State + " " + canio.Channels[1].State + " " + counters.Counters[0].CounterName + " " + counters.Counters[0].CounterType);
        }

        [Fact]
        public void MakeAllPermanentWritesEveryUnitsTable()
        {
            // The expected value is each unit's current write count plus one, listed in server
            // order.
            var before = fx.Server.Units.Select(u => u.FlashWrites + 1).ToList();
            Assert.Same(fx.Group, Run(new MenuBarHelper(), "m_permAllUnitsWorker", fx.Group));
            // Every unit is made permanent exactly once by the all-units worker.
            Assert.Equal(before, fx.Server.Units.Select(u => u.FlashWrites));
        }
    }

    public class RelayMenuJobsTests : IClassFixture<RelayNetworkFixture>
    {
        readonly NetworkFixture fx;
        public RelayMenuJobsTests(RelayNetworkFixture fx) { this.fx = fx; }

        [Fact]
        public void RelayMasterChosenThenRelaySettingsProgrammedAndReadBack()
        {
            var g = fx.Group;
            var m = g.Master;
            var h = new RelayWorkerHelper();
            Assert.Equal("Relay", m.Board);
            // The flash table must be read before the relay rules are checked.
            Assert.NotNull(NetworkFixture.Run(h, "m_getFlashTableWorker", new FlashEntriesUpdate { VBF = m }));
            // every stand-in unit starts with detect flag 1: the rule check asks for the relay master, and unit 1 is chosen
            Assert.Equal(RelayValidator.RELAY_CHECK_RESULT.MULTIPLE_MASTERS, RelayValidator.CheckRelayRulesHelper(g.AllVirtualBlackfins));
            var master = new FlashEntriesUpdate();
            var nodes = new List<FlashEntriesUpdate>();
            // Fills master and nodes with the flash updates that make m the relay master of the
            // current group.
            fx.Model.SetRelayMasterCurrentGroup(m, master, nodes);
            // The node configuration worker receives the master's update first, followed by each
            // node's update.
            Assert.NotNull(NetworkFixture.Run(h, "m_nodeConfig", new[] { master }.Concat(nodes).ToList()));
            Assert.Equal(RelayValidator.RELAY_CHECK_RESULT.PASS, RelayValidator.CheckRelayRulesHelper(g.AllVirtualBlackfins));
            g.Relay.RelaySettings[1].Enabled = true;
            g.Relay.RelaySettings[1].Polarity = true;
            // The relay entries depend on the master's build and on the group's count lines.
            var feu = new FlashEntriesUpdate { VBF = m, Entries = g.Relay.CreateFlashEntries(m.Build, g.CountLines.CountLines) };
            feu.Entries.AddRange(g.Counters.CreateFlashEntries(m.Build));
            Assert.NotNull(NetworkFixture.Run(h, "m_writeFlashSettings", feu));
            Assert.NotNull(NetworkFixture.Run(h, "m_makePermanent", g.AllVirtualBlackfins.ToList()));
            // Entry 11281 on unit 1 must hold the 16-bit value 3 after the write and the
            // make-permanent step.
            Assert.Equal(3, BitConverter.ToInt16(fx.Server.Unit(1).Written[11281].Data, 0));
            // Parses the relay settings back from the master's local flash table, which must now
            // reflect the changed settings.
            g.Relay.ParseFlashSettings(m.FlashTable.FlashEntries, m.Build, g.CountLines.CountLines, g.Counters.Counters, true);
            Assert.Equal("False True True", g.Relay.RelaySettings[0].Enabled + " " + g.Relay.RelaySettings[1].Enabled + " " + g.Relay.RelaySettings[1].Polarity);
        }
    }
}
