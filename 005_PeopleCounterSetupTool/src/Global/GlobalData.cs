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
        public static JaldeRix.ConnectionMode ConnectionMode = JaldeRix.ConnectionMode.USB;

        /// <summary>
        /// Crash output code calls when crash report .zip file naming.
        /// </summary>
        public static string CrashReportFolder = "CrashReports.pritara";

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
