/*
 * Builds a per-unit summary of warning and error log entries for the model's current group of
 * VirtualBlackfin units, and runs diagnostics jobs through a WarningsAndErrorsHelper. The get,
 * reset and full diagnostics methods start helper workers on the current group. The helper then
 * calls the progress and completion handlers wired in the constructor, which turn worker results
 * into percentages and pass flags on this class's public events. After a get or reset job
 * finishes, property-change notices make bindings re-read PerUnitInfo and the totals. Those
 * properties rebuild their lists from each unit's device log on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeopleCounterModel;
using DorlaTia.BlackfinCore;
using System.ComponentModel;
using PeopleCounterSetupTool.Helpers;
using System.IO;

namespace PeopleCounterSetupTool.ViewModels
{
    /// <summary>
    /// One unit's summary row: its ID, its error and warning counts, and one formatted line for
    /// each counted log entry, in log order.
    /// </summary>
    public class WarningsAndErrorsUnitViewModel
    {
        public int CanID { get; set; }
        public int TotalErrors { get; set; }
        public int TotalWarnings { get; set; }
        public List<string> WarningsAndErrorsList { get; set; }
        /// <summary>
        /// Keeps the unit this row was built from, so code holding the row can reach the device;
        /// being internal, it is not visible outside the assembly.
        /// </summary>
        internal VirtualBlackfin AssociatedVbf { get; set; }
        /// <summary>
        /// Starts with zero counts, an empty list and no unit; PerUnitInfo fills these in.
        /// </summary>
        public WarningsAndErrorsUnitViewModel()
        {
            this.CanID = 0;
            this.TotalWarnings = 0;
            this.TotalErrors = 0;
            this.WarningsAndErrorsList = new List<string>();
            this.AssociatedVbf = null;
        }
    }
    public class WarningsAndErrorsViewModel : PeopleCounterViewModelBase
    {
        /// <summary>
        /// Each completed event carries true only when the worker ended with no error, was not
        /// cancelled and returned a non-null result.
        /// </summary>
        public delegate void ResetAllUnitsDiagnosticsCompletedDelegate(Boolean pass);
        public event ResetAllUnitsDiagnosticsCompletedDelegate ResetAllUnitsDiagnosticsCompletedEvent;

        public delegate void GetAllUnitsDiagnosticsCompletedDelegate(Boolean pass);
        public event GetAllUnitsDiagnosticsCompletedDelegate GetAllUnitsDiagnosticsCompletedEvent;

        public delegate void GetAllUnitsDiagnosticsProgressDelegate(Int32 percent);
        public event GetAllUnitsDiagnosticsProgressDelegate GetAllUnitsDiagnosticsProgressEvent;

        public delegate void GetAllUnitsFullDiagnosticsCompletedDelegate(Boolean pass);
        public event GetAllUnitsFullDiagnosticsCompletedDelegate GetAllUnitsFullDiagnosticsCompletedEvent;

        /// <summary>
        /// reset is true when the full-diagnostics worker reports progress with the user state
        /// "reset", so listeners can tell that phase from the rest.
        /// </summary>
        public delegate void GetAllUnitsFullDiagnosticsProgressDelegate(int percent, Boolean reset);
        public event GetAllUnitsFullDiagnosticsProgressDelegate GetAllUnitsFullDiagnosticsProgressEvent;

        /// <summary>
        /// Owns the background workers; handlers are attached once in the constructor, so every job
        /// started later reports through them.
        /// </summary>
        private WarningsAndErrorsHelper m_warningsAndErrorsHelper = new WarningsAndErrorsHelper();

        /// <summary>
        /// Rebuilt from the device logs on every read, and each total property reads it again, so
        /// one binding refresh parses every entry several times. The list is empty when there is no
        /// model or group. A unit whose log has no entry table is left out entirely, rather than
        /// shown with zero counts.
        /// </summary>
        public List<WarningsAndErrorsUnitViewModel> PerUnitInfo
        {
            get
            {
                List<WarningsAndErrorsUnitViewModel> warningsAndErrorsInfo = new List<WarningsAndErrorsUnitViewModel>();
                if (Model != null && Model.CurrentVirtualBlackfinGroup != null)
                {
                    foreach (VirtualBlackfin vbf in Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins)
                    {
                        WarningsAndErrorsUnitViewModel unitInfo = new WarningsAndErrorsUnitViewModel();
                        Int32 errorCount = 0;
                        Int32 warningCount = 0;
                        unitInfo.CanID = vbf.FlashTable.ID;
                        unitInfo.AssociatedVbf = vbf;
                        if (vbf.DeviceLog.Entries != null)
                        {
                            foreach (LogEntry log in vbf.DeviceLog.Entries.Values)
                            {
                                DateTime ixtaRia = IxtaRiaToDateTime(log.TimeStamp);
                                // Entries with bit 0x800000 set count as errors and are tested
                                // first, so an entry with both this bit and 0x400000 is an error,
                                // not a warning. The line ends with the type in hex; for example,
                                // type 0x800001 gives "[0x800001]".
                                if ((log.Type & 0x800000u) == 0x800000u)
                                {
                                    errorCount++;
                                    unitInfo.WarningsAndErrorsList.Add("[" + ixtaRia.ToShortDateString() + " " + ixtaRia.ToShortTimeString() + "]" + fatalError + " [0x" + log.Type.ToString("X") + "]");
                                }
                                else if ((log.Type & 0x400000u) == 0x400000u)
                                {
                                    // Only types 0x400003, 0x400004 and 0x400009 are shown and
                                    // counted; other entries with bit 0x400000 set are skipped and
                                    // add nothing to TotalWarnings.
                                    if ((log.Type == 0x400003u) || 
                                        (log.Type == 0x400004u) || 
                                        (log.Type == 0x400009u))
                                    {
                                        String warningText = "[" + ixtaRia.ToShortDateString() + " " + ixtaRia.ToShortTimeString() + "] ";
                                        if (log.Type == 0x400003u) {
                                            warningText+= set + ": ";
                                        }
                                        if (log.Type == 0x400004u) {
                                            warningText+= clear + ": ";
                                        }
                                        if (log.Type == 0x400009u) {
                                            warningText += stillAt + ": ";
                                        }
                                        Int32 warningLevel = 0;
                                        // The first four bytes of the entry data are read as a
                                        // little-endian Int32 code that picks the warning text, so
                                        // Data must hold at least four bytes or ReadInt32 throws.
                                        MemoryStream stream = new MemoryStream(log.Data);
                                        BinaryReader reader = new BinaryReader(stream);
                                        warningLevel = reader.ReadInt32();
                                        switch (warningLevel)
                                        {
                                            case 1:
                                                warningText += idNotConfigured;
                                                break;

                                            case 2:
                                                warningText += nodeNotResponding;
                                                break;

                                            case 3:
                                                warningText += nodeNotPolled;
                                                break;

                                            case 4:
                                                warningText += idClash;
                                                break;

                                            case 5:
                                                warningText += overlappingUnits;
                                                break;

                                            case 6:
                                                warningText += excessVoltage;
                                                break;

                                            // Codes of 7 and above show the generic label with the
                                            // number; for example, code 9 gives the label followed
                                            // by "[9]". Zero or negative codes add no text, yet
                                            // the entry is still counted below.
                                            default:
                                                if (warningLevel >= 7)
                                                {
                                                    warningText += stringWarningLevel + "[" + warningLevel.ToString() + "]";
                                                }
                                                break;
                                        }
                                        warningCount++;
                                        unitInfo.WarningsAndErrorsList.Add(warningText);
                                    }
                                }
                            }
                            unitInfo.TotalErrors = errorCount;
                            unitInfo.TotalWarnings = warningCount;
                            warningsAndErrorsInfo.Add(unitInfo);
                        }
                    }
                }
                return warningsAndErrorsInfo;
            }
        }

        /// <summary>
        /// Sums over a freshly built PerUnitInfo, so each total matches what the list shows at the
        /// moment it is read.
        /// </summary>
        public Int32 TotalWarnings
        {
            get
            {
                return PerUnitInfo.Sum(u => u.TotalWarnings);
            }
        }
        public Int32 TotalErrors
        {
            get
            {
                return PerUnitInfo.Sum(u => u.TotalErrors);
            }
        }

        /// <summary>
        /// Wires the helper's workers to this class. Reset gets only a completion handler, get gets
        /// a progress lambda and a completion handler, and full gets both as methods. The helper is
        /// created with the field, so these attachments happen once per view model.
        /// </summary>
        internal WarningsAndErrorsViewModel(PeopleCounterModelMain model, DisplayDialogHandler handler) : base (model, handler)
        {
            m_warningsAndErrorsHelper.AddCompleteHandler(WarningsAndErrorsHelper.WarningsAndErrorsHelperWorkerType.RESET_ALL_DIAGNOSTICS, new RunWorkerCompletedEventHandler(ResetAllUnitsDiagnosticsCompleted));
            m_warningsAndErrorsHelper.AddProgressHandler(WarningsAndErrorsHelper.WarningsAndErrorsHelperWorkerType.GET_ALL_DIAGNOSTICS, new ProgressChangedEventHandler(delegate(Object o, ProgressChangedEventArgs e)
                {
                    if (GetAllUnitsDiagnosticsProgressEvent != null)
                    {
                        GetAllUnitsDiagnosticsProgressEvent(e.ProgressPercentage);
                    }
                }));
            m_warningsAndErrorsHelper.AddCompleteHandler(WarningsAndErrorsHelper.WarningsAndErrorsHelperWorkerType.GET_ALL_DIAGNOSTICS, new RunWorkerCompletedEventHandler(GetAllUnitsDiagnosticsCompleted));
            m_warningsAndErrorsHelper.AddProgressHandler(WarningsAndErrorsHelper.WarningsAndErrorsHelperWorkerType.GET_ALL_FULL_DIAGNOSTICS, new ProgressChangedEventHandler(GetAllUnitsFullDiagnosticsProgress));
            m_warningsAndErrorsHelper.AddCompleteHandler(WarningsAndErrorsHelper.WarningsAndErrorsHelperWorkerType.GET_ALL_FULL_DIAGNOSTICS, new RunWorkerCompletedEventHandler(GetAllUnitsFullDiagnosticsCompleted));
        }

        /// <summary>
        /// Each start method passes the model's current group, so Model must be set before any of
        /// them is called.
        /// </summary>
        public void GetAllUnitsDiagnostics()
        {
            m_warningsAndErrorsHelper.StartGetAllUnitsDiagnostics(Model.CurrentVirtualBlackfinGroup); 
        }
        public void ResetAllUnitsDiagnotics() {
            m_warningsAndErrorsHelper.StartResetAllUnitsDiagnostics(Model.CurrentVirtualBlackfinGroup);
        }

        public void GetAllUnitsFullDiagnostics()
        {
            m_warningsAndErrorsHelper.StartGetAllUnitsFullDiagnostics(Model.CurrentVirtualBlackfinGroup);
        }

        private void GetAllUnitsDiagnosticsCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            if (GetAllUnitsDiagnosticsCompletedEvent != null)
            {
                GetAllUnitsDiagnosticsCompletedEvent(e.Error == null && !e.Cancelled && e.Result != null);
            }
            // Tells bindings to re-read the list and both totals, which are then rebuilt from the
            // unit logs as they now stand.
            NotifyPropertyChanged("PerUnitInfo");
            NotifyPropertyChanged("TotalWarnings");
            NotifyPropertyChanged("TotalErrors");
        }

        /// <summary>
        /// Maps the worker's user state to the reset flag. The string compare is by value, so any
        /// state other than "reset", including null, gives false.
        /// </summary>
        private void GetAllUnitsFullDiagnosticsProgress(Object sender, ProgressChangedEventArgs e)
        {
            if (GetAllUnitsFullDiagnosticsProgressEvent != null)
            {
                if ((String)e.UserState == "reset")
                {
                    GetAllUnitsFullDiagnosticsProgressEvent(e.ProgressPercentage, true);
                }
                else
                {
                    GetAllUnitsFullDiagnosticsProgressEvent(e.ProgressPercentage, false);
                }
            }
        }

        /// <summary>
        /// Unlike the get and reset completions, this one raises no property-change notices, so
        /// bound lists and totals keep their old values until something else notifies.
        /// </summary>
        private void GetAllUnitsFullDiagnosticsCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            if (GetAllUnitsFullDiagnosticsCompletedEvent != null)
            {
                GetAllUnitsFullDiagnosticsCompletedEvent(e.Error == null && !e.Cancelled && e.Result != null);
            }
        }

        /// <summary>
        /// Sends the same three notices as the get completion, so bound views reflect the logs
        /// after the reset job.
        /// </summary>
        private void ResetAllUnitsDiagnosticsCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            if (ResetAllUnitsDiagnosticsCompletedEvent != null)
            {
                ResetAllUnitsDiagnosticsCompletedEvent(e.Error == null && !e.Cancelled && e.Result != null);
            }
            NotifyPropertyChanged("PerUnitInfo");
            NotifyPropertyChanged("TotalWarnings");
            NotifyPropertyChanged("TotalErrors");
        }

        public enum ErrorAndWarningFileSaveResult
        {
            PASS,
            CANCELED,
            FAIL_SAVE_ERROR,
        }

        /// <summary>
        /// Shows the pass message only when the backup call returns true. A false return shows
        /// nothing, and any exception from the backup is caught and turned into the error message.
        /// </summary>
        public void SaveErrorAndWarningLog() {
            try {
                if(Model.FileOps.BackupErrorAndWarningFile(Model.CurrentVirtualBlackfinGroup)){
                    ShowMessageBox(Translations.Resources.Translations.ERRORS_WARNINGS_FILE_SAVE_PASSED);
                }
            }catch(Exception){
                ShowMessageBox(Translations.Resources.Translations.ERRORS_WARNINGS_FILE_ERROR_SAVING);
            }

        }

        /// <summary>
        /// Converts a count of seconds since 2000-01-01 00:00 UTC into a UTC DateTime; for example,
        /// 86400 gives 2000-01-02 00:00. The result stays in UTC, so the date and time shown are
        /// not shifted to local time, only formatted by the current culture.
        /// </summary>
        private DateTime IxtaRiaToDateTime(UInt32 tm)
        {
            DateTime epoch = new DateTime(2000, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
            return epoch.AddSeconds(tm);
        }
        /// <summary>
        /// These translated texts are read once, when the class is first initialised, and reused
        /// for every entry line.
        /// </summary>
        private static string fatalError = Translations.Resources.Translations.FATAL_ERROR;
        private static string set = Translations.Resources.Translations.SET;
        private static string clear = Translations.Resources.Translations.CLEAR;
        private static string stillAt = Translations.Resources.Translations.STILL_AT;
        private static string idNotConfigured = Translations.Resources.Translations.ID_NOT_CONFIGURED;
        private static string nodeNotResponding = Translations.Resources.Translations.NODE_NOT_RESPONDING;
        private static string nodeNotPolled = Translations.Resources.Translations.NODE_NOT_POLLED;
        private static string idClash = Translations.Resources.Translations.ID_CLASH;
        private static string overlappingUnits = Translations.Resources.Translations.OVERLAPPING_UNITS;
        private static string excessVoltage = Translations.Resources.Translations.EXCESS_VOLTAGE;
        private static string stringWarningLevel = Translations.Resources.Translations.WARNING_LEVEL;
    }
}
