/*
 * Flash-table key numbers for a device, grouped into one enum per 1024-wide block, plus small
 * value types for lens kinds, list-device entries and board kinds. Each group's first member marks
 * the block start and shares its value with the group's first real key. Every other key in the
 * group is that start plus a small offset, so key / 1024 gives the block index and key % 1024
 * gives the offset. For example, FKE_Q1_X_SPLIT = 9221 is block 9, offset 5. There is no logic
 * here, only numbers, so changing a value changes which key a name refers to.
 */
using System;
using Pritara.BlackfinAPI.Interfaces;

namespace DorlaTia.BlackfinCore
{
    [Flags]
    internal enum Flash_Q1 : ushort
    {
        /// <summary>
        /// This block-start name shares 9216 with FKE_Q1_PRIOR_TYPE; when two names hold one value,
        /// Enum.ToString on that value may return either name, and the same holds for every group's
        /// start marker.
        /// </summary>
        FKS_Q1 = 9216,
        FKE_Q1_PRIOR_TYPE = 9216,
        FKE_Q1_TILL_IDS = 9217,
        FKE_Q1_Y_OFFSET = 9218,
        FKE_Q1_LEFT_OFFSET = 9219,
        FKE_Q1_RIGHT_OFFSET = 9220,
        FKE_Q1_X_SPLIT = 9221,
        FKE_Q1_LEFT_IGNORE = 9222,
        FKE_Q1_RIGHT_IGNORE = 9223,
        FKE_Q1_TILL1QPOS = 9224,
        FKE_Q1_TILL2QPOS = 9225
    }

    [Flags]
    internal enum Flash_Q2 : ushort
    {
        FKS_Q2 = 10240,
        FKE_Q2_QAW = 10240,
        FKE_Q2_QAW2 = 10241,
        FKE_Q2_COW_L = 10242,
        FKE_Q2_COW_R = 10243,
        FKE_Q2_D2A = 10244,
        FKE_Q2_ROY = 10245,
        FKE_Q2_PAYPOINTS = 10246,
        FKE_Q2_CODE_TYPE = 10247,
        FKE_Q2_PRIORS = 10248,
        FKE_Q2_HEURISTIC_COEFFS = 10249,
        FKE_Q2_ZOMBIE_MATCH_DISTANCE = 10250,
        FKE_Q2_ZOMBIE_MAX_LIFETIME = 10251,
        FKE_Q2_ARRIVAL_TIME_TO_JOIN = 10252,
        FKE_Q2_HEURISTIC_ASSOCIATION_TIME = 10253,
        FKE_Q2_HEURISTIC_BACK_TOL = 10254,
        FKE_Q2_HEURISTIC_QUEUE_DELTA = 10255,
        FKE_Q2_ADJUST_INLINE_QUEUELINES = 10256,
        FKE_Q2_ADD_PERIODIC_HEURISTICS = 10257,
        FKE_Q2_STREAM_OUTPUT = 10258,
        FKE_Q2_QUEUE_VEL_MAX = 10259,
        FKE_Q2_QUEUE_VEL_MIN = 10260,
        FKE_Q2_USE_SCO_EPOS = 10261,
        FKE_Q2_ARRIVE_ON_DEATH_TIME = 10262,
        FKE_Q2_MIN_LIFE_TO_ZOMBIFY = 10263,
        FKE_Q2_MIN_TIME_BETWEEN_ARRIVALS = 10264,
        FKE_Q2_MIN_DIST_BETWEEN_ARRIVALS_SQ = 10265,
        FKE_Q2_MAX_DIST_FROM_QUEUE_SQ = 10266,
        FKE_Q2_EDGE_DIST_SQ = 10267,
        FKE_Q2_HEURISTIC_HIST_DISTANCE = 10268,
        FKE_Q2_HEURISTIC_HIST_TIME = 10269,
        FKE_Q2_ADV_MODE = 10270,
        FKE_Q2_ADV_PAYPOINTS = 10271,
        FKE_Q2_ADV_QUEUE_LINES = 10272,
        FKE_Q2_ADV_ZONES = 10273,
        FKE_Q2_HEURISTIC_FIRST_LINK_DIST = 10274,
        FKE_Q2_PATH_SIMILARITY_THRESH = 10275,
        FKE_Q2_COMMS_LEVEL = 10276,
        FKE_Q2_HEURISTIC_Q_HEAD_ATTACH = 10277,
        FKE_Q2_HMM_INIT = 10278,
        FKE_Q2_HMM_OBS = 10279,
        FKE_Q2_HMM_TRANS = 10280,
        FKE_Q2_PATHMAP_FILTER = 10281,
        FKE_Q2_LOITERING_MAX_MATCH_DIST = 10282,
        FKE_Q2_LOITERING_ZOMBIE_CLOSE_DIST = 10283,
        FKE_Q2_LOITERING_ZOMBIE_CLOSE_TIME = 10284,
        FKE_Q2_LOITERING_SU_DISTANCE = 10285
    }

    [Flags]
    internal enum Flash_Array : ushort
    {
        ARRAY = 1024,
        ARRAY_OPMODE = 1024,		// 0 = not running, 1 = running
        ARRAY_AOMENABLE = 1025,		// 0 = not running, 1 = running
        ARRAY_LIVEDOCCTRL = 1026,	// 0 = not running, 1 = running
        ARRAY_DOCSHIFT = 1027,		// DOC pixel shift
        ARRAY_FAKEMODE = 1028,		// dims buffers for images
        ARRAY_DISABLEPROC = 1029
    }

    [Flags]
    internal enum Flash_Uart : ushort
    {
        UART = 2048,
        UART0_SPEED = 2048,		// debug
        UART1_SPEED = 2049,		// serial
        UART_FORMATFLAG = 2050	// 7-bit, etc
    }

    [Flags]
    internal enum Flash_Can0 : ushort
    {
        CAN0 = 3072,
        CAN0_SPEED = 3072,
        CAN0_TESTMODE = 3073,
        CAN0_BIASFACTOR = 3074,
        CAN0_PARAMS = 3075
    }

    [Flags]
    internal enum Flash_Can1 : ushort
    {
        CAN1 = 4096,
        CAN1_SPEED = 4096,
        CAN1_TESTMODE = 4097,
        CAN1_BIASFACTOR = 4098
    }

    [Flags]
    internal enum Flash_Relay : ushort
    {
        FKS_RELAY = 11264,
        FKE_RELAY1_POLARITY = 11264,
        FKE_RELAY1_COUNTLINE_PW = 11265,
        FKE_RELAY1_HEARTBT_PERIOD = 11266,
        FKE_RELAY1_HEARTBT_PW = 11267,
        FKE_RELAY2_POLARITY = 11268,
        FKE_RELAY2_COUNTLINE_PW = 11269,
        FKE_RELAY2_HEARTBT_PERIOD = 11270,
        FKE_RELAY2_HEARTBT_PW = 11271,
        FKE_RELAY_RELAY0 = 11280,
        FKE_RELAY_RELAY1 = 11281,
        FKE_CANIO_RELAY0 = 11282,
        FKE_CANIO_RELAY1 = 11283,
        FKE_CANIO_RELAY2 = 11284,
        FKE_CANIO_RELAY3 = 11285,
        FKE_CANIO_RELAY4 = 11286,
        FKE_CANIO_RELAY5 = 11287,
        FKE_CANIO_RELAY6 = 11288,
        FKE_CANIO_RELAY7 = 11289,
        FKE_CANIO_RELAY8 = 11290,
        FKE_CANIO_RELAY9 = 11291
    }

    /// <summary>
    /// Block 13 (13312), with keys at offsets 0 and 1; unlike most groups here, it is not marked
    /// [Flags].
    /// </summary>
    internal enum Flash_Coldfire : ushort
    {
        FKS_COLDFIRE = 13312,
        FKS_COLDFIRE_FLAGS = 13312,
        FKS_COLDFIRE_WATCHDOG = 13313
    }

    /// <summary>
    /// Block 14 (14336); the named keys are offsets 0 to 3 at the start of the range given in the
    /// trailing comment.
    /// </summary>
    internal enum Flash_CANIO : ushort
    {
        FKS_CANIO = 14336,	//locations 14336 to 15359: CANIO[16]
        FKE_CANIO_ID = 14336,
        FKE_CANIO_CONFIG = 14337,
        FKE_CANIO_PWGATE = 14338,
        FKE_CANIO_DEBUG = 14339
    }

    [Flags]
    internal enum Flash_Snaky : ushort
    {
        FKS_SNAKY = 8192,
        FKE_SNAKY_TILLS = 8192,
        FKE_SNAKY_EXCLUSIONS = 8193,
        FKE_SNAKY_QUEUE_POINTS = 8194,
        FKE_SNAKY_PARAMS = 8195
    }

    [Flags]
    internal enum Flash_ReTracker : ushort
    {
        RETRACKER = 6144,
        RETRACKER_HEIGHT = 6144,
        RETRACKER_X = 6145,
        RETRACKER_Y = 6146,
        RETRACKER_LENS = 6147,
        RETRACKER_SPREAD = 6148,
        RETRACKER_NODELIST = 6149,
        RETRACKER_DETECTFLAG = 6150,
        RETRACKER_COUPLEDETECT = 6151,
        RETRACKER_COUPLESIZE = 6152,
        RETRACKER_DISCPRESET = 6153,
    }

    [Flags]
    internal enum Flash_Tracker : ushort
    {
        TRACKER = 5120,
        TRACKER_PEAKONLY = 5120,
        TRACKER_POSONLY = 5121,
        TRACKER_MOTIONVAL = 5122
    }

    [Flags]
    internal enum Flash_Countlines : ushort
    {
        FKS_COUNTLINE = 7168,
        FKE_LINEDEF0 = 7168,
        FKE_LINEDEF1 = 7169,
        FKE_LINEDEF2 = 7170,
        FKE_LINEDEF3 = 7171,
        FKE_LINEDEF4 = 7172,
        FKE_LINEDEF5 = 7173,
        FKE_LINEDEF6 = 7174,
        FKE_LINEDEF7 = 7175,
        FKE_LOGPERIOD = 7176,
        FKE_OPMODE = 7177,
        FKE_COUNTER_LINEDEF00 = 7184,
        FKE_COUNTER_LINEDEF01 = 7185,
        FKE_COUNTER_LINEDEF02 = 7186,
        FKE_COUNTER_LINEDEF03 = 7187,
        FKE_COUNTER_LINEDEF04 = 7188,
        FKE_COUNTER_LINEDEF05 = 7189,
        FKE_COUNTER_LINEDEF06 = 7190,
        FKE_COUNTER_LINEDEF07 = 7191,
        FKE_COUNTER_LINEDEF08 = 7192,
        FKE_COUNTER_LINEDEF09 = 7193,
        FKE_COUNTER_LINEDEF10 = 7194,
        FKE_COUNTER_LINEDEF11 = 7195,
        FKE_COUNTER_LINEDEF12 = 7196,
        FKE_COUNTER_LINEDEF13 = 7197,
        FKE_COUNTER_LINEDEF14 = 7198,
        FKE_COUNTER_LINEDEF15 = 7199,
        FKE_COUNTER_LINESTR00 = 7424,
        FKE_COUNTER_LINESTR01 = 7425,
        FKE_COUNTER_LINESTR02 = 7426,
        FKE_COUNTER_LINESTR03 = 7427,
        FKE_COUNTER_LINESTR04 = 7428,
        FKE_COUNTER_LINESTR05 = 7429,
        FKE_COUNTER_LINESTR06 = 7430,
        FKE_COUNTER_LINESTR07 = 7431,
        FKE_COUNTER_LINESTR08 = 7432,
        FKE_COUNTER_LINESTR09 = 7433,
        FKE_COUNTER_LINESTR10 = 7434,
        FKE_COUNTER_LINESTR11 = 7435,
        FKE_COUNTER_LINESTR12 = 7436,
        FKE_COUNTER_LINESTR13 = 7437,
        FKE_COUNTER_LINESTR14 = 7438,
        FKE_COUNTER_LINESTR15 = 7439,
        FKE_COUNTER_STATUS = 7680,
        FKE_COUNTER_RULE00 = 7696,
        FKE_COUNTER_RULE01 = 7697,
        FKE_COUNTER_RULE02 = 7698,
        FKE_COUNTER_RULE03 = 7699,
        FKE_COUNTER_RULE04 = 7700,
        FKE_COUNTER_RULE05 = 7701,
        FKE_COUNTER_RULE06 = 7702,
        FKE_COUNTER_RULE07 = 7703,
        FKE_COUNTER_RULE08 = 7704,
        FKE_COUNTER_RULE09 = 7705,
        FKE_COUNTER_RULE10 = 7706,
        FKE_COUNTER_RULE11 = 7707,
        FKE_COUNTER_RULE12 = 7708,
        FKE_COUNTER_RULE13 = 7709,
        FKE_COUNTER_RULE14 = 7710,
        FKE_COUNTER_RULE15 = 7711,
        FKE_COUNTER_RULE16 = 7712,
        FKE_COUNTER_RULE17 = 7713,
        FKE_COUNTER_RULE18 = 7714,
        FKE_COUNTER_RULE19 = 7715,
        FKE_COUNTER_RULE20 = 7716,
        FKE_COUNTER_RULE21 = 7717,
        FKE_COUNTER_RULE22 = 7718,
        FKE_COUNTER_RULE23 = 7719,
        FKE_COUNTER_RULE24 = 7720,
        FKE_COUNTER_RULE25 = 7721,
        FKE_COUNTER_RULE26 = 7722,
        FKE_COUNTER_RULE27 = 7723,
        FKE_COUNTER_RULE28 = 7724,
        FKE_COUNTER_RULE29 = 7725,
        FKE_COUNTER_RULE30 = 7726,
        FKE_COUNTER_RULE31 = 7727
    }

    [Flags]
    internal enum Flash_General : ushort
    {
        GENERAL = 0,
        GENERAL_NAME = 0,
        GENERAL_COMMS_ID = 1,
        GENERAL_DEVICE_ID = 2,
        GENERAL_SITE_NAME = 3,
        GENERAL_SITE_ID = 4,
        GENERAL_LOCALE_DESCRIPTION = 5,
        GENERAL_SERIALNUM = 6,
        GENERAL_HWDISABLE = 7,
        GENERAL_COMMSTEST = 8,
        GENERAL_MAX_VOLTS = 9,
        GENERAL_ALLOWED_BACK_BOARD = 10,
        GENERAL_APP_VARIANT = 11,
        GENERAL_HEARTBEATSIGNAL = 12,
        GENERAL_PRODUCT_ID = 13,
        GENERAL_TIMEZONE = 14,
        GENERAL_USER_STRING = 15,
        GENERAL_ALGORITHM_LEVEL = 16,
        GENERAL_BOOT_SELECT = 17,
    }

    /// <summary>
    /// Numbering starts at 1 and each later member adds one, so TRK_LENS_40 is 2 and TRK_LENS_50 is
    /// 5, and a zero byte matches no member.
    /// </summary>
    public enum LensType : byte
    {
        TRK_LENS_60 = 1,
        TRK_LENS_40 ,
        TRK_LENS_20,
        TRK_LENS_90,
        TRK_LENS_50	/* future 13mm */
    }

    /// <summary>
    /// Block 12 (12288), with keys at offsets 0 to 4 and 8 to 10; offsets 5 to 7 have no name. Like
    /// the Coldfire and CANIO groups, it is not marked [Flags].
    /// </summary>
    internal enum Flash_Video : ushort
    {
        FKS_VIDEO = 12288,
        FKE_VIDEO_QUALITY = 12288,
        FKE_VIDEO_OUTPUTSIZE = 12289,	// this setting is here because the video code will possibly implement a resize command to shrink the image before DMA and compression
        FKE_VIDEO_CROPWINDOW = 12290,	// defines the area that is compressed and sent as an image
        FKE_VIDEO_CAPTURE_MASK = 12291, // what and how to respond to video requests
        FKE_VIDEO_BLANKING = 12292, // what output will be needed (for clocking, etc)
        FKE_VIDEO_MASTERID = 12296,
        FKE_VIDEO_TESTMODE = 12297,
        FKE_VIDEO_CALIBRATION = 12298,
    }

    /// <summary>
    /// An item in list available in the ListDevices packet
    /// </summary>
    internal struct ListDevicesCommsStruct
    {
        public byte address;
        public byte iface;
        public uint lastseen;
        public uint randomid;
    }

    /// <summary>
    /// Board kinds as single-byte codes from 0x02 to 0x07, declared out of numeric order; the bytes
    /// 0x00 and 0x01 have no name, so Enum.IsDefined returns false for them.
    /// </summary>
    public enum BoardBytes : byte
    {
        CANNode = 0x03,
        IP=0x05,
        Relay=0x04,
        StandaloneCANMaster=0x02,
        OldCANMaster=0x06,
        CANMaster=0x07
    }
}
