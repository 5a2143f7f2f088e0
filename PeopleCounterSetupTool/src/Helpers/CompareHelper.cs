/*
 * Runs a pre-check over every device in a VirtualBlackfinGroup on a single BackgroundWorker,
 * calling WriteGetFlashTable on each in turn. The completion result is the group if every call
 * succeeded, and null if any call failed or the argument was not a VirtualBlackfinGroup. Callers
 * register handlers through the one-value selector, start with StartPreCheck and can poll
 * PreCheckBusy.
 */
using System.ComponentModel;
using PeopleCounterModel;
using DorlaTia.BlackfinCore;

namespace PeopleCounterSetupTool.Helpers
{
    class CompareHelper {
        public enum CompareHelperType {
            PRE_CHECK,
        };

        BackgroundWorker m_preCheckWorker = new BackgroundWorker();

        public CompareHelper() {
            this.m_preCheckWorker.DoWork += new DoWorkEventHandler(m_preCheckWorker_DoWork);
        }

        public void AddCompleteHandler(CompareHelperType workerType, RunWorkerCompletedEventHandler handler) {
            switch (workerType) {
                case CompareHelperType.PRE_CHECK:
                    this.m_preCheckWorker.RunWorkerCompleted += handler;
                    break;
            }
        }

        public void RemoveCompleteHandler(CompareHelperType workerType, RunWorkerCompletedEventHandler handler) {
            switch (workerType) {
                case CompareHelperType.PRE_CHECK:
                    this.m_preCheckWorker.RunWorkerCompleted -= handler;
                    break;
            }
        }

        public void AddProgressHandler(CompareHelperType workerType, ProgressChangedEventHandler handler) {
            switch (workerType) {
                case CompareHelperType.PRE_CHECK:
                    this.m_preCheckWorker.WorkerReportsProgress = true;
                    this.m_preCheckWorker.ProgressChanged += handler;
                    break;
            }
        }

        public void RemoveProgressHandler(CompareHelperType workerType, ProgressChangedEventHandler handler) {
            switch (workerType) {
                case CompareHelperType.PRE_CHECK:
                    this.m_preCheckWorker.ProgressChanged -= handler;
                    break;
            }
        }

        /// <summary>
        /// Waits for any run already in progress, since RunWorkerAsync throws on a busy worker.
        /// </summary>
        public void StartPreCheck(VirtualBlackfinGroup vbg) {
            while (this.m_preCheckWorker.IsBusy) {
                App.DoEvents();
            }
            this.m_preCheckWorker.RunWorkerAsync(vbg);
        }

        public bool PreCheckBusy() {
            return this.m_preCheckWorker.IsBusy;
        }

        #region Background Event Handlers

        private void m_preCheckWorker_DoWork(object sender, DoWorkEventArgs e) {
            VirtualBlackfinGroup vbg = e.Argument as VirtualBlackfinGroup;

            e.Result = null;

            if (vbg != null) {
                // Each device adds an equal integer share, truncated: three devices give 33 each,
                // so progress reads 33, 66, 99 before the final 100. With an empty list the loop
                // body never runs and only 100 is reported.
                int progressSafety = (int)(100.0 / vbg.AllVirtualBlackfins.Count);
                int progress = 0;

                e.Result = vbg;

                // A failed device clears the result, but the loop continues, so every device is
                // still queried.
                foreach (VirtualBlackfin vbf in vbg.AllVirtualBlackfins) {
                    if (!vbf.WriteGetFlashTable()) {
                        e.Result = null;
                    }

                    if (this.m_preCheckWorker.WorkerReportsProgress) {
                        this.m_preCheckWorker.ReportProgress(progress += progressSafety);
                    }
                }
            }

            if (this.m_preCheckWorker.WorkerReportsProgress) {
                this.m_preCheckWorker.ReportProgress(100);
            }
        }

        #endregion

    }
}
