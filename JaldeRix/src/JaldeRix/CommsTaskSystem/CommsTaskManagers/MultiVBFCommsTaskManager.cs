/*
 * Runs every queued task against each unit in a set passed as the start argument, stopping at the
 * first failure or on a cancel request and recording the result in a CommsTaskManagerState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using DorlaTia.BlackfinCore;

namespace JaldeRix.CommsTaskSystem.CommsTaskManagers
{
    class MultiVBFCommsTaskManager : CommsTaskManagerBase
    {
        protected override void CommsWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            CommsTaskManagerState returnValue = new CommsTaskManagerState();
            // The same state object is filled in below, so every way out reports it.
            e.Result = returnValue;

            IEnumerable<VirtualBlackfin> vbfs = e.Argument as IEnumerable<VirtualBlackfin>;

            if (vbfs != null)
            {
                // Each step's share of 100 percent, with one step per task and unit pair: 3 tasks
                // on 4 units gives 100 / 12 = 8, and over 100 pairs the share rounds to 0 and is
                // raised to 1 below. No tasks or an empty set divides by zero, which surfaces as a
                // FAIL holding the exception.
                int percent = 100 / ( CommsTasks.Count * vbfs.Count() );

                if (percent < 1)
                {
                    percent = 1;
                }
                
                // Tasks run in task-major order, so a task finishes on all units before the next
                // task starts.
                foreach (ICommsTask task in CommsTasks)
                {
                    foreach (VirtualBlackfin vbf in vbfs)
                    {
                        if (!task.ExecuteTask(vbf))
                        {                        
                            returnValue.EndState = CommsTaskManagerState.State.FAIL;
                            returnValue.FailureTask = task;
                            returnValue.FailureObject = vbf;
                            e.Result = returnValue;
                            return;
                        }

                        // send percentage done report                        
                        if (CommsWorker.WorkerReportsProgress)
                        {
                            CommsWorker.ReportProgress(percent, task);
                        }

                        // Checked after the report, so a cancel takes effect only once the current
                        // unit's step is done.
                        if( CommsWorker.CancellationPending )
                        {
                            returnValue.FailureTask = null;
                            returnValue.FailureObject = null;
                            returnValue.EndState = CommsTaskManagerState.State.CANCELED;
                            e.Result = returnValue;
                            return;
                        }                        
                    }
                }
            }
            else
            {
                returnValue.FailureTask = null;
                returnValue.FailureObject = null;
                returnValue.EndState = CommsTaskManagerState.State.FAIL;
                return;
            }
        }
    }
}
