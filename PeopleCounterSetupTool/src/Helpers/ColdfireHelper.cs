/*
 * Runs a device's Coldfire network-configuration read or write on one of two BackgroundWorkers so
 * the caller is not blocked. Callers attach completion and optional progress handlers to the
 * chosen operation through the GET/SET selector, then start a run with a VirtualBlackfin. Each
 * DoWork handler calls the matching WriteGet/WriteSet method on the device and returns that same
 * VirtualBlackfin as the completion result. The result is null if the argument was not a
 * VirtualBlackfin, the call returned false, or the device's IPBoardData pass flag is false. A
 * start request first waits for that worker's previous run to finish.
 */
using System.ComponentModel;

using DorlaTia.BlackfinCore;

namespace PeopleCounterSetupTool.Helpers {
    class ColdfireHelper {
        /// <summary>
        /// Selects which of the two workers a handler or start call targets; a value matching
        /// neither case falls through the switch with no effect.
        /// </summary>
        public enum ColdfireHelperType {
            GET,
            SET,
        };

        /// <summary>
        /// Each worker is created once and reused for every run, so handlers stay attached across
        /// runs until they are removed.
        /// </summary>
        BackgroundWorker m_getColdfireSettings = new BackgroundWorker();
        BackgroundWorker m_setColdfireSettings = new BackgroundWorker();

        public ColdfireHelper() {
            this.m_getColdfireSettings.DoWork += new DoWorkEventHandler(m_getColdfireSettings_DoWork);
            this.m_setColdfireSettings.DoWork += new DoWorkEventHandler(m_setColdfireSettings_DoWork);
        }

        /// <summary>
        /// Completion handlers read e.Result, which is the VirtualBlackfin on success and null on
        /// failure; an exception thrown inside DoWork arrives in e.Error instead.
        /// </summary>
        public void AddCompleteHandler(ColdfireHelperType workerType, RunWorkerCompletedEventHandler handler) {
            switch (workerType) {
                case ColdfireHelperType.GET:
                    this.m_getColdfireSettings.RunWorkerCompleted += handler;
                    break;
                case ColdfireHelperType.SET:
                    this.m_setColdfireSettings.RunWorkerCompleted += handler;
                    break;
            }
        }

        public void RemoveCompleteHandler(ColdfireHelperType workerType, RunWorkerCompletedEventHandler handler) {
            switch (workerType) {
                case ColdfireHelperType.GET:
                    this.m_getColdfireSettings.RunWorkerCompleted -= handler;
                    break;
                case ColdfireHelperType.SET:
                    this.m_setColdfireSettings.RunWorkerCompleted -= handler;
                    break;
            }
        }

        /// <summary>
        /// Turning on WorkerReportsProgress here is what makes DoWork emit its 25/75/100 steps; if
        /// no progress handler is ever added, no progress is reported.
        /// </summary>
        public void AddProgressHandler(ColdfireHelperType workerType, ProgressChangedEventHandler handler) {
            switch (workerType) {
                case ColdfireHelperType.GET:
                    this.m_getColdfireSettings.WorkerReportsProgress = true;
                    this.m_getColdfireSettings.ProgressChanged += handler;
                    break;
                case ColdfireHelperType.SET:
                    this.m_setColdfireSettings.WorkerReportsProgress = true;
                    this.m_setColdfireSettings.ProgressChanged += handler;
                    break;
            }
        }

        /// <summary>
        /// WorkerReportsProgress stays true after removal, so later runs still call ReportProgress,
        /// just with fewer or no listeners.
        /// </summary>
        public void RemoveProgressHandler(ColdfireHelperType workerType, ProgressChangedEventHandler handler) {
            switch (workerType) {
                case ColdfireHelperType.GET:
                    this.m_getColdfireSettings.ProgressChanged -= handler;
                    break;
                case ColdfireHelperType.SET:
                    this.m_setColdfireSettings.ProgressChanged -= handler;
                    break;
            }
        }

        /// <summary>
        /// RunWorkerAsync throws on a busy worker, so this loops calling App.DoEvents until the
        /// previous read completes before starting the next one.
        /// </summary>
        public void StartGetColdfireSettings(VirtualBlackfin vbf) {
            while (this.m_getColdfireSettings.IsBusy) {
                App.DoEvents();
            }
            this.m_getColdfireSettings.RunWorkerAsync(vbf);
        }

        public void StartSetColdfireSettings(VirtualBlackfin vbf) {
            while (this.m_setColdfireSettings.IsBusy) {
                App.DoEvents();
            }
            this.m_setColdfireSettings.RunWorkerAsync(vbf);
        }

        #region Background Event Handlers

        /// <summary>
        /// Progress goes to 25 before the write, 75 after it, then 100; with a null or
        /// non-VirtualBlackfin argument, only 100 is reported and the result stays null.
        /// </summary>
        private void m_setColdfireSettings_DoWork(object sender, DoWorkEventArgs e) {
            VirtualBlackfin vbf = e.Argument as VirtualBlackfin;

            e.Result = null;

            if (vbf != null) {
                e.Result = vbf;

                if (this.m_setColdfireSettings.WorkerReportsProgress) {
                    this.m_setColdfireSettings.ReportProgress(25);
                }

                // The write must succeed and then IPBoardData.SetPassed must be true; because of
                // the else-if, SetPassed is read only after a successful call.
                if (!vbf.WriteSetColdfireNetConfig(false)) {
                    e.Result = null;
                } else if (!vbf.IPBoardData.SetPassed) {
                    e.Result = null;
                }

                if (this.m_setColdfireSettings.WorkerReportsProgress) {
                    this.m_setColdfireSettings.ReportProgress(75);
                }
            }

            if (this.m_setColdfireSettings.WorkerReportsProgress) {
                this.m_setColdfireSettings.ReportProgress(100);
            }
        }

        /// <summary>
        /// Mirrors the SET handler, but calls WriteGetColdfireNetConfig and checks
        /// IPBoardData.GetPassed.
        /// </summary>
        private void m_getColdfireSettings_DoWork(object sender, DoWorkEventArgs e) {
            VirtualBlackfin vbf = e.Argument as VirtualBlackfin;

            e.Result = null;

            if (vbf != null) {
                e.Result = vbf;

                if (this.m_getColdfireSettings.WorkerReportsProgress) {
                    this.m_getColdfireSettings.ReportProgress(25);
                }

                if (!vbf.WriteGetColdfireNetConfig()) {
                    e.Result = null;
                } else if (!vbf.IPBoardData.GetPassed) {
                    e.Result = null;
                }

                if (this.m_getColdfireSettings.WorkerReportsProgress) {
                    this.m_getColdfireSettings.ReportProgress(75);
                }
            }

            if (this.m_getColdfireSettings.WorkerReportsProgress) {
                this.m_getColdfireSettings.ReportProgress(100);
            }
        }

        #endregion

    }
}
