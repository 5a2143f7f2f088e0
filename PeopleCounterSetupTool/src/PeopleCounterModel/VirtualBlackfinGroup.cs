/*
 * Tracks one group of networked units, decides which is the master, and sorts the rest into nodes,
 * video units, tools and CANIO units. It builds the CANIO, relay, counter and count line models
 * from the master's flash table. Adding a unit re-sorts the whole list and rebuilds every derived
 * list and model, so the models always reflect the current master. The removal methods check which
 * counters depend on a counter or count line before disabling anything. They report blocked
 * removals through CounterCountlineRemoveResult. The other methods check unit placement for
 * coverage gaps and overlaps, fill the master's node list and the video units' master ID, and
 * switch data streams on or off across the group.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using DorlaTia.BlackfinCore;
using PeopleCounterSetupTool.Helpers;
using PeopleCounterSetupTool.Validators;

namespace PeopleCounterModel
{
    public class VirtualBlackfinGroup
    {
        /// <summary>
        /// Result of IsCounterNameValid; counters and count lines share one set of names.
        /// </summary>
        internal enum VALID_COUNTER_NAME { VALID, INVALID, ALREADY_EXISTS };

        /// <summary>
        /// Outcome of a removal: State says whether it went ahead, and Dependants holds the
        /// counters that blocked it when State is DEPENDANTS.
        /// </summary>
        internal class CounterCountlineRemoveResult
        {
            internal enum CCRSState { NOT_SET, SUCCESS, FAIL, DEPENDANTS }

            internal List<IndividualCounterModel> Dependants { get; set; }
            internal CounterCountlineRemoveResult.CCRSState State { get; set; }

            /// <summary>
            /// Starts with an empty list and NOT_SET so callers can read Dependants without a null
            /// check, even when no search was run.
            /// </summary>
            internal CounterCountlineRemoveResult()
            {
                Dependants = new List<IndividualCounterModel>();
                State = CounterCountlineRemoveResult.CCRSState.NOT_SET;
            }
        }

        internal const ushort MAX_BASIC_LINE_COUNTERS = 16;
        internal const int MAX_COUNTERS_CANIO = 32;
        internal const int MAX_COUNTERS = 8;

        /// <summary>
        /// DeviceType value that RefreshVirtualBlackfinGroup uses to put a unit into Tools; a unit
        /// flagged as master but carrying this type is not made Master.
        /// </summary>
        private const uint TOOL_DEVICE_TYPE = 2;

        /// <summary>
        /// Owning list of every unit, sorted by CanID on each refresh; Nodes, Tools, VideoUnits and
        /// CANIOUnits are rebuilt from it and also stay in it.
        /// </summary>
        internal List<VirtualBlackfin> AllVirtualBlackfins { get; private set; }
        internal VirtualBlackfin Master { get; private set; }
        internal List<VirtualBlackfin> Nodes { get; private set; }
        internal List<VirtualBlackfin> Tools { get; private set; }
        internal List<VirtualBlackfin> VideoUnits { get; private set; }
        internal List<VirtualBlackfin> CANIOUnits { get; private set; }

        /// <summary>
        /// Replaced by ResetGroup, then reset and re-parsed from the master's flash entries on each
        /// refresh.
        /// </summary>
        internal CANIOModel CANIO { get; private set; }
        internal RelayModel Relay { get; private set; }
        internal CountersModel Counters { get; private set; }
        internal CountLinesModel CountLines { get; private set; }

        /// <summary>
        /// Calling ResetGroup here gives every list and model a non-null instance; Master stays
        /// null until a refresh finds one.
        /// </summary>
        internal VirtualBlackfinGroup() { ResetGroup(); }

        internal bool CanCreateBasicLineCounter()
        {
            // Counts only BASIC_LINE counters. With 15 existing this returns true, and with 16 it
            // returns false.
            return Counters.Counters.Count(c => c.CounterType == AvailableCounterTypes.BASIC_LINE) < VirtualBlackfinGroup.MAX_BASIC_LINE_COUNTERS;
        }

        /// <summary>
        /// getting is true when the name belongs to an entry that is already stored. One match (the
        /// entry itself) is then tolerated and a second match is a duplicate. When getting is
        /// false, any single match is a duplicate. Example: a counter named "Door" exists; checking
        /// "Door" with getting true gives VALID, and with getting false gives ALREADY_EXISTS.
        /// </summary>
        internal VirtualBlackfinGroup.VALID_COUNTER_NAME IsCounterNameValid(string name, bool getting)
        {//false for setting - possible dupe
            // Null throws, while an empty or blank string only returns INVALID.
            if (name == null) {
                throw new ArgumentNullException("name", MethodBase.GetCurrentMethod().Name + " name can not be null");
            }
            if (String.IsNullOrEmpty(name)) { return VALID_COUNTER_NAME.INVALID; }
            // Rejects names made only of whitespace, such as "   ".
            if (String.IsNullOrWhiteSpace(name)) { return VALID_COUNTER_NAME.INVALID; }
            // Underscore and pipe are refused anywhere in the name.
            if (name.Contains("_") || name.Contains("|"))
            {
                return VALID_COUNTER_NAME.INVALID;
            }
            // 23 characters pass; 24 or more are INVALID.
            if (name.Length > 23)
            {
                return VALID_COUNTER_NAME.INVALID;
            }

            // Counts matches among counters only; the count is reset before the count lines are
            // checked.
            int dupes = 0;

            foreach(IndividualCounterModel ICM in Counters.Counters) {
                if (ICM.CounterName.Equals(name))
                {
                    if (getting) {
                        dupes++;
                        if (dupes > 1)
                        {
                            return VALID_COUNTER_NAME.ALREADY_EXISTS;
                        }
                    }
                    else
                    {
                        return VALID_COUNTER_NAME.ALREADY_EXISTS;
                    }
                }
            }

            // Restarting at zero means one counter match plus one count line match still passes
            // when getting is true.
            dupes = 0;

            foreach (IndividualCountLineModel ICLM in CountLines.CountLines)
            {
                if (ICLM.Name.Equals(name))
                {
                    if (getting)
                    {
                        dupes++;
                        if (dupes > 1)
                        {
                            return VALID_COUNTER_NAME.ALREADY_EXISTS;
                        }
                    }
                    else
                    {
                        return VALID_COUNTER_NAME.ALREADY_EXISTS;
                    }
                }
            }
            return VALID_COUNTER_NAME.VALID;
        }

        /// <summary>
        /// Disables the counter and compacts the list, unless a SUMMATION counter depends on it.
        /// Dependants found through a C_TYPE_ONLY search that are not SUMMATION do not block the
        /// removal, and the list is cleared on success. Count lines and CANIO channels are left as
        /// they are.
        /// </summary>
        internal VirtualBlackfinGroup.CounterCountlineRemoveResult RemoveCounterLeaveAssociatedEntities(IndividualCounterModel counterModel)
        {//use this to remove a counter and leave it's entities in tact.
            if (counterModel == null) {
                throw new ArgumentNullException("counterModel", MethodBase.GetCurrentMethod().Name + " counterModel can not be null");
            }

            VirtualBlackfinGroup.CounterCountlineRemoveResult result = new VirtualBlackfinGroup.CounterCountlineRemoveResult();

            // The dependant search runs before anything changes, so a blocked call leaves the
            // counter untouched.
            result.Dependants = Counters.GetDependantCounters(counterModel, CountersModel.DepedancySearchType.C_TYPE_ONLY);

            if (result.Dependants.Count == 0) {
                //no dependancies - good
                if (counterModel != null)
                {
                    counterModel.CounterType = AvailableCounterTypes.DISABLED;
                }
                // CompactCounterList runs only after the type is set to DISABLED, so it sees this
                // counter as disabled.
                Counters.CompactCounterList();
                result.State = VirtualBlackfinGroup.CounterCountlineRemoveResult.CCRSState.SUCCESS;
            }
            else
            {
                // Starts as SUCCESS; any single SUMMATION dependant turns it into DEPENDANTS.
                result.State = VirtualBlackfinGroup.CounterCountlineRemoveResult.CCRSState.SUCCESS;
                foreach (IndividualCounterModel dependantCouner in result.Dependants) {
                    if (dependantCouner.CounterType == AvailableCounterTypes.SUMMATION)
                    {
                        result.State = VirtualBlackfinGroup.CounterCountlineRemoveResult.CCRSState.DEPENDANTS;
                    }
                }
                
                if (result.State == VirtualBlackfinGroup.CounterCountlineRemoveResult.CCRSState.SUCCESS)
                {//no multi line counters depend on it - remove it
                    // Cleared so a successful result never reports dependants that did not block
                    // the removal.
                    result.Dependants.Clear();
                    if (counterModel != null)
                    {
                        counterModel.CounterType = AvailableCounterTypes.DISABLED;
                    }
                    Counters.CompactCounterList();
                }
            }
            return result;
        }

        /// <summary>
        /// Wraps RemoveCounterLeaveAssociatedEntities and, for a BASIC_EXTERNAL counter, also
        /// returns its CANIO channel to a disabled default once the counter is removed. The counter
        /// script must pass CheckScriptModel, or InvalidOperationException is thrown before
        /// anything changes.
        /// </summary>
        internal VirtualBlackfinGroup.CounterCountlineRemoveResult RemoveCounterAndAssociatedEntities(IndividualCounterModel counterModel)
        {//use this to remove a counter and all it's entities
            if (counterModel == null) {
                throw new ArgumentNullException("counterModel", MethodBase.GetCurrentMethod().Name + " counterModel can not be null");
            }
            if (counterModel.CounterScript.CheckScriptModel() == false)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " counterModel invalid");
            }

            VirtualBlackfinGroup.CounterCountlineRemoveResult result = new VirtualBlackfinGroup.CounterCountlineRemoveResult();

            CANIOChannelModel CANIOCM = null;
            if (counterModel.CounterType == AvailableCounterTypes.BASIC_EXTERNAL)
            {//test for counts in CANIO channel                
                // Takes the channel number from the first E operand of the first stack and uses it
                // as an index into CANIO.Channels. It is read before the removal, while the
                // counter still holds its script.
                int canIOChannelNumber = counterModel.CounterScript.GetAllStacks()[0].GetOperandsByType(CounterScriptOperand.OP.E)[0].OperandIndex;
                CANIOCM = this.CANIO.Channels[canIOChannelNumber];
            }

            // Replaces the empty result created above with the real outcome of the removal.
            result = RemoveCounterLeaveAssociatedEntities(counterModel);

            // The channel is reset only when the counter was actually removed; a DEPENDANTS result
            // leaves it as it was.
            if (result.State == VirtualBlackfinGroup.CounterCountlineRemoveResult.CCRSState.SUCCESS && CANIOCM != null)
            {//remove CANIO 
                CANIOCM.State = CANIOChannelModel.ChannelState.DISABLE;
                CANIOCM.EnablePullUp = false;
                CANIOCM.Polarity = CANIOChannelModel.CANIOPolarity.NORMALLY_OPEN;
            }

            return result;
        }

        /// <summary>
        /// On masters newer than the CANIO minimum build, looks for the BASIC_LINE counter bound to
        /// this line. With no bound counter, it checks what depends on the line itself. With a
        /// bound counter, it checks what depends on that counter (ALL search). The counter is
        /// disabled and the line removed only when nothing depends on them. On older builds the
        /// line is removed without any dependency check.
        /// </summary>
        internal VirtualBlackfinGroup.CounterCountlineRemoveResult RemoveCountLineAndAssociatedCounter(IndividualCountLineModel countlineModel)
        {//do remove a countline and it's associated basic line counter if nothing depends on it
            if (countlineModel == null)
            {
                throw new ArgumentNullException("countlineModel", MethodBase.GetCurrentMethod().Name + " countlineModel can not be null");
            }

            VirtualBlackfinGroup.CounterCountlineRemoveResult result = new VirtualBlackfinGroup.CounterCountlineRemoveResult();

            if (BuildVersionValidator.BuildRevisionGreaterThan(this.Master, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                IndividualCounterModel basicLineCounterICM = null;
                foreach (IndividualCounterModel counterModel in Counters.Counters)
                {
                    if (counterModel.CounterType == AvailableCounterTypes.BASIC_LINE)
                    {
                        // The first BASIC_LINE counter whose parsed line number equals the count
                        // line Index is taken, the same match GetBasicCounterForLine uses.
                        BasicCounterParserInfo basicCounterParserInfo = BasicCounterParser.ExtractBasicCounterInformation(counterModel);
                        if (basicCounterParserInfo.LineNumber == countlineModel.Index)
                        {
                            basicLineCounterICM = counterModel;
                            break;
                        }
                    }
                }

                if (basicLineCounterICM == null)
                {//no basic line counter found - just remove the countline
                    // Dependants are searched on the count line itself, since no basic counter
                    // stands between it and other counters.
                    result.Dependants = Counters.GetDependantCounters(countlineModel);
                    if (result.Dependants.Count == 0)
                    {
                        //no dependancies - good
                        result = RemoveCountLineNotAssociatedCounter(countlineModel);
                    }
                    else
                    {
                        //dependancies found
                        result.State = VirtualBlackfinGroup.CounterCountlineRemoveResult.CCRSState.DEPENDANTS;
                    }
                }
                else
                {//get the basic line counter to see what counters are depenedant on us                
                    result.Dependants = Counters.GetDependantCounters(basicLineCounterICM, CountersModel.DepedancySearchType.ALL);
                    if (result.Dependants.Count == 0)
                    {//no dependancies
                        // The counter is disabled and the counter list compacted before the count
                        // line is removed, so the line never exists without its counter having
                        // been handled first.
                        basicLineCounterICM.CounterType = AvailableCounterTypes.DISABLED;
                        Counters.CompactCounterList();
                        result = RemoveCountLineNotAssociatedCounter(countlineModel);
                    }
                    else
                    {                    
                        result.State = VirtualBlackfinGroup.CounterCountlineRemoveResult.CCRSState.DEPENDANTS;
                    }
                }
            }
            else
            {
                result = RemoveCountLineNotAssociatedCounter(countlineModel);
            }

            return result;
        }

        /// <summary>
        /// Always reports SUCCESS. Newer masters fully disable the line; older ones call
        /// DisableKeepName. The count line list is then compacted using the master's build, so
        /// Master must be set.
        /// </summary>
        internal VirtualBlackfinGroup.CounterCountlineRemoveResult RemoveCountLineNotAssociatedCounter(IndividualCountLineModel countlineModel)
        {//remove a countline and don't remove any associated counter that might still be there
            if (countlineModel == null)
            {
                throw new ArgumentNullException("countlineModel", MethodBase.GetCurrentMethod().Name + " countlineModel can not be null");
            }

            VirtualBlackfinGroup.CounterCountlineRemoveResult result = new VirtualBlackfinGroup.CounterCountlineRemoveResult();

            if (BuildVersionValidator.BuildRevisionGreaterThan(this.Master.Build, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                countlineModel.Disable();
            }
            else
            {
                countlineModel.DisableKeepName();
            }
            CountLines.CompactCountlinesList(this.Master.Build);
            result.State = VirtualBlackfinGroup.CounterCountlineRemoveResult.CCRSState.SUCCESS;

            return result;
        }

        /// <summary>
        /// Returns the first BASIC_LINE counter whose parsed line number equals the count line's
        /// Index, or null if none matches.
        /// </summary>
        internal IndividualCounterModel GetBasicCounterForLine(IndividualCountLineModel countlineModel)
        {
            if (countlineModel == null)
            {
                throw new ArgumentNullException("countlineModel", MethodBase.GetCurrentMethod().Name + " countlineModel can not be null");
            }
            foreach (IndividualCounterModel counterModel in Counters.Counters)
            {
                if (counterModel.CounterType == AvailableCounterTypes.BASIC_LINE)
                {
                    BasicCounterParserInfo basicCounterParserInfo = BasicCounterParser.ExtractBasicCounterInformation(counterModel);
                    if (basicCounterParserInfo.LineNumber == countlineModel.Index)
                    {
                        return counterModel;
                    }
                }
            }            
            return null;
        }

        /// <summary>
        /// Returns true when no enabled count line has a higher Index. The given line does not need
        /// to be enabled itself, and an empty list gives true.
        /// </summary>
        internal bool IsCountLineLastInList(IndividualCountLineModel countlineModel)
        {//want to know if there are enabled countline past this index
            foreach (IndividualCountLineModel otherCountlineModel in CountLines.CountLines)
            {
                if (otherCountlineModel.Enabled && otherCountlineModel.Index > countlineModel.Index)
                {//some other countline is higher, so this one is not last
                    return false;
                }
            }
            return true;//no other countlines higher
        }

        /// <summary>
        /// Lines are compared by Index, not by reference, so any enabled entry with the same Index
        /// counts as this line. Returns true when every other line is disabled or the list is
        /// empty.
        /// </summary>
        internal bool IsOnlyCountLineEnabled(IndividualCountLineModel countlineModel)
        {
            foreach (IndividualCountLineModel otherCountlineModel in CountLines.CountLines)
            {                
                if (otherCountlineModel.Enabled && otherCountlineModel.Index != countlineModel.Index)
                {
                    return false;
                }
            }
            return true;//no other countlines enabled
        }

        /// <summary>
        /// Counts counters with a different CounterIndex whose type is not DISABLED; zero such
        /// counters means this is the only one enabled.
        /// </summary>
        internal bool IsOnlyCounterEnabled(IndividualCounterModel counterModel)
        {
            byte len = 0;
            foreach (IndividualCounterModel otherCounterModel in Counters.Counters)
            {
                if (otherCounterModel.CounterIndex != counterModel.CounterIndex && otherCounterModel.CounterType != AvailableCounterTypes.DISABLED)
                {
                    len++;
                }
            }
            return len == 0;
        }

        /// <summary>
        /// CANIO is created before CanIOEnabled is assigned, because that setter writes
        /// CANIO.CANIOID and would fail on a null model during construction. Master is cleared here
        /// but not by RefreshVirtualBlackfinGroup.
        /// </summary>
        internal void ResetGroup()
        {
            Master = null;
            Nodes = new List<VirtualBlackfin>();
            AllVirtualBlackfins = new List<VirtualBlackfin>();
            VideoUnits = new List<VirtualBlackfin>();
            Tools = new List<VirtualBlackfin>();
            CANIOUnits = new List<VirtualBlackfin>();
            
            CANIO = new CANIOModel();
            CanIOCapable = false;
            CanIOEnabled = false;
            Relay = new RelayModel();
            Counters = new CountersModel();
            CountLines = new CountLinesModel();
        }

        /// <summary>
        /// Does not check for duplicates, so the same instance added twice appears twice. Every add
        /// triggers a full re-sort and rebuild of all derived lists and models.
        /// </summary>
        internal void AddVirtualBlackfin(VirtualBlackfin vbf)
        {
            if (vbf == null)
            {
                throw new ArgumentNullException("vbf", "vbf can not be null");
            }

            AllVirtualBlackfins.Add(vbf);
            RefreshVirtualBlackfinGroup();
        }
        /// <summary>
        /// Moves a known unit to the end of AllVirtualBlackfins, ignoring null or unknown units. No
        /// refresh runs, so the CanID order holds only until the next refresh.
        /// </summary>
        internal void BringVirtualBlackfinToTop(VirtualBlackfin vbf)
        {
            if (vbf != null)
            {
                if (AllVirtualBlackfins.Contains(vbf))
                {
                    AllVirtualBlackfins.Remove(vbf);
                    AllVirtualBlackfins.Add(vbf);
                }
            }
        }
        /// <summary>
        /// Tools and CANIO units also stay in AllVirtualBlackfins after a refresh, so this sum
        /// counts them twice unless CleanupToolAndCANIOEntries has run first.
        /// </summary>
        internal int GetAllVirtualBlackfinCountWithToolsAndCANIO()
        {
            return GetAllVirtualBlackfinCountWithoutTools() + Tools.Count + CANIOUnits.Count;
        }

        /// <summary>
        /// Equals the full list count; tools are left out only after CleanupToolAndCANIOEntries.
        /// </summary>
        internal int GetAllVirtualBlackfinCountWithoutTools()
        {
            return AllVirtualBlackfins.Count;
        }

        /// <summary>
        /// Removes tools and CANIO units from AllVirtualBlackfins but keeps them in Tools and
        /// CANIOUnits. A later refresh clears those two lists and no longer sees the removed units,
        /// so they drop out of the group.
        /// </summary>
        internal void CleanupToolAndCANIOEntries()
        {
            foreach (VirtualBlackfin vbf in Tools)
            {
                AllVirtualBlackfins.Remove(vbf);
            }

            foreach (VirtualBlackfin vbf in CANIOUnits)
            {
                AllVirtualBlackfins.Remove(vbf);
            }
        }

        /// <summary>
        /// Throws on an empty group, sorts by CanID, clears every derived list and resets every
        /// model, then classifies each unit. The checks run in this order: master (not a tool),
        /// ValCam board, tool device type, build starting with "49.", and otherwise node. A ValCam
        /// unit with the tool type therefore lands in VideoUnits. Master is only ever assigned
        /// here, never cleared, so with no flagged master the previous one stays.
        /// </summary>
        internal void RefreshVirtualBlackfinGroup()
        {
            if (AllVirtualBlackfins.Count == 0) { throw new System.Exception("AllVirtualBlackfins can not be empty"); }

            // Orders by CanID in ascending order; equal IDs compare as 0 and keep no guaranteed
            // order.
            Comparison<VirtualBlackfin> comp = ((VirtualBlackfin x, VirtualBlackfin y) => { return (x.CanID > y.CanID) ? 1 : ((x.CanID == y.CanID) ? 0 : -1); });
            
            AllVirtualBlackfins.Sort(comp);

            Nodes.Clear();
            VideoUnits.Clear();
            Tools.Clear();
            CANIOUnits.Clear();
            CANIO.Reset();
            Relay.Reset();
            Counters.Reset();
            // The models are reset once, before the loop, not once for each master found.
            CountLines.Reset();

            foreach (VirtualBlackfin vbf in AllVirtualBlackfins)
            {
                if (vbf.WorldPosition.Master && vbf.DeviceType != TOOL_DEVICE_TYPE)
                {
                    // If several units are flagged master, each one is assigned in CanID order and
                    // the one with the highest CanID stays Master.
                    Master = vbf;
                    // A master that fails this version check is still Master, but none of the
                    // models are parsed from its flash.
                    if (PeopleCounterSetupTool.Validators.BuildVersionValidator.VerifyNetworkUnitVersion(Master, 0))
                    {
                        if (BuildVersionValidator.BuildRevisionGreaterThan(Master, BuildVersionValidator.CANIOSupportMinBuildVersion))
                        {
                            CanIOCapable = true;
                            CANIO.ParseFlashSettings(Master.FlashTable.FlashEntries);
                            // A parsed ID above 0 turns CanIOEnabled on. Its setter then
                            // overwrites CANIO.CANIOID with 123, so a parsed ID of 5, for example,
                            // becomes 123.
                            if (CANIO.CANIOID > 0)
                            {
                                CanIOEnabled = true;
                            }
                            else
                            {
                                CanIOEnabled = false;
                            }
                        }
                        else
                        {
                            // CanIOEnabled is not touched here, so it keeps whatever value it had
                            // before.
                            CanIOCapable = false;
                        }                        
                        Counters.ParseFlashEntries(Master.FlashTable.FlashEntries, Master.Build);
                        this.CountLines.ParseFlashSettings(Master.FlashTable.FlashEntries, Master.Build);
                        // Relay is parsed last because it takes the count line and counter lists
                        // just parsed. Its final flag is true only when the master board is
                        // "Relay".
                        this.Relay.ParseFlashSettings(Master.FlashTable.FlashEntries, Master.Build, this.CountLines.CountLines, this.Counters.Counters, Master.Board == "Relay");
                    }
                }
                else if (vbf.Board == "ValCam")
                {
                    VideoUnits.Add(vbf);
                }
                else if (vbf.DeviceType == TOOL_DEVICE_TYPE)
                {
                    Tools.Add(vbf);
                }
                else if (vbf.Build.StartsWith("49."))
                {
                    CANIOUnits.Add(vbf);
                }
                else
                {
                    Nodes.Add(vbf);
                }
            }
        }

        /// <summary>
        /// Returns true when some channel with this ID is in any state other than DISABLE. It
        /// returns false when no channel has the ID or every match is disabled.
        /// </summary>
        internal bool HasCANIOChannelBeenDisabled(int channelID)
        {
            foreach (CANIOChannelModel cm in CANIO.Channels)
            {
                if (cm.ChannelID == channelID && cm.State != CANIOChannelModel.ChannelState.DISABLE)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when no counter with a higher CounterIndex is enabled; the given counter's
        /// own type is not checked.
        /// </summary>
        internal bool IsCounterLastInList(IndividualCounterModel counter)
        {
            foreach (IndividualCounterModel counterModel in Counters.Counters)
            {
                if (counterModel.CounterType != AvailableCounterTypes.DISABLED && counterModel.CounterIndex > counter.CounterIndex)
                {//some other counter is higher, so this one is not last
                    return false;
                }
            }
            return true;//no other counters higher
        }

        /// <summary>
        /// Writes the CanIDs of Nodes only, in CanID order from the last refresh, into a new list
        /// on the master's flash table. Video units, tools and CANIO units are left out, and Master
        /// must be set.
        /// </summary>
        internal void SetMastersNodeList()
        {
            Master.FlashTable.NodeList = new List<byte>(Nodes.Select(vbf => vbf.CanID));
        }

        /// <summary>
        /// Points every video unit's flash table at the master's CanID; with no video units nothing
        /// changes.
        /// </summary>
        internal void SetVideoIDs()
        {
            if (VideoUnits != null && VideoUnits.Count > 0)
            {
                foreach(VirtualBlackfin vbfVU in VideoUnits)
                {
                    vbfVU.FlashTable.VideoMasterID = Convert.ToByte(Master.CanID);
                }
            }
        }

        /// <summary>
        /// Writes the master's CanID and MaxCoverage to debug output; Master must be set.
        /// </summary>
        internal void PrintDebugInfo()
        {
            VirtualBlackfin vbf = Master;
            Debug.WriteLine(String.Format("master canid=[{0}]\tmaster req=[{1}]",vbf.CanID,vbf.WorldPosition.MaxCoverage));
        }

        /// <summary>
        /// Counts units whose CanID equals 127.
        /// </summary>
        internal int CountUnconfiguredUnits()
        {
            return AllVirtualBlackfins.Count(x => x.CanID == 127);
        }

        /// <summary>
        /// Returns warning texts for unit placement, or an empty list when there is only one unit.
        /// ValCam units and builds starting with "49." are skipped throughout. Every ordered pair
        /// is scored with isOverlapping. Because that score is the same in both orders, checks on
        /// vbf1.CanID &lt; vbf2.CanID record each unordered pair once. Pairs are then chained into
        /// groups, and more than one group produces a gap warning. Too-much-overlap messages
        /// follow, then one separation warning listing the units sorted by CanID.
        /// </summary>
        internal List<string> CheckUnitPositions()
        {
            List<string> txtArray = new List<string>();

            List<string> maxOverlapTxt = new List<string>();
            // Units in a pair scored 7 or 8.
            List<byte> overlapGoups = new List<byte>();
            // Units in a pair scored 3 or 4, later extended from weirdoNonOverlaps.
            List<byte> noOverlapGoups = new List<byte>();
            // Units in a pair scored 5 or 6.
            List<byte> weirdoNonOverlaps = new List<byte>();
            // Flat list of pairs, lower CanID first, so entries 2k and 2k+1 form one pair.
            List<byte> overlaps = new List<byte>();
            List<List<byte>> groups = new List<List<byte>>();

            if (AllVirtualBlackfins.Count == 0) { throw new System.Exception("AllVirtualBlackfins can not be empty"); }

            if (AllVirtualBlackfins.Count > 1)
            {
                foreach (VirtualBlackfin vbf1 in AllVirtualBlackfins) 
                {
                    if (vbf1.Board == "ValCam") { continue; }
                    if (vbf1.Build.StartsWith("49.")) { continue; }
                    foreach (VirtualBlackfin vbf2 in AllVirtualBlackfins)
                    {
                        // Skips the unit itself and any other unit with the same CanID.
                        if (vbf2.CanID == vbf1.CanID || vbf2.Board == "ValCam") { continue; }
                        if (vbf2.Build.StartsWith("49.")) { continue; }
                        int isOverlap = this.isOverlapping(vbf1, vbf2);
                        // A score of 0 (no coverage contact) records nothing; such units later
                        // become groups of their own.
                        if (isOverlap != 0)
                        {
                            // Pairs are added only from the lower-ID side. Since vbf1 runs in
                            // ascending CanID order, the pairs end up ordered by their first ID.
                            if (vbf1.CanID < vbf2.CanID)
                            {
                                overlaps.Add(vbf1.CanID);
                                overlaps.Add(vbf2.CanID);
                            }
                            switch (isOverlap)
                            {
                                // 3 and 4 mean the coverage squares touch but the minimum-overlap
                                // squares do not.
                                case 3:
                                    if (!noOverlapGoups.Contains(vbf1.CanID)) { noOverlapGoups.Add(vbf1.CanID); }
                                    if (!noOverlapGoups.Contains(vbf2.CanID)) { noOverlapGoups.Add(vbf2.CanID); }
                                break;
                                // 4 also means too much coverage overlap. The message is added
                                // once, from the lower-ID side.
                                case 4:
                                if (!noOverlapGoups.Contains(vbf1.CanID)) { noOverlapGoups.Add(vbf1.CanID); }
                                if (!noOverlapGoups.Contains(vbf2.CanID)) { noOverlapGoups.Add(vbf2.CanID); }
                                if (vbf1.CanID < vbf2.CanID)
                                {
                                        maxOverlapTxt.Add(WizardWarningAndErrorMessage.MessageWithTwoUnits(WorldValidator.VALIDATION_RESULT.WARNING_MAXOVERLAP, vbf1.CanID, vbf2.CanID));
                                    }
                                break;
                                // 5 and 6 mean the minimum-overlap squares touch, but by less than
                                // the smaller minimum; 6 also carries the too-much-overlap
                                // message.
                                case 5:
                                case 6:
                                    if (!weirdoNonOverlaps.Contains(vbf1.CanID)) { weirdoNonOverlaps.Add(vbf1.CanID); }
                                    if (!weirdoNonOverlaps.Contains(vbf2.CanID)) { weirdoNonOverlaps.Add(vbf2.CanID); }
                                    if(isOverlap == 6 && vbf1.CanID < vbf2.CanID) {
                                        maxOverlapTxt.Add(WizardWarningAndErrorMessage.MessageWithTwoUnits(WorldValidator.VALIDATION_RESULT.WARNING_MAXOVERLAP, vbf1.CanID, vbf2.CanID));
                                    }
                                break;
                                // continue here moves to the next vbf2, which has the same effect
                                // as break since nothing follows the switch in the loop body.
                                case 7:
                                    if (!overlapGoups.Contains(vbf1.CanID)) { overlapGoups.Add(vbf1.CanID); }
                                    if (overlapGoups.Contains(vbf2.CanID)) { continue; }
                                    overlapGoups.Add(vbf2.CanID); continue;
                                // 8 is a proper overlap with too much coverage overlap.
                                case 8:
                                    if (!overlapGoups.Contains(vbf1.CanID)) { overlapGoups.Add(vbf1.CanID); }
                                    if (!overlapGoups.Contains(vbf2.CanID)) { overlapGoups.Add(vbf2.CanID); }
                                    if (vbf1.CanID < vbf2.CanID)
                                    {
                                        maxOverlapTxt.Add(WizardWarningAndErrorMessage.MessageWithTwoUnits(WorldValidator.VALIDATION_RESULT.WARNING_MAXOVERLAP, vbf1.CanID, vbf2.CanID));
                                    }
                                break;
                            }                            
                        }                        
                    }
                }
                // Chains pairs into groups. Example: pairs (1,2),(3,4) give [1,2] from index 0.
                // Index 2 (value 3) finds neither 3 nor its partner 4 in any group, so [3,4] is
                // created, giving two groups and a gap warning. Adding pair (2,3) instead would
                // merge them all into [1,2,3,4].
                if (overlaps.Count > 0)
                {
                    int groupsID = 0;
                    for (int z = 0; z < overlaps.Count; z++) 
                    {

                        byte val = overlaps[z];
                        bool hasGroup = false;
                        // Only an even index is a pair's first element, so only then is the
                        // partner at z+1. An odd index would read the next pair.
                        bool even = z % 2 == 0;
                        for (int y = 0; y < groups.Count; y++)
                        {   
                            if (groups[y].Contains(val) || (even && groups[y].Contains(overlaps[z + 1])))
                            {
                                groupsID = y;
                                hasGroup = true;
                                break;
                            }
                        }

                        if (!hasGroup)
                        {
                            List<byte> tmp = new List<byte>(); tmp.Add(val); groups.Add(tmp);
                            // New groups are appended, so their index is the last position.
                            groupsID = groups.Count - 1;
                        }
                        
                        // Steps two at a time over the pairs and pulls both members of every pair
                        // that touches val into the chosen group.
                        for (int y = 0; y < overlaps.Count(); y += 2)
                        {
                            if (overlaps[y] == val || overlaps[y + 1] == val)
                            {
                                if (!groups[groupsID].Contains(overlaps[y])) { groups[groupsID].Add(overlaps[y]); }
                                if (!groups[groupsID].Contains(overlaps[y+1])) { groups[groupsID].Add(overlaps[y+1]); }
                            }
                        }
                    }
                }
                // Units left out of every pair get a single-member group, so one isolated unit
                // alongside any other group triggers the gap warning.
                foreach (VirtualBlackfin vbf in AllVirtualBlackfins)//handle non -overlaps
                {
                    if (vbf.Board == "ValCam") { continue; }
                    if (vbf.Build.StartsWith("49.")) { continue; }

                    bool match = false;
                    foreach(List<byte> gl in groups)
                    {
                        if (gl.Contains(vbf.CanID))
                        {
                            match = true;
                            break;
                        }
                    }

                    if (!match)
                    {
                        List<byte> tmp = new List<byte>(); tmp.Add(vbf.CanID); groups.Add(tmp);
                    }
                }

                if (groups.Count() > 1)
                {
                    txtArray.Add(WizardWarningAndErrorMessage.MessageWithGrouping(WorldValidator.VALIDATION_RESULT.WARNING_GAP, groups));
                }

                if (maxOverlapTxt.Count > 0)
                {
                    txtArray.AddRange(maxOverlapTxt);
                }
                // A unit scored 5 or 6 that never scored 7 or 8 with anyone is added to the
                // separation list. So is each partner in pairs where it holds the lower CanID;
                // partners with a lower ID are not added this way.
                foreach(byte home in weirdoNonOverlaps)
                {//looking for units with weird non overlaps
                    if (!overlapGoups.Contains(home))
                    {
                        if (!noOverlapGoups.Contains(home)) { noOverlapGoups.Add(home); }
                        for (int i = 0; i < overlaps.Count(); i += 2)
                        {
                            if (overlaps[i] == home)
                            {
                                if (!noOverlapGoups.Contains(overlaps[i + 1])) { noOverlapGoups.Add(overlaps[i + 1]); }
                            }
                        }
                    }
                }

                if (noOverlapGoups.Count() > 0) 
                {
                    // Sorted so the separation message lists CanIDs in ascending order.
                    noOverlapGoups.Sort();
                    txtArray.Add(WizardWarningAndErrorMessage.MessageWithNoUnits(WorldValidator.VALIDATION_RESULT.WARNING_SEPERATION, noOverlapGoups)); 
                                            
                }
                
            }

            return txtArray;
        }

        /// <summary>
        /// Each unit covers a square of half-width MaxCoverage around its flash X and Y. Example:
        /// both MaxCoverage 100, at (0,0) and (150,0): X ranges are -100..100 and 50..250, so
        /// overlapX = min(350, 50) = 50. overlapY = 200, and the area of 10000 is not above
        /// 100*100*2 = 20000, so the first stage scores 1. The second stage repeats the test with
        /// squares of half-width CalculateMinOverlap to turn 1 or 2 into 3 to 8. The function
        /// returns 0 when the coverage squares do not touch.
        /// </summary>
        internal int isOverlapping(VirtualBlackfin unit1, VirtualBlackfin unit2)
        {
            //0==no overlap
            //3/4==Seperation
            //5/6==less than minimum overlap
            //7/8==overlap
            //4/6/8 also mean too much coverage overlap
            int overlaps = 0;

            // Edges that exactly meet count as touching, because the test below uses >= and <=.
            int unit1MinX = unit1.FlashTable.X - unit1.WorldPosition.MaxCoverage;
            int unit1MaxX = unit1.FlashTable.X + unit1.WorldPosition.MaxCoverage;
            int unit1MinY = unit1.FlashTable.Y - unit1.WorldPosition.MaxCoverage;
            int unit1MaxY = unit1.FlashTable.Y + unit1.WorldPosition.MaxCoverage;

            int unit2MinX = unit2.FlashTable.X - unit2.WorldPosition.MaxCoverage;
            int unit2MaxX = unit2.FlashTable.X + unit2.WorldPosition.MaxCoverage;
            int unit2MinY = unit2.FlashTable.Y - unit2.WorldPosition.MaxCoverage;
            int unit2MaxY = unit2.FlashTable.Y + unit2.WorldPosition.MaxCoverage;
            if ((unit1MaxX >= unit2MinX) && (unit1MinX <= unit2MaxX) && (unit1MaxY >= unit2MinY) && (unit1MinY <= unit2MaxY))
            {
                // There's some overlap - sharing with somebody
                int overlapX = ((Math.Abs(unit1MinX - unit2MaxX)) > (Math.Abs(unit2MinX - unit1MaxX))) ? (Math.Abs(unit2MinX - unit1MaxX)) : (Math.Abs(unit1MinX - unit2MaxX));
                int overlapY = ((Math.Abs(unit1MinY - unit2MaxY)) > (Math.Abs(unit1MaxY - unit2MinY))) ? (Math.Abs(unit1MaxY - unit2MinY)) : (Math.Abs(unit1MinY - unit2MaxY));
                // The limit is half of each unit's full square area, (2*MaxCoverage) squared;
                // exceeding either unit's limit gives 2.
                int overlapArea = overlapX * overlapY;
                int unit1MaxWindow = unit1.WorldPosition.MaxCoverage * unit1.WorldPosition.MaxCoverage * 2;
                int unit2MaxWindow = unit2.WorldPosition.MaxCoverage * unit2.WorldPosition.MaxCoverage * 2;

                if (overlapArea > unit1MaxWindow || overlapArea > unit2MaxWindow)
                {
                    // Too much overlap - might miss people.  Return overlap because it could be missing ppl.
                    overlaps = 2;
                }
                else
                {
                    // Just don't like the appearance of it.  Return 1 because it's alright to keep the code running.    
                    overlaps = 1;
                }

                //what the customer wants - less overlap than the mimimum possible unit overlap (usually center to center)
                double min1 = this.CalculateMinOverlap(unit1);
                // The inner squares use each unit's own minimum, so the two can differ in size.
                double min2 = this.CalculateMinOverlap(unit2);
                
                double unit11MinX = unit1.FlashTable.X - min1;
                double unit11MaxX = unit1.FlashTable.X + min1;
                double unit11MinY = unit1.FlashTable.Y - min1;
                double unit11MaxY = unit1.FlashTable.Y + min1;

                double unit21MinX = unit2.FlashTable.X - min2;
                double unit21MaxX = unit2.FlashTable.X + min2;
                double unit21MinY = unit2.FlashTable.Y - min2;
                double unit21MaxY = unit2.FlashTable.Y + min2;

                if ((unit11MaxX >= unit21MinX) && (unit11MinX <= unit21MaxX) && (unit11MaxY >= unit21MinY) && (unit11MinY <= unit21MaxY))
                {//if true overlaps
                    
                    double overlap1 = ((Math.Abs(unit11MinX - unit21MaxX)) > (Math.Abs(unit21MinX - unit11MaxX))) ? (Math.Abs(unit21MinX - unit11MaxX)) : (Math.Abs(unit11MinX - unit21MaxX));
                    double overlap2 = ((Math.Abs(unit11MinY - unit21MaxY)) > (Math.Abs(unit11MaxY - unit21MinY))) ? (Math.Abs(unit11MaxY - unit21MinY)) : (Math.Abs(unit11MinY - unit21MaxY));
                    // Takes the larger of the X and Y overlaps; staying below the smaller of the
                    // two minimums gives 5/6, otherwise 7/8.
                    double overlap = Math.Max(overlap1, overlap2);
                    if (overlap < Math.Min(min1, min2))
                    {
                        switch (overlaps)
                        {
                            case 1:
                                overlaps = 5;
                                break;
                            case 2:
                                overlaps = 6;
                                break;
                        }
                    }
                    else
                    {
                        switch (overlaps)
                        {
                            case 1:
                                overlaps = 7;
                                break;
                            case 2:
                                overlaps = 8;
                                break;
                        }
                    }
                }
                else
                {
                    // Coverage touches but the minimum squares do not: 1 becomes 3 and 2 becomes
                    // 4.
                    switch (overlaps)
                    {
                        case 1:
                            overlaps = 3;
                            break;
                        case 2:
                            overlaps = 4;
                            break;
                    }
                }
            }

            return overlaps;
        }

        /// <summary>
        /// Dividing Height by 100 gives the height in meters that the formula expects, and
        /// multiplying the result by 100 returns it to the same units as Height and the
        /// coordinates. Any lens other than the four listed gives 0, which shrinks the minimum
        /// square to the unit's own position.
        /// </summary>
        private double CalculateMinOverlap(VirtualBlackfin vbf)
        {
            //using the equation from the quick reference in autocad
            //y = (slope * heightInMeters - offset) * 0.5

            double height = ((double)(vbf.FlashTable.Height) / 100);
            double minOverlap = 0;
            switch (vbf.FlashTable.Lens)
            {
                case LensType.TRK_LENS_20:
                    minOverlap = ((0.288903548304638 * height - 0.137123940571479) * 0.5);
                    break;
                case LensType.TRK_LENS_40:
                    minOverlap = ((0.621520483630245 * height - 0.323717471264623) * 0.5);
                    break;
                case LensType.TRK_LENS_50:
                    minOverlap = ((0.800458785755749 * height - 0.38844499661278) * 0.5);
                    break;
                case LensType.TRK_LENS_60:
                    minOverlap = ((0.979027823 * height - 0.369109627) * 0.5);
                    break;
            }
            return minOverlap * 100;
        }
        /// <summary>
        /// Sets the period of the master's PEOPLE_COUNTER stream entries, then turns on people
        /// counting and target streams on the master. It then turns people counting on for every
        /// non-ValCam unit, which includes the master a second time.
        /// </summary>
        public void TurnOnGroupStreams()
        {
            foreach (StreamData sd in Master.StreamList)
            {
                if (sd.commandcode == (short)Commands.PEOPLE_COUNTER)
                {
                    sd.period = 3;
                }
            }

            Master.ToggleStream(Commands.PEOPLE_COUNTER, true);
            Master.ToggleStream(Commands.RETRACKER_TGT, true);

            foreach (VirtualBlackfin vbf in AllVirtualBlackfins)
            {
                if (vbf.Board != "ValCam")
                {
                    vbf.ToggleStream(Commands.PEOPLE_COUNTER, true);
                }
            }
        }

        /// <summary>
        /// Clears the stream flag on every master stream, then turns people counting off on every
        /// unit, ValCam units included.
        /// </summary>
        public void TurnOffGroupStreams()
        {
            foreach (StreamData sd in Master.StreamList)
            {
                sd.stream = false;
            }

            foreach (VirtualBlackfin vbf in AllVirtualBlackfins)
            {
                vbf.ToggleStream(Commands.PEOPLE_COUNTER, false);
            }
        }

        /// <summary>
        /// Reads through to Master, so it throws NullReferenceException while no master is set.
        /// </summary>
        public int CanID
        {
            get
            {
                return Master.CanID;
            }
        }

        /// <summary>
        /// Set by RefreshVirtualBlackfinGroup from the master's build.
        /// </summary>
        public bool CanIOCapable { get; protected set; }

        private bool m_canIOEnabled;
        /// <summary>
        /// The setter also writes CANIO.CANIOID (123 when enabled, 0 when disabled), so CANIO must
        /// exist before it is assigned.
        /// </summary>
        public bool CanIOEnabled 
        {
            get
            {
                return m_canIOEnabled;
            }
            set
            {
                m_canIOEnabled = value;
                if (m_canIOEnabled)
                {
                    CANIO.CANIOID = 123;
                }
                else
                {
                    CANIO.CANIOID = 0;
                }
            }
        }
        /// <summary>
        /// The master's build string; Master must be set.
        /// </summary>
        public string Build
        {
            get
            {
                return Master.Build;
            }
        }

        /// <summary>
        /// Builds a new list of new view models on every read, one per node in CanID order, so two
        /// reads never return the same instances.
        /// </summary>
        public List<NodeViewModel> NodeViewModels
        {
            get
            {
                List<NodeViewModel> nvmList = new List<NodeViewModel>();
                foreach (VirtualBlackfin vbf in Nodes)
                {
                    nvmList.Add(new NodeViewModel(vbf));
                }
                return nvmList;
            }
        }
    }
}
