/*
 * Checks that each settings model reads flash entries and writes back the same bytes, in both the
 * NEW and OLD layouts. A test builds entries with E and S, calls ParseFlashSettings, and compares
 * the model as text. It then calls CreateFlashEntries or GetFlashSettings and compares the entries
 * key by key through Hex. Some tests feed the written entries through AsRead and parse them again.
 * The last test checks the byte conversions of FlashEntryCreation and FlashEntryHelpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DorlaTia.BlackfinCore;
using PeopleCounterModel;
using Xunit;
using static PeopleCounterSetupTool.Tests.PeopleCounterModelTests.F;

namespace PeopleCounterSetupTool.Tests.PeopleCounterModelTests
{
    public class FlashSettingsTests
    {
        /// <summary>
        /// Only the first KeySize bytes are printed, so any bytes of Data past the key's size never
        /// affect a comparison.
        /// </summary>
        static string Hex(BlackfinFlashEntry e) => BitConverter.ToString(e.Data, 0, e.KeySize);
        // As read back from a unit: Data holds KeySize bytes.
        static List<BlackfinFlashEntry> AsRead(IEnumerable<BlackfinFlashEntry> e) => e.Select(x => E(x.KeyID, x.Data.Take(x.KeySize).ToArray())).ToList();
        /// <summary>
        /// Each short becomes two bytes in BitConverter order, e.g. Shorts(0, 40) gives
        /// 00-00-28-00.
        /// </summary>
        static byte[] Shorts(params short[] v) => v.SelectMany(BitConverter.GetBytes).ToArray();

        [Fact]
        public void CountLinesNewLayoutRoundTrip()
        {
            var m = new CountLinesModel();
            m.ParseFlashSettings(new[] { E(7184, 1, 0x21, 0x9C, 0xFF, 10, 0, 100, 0, 10, 0), E(7186, 0, 0x10), S(7424, "Front"), S(7426, "Side") }, NEW);
            var l = m.CountLines;
            Assert.Equal("0 Front True DEFERRED (-100,10)(100,10) | 2 Side False IMMEDIATE_ANTI_DITHER ",
                string.Join(" | ", l.Select(x => x.Index + " " + x.Name + " " + x.Enabled + " " + x.CountMode + " " + string.Concat(x.CountlinePoints.Select(p => "(" + p.X + "," + p.Y + ")")))));
            var back = m.CreateFlashEntries(NEW);   // the unit holds no line 7185: each line goes back under its own key
            Assert.Equal("00-10", Hex(back.FindFlashEntry(7186)));
            Assert.Null(back.FindFlashEntry(7185));
            var all = Lines();
            all.CountLines[0].Enabled = true;
            all.CountLines[0].Name = "Front";
            all.CountLines[0].CountMode = CountMode.DEFERRED_ONLY_COUNT_U_TURNS;
            all.CountLines[0].CountlinePoints.Add(new Point(-100, 10));
            all.CountLines[0].CountlinePoints.Add(new Point(100, 10));
            var e = all.CreateFlashEntries(NEW);
            Assert.Equal(32, e.Count);
            // The written bytes match the 7184 entry parsed first, except the second byte, which
            // follows the change of count mode to DEFERRED_ONLY_COUNT_U_TURNS.
            Assert.Equal("01-22-9C-FF-0A-00-64-00-0A-00", Hex(e.FindFlashEntry(7184)));
            // Parsing into the same model replaces its lines instead of adding to them: the two
            // lines read earlier are gone and the count is sixteen.
            m.ParseFlashSettings(AsRead(e), NEW);
            Assert.Equal(16, m.CountLines.Count);
            Assert.Equal("Front 2 DEFERRED_ONLY_COUNT_U_TURNS", m.CountLines[0].Name + " " + m.CountLines[0].CountlinePoints.Count + " " + m.CountLines[0].CountMode);
        }

        [Fact]
        public void CountLinesOldLayoutRoundTrip()
        {
            var m = new CountLinesModel();
            // 0x1C02 is 7170, which becomes Number. Index is the offset from 0x1C00, and with no
            // name entry given, Name comes out as "Line " plus Index + 1.
            m.ParseFlashSettings(new[] { E(0x1C02, 3, 2, 0x9C, 0xFF, 10, 0, 100, 0, 10, 0) }, OLD);
            var l = m.CountLines.Single();
            Assert.Equal("7170 2 Line 3 True True 2", l.Number + " " + l.Index + " " + l.Name + " " + l.Enabled + " " + l.RelayOutputEnabled + " " + l.CountlinePoints.Count);
            var all = new CountLinesModel();
            // The OLD writer gets eight lines, keys 0x1C00 to 0x1C07, with the parsed line in slot
            // 2 and fresh defaults in the others.
            all.CountLines.AddRange(Enumerable.Range(0, 8).Select(i => i == 2 ? l : new IndividualCountLineModel((ushort)(0x1C00 + i), OLD)));
            // The parsed line's bytes come out exactly as they were read.
            Assert.Equal("03-02-9C-FF-0A-00-64-00-0A-00", Hex(all.CreateFlashEntries(OLD).FindFlashEntry(0x1C02)));
        }

        [Fact]
        public void RelaysNewLayoutAndCanIoRelaysRoundTripAndReset()
        {
            var c = Counters("A|L0;", "", "B|L2;").Counters;
            // Set before parsing; Register 1 is the only relay counter that then reports Enabled.
            c[0].RelayOutputEnabled = true;
            var e = new List<BlackfinFlashEntry> { E(11280, 3, 0, 0x2C, 1, 0x90, 1, 0, 0, 30, 0, 2, 0, 50, 0), E(11281, 4, 0), E(14336, 5),
                E(14337, 2, 1, 0, 0, 0, 0, 0, 0, 2, 0), E(11282, 0, 0), E(11290, 1, 0, 10, 0, 20, 0) };
            var r = new RelayModel();
            r.ParseFlashSettings(e, NEW, new List<IndividualCountLineModel>(), c, true);
            Assert.Equal("Relay: 1 True True False 300 400|Relay: 2 False False True 300 400|CAN IO: IO1 True False False 300 400|CAN IO: R1 True False False 10 20",
                string.Join("|", r.RelaySettings.Select(s => s + " " + s.Enabled + " " + s.Polarity + " " + s.HeartbeatEnabled + " " + s.HeartbeatPeriod + " " + s.HeartbeatPulseWidth)));
            // The empty middle counter produces no relay counter, so the list holds Register 1 and
            // Register 3 only.
            Assert.Equal("Register 1 True Relay: 1 30|Register 3 False Relay: 1 50",
                string.Join("|", r.RelayCounters.Select(x => x + " " + x.Enabled + " " + x.OnRelay + " " + x.PulseWidth)));
            // In the NEW layout the count lines argument is null, and the relay table at 11280
            // comes back byte for byte.
            var w = r.CreateFlashEntries(NEW, null);
            Assert.Equal(Hex(e[0]), Hex(w.FindFlashEntry(11280)));
            Assert.Equal("04-00", Hex(w.FindFlashEntry(11281)));
            // Reset empties both the relay settings and the relay counters.
            r.Reset();
            Assert.Empty(r.RelaySettings);
            Assert.Empty(r.RelayCounters);
        }

        [Fact]
        public void RelaysOldLayoutWithHeartbeatRoundTripWithoutChangingTheModel()
        {
            var lines = Enumerable.Range(0, 8).Select(i => new IndividualCountLineModel((ushort)(0x1C00 + i), OLD) { Enabled = i < 3, Name = "L" + i }).ToList();
            var e = new List<BlackfinFlashEntry> { E(11264, 1), E(11267, 0x90, 0x81), E(11266, 0x2C, 1), E(11268, 0), E(11271, 0x90, 1), E(11270, 0x58, 2),
                E(11265, Shorts(0, 40, 0, 0, 0, 0, 0, 0)), E(11269, Shorts(0, 0, 25, 0, 0, 0, 0, 0)) };
            var r = new RelayModel();
            // In the OLD layout the model gets the eight count lines and a null counter list.
            r.ParseFlashSettings(e, OLD, lines, null, true);
            Assert.Equal("True True 300 400|False False 600 400", string.Join("|", r.RelaySettings.Select(s => s.Polarity + " " + s.HeartbeatEnabled + " " + s.HeartbeatPeriod + " " + s.HeartbeatPulseWidth)));
            Assert.Equal("Relay: 2 30|Relay: 1 40|Relay: 2 25", string.Join("|", r.RelayCounters.Select(x => x.OnRelay + " " + x.PulseWidth)));
            var w = r.CreateFlashEntries(OLD, lines);
            // Every scalar relay key is written back unchanged.
            foreach (var k in new ushort[] { 11264, 11266, 11267, 11268, 11270, 11271 })
                Assert.Equal(Hex(e.FindFlashEntry(k)), Hex(w.FindFlashEntry(k)));
            // Only the first three shorts are compared; 11265 keeps its 40 in the second slot.
            Assert.Equal("00-00-28-00-00-00", Hex(w.FindFlashEntry(11265)).Substring(0, 17));
            // 11269 is not a copy of what was read. Its first slot now holds 0x1E = 30, the width
            // of the first relay counter on Relay 2, beside the 25 it was read with.
            Assert.Equal("1E-00-00-00-19-00", Hex(w.FindFlashEntry(11269)).Substring(0, 17));
            // Writing leaves the parsed settings as they were: the heartbeat width is still 400.
            Assert.Equal(400, r.RelaySettings[0].HeartbeatPulseWidth);
        }

        [Fact]
        public void CanIoChannelsRoundTripAndNeedAllKeys()
        {
            // CANIOModel needs all three keys, 14336 to 14338. Without the last one, parsing
            // throws InvalidOperationException, as the final assert checks.
            var e = new List<BlackfinFlashEntry> { E(14336, 5), E(14337, 1, 2, 0, 13, 3, 6), E(14338, 0, 0) };
            var m = new CANIOModel();
            m.ParseFlashSettings(e);
            Assert.Equal(5, m.CANIOID);
            Assert.Equal("INPUT NORMALLY_OPEN False|OUTPUT NORMALLY_OPEN False|DISABLE NORMALLY_OPEN False|INPUT NORMALLY_CLOSED True|INPUT NORMALLY_OPEN False|OUTPUT NORMALLY_OPEN True",
                string.Join("|", m.Channels.Select(ch => ch.State + " " + ch.Polarity + " " + ch.EnablePullUp)));
            var w = m.GetFlashSettings();
            Assert.Equal("05", Hex(w.FindFlashEntry(14336)));
            // The channels are written into a ten-byte entry that is zero-filled after the sixth
            // byte.
            Assert.Equal("01-02-00-0D-01-06-00-00-00-00", Hex(w.FindFlashEntry(14337)));
            Assert.Throws<InvalidOperationException>(() => new CANIOModel().ParseFlashSettings(e.Take(2).ToList()));
        }

        [Fact]
        public void FlashEntriesAreCreatedAndReadByType()
        {
            var s = FlashEntryCreation.CreateShortArrayFlashEntry(11265, new short[] { 1, -2 });
            // Shorts are stored little-endian in two's complement, so -2 becomes FE-FF.
            Assert.Equal("01-00-FE-FF", Hex(s));
            Assert.Equal(new short[] { 1, -2 }, FlashEntryHelpers.getShortList(s));
            // The string is split on commas, one short per value, so three values make KeySize 6.
            Assert.Equal(6, FlashEntryCreation.CreateShortFlashEntryFromString(11265, "1,2,3").KeySize);
            var u = FlashEntryCreation.CreateShortFlashEntry(11267, -1);
            // A short entry of -1 read as unsigned gives 65535, from the same two bytes FF-FF.
            Assert.Equal(65535, FlashEntryHelpers.getUShort(u));
            var l = FlashEntryCreation.CreateLongFlashEntry(7176, -1);
            // The "Long" entry holds four bytes: -1 reads back as uint 4294967295.
            Assert.Equal(4294967295u, FlashEntryHelpers.getULong(l));
            var f = FlashEntryCreation.CreateFloatFlashEntry(6148, 1.5f);
            // 1.5f is the IEEE 754 single 0x3FC00000, stored low byte first.
            Assert.Equal("00-00-C0-3F", Hex(f));
            Assert.Equal(1.5f, FlashEntryHelpers.getFloat(f));
            var t = FlashEntryCreation.CreateStringFlashEntry(7696, "abc");
            // The string is stored with a terminating zero byte, so "abc" takes four bytes.
            Assert.Equal("61-62-63-00", Hex(t));
            // setString overwrites an existing string entry with a shorter value, and the shorter
            // value reads back.
            t.setString("xy");
            Assert.Equal("xy", FlashEntryHelpers.getString(t));
            Assert.Equal(300, FlashEntryCreation.CreateByteArrayFlashEntry(7680, new byte[300]).KeySize);
            // Four bytes per float: 64 floats give KeySize 256.
            Assert.Equal(256, FlashEntryCreation.CreateFloatArrayFlashEntry(6148, new float[64]).KeySize);
            // The key fixes the type. 11265, used for shorts in this test, refuses a string, and
            // reading its short entry as a float throws too.
            Assert.Throws<InvalidOperationException>(() => FlashEntryCreation.CreateStringFlashEntry(11265, "x"));
            Assert.Throws<InvalidOperationException>(() => FlashEntryHelpers.getFloat(s));
        }
    }
}
