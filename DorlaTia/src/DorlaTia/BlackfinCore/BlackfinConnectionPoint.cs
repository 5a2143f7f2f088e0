/*
 * Manages this endpoint's link to a network of Blackfin units. It finds units by ping and
 * existence reports, keeps a list of VirtualBlackfin objects, picks its own bus address and routes
 * packets in both directions. Incoming packets enter through GotPacket. They are checked and
 * reassembled, then ProcessPackets either handles discovery, world-info, debug and heartbeat
 * commands itself or offers the packet to each unit. Outgoing packets from this class and from
 * every unit go through SendPacket to the packetiser. Discovery is driven by repeated ClockObject
 * calls: RediscoverUnits pauses the connection and disables all units, units that report back are
 * re-enabled, and after three quiet seconds ClockObject settles the address, drops silent units
 * and raises one connection event. Write methods that expect a reply block in WaitForPacket until
 * the receive path signals that command, so replies must be processed on a thread other than the
 * caller's.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Pritara.BlackfinAPI.Interfaces;
using DorbeFen;
using System.Collections.ObjectModel;
using System.Threading;

namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// PropertyChanged is raised for real properties and also for the names SortVirtualBlackfins
    /// and VirtualBlackfinUpdate, so listeners must match those strings.
    /// </summary>
    internal sealed class BlackfinConnectionPoint : INotifyPropertyChanged
    {
        #region delegates

        /// <summary>
        /// Raised by ClockObject when a rediscovery ends with no units added and none removed.
        /// </summary>
        public delegate void ConnectionResumed();

        /// <summary>
        /// Raised by ClockObject after a rediscovery that changed the unit set. newVbfs holds units
        /// appended since the round began; removedVbfs holds units that did not report back and
        /// were taken out of the list.
        /// </summary>
        public delegate void ConnectionReset(List<VirtualBlackfin> newVbfs, List<VirtualBlackfin> removedVbfs);

        /// <summary>
        /// Raised once, when the first discovery finishes, in place of Reset or Resumed.
        /// </summary>
        public delegate void ConnectionComplete();

        /// <summary>
        /// Raised by RediscoverUnits when it starts a round on a settled connection; a forced
        /// restart during a round does not raise it again.
        /// </summary>
        public delegate void ConnectionPaused();

        /// <summary>
        /// Raised for each HEARTBEAT packet, on whichever thread processes packets.
        /// </summary>
        public delegate void ColdfireHeartbeatReceivedHandler();

        /// <summary>
        /// Raised after a MAP_REQUEST world-info reply has been stored in the unit's world
        /// position.
        /// </summary>
        public delegate void PathMapReceivedHandler(VirtualBlackfin vbf, PathMapData d);

        #endregion

        #region events

        public event ConnectionComplete ConnectionCompleteEvent;

        public event ConnectionPaused ConnectionPausedEvent;

        public event ConnectionResumed ConnectionResumedEvent;

        public event ConnectionReset ConnectionResetEvent;

        public event PathMapReceivedHandler PathMapReceivedEvent;

        public event ColdfireHeartbeatReceivedHandler ColdfireHeartbeatReceivedEvent;

        #endregion

        /// <summary>
        /// Passed to WriteHeader for every packet here that writes its header explicitly.
        /// </summary>
        public const int PRODUCT_ID = 21;

        /// <summary>
        /// This endpoint's bus address; 0 means none is assigned yet, and existence reports and
        /// ping answers are suppressed until ClockObject assigns one.
        /// </summary>
        byte m_AddressID;

        VirtualBlackfin m_connectedUnit;

        /// <summary>
        /// Tick count of the last discovery activity. ClockObject waits until three seconds have
        /// passed since this.
        /// </summary>
        int m_discoveryStartTickCount;

        /// <summary>
        /// True from WritePing until discovery activity arrives, so discovery does not complete.
        /// </summary>
        bool m_pingOutstanding = true;

        /// <summary>
        /// Size of the unit list when a non-forced rediscovery began; units at or beyond this index
        /// are reported as new when the round ends.
        /// </summary>
        int m_discoveryStartVBFCount;

        /// <summary>
        /// Set by ClockObject when discovery finishes. Discovery counts as active while this is
        /// false or m_bConnectionPaused is true.
        /// </summary>
        bool m_bConnectionComplete;

        /// <summary>
        /// True while a rediscovery round runs on a connection that had already completed.
        /// </summary>
        bool m_bConnectionPaused;

        /// <summary>
        /// Number of nodes added to m_topology since WriteGetTopology started; WriteGetTopology
        /// compares it with the unit count.
        /// </summary>
        int m_toplogyCount;

        /// <summary>
        /// While true, AddNodeToTopology asks each newly added unit to send its own discovery
        /// request, so the walk spreads outward.
        /// </summary>
        bool m_bDiscoveringTopology;

        /// <summary>
        /// Default reply wait in milliseconds, also copied to each unit.
        /// </summary>
        int m_TimeOut;

        #region properties

        public int TimeOut
        {
            get
            {
                return m_TimeOut;
            }
            private set
            {
                m_TimeOut = value;
            }
        }

        public byte Address
        {
            get 
            { 
                return m_AddressID; 
            }
        }
        #endregion

        /// <summary>
        /// Takes the unit-list gate. The AutoResetEvent starts signalled, and WaitOne consumes the
        /// signal, so a second caller blocks until UnlockVBFs. The gate has no owning thread:
        /// calling LockVBFs twice without UnlockVBFs in between blocks forever, even on the same
        /// thread.
        /// </summary>
        public void LockVBFs()
        {
            m_vbfAutoReset.WaitOne();
            m_vbfAutoReset.Reset();
        }

        /// <summary>
        /// Releases the gate taken by LockVBFs; each LockVBFs must be matched by exactly one call
        /// to this.
        /// </summary>
        public void UnlockVBFs()
        {
            m_vbfAutoReset.Set();
        }

        #region public properties for wpf to hook in a parent class with propertychanged events

        public ObservableCollection<VirtualBlackfin> VirtualBlackfins
        {
            get
            {
                return m_VirtualBlackfins;
            }
            set
            {
                m_VirtualBlackfins = value;
                NotifyPropertyChanged("VirtualBlackfins");
            }
        }

        public VirtualBlackfin ConnectedUnit
        {
            get
            {
                return m_connectedUnit;
            }
            set
            {
                m_connectedUnit = value;
                NotifyPropertyChanged("ConnectedUnit");
            }
        }

        /// <summary>
        /// Counts units whose world position claims master and returns that unit only if exactly
        /// one does. With no claimant, or with two or more, it returns null.
        /// </summary>
        public VirtualBlackfin MasterUnit
        {
            get 
            {
                VirtualBlackfin masterUnit = null;
                int count = 0;

                lock (m_threadSync)
                {
                    foreach (VirtualBlackfin vbf in VirtualBlackfins)
                    {
                        if (vbf.WorldPosition.Master)
                        {
                            masterUnit = vbf;
                            count++;
                        }
                    }
                }

                if (count == 1)
                    return masterUnit;

                return null;
            }
        }

        /// <summary>
        /// MasterUnit raises no notification of its own, so call this after world positions change
        /// to make bindings read it again.
        /// </summary>
        public void MasterUnitUpdated()
        {
            NotifyPropertyChanged("MasterUnit");
        }

        #endregion

        /// <summary>
        /// Tree rebuilt by WriteGetTopology and filled by AddNodeToTopology as topology reports
        /// arrive.
        /// </summary>
        public BlackfinTopologyNode Topology
        {
            get
            {
                return m_topology;
            }
        }

        public IPacketiser Packetiser
        {
            get
            {
                return m_blackfinPacketiser;
            }
        }

        /// <summary>
        /// Random identity used to settle address conflicts with other units; the constructor
        /// replaces this initial value.
        /// </summary>
        ushort m_RandomID = 0x1234;

        /// <summary>
        /// Per-command events for WaitForPacket. An entry exists only once something has waited for
        /// that command, and ProcessPackets sets this event before the command's handler runs.
        /// </summary>
        Dictionary<byte, AutoResetEvent> m_packetReceived = new Dictionary<byte, AutoResetEvent>();

        /// <summary>
        /// Set by ProcessPackets after a command's handler has finished, so WaitForPacket returns
        /// only once the reply's effects are stored.
        /// </summary>
        Dictionary<byte, AutoResetEvent> m_packetProcessed = new Dictionary<byte, AutoResetEvent>();

        BlackfinTopologyNode m_topology = new BlackfinTopologyNode();

        readonly IPacketiser m_blackfinPacketiser;    //no default packetiser.

        readonly IPacketEndPoint m_parentEndPoint;    //bus connection, can pass as null

        ObservableCollection<VirtualBlackfin> m_VirtualBlackfins = new ObservableCollection<VirtualBlackfin>();

        /// <summary>
        /// Guards iteration of and changes to m_VirtualBlackfins across the threads that clock,
        /// receive and ping.
        /// </summary>
        object m_threadSync = new object();

        /// <summary>
        /// Gate behind LockVBFs/UnlockVBFs, taken around adds, removes and reorders of the unit
        /// list before m_threadSync is locked.
        /// </summary>
        AutoResetEvent m_vbfAutoReset = new AutoResetEvent(true);

        /// <summary>
        /// A packetiser is required; the parent end point may be null. Random.Next(short.MaxValue)
        /// yields 0 to 32766, so m_RandomID never has its top bit set.
        /// </summary>
        public BlackfinConnectionPoint(IPacketiser packetiser, IPacketEndPoint parentEndPoint)
        {
            if (packetiser == null)
            {
                throw new ArgumentNullException("No Packetiser given");
            }

            System.Random rand = new System.Random(Environment.TickCount);

            TimeOut = 10000;
            m_AddressID = 0;
            m_RandomID = (ushort)rand.Next(short.MaxValue);
            // The worker runs WritePing off the caller's thread, because WritePing can block for
            // up to ten seconds.
            pingWorker = new BackgroundWorker();
            pingWorker.DoWork += new DoWorkEventHandler(pingWorker_DoWork);
            m_blackfinPacketiser = packetiser;
            m_parentEndPoint = parentEndPoint;
        }

        #region public functions

        /// <summary>
        /// Applies the wait to this endpoint and to every current unit; units created later take it
        /// up in CreateVirtualBlackfin.
        /// </summary>
        public void SetTimeout(int val)
        {
            TimeOut = val;

            foreach (VirtualBlackfin vbf in VirtualBlackfins)
            {
                vbf.TimeOut = val;
            }
        }

        /// <summary>
        /// Only a CommsEndpoint packetiser can report shutdown; any other packetiser always reads
        /// as running.
        /// </summary>
        public Boolean IsShutdown()
        {
            if (m_blackfinPacketiser is CommsEndpoint)
            {
                return (m_blackfinPacketiser as CommsEndpoint).IsShutdown();
            }

            return false;
        }

        /// <summary>
        /// Detaches each unit's outgoing-packet handler and cleans the unit up, then disposes the
        /// ping worker. Removing a freshly built delegate works because delegates compare by target
        /// and method. Setting pingWorker to null stops RediscoverUnits from starting another ping.
        /// </summary>
        public void ShutdownDevice()
        {
            foreach (VirtualBlackfin vbf in m_VirtualBlackfins)
            {
                vbf.WriteDataEvent -= new BlackfinEventHandler<Packet>(Counter_WriteDataEvent);
                vbf.CleanupVirtualBlackfin();
            }

            if (pingWorker != null)
            {
                pingWorker.DoWork -= new DoWorkEventHandler(pingWorker_DoWork);

                pingWorker.Dispose();
                pingWorker = null;
            }

            // Only a DeviceMaster packetiser is told to shut down.
            if (m_blackfinPacketiser is DeviceMaster<Packet>)
            {
                (m_blackfinPacketiser as DeviceMaster<Packet>).ShutdownDevice();
            }
        }

        #endregion

        #region private functions

        BackgroundWorker pingWorker;

        void pingWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            WritePing();
        }

        /// <summary>
        /// CreateVirtualBlackfin wires every unit's WriteDataEvent here, so units send through the
        /// same packetiser and parent end point.
        /// </summary>
        void Counter_WriteDataEvent(object sender, BlackfinEventArgs<Packet> data)
        {
            SendPacket(data.m_Data);
        }

        void SendPacket(Packet pkt)
        {
            m_blackfinPacketiser.AddOutgoingPacket(pkt, m_parentEndPoint);
        }

        /// <summary>
        /// Matches both bus id and random id, which tells apart two units that claim the same id;
        /// returns null when none matches.
        /// </summary>
        internal VirtualBlackfin GetVirtualBlackfin(byte id, ushort randomId)
        {
            lock (m_threadSync)
            {
                foreach (VirtualBlackfin vbf in m_VirtualBlackfins)
                {
                    if ((vbf.CanID == id) && (vbf.RandomID == randomId))
                        return vbf;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first unit with this bus id, whatever its random id, or null if there is
        /// none.
        /// </summary>
        internal VirtualBlackfin GetVirtualBlackfin(byte id)
        {
            lock (m_threadSync)
            {
                foreach (VirtualBlackfin vbf in m_VirtualBlackfins)
                {
                    if (vbf.CanID == id)
                        return vbf;
                }
            }

            return null;
        }

        /// <summary>
        /// Meant to be called repeatedly. While discovery is active it waits for three quiet
        /// seconds and no outstanding ping, then settles the address, collects new and silent units
        /// and raises exactly one connection event. Once the connection is settled it just clocks
        /// every unit.
        /// </summary>
        public void ClockObject()
        {
            if (!m_bConnectionComplete || m_bConnectionPaused)
            {
                // RediscoverUnits and each ping refresh m_discoveryStartTickCount, so a round ends
                // only after three seconds with neither. The subtraction is unchecked, so it stays
                // correct when Environment.TickCount wraps.
                if (Environment.TickCount - m_discoveryStartTickCount <= 3000)
                    return;

                // While a ping is still outstanding, completion waits for it.
                if (m_pingOutstanding)
                    return;

                List<VirtualBlackfin> removedVbfs;
                List<VirtualBlackfin> missingVbfs;

                // An assigned address is kept unless some unit now holds it and that unit is not a
                // tool, or is a tool with a higher random id.
                bool keepAddress = m_AddressID > 0;

                // Candidate addresses count down from 126, stepping past every id a unit already
                // uses.
                byte startId = 126;

                lock (m_threadSync)
                {
                    bool idFree = false;

                    // Each pass moves startId down past collisions. Passes repeat until one finds
                    // no collision, because a unit later in the list can match the lowered value.
                    // Example: units 126 and 125 end at startId 124 in either order. When the
                    // current address is kept, the loop stops after one pass, since startId is
                    // then not used.
                    while (!idFree)
                    {
                        idFree = true;

                        foreach (VirtualBlackfin vbf in m_VirtualBlackfins)
                        {
                            if (vbf.CanID == startId)
                            {
                                startId--;
                                idFree = false;
                            }

                            // Example with our random id 0x5000: another tool on our address with
                            // 0x3000 lets us keep it; with 0x6000, or if that unit is not a tool,
                            // we move to startId.
                            if (keepAddress && (m_AddressID == vbf.CanID))
                            {
                                if ((vbf.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL) || (vbf.RandomID > m_RandomID))
                                    keepAddress = false;
                            }
                        }

                        if (keepAddress)
                            break;
                    }
                }

                // Units store this address as their parent id, so each one is updated when it
                // changes.
                if (!keepAddress)
                {
                    m_AddressID = startId;

                    lock (m_threadSync)
                    {
                        foreach (VirtualBlackfin vbf in m_VirtualBlackfins)
                        {
                            vbf.SetParentID(m_AddressID);
                        }
                    }
                }

                missingVbfs = new List<VirtualBlackfin>();
                removedVbfs = new List<VirtualBlackfin>();

                // Units appended since the round began are reported as new. They are collected by
                // index before the list is sorted by CanID.
                if (m_VirtualBlackfins.Count != m_discoveryStartVBFCount)
                {
                    for (int i = m_discoveryStartVBFCount; i < m_VirtualBlackfins.Count; i++)
                    {
                        missingVbfs.Add(m_VirtualBlackfins[i]);
                    }

                    SortVirtualBlackfins();
                }

                // Units not re-enabled by a report since RediscoverUnits disabled them are
                // dropped. i-- revisits the index that the removal shifted down.
                LockVBFs();

                lock (m_threadSync)
                {
                    for (int i = 0; i < m_VirtualBlackfins.Count; i++)
                    {
                        if (!m_VirtualBlackfins[i].Enabled)
                        {
                            removedVbfs.Add(m_VirtualBlackfins[i]);
                            m_VirtualBlackfins.RemoveAt(i);
                            i--;
                        }
                    }
                }

                UnlockVBFs();

                // Only the first completion raises ConnectionCompleteEvent; later rounds raise
                // Reset if units were added or removed, and Resumed otherwise.
                bool firstConnection = !m_bConnectionComplete;

                m_bConnectionComplete = true;
                m_bConnectionPaused = false;

                //force all vbfs ids to be sent back to master to priortise the topology
                WriteReportExistance(0);

                if (firstConnection)
                {
                    if (ConnectionCompleteEvent != null)
                        ConnectionCompleteEvent();

                    return;
                }

                if ((missingVbfs.Count > 0) || (removedVbfs.Count > 0))
                {
                    if (ConnectionResetEvent != null)
                        ConnectionResetEvent(missingVbfs, removedVbfs);

                    return;
                }

                if (ConnectionResumedEvent != null)
                    ConnectionResumedEvent();

                return;
            }

            // Settled connection: each unit gets its clock tick.
            lock (m_threadSync)
            {
                for (int i = 0; i < m_VirtualBlackfins.Count; i++)
                {
                    m_VirtualBlackfins[i].ClockObject();
                }
            }
        }

        /// <summary>
        /// Disabling marks every unit as unconfirmed; CreateVirtualBlackfin re-enables those that
        /// report, and ClockObject removes the rest.
        /// </summary>
        void EnableVirtualBlackfins(bool bState)
        {
            lock (m_threadSync)
            {
                foreach (VirtualBlackfin vbf in m_VirtualBlackfins)
                {
                    vbf.SetEnabled(bState);
                }
            }
        }

        /// <summary>
        /// Starts a discovery round. A request during an active round is ignored unless
        /// forceRestart is set. A forced restart keeps the original start count, so the new-unit
        /// list covers the whole round, and it does not raise ConnectionPausedEvent a second time.
        /// </summary>
        public void RediscoverUnits(bool forceRestart = false)
        {
            bool bRestart = false;

            lock (m_threadSync)
            {
                if (!m_bConnectionComplete || m_bConnectionPaused)
                {
                    //wait until we have finished
                    if (!forceRestart)
                        return;

                    bRestart = true;
                }

                // Resetting the tick count starts the three-second quiet window. Clearing
                // m_pingOutstanding lets the round end even when no new ping is sent.
                m_discoveryStartTickCount = System.Environment.TickCount;
                m_pingOutstanding = false;
                m_bConnectionPaused = true;

                if (!bRestart)
                    m_discoveryStartVBFCount = m_VirtualBlackfins.Count;
            }

            EnableVirtualBlackfins(false);

            if (!bRestart)
            {
                if (ConnectionPausedEvent != null)
                    ConnectionPausedEvent();
            }

            // If the worker is still busy with an earlier ping, no new ping is sent.
            if (pingWorker != null)
            {
                if (!pingWorker.IsBusy)
                    pingWorker.RunWorkerAsync();
            }
        }

        void SendConnectionWarningError(string message, DeviceMaster<Packet>.ConnectionErrorType type)
        {
            if (m_blackfinPacketiser is DeviceMaster<Packet>)
            {
                (m_blackfinPacketiser as DeviceMaster<Packet>).SendConnectionWarningError(message, type);
            }
        }

        /// <summary>
        /// Entry point for received packets. A bad CRC raises a warning through a DeviceMaster
        /// packetiser and drops the packet. The header is read before EncryptDecryptPacket(false)
        /// runs. Packets with MultiStatus 0, or from an unknown sender, go straight to
        /// ProcessPackets; others go to the sender's ReconstructPacket and are processed only when
        /// it returns a packet.
        /// </summary>
        public void GotPacket(Packet packet)
        {
            if (!packet.CheckCRC())
            {
                SendConnectionWarningError("Packet CRC check failed", DeviceMaster<Packet>.ConnectionErrorType.WARNING);
                return;
            }

            PacketHeader header = packet.GetHeaderIncoming();
            VirtualBlackfin vbf = GetVirtualBlackfin(header.From);

            packet.EncryptDecryptPacket(false);

            if ((header.MultiStatus == 0) || (vbf == null))
            {
                ProcessPackets(packet);
                return;
            }

            Packet reconstructed = vbf.ReconstructPacket(packet, header);

            if (reconstructed != null)
            {
                ProcessPackets(reconstructed);
            }
        }

        /// <summary>
        /// Requires the packetiser to be a DeviceMaster&lt;Packet&gt;; with any other type the cast
        /// yields null and the call throws NullReferenceException.
        /// </summary>
        public void ProcessPacketQueue()
        {
            (m_blackfinPacketiser as DeviceMaster<Packet>).ProcessPackets();
        }

        /// <summary>
        /// Handles discovery, world-info, debug and heartbeat commands here and offers every other
        /// command to the units. For a handled command it sets the received event before the
        /// handler and the processed event after it, the order WaitForPacket relies on. The packet
        /// is cleaned up at the end, so callers must not use it afterwards.
        /// </summary>
        void ProcessPackets(Packet packet)
        {
            bool bProcessPacket = true;
            PacketHeader header = packet.GetHeaderIncoming();
            Commands command = (Commands)header.Command;

            // A nested packet carries its real command in the first payload byte.
            if (command == Commands.NESTED_COMMAND)
            {
                command = (Commands)packet.ReadByte();
            }

            switch (command)
            {
                case Commands.PING:
                    {
                        if (m_packetReceived.ContainsKey((byte)Commands.PING))
                        {
                            m_packetReceived[(byte)Commands.PING].Set();
                        }

                        ReadPing(packet);
                    }
                    break;

                case Commands.DISCOVERY_REQUEST:
                    {
                        if (m_packetReceived.ContainsKey((byte)Commands.DISCOVERY_REQUEST))
                        {
                            m_packetReceived[(byte)Commands.DISCOVERY_REQUEST].Set();
                        }

                        ReadDiscoveryRequest(packet, header);
                    }
                    break;

                case Commands.WORLD_INFO:
                    {
                        if (m_packetReceived.ContainsKey((byte)Commands.WORLD_INFO))
                        {
                            m_packetReceived[(byte)Commands.WORLD_INFO].Set();
                        }

                        ReadWorldInfo(packet, header);
                    }
                    break;

                case Commands.REPORT_EXISTENCE:
                    {
                        if (m_packetReceived.ContainsKey((byte)Commands.REPORT_EXISTENCE))
                        {
                            m_packetReceived[(byte)Commands.REPORT_EXISTENCE].Set();
                        }

                        ReadReportExistance(packet);
                    }
                    break;

                case Commands.DEBUG:
                    {
                        // ReadDebug returns false for sub-commands it does not answer, which
                        // passes the packet on to the units.
                        bProcessPacket = ReadDebug(packet, header);
                    }
                    break;

                case Commands.HEARTBEAT:
                    {
                        if (ColdfireHeartbeatReceivedEvent != null)
                        {
                            ColdfireHeartbeatReceivedEvent();
                        }

                        break;
                    }

                case Commands.PONG:
                case Commands.LIST_DEVICES:
                default:
                    bProcessPacket = false;
                    break;
            }

            // Every unit sees the packet, not just the first that handles it. After a unit handles
            // it, the read pointer is rewound and the header read again, so the next unit starts
            // at the payload.
            if (!bProcessPacket)
            {
                //let the virtual blackfins handle the packet
                lock (m_threadSync)
                {
                    foreach (VirtualBlackfin virtualBlackfin in VirtualBlackfins)
                    {
                        bool handledPacket = virtualBlackfin.ProcessPacketFromID(header, packet);

                        if (handledPacket)
                        {
                            packet.ResetReadPtr();
                            packet.GetHeaderIncoming();
                        }
                    }
                }
            }
            else if (m_packetProcessed.ContainsKey((byte)command))
            {
                m_packetProcessed[(byte)command].Set();
            }

            packet.CleanupPacket();
            packet = null;
        }

        #region IO functions

        public void WriteBuildVersion(String Build, byte To)
        {
            Packet outPkt = new Packet();
            PacketHeader header = new PacketHeader();

            header.To = To; //dest
            header.From = m_AddressID;//source
            header.MultiStatus = 0;
            header.Priority = 1;
            header.Randomiser = 0;
            header.Local = 0;

            header.Command = (byte)Commands.LIST_DEVICES;

            byte subCommand = (byte)DebugSubCommands.BUILDVERSION; 

            outPkt.WriteHeader(header, PRODUCT_ID, true);

            outPkt.WriteByte(subCommand);

            String[] versions = Build.Split('.');
            ushort major_version = UInt16.Parse(versions[0]);
            byte minor_version = byte.Parse(versions[1]);
            ushort minor_minor_version = UInt16.Parse(versions[2]);
            ushort incremental_version = UInt16.Parse(versions[3]);
            

            outPkt.WriteShort(major_version);
            outPkt.WriteByte(minor_version);
            outPkt.WriteShort(minor_minor_version);
            outPkt.WriteShort(incremental_version);

            outPkt.WriteFooter();
            SendPacket(outPkt);
        }

        /// <summary>
        /// Answers a BUILDVERSION request of packet size 6 by sending the LASTBUILD setting back to
        /// the sender, and returns true. For other sizes or sub-commands it rewinds to just past
        /// the header, so the units can read the sub-command byte again, and returns false.
        /// </summary>
        bool ReadDebug(Packet packet, PacketHeader header)
        {
            byte id = packet.ReadByte();

            switch (id)
            {
                case (byte)DebugSubCommands.BUILDVERSION:
                    {
                        if (packet.GetPacketSize() != 6)
                            break;

                        WriteBuildVersion(Pritara.BlackfinAPI.Properties.Settings.Default.LASTBUILD, header.From);
                        return true;
                    };

                default:
                    break;
            }

            packet.ResetReadPtr();
            packet.GetHeaderIncoming();

            return false;
        }

        /// <summary>
        /// Every ping counts as discovery activity. A packet of size 5 is a request: once an
        /// address is assigned it is answered with our random id and level 0. A request from
        /// address 0 to address 0 also triggers a discovery request and a broadcast existence
        /// report. Any other ping is a reply, and its sender becomes ConnectedUnit.
        /// </summary>
        void ReadPing(Packet packet)
        {
            PacketHeader header;
            ReportExistanceCommsStruct data;

            m_discoveryStartTickCount = Environment.TickCount;
            m_pingOutstanding = false;

            if (packet.GetPacketSize() == 5)
            {
                if (m_AddressID <= 0)
                {
                    return;
                }

                header = new PacketHeader();
                header.Command = (byte)Commands.PING;
                header.To = packet.GetHeaderIncoming().From;
                header.From = m_AddressID;
                header.Local = 1;
                header.Priority = 1;

                Packet outPkt = new Packet(header);
                outPkt.WriteShort(m_RandomID);
                outPkt.WriteByte(0);//level
                outPkt.WriteFooter();

                SendPacket(outPkt);

                if ((packet.GetHeaderIncoming().To == 0x00) && (packet.GetHeaderIncoming().From == 0x00))
                {
                    //then reply with discovery 
                    WriteDeviceDescovery();
                    WriteReportExistance(0);
                }

                return;
            }

            PingCommsStruct pingData = new PingCommsStruct();

            // If reading the random id or count throws, the reply is ignored.
            try
            {
                pingData.randomId = packet.ReadShort();
                pingData.count = packet.ReadByte();
            }
            catch (Exception)
            {
                return;
            }

            data = new ReportExistanceCommsStruct();
            data.id = packet.GetHeaderIncoming().From;
            data.randomID = pingData.randomId;

            // CreateVirtualBlackfin returns null, and starts rediscovery, when the replying unit
            // is unknown on a settled connection, so ConnectedUnit can become null here.
            ConnectedUnit = CreateVirtualBlackfin(data, false);
        }


        /// <summary>
        /// Handles three cases. A request addressed to us is answered through ConnectedUnit, plus a
        /// topology report naming us on interface 0x10. A broadcast with Local set is echoed to the
        /// id it carries and recorded in the topology. Any other broadcast gets our existence
        /// report.
        /// </summary>
        void ReadDiscoveryRequest(Packet packet, PacketHeader header)
        {
            if (header.To != 0)
            {
                VirtualBlackfin vbf = ConnectedUnit;

                if (vbf == null)
                {
                    return;
                }

                vbf.WriteDeviceDescovery(true, header.From);

                WriteTopologyReportExistance(header.From, m_AddressID, 0x10);

                return;
            }

            if (header.Local == 1)
            {
                // The remote random id is read only to step past it.
                ushort remoteRandomId = packet.ReadShort();
                byte id = packet.ReadByte();
                byte firmware_type = packet.ReadByte();

                WriteTopologyReportExistance(id, header.From, firmware_type);

                AddNodeToTopology(header.From, m_AddressID, m_RandomID, firmware_type, 0x01);
                return;
            }

            WriteReportExistance(0);
        }

        /// <summary>
        /// The first payload byte selects the action. Values 0 and 4 register the sender below; 1
        /// forces a rediscovery; 2 passes flash-table data to a known sender, or starts rediscovery
        /// for an unknown one; 3 adds a topology node; any other value is ignored.
        /// </summary>
        void ReadReportExistance(Packet packet)
        {
            ReportExistanceCommsStruct data = new ReportExistanceCommsStruct();

            byte commandType = packet.ReadByte();

            switch (commandType)
            {
                case 0:
                case 4:
                    break;

                case 1:
                    RediscoverUnits(true);
                    return;

                case 2:
                    {
                        VirtualBlackfin vbf = GetVirtualBlackfin(packet.GetHeaderIncoming().From);

                        if (vbf != null)
                        {
                            vbf.ReadFlashTableReportExistence(packet);
                            return;
                        }

                        RediscoverUnits();
                        return;
                    }

                case 3:
                    {
                        ushort randomId = packet.ReadShort();
                        byte parentId = packet.ReadByte();
                        byte inf1 = packet.ReadByte();
                        byte inf2 = packet.ReadByte();

                        AddNodeToTopology(parentId, packet.GetHeaderIncoming().From, randomId, inf1, inf2);
                        return;
                    }

                default:
                    return;
            }

            bool isTool = (commandType == (byte)ReportExistenceSubCommands.FROM_TOOL);

            data.randomID = packet.ReadShort();
            data.id = packet.GetHeaderIncoming().From;

            // Another unit is using our address under a different random id. Example with ours at
            // 0x5000: a tool with 0x3000 loses, so we rebroadcast our claim and do not register
            // it. Otherwise a settled connection starts rediscovery, and during a round the unit
            // is registered so ClockObject can move our address.
            if ((packet.GetHeaderIncoming().From == m_AddressID) && (data.randomID != m_RandomID))
            {
                if (isTool && (data.randomID < m_RandomID))
                {
                    WriteReportExistance(0);
                    return;
                }

                if (m_bConnectionComplete && !m_bConnectionPaused)
                {
                    RediscoverUnits();
                    return;
                }
            }

            CreateVirtualBlackfin(data, isTool);
        }

        /// <summary>
        /// Reads a world-info reply by sub-command. Any exception during reading is swallowed, so a
        /// truncated packet just ends the update. For ALL and EXTENDED, every fixed field is read
        /// before any unit is changed.
        /// </summary>
        internal void ReadWorldInfo(Packet packet, PacketHeader header)
        {
            VirtualBlackfin vbf = null;

            bool isMaster = true;
            short positionX = 0, positionY = 0, maxCoverage = 0, typicalCoverage = 0;
            ushort random = 0;
            byte type = 0;

            try
            {
                type = packet.ReadByte();

                switch (type)
                {
                    case (byte)WorldInfoSubCommands.ALL:
                        {
                            // Bit 0 of the flags byte is the master flag; coordinates and coverage
                            // are signed 16-bit values.
                            isMaster = (packet.ReadByte() & 0x01) == 0x01;

                            positionX = (short)packet.ReadShort();
                            positionY = (short)packet.ReadShort();

                            maxCoverage = (short)packet.ReadShort();
                            typicalCoverage = (short)packet.ReadShort();

                            vbf = GetVirtualBlackfin(header.From);

                            if (vbf == null)
                            {
                                break;
                            }

                            vbf.WorldPosition.Master = isMaster;
                            vbf.WorldPosition.X = positionX;
                            vbf.WorldPosition.Y = positionY;
                            vbf.WorldPosition.MaxCoverage = maxCoverage;
                            vbf.WorldPosition.TypicalCoverage = typicalCoverage;

                            // The remaining bytes are slave ids, read while more than two bytes
                            // are left, so the last two are never taken as ids. A read error here
                            // still lets vbf.ReadWorldInfo run.
                            vbf.Slaves.Clear();
                            try
                            {
                                while (packet.GetPacketSize() - packet.GetCurrentReadPosition() > 2)
                                {
                                    vbf.Slaves.Add(packet.ReadByte());
                                }
                            }
                            catch (Exception)
                            { }

                            lock (m_threadSync)
                            {
                                vbf.ReadWorldInfo(packet, type);
                            }
                            break;
                        }

                    case (byte)WorldInfoSubCommands.EXTENDED:
                        {
                            random = packet.ReadShort();
                            isMaster = (packet.ReadByte() & 0x01) == 0x01;

                            positionX = (short)packet.ReadShort();
                            positionY = (short)packet.ReadShort();

                            maxCoverage = (short)packet.ReadShort();
                            typicalCoverage = (short)packet.ReadShort();

                            // The extended form carries the sender's random id, so the lookup also
                            // tells apart units that share an id. Every unit, not only the sender,
                            // then reads the rest of the packet.
                            vbf = GetVirtualBlackfin(header.From, random);

                            if (vbf == null)
                            {
                                break;
                            }

                            vbf.WorldPosition.Master = isMaster;
                            vbf.WorldPosition.X = positionX;
                            vbf.WorldPosition.Y = positionY;
                            vbf.WorldPosition.MaxCoverage = maxCoverage;
                            vbf.WorldPosition.TypicalCoverage = typicalCoverage;

                            vbf.Slaves.Clear();
                            try
                            {
                                while (packet.GetPacketSize() - packet.GetCurrentReadPosition() > 2)
                                {
                                    vbf.Slaves.Add(packet.ReadByte());
                                }
                            }
                            catch (Exception)
                            { }

                            lock (m_threadSync)
                            {
                                foreach (VirtualBlackfin virtualBlackfin in VirtualBlackfins)
                                {
                                    virtualBlackfin.ReadWorldInfo(packet, type);
                                }
                            }

                            break;
                        }

                    case (byte)WorldInfoSubCommands.MAP_REQUEST:
                        {
                            // Check for path map data
                            byte mapType = packet.ReadByte();
                            byte id = packet.ReadByte();
                            positionX = (short)packet.ReadShort();
                            positionY = (short)packet.ReadShort();
                            byte width = packet.ReadByte();
                            byte fMax = packet.ReadByte();

                            // The map is width × width bytes, stored row by row. With width 3,
                            // nine bytes are read, and row 1, column 2 lands in Data[5].
                            byte[] Data = new byte[width * width];

                            for (int i = 0; i < width; i++)
                            {
                                for (int j = 0; j < width; j++)
                                {
                                    Data[i * width + j] = packet.ReadByte();
                                }
                            }

                            vbf = GetVirtualBlackfin(header.From);

                            if (vbf == null)
                                break;

                            // The mapped id is recorded as a slave of the sender unless it is
                            // already listed or is the sender itself.
                            if (!(vbf.Slaves.Contains(id)) && (id != header.From))
                            {
                                vbf.Slaves.Add(id);
                            }

                            PathMapData dataX = new PathMapData(id);
                            dataX.X = positionX;
                            dataX.Y = positionY;
                            dataX.Width = width;
                            dataX.Height = width;

                            // Map type 1 fills PathMap and type 2 fills InitNMap; any other type
                            // stores only position and size.
                            if (mapType == 0x01)  // Pathmap support
                            {
                                dataX.PathMap = Data;
                                dataX.PathFmax = fMax;
                            }
                            else if (mapType == 0x02)  // Initial assembly pathmap support
                            {
                                dataX.InitNMap = Data;
                                dataX.InitNFmax = fMax;
                            }

                            vbf.WorldPosition.AddPathMapData(dataX);

                            if (PathMapReceivedEvent != null)
                                PathMapReceivedEvent(vbf, dataX);

                            break;
                        }

                    default:
                        break;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Sorts by CanID ascending with a double loop over all pairs that swaps whenever element i
        /// is below element j. Example: [3,1,2] becomes [1,3,2] at i=1 and [1,2,3] at i=2. The cost
        /// grows with the square of the count.
        /// </summary>
        public void SortVirtualBlackfins()
        {
            LockVBFs();

            lock (m_threadSync)
            {
                for (int i = 0; i < m_VirtualBlackfins.Count; i++)
                {
                    for (int j = 0; j < m_VirtualBlackfins.Count; j++)
                    {
                        if (m_VirtualBlackfins[i].CanID < m_VirtualBlackfins[j].CanID)
                        {
                            VirtualBlackfin vbf = m_VirtualBlackfins[i];
                            m_VirtualBlackfins[i] = m_VirtualBlackfins[j];
                            m_VirtualBlackfins[j] = vbf;
                        }
                    }
                }
            }

            UnlockVBFs();

            NotifyPropertyChanged("SortVirtualBlackfins");
        }

        /// <summary>
        /// Finds a unit by id and random id, or creates it. On a settled connection an unknown unit
        /// is not added: rediscovery starts and null is returned. A new unit takes our current
        /// address as its parent and sends through Counter_WriteDataEvent.
        /// </summary>
        VirtualBlackfin CreateVirtualBlackfin(ReportExistanceCommsStruct reData, bool isTool)
        {
            VirtualBlackfin vbf = GetVirtualBlackfin(reData.id, reData.randomID);

            if (vbf == null)
            {
                if (m_bConnectionComplete && !m_bConnectionPaused)
                {
                    RediscoverUnits();
                    return null;
                }

                vbf = new VirtualBlackfin(reData.id, m_AddressID, reData.randomID);
                vbf.WriteDataEvent += new BlackfinEventHandler<Packet>(Counter_WriteDataEvent);

                if (!isTool)
                {
                    vbf.DeviceType = VirtualBlackfin.DEVICE_TYPE_UNKNOWN;
                }
                else
                {
                    vbf.DeviceType = VirtualBlackfin.DEVICE_TYPE_TOOL;
                }

                LockVBFs();

                lock (m_threadSync)
                {
                    VirtualBlackfins.Add(vbf);
                }

                UnlockVBFs();
            }
            else if (isTool)
            {
                if (vbf.DeviceType == VirtualBlackfin.DEVICE_TYPE_UNKNOWN)
                {
                    vbf.DeviceType = VirtualBlackfin.DEVICE_TYPE_TOOL;
                }
            }

            // Re-enabling marks the unit as seen in the current round, so ClockObject keeps it.
            vbf.SetEnabled(true);
            vbf.TimeOut = TimeOut;

            return vbf;

        }
        #endregion

        #region IO functions

        /// <summary>
        /// Rebuilds m_topology rooted at ConnectedUnit and blocks the caller for up to 20 seconds,
        /// polling about every millisecond until as many nodes have been added as there are units.
        /// The count rises only as other threads process topology reports. Returns false if there
        /// is no connected unit or the time runs out.
        /// </summary>
        public bool WriteGetTopology()
        {
            if (ConnectedUnit == null)
                return false;

            m_toplogyCount = 0;
            m_topology.Init();

            m_topology.SetVBF(ConnectedUnit);

            m_bDiscoveringTopology = true;
            ConnectedUnit.WriteDeviceDescovery(false, 0);

            int time = Environment.TickCount;

            while (Environment.TickCount - time < 20*1000)
            {
                if (m_toplogyCount >= VirtualBlackfins.Count)
                {
                    m_bDiscoveringTopology = false;

                    return true;
                }

                Thread.Sleep(1);
            }

            m_bDiscoveringTopology = false;

            return false;
        }

        /// <summary>
        /// Sends a broadcast ping and blocks for up to ten seconds until a PING packet has been
        /// processed; true means one arrived.
        /// </summary>
        public bool WritePing()
        {
            Boolean ret = false;
            Packet outPkt;

            outPkt = new Packet(
                new PacketHeader()
                {
                    Command = (byte)Commands.PING,
                    Local = 1,
                    Priority = 1
                });

            outPkt.WriteFooter();

            SendPacket(outPkt);

            // This holds off discovery completion until a ping reply arrives.
            m_pingOutstanding = true;

            ret = (WaitForPacket((byte)Commands.PING, 10000)); 

            return ret;
        }

        /// <summary>
        /// Announces our address and random id with the FROM_TOOL sub-command; every caller here
        /// passes 0 as recipient. Nothing is sent before an address is assigned.
        /// </summary>
        void WriteReportExistance(byte recipient)
        {
            if (m_AddressID <= 0)
            {
                return;
            }

            Packet outPkt;
            PacketHeader header = new PacketHeader();

            header.Command = (byte)Commands.REPORT_EXISTENCE;
            header.To = recipient;
            header.From = m_AddressID;
            header.Priority = 1;

            outPkt = new Packet(header);
            outPkt.WriteByte((byte)ReportExistenceSubCommands.FROM_TOOL);

            outPkt.WriteShort(m_RandomID);
            outPkt.WriteFooter();
            SendPacket(outPkt);
        }

        /// <summary>
        /// The payload is FROM_LOCAL, random id, sender, then the interface twice. This is the
        /// layout the subcommand 3 branch of ReadReportExistance reads as random id, parent id and
        /// two interface bytes.
        /// </summary>
        void WriteTopologyReportExistance(byte original_sender, byte sender, byte sender_interface)
        {
            PacketHeader header = new PacketHeader();

            header.To = original_sender; //dest
            header.From = m_AddressID;//source
            header.Local = 0;
            header.MultiStatus = 0;
            header.Priority = 1;

            header.Command = (byte)Commands.REPORT_EXISTENCE;
 
            Packet outPkt = new Packet();
            outPkt.WriteHeader(header, PRODUCT_ID, true);
            outPkt.WriteByte((byte)ReportExistenceSubCommands.FROM_LOCAL);

            outPkt.WriteShort(m_RandomID);
            outPkt.WriteByte(sender);
            outPkt.WriteByte(sender_interface);
            outPkt.WriteByte(sender_interface);

            outPkt.WriteFooter();
            SendPacket(outPkt);
        }

        /// <summary>
        /// Broadcasts a discovery request carrying our random id, sent from our current address.
        /// </summary>
        void WriteDeviceDescovery()
        {
            Packet outPkt = new Packet();
            PacketHeader header = new PacketHeader();

            header.To = 0x00;
            header.From = m_AddressID;
            header.Command = (byte)Commands.DISCOVERY_REQUEST;
            header.MultiStatus = 0;
            header.Priority = 1;
            header.Randomiser = 0;
            header.Local = 0;
            outPkt.WriteHeader(header, PRODUCT_ID, true);
            outPkt.WriteShort(m_RandomID);
            outPkt.WriteFooter();

            SendPacket(outPkt);
        }

        /// <summary>
        /// Requests world info from all units and waits up to TimeOut for one reply to be
        /// processed; later replies are still handled by ReadWorldInfo.
        /// </summary>
        public bool WriteWorldInfo()
        {
            Packet outPkt = new Packet();
            PacketHeader header = new PacketHeader();

            header.To = 0x00; //dest
            header.From = m_AddressID;//source
            header.Local = 0;
            header.MultiStatus = 0;
            header.Priority = 1;
            header.Command = (byte)Commands.WORLD_INFO;

            outPkt.WriteHeader(header, PRODUCT_ID, true);
            outPkt.WriteByte((byte)WorldInfoSubCommands.ALL);//type
            outPkt.WriteFooter();

            SendPacket(outPkt);

            return WaitForPacket((byte)Commands.WORLD_INFO, TimeOut);

        }

        /// <summary>
        /// Same as WriteWorldInfo, but asks for the EXTENDED form, which includes each sender's
        /// random id.
        /// </summary>
        public bool WriteWorldInfoExtended()
        {
            Packet outPkt = new Packet();
            PacketHeader header = new PacketHeader();

            header.To = 0x00; //dest
            header.From = m_AddressID;//source
            header.Local = 0;
            header.MultiStatus = 0;
            header.Priority = 1;
            header.Command = (byte)Commands.WORLD_INFO;

            outPkt.WriteHeader(header, PRODUCT_ID, true);
            outPkt.WriteByte((byte)WorldInfoSubCommands.EXTENDED);//type
            outPkt.WriteFooter();

            SendPacket(outPkt);

            return WaitForPacket((byte)Commands.WORLD_INFO, TimeOut);
        }

        #endregion

        /// <summary>
        /// Creates or resets the pair of events for the command. It then waits up to timeout for
        /// the packet to arrive and, once it has, waits without limit for its handler to finish.
        /// Both events auto-reset, so each wait consumes one signal.
        /// </summary>
        bool WaitForPacket(byte packetType, int timeout)
        {
            if (m_packetReceived.ContainsKey(packetType))
            {
                m_packetReceived[packetType].Reset();
                m_packetProcessed[packetType].Reset();
            }
            else
            {
                m_packetProcessed.Add(packetType, new AutoResetEvent(false));
                m_packetReceived.Add(packetType, new AutoResetEvent(false));
            }

            if (m_packetReceived[packetType].WaitOne(timeout) == false)
            {
                return false;
            }

            return m_packetProcessed[packetType].WaitOne();
        }

        /// <summary>
        /// Attaches child_id under parent_id. Nothing happens if the parent is not in the tree yet
        /// or the child already is. The count rises before the unit lookup, so a child without a
        /// unit still counts toward WriteGetTopology.
        /// </summary>
        void AddNodeToTopology(byte parent_id, byte child_id, ushort rand_id, byte inf1, byte inf2)
        {
            BlackfinTopologyNode parent = m_topology.Find(parent_id);

            if (parent == null)
            {
                return;
            }

            if (m_topology.Find(child_id) != null)
            {
                return;
            }

            // Increment node count.
            m_toplogyCount++;
            byte interface_no = 0;

            // inf2 is a single-bit mask for the child's interface: 1, 2, 4 and 8 give 0 to 3, and
            // any other value gives 0.
            switch (inf2)
            {
                case 1:
                    interface_no = 0;
                    break;

                case 2:
                    interface_no = 1;
                    break;

                case 4:
                    interface_no = 2;
                    break;

                case 8:
                    interface_no = 3;
                    break;
            }

            VirtualBlackfin vbf = GetVirtualBlackfin(child_id);

            if (vbf == null)
            {
                return;
            }

            if (m_bDiscoveringTopology)
            {
                vbf.WriteDeviceDescovery(false, 0);
            }

            BlackfinTopologyNode btn = new BlackfinTopologyNode(vbf, interface_no);

            // inf1 picks the parent's slot with the same mapping; any other value leaves the node
            // unattached, though it was counted.
            switch (inf1)
            {
                case 1:
                    parent.AddTopologyMember(0, btn);
                    break;

                case 2:
                    parent.AddTopologyMember(1, btn);
                    break;

                case 4:
                    parent.AddTopologyMember(2, btn);
                    break;

                case 8:
                    parent.AddTopologyMember(3, btn);
                    break;
            }

            return;
        }

        #endregion

        /// <summary>
        /// Lets other code raise a change notice under the name VirtualBlackfinUpdate.
        /// </summary>
        public void VirtualBlackfinUpdate()
        {
            NotifyPropertyChanged("VirtualBlackfinUpdate");
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raises PropertyChanged on the calling thread, whichever thread that is.
        /// </summary>
        void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
