using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using JaldeRix;
using PeopleCounterModel;
using PeopleCounterSetupTool.Models;
using PeopleCounterSetupTool.Validators;
using SensorStandIn;
using Xunit;

namespace PeopleCounterSetupTool.Tests.Wizard
{
    // Connect → wizard as the program joins them: JaldeRix Connection on the model's engine (ConnectionControl → CC.Connect),
    // then what ConnectionViewModel.ConnectionComplete does: Model.ConnectedDevice = Engine.Counter, WizardModel.RunWizard.
    // The model's events, which WizardViewModel maps to its pages, are recorded in order.
    public sealed class WizardRun : IDisposable
    {
        /// <summary>
        /// Started before the setup callback runs, and stopped in Dispose after the engine is shut
        /// down.
        /// </summary>
        public readonly SensorServer Server;
        internal readonly PeopleCounterModelMain Model = new PeopleCounterModelMain();
        internal readonly WizardModel Wizard;
        internal readonly Connection Conn = new Connection();
        /// <summary>
        /// Handlers add to it from whichever thread raises the event, and Until takes from it.
        /// </summary>
        readonly BlockingCollection<string> events = new BlockingCollection<string>();
        /// <summary>
        /// Holds every event taken so far, space-separated; it is used only in Until's failure
        /// message.
        /// </summary>
        string seen = "";

        public WizardRun(int units, Action<SensorServer> setup = null, bool run = true, int cameras = 0)
        {
            Server = new SensorServer(units, cameras);
            Server.Start();
            // The callback runs after Start and before Connect, so the engine's first discovery
            // sees the changed units.
            setup?.Invoke(Server);
            Model.Engine.StartEngine();
            // The engine is started and attached before Connect, which uses it.
            Conn.Engine = Model.Engine;
            var done = new ManualResetEventSlim();
            // Subscribed before Connect, so a completion raised during the call is still seen.
            Conn.ConnectionComplete += done.Set;
            Conn.Connect("127.0.0.1", Server.Port);
            Assert.True(done.Wait(30000));
            Model.ConnectedDevice = Model.Engine.Counter;
            Wizard = new WizardModel(Model);
            // For each public event of WizardModel, a lambda is compiled with the delegate's own
            // parameter list. It boxes each argument into an object array and calls On with the
            // event's name, so events of any signature reach the queue the same way. A
            // two-argument GroupFailEvent, for example, arrives as "GroupFailEvent WARNING,False".
            foreach (var e in typeof(WizardModel).GetEvents())
            {
                var ps = e.EventHandlerType.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
                var args = Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object))));
                e.AddEventHandler(Wizard, Expression.Lambda(e.EventHandlerType, Expression.Call(Expression.Constant(this), typeof(WizardRun).GetMethod("On"), Expression.Constant(e.Name), args), ps).Compile());
            }
            Wizard.PingCompleteEvent += b => On("PingCompleteEvent", b);
            Wizard.ErrorMessageWithVBFList += s => On("ErrorMessageWithVBFList", s);
            // With run false, the wizard is built but not started, so a test can change the bus
            // first.
            if (!run) return;
            Wizard.RunWizard();
            // Setup fails unless the first ping succeeds; any events queued before the ping are
            // consumed.
            Assert.Equal("PingCompleteEvent True", Until("PingCompleteEvent"));
        }

        /// <summary>
        /// ProgressChanged is never queued. An event without arguments is queued as its bare name;
        /// otherwise the arguments follow one space, joined with commas.
        /// </summary>
        public void On(string name, params object[] a) { if (name != "ProgressChanged") events.Add(name + (a.Length > 0 ? " " + string.Join(",", a) : "")); }

        /// <summary>The first event starting with one of the names; the ones before it are passed over.</summary>
        public string Until(params string[] names)
        {
            string e;
            // Each event taken is consumed even when it does not match, so a later Until cannot
            // wait for it. The 30 s limit applies to each event, not to the whole search.
            do { Assert.True(events.TryTake(out e, 30000), "no " + string.Join("/", names) + " after" + seen); seen += " " + e; }
            while (!names.Any(n => e.StartsWith(n)));
            return e;
        }

        /// <summary>
        /// Events raised earlier that are still queued are searched before any raised by this Next.
        /// </summary>
        public string Next(params string[] names) { Wizard.Next(); return Until(names); }

        /// <summary>
        /// Sorted, so comparisons do not depend on the order units were discovered.
        /// </summary>
        internal byte[] Ids(System.Collections.Generic.IEnumerable<global::DorlaTia.BlackfinCore.VirtualBlackfin> units) { return units.Select(v => v.CanID).OrderBy(i => i).ToArray(); }

        public void Dispose()
        {
            Model.Engine.ShutdownEngine();
            Server.Stop();
        }
    }

    public class WizardTests
    {
        /// <summary>
        /// Writes x to key 6145 and 300 to key 6146 under the unit's lock. 6145 is where the X
        /// entered on a unit page ends up, as the overlap test reads back.
        /// </summary>
        static void Position(SensorUnit u, short x) { lock (u) { u.Flash[6145].Data = BitConverter.GetBytes(x); u.Flash[6146].Data = BitConverter.GetBytes((short)300); } }

        [Fact]
        public void WizardRunBuildsTheGroupAndMakesEverySettingPermanent()
        {
            using (var w = new WizardRun(3, cameras: 1))   // as the README starts the stand-in: two counters and a validation camera
            {
                w.Until("ConsistentWorldFailEvent");   // the master holds no node list yet: the positions are walked
                for (int i = 0; i < 2; i++) Assert.Equal("ConfigureUnitEvent " + i, w.Next("ConfigureUnitEvent"));   // the camera has no position page
                Assert.Equal("GroupFailEvent WARNING,False", w.Next("GroupFailEvent"));   // units apart: a warning only, Next saves
                Assert.Empty(w.Wizard.Errors);
                Assert.Single(w.Wizard.Warnings);   // the gap between the units; a position on an axis is no warning
                w.Next("SavePassedEvent");
                w.Next("SummaryEvent");
                Assert.Equal(1, w.Model.CurrentVirtualBlackfinGroup.Master.CanID);
                Assert.Equal(new byte[] { 1, 2, 3 }, w.Ids(w.Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins));
                Assert.Equal(2, w.Server.Unit(1).Written[6149].Data.Single());   // the master's node list
                Assert.Equal(1, w.Server.Unit(3).Written[12296].Data.Single());   // the camera's video master
                // Each unit must have been written at least once. Its Written entries must also
                // list the same keys and bytes, in the same order, as its Flash.
                foreach (var u in w.Server.Units)
                    lock (u)
                    {
                        Assert.True(u.FlashWrites > 0);
                        Assert.Equal(u.Flash.Select(kv => kv.Key + ":" + BitConverter.ToString(kv.Value.Data)), u.Written.Select(kv => kv.Key + ":" + BitConverter.ToString(kv.Value.Data)));
                    }
            }
        }

        [Fact]
        public void UnconfiguredUnitsGetIdsAndAreRediscoveredUnderThem()
        {
            // Units at index 1 and 2 lose their configuration before the engine connects.
            using (var w = new WizardRun(3, s => { s.Units[1].Unconfigure(); s.Units[2].Unconfigure(); }))
            {
                w.Until("UniqueIDFailEvent");
                // Replacement IDs are handed out from 5 upward.
                short next = 5;
                // The three ID pages come in order. Units whose ID reads 127 get 5 and then 6,
                // while the configured unit keeps 1.
                for (int i = 0; i < 3; i++)
                {
                    Assert.Equal("ConfigureIDEvent " + i, w.Next("ConfigureIDEvent"));
                    if (w.Model.CurrentVirtualBlackfin.FlashTable.ID == 127) w.Model.CurrentVirtualBlackfin.FlashTable.ID = next++;   // the ID box of the page
                }
                w.Next("VerifyGroupSuccessfulEvent");
                w.Until("ConsistentWorldFailEvent");   // tables read again, topology and group built on the new IDs
                // The new IDs show up both as the units' CAN IDs and in key 1 of what they wrote.
                Assert.Equal(new byte[] { 1, 5, 6 }, w.Server.Units.Select(u => u.CanId).OrderBy(i => i));
                Assert.Equal(new short[] { 1, 5, 6 }, w.Server.Units.Select(u => BitConverter.ToInt16(u.Written[1].Data, 0)).OrderBy(i => i));
                Assert.Equal(new byte[] { 1, 5, 6 }, w.Ids(w.Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins));
            }
        }

        [Fact]
        public void OverlapIsAnErrorAndAGapAWarningUntilTheUnitIsPlaced()
        {
            // 300 and 305 lie 5 apart, which gives the single error; 4000 lies far off.
            using (var w = new WizardRun(3, s => { Position(s.Units[0], 300); Position(s.Units[1], 305); Position(s.Units[2], 4000); }))
            {
                Assert.Equal("GroupFailEvent WARNING_AND_ERROR,True", w.Until("GroupFailEvent"));
                Assert.Single(w.Wizard.Errors);
                Assert.NotEmpty(w.Wizard.Warnings);
                w.Next("ConfigureUnitEvent 0");
                w.Next("ConfigureUnitEvent 1");
                // Moving units 1 and 2 to 600 and 900 spaces all three 300 apart. This clears the
                // error, but a warning still remains.
                w.Model.CurrentVirtualBlackfin.FlashTable.X = 600;   // the X box of the page
                w.Next("ConfigureUnitEvent 2");
                w.Model.CurrentVirtualBlackfin.FlashTable.X = 900;
                Assert.Equal("GroupFailEvent WARNING,False", w.Next("GroupFailEvent"));
                Assert.Empty(w.Wizard.Errors);
                // Read back from the units' flash, in unit order.
                Assert.Equal(new short[] { 300, 600, 900 }, w.Server.Units.Select(u => u.Short(6145)));
            }
        }

        [Fact]
        public void TwoMastersOfferTheNetworksToChooseFrom()
        {
            // The unit at index 2, CAN ID 3, is made master alongside CAN ID 1, so two groups are
            // found.
            using (var w = new WizardRun(4, s => s.Units[2].Master = true))
            {
                w.Until("MultipleGroupsDetectedEvent");
                Assert.Equal(new[] { 1, 3 }, w.Model.AllVirtualBlackfinGroups.Select(g => g.CanID));
                w.Model.SetCurrentActiveVirtualBlackfinGroup(w.Model.AllVirtualBlackfinGroups[1]);   // SelectedVirtualBlackfinGroup
                w.Next("StartInitialCheckEvent");
                // Any of the three outcomes is accepted; only the master of the chosen group is
                // checked.
                w.Until("ConsistentWorldFailEvent", "GroupFailEvent", "ScanCompletedPassedEvent");
                Assert.Equal(3, w.Model.CurrentVirtualBlackfinGroup.Master.CanID);
            }
        }

        [Fact]
        public void WithoutARelayMasterTheChosenUnitIsWrittenAsMaster()
        {
            // Every unit gets board byte 4 and a zero first byte at key 6150, so no relay master
            // is found.
            using (var w = new WizardRun(3, s => { foreach (var u in s.Units) { u.BoardByte = 4; u.Flash[6150].Data[0] = 0; } }))
            {
                w.Until("NoRelayMasterDetectedEvent");
                w.Model.CurrentVirtualBlackfin = w.Model.ConnectedDevice.VirtualBlackfins.First(v => v.CanID == 2);   // RelayNodeConfig's choice
                w.Next("StartSavingEvent");
                w.Until("ConsistentWorldFailEvent", "GroupFailEvent");   // tables read again, relay rules pass, group checked
                // After saving, key 6150 holds 1 on the chosen unit (CAN ID 2) and 2 on the other
                // two.
                Assert.Equal(new[] { 2, 1, 2 }, w.Server.Units.Select(u => (int)u.Flash[6150].Data[0]));
            }
            // A WizardWorkerHelper given an empty update list still completes, with no error and a
            // non-null result.
            var none = new System.Threading.Tasks.TaskCompletionSource<System.ComponentModel.RunWorkerCompletedEventArgs>();
            var helper = new Helpers.WizardWorkerHelper();
            helper.ProgressEvent += (o, e) => { };
            helper.StartSetRelayMaster(new System.Collections.Generic.List<FlashEntriesUpdate>(), (o, e) => none.SetResult(e));   // no unit to write
            Assert.True(none.Task.Wait(10000));
            Assert.Null(none.Task.Result.Error);
            Assert.NotNull(none.Task.Result.Result);
        }

        [Fact]
        public void RelayUnitsOfMixedFirmwareStopTheWizard()
        {
            // Both units report board byte 4, and the second also reports a different Minor of
            // 440.
            using (var w = new WizardRun(2, s => { foreach (var u in s.Units) u.BoardByte = 4; s.Units[1].Minor = 440; }))
                w.Until("MixedFirmwareDetectedEvent");
        }

        [Fact]
        public void DeviceLogErrorsAreListedPerUnit()
        {
            // Unit index 1, CAN ID 2, gets one device log entry, (12, 0x80), which is enough to
            // stop the wizard with fatal errors.
            using (var w = new WizardRun(3, s => s.Units[1].Log(12, 0x80)))
            {
                w.Until("FatalErrorsPresentEvent");
                // Single: only that unit is listed, and it carries one error string.
                var unit = NetworkValidator.CheckFullNetworkForErrors(w.Model.ConnectedDevice).Single();   // the error page's list
                Assert.Equal(2, unit.CanID);
                Assert.Single(unit.ErrorStrings);
                // Each unit's log is read in full, so its entry count matches the server's.
                foreach (var v in w.Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins)
                    Assert.Equal(w.Server.Unit(v.CanID).DeviceLog.Count, v.DeviceLog.Entries.Count);
            }
        }

        [Fact]
        public void AFailedPingOffersRetryWhichRunsTheWizardAgain()
        {
            using (var w = new WizardRun(2, run: false))
            {
                var units = w.Server.Units.ToList();
                // Emptying the list leaves no unit to answer the ping.
                lock (w.Server.Units) w.Server.Units.Clear();   // the bus goes quiet
                w.Wizard.RunWizard();
                Assert.Equal("PingCompleteEvent False", w.Until("PingCompleteEvent"));   // Page.PingComplete: Retry / Close
                // CanRetry is true after the failed ping.
                Assert.True(w.Wizard.CanRetry);
                lock (w.Server.Units) w.Server.Units.AddRange(units);
                // Once the units are back, Retry runs the wizard again from the ping.
                w.Wizard.Retry();
                Assert.Equal("PingCompleteEvent True", w.Until("PingCompleteEvent"));
                w.Until("ConsistentWorldFailEvent");
            }
        }

        [Fact]
        public void AUnitAddedOnTheBusResetsTheConnectionAndTheWizardRunsAgain()
        {
            using (var w = new WizardRun(2))
            {
                w.Until("ConsistentWorldFailEvent");
                var added = new System.Threading.Tasks.TaskCompletionSource<int>();
                // The handler counts the units of the first list whose DeviceType is not 2, then
                // adds the size of the second list. TrySetResult keeps a second reset from
                // throwing.
                w.Conn.ConnectionReset += (n, r) => added.TrySetResult(n.Count(v => v.DeviceType != 2) + r.Count);   // Page.ConnectionProtocolRestart
                lock (w.Server.Units) w.Server.Units.Add(new SensorUnit(3, 2, 42, w.Server.Port));
                // Rediscovery finds the added unit with CAN ID 3 and resets the connection.
                w.Model.ConnectedDevice.RediscoverUnits(false);
                Assert.True(added.Task.Wait(15000));
                Assert.Equal(1, added.Task.Result);   // a new counter: the page runs the wizard again
                // The test starts the wizard again itself, as the page would.
                w.Wizard.RunWizard();
                Assert.Equal("PingCompleteEvent True", w.Until("PingCompleteEvent"));
                w.Until("ConsistentWorldFailEvent");
                Assert.Equal(new byte[] { 1, 2, 3 }, w.Ids(w.Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins));
            }
        }

        [Fact]
        public void PauseStopsTheGroupStreamsAndResumeStartsThem()
        {
            using (var w = new WizardRun(2))
            {
                w.Until("ConsistentWorldFailEvent");
                var group = w.Model.CurrentVirtualBlackfinGroup;
                bool paused = false;
                // Both handlers are attached before rediscovery. paused is already true when
                // RediscoverUnits returns, so the pause is raised during that call.
                w.Conn.ConnectionPaused += () => { paused = true; group.TurnOffGroupStreams(); };   // Page.ShowConnectionPause
                w.Conn.ConnectionResumed += group.TurnOnGroupStreams;                                // Page.ConnectionResume
                group.TurnOnGroupStreams();
                // SpinUntil polls the server's stream count: 5 s for the streams to start, 5 s to
                // stop and 10 s to restart after the resume.
                Assert.True(SpinWait.SpinUntil(() => w.Server.Streams > 0, 5000));
                w.Model.ConnectedDevice.RediscoverUnits(false);   // ConnectionViewModel.Reconnect
                Assert.True(paused);
                Assert.True(SpinWait.SpinUntil(() => w.Server.Streams == 0, 5000));
                Assert.True(SpinWait.SpinUntil(() => w.Server.Streams > 0, 10000));
            }
        }
    }
}
