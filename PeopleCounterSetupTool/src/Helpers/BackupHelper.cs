/*
 * Reads the full flash table from every sensor in a group on one of two BackgroundWorkers, one for
 * a check before a backup and one for after it. The constructor wires each worker to its DoWork;
 * callers choose a worker with BackupHelperType when adding completion and progress handlers, then
 * call StartPreCheck or StartPostCheck. On completion the result is the group if every read
 * succeeded, or null if the group was null or any read failed. The two runs differ only in that
 * the pre-check pauses 200 ms after each sensor.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Threading;

using DorlaTia.BlackfinCore;
using PeopleCounterModel;

namespace PeopleCounterSetupTool.Helpers
{
    internal class BackupHelper
    {
        #region Public Data Member
        public enum BackupHelperType
        {
            PRE_CHECK,
            POST_CHECK
        }
        #endregion

        #region Private Data Member
        private BackgroundWorker m_preCheckWorker = new BackgroundWorker();
        private BackgroundWorker m_postBackupWorker = new BackgroundWorker();
        #endregion

        #region Public Methods
        /// <summary>
        /// Constructor
        /// </summary>
        public BackupHelper()
        {
            m_preCheckWorker.DoWork += new DoWorkEventHandler(m_preCheckWorker_DoWork);
            m_postBackupWorker.DoWork += new DoWorkEventHandler(m_postBackupWorker_DoWork);
        }

        /// <summary>
        /// Handlers accumulate, so registering the same handler twice makes it run twice per
        /// completion.
        /// </summary>
        public void AddCompleteHandler(BackupHelperType workerType, RunWorkerCompletedEventHandler handler)
        {
            switch (workerType)
            {
                case BackupHelperType.PRE_CHECK:
                    m_preCheckWorker.RunWorkerCompleted += handler;
                    break;
                case BackupHelperType.POST_CHECK:
                    m_postBackupWorker.RunWorkerCompleted += handler;
                    break;
                default:
                    break;
            }
        }

        public void RemoveCompleteHandler(BackupHelperType workerType, RunWorkerCompletedEventHandler handler)
        {
            switch (workerType)
            {
                case BackupHelperType.PRE_CHECK:
                    m_preCheckWorker.RunWorkerCompleted -= handler;
                    break;
                case BackupHelperType.POST_CHECK:
                    m_postBackupWorker.RunWorkerCompleted -= handler;
                    break;
                default:
                    break;
            }
        }

        public void AddProgressHandler(BackupHelperType workerType, ProgressChangedEventHandler handler)
        {
            switch (workerType)
            {
                case BackupHelperType.PRE_CHECK:
                    // Adding a progress handler is the only thing here that enables reporting; the
                    // DoWork guards then let ReportProgress run instead of skipping it.
                    this.m_preCheckWorker.WorkerReportsProgress = true;
                    this.m_preCheckWorker.ProgressChanged += handler;
                    break;
                case BackupHelperType.POST_CHECK:
                    this.m_postBackupWorker.WorkerReportsProgress = true;
                    this.m_postBackupWorker.ProgressChanged += handler;
                    break;
                default:
                    break;
            }
        }

        public void RemoveProgressHandler(BackupHelperType workerType, ProgressChangedEventHandler handler)
        {
            switch (workerType)
            {
                case BackupHelperType.PRE_CHECK:
                    this.m_preCheckWorker.ProgressChanged -= handler;
                    break;
                case BackupHelperType.POST_CHECK:
                    this.m_postBackupWorker.ProgressChanged -= handler;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// RunWorkerAsync throws while the worker is busy, so this loops on App.DoEvents until the
        /// previous pre-check ends.
        /// </summary>
        public void StartPreCheck(VirtualBlackfinGroup vbg)
        {
            while (m_preCheckWorker.IsBusy)
            {
                App.DoEvents();
            }
            m_preCheckWorker.RunWorkerAsync(vbg);
        }

        public void StartPostCheck(VirtualBlackfinGroup vbg)
        {
            while (m_postBackupWorker.IsBusy)
            {
                App.DoEvents();
            }
            m_postBackupWorker.RunWorkerAsync(vbg);
        }
        #endregion

        #region Private Methods
        private void m_preCheckWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            VirtualBlackfinGroup vbg = e.Argument as VirtualBlackfinGroup;
            e.Result = null;
            if (vbg != null)
            {
                // Each report passes the running total of the per-sensor shares; with 3 sensors
                // the reports are 33, 66 and 99. An empty group divides to infinity, and the cast
                // to int gives an undefined value.
                int val = (int)(100.0 / vbg.AllVirtualBlackfins.Count);
                int progress = 0;
                e.Result = vbg;
                foreach (VirtualBlackfin vbf in vbg.AllVirtualBlackfins)
                {
                    // A failing sensor nulls the result, but the remaining sensors are still read
                    // and still advance the progress.
                    if (!vbf.WriteGetFlashTable())
                    {
                        e.Result = null;
                    }
                    // The pause runs after every sensor whether its read passed or failed, so a
                    // group of 5 takes at least a second.
                    Thread.Sleep(200);
                    if (m_preCheckWorker.WorkerReportsProgress)
                    {
                        m_preCheckWorker.ReportProgress(progress += val);
                    }
                }
            }
            // 100 is reported even when the group is null.
            if (m_preCheckWorker.WorkerReportsProgress)
            {
                m_preCheckWorker.ReportProgress(100);
            }
        }

        private void m_postBackupWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            VirtualBlackfinGroup vbg = e.Argument as VirtualBlackfinGroup;
            e.Result = null;
            if (vbg != null)
            {
                // Same share calculation as the pre-check: with 6 sensors val is 16, giving
                // reports of 16, 32, 48, 64, 80 and 96 before the final 100.
                int val = (int)(100.0 / vbg.AllVirtualBlackfins.Count);
                int progress = 0;
                e.Result = vbg;
                foreach (VirtualBlackfin vbf in vbg.AllVirtualBlackfins)
                {
                    // No pause follows each read here, unlike the pre-check.
                    if (!vbf.WriteGetFlashTable())
                    {
                        e.Result = null;
                    }
                    if (m_postBackupWorker.WorkerReportsProgress)
                    {
                        m_postBackupWorker.ReportProgress(progress += val);
                    }
                }
            }
            // As in the pre-check, 100 is reported even for a null group.
            if (m_postBackupWorker.WorkerReportsProgress)
            {
                m_postBackupWorker.ReportProgress(100);
            }
        }
        #endregion
    }
}
