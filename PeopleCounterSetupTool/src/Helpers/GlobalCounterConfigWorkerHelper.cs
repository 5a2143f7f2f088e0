/*
 * Runs four device operations on separate BackgroundWorkers. They read the flash table and date
 * and time from every unit in a group, program date, time and a fixed set of flash entries into
 * every unit, write each unit's flash write table, and clear one unit's count log. Callers attach
 * completion and progress handlers by WorkerType and then call the matching Start method, which
 * waits for any earlier run of that worker. Each DoWork sets e.Result to its group or unit and
 * resets it to null as soon as one write reports failure. Group loops stop at the first failing
 * unit, leaving earlier units already written.
 */
using System;
using System.Windows;
using System.Threading;
using System.ComponentModel;
using System.Collections.Generic;

using JaldeRix;
using DorlaTia.BlackfinCore;
using Translations.Resources;
using PeopleCounterModel;

namespace PeopleCounterSetupTool.Helpers
{
    class GlobalCounterConfigWorkerHelper
    {
        public enum WorkerType
        {
            GET_FLASH_TABLE,
            PROGRAM_UNIT,
            PERMANENT_UNIT,
            CLEAR_COUNT_LOGS
        }

        /// <summary>
        /// Fills the shared list of flash table IDs that the program worker writes to every unit.
        /// The list is built once per process and read by every instance.
        /// </summary>
        static GlobalCounterConfigWorkerHelper()
        {
            m_programFlashIDs = new List<ushort>();
            m_programFlashIDs.Add(3);
            m_programFlashIDs.Add(4);
            m_programFlashIDs.Add(5);
            m_programFlashIDs.Add(14);
            m_programFlashIDs.Add(15);
            m_programFlashIDs.Add(7176);
            m_programFlashIDs.Add(65535);
        }

        private static readonly List<ushort> m_programFlashIDs;
        /// <summary>
        /// Each operation has its own worker, so different operations can run at the same time. A
        /// second start of the same operation waits for the first.
        /// </summary>
        private BackgroundWorker m_getFlashTable = new BackgroundWorker();
        private BackgroundWorker m_programWorker = new BackgroundWorker();
        private BackgroundWorker m_workerPermanent = new BackgroundWorker();
        private BackgroundWorker m_clearCountLogs = new BackgroundWorker();

        public GlobalCounterConfigWorkerHelper()
        {
            m_getFlashTable.DoWork += new DoWorkEventHandler(m_getFlashTable_DoWork);
            m_programWorker.DoWork += new DoWorkEventHandler(m_programWorker_DoWork);
            m_workerPermanent.DoWork += new DoWorkEventHandler(m_workerPermanent_DoWork);
            m_clearCountLogs.DoWork += new DoWorkEventHandler(m_clearCountLogs_DoWork);
        }

        /// <summary>
        /// On success, completion handlers get the group in e.Result, or the unit for
        /// CLEAR_COUNT_LOGS. On failure they get null.
        /// </summary>
        public void AddCompleteHandler(WorkerType workerType, RunWorkerCompletedEventHandler handler)
        {
            switch (workerType)
            {
                case WorkerType.GET_FLASH_TABLE:
                    m_getFlashTable.RunWorkerCompleted += handler;
                    break;
                case WorkerType.PROGRAM_UNIT:
                    m_programWorker.RunWorkerCompleted += handler;
                    break;
                case WorkerType.PERMANENT_UNIT:
                    m_workerPermanent.RunWorkerCompleted += handler;
                    break;
                case WorkerType.CLEAR_COUNT_LOGS:
                    m_clearCountLogs.RunWorkerCompleted += handler;
                    break;
                default:
                    break;
            }
        }

        public void RemoveCompleteHandler(WorkerType workerType, RunWorkerCompletedEventHandler handler)
        {
            switch (workerType)
            {
                case WorkerType.GET_FLASH_TABLE:
                    m_getFlashTable.RunWorkerCompleted -= handler;
                    break;
                case WorkerType.PROGRAM_UNIT:
                    m_programWorker.RunWorkerCompleted -= handler;
                    break;
                case WorkerType.PERMANENT_UNIT:
                    m_workerPermanent.RunWorkerCompleted -= handler;
                    break;
                case WorkerType.CLEAR_COUNT_LOGS:
                    m_clearCountLogs.RunWorkerCompleted -= handler;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Progress is only reported once a handler has been added here, because each DoWork checks
        /// WorkerReportsProgress before every ReportProgress call.
        /// </summary>
        public void AddProgressHandler(WorkerType workerType, ProgressChangedEventHandler handler)
        {
            switch (workerType)
            {
                case WorkerType.GET_FLASH_TABLE:
                    m_getFlashTable.WorkerReportsProgress = true;
                    m_getFlashTable.ProgressChanged += handler;
                    break;
                case WorkerType.PROGRAM_UNIT:
                    m_programWorker.WorkerReportsProgress = true;
                    m_programWorker.ProgressChanged += handler;
                    break;
                case WorkerType.PERMANENT_UNIT:
                    m_workerPermanent.WorkerReportsProgress = true;
                    m_workerPermanent.ProgressChanged += handler;
                    break;
                case WorkerType.CLEAR_COUNT_LOGS:
                    m_clearCountLogs.WorkerReportsProgress = true;
                    m_clearCountLogs.ProgressChanged += handler;
                    break;
                default:
                    break;
            }
        }

        public void RemoveProgressHandler(WorkerType workerType, ProgressChangedEventHandler handler)
        {
            switch (workerType)
            {
                case WorkerType.GET_FLASH_TABLE:
                    m_getFlashTable.ProgressChanged -= handler;
                    break;
                case WorkerType.PROGRAM_UNIT:
                    m_programWorker.ProgressChanged -= handler;
                    break;
                case WorkerType.PERMANENT_UNIT:
                    m_workerPermanent.ProgressChanged -= handler;
                    break;
                case WorkerType.CLEAR_COUNT_LOGS:
                    m_clearCountLogs.ProgressChanged -= handler;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Every Start method waits the same way: RunWorkerAsync throws on a busy worker, so it
        /// loops calling App.DoEvents until IsBusy clears.
        /// </summary>
        public void StartGetFlashTableWorker(VirtualBlackfinGroup vbg)
        {
            while (m_getFlashTable.IsBusy)
            {
                App.DoEvents();
            }

            m_getFlashTable.RunWorkerAsync(vbg);
        }

        public void StartProgramWorker(VirtualBlackfinGroup vbg)
        {
            while (m_programWorker.IsBusy)
            {
                App.DoEvents();
            }

            m_programWorker.RunWorkerAsync(vbg);
        }

        public void StartPermanentWorker(VirtualBlackfinGroup vbg)
        {
            while (m_workerPermanent.IsBusy)
            {
                App.DoEvents();
            }

            m_workerPermanent.RunWorkerAsync(vbg);
        }

        /// <summary>
        /// Unlike the other three workers, this one takes a single VirtualBlackfin, not a group.
        /// </summary>
        public void StartClearCountLogs(VirtualBlackfin vbf)
        {
            while (m_clearCountLogs.IsBusy)
            {
                App.DoEvents();
            }

            m_clearCountLogs.RunWorkerAsync(vbf);
        }

        /// <summary>
        /// The per-unit step is 100 divided by the unit count using integer division, and it is
        /// reported before each unit is written. With 3 units the reports are 33, 66 and 99, then
        /// 100 after the last write. A failing unit returns early, so the result is null and the
        /// final 100 is not reported.
        /// </summary>
        private void m_workerPermanent_DoWork(object sender, DoWorkEventArgs e)
        {
            VirtualBlackfinGroup vbg = e.Argument as VirtualBlackfinGroup;
            e.Result = null;
            if (vbg != null)
            {
                e.Result = vbg;
                int totalAmount = vbg.AllVirtualBlackfins.Count;
                int increment = (100 / totalAmount);
                int progress = 0;
                foreach (VirtualBlackfin vbf in vbg.AllVirtualBlackfins)
                {
                    if (m_workerPermanent.WorkerReportsProgress)
                    {
                        // Reports the running total of the per-unit steps; the final 100 marks
                        // completion.
                        m_workerPermanent.ReportProgress(progress += increment);
                    }

                    if (!vbf.WriteFlashWriteTable())
                    {
                        e.Result = null;
                        return;
                    }
                }
            }

            if (m_workerPermanent.WorkerReportsProgress)
            {
                m_workerPermanent.ReportProgress(100);
            }
        }

        /// <summary>
        /// For each unit it writes date and time from the group's master unit, then the flash
        /// entries, and only then reports progress. A report therefore means that unit is fully
        /// programmed. Reports start at 0: with 4 units they run 0, 25, 50, 75, 100 and a final
        /// 100, while with 3 units rounding down gives 0, 33, 66, 99 and then 100.
        /// </summary>
        private void m_programWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            VirtualBlackfinGroup vbg = e.Argument as VirtualBlackfinGroup;
            e.Result = null;

            if (vbg != null)
            {
                int totalAmount = vbg.AllVirtualBlackfins.Count;
                int increment = (100 / totalAmount);
                int progress = 0;
                e.Result = vbg;

                if (m_programWorker.WorkerReportsProgress)
                {
                    m_programWorker.ReportProgress(0);
                }

                foreach (VirtualBlackfin vbf in vbg.AllVirtualBlackfins)
                {
                    //program date and time first
                    if (!vbf.WriteDateTime(true, vbg.Master.UnitTime))
                    {
                        e.Result = null;
                        return;
                    }

                    //then program settings
                    if (!vbf.WriteSetFlashTableEntries(m_programFlashIDs))
                    {
                        e.Result = null;
                        return;
                    }

                    if (m_programWorker.WorkerReportsProgress)
                    {
                        m_programWorker.ReportProgress(progress += increment);
                    }
                }
            }

            if (m_programWorker.WorkerReportsProgress)
            {
                m_programWorker.ReportProgress(100);
            }
        }

        /// <summary>
        /// For each unit it sends WriteGetFlashTable, pauses half a second, then calls
        /// WriteDateTime with false and 0, so 5 units add at least 2.5 seconds of sleep. Progress
        /// follows each unit in steps of 100 divided by the count, which is 20 for 5 units. A
        /// failing call on any unit ends the run with a null result and no final 100.
        /// </summary>
        private void m_getFlashTable_DoWork(object sender, DoWorkEventArgs e)
        {
            VirtualBlackfinGroup vbg = e.Argument as VirtualBlackfinGroup;
            e.Result = null;

            if (vbg != null)
            {
                e.Result = vbg;
                int increment = (100 / vbg.AllVirtualBlackfins.Count);
                int progress = 0;
                foreach (VirtualBlackfin vbf in vbg.AllVirtualBlackfins)
                {
                    if (!vbf.WriteGetFlashTable())
                    {
                        e.Result = null;
                        return;
                    }

                    // Blocks only the worker thread, not the thread that started it.
                    Thread.Sleep(500);

                    if (!vbf.WriteDateTime(false, 0))
                    {
                        e.Result = null;
                        return;
                    }

                    if (m_getFlashTable.WorkerReportsProgress)
                    {
                        m_getFlashTable.ReportProgress(progress += increment);
                    }
                }
            }

            if (m_getFlashTable.WorkerReportsProgress)
            {
                m_getFlashTable.ReportProgress(100);
            }
        }

        /// <summary>
        /// Reports 50 before the clear and 100 after it succeeds. A failure returns with a null
        /// result and skips the 100.
        /// </summary>
        private void m_clearCountLogs_DoWork(object sender, DoWorkEventArgs e)
        {
            VirtualBlackfin vbf = e.Argument as VirtualBlackfin;
            e.Result = null;

            if (vbf != null)
            {
                e.Result = vbf;

                if (m_clearCountLogs.WorkerReportsProgress)
                {
                    m_clearCountLogs.ReportProgress(50);
                }

                // increase read timeout
                vbf.TimeOut = 30000;
                // The 30000 set just above is in force only for this call. Both the failure path
                // and the success path then set TimeOut to 10000, a fixed value rather than
                // whatever the unit held before.
                if (!vbf.WriteClearCountLog())
                {
                    e.Result = null;
                    vbf.TimeOut = 10000;
                    return;
                }
                vbf.TimeOut = 10000;
            }

            if (m_clearCountLogs.WorkerReportsProgress)
            {
                m_clearCountLogs.ReportProgress(100);
            }
        }
    }
}
