/*
 * Runs an ordered list of comms tasks on a BackgroundWorker and reports progress and the outcome
 * through two events. Callers add or remove tasks while the worker is idle, then call
 * StartCommsTasks with an argument that the subclass's DoWork override interprets. StopCommsTasks
 * asks for a stop that the override checks between steps. DoWork runs off the calling thread,
 * while ProgressChanged and CommsComplete are forwarded from the worker's own events on the
 * context captured when the run started.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using DorlaTia.BlackfinCore;

namespace JaldeRix.CommsTaskSystem
{
    abstract class CommsTaskManagerBase
    {
        /// <summary>
        /// Outcome passed to CommsComplete: on FAIL, FailureTask and FailureObject name the failed
        /// step, or FailureObject holds the exception when DoWork threw.
        /// </summary>
        public class CommsTaskManagerState
        {
            public enum State { PASS, FAIL, CANCELED };
            public State EndState { get; set; }
            public ICommsTask FailureTask { get; set; }
            public object FailureObject { get; set; }

            /// <summary>
            /// Starts as PASS with no failure details, so a run that gets through every step needs
            /// no further writes.
            /// </summary>
            public CommsTaskManagerState()
            {
                EndState = State.PASS;
                FailureTask = null;
                FailureObject = null;
            }
        }

        // delegates for notifying of ProgressChanged and Completed events
        public delegate void CommsProgressChangedEvent(int percent, ICommsTask task);
        public delegate void CommsCompleteEvent(CommsTaskManagerState state);

        /// <summary>
        /// DoWork enumerates this list on the worker thread, so AddTask and RemoveTask check IsBusy
        /// first; changing a List during its foreach makes the enumerator throw.
        /// </summary>
        protected IList<ICommsTask> CommsTasks = new List<ICommsTask>();

        protected BackgroundWorker CommsWorker = new BackgroundWorker();

        // events that can be hooked into for progrssive and finish events in the comms
        public event CommsProgressChangedEvent ProgressChanged;
        public event CommsCompleteEvent CommsComplete;

        // constructor to set background worker
        public CommsTaskManagerBase() 
        {
            CommsWorker.DoWork += new DoWorkEventHandler(CommsWorker_DoWork);
            CommsWorker.ProgressChanged += new ProgressChangedEventHandler(CommsWorker_ProgressChanged);
            CommsWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CommsWorker_RunWorkerCompleted);
            // Both flags are required, because with either one off ReportProgress or CancelAsync
            // would throw InvalidOperationException.
            CommsWorker.WorkerReportsProgress = true;
            CommsWorker.WorkerSupportsCancellation = true;
        }

        ////////////////////////////////////////////////////////////////////////////////////
        // manageing comms tasks
        public void AddTask(ICommsTask task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("CommsTaskManager AddTask task null");
            }

            if (CommsWorker.IsBusy)
            {
                throw new InvalidOperationException("CommsTaskManager AddTask CommsWorker Busy");
            }

            CommsTasks.Add(task);
        }

        public void RemoveTask(ICommsTask task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("CommsTaskManager RemoveTask task null");
            }

            if (CommsWorker.IsBusy)
            {
                throw new InvalidOperationException("CommsTaskManager RemoveTask CommsWorker Busy");
            }

            CommsTasks.Remove(task);
        }
        
        // stop all comms tasks
        public void StopCommsTasks()
        {
            // Only sets CancellationPending, so the step in progress still finishes and the stop
            // shows up later as a CANCELED state in CommsComplete.
            CommsWorker.CancelAsync();
        }

        public void StartCommsTasks(Object data)
        {
            if (CommsWorker.IsBusy)
            {
                throw new InvalidOperationException("CommsTaskManager StartCommsTasks CommsWorker Busy");
            }

            // data arrives in DoWork as e.Argument, and each manager casts it to the type it
            // needs.
            CommsWorker.RunWorkerAsync(data);
        }

        

        ////////////////////////////////////////////////////////////////////////////////////
        // Background worker event handlers

        private void CommsWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if( CommsComplete != null)
            {
                // An exception in DoWork (e.g. no tasks: divide by zero) is reported as a FAIL holding it.
                CommsComplete(e.Error == null ? e.Result as CommsTaskManagerState
                    : new CommsTaskManagerState { EndState = CommsTaskManagerState.State.FAIL, FailureObject = e.Error });
            }
        }
        
        private void CommsWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (ProgressChanged != null)
            {
                // UserState is the task passed to ReportProgress, and the as cast gives null for
                // anything else.
                ProgressChanged(e.ProgressPercentage, e.UserState as ICommsTask);
            }                        
        }

        // abstract method called to actually perform work
        protected abstract void CommsWorker_DoWork(object sender, DoWorkEventArgs e);
        
    }
}
