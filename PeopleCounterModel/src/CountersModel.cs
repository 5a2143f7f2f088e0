/*
 * Holds the device's list of counters, reads them from flash setting entries and writes them back.
 * It also keeps the counters' references to each other consistent when counters change places.
 * ParseFlashEntries first checks the required flash keys, then builds one counter per rule entry.
 * It splits the entry's text into a name and a script, and classifies the script against regex
 * templates. It then applies the per-counter status byte flags. CreateFlashEntries reverses this:
 * it writes each counter's name and script string plus a 32-byte status block. Moving or
 * compacting counters swaps data between list slots, and because scripts refer to other counters
 * by C index, every dependant script is renumbered in the same step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DorlaTia.BlackfinCore;
using System.Text.RegularExpressions;
using System.Reflection;
using PeopleCounterSetupTool.Validators;

namespace PeopleCounterModel
{
    internal class CountersModel
    { 
        /// <summary>
        /// Matches a script made of a single L operand, e.g. "L12;".
        /// </summary>
        private const string BASIC_LINE_COUNTER_RULE_TEMPLATE = @"^L[0-9]+;$";
        /// <summary>
        /// Matches a script made of a single E operand, e.g. "E5;".
        /// </summary>
        private const string BASIC_EXTERNAL_COUNTER_RULE_TEMPLATE = @"^E[0-9]+;$";
        /// <summary>
        /// Two L operands joined by T, then zero to six more "L,T" pairs, then "G,*". For example,
        /// "L1,L2,T,G,*;" matches, and at most eight L operands fit.
        /// </summary>
        private const string  SEQ_COUNTER_RULE_TEMPLATE = @"^L[0-9]+,L[0-9]+,T,(?:L[0-9]+,T,){0,6}G,\*;$";
        /// <summary>
        /// Same shape as the sequential template but with | in place of T and a trailing S, e.g.
        /// "L1,L2,|,G,*,S;".
        /// </summary>
        private const string ALT_COUNTER_RULE_TEMPLATE = @"^L[0-9]+,L[0-9]+,\|,(?:L[0-9]+,\|,){0,6}G,\*,S;$";
        /// <summary>
        /// Anchored like the others, so only a script made wholly of C stacks matches. It is
        /// registered last, so the stricter templates are tried first.
        /// </summary>
        private const string SUMMATION_COUNTER_RULE_TEMPLATE = @"^(?:C[0-9]+(?:,-)*;)+$";

        /// <summary>
        /// Flash key IDs whose entries ParseFlashEntries counts before it builds any counter;
        /// filled once by the static constructor.
        /// </summary>
        private static readonly List<ushort> RequiredFlashSettingIDs;

        /// <summary>
        /// Counters in the order their rule keys were read; position i pairs with byte i of the
        /// status flag entry on both load and save.
        /// </summary>
        private readonly List<IndividualCounterModel> m_counters;
        /// <summary>
        /// Script classification templates, tried in insertion order; the first regex that matches
        /// decides the counter type.
        /// </summary>
        private readonly List<CounterModelRuleMapping> m_ruleMappings = new List<CounterModelRuleMapping>();

        public ReadOnlyCollection<IndividualCounterModel> Counters
        {
            get
            {
                // Wraps the live list rather than copying it, so callers see later changes but
                // cannot add or remove items; a new wrapper is made on each read.
                return new ReadOnlyCollection<IndividualCounterModel>(m_counters);
            }
        }

        static CountersModel()
        {
            // The list ends up with the 32 keys 7696 to 7727 followed by the counter status key,
            // and its size is what ParseFlashEntries compares the matching entries against.
            RequiredFlashSettingIDs = new List<ushort>();

            //looping through extended keys only, cos 
            //we have to support old version
            for (ushort i = 7696; i < 7728; i++)
            {
                RequiredFlashSettingIDs.Add(i);
            }

            RequiredFlashSettingIDs.Add((ushort)Flash_Countlines.FKE_COUNTER_STATUS);
        }

        internal CountersModel()
        {
            m_counters = new List<IndividualCounterModel>();
            
            // Registration order matters: the single-operand and sequence templates are tried
            // before the summation template.
            m_ruleMappings.Add(new CounterModelRuleMapping() 
            { 
                RuleTemplate = BASIC_LINE_COUNTER_RULE_TEMPLATE, RuleType = AvailableCounterTypes.BASIC_LINE 
            });

            m_ruleMappings.Add(new CounterModelRuleMapping() 
            { 
                RuleTemplate = BASIC_EXTERNAL_COUNTER_RULE_TEMPLATE, RuleType = AvailableCounterTypes.BASIC_EXTERNAL 
            });

            m_ruleMappings.Add(new CounterModelRuleMapping() 
            { 
                RuleTemplate = SEQ_COUNTER_RULE_TEMPLATE, RuleType = AvailableCounterTypes.SEQUENTIAL
            });

            m_ruleMappings.Add(new CounterModelRuleMapping() 
            { 
                RuleTemplate = ALT_COUNTER_RULE_TEMPLATE, RuleType = AvailableCounterTypes.ALTERNATIVE
            });

            m_ruleMappings.Add(new CounterModelRuleMapping() 
            { 
                RuleTemplate = SUMMATION_COUNTER_RULE_TEMPLATE, RuleType = AvailableCounterTypes.SUMMATION
            });
        }

        internal void Reset()
        {
            // Only empties the counter list; the rule mappings built in the constructor are kept.
            m_counters.Clear();
        }

        internal bool ValidateAllCounters()
        {
            // Disabled counters are skipped; returns false at the first enabled counter whose
            // script fails CheckScriptModel, and true for an empty list.
            foreach (var counter in Counters)
            {
                if(counter.CounterType != AvailableCounterTypes.DISABLED)
                {
                    if(!counter.CounterScript.CheckScriptModel())
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        internal int GetNumberOfFreeCounters()
        {
            // Counts DISABLED entries; this and GetNumberOfCountersInUse always add up to
            // Counters.Count.
            int counter = 0;

            foreach(var counterModel in Counters)
            {
                if(counterModel.CounterType == AvailableCounterTypes.DISABLED)
                {
                    counter++;
                }
            }

            return counter;
        }

        internal int GetNumberOfCountersInUse()
        {
            int counter = 0;

            foreach (var counterModel in Counters)
            {
                if (counterModel.CounterType != AvailableCounterTypes.DISABLED)
                {
                    counter++;
                }
            }

            return counter;
        }

        internal IndividualCounterModel GetFreeDisabledCounter()
        {
            // Returns the first disabled counter in list order, or null when every slot is in use.
            foreach (var counter in m_counters)
            {
                if (counter.CounterType == AvailableCounterTypes.DISABLED)
                {
                    return counter;
                }
            }
            return null;
        }

        internal int GetTotalPersistantOperators()
        {
            int counter = 0;

            // Sums over every counter, disabled ones included; ParseFlashEntries compares this
            // total with 64.
            foreach(var c in Counters)
            {
                counter += c.CounterScript.TotalPersistantStateOperatorCount();
            }

            return counter;
        }

        internal void CompactCounterList()
        {
#region loop
            // Repeats until no enabled counter sits below a disabled one. Each pass finds the
            // first disabled slot and the first enabled slot after it, then moves that enabled
            // counter up one place. Example with types [A, D, D, B]: pass one gives [A, D, B, D],
            // pass two gives [A, B, D, D], and pass three finds no enabled counter after index 2
            // and stops.
            bool done = false;
            while(!done)
            {
#region variables
                int indexOfFirstDisabled = -1;
                int indexOfNextNotDisabled = -1;
#endregion variables

#region find first disabled
                for(int j = 0; j < Counters.Count; j++  ) 
                {
                    var counter = Counters[j];
                    if (counter.CounterType == AvailableCounterTypes.DISABLED)
                    {
                        indexOfFirstDisabled = j;
                        break;
                    }
                }

                if(-1 == indexOfFirstDisabled)
                {
                    done = true;
                }
#endregion find first disabled 

#region find next not disabled
                if (!done)
                {
                    // The search starts at the first disabled slot, so every slot between it and
                    // the match is disabled and the counter just above the match is a disabled
                    // one.
                    for (int i = indexOfFirstDisabled; i < Counters.Count; i++)
                    {
                        var counter = Counters[i];
                        if (counter.CounterType != AvailableCounterTypes.DISABLED)
                        {
                            indexOfNextNotDisabled = i;
                            break;
                        }
                    }

                    if (-1 == indexOfNextNotDisabled)
                    {
                        done = true;
                    }
                }
#endregion find next not disabled

#region move 
                if (!done)
                {
                    // The swap exchanges data between the two list objects, so this slot now holds
                    // the disabled data from above; the next line marks it DISABLED explicitly.
                    MoveCounterUpOneInList(Counters[indexOfNextNotDisabled]);
                    Counters[indexOfNextNotDisabled].CounterType = AvailableCounterTypes.DISABLED;
                }
#endregion move 
            }
#endregion loop
        }

        /// <summary>
        /// Passes each counter in dep to ChangeAllOperandIndexes with a C operand at
        /// currentLocation and the target index newLocation.
        /// </summary>
        private void SwapCounterInDependancies(List<IndividualCounterModel> dep, ushort currentLocation, ushort newLocation)
        {
#region variables
            if (dep == null)
            {
                throw new ArgumentNullException("dep", MethodBase.GetCurrentMethod().Name + " dep can not be null");
            }
#endregion variables

#region check dep list for 0 and attempt to write the same register we're removing
            // An empty dependant list or an unchanged index needs no script changes, so both
            // return without touching anything.
            if (dep.Count == 0)
            {
                //removing an unused register
                return;
            }

            if (currentLocation == newLocation)
            {
                return;
            }
#endregion check dep list for 0 and attempt to write the same register we're removing

#region swap
            foreach(var countermodel in dep)
            {
                countermodel.CounterScript.ChangeAllOperandIndexes(new CounterScriptOperand() 
                {
                    OperandType = CounterScriptOperand.OP.C, 
                    OperandIndex = currentLocation
                }, 
                newLocation);
            }
#endregion swap
        }

        /// <summary>
        /// Exchanges two counters' data and renumbers every C reference to them, so scripts still
        /// point at the same logical counter after the move.
        /// </summary>
        private void SwapCounterIndexesInRules(IndividualCounterModel counter1, IndividualCounterModel counter2)
        {
#region variables
            if (counter1 == null)
            {
                throw new ArgumentNullException("register1", MethodBase.GetCurrentMethod().Name + " register1 can not be null");
            }

            if (counter2 == null)
            {
                throw new ArgumentNullException("register2", MethodBase.GetCurrentMethod().Name + " register2 can not be null");
            }

            // Swapping a counter with itself changes nothing.
            if(counter1.Equals(counter2))
            {
                return;
            }

            // Dependants are collected before any renumbering, because collecting later would find
            // scripts already pointing at the temporary indexes. GetDependantCounters skips the
            // counter itself, so the next two blocks add a counter whose own script refers to its
            // own C index.
            List<IndividualCounterModel> depC1 = GetDependantCounters(counter1, DepedancySearchType.C_TYPE_ONLY);
            List<IndividualCounterModel> depC2 = GetDependantCounters(counter2, DepedancySearchType.C_TYPE_ONLY);

            if (counter1.CounterType != AvailableCounterTypes.DISABLED)
            {
                if (counter1.CounterScript.ContainsOperand(new CounterScriptOperand() { OperandType = CounterScriptOperand.OP.C, OperandIndex = counter1.CounterIndex }))
                {
                    depC1.Add(counter1);
                }
            }

            if (counter2.CounterType != AvailableCounterTypes.DISABLED)
            {
                if (counter2.CounterScript.ContainsOperand(new CounterScriptOperand() { OperandType = CounterScriptOperand.OP.C, OperandIndex = counter2.CounterIndex }))
                {
                    depC2.Add(counter2);
                }
            }
#endregion variables

#region swap

            // Renames through the temporary indexes 65535 and 65534 so a script that refers to
            // both counters is not renamed twice. Example with indexes 3 and 4: C3 becomes C65535
            // and C4 becomes C65534, then C65535 becomes C4 and C65534 becomes C3. Renaming C3
            // straight to C4 would merge it with the existing C4, which the next step would then
            // turn back into C3.
            SwapCounterInDependancies(depC1, counter1.CounterIndex, 65535);
            SwapCounterInDependancies(depC2, counter2.CounterIndex, 65534);
            SwapCounterInDependancies(depC1, 65535, counter2.CounterIndex);
            SwapCounterInDependancies(depC2, 65534, counter1.CounterIndex);

            // Runs after the references are renumbered; flash IDs stay with their list slots, so
            // the swapped data is written under the other slot's key.
            IndividualCounterModel.SwapEntriesDataNotFlashID(counter1, counter2);
#endregion swap
        }

        internal void MoveCounterUpOneInList(IndividualCounterModel counter)
        {
#region variables
            if (counter == null)
            {
                throw new ArgumentNullException("counter", MethodBase.GetCurrentMethod().Name + " counter can not be null");
            }

            // The first counter has no slot above it, so it stays in place; this also keeps index
            // - 1 below from reaching -1.
            if (counter.Equals(Counters[0]))
            {
                return;
            }

            int index = -1;
            // Locates the counter with Equals rather than by reference.
            for(int i = 0; i < Counters.Count; i++)
            {
                if(Counters[i].Equals(counter))
                {
                    index = i;
                    break;
                }
            }
            if(index == -1)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " register not in main Registers list");
            }

            IndividualCounterModel counterAbove = Counters[index - 1];
#endregion variables 

#region move
            SwapCounterIndexesInRules(counter, counterAbove);
#endregion move
        }

        internal void MoveCounterDownOneInList(IndividualCounterModel counter)
        {
#region variables
            if (counter == null)
            {
                throw new ArgumentNullException("register", MethodBase.GetCurrentMethod().Name + " register can not be null");
            }

            // The last counter has nothing below it; returning here keeps index + 1 inside the
            // list.
            if (counter.Equals(Counters[Counters.Count - 1]))
            {
                return;
            }

            int index = -1;
            for (int i = 0; i < Counters.Count; i++)
            {
                if (Counters[i].Equals(counter))
                {
                    index = i;
                    break;
                }
            }
            if (index == -1)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " register not in main Registers list");
            }

            IndividualCounterModel counterBelow = Counters[index + 1];
#endregion variables 

#region move
            SwapCounterIndexesInRules(counter, counterBelow);
#endregion move
        }

        /// <summary>
        /// Finds counters whose scripts contain the given count line as an "L" operand built from
        /// its Index. BASIC_LINE and DISABLED counters are skipped, and each counter is listed at
        /// most once even when several of its stacks match.
        /// </summary>
        internal List<IndividualCounterModel> GetDependantCounters(IndividualCountLineModel countlineModel)
        {
#region variables
            if (countlineModel == null)
            {
                throw new ArgumentNullException("countlineModel", MethodBase.GetCurrentMethod().Name + " countlineModel can not be null");
            }
#endregion variables

#region find
            var counters = new List<IndividualCounterModel>();
            var searchParameter = new List<CounterScriptOperand>();

            searchParameter.Add(CounterScriptOperand.CreateOperandFromString("L" + countlineModel.Index) );

            foreach(var counter in Counters)
            {
                if(counter.CounterType == AvailableCounterTypes.BASIC_LINE || counter.CounterType == AvailableCounterTypes.DISABLED)
                {
                    continue;
                }

                var stacks = counter.CounterScript.GetAllStacks();

                foreach (var stack in stacks)
                {
                    foreach (var search in searchParameter)
                    {
                        if (stack.ContainsOperand(search) && !counters.Contains(counter))
                        {
                            counters.Add(counter);
                        }
                    }
                }

            }
#endregion find
            return counters;
        }

        /// <summary>
        /// Finds other enabled counters whose stacks contain an operand from the search set.
        /// C_TYPE_ONLY searches only for counterModel's C index. ALL also adds every operand of
        /// counterModel's own stacks when it is BASIC_LINE or BASIC_EXTERNAL, so two basic counters
        /// on the same line are dependants of each other. A disabled counterModel yields an empty
        /// list.
        /// </summary>
        internal List<IndividualCounterModel> GetDependantCounters(IndividualCounterModel counterModel, DepedancySearchType searchType)
        {
#region variables
            if (counterModel == null)
            {
                throw new ArgumentNullException("counterModel", MethodBase.GetCurrentMethod().Name + " counterModel can not be null");
            }
            var counters = new List<IndividualCounterModel>();
            if (counterModel.CounterType == AvailableCounterTypes.DISABLED)
            {
                return counters;
            }
            
            var stacks = counterModel.CounterScript.GetAllStacks();
            var searchParameter = new List<CounterScriptOperand>();
            
            if(DepedancySearchType.ALL == searchType)
            {
                if (counterModel.CounterType == AvailableCounterTypes.BASIC_LINE || counterModel.CounterType == AvailableCounterTypes.BASIC_EXTERNAL)
                {
                    foreach (var stack in stacks)
                    {
                        searchParameter.AddRange(stack.GetAllOperands());
                    }
                }

                searchParameter.Add(new CounterScriptOperand() 
                { OperandType = CounterScriptOperand.OP.C, OperandIndex = counterModel.CounterIndex });
            }
            else if(DepedancySearchType.C_TYPE_ONLY == searchType)
            {
                searchParameter.Add(new CounterScriptOperand() 
                { OperandType = CounterScriptOperand.OP.C, OperandIndex = counterModel.CounterIndex });
            }
#endregion variables

#region find 
            foreach (var counter in Counters)
            {
                // The counter itself is never reported; SwapCounterIndexesInRules adds
                // self-references separately.
                if(counter.Equals(counterModel))
                {
                    continue;
                }

                if (counter.CounterType == AvailableCounterTypes.DISABLED)
                {
                    continue;
                }

                var findStacks = counter.CounterScript.GetAllStacks();
                foreach (var stack in findStacks)
                {
                    foreach (var search in searchParameter)
                    {
                        if (stack.ContainsOperand(search) && !counters.Contains(counter))
                        {
                            counters.Add(counter);
                        }
                    }
                }
            }
#endregion find 
            return counters;
        }

        /// <summary>
        /// Rebuilds the counter list from flash entries. The list is cleared before the version
        /// check, so a build not newer than CANIOSupportMinBuildVersion leaves it empty.
        /// </summary>
        internal void ParseFlashEntries(IList<BlackfinFlashEntry> entries, string buildVersion)
        {
#region variables
            if (entries == null)
            {
                throw new ArgumentNullException("entries", "Entries can not be null");
            }

            m_counters.Clear();
#endregion variables

            if (BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
#region getting required flash entries or error
                // Pairs every entry with every required ID and counts each pair whose KeyID
                // matches. That count must equal the number of required IDs, or the load throws
                // before any counter is built.
                var requiredFlash =
                    from entry in entries
                    from required in RequiredFlashSettingIDs
                    select new { entry, required };

                var configEntries = from x in requiredFlash
                                    where
                                        x.entry.KeyID == x.required
                                    select x.entry;

                if (configEntries.Count() != RequiredFlashSettingIDs.Count)
                {
                    throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name +
                                                        " error matching required flash settings");
                }
#endregion getting required flash entries or error

#region find and populate 
                // Rule keys are read from FKE_COUNTER_RULE00 up to FKE_COUNTER_RULE31, so list
                // order follows key order; a key with no entry adds no counter.
                for (ushort i = (ushort)Flash_Countlines.FKE_COUNTER_RULE00; i <= (ushort)Flash_Countlines.FKE_COUNTER_RULE31; i++)
                {
                    var counterEntry = FlashEntryHelpers.FindFlashEntry(entries, i);
                    if (counterEntry != null)
                    {
                        var counter = ParseNewIndividualEntry(counterEntry);
                        if (counter != null)
                        {
                            m_counters.Add(counter);
                        }
                    }
                }
#endregion find and populate 

                // Byte i of the status entry is applied to counter i, after all counters exist.
                var counterFlags = FlashEntryHelpers.getByteList(FlashEntryHelpers.FindFlashEntry(entries, (ushort)Flash_Countlines.FKE_COUNTER_STATUS));
#region enable after loading
                for (ushort i = 0; i < counterFlags.Count; i++)
                {
                    // Bit value 2 sets the relay output and bit value 1 keeps the counter enabled.
                    // A byte of 3 gives an enabled counter with relay, 2 gives a DISABLED counter
                    // whose relay flag is still true, and 0 gives a disabled counter without
                    // relay. These are the bits CreateFlashEntries writes.
                    if ((counterFlags[i] & 2) == 2)
                    {
                        m_counters[i].RelayOutputEnabled = true;
                    }
                    else
                    {
                        m_counters[i].RelayOutputEnabled = false;
                    }

                    if ((counterFlags[i] & 1) != 1)
                    {
                        m_counters[i].CounterType = AvailableCounterTypes.DISABLED;
                    }
                }
#endregion enable after loading

                // Checked after the flags are applied, over every loaded counter.
                if (GetTotalPersistantOperators() > 64)
                {
                    throw new InvalidScriptStackException(MethodBase.GetCurrentMethod().Name +
                                                          " Can not have more than 64 operators system wide");
                }
            }
        }

        /// <summary>
        /// Builds one counter from a rule entry whose text is "name|script".
        /// </summary>
        private IndividualCounterModel ParseNewIndividualEntry(BlackfinFlashEntry entry)
        {
#region variables
            if (entry == null)
            {
                throw new ArgumentNullException("entry", "CounterModel.ParseNewIndividualEntry Entry can not be null");
            }

            if (entry.Data == null)
            {
                throw new NullReferenceException("CounterModel.ParseNewIndividualEntry entry.Data can not be null");
            }

            string counterConfigString = FlashEntryHelpers.getString(entry);
            // A blank rule string marks an unused slot; it becomes a DISABLED counter that keeps
            // the entry's key.
            if (string.IsNullOrEmpty(counterConfigString) || string.IsNullOrWhiteSpace(counterConfigString))
            {
                return new IndividualCounterModel(entry.KeyID) { CounterType = AvailableCounterTypes.DISABLED, RelayOutputEnabled = false };
            }
#endregion variables

#region parse
            // Splits at the first '|', so the name never contains '|' while the script may; text
            // without any '|' throws.
            int index = counterConfigString.IndexOf('|');
            if (-1 == index)
            {
                throw new Exception("Can not find register name section");
            }
            
            string registerName = counterConfigString.Substring(0, index);
            string scriptString = counterConfigString.Substring(index + 1);

            var newCounter = new IndividualCounterModel(entry.KeyID);

            try
            {
                newCounter.CounterName = registerName;
                newCounter.CounterScript.ResetScriptModel();
                newCounter.CounterScript.ParseCounterScript(scriptString);

                bool foundMapping = false;
                foreach (var mapping in m_ruleMappings)
                {
                    // Matches the string regenerated from the parsed script, not the raw text,
                    // against each template in registration order. Example: "L1,L2,T,G,*;" fails
                    // the two single-operand templates and matches the sequential one.
                    if (Regex.IsMatch(newCounter.CounterScript.CreateCounterScriptString(), mapping.RuleTemplate))
                    {
                        newCounter.CounterType = mapping.RuleType;
                        foundMapping = true;
                        break;
                    }
                }

                // A parsed script that fits no template is CUSTOM.
                if (!foundMapping)
                {
                    newCounter.CounterType = AvailableCounterTypes.CUSTOM;
                }
            }
            catch (InvalidScriptStackException)
            {
                // A script that throws InvalidScriptStackException is still loaded as CUSTOM and
                // keeps its name; other exceptions propagate to the caller.
                newCounter.CounterType = AvailableCounterTypes.CUSTOM;
            }
            return newCounter;
#endregion parse
        }

        /// <summary>
        /// Writes one string entry per counter, under that counter's flash ID and in list order,
        /// then one status entry. Returns an empty list for builds not newer than
        /// CANIOSupportMinBuildVersion.
        /// </summary>
        internal List<BlackfinFlashEntry> CreateFlashEntries(string buildVersion)
        {
            var FlashEntries = new List<BlackfinFlashEntry>();
            if (BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
            { 
                // One status byte per list position across 32 slots; positions with no enabled
                // counter stay 0.
                var finalFlagSection = new byte[32] ;

                int currentCounter = 0;

                foreach(var registerModel in Counters)
                {
                #region generate 
#region generate string config part
                    var stringPart = string.Empty;
                    if(registerModel.CounterType != AvailableCounterTypes.DISABLED)
                    {
                        // A disabled counter, or one with a blank name or no script, writes an
                        // empty string, which ParseNewIndividualEntry reads back as DISABLED.
                        if(!string.IsNullOrEmpty(registerModel.CounterName) && !string.IsNullOrWhiteSpace(registerModel.CounterName) && registerModel.CounterScript != null)
                        {
                            stringPart = registerModel.CounterName + "|" + registerModel.CounterScript.CreateCounterScriptString();
                        }
                    }
#endregion generate string config part  

#region generate config byte flag part
                    if(registerModel.CounterType != AvailableCounterTypes.DISABLED)
                    {
                        // Enabled writes 1 and relay adds 2, so an enabled counter with relay
                        // writes 3; disabled counters leave 0 even when RelayOutputEnabled is set.
                        finalFlagSection[currentCounter] = 1;

                        if (registerModel.RelayOutputEnabled)
                        {
                            finalFlagSection[currentCounter] |= 2;
                        }
                    }
#endregion generate config byte flag part

                    var counterFlash = FlashEntryCreation.CreateStringFlashEntry(registerModel.CounterFlashID, stringPart);
                    FlashEntries.Add(counterFlash);
                    currentCounter++;
#endregion generate
                }

#region flags flash
                var flagFlash = FlashEntryCreation.CreateByteArrayFlashEntry((ushort)Flash_Countlines.FKE_COUNTER_STATUS, finalFlagSection);
                FlashEntries.Add(flagFlash);
#endregion flags flash
            }

            return FlashEntries;
        }

        

        /// <summary>
        /// Selects which operands GetDependantCounters searches other counters for.
        /// </summary>
        internal enum DepedancySearchType
        {
            ALL,
            C_TYPE_ONLY
        }

        /// <summary>
        /// Pairs a regex template with the counter type it assigns.
        /// </summary>
        private class CounterModelRuleMapping
        {
            public string RuleTemplate
            {
                get;
                set;
            }

            public AvailableCounterTypes RuleType
            {
                get;
                set;
            }
        }
    }
}
