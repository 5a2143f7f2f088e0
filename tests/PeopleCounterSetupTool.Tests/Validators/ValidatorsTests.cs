/*
 * Tests the setup tool's validators against VirtualBlackfin units built in memory. Unit writes a
 * unit's comms ID, height, x, y, lens and optional detect flag into its flash table. Network
 * places units into a BlackfinConnectionPoint, and Model places them in both a group and that
 * network. Each test then checks the enum or boolean a validator returns for passing, warning and
 * failing inputs.
 */
using System;
using System.Linq;
using DorlaTia.BlackfinCore;
using PeopleCounterModel;
using PeopleCounterSetupTool.Validators;
using Xunit;
using H = PeopleCounterSetupTool.Validators.HeightValidator.HEIGHT_VALIDATION_RESULT;
using X = PeopleCounterSetupTool.Validators.XValidator.X_VALIDATION_RESULT;
using R = PeopleCounterSetupTool.Validators.WorldValidator.VALIDATION_RESULT;

namespace PeopleCounterSetupTool.Tests.ValidatorTests
{
    // The validators of PeopleCounterSetupTool.Validators, each with its pass, warning and fail cases.
    public class ValidatorsTests
    {
        /// <summary>
        /// Defaults build a non-master "CAN Node" unit at (100,100), height 300, detect 0 and
        /// device type 42. A null detect skips flash entry 6150, which the relay tests use for a
        /// unit with no detect flag.
        /// </summary>
        static VirtualBlackfin Unit(byte id, short x = 100, short y = 100, short height = 300, bool master = false,
                                    string board = "CAN Node", string build = "46.0.0.400", byte? detect = 0, uint type = 42)
        {
            var v = new VirtualBlackfin(id, 0, 0) { DeviceType = type, Board = board, Build = build };
            // Casting to short makes GetBytes return two bytes, matching the entry length of 2.
            v.FlashTable.UpdateEntry(1, 2, BitConverter.GetBytes((short)id));
            v.FlashTable.UpdateEntry(6144, 2, BitConverter.GetBytes(height));
            v.FlashTable.UpdateEntry(6145, 2, BitConverter.GetBytes(x));
            v.FlashTable.UpdateEntry(6146, 2, BitConverter.GetBytes(y));
            v.FlashTable.UpdateEntry(0x1803, 1, new byte[] { 1 }); // 60° lens
            if (detect != null) v.FlashTable.UpdateEntry(6150, 1, new[] { detect.Value });
            v.WorldPosition.Master = master;
            return v;
        }

        static BlackfinConnectionPoint Network(params VirtualBlackfin[] units)
        {
            var bcp = new BlackfinConnectionPoint(new CommsEndpoint(), null);
            foreach (var u in units) bcp.VirtualBlackfins.Add(u);
            return bcp;
        }

        /// <summary>
        /// Cases are read as lens, height and expected result. A 60° lens passes at 300, warns at
        /// 80 and fails at 30. A 20° lens warns at 30 and fails at -1. The expected value is boxed,
        /// so Assert.Equal compares the enums as objects.
        /// </summary>
        [Theory]
        [InlineData(LensType.TRK_LENS_60, 300, H.PASS)]
        [InlineData(LensType.TRK_LENS_60, 80, H.WARNING)]
        [InlineData(LensType.TRK_LENS_60, 30, H.FAIL)]
        [InlineData(LensType.TRK_LENS_40, 50, H.FAIL)]
        [InlineData(LensType.TRK_LENS_20, 30, H.WARNING)]
        [InlineData(LensType.TRK_LENS_20, -1, H.FAIL)]
        public void HeightNeedsFloorCoverageAndWarnsBelowMinimumMountingHeight(LensType lens, short height, object result) =>
            Assert.Equal(result, (object)HeightValidator.ValidateHeight(lens, height));

        [Fact]
        public void TextIsParsedForHeightXAndY()
        {
            short value;
            // The text overloads return OK and set the out value when the text parses. "2.5m" does
            // not parse and gives FAIL.
            Assert.Equal(H.OK, HeightValidator.ValidateHeight(Unit(1), "250", out value));
            Assert.Equal(250, value);
            Assert.Equal(H.FAIL, HeightValidator.ValidateHeight(Unit(1), "2.5m", out value));
            Assert.Equal(X.OK, XValidator.ValidateX(Unit(1), "150", out value));
            // "0" yields PASS rather than OK. "-5" fails, and so does "40000", which is above
            // short.MaxValue (32767).
            Assert.Equal(X.PASS, XValidator.ValidateX(Unit(1), "0", out value));
            Assert.Equal(X.FAIL, XValidator.ValidateX(Unit(1), "-5", out value));
            Assert.Equal(X.FAIL, XValidator.ValidateX(Unit(1), "40000", out value));
            Assert.Equal(YValidator.Y_VALIDATION_RESULT.PASS, YValidator.ValidateY(LensType.TRK_LENS_60, 0));
            Assert.Equal(YValidator.Y_VALIDATION_RESULT.FAIL, YValidator.ValidateY(Unit(1), "y", out value));
        }

        [Fact]
        public void CommsIdsRunFrom1To120AndMustBeFree()
        {
            short id;
            // IDs from 1 to 120 inclusive are accepted; 0, 121 and non-numeric text are rejected.
            Assert.True(IDValidator.ValidateCommsID(Unit(1), "120", out id));
            Assert.False(IDValidator.ValidateCommsID(Unit(1), "0", out id));
            Assert.False(IDValidator.ValidateCommsID(Unit(1), "121", out id));
            Assert.False(IDValidator.ValidateCommsID(Unit(1), "five", out id));
            // The unit built as 6 has its FlashTable.ID changed to 9, and both 6 and 9 are
            // rejected as taken. ID 8 is held only by a DEVICE_TYPE_TOOL unit and is accepted, as
            // is the unit's own ID 7.
            var me = Unit(7);
            var renamed = Unit(6);
            renamed.FlashTable.ID = 9;
            var bcp = Network(me, Unit(5), renamed, Unit(8, type: VirtualBlackfin.DEVICE_TYPE_TOOL));
            Assert.True(IDValidator.ValidateCommsID(bcp, me, "7", out id));
            Assert.True(IDValidator.ValidateCommsID(bcp, me, "8", out id));
            Assert.False(IDValidator.ValidateCommsID(bcp, me, "5", out id));
            Assert.False(IDValidator.ValidateCommsID(bcp, me, "6", out id));
            Assert.False(IDValidator.ValidateCommsID(bcp, me, "9", out id));
        }

        [Fact]
        public void IPAddressesAreDottedQuads()
        {
            // Only four-part IPv4 text with every part up to 255 passes. The short form "127.1"
            // and the IPv6 "::1" fail.
            Assert.True(IPAddressValidator.ValidateIPAddress("127.0.0.1"));
            Assert.False(IPAddressValidator.ValidateIPAddress("127.1"));
            Assert.False(IPAddressValidator.ValidateIPAddress("::1"));
            Assert.False(IPAddressValidator.ValidateIPAddress("256.0.0.1"));
        }

        [Fact]
        public void RelayNetworksNeedExactlyOneDetectUnit()
        {
            // The build-49 unit with no detect entry does not make RelayUnitsPresent true, while a
            // "Relay" board does.
            var canio = Unit(9, build: "49.0.0.5", detect: null);
            Assert.False(RelayValidator.RelayUnitsPresent(new[] { Unit(1), canio }));
            Assert.True(RelayValidator.RelayUnitsPresent(new[] { Unit(1, board: "Relay") }));
            // Exactly one unit with detect 1 gives PASS, even alongside the build-49 unit that has
            // no detect entry. An ordinary unit missing the entry gives NO_DETECT_FLAG. No
            // detect-1 unit gives NO_MASTER, and two give MULTIPLE_MASTERS.
            Assert.Equal(RelayValidator.RELAY_CHECK_RESULT.PASS, RelayValidator.CheckRelayRulesHelper(new[] { Unit(1, detect: 1), Unit(2), canio }));
            Assert.Equal(RelayValidator.RELAY_CHECK_RESULT.NO_MASTER, RelayValidator.CheckRelayRulesHelper(new[] { Unit(1), Unit(2) }));
            Assert.Equal(RelayValidator.RELAY_CHECK_RESULT.MULTIPLE_MASTERS, RelayValidator.CheckRelayRulesHelper(new[] { Unit(1, detect: 1), Unit(2, detect: 1) }));
            Assert.Equal(RelayValidator.RELAY_CHECK_RESULT.NO_DETECT_FLAG, RelayValidator.CheckRelayRulesHelper(new[] { Unit(1, detect: 1), Unit(2, detect: null) }));
        }

        [Fact]
        public void NetworkChecksFatalLogsAndBoardMixes()
        {
            var faulty = Unit(4);
            // Of the three log entries, only type 0x00800012 produces an error, so Single finds
            // one entry for unit 4. Its error string ends with the type in hex without leading
            // zeros.
            faulty.DeviceLog.Entries[1] = new LogEntry { Type = 0x00800012 };
            faulty.DeviceLog.Entries[2] = new LogEntry { Type = 0x00400003 };
            var quiet = Unit(5);
            quiet.DeviceLog.Entries[1] = new LogEntry { Type = 0x00400004 };
            var entry = NetworkValidator.CheckFullNetworkForErrors(Network(faulty, quiet)).Single();
            Assert.Equal(4, entry.CanID);
            Assert.Equal("46.0.0.400", entry.BuildVersion);
            Assert.EndsWith(" [0x800012]", entry.ErrorStrings.Single());

            // IP with CAN Node is not mixed, and a CAN Master tool device does not count. IP with
            // a non-tool CAN Master is mixed, and so is Relay with CAN Node.
            Assert.False(NetworkValidator.IsMixedTypeNetwork(Network(Unit(1, board: "IP"), Unit(2))));
            Assert.False(NetworkValidator.IsMixedTypeNetwork(Network(Unit(1, board: "IP"), Unit(123, board: "CAN Master", type: VirtualBlackfin.DEVICE_TYPE_TOOL))));
            Assert.True(NetworkValidator.IsMixedTypeNetwork(Network(Unit(1, board: "IP"), Unit(2, board: "CAN Master"))));
            Assert.True(NetworkValidator.IsMixedTypeNetwork(Network(Unit(1, board: "Relay"), Unit(2))));
        }

        static PeopleCounterModelMain Model(params VirtualBlackfin[] units)
        {
            // The same unit objects go into both the active group and the ConnectedDevice network.
            var group = new VirtualBlackfinGroup();
            foreach (var u in units) group.AddVirtualBlackfin(u);
            var model = new PeopleCounterModelMain { ConnectedDevice = Network(units) };
            model.SetCurrentActiveVirtualBlackfinGroup(group);
            return model;
        }

        [Fact]
        public void WorldRulesOverTheRawModelAndTheGroup()
        {
            // Repeated IDs give FAIL_UNIQUE, and 1 with 123 does too. Two units at 127 give
            // FAIL_UNCONFIGURED instead.
            Assert.Equal(R.PASS, WorldValidator.ValidateRawModel(Network(Unit(1), Unit(2))));
            Assert.Equal(R.FAIL_UNIQUE, WorldValidator.ValidateRawModel(Network(Unit(1), Unit(1))));
            Assert.Equal(R.FAIL_UNIQUE, WorldValidator.ValidateRawModel(Network(Unit(1), Unit(123))));
            Assert.Equal(R.FAIL_UNCONFIGURED, WorldValidator.ValidateRawModel(Network(Unit(127), Unit(127))));
            var walked = Network(Unit(127), Unit(127), Unit(123, type: VirtualBlackfin.DEVICE_TYPE_TOOL));
            // The units were built with ID 127, yet setting FlashTable.ID to 1 and 2 makes the
            // check pass next to the tool unit at 123.
            walked.VirtualBlackfins[0].FlashTable.ID = 1;
            walked.VirtualBlackfins[1].FlashTable.ID = 2;
            Assert.Equal(R.PASS, WorldValidator.ValidateRawModel(walked)); // IDs set by the walk, not yet written

            // Units at (100,100) and (250,100) give no grouping errors. Moving the second unit to
            // (110,90) gives one error and FAIL_MINOVERLAP.
            var good = Model(Unit(1, master: true), Unit(2, x: 250));
            Assert.Empty(WorldValidator.ValidateGroupingModelErrors(good));
            Assert.Equal(R.PASS, WorldValidator.ValidateGroupingModelCounterConfigErrors(good));
            var close = Model(Unit(1, master: true), Unit(2, x: 110, y: 90));
            Assert.Single(WorldValidator.ValidateGroupingModelErrors(close));
            Assert.Equal(R.FAIL_MINOVERLAP, WorldValidator.ValidateGroupingModelCounterConfigErrors(close));
            // With an ID-127 unit and a height-20 unit both present, FAIL_UNCONFIGURED is
            // returned, where height 20 alone gives FAIL_HEIGHT. The grouping check still reports
            // a single error.
            var unset = Model(Unit(1, master: true), Unit(127, x: 250), Unit(2, x: 400, height: 20));
            Assert.Single(WorldValidator.ValidateGroupingModelErrors(unset));
            Assert.Equal(R.FAIL_UNCONFIGURED, WorldValidator.ValidateGroupingModelCounterConfigErrors(unset));
            Assert.Equal(R.FAIL_HEIGHT, WorldValidator.ValidateGroupingModelCounterConfigErrors(Model(Unit(1, master: true), Unit(2, x: 400, height: 20))));
        }

        [Fact]
        public void NodeListMustHoldTheGroupsNodes()
        {
            var master = Unit(1, master: true);
            // With this two-byte entry, a list of units 2 and 3 verifies, and unit 2 alone does
            // not.
            master.FlashTable.UpdateEntry(0x1805, 2, new byte[] { 3, 2 });
            Assert.True(WorldValidator.VerifyNodeList(master, new[] { Unit(2), Unit(3) }.ToList()));
            Assert.False(WorldValidator.VerifyNodeList(master, new[] { Unit(2) }.ToList()));
        }
    }
}
