using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using DorlaTia.BlackfinCore;
using IxtaRia;
using PeopleCounterModel;
using PeopleCounterModel.Comms.Helpers;
using PeopleCounterSetupTool.Helpers;
using PeopleCounterSetupTool.Validators;
using SensorStandIn;
using Xunit;
using Point = System.Windows.Point;
using H = PeopleCounterSetupTool.Validators.HeightValidator.HEIGHT_VALIDATION_RESULT;

namespace PeopleCounterSetupTool.Tests.CountersAndDialogs
{
    /// <summary>A master, a node and a validation camera of the sensor stand-in (127.0.0.1, free port), grouped as the wizard
    /// leaves them; the master holds 16 count lines, all unused.</summary>
    public sealed class CountersFixture : Menu.NetworkFixture
    {
        internal VirtualBlackfin Master { get { return Group.Master; } }
        internal string Build { get { return Master.Build; } }

        public CountersFixture() : base(new SensorServer(3, 1), s => { }) { }

        /// <summary>Writes entries and the end marker to the master through FlashCommsHelper, as the counter dialogs and the
        /// counts panel do; returns the failed task, null when all passed.</summary>
        internal object Program(IEnumerable<BlackfinFlashEntry> entries)
        {
            // Only the set-entries task is queued, and only the master is in the payload, so nodes
            // and the camera get none of these entries.
            var h = new FlashCommsHelper();
            h.AddTask(new FlashCommsHelperSetEntriesTask());
            var p = new FlashCommsHelperPayload();
            p.VBFs.Add(Master);
            p.FlashEntries.AddRange(entries);
            // The KeyID 0xFFFF entry goes last as the end marker after the caller's entries.
            p.FlashEntries.Add(new BlackfinFlashEntry { KeyID = 0xFFFF });
            var done = new ManualResetEvent(false);
            object result = "none";
            // An error takes precedence over the result, so the null the tests assert needs both a
            // clean run and no failed task.
            h.AddCompleteHandler((s, e) => { result = e.Error ?? e.Result; done.Set(); });
            h.StartFlashCommsOperation(p);
            // The 30 second wait turns a helper that never completes into a failed assert instead
            // of a hung test run.
            Assert.True(done.WaitOne(30000));
            return result;
        }

        /// <summary>
        /// Count lines come first, then counters, both built from the current models, so every line
        /// and counter is written, not only the ones a test changed.
        /// </summary>
        internal IEnumerable<BlackfinFlashEntry> LinesAndCounters { get { return Group.CountLines.CreateFlashEntries(Build).Concat(Group.Counters.CreateFlashEntries(Build)); } }

        /// <summary>A basic-line counter on a free line, as AddBasicLineViewModel.CreateNewCounter makes it (not yet written).</summary>
        internal IndividualCountLineModel AddBasic(string name)
        {
            // Lines taken by earlier tests stay taken because the fixture is shared; the six lines
            // used across these tests fit in the master's 16.
            var line = Group.CountLines.GetFreeDisabledCountLineModel();
            // The counter is created from the line's index while the line is still disabled, and
            // only then is the line enabled and shaped.
            Assert.NotNull(BasicCounterParser.CreateBasicCounter(Group.Counters, new BasicCounterParserInfo { CounterName = name, LineNumber = line.Index }));
            line.Enabled = true;
            line.Name = name;
            line.CountMode = CountMode.IMMEDIATE;
            line.CountlinePoints.Add(new Point(-200, 0));
            line.CountlinePoints.Add(new Point(200, 0));
            return line;
        }

        /// <summary>Reads the master's table back and rebuilds the group's models from it.</summary>
        internal void Reread()
        {
            // The table must be fetched before the rebuild, or the group would be rebuilt from
            // stale data.
            Assert.True(Master.WriteGetFlashTable());
            Group.RefreshVirtualBlackfinGroup();
        }

        /// <summary>
        /// Gives null for a name that is absent, which the removal test relies on.
        /// </summary>
        internal IndividualCounterModel Counter(string name) { return Group.Counters.Counters.FirstOrDefault(c => c.CounterName == name); }
    }

    public class CountersTests : IClassFixture<CountersFixture>
    {
        readonly CountersFixture fx;
        public CountersTests(CountersFixture fx) { this.fx = fx; }

        [Fact]
        public void CounterConfigurationIsProgrammedAndReadBackAndABadHeightRefused()
        {
            var vbf = fx.Group.Nodes[0];
            var unit = fx.Server.Unit(vbf.CanID);
            short value;
            // what CounterConfigViewModel's setters do with the typed text
            Assert.Equal(H.OK, HeightValidator.ValidateHeight(vbf, "275", out value));
            vbf.FlashTable.Height = value;
            // A refused height still overwrites value, but the test never applies it, so the flash
            // table keeps 275.
            Assert.Equal(H.FAIL, HeightValidator.ValidateHeight(vbf, "-40", out value));
            Assert.Equal(XValidator.X_VALIDATION_RESULT.OK, XValidator.ValidateX(vbf, "450", out value));
            vbf.FlashTable.X = value;
            vbf.FlashTable.Name = "Door west";
            vbf.FlashTable.SiteName = "Mall";
            vbf.FlashTable.LocaleDescription = "fr-FR";
            var h = new CounterConfigWorkerHelper();
            Assert.Same(vbf, CountersFixture.Run(h, "m_programWorker", vbf));
            // Keys 6144 and 6145 carry height and X as shorts, and string slots 0, 3 and 5 carry
            // name, site and locale.
            Assert.Equal("275 450 Door west Mall fr-FR", unit.Short(6144) + " " + unit.Short(6145) + " " + unit.String(0) + " " + unit.String(3) + " " + unit.String(5));
            Assert.Same(vbf, CountersFixture.Run(h, "m_workerPermanent", vbf));
            // This Written check comes after the permanent step; 275 is read back as a
            // little-endian short.
            Assert.Equal(275, BitConverter.ToInt16(unit.Written[6144].Data, 0));
            // A local change that the read below must overwrite with the unit's value.
            vbf.FlashTable.Name = "x";
            var g = new VirtualBlackfinGroup();
            g.AddVirtualBlackfin(vbf);
            // The read goes through a new group that holds only this node.
            Assert.Same(vbf, CountersFixture.Run(h, "m_getFlashTable", g));
            Assert.Equal("Door west 275", vbf.FlashTable.Name + " " + vbf.FlashTable.Height);
            Assert.Equal(unit.DeviceLog.Count, vbf.DeviceLog.Entries.Count);
            Assert.Same(vbf, CountersFixture.Run(h, "m_resetWorker", vbf));
            // After the reset worker, the unit's device log is empty.
            Assert.Empty(unit.DeviceLog);
        }

        [Fact]
        public void CountLineModeAndNameAreWrittenAndMadePermanent()
        {
            var line = fx.AddBasic("Exit");
            // what CountLineSettingsViewModel.WriteFlashSettings does
            line.CountMode = CountMode.DEFERRED_COUNT_U_TURNS;
            line.Name = "Exit north";
            var update = new FlashEntriesUpdate { VBF = fx.Master, Entries = fx.LinesAndCounters.ToList() };
            var h = new BackgroundWorkerHelper();
            Assert.Same(fx.Master, CountersFixture.Run(h, "m_setFlashSettings", update));
            Assert.Same(fx.Master, CountersFixture.Run(h, "m_makePermanent", fx.Master));
            // Each count line has its own settings key at 7184 plus its index, so a line at index
            // 3 uses 7187.
            ushort key = (ushort)(7184 + line.Index);
            // Equal Flash and Written data mean the permanent step stored what m_setFlashSettings
            // wrote.
            Assert.Equal(fx.Server.Unit(1).Flash[key].Data, fx.Server.Unit(1).Written[key].Data);
            fx.Reread();
            var back = fx.Group.CountLines.CountLines[line.Index];
            Assert.Equal("Exit north DEFERRED_COUNT_U_TURNS", back.Name + " " + back.CountMode);
        }

        [Fact]
        public void EachCounterKindIsAddedThroughItsParserAndReadBack()
        {
            var a = fx.AddBasic("Left");
            var b = fx.AddBasic("Right");
            // The sequential and alternative counters are built on the two lines added above, in
            // the order a, b.
            Assert.NotNull(SeqCounterParser.CreateSeqCounter(fx.Group.Counters, new SeqCounterParserInfo { CounterName = "Through", LineList = { a, b } }));
            Assert.NotNull(AltCounterParser.CreateAltCounter(fx.Group.Counters, new AltCounterParserInfo { CounterName = "Either", LineList = { a, b } }));
            var sum = new SumCounterParserInfo { CounterName = "Net" };
            sum.CounterList.Add(new SumCounterParserInfo.CounterGroup { CounterModel = fx.Counter("Left") });
            // The summation adds Left and subtracts Right.
            sum.CounterList.Add(new SumCounterParserInfo.CounterGroup { CounterModel = fx.Counter("Right"), Subtraction = true });
            Assert.NotNull(SumCounterParser.CreateSumCounter(fx.Group.Counters, sum));
            Assert.Null(fx.Program(fx.LinesAndCounters));
            fx.Reread();
            Assert.Equal("BASIC_LINE BASIC_LINE SEQUENTIAL ALTERNATIVE SUMMATION",
                string.Join(" ", new[] { "Left", "Right", "Through", "Either", "Net" }.Select(n => fx.Counter(n).CounterType)));
            // The sequential counter's lines come back in the order they were given.
            Assert.Equal(new[] { a.Index, b.Index }, SeqCounterParser.ExtractSeqCounterInformation(fx.Group.CountLines, fx.Counter("Through")).LineList.Select(l => l.Index));
        }

        [Fact]
        public void CounterIsMovedUpThenRemovedOnTheUnit()
        {
            fx.AddBasic("First");
            fx.AddBasic("Second");
            Assert.Null(fx.Program(fx.LinesAndCounters));
            fx.Reread();
            var counters = fx.Group.Counters.Counters;
            // The position is taken after the reread, so it is the order the unit holds.
            int at = counters.IndexOf(fx.Counter("Second"));
            // CountsViewModel.MoveCounterUp, then MoveCounter
            fx.Group.Counters.MoveCounterUpOneInList(fx.Counter("Second"));
            // Only counter entries are written here, because moving a counter does not touch the
            // lines.
            Assert.Null(fx.Program(fx.Group.Counters.CreateFlashEntries(fx.Build)));
            fx.Reread();
            Assert.Equal(at - 1, fx.Group.Counters.Counters.IndexOf(fx.Counter("Second")));
            // IndividualCountViewModel.DeleteCounter
            var removed = fx.Group.RemoveCounterAndAssociatedEntities(fx.Counter("Second"));
            Assert.Equal(VirtualBlackfinGroup.CounterCountlineRemoveResult.CCRSState.SUCCESS, removed.State);
            // The removal is written with lines, counters and the CANIO settings together.
            Assert.Null(fx.Program(fx.LinesAndCounters.Concat(fx.Group.CANIO.GetFlashSettings())));
            fx.Reread();
            Assert.Null(fx.Counter("Second"));
            Assert.NotNull(fx.Counter("First"));
        }

        [Fact]
        public void CountsAreResetOnTheUnit()
        {
            var unit = fx.Server.Unit(1);
            // Setting the reset time an hour back makes a fresh reset visible in the check below.
            unit.CountsResetAt = DateTime.UtcNow.AddHours(-1);
            Assert.Same(fx.Master, CountersFixture.Run(new CountsHelper(), "m_resetCounts", fx.Master));
            Assert.InRange(unit.CountsResetAt, DateTime.UtcNow.AddSeconds(-10), DateTime.UtcNow);
            int events = 0;
            // Interlocked keeps the count right if the event is raised on another thread.
            BlackfinEventHandler<ResultDataCommsStruct> counted = (s, d) => Interlocked.Increment(ref events);
            fx.Master.CurrentCountDataEvent += counted;   // the counts panel's live counts
            Assert.True(fx.Master.WriteSingleStreamRequest(fx.Master.StreamList[0]));
            fx.Master.CurrentCountDataEvent -= counted;
            // One stream request gives exactly one count event.
            Assert.Equal(1, events);
            Assert.All(fx.Master.ResultData.Counts, c => Assert.InRange(c, 0u, 3u));
        }

        [Fact]
        public void CountLineDraggedAndFlippedIsWrittenThroughGroundPlaneHelper()
        {
            var line = fx.AddBasic("Aisle");
            Assert.Null(fx.Program(fx.LinesAndCounters));
            // a drag of the first point, then Flip from the line's menu; GroundPlaneViewModel.UpdateCountLines writes them
            line.CountlinePoints[0] = new Point(-300, 150);
            line.Flip();
            var update = new FlashEntriesUpdate { VBF = fx.Master, Entries = fx.LinesAndCounters.ToList() };
            Assert.Same(fx.Master, CountersFixture.Run(new GroundPlaneHelper(), "m_countlineUpdate", update));
            fx.Reread();
            Assert.Equal(new[] { new Point(200, 0), new Point(-300, 150) }, fx.Group.CountLines.CountLines[line.Index].CountlinePoints);
        }

        [Fact]
        public void AdvancedSettingsAreWrittenToEveryUnit()
        {
            // what AdvancedViewModel's setters do: anti-ghost and supermarket mode on every counter, the rest on the master
            foreach (var v in fx.Group.AllVirtualBlackfins.Where(v => v.Board != "ValCam")) { v.FlashTable.Ghost = true; v.FlashTable.ApplicationVariant = 2; }
            fx.Master.FlashTable.CoupleDetect = true;
            fx.Master.FlashTable.DiscPreset = 3;
            Assert.Same(fx.Group, CountersFixture.Run(new AdvancedHelper(), "m_setSettingsWorker", fx.Group));
            foreach (var v in fx.Group.AllVirtualBlackfins.Where(v => v.Board != "ValCam"))
                Assert.Equal("1 2", fx.Server.Unit(v.CanID).Flash[5122].Data[0] + " " + fx.Server.Unit(v.CanID).Short(11));
            // On the master, key 6151 is expected to hold 1 (couple detect) and short 6153 to hold
            // 3 (the preset).
            Assert.Equal("1 3", fx.Server.Unit(1).Flash[6151].Data[0] + " " + fx.Server.Unit(1).Short(6153));
        }

        [Fact]
        public void PathMapIsReceivedAndMergedIntoTheModelThenReset()
        {
            var updated = new ManualResetEvent(false);
            // The received handler merges the map into the model, which raises PathMapUpdated; so
            // the wait below passes only if both steps ran.
            BlackfinConnectionPoint.PathMapReceivedHandler received = (v, d) => fx.Model.UpdatePathMapModel();   // ConnectionViewModel
            Action merged = () => updated.Set();
            fx.Model.ConnectedDevice.PathMapReceivedEvent += received;
            fx.Model.PathMapUpdated += merged;
            byte node = fx.Group.Nodes[0].CanID;
            fx.Master.WriteWorldInfoPathMapAsync(RTCCMapType.PATH, node);   // PageViewModel.Clock
            Assert.True(updated.WaitOne(5000));
            // Both handlers are removed so later tests on the shared fixture do not run them.
            fx.Model.PathMapUpdated -= merged;
            fx.Model.ConnectedDevice.PathMapReceivedEvent -= received;
            var map = fx.Master.WorldPosition.PathMaps.Single(m => m.ID == node);
            // The map is expected to hold 64 entries.
            Assert.Equal(64, map.PathMap.Length);
            Assert.Equal(fx.Group.Nodes[0].FlashTable.X, map.X);   // the node's map, at the node
            fx.Master.WriteWorldInfoReset();   // AdvancedViewModel.ResetPathMap
            // The reset and the cleared list leave no path map behind for later tests.
            fx.Master.WorldPosition.PathMaps.Clear();
        }

        [Fact]
        public void LiveVideoFrameFromTheValidationCameraIsJpeg()
        {
            var camera = fx.Group.VideoUnits.Single();   // GroundPlane's camera button opens VideoUnits[0]
            Assert.Equal(47u, camera.DeviceType);
            Assert.True(camera.VideoCapabilities.WriteGetRecordingStatus());   // VideoPanel's timer
            Assert.False(camera.VideoCapabilities.IsRecording);
            var frames = new List<VideoFrame>();
            // The lock guards the list in case frames arrive on another thread.
            VideoCapabilities.VideoFrameReceivedHandler h = f => { lock (frames) frames.Add(f); };
            camera.VideoCapabilities.VideoFrameReceivedEvent += h;
            // The last stream with command code 0x33 is requested, as the video panel's loop does.
            Assert.True(camera.WriteSingleStreamRequest(camera.StreamList.Last(s => s.commandcode == 0x33)));   // VideoPanel's stream loop
            camera.VideoCapabilities.VideoFrameReceivedEvent -= h;
            // Single asserts that exactly one frame came from the one request.
            var frame = frames.Single();
            Assert.Equal(0, frame.SessionID);
            // The data must decode as an image 16 by 8 pixels.
            using (var bitmap = new Bitmap(new MemoryStream(frame.JPGData)))
                Assert.Equal("16x8", bitmap.Width + "x" + bitmap.Height);
        }

        [Fact]
        public void VideoIdsAreWrittenToTheCameraOnce()
        {
            var camera = fx.Group.VideoUnits.Single();
            // The entry is fetched before the write so its updated flag can be checked afterwards.
            var entry = camera.FlashTable.FindFlashEntry(12296);
            camera.FlashTable.VideoMasterID = 9;   // the wizard's save step (WizardModel.SaveVideoIDs)
            var saved = new System.Threading.Tasks.TaskCompletionSource<object>();
            var wizard = new WizardWorkerHelper();
            wizard.ProgressEvent += (o, e) => { };
            // Completion reports the error if there is one, otherwise the result, which must be
            // the same VideoUnits list.
            wizard.StartSaveVideoIDs(fx.Group.VideoUnits, (o, e) => saved.SetResult(e.Error ?? e.Result));
            Assert.True(saved.Task.Wait(30000));
            Assert.Same(fx.Group.VideoUnits, saved.Task.Result);
            Assert.Equal(9, fx.Server.Unit(camera.CanID).Flash[12296].Data[0]);
            // A cleared updated flag means the next save will not send this entry again.
            Assert.False(entry.updated);   // written, so the next save does not send it again
            camera.FlashTable.VideoMasterID = 1;   // the counter dialog's save step (CounterConfigViewModel)
            // The counter dialog's save path is checked too, with a different value so its own
            // write shows on the unit.
            Assert.Same(fx.Group.VideoUnits, CountersFixture.Run(new CounterConfigWorkerHelper(), "m_saveVideoIDsWorker", fx.Group.VideoUnits));
            Assert.Equal(1, fx.Server.Unit(camera.CanID).Flash[12296].Data[0]);
            Assert.False(entry.updated);
        }

        [Fact]
        public void TimeZoneAndDateTimeAreWrittenToTheMaster()
        {
            // what GlobalConfigViewModel's TimeZone, DaylightSavings and UnitTime setters do with the selector's and the date/time control's values
            var zone = new IxtaRiaZone(IxtaRiaZoneInfo.TimeZones.First(z => z.SupportsDST)) { ApplyDST = true };
            fx.Master.FlashTable.TimeZone = zone.ToFlashTable();
            uint time = IxtaRiaConversion.DateTimeToIxtaRia(new DateTime(2031, 5, 6, 7, 8, 9));
            // The same time is set on every unit, the way the date and time control applies it.
            foreach (var v in fx.Group.AllVirtualBlackfins) v.UnitTime = time;
            Assert.Same(fx.Group, CountersFixture.Run(new GlobalCounterConfigWorkerHelper(), "m_programWorker", fx.Group));
            // Short 14 on the master is read back as the zone.
            var back = IxtaRiaZone.FromFlashTable((ushort)fx.Server.Unit(1).Short(14));
            Assert.True(back.ApplyDST);
            Assert.Equal(zone.ToFlashTable(), back.ToFlashTable());
            // The unit's clock may have run a few seconds since the write, so up to five are
            // allowed.
            Assert.InRange(fx.Server.Unit(1).Now, time, time + 5);
        }
    }
}
