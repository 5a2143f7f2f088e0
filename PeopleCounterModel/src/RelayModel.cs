using System;
using System.Collections.Generic;
using System.Linq;
using DorlaTia.BlackfinCore;
using System.IO;
using PeopleCounterSetupTool.Validators;

namespace PeopleCounterModel {
    /// <summary>
    /// Holds relay outputs and the counters that drive them, and converts both to and from flash
    /// entries in two layouts chosen by build revision.
    /// </summary>
    class RelayModel {
        //Relay defaults
        const ushort DEFAULT_HEARTBEAT_PERIOD = 300;
        const short MIN_HEARTBEAT_PERIOD = 10;
        const short MAX_HEARTBEAT_PERIOD = 600;
        const ushort DEFAULT_HEARTBEAT_PULSEWIDTH = 400;
        const short MIN_HEARTBEAT_PULSEWIDTH = 10;
        const short MAX_HEARTBEAT_PULSEWIDTH = 1000;
        const ushort DEFAULT_LINE_PULSEWIDTH = 30;

        //Flash blocks that need to be read for the new CANIO revision of firmware
        static readonly List<ushort> RequiredNewFlashSettingIDs;

        //Flash blocks that need to be read for the older version of CANIO/Relay firmware
        static readonly List<ushort> RequiredOldFlashSettingIDs;

        internal RelayModel()
        {
            RelaySettings = new List<RelaySettingsModel>();
            RelayCounters = new List<RelayCounterModel>();
        }

        internal void Reset()
        {
            RelaySettings.Clear();
            RelayCounters.Clear();
        }


        internal List<RelaySettingsModel> RelaySettings { get; set; } //List of relay and settings (configurable)
        internal List<RelayCounterModel> RelayCounters { get; set; } //List of counters which reference a pulsewidth and relay. //(configurable)


        /// <summary>
        /// Parses the relevant Flash entries from the list given, into
        /// usuable  Relay settings and readings.
        /// </summary>
        /// <param name="entries">The Flash entries to pull the settings from</param>
        /// <param name="buildVersion">The firmware build version of the device.</param>
        /// <param name="lines">Count line mappings for setting the relay outputs of individual lines</param>
        /// <param name="relayPresent">Or CANIO</param>
        internal void ParseFlashSettings(IList<BlackfinFlashEntry> entries, string buildVersion, IList<IndividualCountLineModel> lines, IList<IndividualCounterModel> counters, bool relayPresent)
        {
            RelaySettings.Clear();
            RelayCounters.Clear();

            // Builds at or above CANIOSupportMinBuildVersion use one packed entry per relay; older
            // builds spread each of two relays over four entries.
            if (BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                //Copy over the user settings for building up counter configs
                for (int i = 0; i < counters.Count; i++)
                {
                    if (counters[i].CounterType != AvailableCounterTypes.DISABLED)
                    {
                        // Counters must exist before ExtractRelaySettings runs, because it assigns
                        // OnRelay and PulseWidth to matching counters by Index.
                        var rc = new RelayCounterModel(counters[i]);
                        rc.Index = counters[i].CounterIndex;
                        rc.Name = counters[i].CounterName;
                        rc.Enabled = counters[i].RelayOutputEnabled;
                        // Default width and no relay until a relay entry lists this counter;
                        // counters no relay entry names keep these values.
                        rc.PulseWidth = DEFAULT_LINE_PULSEWIDTH;
                        rc.OnRelay = null;
                        RelayCounters.Add(rc);
                    }
                }
                if (relayPresent)
                {
                    //This is a relay module, so read the settings for the two relays.
                    var r0 = new RelaySettingsModel();
                    var r1 = new RelaySettingsModel();
                    RelaySettings.Add(r0);
                    RelaySettings.Add(r1);

                    r0.RelayIndex = new AvailableRelay() { OnCANIO = false, RelayID = 0 };
                    // FindFlashEntry's result is dereferenced directly, so entries 11280 and 11281
                    // must be present when relayPresent is true.
                    BlackfinFlashEntry entry = FlashEntryHelpers.FindFlashEntry(entries, (ushort)Flash_Relay.FKE_RELAY_RELAY0);
                    ExtractRelaySettings(entry, r0);
                    r0.RelayFlashID = entry.KeyID;

                    r1.RelayIndex = new AvailableRelay() { OnCANIO = false, RelayID = 1 };
                    entry = FlashEntryHelpers.FindFlashEntry(entries, (ushort)Flash_Relay.FKE_RELAY_RELAY1);
                    ExtractRelaySettings(entry, r1);
                    r1.RelayFlashID = entry.KeyID;
                }

                //Find the correct relay settings flash entries
                byte state = FlashEntryHelpers.getByte(FlashEntryHelpers.FindFlashEntry(entries, (ushort)Flash_CANIO.FKE_CANIO_ID));
                if (state != 0)
                {
                    //We have some CANIO modules, locate the flash settings for each and find out how
                    //many channels are active            
                    List<byte> states = FlashEntryHelpers.getByteList(FlashEntryHelpers.FindFlashEntry(entries, (ushort)Flash_CANIO.FKE_CANIO_CONFIG));
                    int stateIntex = 0;
                    const ushort IndividialChannelBaseKeyID = (ushort)Flash_Relay.FKE_CANIO_RELAY0;
                    // Ten channel keys 11282 to 11291; states must hold at least ten bytes, one
                    // per key in the same order, or indexing throws.
                    for (ushort key = IndividialChannelBaseKeyID; key <= (ushort)Flash_Relay.FKE_CANIO_RELAY9; key++)
                    {
                        // Channels whose state lacks the output-enabled flag get no
                        // RelaySettingsModel at all, so they are neither shown nor written back.
                        if ((states[stateIntex] & CANIOChannelModel.CHANNEL_FLAG_OUTPUT_ENABLED) == CANIOChannelModel.CHANNEL_FLAG_OUTPUT_ENABLED) //Highest bit
                        {
                            //Flash entry has the state of this relay
                            BlackfinFlashEntry cs = FlashEntryHelpers.FindFlashEntry(entries, key);
                            var rs = new RelaySettingsModel();
                            // RelayID is the offset from the base key, e.g. key 11285 gives
                            // channel 3.
                            rs.RelayIndex = new AvailableRelay() { OnCANIO = true, RelayID = (ushort)(key - IndividialChannelBaseKeyID) };
                            ExtractRelaySettings(cs, rs);
                            // Overrides the enabled bit read from the entry, since the channel
                            // state flag is what decides whether the relay is listed.
                            rs.Enabled = true; //This is the only time we know if the relay actually exists in the user setup.
                            rs.RelayFlashID = key;
                            RelaySettings.Add(rs);
                        }
                        stateIntex++;
                    }                    
                }
            } else
            {
                //Old revision of software, so must handle:
                //      Only two relays (internal)
                //      No per-line pulsewidths or relay outputs
                if (relayPresent)
                {
                    //This is a relay module, so read the settings for the two relays.

                    var r0 = new RelaySettingsModel();
                    var r1 = new RelaySettingsModel();
                    RelaySettings.Add(r0);
                    RelaySettings.Add(r1);

                    r0.RelayIndex = new AvailableRelay() { OnCANIO = false, RelayID = 0 };
                    BlackfinFlashEntry entry = FlashEntryHelpers.FindFlashEntry(entries, 11264);
                    r0.Polarity = FlashEntryHelpers.getByte(entry) > 0;
                    entry = FlashEntryHelpers.FindFlashEntry(entries, 11267);
                    r0.HeartbeatPulseWidth = FlashEntryHelpers.getUShort(entry);
                    // The top bit of the stored pulse width is the heartbeat-enabled flag, e.g.
                    // 0x8190 means enabled with a width of 0x190 (400).
                    r0.HeartbeatEnabled = (r0.HeartbeatPulseWidth & 0x8000) == 0x8000;
                    r0.HeartbeatPulseWidth &= 0x7FFF;
                    entry = FlashEntryHelpers.FindFlashEntry(entries, 11266);
                    r0.HeartbeatPeriod = FlashEntryHelpers.getUShort(entry);

                    r1.RelayIndex = new AvailableRelay() { OnCANIO = false, RelayID = 1 };
                    entry = FlashEntryHelpers.FindFlashEntry(entries, 11268);
                    r1.Polarity = FlashEntryHelpers.getByte(entry) > 0;
                    entry = FlashEntryHelpers.FindFlashEntry(entries, 11271);
                    r1.HeartbeatPulseWidth = FlashEntryHelpers.getUShort(entry);
                    r1.HeartbeatEnabled = (r1.HeartbeatPulseWidth & 0x8000) == 0x8000;
                    r1.HeartbeatPulseWidth &= 0x7FFF;
                    entry = FlashEntryHelpers.FindFlashEntry(entries, 11270);
                    r1.HeartbeatPeriod = FlashEntryHelpers.getUShort(entry);

                    //Store the line -> relay mapping 1 = relay 0, 2 = relay 1
                    BlackfinFlashEntry flashEntry = FlashEntryHelpers.FindFlashEntry(entries, 11265);
                    // One short per line; indexed by the line's position in number order, so the
                    // list must be at least as long as lines.
                    var lineRelayMapping = FlashEntryHelpers.getShortList(flashEntry);

                    //Store the line pulsewidth
                    flashEntry = FlashEntryHelpers.FindFlashEntry(entries, 11269);
                    var pulseWidthLineMapping = FlashEntryHelpers.getShortList(flashEntry);

                    //Sort lines by their number.
                    var orderedLines = lines.OrderBy(l => l.Number);

                    //Build up counter mappings
                    for (ushort i = 0; i < orderedLines.Count(); i++)
                    {
                        var l = orderedLines.ElementAt(i);
                        if (l.Enabled)
                        {
                            var rc = new RelayCounterModel(null);
                            rc.Enabled = l.RelayOutputEnabled;
                            rc.Index = i;
                            rc.Name = l.Name;
                            // A zero in the mapping array sends the line to r1 and takes its width
                            // from 11269; any other value means r0 with the value itself as the
                            // width.
                            if (lineRelayMapping[i] == 0)//Line mapped to relay 1
                            {
                                rc.OnRelay = r1.RelayIndex; // mapped to relay 1
                                if (pulseWidthLineMapping[i] == 0)
                                {
                                    // A stored width of zero reads as the default line pulse
                                    // width, 30.
                                    rc.PulseWidth = DEFAULT_LINE_PULSEWIDTH;
                                }
                                else
                                {
                                    rc.PulseWidth = (ushort)pulseWidthLineMapping[i];
                                }
                            }
                            else //Line mapped to relay 2
                            {
                                rc.OnRelay = r0.RelayIndex; //Map to relay 2
                                rc.PulseWidth = (ushort)lineRelayMapping[i];
                            }
                            RelayCounters.Add(rc);
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// Extracts the Relay settings from the given flash buffer and stores them in the model.
        /// </summary>
        /// <param name="entry">The entry containing the settings</param>
        /// <param name="model">The model to store them in.</param>
        private void ExtractRelaySettings(BlackfinFlashEntry entry, RelaySettingsModel model)
        {
            // Layout: flags word, then heartbeat period and width, then (counter index, pulse
            // width) pairs to the end of the data, all little-endian ushorts.
            using (MemoryStream buff = new MemoryStream(entry.Data))
            {
                BinaryReader r = new BinaryReader(buff);
                ushort flags = r.ReadUInt16();
                model.Enabled = false;
                model.Polarity = false;
                model.HeartbeatEnabled = false;
                // Bit 0 is enabled, bit 1 polarity, bit 2 heartbeat; only the exact values listed
                // below set the other two, so stray higher bits leave them false.
                model.Enabled = (flags & 0x1) == 0x1;
                if (model.Enabled)
                {
                    if (flags == 3)
                    {
                        model.Polarity = true;
                    }
                    else if (flags == 5)
                    {
                        model.HeartbeatEnabled = true;
                    }
                    else if (flags == 7)
                    {
                        model.Polarity = true;
                        model.HeartbeatEnabled = true;
                    }
                }
                else
                {
                    if (flags == 2)
                    {
                        model.Polarity = true;
                    }
                    else if (flags == 4)
                    {
                        model.HeartbeatEnabled = true;
                    }
                    else if (flags == 6)
                    {
                        model.Polarity = true;
                        model.HeartbeatEnabled = true;
                    }
                    // A disabled entry carries only the flags word, so heartbeat values fall back
                    // to defaults and no counter pairs are read.
                    model.HeartbeatPeriod = DEFAULT_HEARTBEAT_PERIOD;
                    model.HeartbeatPulseWidth = DEFAULT_HEARTBEAT_PULSEWIDTH;
                    return;
                }
                model.HeartbeatPeriod = r.ReadUInt16();
                model.HeartbeatPulseWidth = r.ReadUInt16();
                while (r.BaseStream.Position < r.BaseStream.Length)
                {
                    ushort counterIndex = r.ReadUInt16();
                    ushort pulseWidth = r.ReadUInt16();
                    // Only the first counter with a matching Index is moved onto this relay; pairs
                    // naming no known counter are skipped.
                    foreach (RelayCounterModel counter in RelayCounters)
                    {
                        if (counter.Index == counterIndex)
                        {
                            counter.OnRelay = model.RelayIndex;
                            counter.PulseWidth = pulseWidth;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates Flash entries from all the configured relay settings
        /// </summary>
        /// <returns></returns>
        internal List<BlackfinFlashEntry> CreateFlashEntries(string buildVersion, List<IndividualCountLineModel> lines)
        {

            var flashEntries = new List<BlackfinFlashEntry>();
            if (BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                //New single counter per platform support version of firmware.
                foreach (RelaySettingsModel rs in RelaySettings)
                {
                    var rsettingsEntry = new BlackfinFlashEntry();
                    rsettingsEntry.KeyID = rs.RelayFlashID;
                    // Sized for the flags word, heartbeat period and width plus 64 two-byte
                    // entries; KeySize below records only the bytes actually written.
                    rsettingsEntry.Data = new byte[134]; //64 lines * 2 + 6 = 134
                    using (MemoryStream ms = new MemoryStream(rsettingsEntry.Data))
                    {
                        BinaryWriter w = new BinaryWriter(ms);
                        // Same bit encoding ExtractRelaySettings decodes: 1 enabled, 2 polarity, 4
                        // heartbeat.
                        ushort state = 0;
                        if (rs.Enabled)
                        {
                            state = 1;
                            if (rs.Polarity && !rs.HeartbeatEnabled)
                            {
                                state = 3;

                            }
                            else if (rs.Polarity && rs.HeartbeatEnabled)
                            {
                                state = 7;
                            }
                            else if (!rs.Polarity && rs.HeartbeatEnabled)
                            {
                                state = 5;
                            }
                        }
                        else
                        {
                            state = 0;
                            if (rs.Polarity && !rs.HeartbeatEnabled)
                            {
                                state = 2;
                            }
                            else if (rs.Polarity && rs.HeartbeatEnabled)
                            {
                                state = 6;
                            }
                            else if (!rs.Polarity && rs.HeartbeatEnabled)
                            {
                                state = 4;
                            }
                        }
                        w.Write(state);
                        // A disabled relay writes just the flags word, matching the early return
                        // in ExtractRelaySettings.
                        if (rs.Enabled)
                        {
                            w.Write(rs.HeartbeatPeriod);
                            w.Write(rs.HeartbeatPulseWidth);
                            foreach (RelayCounterModel rc in RelayCounters)
                            {
                                // Each counter is written as an (index, pulse width) pair, the
                                // reverse of the pairs ExtractRelaySettings reads.
                                if (rc.OnRelay == rs.RelayIndex)
                                {
                                    w.Write(rc.Index);
                                    w.Write(rc.PulseWidth);
                                }
                            }
                        }
                        
                        rsettingsEntry.KeySize = (ushort)ms.Position;
                    }
                    flashEntries.Add(rsettingsEntry);
                }
            } else
            {
                //Older build version - two relays internal only, relay outputs can't be configured per-line. Must be built into the relay settings structure.

                //Order all counters by index.
                var orderedCounters = RelayCounters.OrderBy(c => c.Index);
                foreach (RelaySettingsModel rs in RelaySettings)
                {                
                    //Only create if they are relevant to the build version
                    if (rs.RelayIndex.OnCANIO == false && rs.RelayIndex.RelayID <= 1)
                    {
                        var polEntry = new BlackfinFlashEntry();
                        polEntry.Data = new byte[1];
                        using (MemoryStream buff = new MemoryStream(polEntry.Data))
                        {
                            BinaryWriter w = new BinaryWriter(buff);
                            w.Write(((rs.Polarity) ? (byte)1 : (byte)0));
                            polEntry.KeySize = (ushort)buff.Position;
                        }
                        flashEntries.Add(polEntry);

                        var hbPeriodEntry = new BlackfinFlashEntry();
                        hbPeriodEntry.Data = new byte[2];
                        using (MemoryStream buff = new MemoryStream(hbPeriodEntry.Data))
                        {
                            BinaryWriter w = new BinaryWriter(buff);
                            w.Write(rs.HeartbeatPeriod);
                            hbPeriodEntry.KeySize = (ushort)buff.Position;
                        }
                        flashEntries.Add(hbPeriodEntry);

                        var hbPulseEntry = new BlackfinFlashEntry();
                        hbPulseEntry.Data = new byte[2];
                        using (MemoryStream buff = new MemoryStream(hbPulseEntry.Data))
                        {
                            BinaryWriter w = new BinaryWriter(buff);
                            ushort ps;
                            if (rs.HeartbeatEnabled)
                            {
                                // Sets or clears the heartbeat flag in the top bit of the written value.
                                ps = (ushort)(rs.HeartbeatPulseWidth | 0x8000);
                            }
                            else
                            {
                                ps = (ushort)(rs.HeartbeatPulseWidth & 0x7FFF);
                            }
                            w.Write(ps);
                            hbPulseEntry.KeySize = (ushort)buff.Position;
                        }
                        flashEntries.Add(hbPulseEntry);

                        //Relay -> Line mapping of the pulse width of each line.
                        var mappingEntry = new BlackfinFlashEntry();
                        // Eight lines at two bytes each; more than eight lines would overrun this
                        // fixed buffer.
                        mappingEntry.Data = new byte[16]; //8 lines * 2 bytes per line
                        using (MemoryStream buff = new MemoryStream(mappingEntry.Data))
                        {
                            BinaryWriter w = new BinaryWriter(buff);
                            ushort curCounter = 0;
                            foreach (IndividualCountLineModel l in lines) 
                            {
                                if (!l.Enabled)
                                {
                                    // Disabled lines write a zero slot but do not use up a
                                    // counter, matching the enabled-only counters built on read.
                                    w.Write((ushort)0);
                                    continue;
                                }
                                // Throws if there are more enabled lines than counters.
                                var c = orderedCounters.ElementAt(curCounter);
                                if (rs.RelayIndex ==  c.OnRelay)
                                {
                                    w.Write(c.PulseWidth);
                                    // The relay whose mapping owns the counter pushes its enabled
                                    // state back onto the line model.
                                    l.RelayOutputEnabled = c.Enabled;
                                }
                                else
                                {
                                    w.Write((ushort)0);
                                }
                                curCounter++;

                            }
                            mappingEntry.KeySize = (ushort)buff.Position;
                        }
                        flashEntries.Add(mappingEntry);

                        //Update the flash IDs to match the correct relay
                        if (rs.RelayIndex.RelayID == 0)
                        {
                            //Relay 1
                            polEntry.KeyID = 11264;
                            hbPeriodEntry.KeyID = 11266;
                            hbPulseEntry.KeyID = 11267;
                            mappingEntry.KeyID = 11265;
                        }
                        else
                        {
                            //Relay 2
                            polEntry.KeyID = 11268;
                            hbPeriodEntry.KeyID = 11270;
                            hbPulseEntry.KeyID = 11271;
                            mappingEntry.KeyID = 11269;
                        }
                    }
                }            
            }
            return flashEntries;
        }

        /// <summary>
        /// Two-byte buffer but KeySize 0, so the entry carries no payload.
        /// </summary>
        internal DorlaTia.BlackfinCore.BlackfinFlashEntry CreateDefaultFlashSetting(ushort flashID)
        {
            var entry = new BlackfinFlashEntry();
            entry.KeyID = flashID;
            entry.Data = new byte[2];
            entry.KeySize = 0;
            return entry;
        }

        /// <summary>
        /// Creates the static definition of the flash entries which are required to be read before reporting 
        /// settings up to the UI
        /// </summary>
        static RelayModel()
        {
            RequiredNewFlashSettingIDs = new List<ushort>();
            RequiredNewFlashSettingIDs.Add(11280); //RELAY0
            RequiredNewFlashSettingIDs.Add(11281); //RELAY1
            RequiredNewFlashSettingIDs.Add(11282);
            RequiredNewFlashSettingIDs.Add(11283);
            RequiredNewFlashSettingIDs.Add(11284);
            RequiredNewFlashSettingIDs.Add(11285);
            RequiredNewFlashSettingIDs.Add(11286);
            RequiredNewFlashSettingIDs.Add(11287);
            RequiredNewFlashSettingIDs.Add(11288);
            RequiredNewFlashSettingIDs.Add(11289);
            RequiredNewFlashSettingIDs.Add(11290);
            RequiredNewFlashSettingIDs.Add(11291);
            RequiredNewFlashSettingIDs.Add(6150); //Request the time from the device.
            RequiredNewFlashSettingIDs.Add(6153);
            RequiredNewFlashSettingIDs.Add(6151);
            RequiredNewFlashSettingIDs.Add(6148);
            RequiredNewFlashSettingIDs.Add(5122);
            RequiredNewFlashSettingIDs.Add(7176);
            RequiredNewFlashSettingIDs.Add(6149);
            RequiredNewFlashSettingIDs.Add(6150);
            RequiredNewFlashSettingIDs.Add(14337); //Relay states
            RequiredNewFlashSettingIDs.Add(14336); //Relay states
            // 65535 ends the request list; 6150 appears twice in both lists.
            RequiredNewFlashSettingIDs.Add(65535); //End of the list        

            RequiredOldFlashSettingIDs = new List<ushort>();
            RequiredOldFlashSettingIDs.Add(11265); //old mapping
            RequiredOldFlashSettingIDs.Add(11266);
            RequiredOldFlashSettingIDs.Add(11267);
            RequiredOldFlashSettingIDs.Add(11264);
            // Both lists ask for the four keys of each of the two old relays.
            RequiredOldFlashSettingIDs.Add(11269);  //new
            RequiredOldFlashSettingIDs.Add(11270);  //new
            RequiredOldFlashSettingIDs.Add(11271);  //new
            RequiredOldFlashSettingIDs.Add(11268);  //new
            RequiredOldFlashSettingIDs.Add(7168); //Load sensor enabled flag
            RequiredOldFlashSettingIDs.Add(7169); //Load sensor update period
            RequiredOldFlashSettingIDs.Add(7170); //Load sensor time to active
            RequiredOldFlashSettingIDs.Add(7171); //Load sensor active threashold
            RequiredOldFlashSettingIDs.Add(7172); //Load sensor active scale
            RequiredOldFlashSettingIDs.Add(7173); //Load sensor calibration entry 1
            RequiredOldFlashSettingIDs.Add(7174); //Load sensor calibration entry 2
            RequiredOldFlashSettingIDs.Add(7175); //Load sensor calibration entry 3
            RequiredOldFlashSettingIDs.Add(6150); //Request the time from the device.
            RequiredOldFlashSettingIDs.Add(6153);
            RequiredOldFlashSettingIDs.Add(6151);
            RequiredOldFlashSettingIDs.Add(6148);
            RequiredOldFlashSettingIDs.Add(5122);
            RequiredOldFlashSettingIDs.Add(7176);
            RequiredOldFlashSettingIDs.Add(6149);
            RequiredOldFlashSettingIDs.Add(6150);
            RequiredOldFlashSettingIDs.Add(65535); //End of the list        
        }

        /// <summary>
        /// Returns the Flash IDs which must be loaded to set the relay settings correctly.
        /// </summary>
        /// <param name="buildVersion">Current firmware build version</param>
        /// <returns></returns>
        internal List<ushort> GetRelayFlashEntries(string buildVersion)
        {
            // Picks the request list that fits the layout ParseFlashSettings will use for the same
            // build version.
            if (BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                return RequiredNewFlashSettingIDs;
            } else
            {
                return RequiredOldFlashSettingIDs;
            }
        }

        internal ushort ValidateHeartbeatPulseWidth(ushort pw)
        {
            // Values outside 10 to 1000 are replaced by 400 rather than clamped.
            if (pw >= MIN_HEARTBEAT_PULSEWIDTH && pw <= MAX_HEARTBEAT_PULSEWIDTH) {
                return pw;
            }
            return DEFAULT_HEARTBEAT_PULSEWIDTH;
        }

        internal ushort ValidateHeartbeatPeriod(ushort p)
        {
            // Values outside 10 to 600 are replaced by 300 rather than clamped.
            if (p >= MIN_HEARTBEAT_PERIOD && p <= MAX_HEARTBEAT_PERIOD) {
                return p;
            }
            return DEFAULT_HEARTBEAT_PERIOD;
        }
    }
}
