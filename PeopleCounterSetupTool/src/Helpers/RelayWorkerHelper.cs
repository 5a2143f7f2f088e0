using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using DorlaTia.BlackfinCore;
using PeopleCounterModel;
using PeopleCounterSetupTool.Validators;
using System.Threading;

namespace PeopleCounterSetupTool.Helpers
{
    /// <summary>
    /// This helper class deals with all the necessary steps to perform an action relay,
    /// such as getting the current flash settings from the device and writing new flash settings to it.
    /// </summary>
    class RelayWorkerHelper
    {
        /// <summary>
        /// Flash key IDs read back from sensors whose build does not exceed
        /// CANIOSupportMinBuildVersion; filled once by the static constructor and shared by every
        /// instance.
        /// </summary>
        private static readonly List<ushort> m_oldFlashIDs = new List<ushort>();

        /// <summary>
        /// Flash key IDs read back from sensors whose build exceeds CANIOSupportMinBuildVersion;
        /// shared and never changed after the static constructor.
        /// </summary>
        private static readonly List<ushort> m_newFlashIDs = new List<ushort>();

        public enum RelayWorkerHelperWorkerType
        {
            GET_FLASH_SETTINGS, WRITE_FLASH_SETTINGS, MAKE_PERMENANT, NODE_CONFIG
        }

        /// <summary>
        /// One worker per job type, so each job type runs one at a time while different types may
        /// overlap.
        /// </summary>
        private BackgroundWorker m_getFlashTableWorker = new BackgroundWorker();
        private BackgroundWorker m_writeFlashSettings = new BackgroundWorker();
        private BackgroundWorker m_makePermanent = new BackgroundWorker();
        private BackgroundWorker m_nodeConfig = new BackgroundWorker();

        /// <summary>
        /// Both lists end with 65535 (0xFFFF), the same key ID the restore step writes last, so
        /// every read request carries it as its final entry.
        /// </summary>
        static RelayWorkerHelper()
        {
            m_oldFlashIDs.Add(7168);
            m_oldFlashIDs.Add(7169);
            m_oldFlashIDs.Add(7170);
            m_oldFlashIDs.Add(7171);
            m_oldFlashIDs.Add(7172);
            m_oldFlashIDs.Add(7173);
            m_oldFlashIDs.Add(7174);
            m_oldFlashIDs.Add(7175);
            m_oldFlashIDs.Add(11265);
            m_oldFlashIDs.Add(11266);
            m_oldFlashIDs.Add(11267);
            m_oldFlashIDs.Add(11264);
            m_oldFlashIDs.Add(11269);
            m_oldFlashIDs.Add(11270);
            m_oldFlashIDs.Add(11271);
            m_oldFlashIDs.Add(11268);
            m_oldFlashIDs.Add(6149);
            m_oldFlashIDs.Add(65535);

            // Ranges are inclusive: 7184..7199 and 7424..7439 add 16 IDs each, 7696..7727 adds 32,
            // 11282..11291 adds 10.
            for (ushort keyID = 7184; keyID <= 7199; keyID++)
                m_newFlashIDs.Add(keyID);
            for (ushort keyID = 7424; keyID <= 7439; keyID++)
                m_newFlashIDs.Add(keyID);
            m_newFlashIDs.Add(7680);
            for (ushort keyID = 7696; keyID <= 7727; keyID++)
                m_newFlashIDs.Add(keyID);
            m_newFlashIDs.Add(14336);
            m_newFlashIDs.Add(11280);
            m_newFlashIDs.Add(11281);
            for (ushort keyID = 11282; keyID <= 11291; keyID++)
                m_newFlashIDs.Add(keyID);
            m_newFlashIDs.Add(14337);
            m_newFlashIDs.Add(65535);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public RelayWorkerHelper()
        {
            m_getFlashTableWorker.DoWork += new DoWorkEventHandler(m_getFlashTableWorker_DoWork);
            m_writeFlashSettings.DoWork += new DoWorkEventHandler(m_writeFlashSettings_DoWork);
            m_makePermanent.DoWork += new DoWorkEventHandler(m_makePermanent_DoWork);
            m_nodeConfig.DoWork += new DoWorkEventHandler(m_NodeConfigWorker_DoWork);
        }

        /// <summary>
        /// Add a complete handler to the BackgroundWorker associated with the worker type
        /// </summary>
        /// <param name="workerType">The BackgroundWorker to associate with</param>
        /// <param name="handler">Handle to call</param>
        public void AddCompleteHandler(RelayWorkerHelperWorkerType workerType, RunWorkerCompletedEventHandler handler)
        {
            switch (workerType)
            {
                case RelayWorkerHelperWorkerType.GET_FLASH_SETTINGS:
                    m_getFlashTableWorker.RunWorkerCompleted += handler;
                    break;
                case RelayWorkerHelperWorkerType.WRITE_FLASH_SETTINGS:
                    m_writeFlashSettings.RunWorkerCompleted += handler;
                    break;
                case RelayWorkerHelperWorkerType.MAKE_PERMENANT:
                    m_makePermanent.RunWorkerCompleted += handler;
                    break;
                case RelayWorkerHelperWorkerType.NODE_CONFIG:
                    m_nodeConfig.RunWorkerCompleted += handler;
                    break;
            }
        }

        /// <summary>
        /// Remove a complete handler from the BackgroundWorker associated with the worker type to stop ticking
        /// </summary>
        /// <param name="workerType">The BackgroundWorker to associate with</param>
        /// <param name="handler">Handle to remove</param>
        public void RemoveCompleteHandler(RelayWorkerHelperWorkerType workerType, RunWorkerCompletedEventHandler handler)
        {
            switch (workerType)
            {
                case RelayWorkerHelperWorkerType.GET_FLASH_SETTINGS:
                    m_getFlashTableWorker.RunWorkerCompleted -= handler;
                    break;
                case RelayWorkerHelperWorkerType.WRITE_FLASH_SETTINGS:
                    m_writeFlashSettings.RunWorkerCompleted -= handler;
                    break;
                case RelayWorkerHelperWorkerType.MAKE_PERMENANT:
                    m_makePermanent.RunWorkerCompleted -= handler;
                    break;
                case RelayWorkerHelperWorkerType.NODE_CONFIG:
                    m_nodeConfig.RunWorkerCompleted -= handler;
                    break;
            }
        }

        /// <summary>
        /// Add a progress changed handler to the BackgroundWorker associated with the worker type
        /// </summary>
        /// <param name="workerType">The BackgroundWorker to associate with</param>
        /// <param name="handler">Handle to call</param>
        public void AddProgressHandler(RelayWorkerHelperWorkerType workerType, ProgressChangedEventHandler handler)
        {
            switch (workerType)
            {
                case RelayWorkerHelperWorkerType.GET_FLASH_SETTINGS:
                    // Progress reporting is switched on only once a handler is attached; the
                    // DoWork methods check this flag before each ReportProgress, which would throw
                    // on a worker without it.
                    m_getFlashTableWorker.WorkerReportsProgress = true;
                    m_getFlashTableWorker.ProgressChanged += handler;
                    break;
                case RelayWorkerHelperWorkerType.WRITE_FLASH_SETTINGS:
                    m_writeFlashSettings.WorkerReportsProgress = true;
                    m_writeFlashSettings.ProgressChanged += handler;
                    break;
                case RelayWorkerHelperWorkerType.MAKE_PERMENANT:
                    m_makePermanent.WorkerReportsProgress = true;
                    m_makePermanent.ProgressChanged += handler;
                    break;
                case RelayWorkerHelperWorkerType.NODE_CONFIG:
                    m_nodeConfig.WorkerReportsProgress = true;
                    m_nodeConfig.ProgressChanged += handler;
                    break;
            }
        }

        /// <summary>
        /// Remove a progress changed handler from the BackgroundWorker associated with the worker type to stop ticking
        /// </summary>
        /// <param name="workerType">The BackgroundWorker to associate with</param>
        /// <param name="handler">Handle to remove</param>
        public void RemoveProgressHandler(RelayWorkerHelperWorkerType workerType, ProgressChangedEventHandler handler)
        {
            switch (workerType)
            {
                case RelayWorkerHelperWorkerType.GET_FLASH_SETTINGS:
                    // WorkerReportsProgress stays true after the handler is removed, so later runs
                    // still raise ProgressChanged with no listener.
                    m_getFlashTableWorker.ProgressChanged -= handler;
                    break;
                case RelayWorkerHelperWorkerType.WRITE_FLASH_SETTINGS:
                    m_writeFlashSettings.ProgressChanged -= handler;
                    break;
                case RelayWorkerHelperWorkerType.MAKE_PERMENANT:
                    m_makePermanent.ProgressChanged -= handler;
                    break;
                case RelayWorkerHelperWorkerType.NODE_CONFIG:
                    m_nodeConfig.ProgressChanged -= handler;
                    break;
            }
        }

        /// <summary>
        /// Initiate getting the flash table
        /// </summary>
        /// <param name="v">The FlashEntriesUpdate to get the flash table for</param>
        public void StartGetFlashTableWorker(FlashEntriesUpdate v)
        {
            // Pumps the UI message loop until the previous run ends, because RunWorkerAsync throws
            // on a busy worker; this blocks the caller but keeps the window responsive.
            while (m_getFlashTableWorker.IsBusy)
                App.DoEvents();

            m_getFlashTableWorker.RunWorkerAsync(v);
        }

        /// <summary>
        /// Initiate writing the flash table
        /// </summary>
        /// <param name="v">The FlashEntriesUpdate to write the flash table for</param>
        public void StartWriteFlashTableWorker(FlashEntriesUpdate v)
        {
            while (m_writeFlashSettings.IsBusy)
                App.DoEvents();

            m_writeFlashSettings.RunWorkerAsync(v);
        }

        /// <summary>
        /// Initiate a make permanent step
        /// </summary>
        /// <param name="vbf">The VirtualBlackfin to make permanent</param>
        public void StartMakePermanentWorker(List<VirtualBlackfin> vbf)
        {
            while (m_makePermanent.IsBusy)
                App.DoEvents();

            m_makePermanent.RunWorkerAsync(vbf);
        }

        /// <summary>
        /// Initiate writing multiple flash table in the node
        /// </summary>
        /// <param name="entries">The FlashEntriesUpdate entries to write the flash tables for</param>
        public void StartNodeConfigWorker(List<FlashEntriesUpdate> entries)
        {
            while (m_nodeConfig.IsBusy)
                App.DoEvents();

            m_nodeConfig.RunWorkerAsync(entries); 
        }
        
        /// <summary>
        /// The worker function to get the flash table, done in a worker thread so the UI does not hang
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_getFlashTableWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Result holds the sensor on success and null on a null argument or any failed read,
            // so completion handlers treat null as failure.
            FlashEntriesUpdate v = e.Argument as FlashEntriesUpdate;
            e.Result = null;
            if (v != null)
            {
                e.Result = v.VBF;
                // Reports 50 before the read starts and 100 afterwards, even when the argument was
                // null.
                if (m_getFlashTableWorker.WorkerReportsProgress)
                    m_getFlashTableWorker.ReportProgress(50);

                // Chooses the key list by firmware build: newer builds get the extended ID set,
                // older ones the original set.
                if (BuildVersionValidator.BuildRevisionGreaterThan(v.VBF.Build, BuildVersionValidator.CANIOSupportMinBuildVersion))
                {
                    if (!v.VBF.WriteGetFlashTableEntries(m_newFlashIDs, true))
                        e.Result = null;
                }
                else
                { 
                    if (!v.VBF.WriteGetFlashTableEntries(m_oldFlashIDs, true))
                        e.Result = null;
                }
            }


            if (m_getFlashTableWorker.WorkerReportsProgress)
                m_getFlashTableWorker.ReportProgress(100);
        }

        /// <summary>
        /// The worker function to write the flash settings, done in a worker thread so the UI does not hang
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_writeFlashSettings_DoWork(object sender, DoWorkEventArgs e)
        {
            FlashEntriesUpdate v = e.Argument as FlashEntriesUpdate;
            e.Result = null;

            if (v != null)
            {
                // A null sensor leaves Result null and reports no progress at all, not even 100.
                if (v.VBF != null)
                {
                    e.Result = v.VBF;
                    if (m_writeFlashSettings.WorkerReportsProgress)
                        m_writeFlashSettings.ReportProgress(50);

                    // A failed write sets Result to null but the read-back still runs, so the
                    // cached table is refreshed either way.
                    if (!v.VBF.WriteSetFlashTableEntries(v.Entries))
                        e.Result = null;

                    // Wait a moment for the sensor to sort itself out
                    Thread.Sleep(1000);

                    if (BuildVersionValidator.BuildRevisionGreaterThan(v.VBF.Build, BuildVersionValidator.CANIOSupportMinBuildVersion))
                    {
                        if (!v.VBF.WriteGetFlashTableEntries(m_newFlashIDs, true))
                            e.Result = null;
                    }
                    else 
                    {
                        if (!v.VBF.WriteGetFlashTableEntries(m_oldFlashIDs, true))
                            e.Result = null; 
                    }

                    if (m_writeFlashSettings.WorkerReportsProgress)
                        m_writeFlashSettings.ReportProgress(100);
                }
            }
        }

        /// <summary>
        /// The worker function to make a combination of detectors permanent, done in a worker thread so the UI does not hang
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_makePermanent_DoWork(object sender, DoWorkEventArgs e)
        {
            // Result is the whole list only if every sensor's write succeeded; one failure nulls
            // it while the rest are still written.
            List<VirtualBlackfin> vbf = e.Argument as List<VirtualBlackfin>;
            e.Result = null;

            if (vbf != null)
            {
                if (vbf.Count > 0)
                {
                    // Calculate the increments of the progress bar per sensor
                    int progressIncrement = (int)(100d / vbf.Count);
                    e.Result = vbf;

                    if (vbf.Count == 1)
                    {
                        if (m_makePermanent.WorkerReportsProgress)
                            m_makePermanent.ReportProgress(50);
                    }
                    else
                    {
                        if (m_makePermanent.WorkerReportsProgress)
                            m_makePermanent.ReportProgress(0);
                    }

                    int progress = 0;
                    foreach (VirtualBlackfin v in vbf)
                    {
                        if (!v.WriteFlashWriteTable())
                            e.Result = null;

                        if (m_makePermanent.WorkerReportsProgress)
                            m_makePermanent.ReportProgress(progressIncrement * ++progress);
                    }
                }
            }

            if (m_makePermanent.WorkerReportsProgress)
                m_makePermanent.ReportProgress(100);
        }

        /// <summary>
        /// The node configure worker function, done in a worker thread so the UI does not hang
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">FlashEntriesUpdate entries for each sensor in the node</param>
        private void m_NodeConfigWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Unlike the other workers, Result is not reset first, so a null argument leaves it
            // unset.
            List<FlashEntriesUpdate> entries = e.Argument as List<FlashEntriesUpdate>;
            if (entries != null)
            {
                e.Result = entries;
                // An empty list throws DivideByZeroException here. Example: 3 entries give 33,
                // reported as 33, 66, 99.
                int progressIncrement = (100 / (entries.Count));
                int progress = 0;
                foreach (FlashEntriesUpdate v in entries)
                {
                    if (v.VBF != null)
                    {
                        if (!v.VBF.WriteSetFlashTableEntries(v.Entries))
                            e.Result = null;
                    }

                    if (m_nodeConfig.WorkerReportsProgress)
                    {
                        progress += progressIncrement;
                        m_nodeConfig.ReportProgress(progress);
                    }

                }

                if (m_nodeConfig.WorkerReportsProgress)
                    m_nodeConfig.ReportProgress(0);
                // About five seconds (100 x 50 ms) with the bar sweeping 0..99 between writing all
                // sensors and reading them back.
                for (int idx = 0; idx < 100; idx++)
                {
                    Thread.Sleep(50);
                    if (m_nodeConfig.WorkerReportsProgress)
                        m_nodeConfig.ReportProgress(idx);
                }
                if (m_nodeConfig.WorkerReportsProgress)
                    m_nodeConfig.ReportProgress(0);

                // Read-back progress starts at one increment and grows after each report, matching
                // the first pass.
                progress = progressIncrement;

                // The read-back pass starts only after every sensor has been written and the wait
                // has elapsed.
                foreach (FlashEntriesUpdate v in entries)
                {
                    if (v.VBF != null)
                    {
                        // Only non-master sensors get their diagnostics log cleared; its result is
                        // ignored and does not affect Result.
                        if (!v.VBF.WorldPosition.Master)
                        {
                            v.VBF.WriteGetDiagnosticsLogClear();
                        }
                        if (!v.VBF.WriteGetFlashTable())
                            e.Result = null;
                    }

                    if (m_nodeConfig.WorkerReportsProgress)
                    {
                        m_nodeConfig.ReportProgress(progress);
                    }
                    progress += progressIncrement;
                }
            }

            if (m_nodeConfig.WorkerReportsProgress)
                m_nodeConfig.ReportProgress(100);
        }

       
    }
}
