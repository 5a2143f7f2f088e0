using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Timers;

using DorlaTia.BlackfinCore;
using System.Net.NetworkInformation;
using System.Threading;
using PeopleCounterModel;
using PeopleCounterSetupTool.Validators;
using System.Linq;

namespace PeopleCounterSetupTool.Helpers
{
    /// <summary>
    /// Starts each device job on its own BackgroundWorker. Progress is forwarded through
    /// ProgressEvent and the result goes to the caller's completion handler. A null Result means at
    /// least one step failed. ProgressEvent must have a subscriber before any job starts, because
    /// every forwarding lambda invokes it directly.
    /// </summary>
    class WizardWorkerHelper
    {
        public event ProgressChangedEventHandler ProgressEvent;
        /// <summary>
        /// Order matters here: the device ID key is written first and the 0xFFFF end-of-table entry
        /// last, so the list is sent in the sequence the device reads it.
        /// </summary>
        static readonly List<ushort> m_commsIDs = new List<ushort>(); //flash IDs for the comms table as defined in the reference manual
        static readonly List<ushort> m_diagnosticTableStreamList = new List<ushort>(); //list of stream states for the diagnostic table

        /// <summary>
        /// Fills the shared key lists once per process. Every instance reads the same lists and
        /// never modifies them.
        /// </summary>
        static WizardWorkerHelper()
        {
            m_commsIDs.Add((ushort)0x0001); //device ID
            m_commsIDs.Add((ushort)0xFFFF); //end of table entry

            m_diagnosticTableStreamList.Add((ushort)0x0120);
        }
        /// <summary>
        /// Reads the flash table of every unit on the connection point. It does not stop on a
        /// failed unit: the remaining units are still read, and only the final Result is nulled.
        /// </summary>
        public void StartGetAllFlashTableWorker(BlackfinConnectionPoint conPoint, RunWorkerCompletedEventHandler endTask)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += (o, x) => { ProgressEvent(o, x); };
            worker.RunWorkerCompleted += endTask;
            worker.DoWork += new DoWorkEventHandler((ox, e) =>
            {
                e.Result = null; //Drop result in if we fail but still want to progress the progress bar
                // A null or empty connection point skips all device work, but the job still
                // reports 100 and completes with a null Result.
                if (conPoint != null && conPoint.VirtualBlackfins.Count > 0)
                {
                    // Per-unit increment, for example 3 units gives (int)(100.0 / 3) = 33. With
                    // more than 100 units the cast yields 0, so it is raised to 1 and the wheel
                    // still moves.
                    int progressAmount = (int)(100.0 / conPoint.VirtualBlackfins.Count); //how much to increment the progress wheel at a time
                    if (progressAmount <= 0)
                    {
                        progressAmount = 1;
                    }

                    e.Result = conPoint; //The true result
                    if (conPoint.VirtualBlackfins.Count == 1)
                        worker.ReportProgress(50);
                    else
                        worker.ReportProgress(progressAmount);

                    //Lock the virtualBlackfins in the conpoint, so we can't remove or add items from it while we're doing other stuff
                    conPoint.LockVBFs();
                    foreach (VirtualBlackfin vbf in conPoint.VirtualBlackfins)
                    {
                        // Units of DeviceType 2 are not queried. A key 0x0001 entry is built
                        // locally from the CAN ID instead, so later steps find a device ID entry
                        // for them too.
                        if (vbf.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL)
                        {
                            if (!vbf.WriteGetFlashTable())
                                e.Result = null;
                        }
                        else
                        {
                            //spoof some flash tables entrys for the eb386ex cameras
                            short vbfIP = vbf.CanID;

                            //Add the ip address flash entry
                            vbf.FlashTable.AddEntry((ushort)0x0001, (ushort)0x0001, BitConverter.GetBytes(vbfIP));
                            // The table ID mirrors the CAN ID, matching the synthesized key 0x0001
                            // entry.
                            vbf.FlashTable.ID = vbf.CanID;
                        }
                        worker.ReportProgress(progressAmount);
                    }
                    // The unlock comes only after the loop, which has no break, so every unit is
                    // visited while the collection is locked.
                    conPoint.UnlockVBFs();
                }
                worker.ReportProgress(100); //Something decided to cancel our whole progress wheel at 100 percent, so sort of throw one more increment at it. lel.
            });

            worker.RunWorkerAsync();
        }
        /// <summary>
        /// Pings over the connection point and then runs the wheel for about 3 seconds: 20, then 30
        /// steps of 1 every 100 ms, then 100. The Result is null only when the ping write reports
        /// failure.
        /// </summary>
        public void StartWritePing(BlackfinConnectionPoint bcp, RunWorkerCompletedEventHandler endTask)
        {
            BackgroundWorker openWizardWorker = new BackgroundWorker();
            openWizardWorker.WorkerReportsProgress = true;
            openWizardWorker.ProgressChanged += (ox, e) => { ProgressEvent(ox, e); };
            openWizardWorker.RunWorkerCompleted += endTask;
            openWizardWorker.DoWork += new DoWorkEventHandler((o, e) =>
            {
                e.Result = bcp; //By default we'll just return the UI connection point for ease
                openWizardWorker.ReportProgress(0);
                if (!bcp.WritePing())
                {
                    e.Result = null;
                }
                openWizardWorker.ReportProgress(20);
                for (int i = 0; i < 30; i++)
                {
                    System.Threading.Thread.Sleep(100); //update the progress wheel every 100 ms
                    openWizardWorker.ReportProgress(1);
                }
                openWizardWorker.ReportProgress(100);
            });
            openWizardWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Writes each update's entries to its own unit. The list arrives through e.Argument, so it
        /// must be passed to RunWorkerAsync as it is here.
        /// </summary>
        public void StartSetRelayMaster(List<FlashEntriesUpdate> flashEntries, RunWorkerCompletedEventHandler endTask)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += (o, x) => { ProgressEvent(o, x); };
            worker.RunWorkerCompleted += endTask;
            worker.DoWork += new DoWorkEventHandler((ox, e) =>
            {
                // A null list skips all writes and only reports 100, leaving Result at its default
                // of null.
                List<FlashEntriesUpdate> lstFlashUpdates = e.Argument as List<FlashEntriesUpdate>;

                if (lstFlashUpdates != null)
                {
                    e.Result = lstFlashUpdates;

                    // Integer split, for example 3 updates gives 33 per step: 33, 66, 99, then the
                    // final 100. An empty list has no steps.
                    int progress = lstFlashUpdates.Count > 0 ? 100 / lstFlashUpdates.Count : 100;
                    int progressCount = 0;

                    foreach (FlashEntriesUpdate flash in lstFlashUpdates)
                    {
                        // Updates without a unit are skipped silently and do not null the Result.
                        // A failed write does not stop the remaining updates.
                        if(flash.VBF != null && flash.VBF.WriteSetFlashTableEntries(flash.Entries) == false)
                        {
                            e.Result = null;
                        }
                        if(worker.WorkerReportsProgress == true)
                        {
                            progressCount += progress;
                            worker.ReportProgress(progressCount);
                        }
                    }
                }
                
                if(worker.WorkerReportsProgress == true)
                {
                    worker.ReportProgress(100);
                }
            });

            worker.RunWorkerAsync(flashEntries);
        }
        /// <summary>
        /// Reads the flash table of every unit in the group and stops at the first failure with a
        /// null Result.
        /// </summary>
        public void StartGetGroupFlashTableWorker(VirtualBlackfinGroup vbg, RunWorkerCompletedEventHandler endTask)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += (o, x) => { ProgressEvent(o, x); };
            worker.RunWorkerCompleted += endTask;
            worker.DoWork += new DoWorkEventHandler((ox, e) =>
            {
                e.Result = null; //Drop result in if we fail but still want to progress the progress bar
                if (vbg != null && vbg.AllVirtualBlackfins.Count > 0)
                {
                    int progressAmount = (int)(100.0 / vbg.AllVirtualBlackfins.Count); //how much to increment the progress wheel at a time
                    if (progressAmount <= 0)
                    {
                        progressAmount = 1;
                    }

                    e.Result = vbg; //The true result

                    // Both branches report 50, so the first step is 50 whatever the group size.
                    if(vbg.AllVirtualBlackfins.Count == 1)
                        worker.ReportProgress(50);
                    else
                        worker.ReportProgress(50);

                    foreach (VirtualBlackfin vbf in vbg.AllVirtualBlackfins)
                    {
                        if (!vbf.WriteGetFlashTable())
                        {
                            e.Result = null;
                            break;
                        }

                        worker.ReportProgress(progressAmount);
                    }
                }
                worker.ReportProgress(100);
            });

            worker.RunWorkerAsync();
        }
        /// <summary>
        /// Reads extended world info and activates the diagnostic streams on each unit in the
        /// group.
        /// </summary>
        public void StartGetGroupWorldInfoWorker(VirtualBlackfinGroup vbg, RunWorkerCompletedEventHandler endTask)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += (o, x) => { ProgressEvent(o, x); };
            worker.RunWorkerCompleted += endTask;
            worker.DoWork += new DoWorkEventHandler((ox, e) =>
            {
                e.Result = null; //Drop result in if we fail but still want to progress the progress bar
                if (vbg != null && vbg.AllVirtualBlackfins.Count > 0)
                {
                    int progressAmount = (int)(100.0 / vbg.AllVirtualBlackfins.Count); //how much to increment the progress wheel at a time
                    if (progressAmount <= 0)
                    {
                        progressAmount = 1;
                    }

                    if (vbg.AllVirtualBlackfins.Count == 1)
                        worker.ReportProgress(50);
                    else
                        worker.ReportProgress(progressAmount);

                    e.Result = vbg; //The true result

                    foreach (VirtualBlackfin vbf in vbg.AllVirtualBlackfins)
                    {
                        // A failed world info read nulls the Result but still moves on to the
                        // diagnostics write for that unit.
                        if (!vbf.WriteWorldInfoExtended())
                            e.Result = null;

                        // A failed diagnostics write ends the whole loop, unlike a failed world
                        // info read.
                        if (!vbf.WriteDiagnosticsTableSetActiveEntries(m_diagnosticTableStreamList))
                        {
                            e.Result = null;
                            break;
                        }

                        worker.ReportProgress(progressAmount);
                    }
                }
                worker.ReportProgress(100);
            });

            worker.RunWorkerAsync();
        }
        /// <summary>
        /// Writes the listed flash keys to each eligible unit. On full success it clears the keys'
        /// updated flags so they are not written again.
        /// </summary>
        public void StartWriteSpecificFlashEntriesWorker(List<VirtualBlackfin> vbg, List<UInt16> validationEntries, RunWorkerCompletedEventHandler endTask)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += (o, x) => { ProgressEvent(o, x); };
            worker.RunWorkerCompleted += endTask;
            worker.DoWork += new DoWorkEventHandler((ox, e) =>
            {
                // The unit list comes from e.Argument, the filtered FlashEntriesUpdate built
                // below. The vbg parameter itself is never read inside the job.
                FlashEntriesUpdate flashUpdates = e.Argument as FlashEntriesUpdate;

                e.Result = null; //Drop result in if we fail but still want to progress the progress bar
                // flashUpdates is always set by this method, so only its unit list is checked.
                if (flashUpdates.VBFS != null && flashUpdates.VBFS.Count > 0)
                {
                    int progressAmount = (int)(100.0 / flashUpdates.VBFS.Count); //how much to increment the progress wheel at a time
                    if (progressAmount <= 0)
                    {
                        progressAmount = 1;
                    }
                    int interval = 0;

                    if (flashUpdates.VBFS.Count == 1)
                        worker.ReportProgress(50);
                    else
                        worker.ReportProgress(progressAmount);

                    e.Result = flashUpdates.VBFS; //The true result
                    foreach (VirtualBlackfin vbf in flashUpdates.VBFS)
                    {
                        if (!vbf.WriteSetFlashTableEntries(validationEntries))
                        {
                            e.Result = null;
                            break;
                        }
                        
                        // interval starts at 0, so the first report after the first unit is 0. For
                        // example, with 4 units the reports are 25, then 0, 25, 50 and 75.
                        worker.ReportProgress(progressAmount*interval++);
                    }

                    // Flags are cleared only when every unit was written. A break leaves all flags
                    // set so the next attempt resends them.
                    if (e.Result != null)
                    {
                        foreach (VirtualBlackfin vbf in flashUpdates.VBFS)
                        {
                            // Keys not present in a unit's table are skipped.
                            foreach (uint vKey in validationEntries)
                            {
                                BlackfinFlashEntry thisEntry = vbf.FlashTable.FindFlashEntry((ushort)vKey);
                                if (thisEntry != null)
                                    thisEntry.updated = false;
                            }
                        }
                    }
                }
                worker.ReportProgress(100); //Something decided to cancel our whole progress wheel at 100 percent, so sort of throw one more increment at it. lel.
            });

            FlashEntriesUpdate flashUpdate = new FlashEntriesUpdate();
            // ValCam boards and CAN IO modules are removed before the job starts, so they are
            // neither written nor counted in the progress split.
            flashUpdate.VBFS =  vbg.Where(x => x.Board != "ValCam" && !BuildVersionValidator.IsCANIOModule(x)).ToList();
            worker.RunWorkerAsync(flashUpdate);
        }

        /// <summary>
        /// Sends the flash write command to every eligible unit and stops at the first failure.
        /// </summary>
        public void StartMakeAllPermWorker(IEnumerable<VirtualBlackfin> vbg, RunWorkerCompletedEventHandler endTask)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += (o, x) => { ProgressEvent(o, x); };
            worker.RunWorkerCompleted += endTask;
            worker.DoWork += new DoWorkEventHandler((ox, e) =>
            {                
                e.Result = null; //Drop result in if we fail but still want to progress the progress bar
                // Count() enumerates the sequence again on each call. An input that changes
                // between enumerations would give inconsistent counts.
                if (vbg != null && vbg.Count() > 0)
                {
                    // There is no floor of 1 here, so more than 100 units give an increment of 0.
                    int progressAmount = (int)(100.0 / vbg.Count()); //how much to increment the progress wheel at a time
                    e.Result = vbg; //The true result
                    if (vbg.Count() == 1)
                        worker.ReportProgress(50);
                    else
                        worker.ReportProgress(progressAmount);

                    foreach (VirtualBlackfin vbf in vbg)
                    {
                        // ValCam boards and DeviceType 2 units are skipped without a progress
                        // step, so the wheel advances only for units that were written.
                        if (vbf.Board != "ValCam" && vbf.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL)
                        {
                            if (!vbf.WriteFlashWriteTable())
                            {
                                e.Result = null;
                                break;
                            }

                            worker.ReportProgress(progressAmount);
                        }
                    }
                }
                worker.ReportProgress(100); //Something decided to cancel our whole progress wheel at 100 percent, so sort of throw one more increment at it. lel.
            });
            worker.RunWorkerAsync();
        }
        /// <summary>
        /// Clears the diagnostics log on every non-ValCam unit in the group. A failure nulls the
        /// Result but the other units are still cleared.
        /// </summary>
        public void StartResetDeviceLogs(VirtualBlackfinGroup vbg, RunWorkerCompletedEventHandler endTask)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += (o, x) => { ProgressEvent(o, x); };
            worker.RunWorkerCompleted += endTask;
            worker.DoWork += new DoWorkEventHandler((ox, e) =>
            {
                e.Result = null; //Drop result in if we fail but still want to progress the progress bar
                if (vbg != null)
                {
                    int progressAmount = (int)(100.0 / vbg.AllVirtualBlackfins.Count); //how much to increment the progress wheel at a time

                    e.Result = vbg; //The true result
                    if(vbg.AllVirtualBlackfins.Count == 1)
                        worker.ReportProgress(50);
                    else
                        worker.ReportProgress(progressAmount);

                    foreach (VirtualBlackfin vbf in vbg.AllVirtualBlackfins)
                    {
                        if (vbf.Board != "ValCam")
                        {
                            if (!vbf.WriteGetDiagnosticsLogClear())
                                e.Result = null;

                            worker.ReportProgress(progressAmount);
                        }
                    }
                }
                worker.ReportProgress(100);
            });

            worker.RunWorkerAsync();
        }
        /// <summary>
        /// Reads the topology, then sets or fetches the master state for each unit according to its
        /// build version.
        /// </summary>
        public void StartGetTopology(BlackfinConnectionPoint conPoint, RunWorkerCompletedEventHandler endTask)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += (o, x) => { ProgressEvent(o, x); };
            worker.RunWorkerCompleted += endTask;
            worker.DoWork += new DoWorkEventHandler((ox, e) =>
            {
                e.Result = null; //Drop result in if we fail but still want to progress the progress bar
                if (conPoint != null && conPoint.VirtualBlackfins.Count > 0)
                {
                    // The + 2 applies after the division, for example 4 units gives 25 + 2 = 27.
                    int progressAmount = (int)(100.0 / conPoint.VirtualBlackfins.Count + 2); //how much to increment the progress wheel at a time
                    if (progressAmount <= 0)
                    {
                        progressAmount = 1;
                    }

                    e.Result = conPoint; //The true result
                    if (conPoint.VirtualBlackfins.Count == 1)
                        worker.ReportProgress(50);
                    else
                        worker.ReportProgress(progressAmount);

                    //This is where we set the topology
                    if (!conPoint.WriteGetTopology())
                        e.Result = null;
                    else
                    {
                        // The sleep gives slower units time to answer the build query that
                        // topology triggers; without it their Build may still be null below.
                        worker.ReportProgress(progressAmount);

                        // wait a bit because some devices don't respond as quickly to GetBuildVersion
                        System.Threading.Thread.Sleep(2000);
                        worker.ReportProgress(progressAmount);

                        // The units are locked only after the topology write, so that write can
                        // still change the collection.
                        conPoint.LockVBFs();
                        foreach (VirtualBlackfin vbf in conPoint.VirtualBlackfins)
                        {
                            // A unit whose build is still unknown ends the loop with a null
                            // Result. The break only leaves the loop, so the unlock still runs.
                            if (vbf.Build == null)
                            {
                                e.Result = null;
                                break;
                            }
                            else if (vbf.Build.StartsWith("2.")) //2.xxxxx
                            {
                                //hardcode some global states here
                                vbf.WorldPosition.Master = false;
                            }
                            else if (vbf.Build.StartsWith("46.")) //46.xxxxx
                            {
                                // Builds starting with 2., 46. and 49. have their master flag set
                                // directly and are never asked for world info.
                                vbf.WorldPosition.Master = true;
                            }
                            else if (vbf.Build.StartsWith("49.")) //49.xxxxx
                            {
                                // Any other build falls through to a world info query, and a
                                // failure there stops the loop.
                                vbf.WorldPosition.Master = false;
                            }
                            else if (!vbf.WriteWorldInfoExtended())
                            {
                                e.Result = null;
                                break;
                            }
                            worker.ReportProgress(progressAmount);
                        }
                        conPoint.UnlockVBFs();
                    }
                }
                worker.ReportProgress(100); //Something decided to cancel our whole progress wheel at 100 percent, so sort of throw one more increment at it. lel.
            });

            worker.RunWorkerAsync();
        }
        //http://stackoverflow.com/questions/2671630/using-event-mediated-worker-completion-as-if-i-used-lockmonitor-pulse
        public void StartWriteIDs(BlackfinConnectionPoint conPoint, RunWorkerCompletedEventHandler endTask)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += (o, x) => { ProgressEvent(o, x); };
            worker.RunWorkerCompleted += endTask;
            worker.DoWork += new DoWorkEventHandler((ox, e) =>
            {
                e.Result = null; //Drop result in if we fail but still want to progress the progress bar
                if (conPoint != null && conPoint.VirtualBlackfins.Count > 0)
                {
                    int progressAmount = (int)(100.0 / conPoint.VirtualBlackfins.Count); //how much to increment the progress wheel at a time
                    if (progressAmount <= 0)
                    {
                        progressAmount = 1;
                    }
                    if (conPoint.VirtualBlackfins.Count == 1)
                        worker.ReportProgress(50);
                    else
                        worker.ReportProgress(progressAmount);

                    e.Result = conPoint;

                    //we need to wait for the connection pause event, which will occur after we've written these ids
                    AutoResetEvent continueEvent = new AutoResetEvent(false);

                    //delegates have to be defined before they are instantiated
                    BlackfinConnectionPoint.ConnectionReset conReset = null;
                    // The handlers are declared null first so each lambda can remove itself and
                    // its two siblings; C# rejects a lambda that reads a variable assigned in its
                    // own declaration.
                    BlackfinConnectionPoint.ConnectionComplete conComplete = null;
                    BlackfinConnectionPoint.ConnectionResumed conResumed = null;

                    //instantiate the delegates
                    conReset = (lista, listb) =>
                    {
                        // Whichever of the three events fires first removes all three handlers and
                        // releases the wait once. The AutoResetEvent does not care which event it
                        // was.
                        conPoint.ConnectionResetEvent -= conReset;
                        conPoint.ConnectionCompleteEvent -= conComplete;
                        conPoint.ConnectionResumedEvent -= conResumed;
                        continueEvent.Set();
                    };
                    conComplete = () =>
                    {
                        conPoint.ConnectionResetEvent -= conReset;
                        conPoint.ConnectionCompleteEvent -= conComplete;
                        conPoint.ConnectionResumedEvent -= conResumed;
                        continueEvent.Set();
                    };
                    conResumed = () =>
                    {
                        conPoint.ConnectionResetEvent -= conReset;
                        conPoint.ConnectionCompleteEvent -= conComplete;
                        conPoint.ConnectionResumedEvent -= conResumed;
                        continueEvent.Set();
                    };

                    //hook up the event at the last possible second
                    conPoint.ConnectionCompleteEvent += conComplete;
                    conPoint.ConnectionResetEvent += conReset;
                    conPoint.ConnectionResumedEvent += conResumed;

                    conPoint.LockVBFs();
                    foreach (VirtualBlackfin vbf in conPoint.VirtualBlackfins)
                    {
                        // The write is tried only for units with VideoMasterID 0 that are not
                        // DeviceType 2 and whose CanID is not 123. Because && short-circuits,
                        // other units are neither written nor counted as failures.
                        if (vbf.FlashTable.VideoMasterID == 0 &&
                            vbf.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL && 
                            vbf.CanID != 123 && 
                            !vbf.WriteSetFlashTableEntriesDelayed(m_commsIDs, 2))
                        {
                            e.Result = null;
                            break;
                        }
                        worker.ReportProgress(progressAmount);
                    }
                    conPoint.UnlockVBFs();

                    // On a timeout the handlers would otherwise stay attached and fire during the
                    // rediscovery below, so they are removed here.
                    if (false == continueEvent.WaitOne(30000))
                    {
                        //the Event didn't happen for some reason, so disconnect this function from events that might never happen
                        conPoint.ConnectionResetEvent -= conReset;
                        conPoint.ConnectionCompleteEvent -= conComplete;
                        conPoint.ConnectionResumedEvent -= conResumed;
                    }

                    //now send a rediscover command, and wait for it to complete
                    //delegates have to be defined before they are instantiated
                    BlackfinConnectionPoint.ConnectionReset discoverReset = null;
                    BlackfinConnectionPoint.ConnectionComplete discoverComplete = null;
                    BlackfinConnectionPoint.ConnectionResumed discoverResumed = null;

                    //we need to wait for the connection pause event, which will occur after the units are rediscovered
                    AutoResetEvent discoverEvent = new AutoResetEvent(false);

                    //instantiate the delegates
                    discoverReset = (lista, listb) =>
                    {
                        conPoint.ConnectionCompleteEvent -= discoverComplete;
                        conPoint.ConnectionResetEvent -= discoverReset;
                        conPoint.ConnectionResumedEvent -= discoverResumed;
                        discoverEvent.Set();
                    };
                    discoverComplete = () =>
                    {
                        conPoint.ConnectionCompleteEvent -= discoverComplete;
                        conPoint.ConnectionResetEvent -= discoverReset;
                        conPoint.ConnectionResumedEvent -= discoverResumed;
                        discoverEvent.Set();
                    };
                    discoverResumed = () =>
                    {
                        conPoint.ConnectionCompleteEvent -= discoverComplete;
                        conPoint.ConnectionResetEvent -= discoverReset;
                        conPoint.ConnectionResumedEvent -= discoverResumed;
                        discoverEvent.Set();
                    };

                    //hook up the event at the last possible second
                    conPoint.ConnectionCompleteEvent += discoverComplete;
                    conPoint.ConnectionResetEvent += discoverReset;
                    conPoint.ConnectionResumedEvent += discoverResumed;

                    //start rediscovery
                    conPoint.RediscoverUnits(false);

                    //wait for event or 30 secs to continue
                    if (false == discoverEvent.WaitOne(30000))
                    {
                        //the Event didn't happen for some reason, so disconnect this function from events that might never happen
                        conPoint.ConnectionCompleteEvent -= discoverComplete;
                        conPoint.ConnectionResetEvent -= discoverReset;
                        conPoint.ConnectionResumedEvent -= discoverResumed;
                    }
                    
                }
                worker.ReportProgress(100); //Something decided to cancel our whole progress wheel at 100 percent, so sort of throw one more increment at it. lel.
            });

            worker.RunWorkerAsync();
        }
        /// <summary>
        /// Writes only flash entry 0x1E00, and only to units whose build is newer than the CAN IO
        /// minimum. Older units complete at once with the unit as Result. This job reports no
        /// progress.
        /// </summary>
        public void WriteStatus(VirtualBlackfin vbf, RunWorkerCompletedEventHandler endTask)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += (o, x) => { ProgressEvent(o, x); };
            worker.RunWorkerCompleted += endTask;
            worker.DoWork += new DoWorkEventHandler((ox, e) =>
            {
                e.Result = vbf;
                if (BuildVersionValidator.BuildRevisionGreaterThan(vbf.Build, BuildVersionValidator.CANIOSupportMinBuildVersion))
                {
                    List<BlackfinFlashEntry> lbf = new List<BlackfinFlashEntry>();
                    lbf.Add(FlashEntryHelpers.FindFlashEntry(vbf.FlashTable.FlashEntries, (ushort)0x1E00));
                    if (!vbf.WriteSetFlashTableEntries(lbf)) 
                    { 
                        e.Result = null;
                    }
                }
            });
            worker.RunWorkerAsync();
        }
        /// <summary>
        /// Queries the build version of every unit and stops at the first failure.
        /// </summary>
        public void StartGetAllBuildVersions(BlackfinConnectionPoint conPoint, RunWorkerCompletedEventHandler endTask)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += (o, x) => { ProgressEvent(o, x); };
            worker.RunWorkerCompleted += endTask;
            worker.DoWork += new DoWorkEventHandler((ox, e) =>
            {
                e.Result = null; //Drop result in if we fail but still want to progress the progress bar
                if (conPoint != null && conPoint.VirtualBlackfins.Count > 0)
                {
                    int progressAmount = (int)(100.0 / conPoint.VirtualBlackfins.Count); //how much to increment the progress wheel at a time
                    if (progressAmount <= 0)
                    {
                        progressAmount = 1;
                    }

                    e.Result = conPoint; //The true result
                    if (conPoint.VirtualBlackfins.Count == 1)
                        worker.ReportProgress(50);
                    else
                        worker.ReportProgress(progressAmount);

                    conPoint.LockVBFs();
                    foreach (VirtualBlackfin vbf in conPoint.VirtualBlackfins)
                    {
                        if (!vbf.WriteGetBuildVersion(true))
                        {
                            e.Result = null;
                            break;
                        }
                        worker.ReportProgress(progressAmount);
                    }
                    conPoint.UnlockVBFs();
                }
                worker.ReportProgress(100); //Something decided to cancel our whole progress wheel at 100 percent, so sort of throw one more increment at it. lel.
            });

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Only units newer than the CAN IO minimum build are asked for their protocol version.
        /// Older units still get a progress step and do not affect the Result.
        /// </summary>
        public void StartGetAllProtocolVersions(BlackfinConnectionPoint conPoint, RunWorkerCompletedEventHandler endTask)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += (o, x) => { ProgressEvent(o, x); };
            worker.RunWorkerCompleted += endTask;
            worker.DoWork += new DoWorkEventHandler((ox, e) =>
            {
                e.Result = null; //Drop result in if we fail but still want to progress the progress bar
                if (conPoint != null && conPoint.VirtualBlackfins.Count > 0)
                {
                    int progressAmount = (int)(100.0 / conPoint.VirtualBlackfins.Count); //how much to increment the progress wheel at a time
                    if (progressAmount <= 0)
                    {
                        progressAmount = 1;
                    }

                    e.Result = conPoint; //The true result
                    if (conPoint.VirtualBlackfins.Count == 1)
                        worker.ReportProgress(50);
                    else
                        worker.ReportProgress(progressAmount);

                    conPoint.LockVBFs();
                    foreach (VirtualBlackfin vbf in conPoint.VirtualBlackfins)
                    {
                        if(BuildVersionValidator.BuildRevisionGreaterThan(vbf, BuildVersionValidator.CANIOSupportMinBuildVersion))
                        { 
                            if (!vbf.WriteGetProtocolVersion())
                            {
                                    e.Result = null;
                                    break;
                            }
                        }
                        worker.ReportProgress(progressAmount);
                    }
                    conPoint.UnlockVBFs();
                }
                worker.ReportProgress(100); //Something decided to cancel our whole progress wheel at 100 percent, so sort of throw one more increment at it. lel.
            });

            worker.RunWorkerAsync();
        }
        /// <summary>
        /// Fetches each unit's whole diagnostics log in blocks of 100 entries, after clearing the
        /// local copy.
        /// </summary>
        public void StartGetGroupDeviceLogs(VirtualBlackfinGroup group, RunWorkerCompletedEventHandler endTask)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += (o, x) => { ProgressEvent(o, x); };
            worker.RunWorkerCompleted += endTask;
            worker.DoWork += new DoWorkEventHandler((ox, e) =>
            {
                e.Result = null; //Drop result in if we fail but still want to progress the progress bar
                if (group != null && group.AllVirtualBlackfins.Count > 0)
                {
                    int progressAmount = (int)(100.0 / group.AllVirtualBlackfins.Count); //how much to increment the progress wheel at a time
                    if (progressAmount <= 0)
                    {
                        progressAmount = 1;
                    }

                    e.Result = group; //The true result

                    foreach (VirtualBlackfin vbf in group.AllVirtualBlackfins)
                    {
                        //First query the diagnostics log state
                        if (vbf.WriteGetDiagnosticsLogInfo())
                        {
                            // The local entries are cleared only after the log info query
                            // succeeds, so a failed query leaves the previous copy intact.
                            vbf.DeviceLog.Entries.Clear();

                            uint firstItem = vbf.DeviceLog.FirstEntry;
                            uint nextItem = vbf.DeviceLog.NextEntry;
                            // Worked example: FirstEntry 1000 and NextEntry 1250 give 2 full
                            // blocks (1000–1099 and 1100–1199) and a remainder of 50, fetched as
                            // 1200 to 1249.
                            uint numberToFetch = (nextItem - firstItem) / 100;
                            uint remainder = (nextItem - firstItem) % 100;

                            uint first = firstItem;
                            uint last = 0;

                            while (numberToFetch != 0 )
                            {
                                last = first + 99;

                                if (!vbf.WriteGetDiagnosticsLog(first, last))
                                {
                                    e.Result = null;
                                    // This break only ends the block loop. The remainder fetch and
                                    // the next unit still run, with Result already null.
                                    break;
                                }

                                first = last + 1;
                                numberToFetch--;
                            }

                            if (remainder > 0)
                            {
                                if (!vbf.WriteGetDiagnosticsLog(first, first + remainder - 1))
                                {
                                    e.Result = null;
                                    // A failed remainder fetch ends the loop over units.
                                    break;
                                }
                            }
                        }
                        else
                        {
                            e.Result = null;
                            break;
                        }

                        worker.ReportProgress(progressAmount);
                    }
                }
                worker.ReportProgress(100);
            });

            worker.RunWorkerAsync();
        }
        /// <summary>
        /// Sends every entry flagged as updated to each video unit, then the 0xFFFF terminator
        /// entry. Any failed write ends the whole job with a null Result and no final progress
        /// report.
        /// </summary>
        public void StartSaveVideoIDs(List<VirtualBlackfin> videoUnits, RunWorkerCompletedEventHandler endTask)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += (o, x) => { ProgressEvent(o, x); };
            worker.RunWorkerCompleted += endTask;
            worker.DoWork += new DoWorkEventHandler((ox, e) =>
            {
                e.Result = videoUnits; //The true result

                int progressAmountdefault = (int)(100.0 / videoUnits.Count); //how much to increment the progress wheel at a time
                if (progressAmountdefault <= 0)
                {
                    progressAmountdefault = 1;
                }

                if (videoUnits != null && videoUnits.Count > 0)
                {
                    foreach (VirtualBlackfin vbf in videoUnits)
                    {
                        foreach (BlackfinFlashEntry flash in vbf.FlashTable.FlashEntries)
                        {
                            if (flash.updated)
                            {
                                if (vbf.WriteSetFlashTableEntry(flash) == false)
                                {
                                    e.Result = null;
                                    // The failing entry and the entries after it keep their
                                    // flags, so the next save sends them again.
                                    flash.updated = true;
                                    return;
                                }
                                flash.updated = false;
                            }
                        }

                        // The 0xFFFF key marks the end of the table, as in the comms key list. It
                        // is sent even when no entry was updated.
                        BlackfinFlashEntry termFlash = new BlackfinFlashEntry();
                        termFlash.KeyID = 0xFFFF;
                        if (vbf.WriteSetFlashTableEntry(termFlash) == false)
                        {
                            e.Result = null;
                            return;
                        }
                        worker.ReportProgress(progressAmountdefault);
                    }
                }
            });
            worker.RunWorkerAsync();
        }
        /// <summary>
        /// Sends the flash write command to each video unit and stops at the first failure.
        /// </summary>
        public void StartPermVideoIDs(List<VirtualBlackfin> videoUnits, RunWorkerCompletedEventHandler endTask)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += (o, x) => { ProgressEvent(o, x); };
            worker.RunWorkerCompleted += endTask;
            worker.DoWork += new DoWorkEventHandler((ox, e) =>
            {
                e.Result = videoUnits; //The true result

                int progressAmount = (int)(100.0 / videoUnits.Count); //how much to increment the progress wheel at a time
                if (progressAmount <= 0)
                {
                    progressAmount = 1;
                }

                if (videoUnits != null && videoUnits.Count > 0)
                {
                    foreach (VirtualBlackfin vbf in videoUnits)
                    {
                        if (!vbf.WriteFlashWriteTable())
                        {
                            e.Result = null;
                            break;
                        }

                        worker.ReportProgress(progressAmount);
                    }
                }
                worker.ReportProgress(100); //Something decided to cancel our whole progress wheel at 100 percent, so sort of throw one more increment at it. lel.
            });
            worker.RunWorkerAsync();
        }
    }
}
