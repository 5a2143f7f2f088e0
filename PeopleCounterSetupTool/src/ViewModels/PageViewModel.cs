/*
 * Builds one shared PeopleCounterModelMain and every page-level child view model around it. Each
 * child gets the same model and the same dialog callback, so all user prompts surface through a
 * single DisplayMessageBoxEvent. After construction it links events: group assignment changes go
 * to the counts view, the advanced view's PathMapping switch is mirrored onto the ground plane,
 * and path map updates are marshalled to the dispatcher of the constructing thread. Clock is meant
 * to be called repeatedly. While path mapping is on, it requests a path map from one unit of the
 * current group at a time, rotating through the group and spaced out in time.
 */
using System;
using System.Windows;
using DorlaTia.BlackfinCore;
using JaldeRix;
using System.Runtime;
using PeopleCounterModel;
using System.Xml.Serialization;

namespace PeopleCounterSetupTool.ViewModels
{
    class PageViewModel
    {
        internal PeopleCounterModel.PeopleCounterModelMain Model;
        /// <summary>
        /// Round-robin cursor into AllVirtualBlackfins; it only grows and is reduced modulo the
        /// current unit count just before use, so it stays a valid index even if the group shrinks.
        /// </summary>
        private int lastPathmapIndex = 0;
        /// <summary>
        /// Starts at construction time, so the first path map request cannot go out until more than
        /// 1.5 seconds after the page is built.
        /// </summary>
        private DateTime lastPathmapRequest = DateTime.Now;

        public PageViewModel()
        {
            Model = new PeopleCounterModelMain();

            counterConfigViewModel = new CounterConfigViewModel(Model, DisplayMessageBox);
            // Must be created before connectionViewModel, which receives it as a constructor
            // argument.
            wizardViewModel = new WizardViewModel(Model, DisplayMessageBox);
            globalConfigViewModel = new GlobalConfigViewModel(Model, DisplayMessageBox);
            advancedViewModel = new AdvancedViewModel(Model, DisplayMessageBox);
            warningsAndErrorsViewModel = new WarningsAndErrorsViewModel(Model, DisplayMessageBox);
            menuBarViewModel = new PeopleCounterModel.MenuBarViewModel(Model, DisplayMessageBox);
            groundPlaneViewModel = new GroundPlaneViewModel(Model, DisplayMessageBox);
            countsViewModel = new CountsViewModel(Model, DisplayMessageBox);
            restoreGroundPlaneDialogViewModel = new ViewModels.Restore.RestoreGroundPlaneDialogViewModel(Model, DisplayMessageBox);
            compareViewModel = new CompareViewModel(Model, DisplayMessageBox);
            connectionViewModel = new ConnectionViewModel(Model, DisplayMessageBox, wizardViewModel);
            countLineCountModeViewModel = new CountLineSettingsViewModel(Model, DisplayMessageBox);
            canIOViewModel = new CANIOViewModel(Model, DisplayMessageBox);
            relayViewModel = new RelayViewModel(Model, DisplayMessageBox);
            addCounterDialogViewModel = new AddCounterDialogViewModel(Model, DisplayMessageBox);
            addBasicLineViewModel = new AddBasicLineViewModel(Model, DisplayMessageBox);
            addAlternativeViewModel = new AddAlternativeViewModel(Model, DisplayMessageBox);
            addSeqLineViewModel = new AddSeqLineViewModel(Model, DisplayMessageBox);
            addSummationViewModel = new AddSummationViewModel(Model, DisplayMessageBox);

            configConfigViewModel = new ColdfireConfigViewModel(Model, DisplayMessageBox);

            Model.GroupAssignmentMade += countsViewModel.GroupAssignmentMade;
            Model.GroupAssignmentRemoved += countsViewModel.GroupAssignmentRemoved;
            // Keeps the ground plane's PathMapping equal to the advanced view's; a notification
            // with any other property name, including a null name, does not copy the value.
            advancedViewModel.PropertyChanged += (o, e) => 
            {
                if (e != null && e.PropertyName == "PathMapping")
                {
                    groundPlaneViewModel.PathMapping = advancedViewModel.PathMapping;
                }

            };

            // Path maps arrive on the comms thread; the ground plane draws them on this (the UI) thread.
            System.Windows.Threading.Dispatcher ui = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            // The dispatcher is captured here, so this constructor has to run on the UI thread;
            // BeginInvoke only queues UpdatePathMaps and returns, so the thread raising
            // PathMapUpdated does not wait for drawing.
            Model.PathMapUpdated += () => ui.BeginInvoke(new Action(groundPlaneViewModel.UpdatePathMaps));
        }

        #region events

        /// <summary>
        /// Invoked without a null check by DisplayMessageBox, so a handler has to be attached
        /// before any child view model asks for a dialog.
        /// </summary>
        public event PeopleCounterViewModelBase.DisplayDialogHandler DisplayMessageBoxEvent;

        #endregion

        internal ColdfireConfigViewModel configConfigViewModel;
        internal CounterConfigViewModel counterConfigViewModel { get; private set; }
        internal WizardViewModel wizardViewModel { get; private set; }
        internal GlobalConfigViewModel globalConfigViewModel { get; private set; }
        internal AdvancedViewModel advancedViewModel { get; private set; }
        internal WarningsAndErrorsViewModel warningsAndErrorsViewModel { get; private set; }
        internal PeopleCounterModel.MenuBarViewModel menuBarViewModel { get; private set; }
        internal GroundPlaneViewModel groundPlaneViewModel { get; private set; }
        internal CountsViewModel countsViewModel { get; private set; }
        internal ViewModels.Restore.RestoreGroundPlaneDialogViewModel restoreGroundPlaneDialogViewModel { get; private set; }
        internal CompareViewModel compareViewModel { get; private set; }
        internal ConnectionViewModel connectionViewModel { get; private set; }
        internal CountLineSettingsViewModel countLineCountModeViewModel { get; private set; }
        internal CANIOViewModel canIOViewModel { get; private set; }
        internal RelayViewModel relayViewModel { get; private set; }
        internal AddCounterDialogViewModel addCounterDialogViewModel { get; private set; }
        internal AddBasicLineViewModel addBasicLineViewModel { get; private set; }
        internal AddAlternativeViewModel addAlternativeViewModel { get; private set; }
        internal AddSeqLineViewModel addSeqLineViewModel { get; private set; }
        internal AddSummationViewModel addSummationViewModel { get; private set; }

        private void DisplayMessageBox(string message, MessageBoxButton buttons, bool error,
            PeopleCounterViewModelBase.DialogClosedHandler h)
        {
            DisplayMessageBoxEvent(message, buttons, error, h);
        }

        public void Clock()
        {
            // While path mapping is off nothing is requested, and the cursor and timestamp stay
            // put.
            if (advancedViewModel.PathMapping)
            {
                // One path map request at most every 1.5 seconds.
                if (DateTime.Now.Subtract(lastPathmapRequest).TotalSeconds > 1.5)
                {
                    if (Model.CurrentVirtualBlackfinGroup != null &&
                        Model.CurrentVirtualBlackfinGroup.Master != null &&
                        Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins.Count > 0)
                    {
                        // Example: with the cursor at 5 and three units, 5 % 3 gives 2, so the
                        // request goes to the third unit; the next calls use 6 % 3 = 0, then 7 % 3
                        // = 1.
                        lastPathmapIndex = lastPathmapIndex % Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins.Count;
                        Model.CurrentVirtualBlackfinGroup.Master.WriteWorldInfoPathMapAsync(RTCCMapType.PATH,
                            Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins[lastPathmapIndex].CanID);
                    }
                    // Cursor and timestamp advance even when there is no group, master or unit, so
                    // the 1.5 second spacing still holds in that case.
                    lastPathmapIndex++;
                    lastPathmapRequest = DateTime.Now;
                }
            }
        }
    }
}
