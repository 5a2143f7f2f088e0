/*
 * Unit tests for the counters model that need no network. F builds a CountersModel the way a
 * unit's flash table is read: 32 rule strings at keys 7696 to 7727, each written as "name|script"
 * (an empty string is an unused slot), plus one entry at 7680 holding an enable byte per slot.
 * F.Lines builds 16 count lines at keys 7184 onward. The tests build counters with each parser,
 * read their information back and modify them. They also round-trip the counters through flash
 * entries and check how compacting and moving renumber the counter references in scripts.
 */
using System.Collections.Generic;
using System.Linq;
using DorlaTia.BlackfinCore;
using PeopleCounterModel;
using Xunit;

namespace PeopleCounterSetupTool.Tests.PeopleCounterModelTests
{
    static class F
    {
        /// <summary>
        /// NEW is the build that counters are parsed and written for; with OLD, CreateFlashEntries
        /// yields an empty list.
        /// </summary>
        internal const string NEW = "42.1.0.453", OLD = "42.1.0.300";
        internal static BlackfinFlashEntry E(ushort key, params byte[] d) => new BlackfinFlashEntry { KeyID = key, KeySize = (ushort)d.Length, Data = d };
        internal static BlackfinFlashEntry S(ushort key, string s) => FlashEntryCreation.CreateStringFlashEntry(key, s);

        // A counters model read from 32 rule entries ("" = disabled), as 005 reads a unit's flash table.
        internal static CountersModel Counters(params string[] rules)
        {
            // Slot i gets rules[i] when it exists and "" otherwise, so passing no rules gives 32
            // empty slots.
            var e = Enumerable.Range(0, 32).Select(i => S((ushort)(7696 + i), i < rules.Length ? rules[i] : "")).ToList();
            // The enable byte is 1 only for slots with a non-empty rule. For example, ("",
            // "B|L0;") gives 0, 1, then thirty 0s.
            e.Add(E(7680, Enumerable.Range(0, 32).Select(i => (byte)(i < rules.Length && rules[i] != "" ? 1 : 0)).ToArray()));
            var m = new CountersModel();
            m.ParseFlashEntries(e, NEW);
            return m;
        }

        internal static CountLinesModel Lines()
        {
            var l = new CountLinesModel();
            l.CountLines.AddRange(Enumerable.Range(0, 16).Select(i => new IndividualCountLineModel((ushort)(7184 + i), NEW)));
            return l;
        }

        internal static string Script(IndividualCounterModel c) => c.CounterScript.CreateCounterScriptString();
    }

    public class CountersTests
    {
        [Fact]
        public void ScriptParsesAndChecksAndRejectsAnInvalidStack()
        {
            var s = new CounterScriptModel();
            s.ParseCounterScript("L0,L1,T,G,*;");
            Assert.True(s.CheckScriptModel());
            Assert.Equal("L0,L1,T,G,*;", s.CreateCounterScriptString());
            // The script holds one persistent-state operator.
            Assert.Equal(1, s.TotalPersistantStateOperatorCount());
            Assert.Equal("Line 0,Line 1;", s.FriendlyString());
            Assert.Throws<InvalidScriptStackException>(() => new CounterScriptStack().ParseStackString("L0,L1;"));
            // "L16" is rejected; the 16 lines that F.Lines builds are numbered 0 to 15.
            Assert.Throws<InvalidScriptStackException>(() => new CounterScriptStack().ParseStackString("L16;"));
        }

        [Fact]
        public void BasicAndExternalParsersCreateExtractAndModify()
        {
            var m = F.Counters();
            var b = BasicCounterParser.CreateBasicCounter(m, new BasicCounterParserInfo { CounterName = "A", LineNumber = 5 });
            var x = BasicExternalCounterParser.CreateBasicExternalCounter(m, new BasicExternalCounterParserInfo { CounterName = "X", ExternalNumber = 2 });
            // New counters take the first free slots, so on an empty model the basic counter gets
            // index 0 and the external counter gets index 1.
            Assert.Equal(new[] { 0, 1 }, new[] { (int)b.CounterIndex, x.CounterIndex });
            Assert.Equal(AvailableCounterTypes.BASIC_LINE, b.CounterType);
            Assert.Equal("Line Register: Line 5;", b.FriendlyName());
            Assert.Equal("E2;", F.Script(x));
            Assert.Equal(5, BasicCounterParser.ExtractBasicCounterInformation(b).LineNumber);
            Assert.Equal(2, BasicExternalCounterParser.ExtractBasicExternalCounterInformation(x).ExternalNumber);
            BasicCounterParser.ModifyBasicCounter(m, b, new BasicCounterParserInfo { CounterName = "B", LineNumber = 7 });
            BasicExternalCounterParser.ModifyBasicExternalCounter(m, x, new BasicExternalCounterParserInfo { CounterName = "Y", ExternalNumber = 3 });
            Assert.Equal("B L7; Y E3;", b.CounterName + " " + F.Script(b) + " " + x.CounterName + " " + F.Script(x));
        }

        [Fact]
        public void SequentialAndAlternativeParsersCreateExtractAndModify()
        {
            var m = F.Counters();
            var l = F.Lines().CountLines;
            // A sequential script lists the first two lines, then a T after every line from the
            // second one on, then ",G,*;".
            var seq = SeqCounterParser.CreateSeqCounter(m, new SeqCounterParserInfo { CounterName = "S", LineList = { l[0], l[2], l[3] } });
            var alt = AltCounterParser.CreateAltCounter(m, new AltCounterParserInfo { CounterName = "A", LineList = { l[1], l[4], l[6] } });
            Assert.Equal(AvailableCounterTypes.SEQUENTIAL, seq.CounterType);
            Assert.Equal("L0,L2,T,L3,T,G,*;", F.Script(seq));
            Assert.Equal(AvailableCounterTypes.ALTERNATIVE, alt.CounterType);
            Assert.Equal("L1,L4,|,L6,|,G,*,S;", F.Script(alt));
            // Together the two counters use 3 persistent operators.
            Assert.Equal(3, m.GetTotalPersistantOperators());
            var lines = F.Lines();
            // Extraction is run against a fresh lines model, so lines are found by their number
            // rather than by the original objects.
            Assert.Equal(new[] { 0, 2, 3 }, SeqCounterParser.ExtractSeqCounterInformation(lines, seq).LineList.Select(x => (int)x.Index));
            Assert.Equal(new[] { 1, 4, 6 }, AltCounterParser.ExtractAltCounterInformation(lines, alt).LineList.Select(x => (int)x.Index));
            SeqCounterParser.ModifySeqCounter(m, seq, new SeqCounterParserInfo { CounterName = "S2", LineList = { l[5], l[1] } });
            AltCounterParser.ModifyAltCounter(m, alt, new AltCounterParserInfo { CounterName = "A2", LineList = { l[7], l[8] } });
            Assert.Equal("L5,L1,T,G,*;", F.Script(seq));
            Assert.Equal("L7,L8,|,G,*,S;", F.Script(alt));
        }

        [Fact]
        public void SummationParserCreatesExtractsAndModifies()
        {
            // Counters A, B and C fill slots 0 to 2, so the sum counter created next gets index 3.
            var m = F.Counters("A|L0;", "B|L1;", "C|L2;");
            var c = m.Counters;
            var sum = SumCounterParser.CreateSumCounter(m, new SumCounterParserInfo { CounterName = "Sum", CounterList = {
                new SumCounterParserInfo.CounterGroup { CounterModel = c[0] }, new SumCounterParserInfo.CounterGroup { CounterModel = c[1], Subtraction = true } } });
            Assert.Equal(3, sum.CounterIndex);
            Assert.Equal("Summation Register: Counter 0;Counter 1,-;", sum.FriendlyName());
            var info = SumCounterParser.ExtractSumCounterInformation(m, sum);
            Assert.Equal("A+ B-", string.Join(" ", info.CounterList.Select(g => g.CounterModel.CounterName + (g.Subtraction ? "-" : "+"))));
            info.CounterList[1].CounterModel = c[2];
            SumCounterParser.ModifySumCounter(m, sum, info);
            // Swapping the subtracted counter from 1 to 2 rewrites the script to "C0;C2,-;".
            Assert.Equal("C0;C2,-;", F.Script(sum));
        }

        [Fact]
        public void CountersRoundTripThroughFlashEntries()
        {
            // The empty eighth rule gives a DISABLED counter. The rule "Dis|L4;" at index 8 first
            // parses as BASIC_LINE and is then disabled.
            var m = F.Counters("Door|L3;", "In|E2;", "Seq|L0,L1,T,G,*;", "Alt|L0,L1,|,G,*,S;", "Sum|C0;C1,-;", "Mix|L2;C1;", "Cust|L0,!,L1,&;", "", "Dis|L4;");
            Assert.Equal(new[] { AvailableCounterTypes.BASIC_LINE, AvailableCounterTypes.BASIC_EXTERNAL, AvailableCounterTypes.SEQUENTIAL, AvailableCounterTypes.ALTERNATIVE,
                AvailableCounterTypes.SUMMATION, AvailableCounterTypes.CUSTOM, AvailableCounterTypes.CUSTOM, AvailableCounterTypes.DISABLED, AvailableCounterTypes.BASIC_LINE },
                m.Counters.Take(9).Select(c => c.CounterType).ToArray());
            m.Counters[0].RelayOutputEnabled = true;
            m.Counters[8].CounterType = AvailableCounterTypes.DISABLED;
            var e = m.CreateFlashEntries(F.NEW);
            // The 33 entries are the 32 rule strings plus the enable entry.
            Assert.Equal(33, e.Count);
            // Counter 5's rule is at key 7696 + 5 = 7701, and counter 8's rule at 7704 is written
            // as "" once that counter is disabled.
            Assert.Equal("Mix|L2;C1;", FlashEntryHelpers.getString(e.FindFlashEntry(7701)));
            Assert.Equal("", FlashEntryHelpers.getString(e.FindFlashEntry(7704)));
            // With relay output on, counter 0's byte is 3 instead of 1. Counters 7 and 8, which
            // are empty and disabled, write 0.
            Assert.Equal(new byte[] { 3, 1, 1, 1, 1, 1, 1, 0, 0, 0 }, FlashEntryHelpers.getByteList(e.FindFlashEntry(7680)).Take(10));
            var back = new CountersModel();
            back.ParseFlashEntries(e, F.NEW);
            // Reading the entries back reproduces every script and counter 0's relay flag.
            Assert.Equal(m.Counters.Select(F.Script), back.Counters.Select(F.Script));
            Assert.True(back.Counters[0].RelayOutputEnabled);
            Assert.Empty(m.CreateFlashEntries(F.OLD));
        }

        [Fact]
        public void RemovingACounterCompactsAndRenumbersAndCountersMove()
        {
            var m = F.Counters("", "B|L0;", "S|C1;C1,-;", "", "E|E1;");
            var b = m.Counters[1];
            m.CompactCounterList();
            // B moves to slot 0, S to slot 1 and E to slot 2, and S's references to counter 1 are
            // renumbered to C0 to keep pointing at B.
            Assert.Equal("B|L0; S|C0;C0,-; E|E1; |", string.Join(" ", m.Counters.Take(4).Select(c => c.CounterName + "|" + F.Script(c))));
            Assert.Equal(new[] { "S" }, m.GetDependantCounters(m.Counters[0], CountersModel.DepedancySearchType.ALL).Select(c => c.CounterName));
            m.MoveCounterDownOneInList(m.Counters[0]);
            // When B moves down, S's script is renumbered to C1 so that it follows B's new slot.
            Assert.Equal("S|C1;C1,-; B|L0;", string.Join(" ", m.Counters.Take(2).Select(c => c.CounterName + "|" + F.Script(c))));
            m.MoveCounterUpOneInList(m.Counters[1]);
            Assert.Equal("B S|C0;C0,-;", m.Counters[0].CounterName + " " + m.Counters[1].CounterName + "|" + F.Script(m.Counters[1]));
        }
    }
}
