/*
 * Resets a unit's stream counts on a BackgroundWorker so the device call stays off the calling
 * thread. Callers register completion and progress handlers by enum value, then call
 * StartResetCounts. The worker's DoWork hands the unit to WriteResetStreamCounts and returns that
 * same unit as its result. Completion handlers read that unit from e.Result, which is null when
 * the argument was not a VirtualBlackfin.
 */
using System.Windows;
using System.ComponentModel;

using JaldeRix;
using DorlaTia.BlackfinCore;
using Translations.Resources;

namespace PeopleCounterSetupTool.Helpers
{
    class CountsHelper
    {
        /// <summary>
        /// Its DoWork handler is attached in the constructor. The worker runs one job at a time,
        /// which StartResetCounts enforces by waiting for the previous run.
        /// </summary>
        private BackgroundWorker m_resetCounts = new BackgroundWorker();
        private BackgroundWorker m_writeCountLineWorker = new BackgroundWorker();

        public enum CountsHelperType
        {
            RESET_COUNTS,
            WRITE_COUNTLINE_INFO
        }

        public CountsHelper()
        {
            m_resetCounts.DoWork += new DoWorkEventHandler(m_resetCounts_DoWork);
        }

        /// <summary>
        /// An enum value with no matching case falls to the default branch, and the handler is
        /// silently not attached. The same holds for the other three handler methods.
        /// </summary>
        public void AddCompleteHandler(CountsHelperType workerType, RunWorkerCompletedEventHandler handler)
        {
            switch (workerType)
            {
                case CountsHelperType.RESET_COUNTS:
                    m_resetCounts.RunWorkerCompleted += handler;
                    break;
                case CountsHelperType.WRITE_COUNTLINE_INFO:
                    m_writeCountLineWorker.RunWorkerCompleted += handler;
                    break;
                default:
                    break;
            }
        }

        public void RemoveCompleteHandler(CountsHelperType workerType, RunWorkerCompletedEventHandler handler)
        {
            switch (workerType)
            {
                case CountsHelperType.RESET_COUNTS:
                    m_resetCounts.RunWorkerCompleted -= handler;
                    break;
                case CountsHelperType.WRITE_COUNTLINE_INFO:
                    m_writeCountLineWorker.RunWorkerCompleted -= handler;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// WorkerReportsProgress must be true before ReportProgress may be called, so it is
        /// switched on here. RemoveProgressHandler does not switch it back off.
        /// </summary>
        public void AddProgressHandler(CountsHelperType workerType, ProgressChangedEventHandler handler)
        {
            switch (workerType)
            {
                case CountsHelperType.RESET_COUNTS:
                    m_resetCounts.WorkerReportsProgress = true;
                    m_resetCounts.ProgressChanged += handler;
                    break;
                case CountsHelperType.WRITE_COUNTLINE_INFO:
                    m_writeCountLineWorker.WorkerReportsProgress = true;
                    m_writeCountLineWorker.ProgressChanged += handler;
                    break;
                default:
                    break;
            }
        }

        public void RemoveProgressHandler(CountsHelperType workerType, ProgressChangedEventHandler handler)
        {
            switch (workerType)
            {
                case CountsHelperType.RESET_COUNTS:
                    m_resetCounts.ProgressChanged -= handler;
                    break;
                case CountsHelperType.WRITE_COUNTLINE_INFO:
                    m_writeCountLineWorker.ProgressChanged -= handler;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// RunWorkerAsync throws if the worker is still busy. This loops on IsBusy, calling
        /// App.DoEvents on each pass, until the earlier run has finished.
        /// </summary>
        public void StartResetCounts(VirtualBlackfin vbf)
        {
            while (m_resetCounts.IsBusy)
            {
                App.DoEvents();
            }

            m_resetCounts.RunWorkerAsync(vbf);
        }

        private void m_resetCounts_DoWork(object sender, DoWorkEventArgs e)
        {
            // The as-cast yields null for any other argument type. That leaves the result null and
            // skips the write.
            VirtualBlackfin vbf = e.Argument as VirtualBlackfin;
            e.Result = null;

            if (vbf != null)
            {
                e.Result = vbf;
                vbf.WriteResetStreamCounts();
            }
        }
    }
}
