using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using DorlaTia.BlackfinCore;
using PeopleCounterModel;
using System.Threading;

namespace PeopleCounterSetupTool.Helpers
{
    /// <summary>
    /// This helper class deals with all the necessary steps to restore the ground plane settings,
    /// such as reading the current settings from the sensors and writing the saved flash settings to a sensor.
    /// </summary>
    class RestoreGroundPlaneDialogHelper
    {
        public enum RestoreGroundPlaneDialogHelperType
        {
            PRE_CHECK, RESTORE
        }

        private BackgroundWorker m_restoreWorker = new BackgroundWorker();
        private BackgroundWorker m_preCheckWorker = new BackgroundWorker();

        /// <summary>
        /// Constructor
        /// </summary>
        public RestoreGroundPlaneDialogHelper()
        {
            m_preCheckWorker.DoWork += new DoWorkEventHandler(m_preCheckWorker_DoWork);
            m_restoreWorker.DoWork += new DoWorkEventHandler(m_restoreWorker_DoWork);
        }

        /// <summary>
        /// Add a complete handler to the BackgroundWorker associated with the worker type
        /// </summary>
        /// <param name="workerType">The BackgroundWorker to associate with</param>
        /// <param name="handler">Handle to call</param>
        public void AddCompleteHandler(RestoreGroundPlaneDialogHelperType workerType, RunWorkerCompletedEventHandler handler)
        {
            switch (workerType)
            {
                case RestoreGroundPlaneDialogHelperType.PRE_CHECK:
                    m_preCheckWorker.RunWorkerCompleted += handler;
                    break;
                case RestoreGroundPlaneDialogHelperType.RESTORE:
                    m_restoreWorker.RunWorkerCompleted += handler;
                    break;
            }
        }

        /// <summary>
        /// Remove a complete handler from the BackgroundWorker associated with the worker type to stop ticking
        /// </summary>
        /// <param name="workerType">The BackgroundWorker to associate with</param>
        /// <param name="handler">Handle to remove</param>
        public void RemoveCompleteHandler(RestoreGroundPlaneDialogHelperType workerType, RunWorkerCompletedEventHandler handler)
        {
            switch (workerType)
            {
                case RestoreGroundPlaneDialogHelperType.PRE_CHECK:
                    m_preCheckWorker.RunWorkerCompleted -= handler;
                    break;
                case RestoreGroundPlaneDialogHelperType.RESTORE:
                    m_restoreWorker.RunWorkerCompleted -= handler;
                    break;
            }
        }

        /// <summary>
        /// Add a progress changed handler to the BackgroundWorker associated with the worker type
        /// </summary>
        /// <param name="workerType">The BackgroundWorker to associate with</param>
        /// <param name="handler">Handle to call</param>
        public void AddProgressHandler(RestoreGroundPlaneDialogHelperType workerType, ProgressChangedEventHandler handler)
        {
            switch (workerType)
            {
                case RestoreGroundPlaneDialogHelperType.PRE_CHECK:
                    m_preCheckWorker.WorkerReportsProgress = true;
                    m_preCheckWorker.ProgressChanged += handler;
                    break;
                case RestoreGroundPlaneDialogHelperType.RESTORE:
                    m_restoreWorker.WorkerReportsProgress = true;
                    m_restoreWorker.ProgressChanged += handler;
                    break;
            }
        }

        /// <summary>
        /// Remove a progress changed handler from the BackgroundWorker associated with the worker type to stop ticking
        /// </summary>
        /// <param name="workerType">The BackgroundWorker to associate with</param>
        /// <param name="handler">Handle to remove</param>
        public void RemoveProgressHandler(RestoreGroundPlaneDialogHelperType workerType, ProgressChangedEventHandler handler)
        {
            switch (workerType)
            {
                case RestoreGroundPlaneDialogHelperType.PRE_CHECK:
                    m_preCheckWorker.ProgressChanged -= handler;
                    break;
                case RestoreGroundPlaneDialogHelperType.RESTORE:
                    m_restoreWorker.ProgressChanged -= handler;
                    break;
            }
        }

        /// <summary>
        /// Initiate a precheck step
        /// </summary>
        public void StartPreCheck(VirtualBlackfinGroup vbg)
        {
            while (m_preCheckWorker.IsBusy)
                App.DoEvents();

            m_preCheckWorker.RunWorkerAsync(vbg);
        }

        /// <summary>
        /// Initiate a restore step
        /// </summary>
        /// <param name="Ceiling">Sensor to write the restored settings to</param>
        /// <param name="File">Sensor holding the settings to restore</param>
        public void StartRestore(VirtualBlackfin Ceiling, VirtualBlackfin File)
        {
            while (m_restoreWorker.IsBusy)
                App.DoEvents();

            KeyValuePair<VirtualBlackfin, VirtualBlackfin> pair = new KeyValuePair<VirtualBlackfin,VirtualBlackfin>(Ceiling, File);
            m_restoreWorker.RunWorkerAsync(pair);
        }

        /// <summary>
        /// Reads the flash table and extended world info of every sensor in the group; Result is
        /// the group only if every read succeeded.
        /// </summary>
        private void m_preCheckWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            VirtualBlackfinGroup vbg = e.Argument as VirtualBlackfinGroup;
            e.Result = null;
            if (vbg != null)
            {
                // Calculate the increments of the progress bar per sensor
                int progressIncrement = (int)(100d / vbg.AllVirtualBlackfins.Count);
                int progress = 0;
                e.Result = vbg;
                foreach (VirtualBlackfin v in vbg.AllVirtualBlackfins)
                {
                    if (!v.WriteGetFlashTable())
                        e.Result = null;
                    if (m_preCheckWorker.WorkerReportsProgress)
                        m_preCheckWorker.ReportProgress(progress += progressIncrement);

                    if (!v.WriteWorldInfoExtended())
                        e.Result = null;
                }
            }

            if (m_preCheckWorker.WorkerReportsProgress)
                m_preCheckWorker.ReportProgress(100);
        }

        private void m_restoreWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Key is the sensor to write to and Value the sensor whose cached flash table is
            // restored; Result is only set when both are non-null.
            KeyValuePair<VirtualBlackfin, VirtualBlackfin> pair = (KeyValuePair<VirtualBlackfin, VirtualBlackfin>)e.Argument;
            if (pair.Key != null && pair.Value != null)
            {
                int at = 0;
                int progress = 1;
                e.Result = pair;
                foreach (BlackfinFlashEntry fe in pair.Value.FlashTable.FlashEntries)
                {
                    // Make sure no basestation information is restored incorrectly by 
                    // padding out zeros to the BaseStationInfo keys
                    if (fe.KeyID == 11265 || fe.KeyID == 11269)
                    {
                        if (fe.KeySize < 16)
                        {
                            // The buffer is grown first when it is shorter than 16 bytes,
                            // otherwise the zero-fill loop would index past its end.
                            if (fe.Data.Length < 16)
                            {
                                byte[] newData = new byte[16];
                                fe.Data.CopyTo(newData, 0);
                                fe.Data = newData;
                            }

                            for (ushort idx = fe.KeySize; idx < 16; idx++)
                                fe.Data[idx] = 0;

                            fe.KeySize = 16;
                        }
                    }

                    // Key 1 is skipped here and written separately after all other keys.
                    if (fe.KeyID != (ushort)1)
                        if (!pair.Key.WriteSetFlashTableEntry(fe))
                            e.Result = null;
                    // Each entry adds 1 to the percentage reported; reporting stops once 80
                    // entries have been counted, leaving the later steps to add 4 each.
                    at += progress;
                    if(at < 80 && m_restoreWorker.WorkerReportsProgress)
                        m_restoreWorker.ReportProgress(at);
                }

                if (m_restoreWorker.WorkerReportsProgress)
                    m_restoreWorker.ReportProgress(at = Math.Min(at, 79) + 4);

                // Each remaining step runs only if every earlier write succeeded, so a failure
                // stops further writes to the sensor.
                if (e.Result != null)
                {
                    // Special case for burst, MUST be written after, as occasionaly writing to burst, will reset the ground plane as the two move from
                    // category 2 to category 1.
                    BlackfinFlashEntry fe = pair.Value.FlashTable.FindFlashEntry((ushort)1);
                    if (fe != null)
                    {
                        if (!pair.Key.WriteSetFlashTableEntry(fe))
                            e.Result = null;

                        // Gives the sensor two seconds to settle after key 1 is written, before
                        // the 0xFFFF entry and the flash write follow.
                        Thread.Sleep(2000);
                    }

                }

                if (m_restoreWorker.WorkerReportsProgress)
                    m_restoreWorker.ReportProgress(at += 4);

                if (e.Result != null)
                {
                    // Writes key 0xFFFF, the final ID in both read lists, after all restored
                    // entries and before the table is made permanent.
                    BlackfinFlashEntry update = new BlackfinFlashEntry();
                    update.KeyID = 0xFFFF;
                    if (!pair.Key.WriteSetFlashTableEntry(update))
                        e.Result = null;
                }

                if (m_restoreWorker.WorkerReportsProgress)
                    m_restoreWorker.ReportProgress(at += 4);

                // Makes the written settings permanent, then waits two seconds before reading the
                // table back.
                if (e.Result != null && !pair.Key.WriteFlashWriteTable())
                    e.Result = null;

                Thread.Sleep(2000);

                if (m_restoreWorker.WorkerReportsProgress)
                    m_restoreWorker.ReportProgress(at += 4);

                // Refreshes the sensor's cached flash table and world info so the view shows what
                // the sensor now holds.
                if (e.Result != null && !pair.Key.WriteGetFlashTable())
                    e.Result = null;

                if (m_restoreWorker.WorkerReportsProgress)
                    m_restoreWorker.ReportProgress(at += 4);

                if (e.Result != null && !pair.Key.WriteWorldInfoExtended())
                        e.Result = null;
            }
        }
    }
}
