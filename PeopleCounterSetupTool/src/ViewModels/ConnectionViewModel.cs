/*
 * Gives the view connection callbacks (complete, error, failed, reset, paused and resumed) and
 * forwards each one to whichever handler is assigned. ConnectionComplete records the engine's
 * counter as the connected device, subscribes to its path-map updates so the model's path map is
 * rebuilt whenever one arrives, and then runs the wizard. Reconnect reruns unit discovery on a
 * background thread, then either completes the connection again or drops the device and reports
 * failure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DorlaTia.BlackfinCore;
using JaldeRix;
using PeopleCounterModel;
using System.Threading;

namespace PeopleCounterSetupTool.ViewModels
{
    /// <summary>
    /// This ViewModel will take care of the connection between the Blackfin and the BlackfinEngine
    /// </summary>
    internal class ConnectionViewModel : PeopleCounterViewModelBase
    {
        /// <summary>
        /// These are public delegate fields, not events, so any caller can assign or replace them;
        /// each is invoked only when non-null.
        /// </summary>
        public Action ConnectionCompleteEvent;
        public Action<List<VirtualBlackfin>, List<VirtualBlackfin>> ConnectionResetEvent;
        public Action ConnectionPausedEvent;
        public Action ConnectionResumeEvent;

        public delegate void ConnectionErrorDelegate(bool fatal, BlackfinConnectionPoint bcp);
        public event ConnectionErrorDelegate ConnectionErrorEvent;
        public Action ConnectionFailedEvent;
        public BlackfinEngineWrapper bfe = new BlackfinEngineWrapper();

        private WizardViewModel wizard;

        public ConnectionViewModel(PeopleCounterModelMain model, DisplayDialogHandler handler, WizardViewModel wizard)
            : base(model, handler)
        {
            this.wizard = wizard;
            new BlackfinEngine();
            // Model must be non-null here, because the wrapper takes the model's engine.
            bfe.BlackfinEngine = Model.Engine;
        }

        /// <summary>
        /// Called when the connection process is complete
        /// </summary>
        public void ConnectionComplete()
        {
            // The counter becomes the connected device before the handlers and the wizard run, so
            // both see the new device.
            Model.ConnectedDevice = bfe.BlackfinEngine.Counter;
            // Removed first, so a reconnect to the same device keeps one subscription.
            Model.ConnectedDevice.PathMapReceivedEvent -= PathMapReceived;
            Model.ConnectedDevice.PathMapReceivedEvent += PathMapReceived;

            if (ConnectionCompleteEvent != null)
            {
                ConnectionCompleteEvent();
            }

            // The wizard runs after the handlers on every call, including each successful
            // Reconnect.
            wizard.RunWizard();
        }

        /// <summary>
        /// Ignores both arguments and rebuilds the path map model from the model's own state.
        /// </summary>
        private void PathMapReceived(VirtualBlackfin o, PathMapData px) { Model.UpdatePathMapModel(); }

        public void ConnectionError(String errorString, bool fatal, Object bcp)
        {
            if (ConnectionErrorEvent != null)
            {
                // bcp must be a BlackfinConnectionPoint or null; any other type throws
                // InvalidCastException before the handlers run.
                ConnectionErrorEvent(fatal, (BlackfinConnectionPoint)bcp);
            }
        }


        public void ConnectionFailed()
        {
            if (ConnectionFailedEvent != null)
            {
                ConnectionFailedEvent();
            }
        }

        public void ConnectionReset(List<VirtualBlackfin> newVbfs, List<VirtualBlackfin> removedVBfs)
        {
            if (ConnectionResetEvent != null)
            {
                ConnectionResetEvent(newVbfs, removedVBfs);
            }
        }

        public void ConnectionPaused()
        {
            if (ConnectionPausedEvent != null)
            {
                ConnectionPausedEvent();
            }
        }

        public void ConnectionResumed()
        {
            if (ConnectionResumeEvent != null)
            {
                ConnectionResumeEvent();
            }
        }

        /// <summary>
        /// Returns without action when no device is connected.
        /// </summary>
        internal void Reconnect()
        {
            if (Model.ConnectedDevice == null)
                return;
            BackgroundWorker bg = new BackgroundWorker();
            bg.DoWork += new DoWorkEventHandler((o, x) => {
                Model.ConnectedDevice.RediscoverUnits(false);
                // Result is set before the 5-second sleep, so completion fires only after that
                // wait. Because Result is always true, only an exception in the work reaches the
                // failure branch.
                x.Result = true;
                Thread.Sleep(5000);
            });
            bg.RunWorkerCompleted += new RunWorkerCompletedEventHandler((ox, ex) =>
            {
                // Error is checked first, so Result, which throws after a failed worker, is read
                // only on success.
                if (ex.Error != null || (bool)ex.Result == false)
                {
                    Model.ConnectedDevice = null;
                    // Notifies the failure handler, if one is assigned.
                    ConnectionFailed();
                }
                else
                {
                    ConnectionComplete();
                }
            });
            bg.RunWorkerAsync();
        }
    }
}
