/*
 * Runs three diagnostics-log jobs over every unit of a VirtualBlackfinGroup on BackgroundWorker
 * threads: reading the log, reading the full log, and clearing it. The constructor wires each
 * worker to its DoWork method. Callers pick a job by WarningsAndErrorsHelperWorkerType, attach
 * completion and progress handlers, then call the matching Start method with the group. Each
 * DoWork passes the group back through e.Result. The full read and the clear set e.Result to null
 * on a failure, while the plain read still returns the group.
 */
using System;
using System.ComponentModel;

using DorlaTia.BlackfinCore;
using PeopleCounterModel;

namespace PeopleCounterSetupTool.Helpers
{
    /// <summary>
    /// Owns one BackgroundWorker per job, so the three jobs keep separate handler lists and can run
    /// at the same time; each worker is reused for every run of its job.
    /// </summary>
    class WarningsAndErrorsHelper
    {
		#region Class Constructors - WarningsAndErrorsHelper()
        //This class takes in a VBGroup and it's associate units and loops through them reading or clearing their diagnostics logs
		
        public WarningsAndErrorsHelper()
        {
            // DoWork is wired once here, so every later RunWorkerAsync on a worker runs the
            // matching method and handlers added through AddCompleteHandler are never doubled by
            // it.
            m_resetAllUnitsDiagnosticLog.DoWork += new DoWorkEventHandler(m_resetAllUnitsDiagnosticLog_DoWork);
            m_getAllUnitsDiagnosticsLog.DoWork += new DoWorkEventHandler(m_getAllUnitsDiagnosticsLog_DoWork);
            m_getAllUnitsFullDiagnosticsLog.DoWork += new DoWorkEventHandler(m_getAllUnitsFullDiagnosticsLog_DoWork);
        }
		#endregion
		
		#region Public Enums - WarningsAndErrorsHelperWorkerType
		
        /// <summary>
        /// Selects which of the three workers the handler and start methods act on.
        /// </summary>
        public enum WarningsAndErrorsHelperWorkerType
        {
            RESET_ALL_DIAGNOSTICS,
            GET_ALL_DIAGNOSTICS,
            GET_ALL_FULL_DIAGNOSTICS
        }

		#endregion
		
		#region Public Methods - Decorator Methods
		
        /// <summary>
        /// Completion handlers get e.Result: the group passed to Start, or null when the full read
        /// or the clear hit a failure, or when the argument was not a group.
        /// </summary>
        public void AddCompleteHandler(WarningsAndErrorsHelperWorkerType workerType, RunWorkerCompletedEventHandler handler)
        {
            switch (workerType)
            {
                case WarningsAndErrorsHelperWorkerType.GET_ALL_DIAGNOSTICS:
                    m_getAllUnitsDiagnosticsLog.RunWorkerCompleted += handler;
                    break;
                case WarningsAndErrorsHelperWorkerType.RESET_ALL_DIAGNOSTICS:
                    m_resetAllUnitsDiagnosticLog.RunWorkerCompleted += handler;
                    break;
                case WarningsAndErrorsHelperWorkerType.GET_ALL_FULL_DIAGNOSTICS:
                    m_getAllUnitsFullDiagnosticsLog.RunWorkerCompleted += handler;
                    break;
            }
        }

        public void RemoveCompleteHandler(WarningsAndErrorsHelperWorkerType workerType, RunWorkerCompletedEventHandler handler)
        {
            switch (workerType)
            {
                case WarningsAndErrorsHelperWorkerType.GET_ALL_DIAGNOSTICS:
                    m_getAllUnitsDiagnosticsLog.RunWorkerCompleted -= handler;
                    break;
                case WarningsAndErrorsHelperWorkerType.RESET_ALL_DIAGNOSTICS:
                    m_resetAllUnitsDiagnosticLog.RunWorkerCompleted -= handler;
                    break;
                case WarningsAndErrorsHelperWorkerType.GET_ALL_FULL_DIAGNOSTICS:
                    m_getAllUnitsFullDiagnosticsLog.RunWorkerCompleted -= handler;
                    break;
            }
        }

        /// <summary>
        /// WorkerReportsProgress must be true before ReportProgress may be called, and each DoWork
        /// checks this flag, so a job with no progress handler added never sends reports.
        /// </summary>
        public void AddProgressHandler(WarningsAndErrorsHelperWorkerType workerType, ProgressChangedEventHandler handler)
        {
            switch (workerType)
            {
                case WarningsAndErrorsHelperWorkerType.GET_ALL_DIAGNOSTICS:
                    m_getAllUnitsDiagnosticsLog.WorkerReportsProgress = true;
                    m_getAllUnitsDiagnosticsLog.ProgressChanged += handler;
                    break;
                case WarningsAndErrorsHelperWorkerType.RESET_ALL_DIAGNOSTICS:
                    m_resetAllUnitsDiagnosticLog.WorkerReportsProgress = true;
                    m_resetAllUnitsDiagnosticLog.ProgressChanged += handler;
                    break;
                case WarningsAndErrorsHelperWorkerType.GET_ALL_FULL_DIAGNOSTICS:
                    m_getAllUnitsFullDiagnosticsLog.WorkerReportsProgress = true;
                    m_getAllUnitsFullDiagnosticsLog.ProgressChanged += handler;
                    break;
            }
        }

        /// <summary>
        /// The flag set by AddProgressHandler stays true here, so reports keep being raised after
        /// the last handler is removed.
        /// </summary>
        public void RemoveProgressHandler(WarningsAndErrorsHelperWorkerType workerType, ProgressChangedEventHandler handler)
        {
            switch (workerType)
            {
                case WarningsAndErrorsHelperWorkerType.GET_ALL_DIAGNOSTICS:
                    m_getAllUnitsDiagnosticsLog.ProgressChanged -= handler;
                    break;
                case WarningsAndErrorsHelperWorkerType.RESET_ALL_DIAGNOSTICS:
                    m_resetAllUnitsDiagnosticLog.ProgressChanged -= handler;
                    break;
                case WarningsAndErrorsHelperWorkerType.GET_ALL_FULL_DIAGNOSTICS:
                    m_getAllUnitsFullDiagnosticsLog.ProgressChanged -= handler;
                    break;
            }
        }

		#endregion
		
		#region Public Methods - Worker Methods
		
        /// <summary>
        /// RunWorkerAsync throws if the worker is busy, so this spins on IsBusy and pumps
        /// App.DoEvents to keep the UI responsive until the previous run ends.
        /// </summary>
        public void StartGetAllUnitsDiagnostics(VirtualBlackfinGroup vbg)
        {
            while (m_getAllUnitsDiagnosticsLog.IsBusy) { App.DoEvents(); };
            //Start the background worker
            m_getAllUnitsDiagnosticsLog.RunWorkerAsync(vbg);
        }

        public void StartGetAllUnitsFullDiagnostics(VirtualBlackfinGroup vbg)
        {
            while (m_getAllUnitsFullDiagnosticsLog.IsBusy) { App.DoEvents(); };
            //Start the background worker
            m_getAllUnitsFullDiagnosticsLog.RunWorkerAsync(vbg);
        }

        public void StartResetAllUnitsDiagnostics(VirtualBlackfinGroup vbg)
        {
            while (m_resetAllUnitsDiagnosticLog.IsBusy) { App.DoEvents(); };
            //Start the background worker
            m_resetAllUnitsDiagnosticLog.RunWorkerAsync(vbg);
        }
		
		
		/// <summary>
		///  Reads the full diagnostics log from the target blackfin(s)
		/// </summary>
        private void m_getAllUnitsFullDiagnosticsLog_DoWork(object sender, DoWorkEventArgs e)
        {
            // A non-group argument makes the cast yield null, so nothing runs and e.Result stays
            // null.
            VirtualBlackfinGroup vbg = e.Argument as VirtualBlackfinGroup;
            if (vbg != null)
            {
                // The group is set as the result first and cleared to null on any failure, but
                // later units are still read, so a null result can still leave some units read.
                e.Result = vbg;
                foreach (VirtualBlackfin curVbf in vbg.AllVirtualBlackfins)
                {
                    // Progress 0 with the "reset" user state marks the start of each unit, so a
                    // handler can restart its bar per unit.
                    if (m_getAllUnitsFullDiagnosticsLog.WorkerReportsProgress) m_getAllUnitsFullDiagnosticsLog.ReportProgress(0, "reset");
                    // The log bounds are used only when the info request succeeds; otherwise this
                    // unit counts as failed and its Entries are left as they were.
                    if (curVbf.WriteGetDiagnosticsLogInfo())
                    {
                        curVbf.DeviceLog.Entries.Clear();
                        // The full read covers OldestEntry through NextEntry - 1 inclusive, in
                        // blocks of 100 ids. For example, OldestEntry 10 and NextEntry 260 give
                        // a span of 250, two reads and a remainder of 50. That reads
                        // 10-109, then 110-209, then 210-259.
                        uint startId = curVbf.DeviceLog.OldestEntry;
                        uint endId = curVbf.DeviceLog.NextEntry;
                        uint numReads = (endId - startId) / 100;
                        uint numRemainder = (endId - startId) % 100;
                        uint readStart = startId;
                        uint readEnd = 0;
                        // Each block adds an equal share of 100, so 4 blocks add 25 each. With 250
                        // blocks the share drops from 0.4 to 0 and is raised to 1 so the bar still
                        // moves.
                        int progressInc = (int)(100.0 / numReads);
                        if (progressInc < 1) progressInc = 1;
                        int progress = 0;
                        while (numReads != 0)
                        {
                            // Blocks are inclusive ranges, so readStart 10 gives 10 to 109.
                            readEnd = readStart + 99;
                            if (curVbf.WriteGetDiagnosticsLog(readStart, readEnd) == false)
                            {
                                // A failed block ends this unit's block loop, and the outer loop
                                // moves on to the next unit.
                                e.Result = null;
                                break;
                            }
                            else
                            {
                                if (m_getAllUnitsFullDiagnosticsLog.WorkerReportsProgress) m_getAllUnitsFullDiagnosticsLog.ReportProgress(progress += progressInc);
                            }
                            // readStart moves past the block just read, so after the loop it is
                            // the first id the remainder read covers.
                            readStart = readEnd + 1;
                            --numReads;
                        }
                        if (numRemainder != 0)
                        {
                            // The remainder range is inclusive, so readStart 210 with remainder 50
                            // reads 210 to 259.
                            if (curVbf.WriteGetDiagnosticsLog(readStart, readStart + numRemainder - 1) == false)
                            {
                                e.Result = null;
                            }
                        }
                        // Forces the bar to full for this unit, since the per-block shares seldom
                        // add up to exactly 100.
                        if (m_getAllUnitsFullDiagnosticsLog.WorkerReportsProgress) m_getAllUnitsFullDiagnosticsLog.ReportProgress(100);
                    }
                    else
                    {
                        e.Result = null;
                    }
                }
            }
        }
		
		/// <summary>
		///  Reads the diagnostics log from the target blackfin(s)
		/// </summary>		
        private void m_getAllUnitsDiagnosticsLog_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs like the full read, but starts at FirstEntry, reads 50 ids per block and counts
            // failures in errorCount instead of clearing e.Result. The completion handler
            // therefore gets the group even when reads fail.
            VirtualBlackfinGroup vbg = e.Argument as VirtualBlackfinGroup;
            if (vbg != null)
            {
                e.Result = vbg;
                int errorCount = 0;
                foreach (VirtualBlackfin curVbf in vbg.AllVirtualBlackfins)
                {
					// Sends progress 0 with "reset" at the start of each unit, as the full read
					// does.
					if (m_getAllUnitsDiagnosticsLog.WorkerReportsProgress) m_getAllUnitsDiagnosticsLog.ReportProgress(0, "reset");
                    if (curVbf.WriteGetDiagnosticsLogInfo())
                    {
                        curVbf.DeviceLog.Entries.Clear();
                        // This read runs from FirstEntry up to NextEntry - 1 in blocks of 50 ids. For
                        // example, FirstEntry 0 and NextEntry 120 give two reads and a remainder
                        // of 20. That reads 0-49, then 50-99, then 100-119.
                        uint startId = curVbf.DeviceLog.FirstEntry;
                        uint endId = curVbf.DeviceLog.NextEntry;
                        uint numReads = (endId - startId) / 50;
                        uint numRemainder = (endId - startId) % 50;
                        uint readStart = startId;
                        uint readEnd = 0;
                        // This share is not raised to 1: 2 blocks give 50 each, but more than 100
                        // blocks give 0, so the bar stays at 0 until the final 100.
                        int progressInc = (int)(100.0 / numReads);
                        int progress = 0;
                        while (numReads != 0)
                        {
                            // Inclusive 50-id block, so readStart 50 gives 50 to 99.
                            readEnd = readStart + 49;
                            if (curVbf.WriteGetDiagnosticsLog(readStart, readEnd) == false)
                            {
                                // The failure is counted, and the break skips this unit's
                                // remaining blocks.
                                errorCount++;
                                break;
                            }
							else
							{
								if (m_getAllUnitsDiagnosticsLog.WorkerReportsProgress) m_getAllUnitsDiagnosticsLog.ReportProgress(progress += progressInc);
							}
                            readStart = readEnd + 1;
                            --numReads;
                        }
                        if (numRemainder != 0)
                        {
                            // Reads the leftover ids after the last full block, so readStart 100
                            // with remainder 20 reads 100 to 119.
                            if (curVbf.WriteGetDiagnosticsLog(readStart, readStart + numRemainder - 1) == false)
                            {
                                errorCount++;
                            }
                        }
						// Sets this unit's bar to full whether or not its reads succeeded.
						if (m_getAllUnitsDiagnosticsLog.WorkerReportsProgress) m_getAllUnitsDiagnosticsLog.ReportProgress(100);
                    }
                    else
                    {
                        errorCount++;
                    }
                }
            }
        }
		
		/// <summary>
		///  Resets the diagnostic logs 
		/// </summary>
        private void m_resetAllUnitsDiagnosticLog_DoWork(object sender, DoWorkEventArgs e)
        {
            // Clears each unit's log on the device in group order and stops at the first unit
            // whose clear fails, so later units are left uncleared.
            VirtualBlackfinGroup vbg = e.Argument as VirtualBlackfinGroup;
            if (vbg != null)
            {
                e.Result = vbg;
                // The share is 100 divided by the unit count, so 3 units report 33, 66 and 99
                // before the final 100.
                int progressInc = (int)(100.0 / vbg.AllVirtualBlackfins.Count);
                int progress = 0;
                foreach (VirtualBlackfin curVbf in vbg.AllVirtualBlackfins)
                {
                    // A false return ends the clear loop and sets the result to null for the
                    // completion handler.
                    if (curVbf.WriteGetDiagnosticsLogClear() == false)
                    {
                        e.Result = null;
                        break;
                    }
                    else
                    {
                        if (m_resetAllUnitsDiagnosticLog.WorkerReportsProgress) m_resetAllUnitsDiagnosticLog.ReportProgress(progress += progressInc);
                    }
                }
                // Entries held in each DeviceLog are emptied only when every unit's clear
                // succeeded. After a partial failure all units keep their entries, even the ones
                // that were cleared on the device.
                if (e.Result != null)
                {
                    foreach (VirtualBlackfin curVbf in vbg.AllVirtualBlackfins)
                    {
                        curVbf.DeviceLog.Entries.Clear();
                    }
                }
            }
            // Sits outside the group check, so 100 is reported even when the argument was not a
            // group or a clear failed.
            if (m_resetAllUnitsDiagnosticLog.WorkerReportsProgress) m_resetAllUnitsDiagnosticLog.ReportProgress(100);
        }
		
		#endregion
		
		#region Private Variables
		
        /// <summary>
        /// Each worker is created with the helper and lives as long as it does, so handlers added
        /// to it stay attached until removed.
        /// </summary>
        private BackgroundWorker m_resetAllUnitsDiagnosticLog = new BackgroundWorker();
        private BackgroundWorker m_getAllUnitsDiagnosticsLog = new BackgroundWorker();
        private BackgroundWorker m_getAllUnitsFullDiagnosticsLog = new BackgroundWorker();
		
		#endregion
    }
}
