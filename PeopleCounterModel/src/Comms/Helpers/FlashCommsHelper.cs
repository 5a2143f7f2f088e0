using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace PeopleCounterModel.Comms.Helpers {
    /// <summary>
    /// Base Flash Comms Helper Task Interface
    /// </summary>
    internal class FlashCommsHelper {
        
        /// <summary>
        /// Asynchronous task worker for thread execution
        /// </summary>
        private readonly BackgroundWorker m_taskWorker;

        /// <summary>
        /// The Task list to execute on start operation
        /// </summary>
        private readonly List<IFlashCommsHelperTask> m_tasks;

        /// <summary>
        /// The syncroniztion lock object
        /// </summary>
        private readonly object m_tasksLock=new object();

        /// <summary>
        /// Constructor
        /// </summary>
        internal FlashCommsHelper() {
            // Tasks run in the order they were added, which is the order the device operations are
            // performed.
            m_tasks = new List<IFlashCommsHelperTask>();
            m_taskWorker = new BackgroundWorker();
            m_taskWorker.DoWork += m_taskWorker_DoWork;
        }

        /// <summary>
        /// Add complete handler to the complete event
        /// </summary>
        /// <param name="handler">Complete handler</param>
        internal void AddCompleteHandler(RunWorkerCompletedEventHandler handler) {
            // Completion handlers get Result set to the failing task, or to null when every task
            // succeeded.
            m_taskWorker.RunWorkerCompleted += handler;
        }

        /// <summary>
        /// Remove a complete handler from the complete event
        /// </summary>
        /// <param name="handler">Complete handler</param>
        internal void RemoveCompleteHandler(RunWorkerCompletedEventHandler handler) {
            m_taskWorker.RunWorkerCompleted -= handler;
        }

        /// <summary>
        /// Add a progress handler to the Report Progress event
        /// </summary>
        /// <param name="handler">Progress handler</param>
        internal void AddProgressHandler(ProgressChangedEventHandler handler) {
            // Progress reporting stays on once any progress handler has been added, even after
            // that handler is removed.
            m_taskWorker.WorkerReportsProgress = true;
            m_taskWorker.ProgressChanged += handler;
        }

        /// <summary>
        /// Remove progress handler to the Report Progress event
        /// </summary>
        /// <param name="handler">Progress handler</param>
        internal void RemoveProgressHandler(ProgressChangedEventHandler handler) {
            m_taskWorker.ProgressChanged -= handler;
        }

        /// <summary>
        /// Add a task to be executed when start operation is called
        /// </summary>
        /// <param name="task">Task to execute</param>
        internal void AddTask(IFlashCommsHelperTask task) {
            if (task == null) {
                throw new ArgumentNullException("task",
                    MethodBase.GetCurrentMethod().Name + " task can not be null");
            }
            // The lock keeps the list from changing while DoWork is iterating over it.
            lock (m_tasksLock) {
                m_tasks.Add(task);
            }
        }

        /// <summary>
        /// Removes a task to be executed from next start operation
        /// </summary>
        /// <param name="task">Task to execute</param>
        internal void RemoveTask(IFlashCommsHelperTask task) {
            if (task == null) {
                throw new ArgumentNullException("task",
                    MethodBase.GetCurrentMethod().Name + " task can not be null");
            }
            // Removing a task that is not in the list does nothing.
            lock (m_tasksLock) {
                m_tasks.Remove(task);
            }
        }

        /// <summary>
        /// Start the comms helpers tasks
        /// </summary>
        internal void StartFlashCommsOperation(FlashCommsHelperPayload payLoad) {
            if (payLoad == null) {
                throw new ArgumentNullException("payLoad",
                    MethodBase.GetCurrentMethod().Name + " payLoad can not be null");
            }
            //Check to see if it isnt busy, in a busy state shouldnt get this far
            while (m_taskWorker.IsBusy) {
                Thread.Sleep(1);
            }
            m_taskWorker.RunWorkerAsync(payLoad);
        }

        /// <summary>
        /// Executes the logic for a Task
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void m_taskWorker_DoWork(object sender, DoWorkEventArgs e) {
            // DoWork runs on a worker thread, so the payload must not be changed by the caller
            // while the run is in progress.
            FlashCommsHelperPayload payLoad = e.Argument as FlashCommsHelperPayload;
            e.Result = null;
            if (payLoad == null) {
                throw new InvalidOperationException(
                    MethodBase.GetCurrentMethod().Name + " payLoad can not be null");
            }

            // The lock is held for the whole run, so AddTask and RemoveTask calls block until all
            // tasks finish.
            lock (m_tasksLock) {
                //Number of progress reports from each task
                int numProgressItemsFromTasks = 0;

                //The total progress this helper has reported to the GUI
                //should be total number of tasks * numProgressItemsFromTasks
                int totalProgress = 0;

                //Number of tasks * numTasksToProgress tell us what our total progress
                //should be
                numProgressItemsFromTasks = 100 / Math.Max(m_tasks.Count, 1);
                // With more than 100 tasks, integer division gives 0, so each task still reports a
                // step of 1.
                if (numProgressItemsFromTasks < 1) {
                    numProgressItemsFromTasks = 1;
                }
                // With a single task, the step is halved so that the task reports 50 and the
                // closing report reaches 100.
                if (numProgressItemsFromTasks == 100) {
                    numProgressItemsFromTasks = 50;
                }
                totalProgress = numProgressItemsFromTasks;

                //Process all tasks in queue
                foreach (IFlashCommsHelperTask task in m_tasks) {
                    try {
                        // A false return stops the run at once; the remaining tasks are skipped
                        // and no closing progress report is made.
                        if (!task.ExecuteTask(payLoad)) {
                            e.Result = task;
                            return;
                        }
                    } catch (Exception) {
                        // Exceptions propagate to the worker, so they show up as Error in the
                        // completed event instead of in Result.
                        throw;
                    }
                
                    //Report Progress
                    if (m_taskWorker.WorkerReportsProgress) {
                        m_taskWorker.ReportProgress(Math.Min(totalProgress, 100));
                    }
                    totalProgress += numProgressItemsFromTasks;
                }
                //To make sure to tick to 100 percent if we arent already
                if (m_taskWorker.WorkerReportsProgress) {
                    m_taskWorker.ReportProgress(
                        100);
                }
            }
        }

    }//End FlashCommsHelper
}
