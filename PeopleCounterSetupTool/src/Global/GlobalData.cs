using Translations;

namespace Global
{
    /// <summary>
    /// GlobalData class containing global variables that can be accessed from any other part of the system.
    /// </summary>
    public static class GlobalData
    {
        /// <summary>
        /// Variable that defines whether or not we are connected with USB, TCP, or Simulation mode.
        /// </summary>
        public static JaldeRix.ConnectionMode ConnectionMode = JaldeRix.ConnectionMode.SERIAL;

        /// <summary>
        /// Crash output code calls when crash report .zip file naming.
        /// </summary>
        public static string CrashReportFolder = "CrashReports.pritara";

        /// <summary>
        /// Unit label shown beside heights and positions in the counter configuration dialog.
        /// </summary>
        public static string HeightUnits = "cm";

        /// <summary>
        /// Flash keys of the count lines: 8 plain lines (older builds) and 16 balanced lines.
        /// </summary>
        public const ushort REG_CT1 = 0x1C00, REG_CT2 = 0x1C01, REG_CT3 = 0x1C02, REG_CT4 = 0x1C03, REG_CT5 = 0x1C04, REG_CT6 = 0x1C05, REG_CT7 = 0x1C06, REG_CT8 = 0x1C07;
        public const ushort REG_BAL_CT1 = 0x1C10, REG_BAL_CT2 = 0x1C11, REG_BAL_CT3 = 0x1C12, REG_BAL_CT4 = 0x1C13, REG_BAL_CT5 = 0x1C14, REG_BAL_CT6 = 0x1C15, REG_BAL_CT7 = 0x1C16, REG_BAL_CT8 = 0x1C17,
            REG_BAL_CT9 = 0x1C18, REG_BAL_CT10 = 0x1C19, REG_BAL_CT11 = 0x1C1A, REG_BAL_CT12 = 0x1C1B, REG_BAL_CT13 = 0x1C1C, REG_BAL_CT14 = 0x1C1D, REG_BAL_CT15 = 0x1C1E, REG_BAL_CT16 = 0x1C1F;

        /// <summary>
        /// Current User set units of measurement for datalogging/connection purposes
        /// Not to be set directly - use units system in JaldeRix/PRITARA.Measurements.Userunits instead
        /// </summary>
        public static JaldeRix.UnitOfMeasurement CurrentUnitsOfMeasurement
        {
            // Plain auto property with no validation; values written here are used as they stand.
            get;
            set;
        }

        /// <summary>
        /// Empty body: calling it reads nothing and changes no setting.
        /// </summary>
        public static void LoadAppSettings()
        {
            
        }

        /// <summary>
        /// Empty body: calling it writes nothing, so settings do not persist between runs.
        /// </summary>
        public static void SaveAppSettings()
        {
            
        }
    }
}
