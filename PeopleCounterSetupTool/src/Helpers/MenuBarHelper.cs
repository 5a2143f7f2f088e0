/*
 * Writes the flash write table of every unit in a group on a BackgroundWorker. Callers attach
 * handlers by MenuBarHelperWorkerType, call StartPermAllUnitsWorker, and read e.Result in the
 * completion handler. The result is the group when every unit succeeded, and null when one failed
 * or the argument was not a group.
 */
using System;
using System.Windows;
using System.ComponentModel;

using JaldeRix;
using PeopleCounterModel;
using Translations.Resources;

namespace PeopleCounterSetupTool.Helpers
{
    class MenuBarHelper
    {
        public enum MenuBarHelperWorkerType
        {
            MAKE_ALL_PERM
        }

        private BackgroundWorker m_permAllUnitsWorker = new BackgroundWorker();

        public MenuBarHelper()
        {
            m_permAllUnitsWorker.DoWork += new DoWorkEventHandler(m_permAllUnitsWorker_DoWork);
        }

        public void AddCompleteHandler(MenuBarHelperWorkerType workerType, RunWorkerCompletedEventHandler handler)
        {
            switch (workerType)
            {
                case MenuBarHelperWorkerType.MAKE_ALL_PERM:
                    m_permAllUnitsWorker.RunWorkerCompleted += handler;
                    break;
                default:
                    break;
            }
        }

        public void RemoveCompleteHandler(MenuBarHelperWorkerType workerType, RunWorkerCompletedEventHandler handler)
        {
            switch (workerType)
            {
                case MenuBarHelperWorkerType.MAKE_ALL_PERM:
                    m_permAllUnitsWorker.RunWorkerCompleted -= handler;
                    break;
                default:
                    break;
            }
        }

        public void AddProgressHandler(MenuBarHelperWorkerType workerType, ProgressChangedEventHandler handler)
        {
            switch (workerType)
            {
                case MenuBarHelperWorkerType.MAKE_ALL_PERM:
                    m_permAllUnitsWorker.WorkerReportsProgress = true;
                    m_permAllUnitsWorker.ProgressChanged += handler;
                    break;
                default:
                    break;
            }
        }

        public void RemoveProgressHandler(MenuBarHelperWorkerType workerType, ProgressChangedEventHandler handler)
        {
            switch (workerType)
            {
                case MenuBarHelperWorkerType.MAKE_ALL_PERM:
                    m_permAllUnitsWorker.ProgressChanged -= handler;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// RunWorkerAsync throws while the worker is busy, so this waits, calling App.DoEvents,
        /// until the earlier run ends.
        /// </summary>
        public void StartPermAllUnitsWorker(VirtualBlackfinGroup vbg)
        {
            while (m_permAllUnitsWorker.IsBusy)
            {
                App.DoEvents();
            }

            m_permAllUnitsWorker.RunWorkerAsync(vbg);
        }

        /// <summary>
        /// Unlike the other per-unit loops, progress is reported after each successful write. A
        /// failure leaves the loop with break, so the final 100 is still reported when a unit
        /// fails. e.Result is never set when the argument is not a group and keeps its default of
        /// null.
        /// </summary>
        private void m_permAllUnitsWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            VirtualBlackfinGroup vbg = e.Argument as VirtualBlackfinGroup;

            if (vbg != null)
            {
                // The division is done in double and then truncated, which for any positive count
                // gives the same step as integer division. For example, 3 units give 33.33,
                // truncated to 33, so the reports are 33, 66, 99 and then 100.
                int increment = (int)(100 / (double)vbg.AllVirtualBlackfins.Count);
                int progress = 0;
                e.Result = vbg;
                foreach (DorlaTia.BlackfinCore.VirtualBlackfin vbf in vbg.AllVirtualBlackfins)
                {
                    if (!vbf.WriteFlashWriteTable())
                    {
                        e.Result = null;
                        // Units after the failing one are not written, while those before it stay
                        // written.
                        break;
                    }
                    else
                    {
                        if (m_permAllUnitsWorker.WorkerReportsProgress)
                        {
                            m_permAllUnitsWorker.ReportProgress(progress += increment);
                        }
                    }
                }
            }

            if (m_permAllUnitsWorker.WorkerReportsProgress)
            {
                m_permAllUnitsWorker.ReportProgress(100);
            }
        }
    }
}
