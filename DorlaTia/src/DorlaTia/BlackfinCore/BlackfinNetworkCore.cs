using System;
using Pritara.BlackfinAPI.Interfaces;

namespace DorlaTia.BlackfinCore
{
    #region blackfin_core
    /// <summary>
    /// Generic struct for an ID, dataType and name. Used to decode packets or store Network flash 
    /// definitions
    /// </summary>
	internal struct BlackfinIds 
	{
		public ushort identify;
		public Flash_Data_Types dataType;
		public string name;
	}

	#region BlackfinPing
    /// <summary>
    /// A struct containing the IDs for the packet
    /// </summary>
	 internal struct PingCommsStruct
	{
		public ushort randomId;
		public byte count;
	}
	#endregion 

	#region BlackfinListDevices
    /// <summary>
    /// A set of enums used to define the packet structure
    /// </summary>
	 internal struct ReportExistanceCommsStruct
	{
		public byte id;
		public ushort randomID;
	}
	#endregion 

    // core definitions

    #region BlackfinCommandTypes
    /// <summary>
    /// A list of available commands to send to Blackfin Devices
    /// </summary>
    internal enum Commands : byte
    {
        /// <summary>
        /// The values go up to 63 (MAXIMUM), so a command code fits in 6 bits. Gaps, such as 12 to
        /// 15, are unused codes.
        /// </summary>
        PING = 0,
        DISCOVERY_REQUEST = 1,
        REPORT_EXISTENCE = 2,
        PONG = 3,
        LIST_DEVICES = 4,
        DEBUG = 5,
        RESET_UNIT = 6,
        STREAM_REQUEST = 7,
        NESTED_COMMAND = 8,
        ENCAPSULATED = 9,
        DATETIME = 10,
        HEARTBEAT = 11,
        DIAGNOSTICS = 16,
        PROGRAM = 26,
        FLASH_TABLE = 27,
        COLDFIRE = 28,
        PRODUCTION_DATA = 29,
        ARRAY_PREDOC = 33,
        ARRAY_DOC = 34,
        ARRAY_TRACKED = 35,
        COUNTS = 36,
        WORLD_INFO = 37,
        CONTOUR_TGT = 38,
        MAPPED_TGT = 39,
        RETRACKER_TGT = 40,
        PEOPLE_COUNTER = 48,
        VIDEO = 51,
        TEST_PKT = 62,
        MAXIMUM = 63
    }

    /// <summary>
    /// A list of levels we can set in the DEBUG command
    /// </summary>
    [Flags]
    internal enum DebugSubCommands : byte
    {
        TEXT = 0,
        LEDCTRL,
        BUILDVERSION,
        RELAY,
        TIMEGET,
        TIMESET,
        PROTOCOL_VERSION
    }

    /// <summary>
    /// A list of levels we can set in the REPORT EXISTENCE command
    /// </summary>
    /// 
    [Flags]
    internal enum ReportExistenceSubCommands : byte
    {
        FROM_REQUEST = 0,
        FROM_POWERUP,
        FROM_FLASH,
        FROM_LOCAL,
        FROM_TOOL
    }

    /// <summary>
    /// A list of levels we can set in the FLASH TABLE command
    /// </summary>
    [Flags]
    internal enum FlashTableSubCommands : byte
    {
        GETTABLE = 0,
        GETENTRY,
        SETENTRY,
        WRITETABLE,
        RESET,
        /// <summary>
        /// The value jumps to 8 after RESET (4); it is a separate code and not a bit to combine
        /// with the others.
        /// </summary>
        SETENTRY_DELAYED = 8
    }

    /// <summary>
    /// A list of levels we can set in the NESTED command
    /// </summary>
    [Flags]
    internal enum MultiPacketStatus : byte
    {
        SINGLE = 0,
        START_OF_MANY,
        ONE_OF_MANY,
        END_OF_MANY
    }

    /// <summary>
    /// A list of levels we can set in the DIAGNOSTICS command
    /// </summary>
    [Flags]
    internal enum DiagnosticTableSubCommands : byte
    {
        MEMDUMP_REQUEST = 0,
        MEMDUMP_DATA = 1,
        LOG_GETBYINDEX = 16,
        LOG_GETMSGCOUNTS = 17,
        LOG_GETINDEXRANGE = 18,
        LOG_GETMSGSTRING = 19,
        LOG_RESET = 20,
        TABLE_GETACTIVE = 32,
        TABLE_SETACTIVE = 33,
        TABLE_GETDEFS = 34,
        TABLE_STREAM = 35,
        TIMINGS_GETDEFS = 48,
        TIMINGS_GETLIST = 49,
        GETERRORLEVEL = 64,
    }

    /// <summary>
    /// A list of levels we can set in the PROGRAM command
    /// </summary>
    [Flags]
    internal enum ProgramSubCommands : byte
    {
        PROGRAM_INIT = 0,
        PROGRAM_BLOCK_LOAD,
        PROGRAM_ABORT,
        PROGRAM_COMMIT,
        PROGRAM_STATUS,
        PROGRAM_GET
    }

    /// <summary>
    /// A list of levels we can set in the COLDFIRE command
    /// </summary>
    [Flags]
    public enum ColdfireSubCommands : byte
    {
        /// <summary>
        /// These values are protocol codes; 0 to 3 are not defined in this enum.
        /// </summary>
        GET_NET_CONFIG_FILE = 4, //should be 4
        SET_NET_CONFIG_FILE = 5  //should be 5
    }

    /// <summary>
    /// Mask bits selecting the fields of the network configuration
    /// </summary>
    [Flags]
    internal enum NetConfigEnum : ushort
    {
        /// <summary>
        /// Each field has its own bit, so a mask can select several fields; for example IP | SUB |
        /// GATEWAY = 0x0007.
        /// </summary>
        NET_CONF_MASK_IP = 0x0001,
        NET_CONF_MASK_SUB = 0x0002,
        NET_CONF_MASK_GATEWAY = 0x0004,
        NET_CONF_MASK_DHCP = 0x0008,
        NET_CONF_MASK_DNS1 = 0x0010,
        NET_CONF_MASK_DNS2 = 0x0020,
        NET_CONF_MASK_DNS3 = 0x0040,
        NET_CONF_MASK_CIP = 0x0080,
        NET_CONF_MASK_HOST = 0x0100,
        NET_CONF_MASK_PORT = 0x0200,
        NET_CONF_MASK_TIMEOUT = 0x0400,
        NET_CONF_MASK_MAC = 0x0800
    }

    /// <summary>
    /// A list of levels we can set in the ARRAY command
    /// </summary>
    [Flags]
    internal enum ArraySubCommands : byte
    {
        COMPRESSION_NONE = 0,
        COMPRESSION_LOSSLESS_DIFF = 1,
        COMPRESSION_LOSSLESS = 2,
        COMPRESSION_MEDIUM = 3,
        COMPRESSION_HIGH = 4,
        COMPRESSION_VERY_HIGH = 5
    }

    /// <summary>
    /// A list of levels we can set in the STREAM command
    /// </summary>
    [Flags]
    internal enum StreamSubCommands : byte
    {
        ACK = 0,
        POLL,
        SINGLESHOT
    }

    /// <summary>
    /// A list of levels we can set in the COUNTS commands
    /// </summary>
    [Flags]
    internal enum CountsSubCommand : byte
    {
        LOG_GETBYINDEX = 0,
        LOG_GETINDEXRANGE,
        LOG_RESET,
        LOG_GETBYTIME
    }

    /// <summary>
    /// A list of levels we can set in the CONTOUR_TGT commands
    /// </summary>
    [Flags]
    internal enum ContourTgtSubCommands : byte
    {
        LIST = 0,
    }

    /// <summary>
    /// A list of levels we can set in the MAPPED_TGT commands
    /// </summary>
    [Flags]
    public enum MappedTgtSubCommands : byte
    {
        LIST = 0,
        IND,
    }

    /// <summary>
    /// A list of levels we can set in the PRODUCTION DATA commands
    /// </summary>
    [Flags]
    internal enum ProductionDataSubCommands : byte
    {
        GET = 0,
        SET,
        CLEAR
    }

    /// <summary>
    /// A list of levels we can set in the RETRACKER_TGT commands
    /// </summary>
    [Flags]
    internal enum RetrackerTgtSubCommands : byte
    {
        LIST = 0,
        POSLIST
    }

    /// <summary>
    /// A list of levels we can set in the PEOPLE_COUNTER commands
    /// </summary>
    [Flags]
    internal enum PeopleCounterSubCommands : byte
    {
        COUNTS = 0,
        RESET_COUNTS
    }

    /// <summary>
    /// A list of levels we can set in the VIDEO commands
    /// </summary>
    [Flags]
    internal enum VideoSubCommands : byte
    {
        BF_PKT_VIDEO_REQUEST_DIR = 0,
        BF_PKT_VIDEO_DIR,
        BF_PKT_VIDEO_DELETE_SESSION,
        BF_PKT_VIDEO_SESSION_DELETED,
        BF_PKT_VIDEO_STATUS,
        BF_PKT_VIDEO_DIR_FORMAT,
        /// <summary>
        /// A request code and its reply code can be the same number. Here both are 16, so the
        /// direction of the packet tells them apart, and an enum lookup by value returns only one
        /// of the names.
        /// </summary>
        BF_PKT_VIDEO_REQUEST_FRAMES = 16,
        BF_PKT_VIDEO_FRAME = 16,
        BF_PKT_VIDEO_REQUEST_SCHEDULE = 32,
        BF_PKT_VIDEO_SCHEDULE = 33,
        BF_PKT_VIDEO_CAPACITY = 48
    }

    /// <summary>
    /// A list of levels we can set in the VIDEO commands
    /// </summary>
    [Flags]
    internal enum VideoFrameRequests : byte
    {
        /// <summary>
        /// These are real bit flags, so several parts can be asked for in one frame; for example
        /// COUNTS | IMAGE = 5.
        /// </summary>
        VF_COUNTS = 1,
        VF_TARGETS = 2,
        VF_IMAGE = 4,
        VF_EXTENDED = 8
    }

    /// <summary>
    /// A list of levels we can set in the WORLD_INFO commands
    /// </summary>
    internal enum WorldInfoSubCommands : byte
    {
        ALL = 0,
        SMALL = 1,
        EXTENDED = 2,
        MAP_REQUEST = 3,
        MAP_RESET = 4
    }

    /// <summary>
    /// The kinds of map that can be requested
    /// </summary>
    [Flags]
    internal enum RTCCMapType : byte
    {
        /// <summary>
        /// BOTH is PATH | INITN, so it equals 3.
        /// </summary>
        PATH = 1,
        INITN = 2,
        BOTH = 3
    }
    #endregion

    #region BlackfinFlashLocations
    /// <summary>
    /// A list of Flash locations Contains all the identifiers used 
    /// to select what is being got or set as part of the FLASH TABLE command protocol.
    /// </summary>
    [Flags]
    internal enum Flash_Data_Types : ushort
    {
        /// <summary>
        /// The type sits in the top nibble of a 16-bit value, so the lower 12 bits are left free
        /// for a key. For example, SHORT combined with key 0x0005 gives 0x1005.
        /// </summary>
        NULL = 0x0000,
        SHORT = 0x1000,		// 16-bit signed
        LONG = 0x2000,		// 32-bit signed
        FLOAT = 0x3000,		// 32-bit float
        /// <summary>
        /// A STRING entry holds fixed 16-byte slots, so lengths count in blocks of 16 bytes.
        /// </summary>
        STRING = 0x4000,	// array of 16-byte strings
        TIME = 0x5000,		//
        CHAR = 0x6000,		// 8-bit signed
        BYTE = 0x7000		// 8-bit unsigned
    }


    #endregion

    // packetiser class definition

    internal delegate void BlackfinEventHandler<T>(object sender, BlackfinEventArgs<T> data);
    internal delegate void BlackfinEventHandler(VirtualBlackfin sender);
}
#endregion
