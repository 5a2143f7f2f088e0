/*
 * Builds groups of virtual Blackfin units from the connected device's topology and prepares
 * flash-entry updates that move the relay master role to a chosen unit.
 * CreateVirtualBlackfinGroups walks the topology tree recursively through ExtractGroups, starting
 * a new group at each further master node, then checks that every unit ended up in a group.
 * SetRelayMasterAllUnits and SetRelayMasterCurrentGroup drop CANIO modules and pass the remaining
 * units to SetRelayMasterHelper. That helper counts the current masters and fills the caller's
 * master and node update objects with entries chosen by each unit's build. The model also keeps
 * the current group, raises group and path-map events, and refreshes registered view models on
 * demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorlaTia.BlackfinCore;
using System.IO;
using System.Windows;
using System.Net.NetworkInformation;
using PeopleCounterSetupTool.Validators;
using PeopleCounterSetupTool.ViewModels;
using System.Reflection;

namespace PeopleCounterModel
{
    /// <summary>
    /// Holds the engine, connected device, groups and view model registry as shared state. Methods
    /// that depend on a group, such as HandleDefaultIDStatus and SetRelayMasterCurrentGroup, read
    /// CurrentVirtualBlackfinGroup, so a group must be made current before they run.
    /// </summary>
    class PeopleCounterModelMain
    {
        /// <summary>
        /// Carries no message or data of its own; only its type tells it apart from other
        /// exceptions.
        /// </summary>
        public class BlackfinVersionException : Exception { public BlackfinVersionException() : base() { } }

        /// <summary>
        /// Master keys for builds not newer than CANIOSupportMinBuildVersion, written in decimal.
        /// Several equal the hex keys in the older branch of CreateDefaultNodeEntries: 7168 to 7175
        /// are 0x1c00 to 0x1c07, and 11264 to 11271 are 0x2c00 to 0x2c07. CreateMasterEntries
        /// writes them zeroed and GetMasterFlashEntries reads them back.
        /// </summary>
        static readonly List<ushort> m_oldMasterFlashIDs = new List<ushort>
        {
            7168,
            7169,
            7170,
            7171,
            7172,
            7173,
            7174,
            7175,
            11265,
            11266,
            11267,
            11264,
            11269,
            11270,
            11271,
            11268,
            6153,
            6151,
            7177,
            7176,
            14
        };

        /// <summary>
        /// Master keys for builds newer than CANIOSupportMinBuildVersion. The ranges 0x1c10–0x1c1f,
        /// 0x1d00–0x1d0f, 0x1e10–0x1e2f and 0x2c10–0x2c1b are the ranges CreateDefaultNodeEntries
        /// resets on nodes of that build. 0x1c08 and 0xe appear only in this list.
        /// </summary>
        static readonly List<ushort> m_newMasterFlashIDs = new List<ushort>
        {
            (ushort) 0x1c10,
            (ushort) 0x1c11,
            (ushort) 0x1c12,
            (ushort) 0x1c13,
            (ushort) 0x1c14,
            (ushort) 0x1c15,
            (ushort) 0x1c16,
            (ushort) 0x1c17,
            (ushort) 0x1c18,
            (ushort) 0x1c19,
            (ushort) 0x1c1a,
            (ushort) 0x1c1b,
            (ushort) 0x1c1c,
            (ushort) 0x1c1d,
            (ushort) 0x1c1e,
            (ushort) 0x1c1f,
            (ushort) 0x1D00,
            (ushort) 0x1D01,
            (ushort) 0x1D02,
            (ushort) 0x1D03,
            (ushort) 0x1D04,
            (ushort) 0x1D05,
            (ushort) 0x1D06,
            (ushort) 0x1D07,
            (ushort) 0x1D08,
            (ushort) 0x1D09,
            (ushort) 0x1D0a,
            (ushort) 0x1D0b,
            (ushort) 0x1D0c,
            (ushort) 0x1D0d,
            (ushort) 0x1D0e,
            (ushort) 0x1D0f,
            (ushort) 0x1E00,
            (ushort) 0x1E10,
            (ushort) 0x1E11,
            (ushort) 0x1E12,
            (ushort) 0x1E13,
            (ushort) 0x1E14,
            (ushort) 0x1E15,
            (ushort) 0x1E16,
            (ushort) 0x1E17,
            (ushort) 0x1E18,
            (ushort) 0x1E19,
            (ushort) 0x1E1a,
            (ushort) 0x1E1b,
            (ushort) 0x1E1c,
            (ushort) 0x1E1d,
            (ushort) 0x1E1e,
            (ushort) 0x1E1f,
            (ushort) 0x1E20,
            (ushort) 0x1E21,
            (ushort) 0x1E22,
            (ushort) 0x1E23,
            (ushort) 0x1E24,
            (ushort) 0x1E25,
            (ushort) 0x1E26,
            (ushort) 0x1E27,
            (ushort) 0x1E28,
            (ushort) 0x1E29,
            (ushort) 0x1E2a,
            (ushort) 0x1E2b,
            (ushort) 0x1E2c,
            (ushort) 0x1E2d,
            (ushort) 0x1E2e,
            (ushort) 0x1E2f,
            (ushort) 0x2c10,
            (ushort) 0x2c11,
            (ushort) 0x2c12,
            (ushort) 0x2C13,
            (ushort) 0x2C14,
            (ushort) 0x2C15,
            (ushort) 0x2C16,
            (ushort) 0x2C17,
            (ushort) 0x2C18,
            (ushort) 0x2C19,
            (ushort) 0x2C1a,
            (ushort) 0x2C1b,
            (ushort) 0x3800,
            (ushort) 0x3801,
            (ushort) 0x1807,
            (ushort) 0x1809,
            (ushort) 0x1C08,
            (ushort) 0xe
        };

        /// <summary>
        /// Handed out through ValidationFlashEntries; nothing else in this class reads them.
        /// </summary>
        static readonly List<ushort> m_validationIDs = new List<ushort>
        {
            (ushort) 0x1800,
            (ushort) 0x1801,
            (ushort) 0x1802,
            (ushort) 0x1805,
            (ushort) 0xFFFF,
        };

        /// <summary>
        /// Filled through AddViewModel and refreshed in registration order by UpdateViewModels.
        /// </summary>
        private readonly List<IViewModelBase> m_viewModels;

        /// <summary>
        /// Invoked by SetRelayMasterHelper before the streams of each master are switched off; when
        /// it is null the call is skipped.
        /// </summary>
        public Action SwitchOffStreams;
        public Action SwitchOnStreams;

        #region Properties
        internal BlackfinEngine Engine { get; private set; }
        public List<VirtualBlackfinGroup> AllVirtualBlackfinGroups { get; protected set; }

        private VirtualBlackfin m_currentVirtualBlackfin;
        public VirtualBlackfin CurrentVirtualBlackfin
        {
            get { return m_currentVirtualBlackfin; }
            set { m_currentVirtualBlackfin = value; }
        }
        public VirtualBlackfinGroup CurrentVirtualBlackfinGroup { get; protected set; }

        public Helpers.FileOperations FileOps { get; protected set; }

        /// <summary>
        /// Must be set before CreateVirtualBlackfinGroups or SetRelayMasterAllUnits runs. The first
        /// dereferences it without a check, and the second throws NullReferenceException when it is
        /// null.
        /// </summary>
        public BlackfinConnectionPoint ConnectedDevice { get; set; }
        #endregion

        /// <summary>
        /// Creates the empty group list, file helper, engine and view model registry.
        /// ConnectedDevice and the current group stay null until something sets them.
        /// </summary>
        public PeopleCounterModelMain()
        {
            AllVirtualBlackfinGroups = new List<VirtualBlackfinGroup>();
            FileOps = new Helpers.FileOperations();
            Engine = new BlackfinEngine();
            m_viewModels = new List<IViewModelBase>();
        }

        /// <summary>
        /// Returns the shared static list itself, not a copy, so a caller that changes it changes
        /// it for every later call.
        /// </summary>
        public List<ushort> ValidationFlashEntries() { return m_validationIDs; }

        #region Events
        public event Action PathMapUpdated;
        public event Action GroupAssignmentRemoved;
        public event Action GroupAssignmentMade;
        #endregion

        /// <summary>
        /// Raises GroupAssignmentMade only when the reference actually changes, so reselecting the
        /// same group, or passing null twice, fires nothing.
        /// </summary>
        public void SetCurrentActiveVirtualBlackfinGroup(VirtualBlackfinGroup vbfg)
        {
            if (CurrentVirtualBlackfinGroup != vbfg)
            {
                CurrentVirtualBlackfinGroup = vbfg;
                if (null != GroupAssignmentMade)
                    GroupAssignmentMade();
            }
        }

        /// <summary>
        /// Rebuilds all groups from scratch, and listeners get GroupAssignmentRemoved before the
        /// current group and unit are cleared. Returns false when any group lacks a master, when no
        /// group exists, or when the unit count across the groups differs from the device's
        /// VirtualBlackfins count.
        /// </summary>
        public bool CreateVirtualBlackfinGroups()
        {
            if (null != GroupAssignmentRemoved)
                GroupAssignmentRemoved();

            CurrentVirtualBlackfinGroup = null;
            CurrentVirtualBlackfin = null;
            AllVirtualBlackfinGroups.Clear();

            // The topology root becomes the first unit of the first group. Further masters found
            // below it start groups of their own, which ExtractGroups appends while it walks.
            var topology = ConnectedDevice.Topology;

            var newGroup = new VirtualBlackfinGroup();

            ExtractGroups(topology, newGroup);

            // The root group is appended after the walk, so it follows any groups ExtractGroups
            // already added; the sort below restores order by master CanID.
            AllVirtualBlackfinGroups.Add(newGroup);

            // Cleanup runs on every group before the checks below, so those checks see the cleaned
            // groups.
            foreach (var group in AllVirtualBlackfinGroups)
                group.CleanupToolAndCANIOEntries();

            // validate results
            if (AllVirtualBlackfinGroups.Any(vbg => vbg.Master == null)) return false;
            // The sort reads Master.CanID, which is why groups without a master are rejected just
            // before it. Example: groups whose masters have CanID 5 and 2 end up with the group of
            // 2 first.
            AllVirtualBlackfinGroups.Sort((x,y) => x.Master.CanID.CompareTo(y.Master.CanID));

            foreach (var group in AllVirtualBlackfinGroups)
                group.PrintDebugInfo();

            if (AllVirtualBlackfinGroups.Count == 0) return false;
            // Each unit should sit in exactly one group, so a unit the walk missed or added twice
            // makes the sums differ and the method returns false.
            if (AllVirtualBlackfinGroups.Sum(o => o.GetAllVirtualBlackfinCountWithToolsAndCANIO()) != ConnectedDevice.VirtualBlackfins.Count) return false;

            return true;
        }
        
        /// <summary>
        /// Depth-first walk: the node's unit joins the given group, then each child with a unit is
        /// walked into the same group. The exception is a master child found while the group
        /// already has a master; it seeds a new group that is added to AllVirtualBlackfinGroups. A
        /// master child met while the group has no master yet stays in the current group.
        /// </summary>
        private void ExtractGroups(BlackfinTopologyNode topology, VirtualBlackfinGroup group)
        {
            // first add in the topology node
            group.AddVirtualBlackfin(topology.VBF);

            foreach (var list in topology.Children)
                foreach (var node in list)
                {
                    // A node without a unit is skipped together with its whole subtree, because
                    // recursion only happens for nodes that have a unit.
                    if (node.VBF == null) continue;

                    if (node.VBF.WorldPosition.Master)
                    {
                        if( group.Master == null )
                        {
                            ExtractGroups(node, group);
                        }
                        else
                        {
                            var otherGroup = new VirtualBlackfinGroup();
                            ExtractGroups(node, otherGroup);
                            AllVirtualBlackfinGroups.Add(otherGroup);
                        }
                    }
                    else
                        ExtractGroups(node, group);
                }
        }

        public enum SET_RELAY_MASTER_RESULT { PASS, FAIL_TOO_MANY_MASTERS }

        /// <summary>
        /// Works on every unit of the device except CANIO modules. Returns PASS whenever no
        /// exception is thrown, and the prepared updates are written into master and nodes.
        /// </summary>
        public SET_RELAY_MASTER_RESULT SetRelayMasterAllUnits(VirtualBlackfin newMaster, FlashEntriesUpdate master, List<FlashEntriesUpdate> nodes)
        {
            if (newMaster == null) throw new ArgumentNullException("SetRelayMasterAllUnits new master null");
            if (ConnectedDevice == null) throw new NullReferenceException("SetRelayMasterAllUnits Engine.Counter null");

            SetRelayMasterHelper(ConnectedDevice.VirtualBlackfins.Where(x => !BuildVersionValidator.IsCANIOModule(x)), newMaster, master, nodes);
            return SET_RELAY_MASTER_RESULT.PASS;
        }
        /// <summary>
        /// Same as SetRelayMasterAllUnits but limited to the current group.
        /// CurrentVirtualBlackfinGroup is dereferenced without a check, so a group must be selected
        /// first.
        /// </summary>
        public SET_RELAY_MASTER_RESULT SetRelayMasterCurrentGroup(VirtualBlackfin newMaster, FlashEntriesUpdate master, List<FlashEntriesUpdate> nodes)
        {
            if (newMaster == null) throw new ArgumentNullException("SetRelayMasterCurrentGroup new master null");
            if (Engine == null) throw new NullReferenceException("SetRelayMasterCurrentGroup Engine null");
            if (ConnectedDevice == null) throw new NullReferenceException("SetRelayMasterCurrentGroup Engine.Counter null");

            SetRelayMasterHelper(CurrentVirtualBlackfinGroup.AllVirtualBlackfins.Where(x => !BuildVersionValidator.IsCANIOModule(x)), newMaster, master, nodes);

            return SET_RELAY_MASTER_RESULT.PASS;
        }

        /// <summary>
        /// Treats units whose DetectFlag is 1 as current masters and picks one of three paths by
        /// their count. In every path each unit other than newMaster gets a reset node update
        /// appended to nodes and is marked non-master, while newMaster is marked master. nodes is
        /// only appended to, never cleared. The enumerable is iterated several times, so a lazy
        /// Where query is re-evaluated on each pass.
        /// </summary>
        protected void SetRelayMasterHelper(IEnumerable<VirtualBlackfin> virtualBlackfins, VirtualBlackfin newMaster, FlashEntriesUpdate master, List<FlashEntriesUpdate> nodes)
        {
            if (virtualBlackfins == null) throw new ArgumentNullException("SetRelayMasterHelper virtualBlackfins null");
            if (newMaster == null) throw new ArgumentNullException("SetRelayMasterHelper new master null");

            if (SwitchOffStreams != null)
                SwitchOffStreams();

            VirtualBlackfin oldMaster = null;
            byte masterCount = 0;

            // Streams are switched off on every detected master. When there are several masters,
            // oldMaster ends up as the last one found.
            foreach (var vbf in virtualBlackfins)
            {
                if (1 == vbf.FlashTable.DetectFlag.Value)
                {
                    oldMaster = vbf;

                    oldMaster.ToggleStream(Commands.DIAGNOSTICS, false);
                    oldMaster.ToggleStream(Commands.RETRACKER_TGT, false);
                    oldMaster.ToggleStream(Commands.PEOPLE_COUNTER, false);
                    masterCount++;
                }
            }

            // Several masters: newMaster's update holds only the flag and node list from
            // CreateMasterEntries, with no default keys. It is built when the loop reaches
            // newMaster's CanID, so if newMaster is not among the units, master stays unfilled.
            if (masterCount > 1)
            {
                foreach (var vbf in virtualBlackfins)
                {
                    if (vbf.CanID != newMaster.CanID)
                    {
                        nodes.Add(new FlashEntriesUpdate
                        {
                            VBF = vbf,
                            Entries = CreateDefaultNodeEntries(vbf, newMaster)
                        });

                        // Only the in-memory master flag changes here; the flash changes are just
                        // collected in master and nodes.
                        vbf.WorldPosition.Master = false;
                    }
                    else
                    {
                        vbf.WorldPosition.Master = true;

                        master.VBF = newMaster;

                        master.Entries = new List<BlackfinFlashEntry>();
                        master.Entries.AddRange(CreateMasterEntries(newMaster, virtualBlackfins.Where(x => x.CanID != newMaster.CanID).ToList(), false));
                    }
                }
            }
            else if (masterCount <= 0)
            {
                // No master yet: newMaster gets the zeroed default master keys followed by the
                // flag and node list, because defaultFlashIDs is true here.
                foreach (var vbf in virtualBlackfins)
                {
                    if (vbf.CanID != newMaster.CanID)
                    {
                        nodes.Add(new FlashEntriesUpdate
                        {
                            VBF = vbf,
                            Entries = CreateDefaultNodeEntries(vbf, newMaster)
                        });
                        vbf.WorldPosition.Master = false;
                    }
                    else
                    {
                        master.VBF = newMaster;
                        master.Entries = CreateMasterEntries(newMaster, virtualBlackfins.Where(x => x.CanID != newMaster.CanID).ToList(), true);

                        vbf.WorldPosition.Master = true;
                    }
                }
            }
            else
            {
                // Exactly one master exists. If it is a different unit, newMaster inherits the old
                // master's current values for the master keys of the old master's build, followed
                // by its own flag and node list. If the same unit stays master, master is not
                // filled at all and only the node resets and flags change.
                if (newMaster != oldMaster)
                {
                    master.VBF = newMaster;
                    master.Entries = new List<BlackfinFlashEntry>();
                    master.Entries.AddRange(GetMasterFlashEntries(oldMaster));
                    master.Entries.AddRange(CreateMasterEntries(newMaster,virtualBlackfins.Where(x => x.CanID != newMaster.CanID).ToList(), false));
                }

                foreach (var vbf in virtualBlackfins)
                {
                    if (vbf.CanID != newMaster.CanID)
                    {
                        nodes.Add(new FlashEntriesUpdate
                        {
                            VBF = vbf,
                            Entries = CreateDefaultNodeEntries(vbf, newMaster)
                        });

                        vbf.WorldPosition.Master = false;
                    }
                    else
                    {
                        vbf.WorldPosition.Master = true;
                    }
                }
            }
        }

        /// <summary>
        /// Builds flag key 0x1806 with value 1 and key 0x1805 listing each node's CanID, optionally
        /// preceded by zeroed default master keys. The build only decides which default list is
        /// used; the rest matches in both branches. As a side effect, each node's CanID is appended
        /// to vbf.Slaves.
        /// </summary>
        private List<BlackfinFlashEntry> CreateMasterEntries(VirtualBlackfin vbf, List<VirtualBlackfin> nodes, bool defaultFlashIDs)
        {
            var master = new List<BlackfinFlashEntry>();

            if (BuildVersionValidator.BuildRevisionGreaterThan(vbf.Build, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                if (defaultFlashIDs)
                {
                    foreach (var ID in m_newMasterFlashIDs)
                        master.Add(new BlackfinFlashEntry() { KeyID = ID, KeySize = 0, Data = new byte[2] });
                }

                // The master gets 1 in key 0x1806, whereas CreateDefaultNodeEntries writes 2 there
                // for nodes.
                master.Add(new BlackfinFlashEntry() { KeyID = (ushort)0x1806, Data = new byte[1] { 1 }, KeySize = 1 });

                BlackfinFlashEntry masterListEntry = new BlackfinFlashEntry();
                masterListEntry.KeyID = (ushort)0x1805;
                // The buffer holds one byte per node, and KeySize is then taken from the stream
                // position, which is the number of bytes the writer actually wrote.
                masterListEntry.Data = new byte[nodes.Count];
                MemoryStream maseterList = new MemoryStream(masterListEntry.Data);
                using (BinaryWriter mlw = new BinaryWriter(maseterList))
                {
                    foreach (var node in nodes)
                    {
                        mlw.Write(node.CanID);
                        vbf.Slaves.Add(node.CanID);
                    }
                    // Position is read inside the using block, before the writer and the stream
                    // are disposed.
                    masterListEntry.KeySize = (ushort)maseterList.Position;
                }

                master.Add(masterListEntry);
            }
            else
            {
                // Same layout as the branch above, using the older default key list.
                if (defaultFlashIDs)
                {
                    foreach (ushort ID in m_oldMasterFlashIDs)
                        master.Add(new BlackfinFlashEntry() { KeyID = ID, KeySize = 0, Data = new byte[2] });
                }
                master.Add(new BlackfinFlashEntry() { KeyID = (ushort)0x1806, Data = new byte[1] { 1 }, KeySize = 1 });

                BlackfinFlashEntry nodeListEntry = new BlackfinFlashEntry();
                nodeListEntry.KeyID = (ushort)0x1805;
                nodeListEntry.Data = new byte[nodes.Count];
                MemoryStream nodeList = new MemoryStream(nodeListEntry.Data);
                using (BinaryWriter nlw = new BinaryWriter(nodeList))
                {
                    foreach (var node in nodes)
                    {
                        nlw.Write(node.CanID);
                        vbf.Slaves.Add(node.CanID);
                    }
                    nodeListEntry.KeySize = (ushort)nodeList.Position;
                }

                master.Add(nodeListEntry);
            }

            return master;
        }

        /// <summary>
        /// Reads the current entries from the old master's flash table for every key in the list
        /// that matches its build, in list order, so the new master receives the old values.
        /// </summary>
        private List<BlackfinFlashEntry> GetMasterFlashEntries(VirtualBlackfin vbf)
        {
            var masterFlashEntries = new List<BlackfinFlashEntry>();
            if (BuildVersionValidator.BuildRevisionGreaterThan(vbf.Build, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                foreach (var id in m_newMasterFlashIDs)
                    masterFlashEntries.Add(vbf.FlashTable.FlashEntries.FindFlashEntry(id));
            }
            else
            {
                foreach (var id in m_oldMasterFlashIDs)
                    masterFlashEntries.Add(vbf.FlashTable.FlashEntries.FindFlashEntry(id));
            }

            return masterFlashEntries;
        }

        /// <summary>
        /// Resets a node: 0x1806 gets 2 and 0x1805 an empty list, then the keys for its build are
        /// zeroed or emptied. Newer builds get 16 shorts at 0x1c10–0x1c1f, 32 empty strings at
        /// 0x1e10–0x1e2f, 16 empty strings at 0x1d00–0x1d0f, a 32-byte array at 0x1e00, 12 shorts
        /// at 0x2c10–0x2c1b, then 0x3801, 0x3800, 0x1809 and 0x1807.
        /// </summary>
        private List<BlackfinFlashEntry> CreateDefaultNodeEntries(VirtualBlackfin vbf, VirtualBlackfin master)
        {
            var nodeFlashEntries = new List<BlackfinFlashEntry>();

            if (BuildVersionValidator.BuildRevisionGreaterThan(vbf.Build, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                nodeFlashEntries.Add(FlashEntryCreation.CreateByteFlashEntry((ushort)0x1806, (byte)2));
                nodeFlashEntries.Add(FlashEntryCreation.CreateByteArrayFlashEntry((ushort)0x1805, new byte[0]));
                for (UInt16 i = 0x1c10; i <= 0x1c1f; ++i)
                    nodeFlashEntries.Add(FlashEntryCreation.CreateShortFlashEntry(i, 0));

                for (UInt16 i = 0x1e10; i <= 0x1e2f; ++i)
                {
                    var tfe = new BlackfinFlashEntry();
                    tfe.KeyID = i;
                    tfe.setString(string.Empty);

                    nodeFlashEntries.Add(tfe);
                }

                for (UInt16 i = 0x1d00; i <= 0x1d0f; ++i)
                {
                    var tfe = new BlackfinFlashEntry();
                    tfe.KeyID = i;
                    tfe.setString(string.Empty);

                    nodeFlashEntries.Add(tfe);
                }

                nodeFlashEntries.Add(FlashEntryCreation.CreateByteArrayFlashEntry((ushort)0x1e00, new byte[32]));
                // 0x2c10 and 0x2c11 plus the loop over 0x2c12–0x2c1b give 12 zeroed shorts in all.
                nodeFlashEntries.Add(FlashEntryCreation.CreateShortFlashEntry(0x2c10, 0));
                nodeFlashEntries.Add(FlashEntryCreation.CreateShortFlashEntry(0x2c11, 0));
                for (UInt16 i = 0x2c12; i <= 0x2c1b; ++i)
                    nodeFlashEntries.Add(FlashEntryCreation.CreateShortFlashEntry(i, 0));

                nodeFlashEntries.Add(FlashEntryCreation.CreateByteArrayFlashEntry((ushort)0x3801, new byte[10]));
                nodeFlashEntries.Add(FlashEntryCreation.CreateByteFlashEntry((ushort)0x3800, (byte)0));
                nodeFlashEntries.Add(FlashEntryCreation.CreateShortFlashEntry((ushort)0x1809, 0));
                nodeFlashEntries.Add(FlashEntryCreation.CreateByteFlashEntry((ushort)0x1807, 0));
            }
            else
            {
                nodeFlashEntries.Add(FlashEntryCreation.CreateByteFlashEntry((ushort)0x1806, (byte)2));
                nodeFlashEntries.Add(FlashEntryCreation.CreateByteArrayFlashEntry((ushort)0x1805, new byte[0]));

                // Older builds zero 0x1c00 to 0x1c07; the exclusive upper bound gives 8 entries.
                for (UInt16 i = 0x1c00; i < 0x1c08; ++i)
                    nodeFlashEntries.Add(FlashEntryCreation.CreateShortFlashEntry(i, 0));

                // 0x2c00 to 0x2c07 follow in a non-sequential order, with 8-element short arrays
                // at 0x2c01 and 0x2c05.
                nodeFlashEntries.Add(FlashEntryCreation.CreateByteFlashEntry((ushort)0x2c00, (byte)0));
                nodeFlashEntries.Add(FlashEntryCreation.CreateShortFlashEntry((ushort)0x2c03, (short)0));
                nodeFlashEntries.Add(FlashEntryCreation.CreateShortFlashEntry((ushort)0x2c02, (short)0));
                nodeFlashEntries.Add(FlashEntryCreation.CreateShortArrayFlashEntry((ushort)0x2c01, new short[8]));
                nodeFlashEntries.Add(FlashEntryCreation.CreateByteFlashEntry((ushort)0x2c04, (byte)0));
                nodeFlashEntries.Add(FlashEntryCreation.CreateShortFlashEntry((ushort)0x2c07, (short)0));
                nodeFlashEntries.Add(FlashEntryCreation.CreateShortFlashEntry((ushort)0x2c06, (short)0));
                nodeFlashEntries.Add(FlashEntryCreation.CreateShortArrayFlashEntry((ushort)0x2c05, new short[8]));

                nodeFlashEntries.Add(FlashEntryCreation.CreateShortFlashEntry((ushort)0x1809, (short)0));
                nodeFlashEntries.Add(FlashEntryCreation.CreateByteFlashEntry((ushort)0x1807, (byte)0));
                nodeFlashEntries.Add(FlashEntryCreation.CreateShortFlashEntry((ushort)0x1c09, (short)0));
            }

            return nodeFlashEntries;
        }
        
        #region Viewmodel interactions

#region Event triggered
        /// <summary>
        /// Raises PathMapUpdated only when there is a current group whose master has PathMaps set;
        /// in every other case it returns silently.
        /// </summary>
        public void UpdatePathMapModel()
        {
            if (null != CurrentVirtualBlackfinGroup)
            {
                if (CurrentVirtualBlackfinGroup.Master != null)
                {
                    var master = CurrentVirtualBlackfinGroup.Master;
                    if (null == master.WorldPosition.PathMaps) return;

                    if (null != PathMapUpdated)
                        PathMapUpdated();
                }
            }
        }
#endregion

#region Periodic refresh
        /// <summary>
        /// Null is rejected with ArgumentNullException. Duplicates are allowed, so a view model
        /// added twice is refreshed twice, and each RemoveViewModel call takes out one occurrence.
        /// </summary>
        internal void AddViewModel(IViewModelBase vm)
        {
            if (null == vm) throw new ArgumentNullException("vm", System.Reflection.MethodBase.GetCurrentMethod().Name + " vm can not be null");
            m_viewModels.Add(vm);
        }

        internal void RemoveViewModel(IViewModelBase vm)
        {
            if (null == vm) throw new ArgumentNullException("vm", System.Reflection.MethodBase.GetCurrentMethod().Name + " vm can not be null");
            m_viewModels.Remove(vm);
        }
#endregion

        /// <summary>
        /// Calls RefreshViewModel on each registered view model. A view model that adds or removes
        /// itself during the refresh would change the list while it is enumerated, and List
        /// enumeration throws InvalidOperationException in that case.
        /// </summary>
        internal void UpdateViewModels()
        {
            foreach (var vm in m_viewModels)
                vm.RefreshViewModel();
        }
#endregion
        
        /// <summary>
        /// Acts only on masters of newer build whose board is not Relay. It rewrites key 0x1e00 as
        /// a 32-byte array with 1 for each enabled counter of the current group, and 0 for DISABLED
        /// counters and unused slots. Example: three counters with the second DISABLED give 1, 0, 1
        /// followed by 29 zeros.
        /// </summary>
        internal void HandleDefaultIDStatus(VirtualBlackfin vbf)
        {
            if (vbf.Board == "Relay") return;
            if (BuildVersionValidator.BuildRevisionGreaterThan(vbf.Build, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                if (vbf.WorldPosition.Master)
                {
                    var newList = new byte[32];
                    var numCounters = CurrentVirtualBlackfinGroup.Counters.Counters.Count;
                    for (int i = 0; i < numCounters; ++i)
                    {
                        if (CurrentVirtualBlackfinGroup.Counters.Counters[i].CounterType == AvailableCounterTypes.DISABLED)
                            newList[i] = 0;
                        else
                            newList[i] = 1;
                    }

                    var oldCounterSetup = vbf.FlashTable.FlashEntries.FindFlashEntry((ushort)0x1e00);
                    // The old entry is removed and the new one added, which replaces the 0x1e00
                    // value in the unit's flash table.
                    vbf.FlashTable.FlashEntries.Remove(oldCounterSetup);
                    
                    var newCounterSetup = FlashEntryCreation.CreateByteArrayFlashEntry((ushort)0x1e00, newList);
                    vbf.FlashTable.FlashEntries.Add(newCounterSetup);
                }
            }
        }
    }
}
