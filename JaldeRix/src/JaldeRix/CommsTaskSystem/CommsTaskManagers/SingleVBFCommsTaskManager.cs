/*
 * Runs every queued task in order against one unit given as the start argument, stopping at the
 * first failed task or on a cancel request.
 */
using System.ComponentModel;
using DorlaTia.BlackfinCore;

namespace JaldeRix.CommsTaskSystem.CommsTaskManagers
{
    class SingleVBFCommsTaskManager : CommsTaskManagerBase
    {
        protected override void CommsWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            CommsTaskManagerState returnValue = new CommsTaskManagerState();
            // The same state object is filled in below, so every way out reports it.
            e.Result = returnValue;

            VirtualBlackfin vbf = e.Argument as VirtualBlackfin;

            // Per-task share of 100 percent, e.g. 3 tasks give 33. It is computed before the unit
            // is checked, so an empty task list throws divide-by-zero even when the argument is
            // not a unit.
            int percent = 100 / CommsTasks.Count;

            if (percent < 1)
            {
                percent = 1;
            }

            if (vbf != null)
            {
                foreach (ICommsTask task in CommsTasks)
                {
                    // A false result ends the run at once, and later tasks are not attempted.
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

                    if (CommsWorker.CancellationPending)
                    {
                        returnValue.FailureTask = null;
                        returnValue.FailureObject = null;
                        returnValue.EndState = CommsTaskManagerState.State.CANCELED;
                        e.Result = returnValue;
                        return;
                    }
                }
            }
            else
            {
                // An argument that is not a VirtualBlackfin fails without naming a task or object.
                returnValue.FailureTask = null;
                returnValue.FailureObject = null;
                returnValue.EndState = CommsTaskManagerState.State.FAIL;
                return;
            }
        }
    }
}
