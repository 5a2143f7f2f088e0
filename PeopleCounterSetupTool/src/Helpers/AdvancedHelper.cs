/*
 * Writes a fixed list of flash table IDs to every sensor in a group on a BackgroundWorker. The ID
 * list is static and built once, so all instances share it; each instance creates its own worker,
 * and the constructor wires it to its DoWork handler. A caller registers completion and progress
 * handlers through the enum-keyed Add methods, then calls StartSetSettings. The completion handler
 * receives the group as the result on success, or null if the group was null or any sensor's write
 * failed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

using PeopleCounterSetupTool;
using DorlaTia.BlackfinCore;

using PeopleCounterModel;

namespace PeopleCounterSetupTool.Helpers
{
    internal class AdvancedHelper
    {
        #region Private Data Member
        private BackgroundWorker m_setSettingsWorker = new BackgroundWorker();
        #endregion

        public enum AdvancedHelperType
        {
            SET_SETTINGS
        }

        /// <summary>
        /// Passed whole, in this order, to WriteSetFlashTableEntries for each sensor.
        /// </summary>
        private static readonly List<UInt16> m_settingsFlashIDs;

        static AdvancedHelper()
        {
            m_settingsFlashIDs = new List<UInt16>();

            m_settingsFlashIDs.Add((UInt16)0x1807); //0_M_VIDEO_DIRECTION_PRITARA_0007
            m_settingsFlashIDs.Add((UInt16)0x1402); //0_M_PRITARA_LIFT_FACTOR_0002
            m_settingsFlashIDs.Add((UInt16)0x1C01); //0_M_REMOTE_CONFIG_INT_0001
            m_settingsFlashIDs.Add((UInt16)0x1809); //0_M_VIDEO_DIRECTION_PRITARA_0009
            m_settingsFlashIDs.Add((UInt16)0x000B); //0_M_IR_AMBIENT_TEMP_DV_BOX_THRESHOLD_0003
            m_settingsFlashIDs.Add((UInt16)0xFFFF); //continued settings
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AdvancedHelper()
        {
            m_setSettingsWorker.DoWork += new DoWorkEventHandler(m_setSettingsWorker_DoWork);
        }

        public void AddCompleteHandler(AdvancedHelperType workerType, RunWorkerCompletedEventHandler handler)
        {
            switch (workerType)
            {
                case AdvancedHelperType.SET_SETTINGS:
                    m_setSettingsWorker.RunWorkerCompleted += handler;
                    break;
                default:
                    break;
            }
        }

        public void RemoveCompleteHandler(AdvancedHelperType workerType, RunWorkerCompletedEventHandler handler)
        {
            switch (workerType)
            {
                case AdvancedHelperType.SET_SETTINGS:
                    m_setSettingsWorker.RunWorkerCompleted -= handler;
                    break;
                default:
                    break;
            }
        }

        public void AddProgressHandler(AdvancedHelperType workerType, ProgressChangedEventHandler handler)
        {
            switch (workerType)
            {
                case AdvancedHelperType.SET_SETTINGS:
                    // Registering a progress handler is what turns progress reporting on; without
                    // it the DoWork guards skip every ReportProgress call, which would otherwise
                    // throw.
                    this.m_setSettingsWorker.WorkerReportsProgress = true;
                    this.m_setSettingsWorker.ProgressChanged += handler;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// WorkerReportsProgress stays on after a handler is removed.
        /// </summary>
        public void RemoveProgressHandler(AdvancedHelperType workerType, ProgressChangedEventHandler handler)
        {
            switch (workerType)
            {
                case AdvancedHelperType.SET_SETTINGS:
                    this.m_setSettingsWorker.ProgressChanged -= handler;
                    break;
                default:
                    break;
            }
        }

        public void StartSetSettings(VirtualBlackfinGroup vbg)
        {
            // RunWorkerAsync throws while the worker is busy, so the call loops on App.DoEvents
            // until the previous run has finished.
            while (this.m_setSettingsWorker.IsBusy)
            {
                App.DoEvents();
            }
            this.m_setSettingsWorker.RunWorkerAsync(vbg);
        }

        private void m_setSettingsWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            VirtualBlackfinGroup vbg = e.Argument as VirtualBlackfinGroup;
            e.Result = null;

            if (vbg != null)
            {
                e.Result = vbg;
                if (m_setSettingsWorker.WorkerReportsProgress)
                {
                    this.m_setSettingsWorker.ReportProgress(25);
                }
                foreach (VirtualBlackfin vbf in vbg.AllVirtualBlackfins)
                {
                    // A failed sensor clears the result but the loop carries on, so every sensor
                    // is still written.
                    if (!vbf.WriteSetFlashTableEntries(m_settingsFlashIDs))
                    {
                        e.Result = null;
                    }
                }
                if (m_setSettingsWorker.WorkerReportsProgress)
                {
                    this.m_setSettingsWorker.ReportProgress(75);
                }
            }
            // After the writes, 25 steps of 40 ms add about one second and report 75 through 99;
            // this runs even for a null group.
            for (int i = 0; i < 25; i++)
            {
                Thread.Sleep(40);
                if (m_setSettingsWorker.WorkerReportsProgress)
                {
                    this.m_setSettingsWorker.ReportProgress(75 + i);
                }
            }
        }
    }
}
