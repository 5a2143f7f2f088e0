using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.IO;
using System.Collections.ObjectModel;

namespace DorlaTia.BlackfinCore
{
	/// <summary>
	/// Handles interfacing with a single Blackfin entry in the command tool
	/// </summary>
    internal sealed class VirtualBlackfin : INotifyPropertyChanged
    {
        public const uint DEVICE_TYPE_UNKNOWN = 0;
        public const uint DEVICE_TYPE_TOOL = 2;
        public const uint DEVICE_TYPE_PEOPLE_COUNTER = 42;
        public const uint DEVICE_TYPE_VALIDATION_CAMERA = 47;

        /// <summary>
        /// Dictionary of packets that are expecting a reply. 
        /// The dictionary entry is set during the Send function, then the WaitHandle is signalled when the reply arrives
        /// The Send function will terminate once the handle is signalled, or it will timeout after the timeout period
        /// </summary>
        Dictionary<PacketWaitData, System.Threading.AutoResetEvent> m_packetReceived = new Dictionary<PacketWaitData, System.Threading.AutoResetEvent>();
		Dictionary<PacketWaitData, System.Threading.AutoResetEvent> m_packetProcessed = new Dictionary<PacketWaitData, System.Threading.AutoResetEvent>();

        BlackfinFlashTable m_flashTable = new BlackfinFlashTable();
        BlackfinReconstructor m_PacketReconstructor = new BlackfinReconstructor();
        List<StreamData> m_StreamList = new List<StreamData>();

        WorldData m_worldData = new WorldData();
        ColdfireData m_coldfireData = new ColdfireData();
        ResultDataCommsStruct m_ResultData = new ResultDataCommsStruct();

        short[] m_ArrayOut = new short[256];
        ObservableCollection<SimpleTarget> m_SimpleTargetList = new ObservableCollection<SimpleTarget>();
        ObservableCollection<byte> m_slaves = new ObservableCollection<byte>();
        DiagnosticTable m_diagnosticTable = new DiagnosticTable();

        private int m_StreamClockIndex;
        private byte m_AddressID;
        private byte m_PCID;
        private ushort m_RandomID;
        private bool m_bEnabled;
        private LogData m_countLogData;
        private LogData m_deviceLogData;
        private uint m_counterTime;
        private string m_build;
        private string m_board;
        private string m_safeimage;
        private byte m_boardByte;
        private byte m_dsp;
        private ushort hardwareFlag;
        private ushort m_hardware;
        private uint serialNumber;
        private uint m_deviceType;
        private int m_nLastFlashSetTime;
        private uint m_protocolVersion;
        private ulong m_errorLevel;

		public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Timeout in milliseconds used when waiting for replies from the device
        /// </summary>
        public int TimeOut { get; internal set; }

        /// <summary>
        /// Diagnostics Strings read from the device's string table
        /// </summary>
		public Dictionary<uint, string> DiagnosticsStrings { get; private set; }
		public event BlackfinEventHandler<SimpleTargetCommsStruct> TargetPacketReceivedEvent;

        internal event BlackfinEventHandler<Packet> WriteDataEvent;

		public event BlackfinEventHandler<ResultDataCommsStruct> CurrentCountDataEvent;

		public event BlackfinEventHandler<bool> FlashTableChanged;

		public event BlackfinEventHandler<byte> CanIDChangingEvent;

        public VideoCapabilities VideoCapabilities { get; private set; }

		/// <summary>
		/// Slave IDs. Only populated on a MASTER or RELAY hardware platform. This contains the CANIDs of connected slaves
		/// </summary>
		public ObservableCollection<byte> Slaves
		{
			get
			{
				return m_slaves;
			}
			set
			{
				m_slaves = value;
				NotifyPropertyChanged("Slaves");
			}
		}

        /// <summary>
        /// Protocol version of Blackfin device
        /// </summary>
        public uint ProtocolVersion
        {
            get { return m_protocolVersion; }
        }

		/// <summary>
		/// List of detected targets by this instance of the software
		/// </summary>
		public ObservableCollection<SimpleTarget> TargetList
		{
			get
			{
				return m_SimpleTargetList;
			}
			set
			{
				m_SimpleTargetList = value;
				NotifyPropertyChanged("TargetList"); 
			}
		}

		/// <summary>
		/// Get The Latest flash Table Data
		/// </summary>
		public BlackfinFlashTable FlashTable
		{
			get
			{
				return m_flashTable;
			}
		}

		/// <summary>
		/// Log data of Counts
		/// </summary>
		public LogData CountLog
		{
			get
			{
				return m_countLogData;
			}
			set
			{
				m_countLogData = value;
			}
		}

		/// <summary>
		/// Log data from the Blackfin's internal diagnostics system
		/// </summary>
		public LogData DeviceLog
		{
			get
			{
				return m_deviceLogData;
			}
			set
			{
				m_deviceLogData = value;
                NotifyPropertyChanged("DeviceLog"); 
			}
		}

		/// <summary>
		/// Get latest network configuration data from the Blackfin
		/// </summary>
		public ColdfireData IPBoardData
		{
			get
			{
				return m_coldfireData;
			}
			set 
			{
				m_coldfireData = value;
                NotifyPropertyChanged("IPBoardData");
			}
		}

		/// <summary>
		/// The unit's self-test time. 
		/// </summary>
		public uint UnitTime
		{
			get
			{
				return m_counterTime;
			}
			set
			{
				if (value != UnitTime)
				{
					m_counterTime = value;
                    NotifyPropertyChanged("UnitTime"); 
				}
			}
		}

		public string SerialNumberString { get { return serialNumber.ToString(); } }

		public uint SerialNumber
		{
			get
			{
				return serialNumber;
			}
			set
			{
				serialNumber = value;
                NotifyPropertyChanged("SerialNumber");
			}
		}

		public ushort DisableFlag
		{
			get
			{
				return hardwareFlag;
			}
			set
			{
				hardwareFlag = value;
                NotifyPropertyChanged("DisableFlag"); 
			}
		}

		public byte DSPBoardType
		{
			get
			{
				return m_dsp;
			}
			set
			{
				m_dsp = value;
                NotifyPropertyChanged("DSPBoardType"); 
			}
		}

		public uint DeviceType
		{
			get
			{
				return m_deviceType;
			}
			set
			{
				m_deviceType = value;
                NotifyPropertyChanged("DeviceType");
			}
		}

		public string Build
		{
			get
			{
				return m_build;
			}
			set
			{
				m_build = value;
                NotifyPropertyChanged("Build");
			}
		}

		public string SafeImage
		{
			get
			{
				return m_safeimage;
			}
			set
			{
				m_safeimage = value;
                NotifyPropertyChanged("SafeImage");
			}
		}

		public string Board
		{
			get
			{
				return m_board;
			}
			set
			{
				m_board = value;
                NotifyPropertyChanged("Board"); 
			}
		}

		public byte BoardByte
		{
			get
			{
				return m_boardByte;
			}
			set
			{
				m_boardByte = value;
                NotifyPropertyChanged("BoardByte"); 
			}
		}

		public ushort HardwareAvailable
		{
			get
			{
				return m_hardware;
			}
			set
			{
				m_hardware = value;
                NotifyPropertyChanged("HardwareAvailable");
			}
		}

		public WorldData WorldPosition
		{
			get
			{
				return m_worldData;
			}
			set
			{
				m_worldData = value;
                NotifyPropertyChanged("WorldPosition");
			}
		}

		public bool Enabled
		{
			get
			{
				return m_bEnabled;
			}
		}

		public ulong ErrorLevel
		{
			get
			{
				return m_errorLevel;
			}
			private set
			{
				m_errorLevel = value;
			}
		}

		/// <summary>
		///  Is the counter in warm up?
		/// </summary>
		public WarmupState InWarmup
		{
			get
			{
				if (m_diagnosticTable != null)
				{
					// Diagnostic table entry 288 starts with a 16-bit little-endian word, and its
					// 0x0010 bit means warming up. Bytes 10 00 give 0x0010 and WARMING_UP. A
					// missing entry, one that is not ready, or one with fewer than two bytes gives
					// NOT_PRESENT.
					DiagnosticTableEntry warmup = m_diagnosticTable.GetEntry(288);
					if (warmup != null && warmup.m_ready && warmup.m_data != null)
					{
						using (MemoryStream mStream = new MemoryStream(warmup.m_data))
						{
                            try
                            {
                                BinaryReader reader = new BinaryReader(mStream);
                                UInt16 bits = (UInt16)reader.ReadUInt16();
                                if ((bits & 0x0010) != 0)
                                {
                                    return WarmupState.WARMING_UP;
                                }
                                else
                                {
                                    return WarmupState.WARMED_UP;
                                }
                            }
                            catch (Exception)
                            {
                                return WarmupState.NOT_PRESENT;
                            }
						}
					}
				}
				return WarmupState.NOT_PRESENT;
			}
		}

		/// <summary>
		/// How long has the device been running? Measured in seconds (0,1,2,3,4 etc). Populated from Diagnostic Table entry 2
		/// </summary>
		public ulong Uptime
		{
			get
			{
				if (m_diagnosticTable != null)
				{
					DiagnosticTableEntry warmup = m_diagnosticTable.GetEntry(2);
					if (warmup != null && warmup.m_ready && warmup.m_data != null)
					{
						using (MemoryStream mStream = new MemoryStream(warmup.m_data))
						{
							try 
							{
								BinaryReader reader = new BinaryReader(mStream);
								// Read as a little-endian 32-bit value. Fewer than four bytes
								// return 0, the same as a missing entry.
								UInt32 from_b = reader.ReadUInt32();
								return from_b;
							}
							catch (Exception) 
							{
							}
						}
					}
				}
				return 0;
			}
		}

		public ushort RandomID
		{
			get
			{
				return m_RandomID;
			}
		}

		public List<StreamData> StreamList
		{
			get
			{
				return m_StreamList;
			}
		}

		public ResultDataCommsStruct ResultData
		{
			get
			{
				return m_ResultData;
			}
			set
			{
				m_ResultData = value;
                NotifyPropertyChanged("ResultData"); 
			}
		}

        /// <summary>
        /// The Blackfin CANid
        /// </summary>
        public byte CanID
        {
            get { return m_AddressID; }
        }

        /// <summary>
        /// Constructor. Always called at the initialisation of a VirtualBlackfin object
        /// </summary>
        public VirtualBlackfin()
        {
            Initialize();
        }

        public VirtualBlackfin(byte address, byte from, ushort randomid)
        {
            Initialize();
            m_AddressID = address;
            m_PCID = from;
            m_RandomID = randomid;
        }

        /// <summary>
        /// Destructor. Always called at the termination of a VirtualBlackfin object
        /// </summary>
        ~VirtualBlackfin()
        {
        }

        internal void CleanupVirtualBlackfin()
        {
            if (CountLog != null)
            {
                CountLog.Cleanup();
            }
            if (DeviceLog != null)
            {
                DeviceLog.Cleanup();
            }
            if (m_coldfireData != null)
            {
                m_coldfireData.Reset();
            }
            // Handles are closed and both dictionaries set to null. SendAndWaitForPacket checks
            // for null and refuses to send from then on.
            if (m_packetReceived != null)
            {
                foreach (var wData in m_packetReceived)
                {
                    if (wData.Value != null)
                    {
                        wData.Value.Close();
                    }
                }
                m_packetReceived.Clear();
                m_packetReceived = null;
            }

            if (m_packetProcessed != null)
            {
                foreach (var wData in m_packetProcessed)
                {
                    if (wData.Value != null)
                    {
                        wData.Value.Close();
                    }
                }
                m_packetProcessed.Clear();
                m_packetProcessed = null;
            }
        }

        internal Packet ReconstructPacket(Packet packet, PacketHeader header)
        {
            return m_PacketReconstructor.Reconstruct(packet);
        }

        /// <summary>
        /// Set the ID used as the sender of packets to this device
        /// </summary>
        /// <param name="id">The sender ID</param>
        public void SetParentID(byte id)
        {
            m_PCID = id;
        }

        /// <summary>
        /// Remove all entries from the count log
        /// </summary>
        public void ClearCountLog()
        {
            CountLog.Entries.Clear();
        }

        /// <summary>
        /// Initialize this instance of a virtual blackfin
        /// </summary>
        public void Initialize()
        {
            // The address and sender IDs are zeroed here. The three-argument constructor sets them
            // after calling this method, so its values survive.
            m_AddressID = 0;
			m_PCID = 0;
            DeviceType = DEVICE_TYPE_UNKNOWN;

            m_countLogData = new LogData();
            m_deviceLogData = new LogData();

            DiagnosticsStrings = new Dictionary<uint, string>();

			m_StreamClockIndex = 0;

			// Resets to the four default streams, all off; ToggleStream switches them on by
			// command code. m_StreamClockIndex is zeroed just above so ClockObject never indexes
			// past the rebuilt list.
			m_StreamList.Clear();
			m_StreamList.Add(new StreamData(false, "Image-based Counter", 48, 0, 1, 2, 1, 1200));
			m_StreamList.Add(new StreamData(false, "Target Centroids", 40, 1, 1, 2, 1, 1200));
			m_StreamList.Add(new StreamData(false, "Flash Tables", 16, 35, 8, 3, 1, 1200));
			m_StreamList.Add(new StreamData(false, "Current Counts", 51, 20, 16, 2, 1, 1200));

			// Re-enables the instance, so calling Initialize undoes SetEnabled(false).
			m_bEnabled = true;
        }

        #region public_methods
        /// <summary>
        /// Clock this instance of the virtual blackfin. Called from the VirtualTopology object's multimedia timer
        /// </summary>
        public void ClockObject()
		{
			// Each tick services at most one stream, in round-robin order. With the four default
			// streams, a given stream is checked every fourth tick.
			if (m_bEnabled)
			{
				if (m_StreamList.Count > 0)
				{
					StreamData data = m_StreamList[m_StreamClockIndex];
					if (data.stream)
					{
						// DateTime ticks are 100 ns, so 5000000 ticks is 0.5 s. An enabled stream
						// is re-requested at most twice a second, measured from the lastreq stamp
						// set by WriteStreamRequest.
						if ((DateTime.Now.Ticks - data.lastreq) > 5000000)
						{
							WriteStreamRequest(data);
						}
					}
					m_StreamClockIndex++;
					// Wraps back to the first stream. Initialize zeroes the index whenever it
					// rebuilds the list.
					if (m_StreamClockIndex >= m_StreamList.Count)
					{
						m_StreamClockIndex = 0;
					}
				}
			}
		}

		/// <summary>
		/// Toggle the on-off state of a named command stream
		/// </summary>
		/// <param name="streamtype">The command stream to control (@see Commands)</param>
		/// <param name="onoff">true=on,false=off</param>
		public void ToggleStream(Commands streamtype, bool onoff)
		{
			// Every stream with a matching command code is switched, not just the first.
			for(int i=0;i<m_StreamList.Count; i++)
			{
				StreamData data = m_StreamList[i];
				if (data.commandcode == (byte)streamtype)
				{
					data.stream = onoff;
				}
			}
		}
		#endregion // public_methods

		#region context_methods
		internal PacketHeader CreateStandardHeader(byte command = 0)
		{
			// Addresses the packet from this PC's ID to the device's CanID with priority 1.
			// Callers override Command, Priority or To where needed.
			PacketHeader header = new PacketHeader();
			header.Command = command;
			header.From = m_PCID;
			header.To = m_AddressID;
			header.Local = 0;
			header.MultiStatus = 0;
			header.Priority = 1;

			return header;
		}

		internal bool ProcessPacketFromID(PacketHeader id, Packet packet)
		{
			byte subCommand = 0;
			ushort randomID = 0;

			/// Only accept packets from the PC(0) or from this device
			if (id.From != 0)
			{
				if (id.From != m_AddressID)
				{
					// False is returned only for packets from another source. Every accepted
					// packet returns true, even when its command is ignored below.
					return false;
				}
			}

			Commands cmd;
			// A nested command carries its real command byte after an inner header, and that
			// header must be consumed first.
			if (id.Command == (byte)Commands.NESTED_COMMAND)
			{
				packet.GetHeaderIncoming();
				cmd = (Commands)packet.ReadByte();
			}
			else
			{
				cmd = (Commands)id.Command;
			}

			// The bytes after the command differ by command. LIST_DEVICES and STREAM_REQUEST
			// replies carry no subcommand byte, so they are matched under subcommand 0.
			// FLASH_TABLE replies put the two-byte random ID before the subcommand. Every other
			// command starts with the subcommand. Changing these reads shifts every later field.
			if (cmd == Commands.LIST_DEVICES || cmd == Commands.STREAM_REQUEST)
			{
				subCommand = 0;
			}
			else if (cmd == Commands.FLASH_TABLE)
			{
				randomID = packet.ReadShort();
				subCommand = packet.ReadByte();
			}
			else
			{
				subCommand = packet.ReadByte();
			}

			/// Make the packet ID and data
			PacketWaitData dataPacket = new PacketWaitData((byte)cmd, subCommand);

			/// Signal reception to anyone waiting for a reply of this type
			if (m_packetReceived.ContainsKey(dataPacket))
			{
				// Set before parsing, so the sender's first wait ends as soon as the reply is
				// seen. The sender then blocks on the processed handle.
				m_packetReceived[dataPacket].Set();
			}

			switch (cmd)
			{
				case Commands.LIST_DEVICES:
					ReadListDevices(packet);
					break;
				case Commands.DEBUG:
					switch (subCommand)
					{
						case (byte)DebugSubCommands.TEXT:
							ReadText(packet);
							break;
						case (byte)DebugSubCommands.BUILDVERSION:
							ReadBuildVersion(packet);
							break;
						case (byte)DebugSubCommands.TIMEGET:
							UnitTime = packet.ReadLong();
							break;
						case (byte)DebugSubCommands.PROTOCOL_VERSION:
							ReadProtocolVersion(packet);
							break;
						default:
							break;
					}
					break;
				case Commands.RESET_UNIT:
				case Commands.STREAM_REQUEST:
				case Commands.NESTED_COMMAND:
				case Commands.ENCAPSULATED:
					break;
				case Commands.DATETIME:
					ReadFromDateTime(packet, subCommand);
					break;
				case Commands.DIAGNOSTICS:
					ReadDiagnosticsLog(packet, subCommand);
					break;
				case Commands.FLASH_TABLE:
					ReadFlashTable(packet, randomID, subCommand);
					break;
				case Commands.COLDFIRE:
					switch (subCommand)
					{
						case (byte)ColdfireSubCommands.GET_NET_CONFIG_FILE:
							ReadColdfireGetNetConfig(packet);
							break;
						case (byte)ColdfireSubCommands.SET_NET_CONFIG_FILE:
							ReadColdfireSetNetConfig(packet);
							break;
						default:
							break;
					}
					break;
				case Commands.PRODUCTION_DATA:
					ReadProductionData(packet, subCommand);
					break;
				case Commands.COUNTS:
					// Only count log subcommands 0 to 3 reach ReadCountLog, and subcommand 2 has
					// no branch there. Its processed handle is still signalled below.
					if (subCommand <= 3)
					{
						ReadCountLog(packet, subCommand);
					}
					break;
				case Commands.RETRACKER_TGT:
					ReadTargets(packet, subCommand);
					break;
				case Commands.PEOPLE_COUNTER:
					if (subCommand == 0)
					{
						ReadResultData(packet, subCommand);
					}
					break;
				case Commands.VIDEO:
					// VideoCapabilities exists only after a build version reply has identified a
					// validation camera. Earlier video packets are dropped, but their wait handles
					// are still signalled.
					if (this.VideoCapabilities != null)
					{
						this.VideoCapabilities.ReadVideo(packet, subCommand);
					}
					break;
				default:
					break;
			}

			/// Signal that the packet has been processed
			if (m_packetProcessed.ContainsKey(dataPacket))
			{
				// Set after the switch so waiters never see partly parsed data. If a Read method
				// throws, this line is not reached and the waiting sender runs out its 20000 ms
				// limit.
				m_packetProcessed[dataPacket].Set();
			}

			return true;
		}

		#endregion // context_methods

		#region write_methods
		public void WriteDeviceDescovery(bool local, byte original_sender = 0)
		{
			PacketHeader header = CreateStandardHeader((byte)Commands.DISCOVERY_REQUEST);

			if (local == false)
			{
				header.Local = 0;
			}
			else
			{
				// A local discovery is addressed to 0 and carries the random ID, the original
				// sender and a trailing 1. A non-local discovery has no payload.
				header.Local = 1;
				header.To = 0;
			}

			Packet packet = new Packet(header);
			if (local)
			{
				packet.WriteShort(m_RandomID);
				packet.WriteByte(original_sender);
				packet.WriteByte(1);
			}
			packet.WriteFooter();
			SendPacket(packet);
		}

		/// <summary>
		/// Broadcast a device discovery on this machine to the network
		/// </summary>
		/// <remarks>
        /// This function bypasses WriteDeviceDescovery because it needs to override whether it's local or not.  This must fall through to setting the priority to 1
		/// </remarks>
		public void WriteBroadcastDeviceDescovery()
		{
			Packet packet = new Packet();

			/// Make a header
			PacketHeader header = new PacketHeader();
			// Built by hand rather than through CreateStandardHeader so that To is 0 instead of
			// this device's CanID, with Randomiser set explicitly to 0.
			header.To = 0;
			header.From = m_PCID;
			header.Command = (byte)Commands.DISCOVERY_REQUEST;
			header.Local = 0;
			header.MultiStatus = 0;
			header.Priority = 1;
			header.Randomiser = 0;

			/// Now write the header, overriding to always write as a packet
			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			packet.WriteFooter();
			SendPacket(packet);
		}

		/// <summary>
		/// Write request for list devices
		/// </summary>
		/// <returns>Success</returns>
		public bool WriteListDevices()
		{
			PacketHeader header = CreateStandardHeader((byte)Commands.LIST_DEVICES);
			Packet packet = new Packet(header);
			packet.WriteFooter();
			// TimeOut is never set in this class, so while it is still 0 this call, like every
			// other waiting request, returns true straight after sending.
			return SendAndWaitForPacket(packet, TimeOut, header.Command, 0);
		}

		/// <summary>
		/// Write request for production data
		/// </summary>
		/// <returns>Success</returns>
		public bool WriteGetProductionData()
		{
			PacketHeader header = CreateStandardHeader((byte)Commands.PRODUCTION_DATA);
			Packet packet = new Packet(header);
			byte sub = 0;
			packet.WriteByte(sub);
			packet.WriteFooter();
			return SendAndWaitForPacket(packet, TimeOut, header.Command, sub);
		}

		/// <summary>
		/// Request data on ALL valid flash table entries
		/// </summary>
		/// <returns>Success</returns>
		public bool WriteGetFlashTable()
		{
			Packet packet = new Packet();
			PacketHeader header = CreateStandardHeader(0);
			header.Command = (byte)Commands.FLASH_TABLE;
			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			packet.WriteShort(m_RandomID);
			packet.WriteByte(0);
			packet.WriteFooter();
			// Two round trips are needed. Subcommand 0 makes the device list its keys, and
			// ReadFlashTable rebuilds FlashEntries from that list before the processed handle is
			// set. Only then is the data for every listed key requested. If the first step fails,
			// the second is skipped.
			if (SendAndWaitForPacket(packet, TimeOut, header.Command, 0))
			{
				return WriteGetFlashTableEntries(FlashTable.FlashEntries);
			}
			return false;
		}

		/// <summary>
		/// Get a single flashtable entry
		/// </summary>
		/// <param name="key">Key data of entry to get</param>
		/// <param name="bWaitForReply">Request that this command wait for a reply</param>
		/// <returns>Success</returns>
		public bool WriteGetFlashTableEntry(ushort key, bool bWaitForReply = true)
		{
			List<ushort> keys = new List<ushort>();
			keys.Add(key);
			return WriteGetFlashTableEntries(keys, bWaitForReply);
		}

        /// <summary>
        /// Get a set of flashtable entries, notation fix - plural
        /// </summary>
        /// <param name="keys">A list of entries</param>
        /// <param name="bWaitForReply">Request that this command wait for a reply</param>
        /// <returns>Success</returns>
        [Obsolete("Use WriteGetFlashTableEntries(), which uses the correct pluralisation of Entry")]
		public bool WriteGetFlashTableEntrys(List<ushort> keys, bool bWaitForReply = true)
		{
            return WriteGetFlashTableEntries(keys, bWaitForReply);
        }

		/// <summary>
		/// Get a set of flashtable entries
		/// </summary>
		/// <param name="keys">A list of entries</param>
		/// <param name="bWaitForReply">Request that this command wait for a reply</param>
		/// <returns>Success</returns>
        public bool WriteGetFlashTableEntries(List<ushort> keys, bool bWaitForReply = true)
        {
            PacketHeader header = CreateStandardHeader((byte)Commands.FLASH_TABLE);

            Packet packet = new Packet(header);
            packet.WriteShort(m_RandomID);
			packet.WriteByte(1);
			foreach (ushort identity in keys)
			{
				// Key 0xffff is skipped because it marks the end of key records in flash table
				// packets.
				if (identity == 0xffff)
				{
					continue;
				}
				packet.WriteShort(identity);
			}
			packet.WriteFooter();
            // With bWaitForReply false the timeout is 0, so the call returns true once the packet
            // is written.
            return SendAndWaitForPacket(packet, bWaitForReply ? TimeOut : 0, header.Command, 1);
        }

        /// <summary>
        /// Get an entire flashtable. Obsoleted - use correctly pluralised version WriteGetFlashTableEntries()
        /// </summary>
        /// <param name="flashEntries">Collection of flash table entriese to request</param>
        /// <returns></returns>
        [Obsolete("Use WriteGetFlashTableEntries(), which uses the correct pluralisation of Entry")]
		public bool WriteGetFlashTableEntrys(ObservableCollection<BlackfinFlashEntry> flashEntries)
		{
            return WriteGetFlashTableEntries(flashEntries);
        }

		/// <summary>
		/// Get an entire flashtable
		/// </summary>
		/// <param name="flashEntries">Collection of flash table entriese to request</param>
		/// <returns></returns>
        public bool WriteGetFlashTableEntries(ObservableCollection<BlackfinFlashEntry> flashEntries)
        {
            List<ushort> keys = new List<ushort>();
            foreach (BlackfinFlashEntry entry in flashEntries)
            {
                keys.Add(entry.KeyID);
            }
            return WriteGetFlashTableEntries(keys, true);
        }

        /// <summary>
        /// Set a single entry
        /// </summary>
        /// <param name="flashEntry">Entry of the flashtable to alter</param>
        /// <returns></returns>
        public bool WriteSetFlashTableEntry(BlackfinFlashEntry flashEntry)
        {
            List<BlackfinFlashEntry> entrys = new List<BlackfinFlashEntry>();
            entrys.Add(flashEntry);
            return WriteSetFlashTableEntries(entrys);
        }

        /// <summary>
        /// Set a subset of entries. Obsoleted. Use WriteSetFlashTableEntries() instead - correct pluralisation
        /// </summary>
        /// <param name="ids">List of id shorts to set. Entries that don't exist in the flashtable are skipped</param>
        /// <returns></returns>
        [Obsolete("Use WriteSetFlashTableEntries(), which uses the correct pluralisation of Entry")]
        public bool WriteSetFlashTableEntrys(List<ushort> ids)
        {
            return WriteSetFlashTableEntries(ids);
        }

		/// <summary>
		/// Set a subset of entries
		/// </summary>
		/// <param name="ids">List of id shorts to set. Entries that don't exist in the flashtable are skipped</param>
		/// <returns></returns>
        public bool WriteSetFlashTableEntries(List<ushort> ids)
        {
            List<BlackfinFlashEntry> entrys = new List<BlackfinFlashEntry>();

            foreach (ushort identity in ids)
            {
                if (identity == 0xffff)
                {
                    continue;
                }
                BlackfinFlashEntry entry = FlashTable.FindFlashEntry(identity);
                if (entry != null)
                {
                    entrys.Add(entry);
                }
            }

            return WriteSetFlashTableEntries(entrys);
        }

        /// <summary>
        /// Attempts to update the blackfin flash tabe entry 
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        public bool WriteSetFlashTableEntries(List<BlackfinFlashEntry> entries)
        {
            PacketHeader header = CreateStandardHeader((byte)Commands.FLASH_TABLE);

            Packet packet = new Packet(header);
            packet.WriteShort(m_RandomID);
            packet.WriteByte(2);
            foreach (BlackfinFlashEntry entry in entries)
            {
                //This protects against the situation where the device is using
                //old keys
                if(entry.KeyID==0xFFFF)
                {
                    continue;
                }
                // Each record is the key, the size, then exactly KeySize bytes from Data, so Data
                // must hold at least KeySize bytes. A size of 0 sends no data bytes, which
                // DefaultFlashEntry relies on.
                packet.WriteShort(entry.KeyID);
                packet.WriteShort(entry.KeySize);
                for (int index = 0; index < entry.KeySize; index++)
                {
                    packet.WriteByte(entry.Data[index]);
                }
            }
            // Key 0xffff with size 0 ends the record list.
            packet.WriteShort(0xffff);
            packet.WriteShort((short)0);
            packet.WriteFooter();

            // Stamped before sending. ReadFlashTableReportExistence compares against this time to
            // decide whether a report arrived within TimeOut of this write.
            m_nLastFlashSetTime = Environment.TickCount;

            return SendAndWaitForPacket(packet, TimeOut, header.Command, 2);
        }

        /// <summary>
        /// Set a subset of flashtable entries in a promiscuous mode, to allow flashtable data to be downloaded whilst a device is going in to warm up. Dangerous as it doesn't check the device is still there
        /// </summary>
        /// <param name="ids">List of ids</param>
        /// <param name="delay">Delay in secs before a flash write occurs</param>
        /// <returns></returns>
		public bool WriteSetFlashTableEntriesDelayed(List<ushort> ids, byte delay)
		{
			List<BlackfinFlashEntry> entrys = new List<BlackfinFlashEntry>();

			foreach (ushort identity in ids)
			{
				if (identity == 0xffff)
				{
					continue;
				}
				BlackfinFlashEntry entry = FlashTable.FindFlashEntry(identity);
				if (entry != null)
				{
					entrys.Add(entry);
				}
			}

			return WriteSetFlashTableEntriesDelayed(entrys, delay);
		}

        /// <summary>
        /// Set a subset of flashtable entries in a promiscuous mode, to allow flashtable data to be downloaded whilst a device is going in to warm up. Dangerous as it doesn't check the device is still there
        /// </summary>
        /// <param name="entries">List of entries</param>
        /// <param name="delay">Delay in secs before a flash write occurs</param>
        /// <returns></returns>
		public bool WriteSetFlashTableEntriesDelayed(List<BlackfinFlashEntry> entries, byte delay)
		{
			PacketHeader header = CreateStandardHeader((byte)Commands.FLASH_TABLE);
			Packet packet = new Packet(header);
			packet.WriteShort(m_RandomID);
			// Subcommand 8 has the same layout as the plain set (subcommand 2), except for the
			// delay byte inserted before the records.
			packet.WriteByte(8);
			packet.WriteByte(delay);				// So many seconds before we write the items to flash
			foreach (BlackfinFlashEntry entry in entries)
			{
				//This protects against the situation where the device is using
				//old keys
				if(entry.KeyID==0xFFFF)
				{
					continue;
				}
				packet.WriteShort(entry.KeyID);
				packet.WriteShort(entry.KeySize);
				for(int index = 0;index < entry.KeySize;index++){
					packet.WriteByte(entry.Data[index]);
				}
			}
			packet.WriteShort(0xffff);
			packet.WriteShort((short)0);
			packet.WriteFooter();

			m_nLastFlashSetTime = Environment.TickCount;

			return SendAndWaitForPacket(packet, TimeOut, header.Command, 8); 
		}

		/// <summary>
		/// Write the current flashtable to permanent storage
		/// </summary>
		/// <returns>Success</returns>
		public bool WriteFlashWriteTable()
		{
			Packet packet = new Packet();
			PacketHeader header = CreateStandardHeader(0);
			header.Command = (byte)Commands.FLASH_TABLE;
			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			packet.WriteShort(m_RandomID);
			packet.WriteByte(3);
			packet.WriteFooter();
			return SendAndWaitForPacket(packet, TimeOut, header.Command, 3);
		}

        /// <summary>
        /// Reset an entry to its default pattern
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
		public bool DefaultFlashEntry(ushort key)
		{
			BlackfinFlashEntry entry = new BlackfinFlashEntry();
			entry.KeyID = key;
			// A zero size sends the key followed by a zero length and no data.
			entry.KeySize = 0;
			return WriteSetFlashTableEntry(entry);
		}

		/// <summary>
		/// Reset the whole flashtable
		/// </summary>
		/// <returns>Success</returns>
		public bool WriteFlashReset()
		{
			Packet packet = new Packet();
			PacketHeader header = CreateStandardHeader(0);
			header.Command = (byte)Commands.FLASH_TABLE;
			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			packet.WriteShort(m_RandomID);
			packet.WriteByte(4);
			packet.WriteFooter();
			return SendAndWaitForPacket(packet, TimeOut, header.Command, 4);
		}

		/// <summary>
		/// Get the world information properties
		/// </summary>
		/// <returns>Success</returns>
		public bool WriteWorldInfo()
		{
			Packet packet = new Packet();
			PacketHeader header = CreateStandardHeader(0);
			header.Command = (byte)Commands.WORLD_INFO;
			byte sub = 0;
			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			packet.WriteByte(sub);
			packet.WriteFooter();
			return SendAndWaitForPacket(packet, TimeOut, header.Command, sub);
		}

		/// <summary>
		/// Get extended world information.
		/// </summary>
		/// <returns>Success</returns>
		public bool WriteWorldInfoExtended()
		{
			Packet packet = new Packet();
			PacketHeader header = CreateStandardHeader(0);
			header.Command = (byte)Commands.WORLD_INFO;
			byte sub = 2;
			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			packet.WriteByte(sub);
			packet.WriteFooter();
			return SendAndWaitForPacket(packet, TimeOut, header.Command, sub);
		}

		/// <summary>
		/// Reset the Extended world to the top left corner
		/// </summary>
		public void WriteWorldInfoReset()
		{
			Packet packet = new Packet();
			PacketHeader header = new PacketHeader();
			// Uses a hand-built header with To 0 and priority 3 instead of this device's CanID,
			// and does not wait for a reply.
			header.To = 0;
			header.From = m_PCID;
			header.Local = 0;
			header.MultiStatus = 0;
			header.Priority = 3;
			header.Command = (byte)Commands.WORLD_INFO;
			byte sub = 4;
			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			packet.WriteByte(sub);
			packet.WriteByte(3);
			packet.WriteFooter();
			SendPacket(packet);
		}

		/// <summary>
		/// Get the path map of a specific world
		/// </summary>
		/// <param name="type">Type of map</param>
		/// <param name="ID">Entry of map</param>
		public void WriteWorldInfoPathMapAsync(RTCCMapType type, byte ID)
		{
			Packet packet = new Packet();
			PacketHeader header = CreateStandardHeader(0);
			header.Priority = 3;
			header.Command = (byte)Commands.WORLD_INFO;
			byte sub = 3;
			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			packet.WriteByte(sub);
			packet.WriteByte((byte)type);
			packet.WriteByte(ID);
			packet.WriteFooter();
			SendPacket(packet);
		}

		/// <summary>
		/// Clear all stats on the unit
		/// </summary>
		/// <returns>Success</returns>
		public bool WriteResetStreamCounts()
		{
			Packet packet = new Packet();
			PacketHeader header = CreateStandardHeader(0);
			header.Command = (byte)Commands.PEOPLE_COUNTER;
			byte sub = 1;
			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			packet.WriteByte(sub);
			packet.WriteFooter();
			return SendAndWaitForPacket(packet, TimeOut, header.Command, sub);
		}

		/// <summary>
		/// Send a stream (automatic, asynchronous) request to the device
		/// </summary>
		/// <param name="data">Parameters of the data stream request</param>
		public void WriteStreamRequest(StreamData data)
		{
			Packet packet = new Packet();
			PacketHeader header = CreateStandardHeader(0);
			byte sub = 0;
			header.Command = (byte)Commands.STREAM_REQUEST;
			
			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			/// Periodic data requests Only, no encapsulated stream requests 
			packet.WriteShort((short)data.period);
			packet.WriteShort(data.timeout);
			packet.WriteByte(data.subcommand);
			packet.WriteByte(data.trigger);
			// This byte packs the command code into the upper six bits and the priority into the
			// lower two. For command code 35 and priority 3: 35 << 2 = 140, OR 3 gives 143 (0x8F).
			// Command codes above 63 and priorities above 3 lose their high bits.
			sub = (byte)(data.commandcode & 0x3f);
			sub = (byte)(sub << 2);
			sub |= (byte)(data.priority & 0x03);
			packet.WriteByte(sub);
			// 1 marks a periodic request. WriteSingleStreamRequest sends 2 for a one-shot request.
			packet.WriteByte(1);
			packet.WriteFooter();
			SendPacket(packet);
			// Stamped after sending, so ClockObject measures its half-second gap from the last
			// request actually written.
			data.lastreq = DateTime.Now.Ticks;
		}

		/// <summary>
		/// Send a stream (single shot) request to the device, similar to WriteStreamRequest, except it is always one shot
		/// </summary>
		/// <param name="data">Parameters of the data stream request</param>
		/// <returns>Success</returns>
		public bool WriteSingleStreamRequest(StreamData data)
		{
			Packet packet = new Packet();
			PacketHeader header = CreateStandardHeader(0);
			byte sub = 0;
			header.Command = (byte)Commands.STREAM_REQUEST;
			
			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			/// Data requests
			packet.WriteShort((short)data.period);
			packet.WriteShort(data.timeout);
			packet.WriteByte(data.subcommand);
			packet.WriteByte(data.trigger);
			sub = (byte)(data.commandcode & 0x3f);
			sub <<= 2;
			sub |= (byte)(data.priority & 0x03);

			packet.WriteByte(sub);
			packet.WriteByte(2);
			packet.WriteFooter();
			// The reply to a one-shot request arrives as the streamed command itself. The wait is
			// therefore keyed on the stream's command code and subcommand, not on STREAM_REQUEST.
			return SendAndWaitForPacket(packet, TimeOut, data.commandcode, data.subcommand);
		}

        /// <summary>
        /// Asks for count data within a specified range of the count log
        /// </summary>
        /// <param name="firstEntry"></param>
        /// <param name="lastEntry"></param>
        /// <returns></returns>
		public bool WriteGetCountLog(uint firstEntry, uint lastEntry)
        {
			Packet packet = new Packet();
			PacketHeader header = CreateStandardHeader(0);
			header.Command = (byte)Commands.COUNTS;
			byte sub = 0;
			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			packet.WriteByte(sub);
			packet.WriteLong(firstEntry);
			packet.WriteLong(lastEntry);
			packet.WriteFooter();
			return SendAndWaitForPacket(packet, TimeOut, header.Command, sub);
		}

        /// <summary>
        /// Asks for count entry data between DateTimes
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public bool WriteGetCountLogByTime(uint startTime, uint endTime)
        {
            Packet packet = new Packet();
            PacketHeader header = CreateStandardHeader(0);
            header.Command = (byte)Commands.COUNTS;
            byte sub = 3;
            packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
            packet.WriteByte(sub);
            packet.WriteLong(startTime);
            packet.WriteLong(endTime);
            packet.WriteFooter();
            return SendAndWaitForPacket(packet, TimeOut, header.Command, sub);
        }

        /// <summary>
        /// Asks for a count log's info
        /// </summary>
        /// <returns></returns>
        public bool WriteGetCountLogInfo()
        {
            Packet packet = new Packet();
            PacketHeader header = CreateStandardHeader(0);
            header.Command = (byte)Commands.COUNTS;
            byte sub = 1;
            packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
            packet.WriteByte(sub);
            packet.WriteFooter();
            return SendAndWaitForPacket(packet, TimeOut, header.Command, sub);
        }

        /// <summary>
        /// Asks for a count log to be cleared
        /// </summary>
        /// <returns></returns>
        public bool WriteClearCountLog()
        {
            Packet packet = new Packet();
            PacketHeader header = CreateStandardHeader(0);
            header.Command = (byte)Commands.COUNTS;
            byte sub = 2;
            packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
            packet.WriteByte(sub);
            packet.WriteFooter();
            return SendAndWaitForPacket(packet, TimeOut, header.Command, sub);
        }

        /// <summary>
        /// Asks for the protocol version of the blackfin device
        /// </summary>
        /// <returns></returns>
        public bool WriteGetProtocolVersion()
        {
            Packet packet = new Packet();
            PacketHeader header = CreateStandardHeader(0);
            header.Command = (byte)Commands.DEBUG;
            byte sub = 6;
            packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
            packet.WriteByte(sub);
            packet.WriteFooter();
            return SendAndWaitForPacket(packet, TimeOut, header.Command, sub);
        }

        /// <summary>
        /// Ask for entries within the device log
        /// </summary>
        /// <param name="firstEntry"></param>
        /// <param name="lastEntry"></param>
        /// <returns></returns>
		public bool WriteGetDiagnosticsLog(uint firstEntry, uint lastEntry)
		{
			Packet packet = new Packet();
			PacketHeader header = CreateStandardHeader(0);
			header.Command = (byte)Commands.DIAGNOSTICS;
			byte sub = 16;
			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			packet.WriteByte(sub);
			packet.WriteLong(firstEntry);
			packet.WriteLong(lastEntry);
			packet.WriteFooter();
			return SendAndWaitForPacket(packet, TimeOut, header.Command, sub);
		}

		/// <summary>
		/// Ask for amount of entries in each Stringtable index
		/// </summary>
		/// <returns></returns>
		public bool WriteGetDiagnosticsLogMessageCounts()
		{
			Packet packet = new Packet();
			PacketHeader header = CreateStandardHeader(0);
			header.Command = (byte)Commands.DIAGNOSTICS;
			byte sub = 17;
			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			packet.WriteByte(sub);
			packet.WriteFooter();
			return SendAndWaitForPacket(packet, TimeOut, header.Command, sub);
		}

		/// <summary>
		/// Ask for a Stringtable
		/// </summary>
		/// <param name="ids"> List of UIDs to get, use empty list to ask for all </param>
		/// <returns></returns>
		public bool WriteGetDiagnosticsLogMessageStrings(List<uint> ids)
		{
			Packet packet = new Packet();
			PacketHeader header = CreateStandardHeader(0);
			header.Command = (byte)Commands.DIAGNOSTICS;
			byte sub = 19;
			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			packet.WriteByte(sub);
			// The count is sent as a 16-bit value, and 0 asks for every string. Each requested ID
			// follows as four bytes.
			packet.WriteShort((short)ids.Count); //0 for Get-All
			foreach(uint id in ids)
			{
				packet.WriteLong(id);
			}
			packet.WriteFooter();
			return SendAndWaitForPacket(packet, TimeOut, header.Command, sub);
		}

        /// <summary>
        /// Ask for a the 'error level' of the device. This is an indicator of the number of critical/fatal messages that it has within its device log
        /// </summary>
        /// <returns></returns>
		public bool WriteGetErrorLevel()
		{
			Packet packet = new Packet();
			PacketHeader header = CreateStandardHeader(0);
			header.Command = (byte)Commands.DIAGNOSTICS;
			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			packet.WriteByte(64);
			packet.WriteFooter();
			return SendAndWaitForPacket(packet, TimeOut, header.Command, 64);
		}

        /// <summary>
        /// Ask for information on the device log - Oldest Entry, First Entry and Next Entry
        /// </summary>
        /// <returns></returns>
		public bool WriteGetDiagnosticsLogInfo()
		{
			Packet packet = new Packet();
			PacketHeader header = CreateStandardHeader(0);
			// The local log is emptied before asking. The subcommand 18 reply clears it again
			// before storing the new positions.
			DeviceLog.Entries.Clear();
			DeviceLog.FirstEntry = 0;
			DeviceLog.NextEntry = 0;
			DeviceLog.OldestEntry = 0;
			header.Command = (byte)Commands.DIAGNOSTICS;
			byte sub = 18;
			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			packet.WriteByte(sub);
			packet.WriteFooter();
			return SendAndWaitForPacket(packet, TimeOut, header.Command, sub);
		}

        /// <summary>
        /// Ask to clear the Internal diagnostics log
        /// </summary>
        /// <returns></returns>
		public bool WriteGetDiagnosticsLogClear()
		{
			Packet packet = new Packet();
			PacketHeader header = CreateStandardHeader(0);
			header.Command = (byte)Commands.DIAGNOSTICS;
			byte sub = 20;
			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			packet.WriteByte(sub);
			packet.WriteFooter();
			return SendAndWaitForPacket(packet, TimeOut, header.Command, sub);
		}

		/// <summary>
		/// Get the build version of this blackfin device
		/// </summary>
        /// <param name="bWaitForResponse"> Wait for the response</param>
		/// <returns>Success</returns>
		public bool WriteGetBuildVersion(bool bWaitForResponse = true)
		{
			Packet packet = new Packet();
			PacketHeader header = CreateStandardHeader(0);
			header.Command = (byte)Commands.DEBUG;
			byte sub = 2;
			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			packet.WriteByte(sub);
			packet.WriteFooter();
            if (!bWaitForResponse)
            {
                SendPacket(packet);
                // Without a wait, true only means the packet was written.
                return true;
            }
            else
            {
                return SendAndWaitForPacket(packet, TimeOut, header.Command, sub);
            }
		}

        /// <summary>
        /// Get/Set the time on the device
        /// </summary>
        /// <param name="write">False for Get, True for Set</param>
        /// <param name="ixtaRia"></param>
        /// <returns></returns>
		public bool WriteDateTime(bool write, uint ixtaRia)
		{
			Packet packet = new Packet();
			PacketHeader header = CreateStandardHeader(0);
			header.Command = (byte)Commands.DATETIME;
			byte sub = (byte)(write == false ? 0 : 1);
			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			packet.WriteByte(sub);
            // The value is sent for both get and set.
            packet.WriteLong(ixtaRia);
			packet.WriteFooter();
			return SendAndWaitForPacket(packet, TimeOut, header.Command, sub);
		}


        /// <summary>
        /// Turn off the device's LEDs. This function does not wait for a response
        /// </summary>
		public void WriteTurnOffLEDs()
		{
			Packet packet = new Packet();
			PacketHeader header = CreateStandardHeader(0);
			header.Command = (byte)Commands.DEBUG;
			byte sub = 1;
			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			packet.WriteByte(sub);
			packet.WriteShort(m_RandomID);
			packet.WriteLong(80u);		// Colour
			packet.WriteLong(80u);		// Combined colours
			packet.WriteFooter();
			SendPacket(packet);
		}

        /// <summary>
        /// Get the device to start flashing its LEDs. This function does not wait for a response, it assumes that it is a terminating command - such as ResetUnit.
        /// </summary>
		public void WriteFlashLEDs()
		{
			UInt32 test = 0x05028001;
			Packet packet = new Packet();
			PacketHeader header = CreateStandardHeader(0);
			header.Command = (byte)Commands.DEBUG;
			byte sub = 1;
			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			packet.WriteByte(sub);
			packet.WriteShort(m_RandomID);
			packet.WriteLong(test);
			packet.WriteLong(test);
			packet.WriteFooter();
			SendPacket(packet);
		}

        /// <summary>
        /// Request the device to reset itself. This function does not wait for a response, it assumes that it is a terminating command - such as ResetUnit.
        /// </summary>
		public void WriteResetUnit()
		{
			Packet packet = new Packet();
			PacketHeader header = CreateStandardHeader(0);
			header.Command = (byte)Commands.RESET_UNIT;
			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			packet.WriteFooter();
			SendPacket(packet);
		}
        #endregion // write_methods

        #region post_methods
        /// <summary>
        /// Send the IDs of the diagnostic table entries that should be active
        /// </summary>
        /// <param name="entryIds">IDs of the diagnostic table entries</param>
        /// <returns></returns>
		public bool WriteDiagnosticsTableSetActiveEntries(List<UInt16> entryIds)
		{
			Packet packet = new Packet();
			PacketHeader header = CreateStandardHeader(0);
			header.Command = (byte)Commands.DIAGNOSTICS;
			byte sub = 33;

			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			packet.WriteByte(sub);
			// The count travels in a single byte, so the list must hold at most 255 IDs. Each ID
			// is followed by one padding byte, making three bytes per entry.
			packet.WriteByte((Byte)entryIds.Count);

			foreach (UInt16 id in entryIds)
			{
				packet.WriteShort(id);
				packet.WriteByte(0); //unused
			}

			packet.WriteFooter();
			return SendAndWaitForPacket(packet, TimeOut, header.Command, sub);
		}

        /// <summary>
        /// Get the network configuration of this device
        /// </summary>
        /// <returns></returns>
		public bool WriteGetColdfireNetConfig()
		{
			Packet packet = new Packet();
			PacketHeader header = CreateStandardHeader(0);

			header.Command = (byte)Commands.COLDFIRE;
			byte sub = 4;
			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			packet.WriteByte(sub);
			packet.WriteFooter();
			// Cleared before sending so GetPassed becomes true only through a fresh reply handled
			// by ReadColdfireGetNetConfig.
			m_coldfireData.GetPassed = false;
			return SendAndWaitForPacket(packet, TimeOut, header.Command, sub);
		}

        /// <summary>
        /// Set the network configuration of this device
        /// </summary>
        /// <param name="bSkipWait">Don't wait for a reply - the new configuration will terminate the communications link</param>
        /// <returns></returns>
        public bool WriteSetColdfireNetConfig(bool bSkipWait = false)
		{
			Packet packet = new Packet();
			PacketHeader header = CreateStandardHeader(0);
			header.Command = (byte)Commands.COLDFIRE;
			byte sub = 5;

			packet.WriteHeader(header, BlackfinConnectionPoint.PRODUCT_ID, true);
			packet.WriteByte(sub);
		
			byte[] data = m_coldfireData.GetData();
			for (int i = 0; i < data.Length; i++)
			{
				packet.WriteByte(data[i]);
			}

			packet.WriteFooter();
			// Cleared before sending so SetPassed reflects only the status in this request's
			// reply.
			m_coldfireData.SetPassed = false;

			if (bSkipWait == true)
			{
				SendPacket(packet);
				// Returns false after sending when the wait is skipped, so the result does not
				// indicate success in that mode.
				return false;
			}

			return SendAndWaitForPacket(packet, TimeOut, header.Command, sub);
		}
#endregion // post_methods

        #region private
        /// <summary>
        /// Wraaper function to allow a packet to be sent without having to call the appropriate function
        /// </summary>
        /// <param name="packet">Formatted packet to send to the device</param>
        private void SendPacket(Packet packet)
        {
            // Command and subcommand 0 with a zero timeout. This still registers a handle pair
            // under the (0, 0) key.
            SendAndWaitForPacket(packet, 0, 0, 0);
        }

		/// <summary>
		/// Wrapper function to send a packet and wait for a synchronous packet to be returned in response
		/// </summary>
		/// <param name="packet">Packet to send</param>
		/// <param name="timeout">How long should the function wait for a reply in milliseconds</param>
		/// <param name="command">The command of the expecting packet</param>
		/// <param name="subcommand">The sub command of the expecting packet (0 for non-nested commands)</param>
		/// <returns>Success</returns>
		private bool SendAndWaitForPacket(Packet packet, int timeout, byte command, byte subcommand)
		{
			packet.GetHeaderOutgoing();

			/// Sanity check
            if (m_bEnabled == false)
            {
                return false;
            }
            // After CleanupVirtualBlackfin both dictionaries are null, so every later send fails
            // here without writing anything. A disabled instance fails the same way.
            if (m_packetProcessed == null)
            {
                return false;
            }
            if(m_packetReceived == null)
            {
                return false;
            }

			/// Make the packet ID and data
			PacketWaitData dataPacket = new PacketWaitData(command, subcommand);

			// There is one pair of wait handles for each command and subcommand, shared by every
			// request that expects that reply. The lookup relies on PacketWaitData comparing equal
			// for equal command and subcommand. Entries go into both dictionaries together and
			// stay until CleanupVirtualBlackfin, so the else branch always finds a match in
			// m_packetProcessed too.
			System.Threading.AutoResetEvent waitHandleReceived = null;
			System.Threading.AutoResetEvent waitHandleProcessed = null;

			/// Check if we're waiting for a reply of this type, and setup structures if not
			if (!m_packetReceived.ContainsKey(dataPacket))
			{
				waitHandleReceived = new System.Threading.AutoResetEvent(false);
				m_packetReceived.Add(dataPacket, waitHandleReceived);

				waitHandleProcessed = new System.Threading.AutoResetEvent(false);
				m_packetProcessed.Add(dataPacket, waitHandleProcessed);
			}
			else
			{
				waitHandleReceived = m_packetReceived[dataPacket];
				waitHandleProcessed = m_packetProcessed[dataPacket];
			}

			// Both handles are AutoResetEvents, and a reply that arrived while nobody was waiting
			// leaves its handle signalled. Resetting before the write stops such a leftover signal
			// from satisfying this request.
			waitHandleReceived.Reset();
			waitHandleProcessed.Reset();

			/// Write packet
			if (WriteDataEvent != null)
			{
				// The packet is only handed to WriteDataEvent subscribers. With none attached
				// nothing goes out, yet a zero timeout still reports success.
				WriteDataEvent(this, new BlackfinEventArgs<Packet>(packet));
			}
			// A zero timeout means send and return. The handles are still created and reset, but
			// the method returns true straight after the write. SendPacket and the bWaitForReply
			// and bWaitForResponse flags all depend on this.
			if (timeout == 0)
			{
				return true;
			}

			/// Wait for reception, then wait for the packet to be processed
			if (!waitHandleReceived.WaitOne(new TimeSpan(0, 0, 0, 0, timeout)))
			{
				return false;
			}
			// The reply is awaited in two stages. The received handle is set as soon as
			// ProcessPacketFromID matches the packet, before any parsing. The processed handle is
			// set only after the Read method has updated state, so a true result means properties
			// such as FlashTable or DeviceLog already reflect the reply. This second stage has a
			// fixed limit of 20000 ms, independent of TimeOut.
			return waitHandleProcessed.WaitOne(new TimeSpan(0, 0, 0, 0, 20000));
		}
		#endregion // private

            #region reads

		private void ReadListDevices(Packet packet)
		{
			while (true)
			{
				ListDevicesCommsStruct device = new ListDevicesCommsStruct();
				device.address = packet.ReadByte();
				// Each record is the address, the interface, a four-byte last-seen value and a
				// two-byte random ID. An address of 0 ends the list.
				if (device.address <= 0)
				{
					break;
				}
				device.iface = packet.ReadByte();
				device.lastseen = packet.ReadLong();
				device.randomid = packet.ReadShort();
			}
		}


		private void ReadText(Packet packet)
		{
			char b;
			string textout = "";
			try
			{
				b = 'f';
				// Reads up to a NUL byte. Text cut short by the end of the packet is still
				// printed.
				while (b != 0)
				{
					b = (char)packet.ReadByte();
					if (b != 0)
					{
						textout = textout + b;
					}
				}
			}
			catch (System.Exception)
			{
			}
			Console.WriteLine(textout);
		}
		
		internal void ReadWorldInfo(Packet packet, byte subCommand)
		{
			// Signals both handles for command 37 without parsing any data, so a sender waiting on
			// that key returns as soon as this is called.
			PacketWaitData dataPacket = new PacketWaitData(37, subCommand);
			if (m_packetReceived.ContainsKey(dataPacket))
			{
				m_packetReceived[dataPacket].Set();
			}

			if (m_packetProcessed.ContainsKey(dataPacket))
			{
				// Signal the WaitHandle here
				m_packetProcessed[dataPacket].Set();
			}
		}

		private void ReadArray(Packet packet)
		{
			int Index;
			byte b = packet.ReadByte();
			// The top bit of the first byte is masked off, and a 16-bit field follows before the
			// array. Up to 256 values are read, stopping early at the end of the packet.
			byte subCommand = (byte)(0x7f & b);
			packet.ReadShort();
			if (subCommand == 0)
			{
				try
				{
					Index = 0;
					while (Index < 256)
					{
						m_ArrayOut[Index] = (short)packet.ReadShort();
						Index++;
					}
				}
				catch (System.IO.EndOfStreamException)
				{
				}
			}
		}

		private SimpleTargetCommsStruct ReadTargets(Packet packet, byte subCommand)
		{
			SimpleTargetCommsStruct readTargets = null;

			try
			{
				/// Subcommand 1 returns the new style of data, which is in list order, removing the need for the tracker ID requests to allow target geometry fixup
				if (subCommand == 1)
				{

					readTargets = new SimpleTargetCommsStruct();
					readTargets.m_TargetCount = packet.ReadShort();
					readTargets.m_SimpleTargetList.Clear();
					// Every known target is marked stale first. Those not named in this packet are
					// removed after the loop.
					foreach (SimpleTarget existingTarget in m_SimpleTargetList)
					{
						existingTarget.Data.TargetUpdated = false;
					}

					/// Get the target data from the unit
					for (int i = 0; i < readTargets.m_TargetCount; i++)
					{
						byte status = packet.ReadByte();
						UInt16 uLocalTargetId = packet.ReadShort();
						SimpleTargetData data = new SimpleTargetData();

						bool bNewTarget = false;
						data.TargetId = uLocalTargetId;
						data.TargetStatus = status;
						data.TargetX = (Int16)packet.ReadShort();
						data.TargetY = (Int16)packet.ReadShort();
						data.TargetUpdated = true;

						/// Search for ourselves in the existing list (if any)
						SimpleTarget myTarget = null;

						foreach (SimpleTarget existingTarget in m_SimpleTargetList)
						{
							if (existingTarget.Data.TargetId == uLocalTargetId)
							{
								myTarget = existingTarget;
								// bNewTarget is set when an existing target with the same ID is
								// found. A new SimpleTarget is added only when it stays false.
								bNewTarget = true;
								break;
							}
						}

						/// Add oursleves to the existing list if we didn't exist
						if (bNewTarget == false)
						{
							SimpleTarget newTarget = new SimpleTarget();
							newTarget.Data = data;
							m_SimpleTargetList.Add(newTarget);
						}
						else
						{
							myTarget.Data = data;
						}
					}

					int readIndex = 0;
					// The index advances only when a target is kept, because Remove shifts the
					// following targets down.
					while (readIndex < m_SimpleTargetList.Count)
					{
						SimpleTarget target = m_SimpleTargetList[readIndex];
						if (target.Data.TargetUpdated == false)
						{
							m_SimpleTargetList.Remove(target);
							target.Cleanup();
							target = null;
						}
						else
						{
							readIndex++;
						}
					}

					if (TargetPacketReceivedEvent != null)
					{
						TargetPacketReceivedEvent(this, new BlackfinEventArgs<SimpleTargetCommsStruct>(readTargets));
					}
				}
			}
			catch (System.IO.EndOfStreamException)
			{
				// A truncated packet returns null, skips the pruning and raises no event. Targets
				// read before the break keep their new data, and the rest stay marked stale until
				// the next complete packet.
				readTargets = null;
			}

			return readTargets;
		}

		private ResultDataCommsStruct ReadResultData(Packet packet, byte subCommand)
		{
			try
			{
				ResultDataCommsStruct data = new ResultDataCommsStruct();
				// Counts are four-byte values, read while at least four bytes remain. The whole
				// ResultData object is replaced rather than merged.
				while (packet.GetPacketSize() - packet.GetCurrentReadPosition() >= 4)
				{
					data.Counts.Add(packet.ReadLong());
				}

				ResultData = data;

				if (CurrentCountDataEvent != null)
				{
					CurrentCountDataEvent(this, new BlackfinEventArgs<ResultDataCommsStruct>(data));
				}
			}
			catch (System.IO.EndOfStreamException)
			{
			}

			return m_ResultData;
		}


		private void ReadFlashTable(Packet packet, ushort randomID, byte subCommand)
		{
			// Replies whose random ID differs from this instance's are ignored.
			// ProcessPacketFromID has already signalled the received handle, and it signals the
			// processed handle after this returns.
			if (m_RandomID != randomID)
			{
				return;
			}
			try
			{
				switch (subCommand)
				{
					case 0:
						{
							// Subcommand 0 replaces the table with a count followed by that many
							// keys. The entries' data arrive later through subcommand 1.
							m_flashTable.ClearTable();
							ushort totalEntries = packet.ReadShort();
							ushort count = 0;
							while (count < totalEntries)
							{
								ushort identity = packet.ReadShort();
								m_flashTable.AddEntry(identity);
								count++;
							}
						}
						break;
					case 1:
						{
							byte[] data = null;
							// Subcommand 1 holds key, size and data records. Reading stops at key
							// 0xffff or once two or fewer bytes remain unread.
							while (packet.GetPacketSize() - packet.GetCurrentReadPosition() > 2)
							{
								ushort identity = packet.ReadShort();
								if (identity == 0xffff)
								{
									break;
								}
								ushort datasize = packet.ReadShort();
								data = new byte[datasize];
								int op;
								for (op = 0; op < datasize; op++)
								{
									data[op] = packet.ReadByte();
								}
								m_flashTable.UpdateEntry(identity, datasize, data);
							}
						}
						break;
					case 2:
						{
							/// Response to an update flash only to the device that proposed an update
							byte b = packet.ReadByte();
							packet.ReadByte();
							// The first byte is the device address reported in the reply. If it
							// differs from the current CanID, UpdateIDs changes it and raises
							// CanIDChangingEvent.
							if (b != m_AddressID)
							{
								UpdateIDs(b, randomID);
							}

							// A set leaves the table programmed but not permanent. Only subcommand
							// 3, the flash write, marks it permanent.
							FlashTable.Programmed = true;
							FlashTable.Permanent = false;
						}
						break;
					case 3:
						FlashTable.Permanent = true;
						break;
					case 4:
						{
							byte b = packet.ReadByte();
							if (b != m_AddressID)
							{
								UpdateIDs(b, randomID);
							}

							FlashTable.Programmed = true;
							FlashTable.Permanent = false;
						}
                        break;
                    /// Non-actionable
                    default:
                        break;
				}
			}
			catch (System.Exception)
			{
			}
		}

		private void ReadCountLog(Packet packet, byte subCommand)
		{
			UInt32 readvalue;
			if (subCommand == 0)
			{
				// The first long is the index of the first entry, and each following entry takes
				// the next index.
				readvalue = packet.ReadLong();
				try
				{
					while (packet.GetPacketSize() - packet.GetCurrentReadPosition() > 2)
					{
						// The size byte counts itself, the type byte and the four-byte timestamp,
						// so 6 is removed to get the data length. A size of 18 leaves 12 data
						// bytes.
						byte size = (byte)(packet.ReadByte() - ((byte)2 * 3)); //subtract the size, entrytype(byte) and countlog-timestamp(uint)
						byte type = packet.ReadByte();
						UInt32 timestamp = packet.ReadLong();

						LogEntry cle = new LogEntry();
						cle.TimeStamp = timestamp;
						cle.Type = type;
						cle.Size = size;
						cle.Data = new byte[size];
						UInt32 index = 0;
						while (index < size)
						{
							cle.Data[index] = packet.ReadByte();
							index++;
						}
						
						// Locked because other code also reads CountLog's entries. An entry
						// already stored at the same index is replaced.
						lock (CountLog)
						{
							if (CountLog.Entries.ContainsKey(readvalue))
							{
								CountLog.Entries.Remove(readvalue);
								CountLog.Entries.Add(readvalue, cle);
							}
							else
							{
								CountLog.Entries.Add(readvalue, cle);
							}
						}
						readvalue++;
					}
				}
				catch (System.IO.EndOfStreamException)
				{
				}

				// Raised even when the packet ended early, covering the entries stored so far.
				CountLog.EntryUpdated();
			}
			else if (subCommand == 1)
			{
				// Subcommands 1 and 3 both reply with the oldest, first and next positions, as
				// three longs in that order.
				CountLog.OldestEntry = packet.ReadLong();
				CountLog.FirstEntry = packet.ReadLong();
				CountLog.NextEntry = packet.ReadLong();
			}
			else if (subCommand == 3)
			{
				CountLog.OldestEntry = packet.ReadLong();
				CountLog.FirstEntry = packet.ReadLong();
				CountLog.NextEntry = packet.ReadLong();
			}
		}


        /// <summary>
        /// Custom function to deal with the specific DiagnosticLog packets
        /// </summary>
		private void ReadDiagnosticsLog(Packet packet, byte subcommand)
		{
			if (subcommand == 64)
			{
				// ErrorLevel's private setter raises no notification, so it is raised here
				// instead.
				ErrorLevel = packet.ReadLong();

                NotifyPropertyChanged("ErrorLevel"); 
                return;
			}
			else if (subcommand == 16)
			{
				UInt32 readvalue = packet.ReadLong();
				try
				{
					while (packet.GetPacketSize() - packet.GetCurrentReadPosition() > 2)
					{
						byte[] headerdata = new byte[8];
						int headerdataindex = 0;

						while (headerdataindex < 8)
						{
							headerdata[headerdataindex] = packet.ReadByte();
							headerdataindex++;
						}

						// The eight-byte header is big-endian. Byte 0 is the record length
						// including the header, bytes 1 to 3 hold the 24-bit type, and bytes 4 to
						// 7 the timestamp. Timestamp bytes 00 00 01 02 give 258.
						UInt32 timestamp = ((UInt32)(headerdata[4] << 24) | (UInt32)(headerdata[5] << 16) | (UInt32)(headerdata[6] << 8) | headerdata[7]);
						UInt32 type = ((UInt32)(headerdata[1] << 16) | (UInt32)(headerdata[2] << 8) | headerdata[3]);

						// A length byte of 20 leaves 12 data bytes.
						ushort size = (ushort)(headerdata[0] - 8);

						LogEntry newEntry = new LogEntry();
						newEntry.TimeStamp = timestamp;
						newEntry.Type = type;
						newEntry.Data = new byte[size];

						ushort index = 0;
						while (index < size)
						{
							newEntry.Data[index] = packet.ReadByte();
							index++;
						}
						
						lock (DeviceLog)
						{
							if (DeviceLog.Entries.ContainsKey(readvalue))
							{
								DeviceLog.Entries[readvalue] = newEntry;
							}
							else
							{
								DeviceLog.Entries.Add(readvalue, newEntry);
							}
						}
						readvalue++;
					}
				}
				catch (System.IO.EndOfStreamException)
				{
				}

				DeviceLog.EntryUpdated();
			}
			else if (subcommand == 18)
			{
				DeviceLog.Entries.Clear();
				DeviceLog.OldestEntry = packet.ReadLong();
				DeviceLog.FirstEntry = packet.ReadLong();
				DeviceLog.NextEntry = packet.ReadLong();
			}
			else if (subcommand == 19)
			{
				// Each string record is a four-byte ID, a length byte and that many ASCII bytes.
				// An ID that was seen before is overwritten.
				UInt16 stringCount = packet.ReadShort();
				UInt16 stringIndex = 0;
				while (stringIndex < stringCount)
				{
					UInt32 stringID = packet.ReadLong();
					byte length = packet.ReadByte();
					byte[] text = new byte[length];
					byte textIndex = 0;
					while (textIndex < length)
					{
						text[textIndex] = packet.ReadByte();
						textIndex++;
					}
					DiagnosticsStrings[stringID] = Encoding.ASCII.GetString(text);
					stringIndex++;
				}
			}
			else if (subcommand == 35)
			{
				// Subcommand 35 delivers diagnostic table data in blocks of up to 256 bytes.
				// tableid is the block's index within an entry of readLen bytes.
				byte entryCount = packet.ReadByte();
				byte entryIndex = 0;

				while (entryIndex < entryCount)
				{
					UInt16 fileID = packet.ReadShort();
					UInt16 readLen = packet.ReadShort();

					// An entry with ID 0xFFFF or length 0 carries only its ID and length, with no
					// block index or data.
					if (fileID != 0xFFFF && readLen != 0)
					{
						byte tableid = packet.ReadByte();
						int blockSize = 256;
						// For readLen 600, block 0 has 600 bytes remaining and copies 256 of them.
						// Block 2 has 88 remaining, copies 88 and is the last block.
						int remaining = readLen - (tableid * 256);
						bool lastBlock = false;

						if (remaining < blockSize)
						{
							blockSize = remaining;
						}
						if (remaining <= 256)
						{
							lastBlock = true;
						}

						DiagnosticTableEntry entry = m_diagnosticTable.GetEntry(fileID);
						if (entry == null)
						{
							entry = new DiagnosticTableEntry();
							m_diagnosticTable.AddDiagnosticTableEntry(entry);
						}
						entry.m_id = fileID;

						// The buffer is reallocated only when readLen exceeds its current length,
						// and it is never shrunk.
						if (readLen > entry.m_data.Length)
						{
							entry.m_data = new byte[readLen];
						}

						ushort dataindex = 0;
						while (dataindex < blockSize)
						{
							entry.m_data[(tableid * 256) + dataindex] = packet.ReadByte();
							dataindex++;
						}

						// An entry counts as ready only after its last block has arrived. InWarmup
						// and Uptime ignore it until then.
						entry.m_ready = lastBlock;
					}

					entryIndex++;
				}
			}
		}

		private void ReadFromDateTime(Packet packet, byte subCommand)
		{
			uint fromUInt32 = packet.ReadLong();
			if (subCommand == 0)
			{
				UnitTime = fromUInt32;
			}
		}

		private void ReadProtocolVersion(Packet packet)
		{
			m_protocolVersion = packet.ReadShort();
		}

		private void ReadBuildVersion(Packet packet)
		{
            DeviceType = packet.ReadShort();

            byte boardRevision = packet.ReadByte();

            ushort MajorVersion = packet.ReadShort();
            ushort MinorVersion = packet.ReadShort();

            Build = "" + DeviceType + "." + boardRevision + "." + MajorVersion + "." + MinorVersion + "";

			BoardByte = packet.ReadByte();

			/// Device info can contain more information in some packets
			if (packet.GetPacketSize() - packet.GetCurrentReadPosition() >= (2 + 1 + 1 + 2 + 1))
			{
				// The hardware, safe image and DSP fields take seven bytes and are read only when
				// at least that many remain. Otherwise their earlier values stay.
				HardwareAvailable = packet.ReadShort();
                // Formed from two byte fields and a 16-bit field, for example "1.2.300".
                SafeImage = "" + packet.ReadByte() + "." + packet.ReadByte() + "." + packet.ReadShort();
				DSPBoardType = packet.ReadByte();
			}

			switch (BoardByte)
			{
				case 3:
					Board = VirtualBlackfin.BoardStrings.CAN_NODE;
					break;
				case 5:
					Board = VirtualBlackfin.BoardStrings.IP;
					break;
				case 4:
					Board = VirtualBlackfin.BoardStrings.RELAY;
					break;
				case 2:
				case 6:
				case 7:
					Board = VirtualBlackfin.BoardStrings.CAN_MASTER;
					break;
				default:
					Board = VirtualBlackfin.BoardStrings.UNKNOWN;
					break;
			}

			// Checked after the board mapping so a validation camera always shows as ValCam.
			// VideoCapabilities is created only once and sends through this instance's
			// SendAndWaitForPacket.
			if (DeviceType == DEVICE_TYPE_VALIDATION_CAMERA)
			{
				// Validation cameras support video no matter what
				if (this.VideoCapabilities == null)
				{
					this.VideoCapabilities = new VideoCapabilities(this);
					this.VideoCapabilities.SendAndWaitForPacket += SendAndWaitForPacket;
				}
				Board = VirtualBlackfin.BoardStrings.VALCAM;
			}
		}

		private void ReadProductionData(Packet packet, byte subCommand)
		{
			if (subCommand == 0)
			{
				packet.ReadShort();
				DisableFlag = packet.ReadShort();
				SerialNumber = packet.ReadLong();
			}
		}

		private void ReadColdfireGetNetConfig(Packet packet)
		{
			List<byte> configData = new List<byte>();
			// Every byte except the last is taken as configuration data.
			while (packet.GetCurrentReadPosition() < packet.GetPacketSize() - 1)
			{
				configData.Add(packet.ReadByte());
			}
            m_coldfireData.SetData(configData.ToArray());
			m_coldfireData.GetPassed = true;
		}

		private void ReadColdfireSetNetConfig(Packet packet)
		{
			try
			{
				ushort status = packet.ReadShort();
				// A status of 0 means success. Any other status sets SetPassed false, and a
				// missing status leaves it as WriteSetColdfireNetConfig left it.
				if (status == 0)
				{
					m_coldfireData.SetPassed = true;
				}
				else
				{
					m_coldfireData.SetPassed = false;
				}
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// Update the ID of the Blackfin.
		/// </summary>
		/// <param name="id">The new ID</param>
		public void UpdateRandomID(UInt16 id)
		{
			m_RandomID = id;
		}

        /// <summary>
        /// A function that holds all of the legacy code related to randomid, flashid and canid.
        /// </summary>
        /// <param name="commsID">The ANTICIPATED canid</param>
        /// <param name="rnd_id">The random id of the device</param>
		private void UpdateIDs(byte commsID, ushort rnd_id)
		{
			//We are about to change the bfs id, want trackers to be ready for this
			if (commsID != m_AddressID)
			{
				// Raised before m_AddressID changes, so handlers read the old address from CanID
				// and the new one from the event argument.
				if (CanIDChangingEvent != null)
				{
                    // Anything that relied on the CanID being unchanging must subscribe to this
					CanIDChangingEvent(this, new BlackfinEventArgs<byte>(commsID));
				}
				m_AddressID = commsID;
			}

			m_RandomID = rnd_id;
		}

		internal void ReadFlashTableReportExistence(Packet packet)
		{
			// m_nLastFlashSetTime is reset only inside this check. With no subscriber, an old set
			// time carries over to the next report.
			if(FlashTableChanged != null)
			{
				bool success = false;
				if(m_nLastFlashSetTime != 0)
				{
                    // Environment.TickCount differences stay correct across its wraparound in
                    // unchecked arithmetic. Success means the report came within TimeOut ms of the
                    // last set.
                    success = (Environment.TickCount - m_nLastFlashSetTime) < TimeOut;
				}
                //Reset so we don't misreport later
                m_nLastFlashSetTime = 0;
				FlashTableChanged(this, new BlackfinEventArgs<bool>(success));
			}
		}

		/// <summary>
		/// Enables or disables this instance
		/// </summary>
		/// <param name="bState">True if this blackfin is to be active, false if it is to be disabled</param>
		/// <remarks>This will remove notrmal processing of packets (such as encapsulated packets) whilst set</remarks>
		public void SetEnabled(bool bState)
		{
			m_bEnabled = bState;
			// Setting every handle wakes any sender blocked in SendAndWaitForPacket instead of
			// leaving it until its timeout. A handle with no waiter stays signalled until the next
			// send for that key resets it.
			if (!m_bEnabled)
			{
				/// Signal close to any blocking requests
				foreach (KeyValuePair<PacketWaitData, System.Threading.AutoResetEvent> wData in m_packetReceived)
				{
					wData.Value.Set();
				}

				foreach (KeyValuePair<PacketWaitData, System.Threading.AutoResetEvent> wData in m_packetProcessed)
				{
					wData.Value.Set();
				}
			}
		}
    #endregion // private
		public static class BoardStrings
		{
			public const string CAN_NODE = "CAN Node";
			public const string IP = "IP";
			public const string RELAY = "Relay";
			public const string CAN_MASTER = "CAN Master";
			public const string UNKNOWN = "Unknown";
			public const string VALCAM = "ValCam";
			public static string Convert2String<T>(T? value) where T : struct { return value.HasValue ? Convert.ToString(value.Value) : null; }
        }

        public enum WarmupState
        {
            NOT_PRESENT = 0,
            WARMED_UP = 1,
            WARMING_UP = 2
        }
    }
}
