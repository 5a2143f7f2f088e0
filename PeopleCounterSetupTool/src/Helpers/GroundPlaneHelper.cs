/*
 * Writes a set of flash table entries to one unit on a BackgroundWorker, taking both the unit and
 * the entries from a FlashEntriesUpdate. Callers attach handlers by GroundPlaneHelperType and call
 * StartUpdateCountlines. They receive the unit in e.Result on success, or null on failure.
 */
using System.Windows;
using System.ComponentModel;

using JaldeRix;
using PeopleCounterModel;
using Translations.Resources;

namespace PeopleCounterSetupTool.Helpers
{
    class GroundPlaneHelper
    {
        public enum GroundPlaneHelperType
        {
            COUNTLINE_UPDATE
        }

        private BackgroundWorker m_countlineUpdate = new BackgroundWorker();
        /// <summary>
        /// Localized texts, read from the translation resources once in the constructor.
        /// </summary>
        private string m_messageboxUpdatingCountlines = "";
        private string m_messageboxUpdateFailed = "";
        private string m_messageboxApplied = "";

        public GroundPlaneHelper()
        {
            m_countlineUpdate.DoWork += new DoWorkEventHandler(m_countlineUpdate_DoWork);
            m_messageboxUpdatingCountlines = Translations.Resources.Translations.UPDATING_COUNTLINES;
            m_messageboxUpdateFailed = Translations.Resources.Translations.UPDATE_FAILED;
            m_messageboxApplied = Translations.Resources.Translations.APPLIED;
        }

        public void AddCompleteHandler(GroundPlaneHelperType workerType, RunWorkerCompletedEventHandler handler)
        {
            switch (workerType)
            {
                case GroundPlaneHelperType.COUNTLINE_UPDATE:
                    m_countlineUpdate.RunWorkerCompleted += handler;
                    break;
                default:
                    break;
            }
        }

        public void RemoveCompleteHandler(GroundPlaneHelperType workerType, RunWorkerCompletedEventHandler handler)
        {
            switch (workerType)
            {
                case GroundPlaneHelperType.COUNTLINE_UPDATE:
                    m_countlineUpdate.RunWorkerCompleted -= handler;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Turning on WorkerReportsProgress here is what lets DoWork report its 50 and 100 steps.
        /// Without a progress handler it reports nothing.
        /// </summary>
        public void AddProgressHandler(GroundPlaneHelperType workerType, ProgressChangedEventHandler handler)
        {
            switch (workerType)
            {
                case GroundPlaneHelperType.COUNTLINE_UPDATE:
                    m_countlineUpdate.WorkerReportsProgress = true;
                    m_countlineUpdate.ProgressChanged += handler;
                    break;
                default:
                    break;
            }
        }

        public void RemoveProgressHandler(GroundPlaneHelperType workerType, ProgressChangedEventHandler handler)
        {
            switch (workerType)
            {
                case GroundPlaneHelperType.COUNTLINE_UPDATE:
                    m_countlineUpdate.ProgressChanged -= handler;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// RunWorkerAsync throws on a busy worker, so this waits, calling App.DoEvents, until an
        /// earlier update has finished.
        /// </summary>
        public void StartUpdateCountlines(FlashEntriesUpdate line)
        {
            while (m_countlineUpdate.IsBusy)
            {
                App.DoEvents();
            }

            m_countlineUpdate.RunWorkerAsync(line);
        }

        /// <summary>
        /// Progress goes to 50 before the write and 100 after it succeeds. The result is the unit,
        /// not the update object. It is null when the write fails, with no 100 reported. It is also
        /// null when VBF is null, in which case nothing is written or reported.
        /// </summary>
        private void m_countlineUpdate_DoWork(object sender, DoWorkEventArgs e)
        {
            FlashEntriesUpdate line = e.Argument as FlashEntriesUpdate;
            e.Result = null;

            if (line.VBF != null)
            {
                e.Result = line.VBF;

                if (m_countlineUpdate.WorkerReportsProgress)
                {
                    m_countlineUpdate.ReportProgress(50);
                }

                // The entries are passed through as given; the caller that built the update
                // decides what they contain.
                if (!line.VBF.WriteSetFlashTableEntries(line.Entries))
                {
                    e.Result = null;
                    return;
                }

                if (m_countlineUpdate.WorkerReportsProgress)
                {
                    m_countlineUpdate.ReportProgress(100);
                }
            }
        }
    }
}
