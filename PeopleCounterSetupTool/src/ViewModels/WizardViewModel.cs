/*
 * Runs a step-by-step setup wizard for a people-counter device by translating events from a
 * WizardModel into a string CurrentState that names the current step. Each model event handler
 * sets CurrentState and usually calls RefreshCommands. The CurrentState setter raises change
 * notifications for most dependent properties and then fires CurrentStateChanged. Five commands
 * forward to the model's Next, Previous and Retry or close the wizard, and their CanExecute checks
 * combine the model's flags with rules tied to particular states. Choosing a counter group or a
 * unit turns off the LEDs on the old choice and flashes them on the new one. RunWizard starts the
 * model only while the running flag is clear, and CloseWizard clears it.
 */
namespace PeopleCounterSetupTool.ViewModels {
    using DorlaTia.BlackfinCore;
    using JaldeRix;
    using PeopleCounterModel;
    using PeopleCounterSetupTool.Helpers;
    using PeopleCounterSetupTool.Models;
    using PeopleCounterSetupTool.Validators;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Input;

    public class WizardViewModel : PeopleCounterViewModelBase {
        /// <summary>
        /// The flag is true when the wizard closes through Finish and false when it closes through
        /// Restore.
        /// </summary>
        public delegate void WizardFinished(bool complete);

        /// <summary>
        /// Backing field for CurrentState; it stays null until the first model event assigns a
        /// step, so every literal comparison against it fails until then.
        /// </summary>
        private string state;
        /// <summary>
        /// Percentage reported by the WizardModel ProgressChanged handler set up in the
        /// constructor.
        /// </summary>
        private int progress = 0;
        private string errorMessage;
        /// <summary>
        /// Backing delegate for WizardFinishedEvent; it is null while nothing is subscribed, which
        /// is why CloseWizard checks it before invoking.
        /// </summary>
        private WizardFinished wizardFinishedEvent;
        private Action currentStateChanged;
        private string m_counterGroupErrorMessage;
        /// <summary>
        /// Backing delegate for PingCompleteEvent; the constructor's handler for the model's
        /// PingCompleteEvent invokes it with the ping result.
        /// </summary>
        private WizardModel.PingCompleteHandler internalPingCompleteEvent;
        /// <summary>
        /// Backing field for State: 2 after a warning result, 1 after an error and 0 after
        /// warning-and-error; a pass result leaves it at its previous value.
        /// </summary>
        private int m_state = 0;

        /// <summary>
        /// Keeps RunWizard from starting the model a second time; CloseWizard clears it so the
        /// wizard can be run again.
        /// </summary>
        private bool WizardRunning = false;

        /// <summary>
        /// Created once in the constructor from the main model; every step change in this class
        /// comes from its events.
        /// </summary>
        private WizardModel WizardModel { get; set; }

        public event WizardFinished WizardFinishedEvent {
            add { this.wizardFinishedEvent += value; }
            remove { this.wizardFinishedEvent -= value; }
        }

        public ICommand NextCommand { get; private set; }

        public ICommand PreviousCommand { get; private set; }

        public ICommand RetryCommand { get; private set; }

        public ICommand RestoreCommand { get; private set; }

        public ICommand FinishCommand { get; private set; }

        public event Action CurrentStateChanged {
            add { this.currentStateChanged += value; }
            remove { this.currentStateChanged -= value; }
        }

        public WizardCurrentBlackfinViewModel CurrentUnitViewModel { get; private set; }

        public RelayNodeConfigViewModel RelayNodeConfigViewModel { get; private set; }

        public string CurrentState {
            get { return this.state; }
            // No equality check is made, so assigning the same step again re-raises every
            // notification and the CurrentStateChanged event.
            set {
                this.state = value;

                this.NotifyPropertyChanged("CurrentState");
                this.NotifyPropertyChanged("CurrentUnitViewModel");
                this.NotifyPropertyChanged("RelayNodeConfigViewModel");
                this.NotifyPropertyChanged("TaskProgress");
                this.NotifyPropertyChanged("CountUnitsCount");
                this.NotifyPropertyChanged("NodesCount");
                // VirtualBlackfins is re-announced only on entering SummaryState; other steps that
                // need a fresh list must raise it themselves.
                if (this.state == "SummaryState") {
                    this.NotifyPropertyChanged("VirtualBlackfins");
                }
                this.NotifyPropertyChanged("VideoUnitsCount");
                // AllVirtualBlackfins is re-announced only for these two version-failure steps;
                // the ErrorWithVBFs handler raises it explicitly before switching state.
                if (this.state == "InitialCheckVersionFail" || this.state == "SingleCounterGroupVersionFail") {
                    this.NotifyPropertyChanged("AllVirtualBlackfins");
                }
                this.NotifyPropertyChanged("SelectedVirtualBlackfinGroup");
                this.NotifyPropertyChanged("NodesFound");
                this.NotifyPropertyChanged("NodesExpected");
                this.NotifyPropertyChanged("ErrorMessage");
                this.NotifyPropertyChanged("DeviceLogErrors");

                // Listeners run after all property notifications, so they see the new step's
                // dependent values.
                if (this.currentStateChanged != null) {
                    this.currentStateChanged();
                }
            }
        }

        /// <summary>
        /// Sets if launched from Menu.
        /// </summary>
        public bool MenuWizard {
            // Write-only; the value passes straight to the model and is not kept here.
            set { this.WizardModel.RunFromMenu = value; }
        }

        public List<string> Warnings {
            // Builds a new copy on every read and, as a side effect, raises WarningCount so a
            // binding on the list also refreshes the count.
            get {
                var warnings = new List<string>();
                foreach (var w in this.WizardModel.Warnings) {
                    warnings.Add(w);
                }
                this.NotifyPropertyChanged("WarningCount");
                return warnings;
            }
        }

        public int WarningCount {
            // Count() enumerates the model's warnings on every read.
            get { return this.WizardModel.Warnings.Count(); }
        }

        public List<string> Errors {
            // Builds a new copy on every read and raises ErrorCount, in the same way as Warnings.
            get {
                var errors = new List<string>();
                foreach (var w in this.WizardModel.Errors) {
                    errors.Add(w);
                }
                this.NotifyPropertyChanged("ErrorCount");
                return errors;
            }
        }

        public int ErrorCount {
            get { return this.WizardModel.Errors.Count(); }
        }

        public List<string> ErrorsAndWarnings {
            // Errors come first, then warnings; unlike Warnings and Errors, reading this raises no
            // count notification.
            get {
                var all = new List<string>();
                foreach (var w in this.WizardModel.Errors) {
                    all.Add(w);
                }
                foreach (var w in this.WizardModel.Warnings) {
                    all.Add(w);
                }
                return all;
            }
        }

        public int TaskProgress {
            get { return this.progress; }
            set {
                this.progress = value;
                this.NotifyPropertyChanged("TaskProgress");
            }
        }

        /// <summary>
        /// Counts units in the current group whose Board is not "ValCam"; for example a group of
        /// three units with one ValCam gives 2. Returns 0 with no group selected.
        /// </summary>
        public int CountUnitsCount {
            get {
                if (this.Model.CurrentVirtualBlackfinGroup != null) {
                    return this.Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins.Where(vbf => vbf.Board != "ValCam").Count();
                }
                return 0;
            }
        }

        /// <summary>
        /// Like CountUnitsCount but also drops the master; three non-ValCam units with one master
        /// give 2 nodes.
        /// </summary>
        public int NodesCount {
            get {
                if (this.Model.CurrentVirtualBlackfinGroup != null) {
                    return this.Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins.
                        Where(vbf => vbf.Board != "ValCam" && vbf.WorldPosition.Master == false).Count();
                }
                return 0;
            }
        }

        /// <summary>
        /// The Select is lazy, so each enumeration creates new VirtualBlackfinViewModel wrappers,
        /// all built with false.
        /// </summary>
        public IEnumerable<VirtualBlackfinViewModel> VirtualBlackfins {
            get {
                if (this.Model.CurrentVirtualBlackfinGroup != null) {
                    return this.Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins.Where(vbf => vbf.Board != "ValCam").Select(vbf => new VirtualBlackfinViewModel(vbf, false));
                }
                return new List<VirtualBlackfinViewModel>();
            }
        }

        /// <summary>
        /// Counts only the "ValCam" units, so this plus CountUnitsCount equals the size of the
        /// current group.
        /// </summary>
        public int VideoUnitsCount {
            get {
                if (this.Model.CurrentVirtualBlackfinGroup != null) {
                    return this.Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins.Where(vbf => vbf.Board == "ValCam").Count();
                }
                return 0;
            }
        }

        /// <summary>
        /// Reads every unit on the connected device rather than the current group, so units in
        /// other groups appear too.
        /// </summary>
        public IEnumerable<VirtualBlackfinViewModel> AllVirtualBlackfins {
            get {
                if (this.Model.ConnectedDevice != null) {
                    return this.Model.ConnectedDevice.VirtualBlackfins.Select(vbf => new VirtualBlackfinViewModel(vbf, false));
                }
                return new List<VirtualBlackfinViewModel>();
            }
        }

        /// <summary>
        /// Gets the Networks (now CounterGroups) from the current device
        /// </summary>
        public ObservableCollection<VirtualBlackfinGroup> Networks {
            // Returns a fresh snapshot of the model's groups on each read; the
            // MultipleGroupsDetectedEvent handler raises a Networks notification so the list is
            // re-read.
            get {
                var networks = new ObservableCollection<VirtualBlackfinGroup>();
                foreach (var g in this.Model.AllVirtualBlackfinGroups) {
                    networks.Add(g);
                }
                return networks;
            }
        }

        /// <summary>
        /// Gets or sets the selected CounterGroup.
        /// </summary>
        public VirtualBlackfinGroup SelectedVirtualBlackfinGroup {
            get { return this.Model.CurrentVirtualBlackfinGroup; }
            // The setter raises no notification for this property itself; the CurrentState setter
            // re-announces it on each step change.
            set {
                // Old LEDs go off before the model switches and new ones flash after, so picking
                // the same group again turns its LEDs off and then flashes them once more.
                if (this.Model.CurrentVirtualBlackfinGroup != null) {
                    // turn off the lights on the old selected group
                    foreach (var vbf in this.Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins) {
                        vbf.WriteTurnOffLEDs();
                    }
                }
                // Passing null leaves the old group's LEDs off and flashes nothing.
                this.Model.SetCurrentActiveVirtualBlackfinGroup(value);
                if (this.Model.CurrentVirtualBlackfinGroup != null) {
                    // turn on the lights on the new selected group
                    foreach (var vbf in this.Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins) {
                        vbf.WriteFlashLEDs();
                    }
                }
                // CanNext in InitialCheckMultipleNetworks depends on this selection, so the
                // commands are re-queried.
                this.RefreshCommands();
            }
        }

        public string NodesExpected {
            get {
                // Lists the master's flash-table node list joined by ", ", for example entries 2
                // and 3 give "2, 3"; returns "None" when no group is selected, the group has no
                // master or the list is empty.
                if (this.Model.CurrentVirtualBlackfinGroup != null) {
                    if (this.Model.CurrentVirtualBlackfinGroup.Master != null && this.Model.CurrentVirtualBlackfinGroup.Master.FlashTable.NodeList.Count > 0) {
                        return string.Join(", ", this.Model.CurrentVirtualBlackfinGroup.Master.FlashTable.NodeList);
                    }
                    return "None";
                }
                return "None";
            }
        }

        public string NodesFound {
            get  {
                // Needs more than one unit in the group, then joins the CanIDs of the non-master,
                // non-ValCam units; a master plus nodes 2 and 3 gives "2, 3". If every other unit
                // is ValCam the result is an empty string rather than "None".
                if (this.Model.CurrentVirtualBlackfinGroup != null && this.Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins.Count > 1) {
                    return string.Join(", ", this.Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins.Where(vbf => vbf != this.Model.CurrentVirtualBlackfinGroup.Master && vbf.Board != "ValCam").Select(vbf => vbf.CanID.ToString()));
                }
                return "None";
            }
        }

        public string ErrorMessage {
            get { return this.errorMessage; }
            set {
                this.errorMessage = value;
                this.NotifyPropertyChanged("ErrorMessage");
            }
        }

        public string CounterGroupErrorMessage {
            get { return this.m_counterGroupErrorMessage; }
            set {
                this.m_counterGroupErrorMessage = value;
                this.NotifyPropertyChanged("CounterGroupErrorMessage");
            }
        }

        /// <summary>
        /// Remains null until GotDeviceLogsHandler fills it.
        /// </summary>
        public IList<DeviceLogErrorCheckEntry> DeviceLogErrors { get; private set; }

        internal event WizardModel.PingCompleteHandler PingCompleteEvent {
            add { this.internalPingCompleteEvent += value; }
            remove { this.internalPingCompleteEvent -= value; }
        }

        /// <summary>
        /// Every handler below calls RefreshCommands, which reads the command properties that are
        /// assigned only at the end of this constructor, so the model must not raise these events
        /// before construction completes.
        /// </summary>
        internal WizardViewModel(PeopleCounterModelMain model, DisplayDialogHandler handler)
            : base(model, handler) {
            this.CurrentUnitViewModel = new WizardCurrentBlackfinViewModel();
            this.RelayNodeConfigViewModel = new RelayNodeConfigViewModel();
            // The relay view model gets a reference back to this wizard.
            this.RelayNodeConfigViewModel.Parent = this;

            this.WizardModel = new WizardModel(model);
            // Forwards the model's progress percentage to TaskProgress, which notifies the view.
            this.WizardModel.ProgressChanged += (object o, ProgressChangedEventArgs e) => {
                this.TaskProgress = e.ProgressPercentage;
            };

            this.WizardModel.CommsFailEvent += new WizardModel.CommsFailHandler(HandleCommsError);
            this.WizardModel.ConfigureIDEvent += new WizardModel.UnitUpdatedHandler(this.GotoConfigureID);
            this.WizardModel.ConfigureUnitEvent += new WizardModel.UnitUpdatedHandler(this.GotoConfigureUnit);
            this.WizardModel.NoRelayMasterDetectedEvent += new Action(this.ChooseRelayMasterHandler);
            this.WizardModel.ConsistentWorldFailEvent += new Action(this.ConsistentWorldFail);
            // isScanning chooses which result-to-state mapping applies; afterwards the lists are
            // re-announced because validation may have changed the model's warnings and errors.
            this.WizardModel.GroupFailEvent += delegate(Validators.WorldValidator.VALIDATION_RESULT r, bool isScanning) {
                if (isScanning == true) {
                    this.ScanUnitPositions(r);
                }
                else {
                    this.VerifyUnitPositions(r);
                }
                this.RefreshCommands();
                this.NotifyPropertyChanged("Warnings");
                this.NotifyPropertyChanged("Errors");
                this.NotifyPropertyChanged("ErrorsAndWarnings");
            };
            this.WizardModel.MixedNetworkDetectedEvent += delegate() {
                this.CurrentState = "MixedTypeNetworkFail";
                this.RefreshCommands();
            };
            this.WizardModel.NoDetectFlagEvent += delegate() {
                this.CurrentState = "NoDetectFlagFail";
                this.RefreshCommands();
            };
            this.WizardModel.MixedFirmwareDetectedEvent += delegate() {
                this.CurrentState = "MixedFirmwareRelayFail";
                this.RefreshCommands();
            };
            // The message is stored and the device list re-announced before the state changes, so
            // the error step sees both values when it appears.
            this.WizardModel.ErrorMessageWithVBFList += delegate(string s) {
                this.CounterGroupErrorMessage = s;
                this.NotifyPropertyChanged("AllVirtualBlackfins");
                this.CurrentState = "ErrorWithVBFs";
                this.RefreshCommands();
            };
            this.WizardModel.SavePassedEvent += delegate() {
                this.CurrentState = "SavePassed";
                this.RefreshCommands();
            };
            this.WizardModel.StartSavingEvent += delegate() {
                this.CurrentState = "SaveState";
                this.RefreshCommands();
            };
            this.WizardModel.StartValidatingEvent += delegate() {
                this.CurrentState = "ValidateState";
                this.RefreshCommands();
            };
            this.WizardModel.StartInitialCheckEvent += delegate() {
                this.CurrentState = "InitialCheckState";
                this.RefreshCommands();
            };
            this.WizardModel.VersionWarnEvent += delegate() {
                this.CurrentState = "InitialCheckVersionWarning";
                this.RefreshCommands();
            };
            // Networks is raised after the state change, so the group list is re-read for the
            // multiple-networks step.
            this.WizardModel.MultipleGroupsDetectedEvent += delegate() {
                this.CurrentState = "InitialCheckMultipleNetworks";
                this.NotifyPropertyChanged("Networks");
                this.RefreshCommands();
            };
            this.WizardModel.UniqueIDFailEvent += delegate() {
                this.CurrentState = "InitialCheckIDFail";
                this.RefreshCommands();
            };
            this.WizardModel.StartVerifyStateEvent += delegate() {
                this.CurrentState = "VerifyState";
                this.RefreshCommands();
            };
            this.WizardModel.VerifyGroupSuccessfulEvent += delegate() {
                this.CurrentState = "VerifyPassed";
                this.RefreshCommands();
            };
            this.WizardModel.ValidateGroupSuccessfulEvent += delegate() {
                this.CurrentState = "ValidatePassed";
                this.RefreshCommands();
            };
            this.WizardModel.ScanCompletedPassedEvent += delegate() {
                this.CurrentState = "ScanCompletedPassed";
                this.RefreshCommands();
            };
            this.WizardModel.TopologyEpicFail += delegate() {
                this.CurrentState = "TopologyEpicFail";
                this.RefreshCommands();
            };
            this.WizardModel.SummaryEvent += delegate() {
                this.CurrentState = "SummaryState";
                this.RefreshCommands();
            };
            // Fatal log errors go to GotDeviceLogsHandler, which builds the error list before
            // switching state.
            this.WizardModel.FatalErrorsPresentEvent += new Action(this.GotDeviceLogsHandler);
            this.WizardModel.GotGroupWorldInfoEvent += delegate() {
                this.RefreshCommands();
            };
            // The model's index is zero-based and is passed on plus one, so index 0 appears as
            // unit 1; the byte is widened to int, so 255 becomes 256 without wrapping.
            this.WizardModel.UpdateCurrentVirtualBlackfin += delegate(byte index) {
                this.CurrentUnitViewModel.Initialize(this, this.Model.ConnectedDevice, this.Model.CurrentVirtualBlackfin, index + 1);
                this.RefreshCommands();
            };
            this.WizardModel.PingCompleteEvent += delegate(bool b) {
                // Passes the ping result on to this class's own PingCompleteEvent subscribers
                // before re-querying the commands.
                this.internalPingCompleteEvent(b);
                this.RefreshCommands();
            };
            this.WizardModel.InvalidLensDetectedEvent += delegate() {
                this.CurrentState = "InvalidLensState";
                this.RefreshCommands();
            };

            // Each command pairs an action with its CanExecute check defined below; Next, Previous
            // and Retry delegate to the model.
            this.NextCommand = new DelegateCommand(
                this.Next,
                this.CanNext);

            this.PreviousCommand = new DelegateCommand(
                this.Previous,
                this.CanPrevious);

            this.RetryCommand = new DelegateCommand(
                this.Retry,
                this.CanRetry);

            this.FinishCommand = new DelegateCommand(
                this.Finish,
                this.CanFinish);

            this.RestoreCommand = new DelegateCommand(
                this.Restore,
                this.CanRestore);
        }

        /// <summary>
        /// Calls CanExecute on each command and discards the results.
        /// </summary>
        public void RefreshCommands() {
            this.NextCommand.CanExecute(null);
            this.PreviousCommand.CanExecute(null);
            this.RetryCommand.CanExecute(null);
            this.FinishCommand.CanExecute(null);
            this.RestoreCommand.CanExecute(null);
        }

        /// <summary>
        /// The message is set before the state, so the notifications raised by the CurrentState
        /// setter include the new text; only RetryCommand is re-queried here.
        /// </summary>
        private void HandleCommsError(string errorcode) {
            this.ErrorMessage = "Failed To Get Response from Device." + Environment.NewLine + "Error Code: " + errorcode;
            this.CurrentState = "Fail_Retry";
            this.RetryCommand.CanExecute(null);
        }

        /// <summary>
        /// Closes with complete set to false and raises the finished event; CanRestore always
        /// allows it.
        /// </summary>
        internal void Restore(object obj) {
            this.CloseWizard(false, true);
        }

        internal bool CanRestore(object obj) {
            return true;
        }

        /// <summary>
        /// Closes with complete set to true; CanFinish allows this only in SummaryState.
        /// </summary>
        internal void Finish(object obj) {
            this.CloseWizard(true, true);
        }

        internal bool CanFinish(object obj) {
            if (this.CurrentState == "SummaryState") {
                return true;
            }
            return false;
        }

        internal void Next(object obj) {
            // In the relay step the unit chosen by the user becomes the model's current unit
            // before the model advances, so the next step works on that unit.
            if (this.CurrentState == "RelayNodeConfig") {
                this.Model.CurrentVirtualBlackfin = this.RelayNodeConfigViewModel.SelectedDevice.VirtualBlackfin;
            }
            this.WizardModel.Next();
        }

        /// <summary>
        /// Rules are checked in order: the relay step defers to the relay view model, the
        /// multiple-networks step needs a selected group whose units all meet
        /// BuildVersionValidator.MinBuildVersion, and InvalidLensState always blocks. Any other
        /// step needs both the model's CanNext and a valid current-unit view model.
        /// </summary>
        public bool CanNext(object obj) {
            if ("RelayNodeConfig" == this.CurrentState) {
                return this.RelayNodeConfigViewModel.CanContinue;
            }
            else if ("InitialCheckMultipleNetworks" == this.CurrentState) {
                // For example, a selected group in which one unit fails the version check returns
                // false, and no selection also returns false.
                if (SelectedVirtualBlackfinGroup != null) {
                    foreach (VirtualBlackfin vbf in SelectedVirtualBlackfinGroup.AllVirtualBlackfins) {
                        if (!BuildVersionValidator.VerifyNetworkUnitVersion(vbf, BuildVersionValidator.MinBuildVersion)) {
                            return false;
                        }
                    }
                    return true;
                }
                else {
                    return false;
                }
            }
            else if (CurrentState == "InvalidLensState") {
                return false;
            }

            if (this.CurrentUnitViewModel != null) {
                return this.WizardModel.CanNext && this.CurrentUnitViewModel.IsValid;
            }

            return this.WizardModel.CanNext;
        }

        internal void Previous(object obj) {
            // Step history is handled by the model; this view model only reacts to the events it
            // raises.
            this.WizardModel.Previous();
        }

        public bool CanPrevious(object obj) {
            return this.WizardModel.CanPrevious;
        }

        internal void Retry(object obj) {
            // The model's retry step also works through events; HandleCommsError sets Fail_Retry
            // before retries are offered.
            this.WizardModel.Retry();
        }

        public bool CanRetry(object obj) {
            return this.WizardModel.CanRetry;
        }

        /// <summary>
        /// The state switches first, then the relay view model is filled with every device unit
        /// whose Build does not start with "49." as the master candidates.
        /// </summary>
        private void ChooseRelayMasterHandler() {
            this.CurrentState = "RelayNodeConfig";
            //get the Blackfins
            this.RelayNodeConfigViewModel.Initialize(this.AllVirtualBlackfins.Select(v => v.VirtualBlackfin).Where(x => x.Build.StartsWith("49.") == false));
        }

        private void GotDeviceLogsHandler() {
            // The error list is built and announced before the state changes, so the log-failure
            // step has the entries when it appears.
            this.DeviceLogErrors = NetworkValidator.CheckFullNetworkForErrors(this.Model.ConnectedDevice);
            this.NotifyPropertyChanged("DeviceLogErrors");
            this.CurrentState = "InitialCheckDeviceLogFail";
        }

        /// <summary>
        /// Index 0 selects the first-unit variant of the ID step; every other index uses the plain
        /// one.
        /// </summary>
        private void GotoConfigureID(byte index) {
            if (index == 0) {
                this.CurrentState = "ConfigureIDFirstUnit";
            }
            else {
                this.CurrentState = "ConfigureID";
            }
        }

        /// <summary>
        /// Picks one of four steps from the global measurement unit and whether this is the first
        /// unit; for example index 2 with a non-metre setting gives "ConfigureImperial".
        /// </summary>
        private void GotoConfigureUnit(byte index) {
            bool FirstUnit = index == 0;
            if (Global.GlobalData.CurrentUnitsOfMeasurement == UnitOfMeasurement.METRE) {
                if (FirstUnit) {
                    this.CurrentState = "ConfigureMetricFirstUnit";
                }
                else {
                    this.CurrentState = "ConfigureMetric";
                }
            }
            else {
                if (FirstUnit) {
                    this.CurrentState = "ConfigureImperialFirstUnit";
                }
                else {
                    this.CurrentState = "ConfigureImperial";
                }
            }
        }

        /// <summary>
        /// Same LED hand-over as SelectedVirtualBlackfinGroup but for one unit; null is allowed on
        /// either side and simply skips that LED write.
        /// </summary>
        internal void SetCurrentVirtualBlackfin(VirtualBlackfin virtualBlackfin) {
            if (this.Model.CurrentVirtualBlackfin != null) {
                this.Model.CurrentVirtualBlackfin.WriteTurnOffLEDs();
            }
            this.Model.CurrentVirtualBlackfin = virtualBlackfin;
            if (this.Model.CurrentVirtualBlackfin != null) {
                this.Model.CurrentVirtualBlackfin.WriteFlashLEDs();
            }
        }

        /// <summary>
        /// NodesFound and NodesPresent are announced before the state change; the setter then
        /// announces NodesFound again along with the other properties.
        /// </summary>
        private void ConsistentWorldFail() {
            this.NotifyPropertyChanged("NodesFound");
            this.NotifyPropertyChanged("NodesPresent");
            this.CurrentState = "InvalidNodeConfigurationState";
            this.RefreshCommands();
        }

        /// <summary>
        /// Maps a scan result to a step and sets State for the warning and error variants; PASS
        /// leaves State unchanged and any result not listed changes nothing.
        /// </summary>
        private void ScanUnitPositions(WorldValidator.VALIDATION_RESULT result) {
            switch (result) {
                case PeopleCounterSetupTool.Validators.WorldValidator.VALIDATION_RESULT.PASS:
                    this.CurrentState = "ScanCompletedPassed";
                    break;
                case PeopleCounterSetupTool.Validators.WorldValidator.VALIDATION_RESULT.WARNING:
                    this.CurrentState = "ScanCompletedWarning";
                    this.State = 2;
                    break;
                case PeopleCounterSetupTool.Validators.WorldValidator.VALIDATION_RESULT.ERROR:
                    this.CurrentState = "ScanCompletedError";
                    this.State = 1;
                    break;
                case PeopleCounterSetupTool.Validators.WorldValidator.VALIDATION_RESULT.WARNING_AND_ERROR:
                    this.CurrentState = "ScanCompletedWarningAndError";
                    this.State = 0;
                    break;
            }
        }

        /// <summary>
        /// Severity code for the current validation result: 2 warning, 1 error, 0
        /// warning-and-error, notified on every set.
        /// </summary>
        public int State {
            get { return this.m_state; }
            set { this.m_state = value;
            this.NotifyPropertyChanged("State");
            }
        }

        /// <summary>
        /// Uses the same severity codes as ScanUnitPositions, plus the unique-ID and unconfigured
        /// failures, which change the step without touching State.
        /// </summary>
        private void VerifyUnitPositions(WorldValidator.VALIDATION_RESULT result) {
            // Then verify the unit positions
            switch (result) {
                case PeopleCounterSetupTool.Validators.WorldValidator.VALIDATION_RESULT.PASS:
                    this.CurrentState = "VerifyPassed";
                    break;
                case PeopleCounterSetupTool.Validators.WorldValidator.VALIDATION_RESULT.WARNING:
                    this.CurrentState = "VerifyWarning";
                    this.State = 2;
                    break;
                // the error occurs if 2 positions overlap
                case PeopleCounterSetupTool.Validators.WorldValidator.VALIDATION_RESULT.ERROR:
                    this.CurrentState = "VerifyError";
                    this.State = 1;
                    break;
                case PeopleCounterSetupTool.Validators.WorldValidator.VALIDATION_RESULT.WARNING_AND_ERROR:
                    this.CurrentState = "VerifyWarningAndError";
                    this.State = 0;
                    break;
                // this means one or more of the units is not new or has a unique ID
                case PeopleCounterSetupTool.Validators.WorldValidator.VALIDATION_RESULT.FAIL_UNIQUE:
                    this.CurrentState = "VerifyFailedUniqueIDs";
                    break;
                // internal unit not communicating
                case PeopleCounterSetupTool.Validators.WorldValidator.VALIDATION_RESULT.FAIL_UNCONFIGURED:
                    this.CurrentState = "VerifyFailed127";
                    break;

                    // These errors are related to the down the user imager. Since we have basic validation done in this part, 
                    // ignore the case where the unit positions are overlapping
                case PeopleCounterSetupTool.Validators.WorldValidator.VALIDATION_RESULT.FAIL_MINOVERLAP:
                case PeopleCounterSetupTool.Validators.WorldValidator.VALIDATION_RESULT.FAIL_X:
                case PeopleCounterSetupTool.Validators.WorldValidator.VALIDATION_RESULT.FAIL_Y:
                case PeopleCounterSetupTool.Validators.WorldValidator.VALIDATION_RESULT.FAIL_HEIGHT:
                    // These four results change neither the step nor State, although the
                    // GroupFailEvent handler still refreshes the commands and the lists.
                    break;
            }
        }

        /// <summary>
        /// Turns off the LEDs on every unit of the connected device, not only the current group,
        /// checking each level for null first. It then clears the running flag and raises the
        /// finished event with state only when fireEvent is true.
        /// </summary>
        internal void CloseWizard(bool state, bool fireEvent) {
            if (this.Model != null) {
                if (this.Model.ConnectedDevice != null) {
                    if (this.Model.ConnectedDevice.VirtualBlackfins != null) {
                        foreach (var vbf in this.Model.ConnectedDevice.VirtualBlackfins) {
                            vbf.WriteTurnOffLEDs();
                        }
                    }
                }
            }
            this.WizardRunning = false;
            if (fireEvent) {
                if (this.wizardFinishedEvent != null) {
                    this.wizardFinishedEvent(state);
                }
            }
        }

        /// <summary>
        /// Calls made while the wizard is running are ignored; it can start again only after
        /// CloseWizard.
        /// </summary>
        internal void RunWizard() {
            if (this.WizardRunning == false) {
                this.WizardRunning = true;
                this.WizardModel.RunWizard();
            }
        }
    }
}
