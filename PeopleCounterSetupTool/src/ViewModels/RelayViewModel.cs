/*
 * Reads, edits and writes the relay and counter flash settings of the current group's master
 * through a RelayWorkerHelper background worker, and exposes the results as bindable collections
 * and flags. The public start methods build a FlashEntriesUpdate payload, or a list of them, and
 * pass it to the helper. The helper then runs the private Complete and Progress handlers that the
 * constructor registered for each worker type. After a read or a node configuration, the complete
 * handlers rebuild the model's counters, count lines and relays from the master's FlashEntries and
 * recreate the two view-model collections. Every handler forwards a pass flag (a non-null worker
 * Result) or a percentage to the matching public event. Programmed and Permanent read their state
 * from the master's flash table, and property-change notifications keep bound controls in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using DorlaTia.BlackfinCore;
using PeopleCounterModel;
using PeopleCounterSetupTool.Validators;
using PeopleCounterSetupTool.Helpers;


namespace PeopleCounterSetupTool.ViewModels
{
    /// <summary>
    /// View model for the relay page of one group. It holds no copy of the flash data; each rebuild
    /// reads the current master's FlashTable again.
    /// </summary>
    public class RelayViewModel : PeopleCounterViewModelBase
    {
        /// <summary>
        /// Each Complete delegate receives true exactly when the worker's
        /// RunWorkerCompletedEventArgs.Result was non-null. Each Progress delegate receives the
        /// worker's ProgressPercentage unchanged.
        /// </summary>
        public delegate void GetFlashTableCompleteDelegate(bool pass);
        public delegate void GetFlashTableProgressDelegate(int percent);
        public delegate void WriteFlashTableCompleteDelegate(bool pass);
        public delegate void WriteFlashTableProgressDelegate(int percent);
        public delegate void MakePermanentCompleteDelegate(bool pass);
        public delegate void MakePermanentProgressDelegate(int percent);
        public delegate void NodeConfigCompleteDelegate(bool pass);
        public delegate void NodeConfigProgressDelegate(int percent);

        /// <summary>
        /// The events start as null, and every raise below checks for null first, so having no
        /// subscribers is allowed.
        /// </summary>
        public event GetFlashTableCompleteDelegate GetFlashTableCompleteEvent = null;
        public event GetFlashTableProgressDelegate GetFlashTableProgressEvent = null;
        public event WriteFlashTableCompleteDelegate WriteFlashTableCompleteEvent = null;
        public event WriteFlashTableProgressDelegate WriteFlashTableProgressEvent = null;
        public event MakePermanentCompleteDelegate MakePermanentCompleteEvent = null;
        public event MakePermanentProgressDelegate MakePermanentProgressEvent = null;
        public event NodeConfigCompleteDelegate NodeConfigCompleteEvent = null;
        public event NodeConfigProgressDelegate NodeConfigProgressEvent = null;
        

        #region Class Members
        //
        //   Private Members
        //
        private DisplayDialogHandler m_handler;
        //
        //   Model
        //
        private PeopleCounterModelMain m_model;
        //
        //   Collections
        //
        private ObservableCollection<RelayCounterViewModel> m_relayCounters;
        /// <summary>
        /// Both collections are created once in the constructor and never replaced, only cleared
        /// and refilled, so bindings to them stay valid across rebuilds.
        /// </summary>
        private ObservableCollection<RelaySettingsViewModel> m_relaySettings;
        //
        //   UI Elements
        //
        private RelaySettingsViewModel _currentRelaySettings;
        //
        //   Background Worker Helper
        //
        private RelayWorkerHelper m_relayWorkerHelper = new RelayWorkerHelper();
        //
        //   Properties
        //
        public ObservableCollection<RelayCounterViewModel> RelayCounters { get { return m_relayCounters; } }
        public ObservableCollection<RelaySettingsViewModel> RelaySettings { get { return m_relaySettings; } }
        /// <summary>
        /// The selected relay settings entry; a rebuild points it at the first entry of the new
        /// list.
        /// </summary>
        public RelaySettingsViewModel CurrentRelaySettings
        {
            get { return _currentRelaySettings; }
            set
            {
                _currentRelaySettings = value;
                NotifyPropertyChanged("CurrentRelaySettings");
            }
        }
        /// <summary>
        /// False until a read or node configuration produces at least one relay settings entry.
        /// </summary>
        public bool RelaySettingsPresent { get { return m_relaySettings != null && m_relaySettings.Count > 0; } }
        /// <summary>
        /// The getter reports true when any enabled entry fails validation, even if the flash table
        /// is not programmed. The collections are never null, so the loops run before the null
        /// checks on the model.
        /// </summary>
        public bool Programmed
        {
            get
            {
                foreach (RelaySettingsViewModel rsvm in RelaySettings)
                {
                    // Heartbeat failures count only when the heartbeat is enabled; a disabled
                    // heartbeat with bad values is passed over.
                    if (rsvm.HeartbeatEnabled && (rsvm.HeartbeatPeriodValidationFailed || rsvm.HeartbeatPulseWidthValidationFailed))
                        return true;
                }
                foreach (RelayCounterViewModel rcvm in RelayCounters)
                {
                    // Likewise, a failing counter counts only when that counter is enabled.
                    if (rcvm.Enabled && rcvm.FailedValidation)
                        return true;
                }
                // With no model, group or master there is no flash table to read, so the getter
                // reports false.
                if (Model == null || Model.CurrentVirtualBlackfinGroup == null || Model.CurrentVirtualBlackfinGroup == null || Model.CurrentVirtualBlackfinGroup.Master == null)
                    return false;
                return Model.CurrentVirtualBlackfinGroup.Master.FlashTable.Programmed;
            }
            set
            {
                // The setter quietly does nothing without a master, and in that case it also
                // raises no notification.
                if (Model == null || Model.CurrentVirtualBlackfinGroup == null || Model.CurrentVirtualBlackfinGroup == null || Model.CurrentVirtualBlackfinGroup.Master == null)
                    return;
                Model.CurrentVirtualBlackfinGroup.Master.FlashTable.Programmed = value;
                NotifyPropertyChanged("Programmed");
            }
        }
        /// <summary>
        /// Read-only and taken straight from the master's flash table. Handlers that may change the
        /// flag raise "Permanent" by hand.
        /// </summary>
        public bool Permanent
        {
            get
            {
                if (Model == null || Model.CurrentVirtualBlackfinGroup == null || Model.CurrentVirtualBlackfinGroup == null || Model.CurrentVirtualBlackfinGroup.Master == null)
                    return false;
                return Model.CurrentVirtualBlackfinGroup.Master.FlashTable.Permanent;
            }
        }

        #endregion

        #region Class Methods
        //
        //   Constructor
        //
        internal RelayViewModel(PeopleCounterModelMain model, DisplayDialogHandler handler) : base(model, handler)
        {
            //
            //   Adding complete handlers to helpers
            //
            m_relayWorkerHelper.AddCompleteHandler(RelayWorkerHelper.RelayWorkerHelperWorkerType.GET_FLASH_SETTINGS, new RunWorkerCompletedEventHandler(GetFlashTableComplete));
            // Each of the four worker types gets one completion handler and one progress handler.
            // These private methods are the only route by which worker results reach this view
            // model.
            m_relayWorkerHelper.AddProgressHandler(RelayWorkerHelper.RelayWorkerHelperWorkerType.GET_FLASH_SETTINGS, new ProgressChangedEventHandler(GetFlashTableProgress));
            m_relayWorkerHelper.AddCompleteHandler(RelayWorkerHelper.RelayWorkerHelperWorkerType.WRITE_FLASH_SETTINGS, new RunWorkerCompletedEventHandler(WriteFlashTableComplete));
            m_relayWorkerHelper.AddProgressHandler(RelayWorkerHelper.RelayWorkerHelperWorkerType.WRITE_FLASH_SETTINGS, new ProgressChangedEventHandler(WriteFlashTableProgress));
            m_relayWorkerHelper.AddCompleteHandler(RelayWorkerHelper.RelayWorkerHelperWorkerType.MAKE_PERMENANT, new RunWorkerCompletedEventHandler(MakePermanentComplete));
            m_relayWorkerHelper.AddProgressHandler(RelayWorkerHelper.RelayWorkerHelperWorkerType.MAKE_PERMENANT, new ProgressChangedEventHandler(MakePermanentProgress));
            m_relayWorkerHelper.AddCompleteHandler(RelayWorkerHelper.RelayWorkerHelperWorkerType.NODE_CONFIG, new RunWorkerCompletedEventHandler(NodeConfigComplete));
            m_relayWorkerHelper.AddProgressHandler(RelayWorkerHelper.RelayWorkerHelperWorkerType.NODE_CONFIG, new ProgressChangedEventHandler(NodeConfigProgress));
        

            //
            //   Initialize Collections
            //
            m_relayCounters = new ObservableCollection<RelayCounterViewModel>();
            m_relaySettings = new ObservableCollection<RelaySettingsViewModel>();
            //
            //   Initialize private members
            //
            m_model = model;
            // The model is also passed to the base class; the base class's Model property is what
            // the rest of the class reads.
            m_handler = handler;
        }  // Constructor
        /// <summary>
        /// Method to handle the results from the RelayWorkerHelper Get Flash Table
        /// </summary>
        private void GetFlashTableComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // Reset the lists of counters, count lines and relays
            Model.CurrentVirtualBlackfinGroup.Counters.Reset();
            // All three lists are reset before parsing so that entries from an earlier read or
            // another group are not carried over.
            Model.CurrentVirtualBlackfinGroup.CountLines.Reset();
            Model.CurrentVirtualBlackfinGroup.Relay.Reset();

            // Convert the flash table entries into counters, count lines and outputs
            Model.CurrentVirtualBlackfinGroup.Counters.ParseFlashEntries(Model.CurrentVirtualBlackfinGroup.Master.FlashTable.FlashEntries, Model.CurrentVirtualBlackfinGroup.Master.Build);
            // Counters and count lines are parsed first because the relay parse takes both
            // finished lists as arguments; changing this order would hand the relay parse stale or
            // empty lists.
            Model.CurrentVirtualBlackfinGroup.CountLines.ParseFlashSettings(Model.CurrentVirtualBlackfinGroup.Master.FlashTable.FlashEntries, Model.CurrentVirtualBlackfinGroup.Master.Build);
            // The last argument is true only when the master's Board string equals "Relay"
            // exactly, with case counted.
            Model.CurrentVirtualBlackfinGroup.Relay.ParseFlashSettings(Model.CurrentVirtualBlackfinGroup.Master.FlashTable.FlashEntries, Model.CurrentVirtualBlackfinGroup.Master.Build, Model.CurrentVirtualBlackfinGroup.CountLines.CountLines, Model.CurrentVirtualBlackfinGroup.Counters.Counters, Model.CurrentVirtualBlackfinGroup.Master.Board == "Relay");

            // Create view models from the model elements
            m_relaySettings.Clear();
            // Each view model wraps one model element and gets this view model as its parent, so
            // child edits can call back here, for example UpdateProgrammed.
            foreach (RelaySettingsModel rsm in Model.CurrentVirtualBlackfinGroup.Relay.RelaySettings)
                m_relaySettings.Add(new RelaySettingsViewModel(Model, m_handler, this, rsm));

            m_relayCounters.Clear();
            foreach (RelayCounterModel rcm in Model.CurrentVirtualBlackfinGroup.Relay.RelayCounters)
                m_relayCounters.Add(new RelayCounterViewModel(Model, m_handler, this, rcm));

            NotifyPropertyChanged("RelayCounters");
            NotifyPropertyChanged("RelaySettings");
            // RelayPresent is a computed property, so it is announced by name here because the
            // master may have changed.
            NotifyPropertyChanged("RelayPresent");
            NotifyPropertyChanged("RelaySettingsPresent");

            // With an empty list, CurrentRelaySettings keeps whatever value it had before.
            if (m_relaySettings.Count > 0)
                CurrentRelaySettings = m_relaySettings[0];

            // Lets the other view models refresh from the model that was just rebuilt.
            Model.UpdateViewModels();

            // Notify subscribers
            if (GetFlashTableCompleteEvent != null)
                GetFlashTableCompleteEvent(e.Result != null);

            // Set after subscribers have been told, whatever the pass flag was; the setter raises
            // the "Programmed" notification itself.
            Programmed = true;
            NotifyPropertyChanged("Permanent");
        }
        /// <summary>
        /// Method to handle progress from the RelayWorkerHelper Get Flash Table
        /// </summary>
        private void GetFlashTableProgress(object sender, ProgressChangedEventArgs e)
        {
            // Notify subscribers
            if (GetFlashTableProgressEvent != null)
                GetFlashTableProgressEvent(e.ProgressPercentage);
        }
        /// <summary>
        /// Method to handle the results from the RelayWorkerHelper Write Flash Table
        /// </summary>
        private void WriteFlashTableComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // On a failed write the view models are not updated, but the completion event is
            // still raised with a false flag.
            if (e.Result != null)
            {
                Model.UpdateViewModels();
            }

            // Notify subscribers
            if (WriteFlashTableCompleteEvent != null)
                WriteFlashTableCompleteEvent(e.Result != null);

            // Raised whether the write passed or failed, so bound controls re-read both flash
            // table flags.
            NotifyPropertyChanged("Permanent");
            NotifyPropertyChanged("Programmed");
        }
        /// <summary>
        /// Method to handle progress from the RelayWorkerHelper Write Flash Table
        /// </summary>
        private void WriteFlashTableProgress(object sender, ProgressChangedEventArgs e)
        {
            // Notify subscribers
            if (WriteFlashTableProgressEvent != null)
                WriteFlashTableProgressEvent(e.ProgressPercentage);
        }
        /// <summary>
        /// Method to handle the results from the RelayWorkerHelper Make Permanent
        /// </summary>
        private void MakePermanentComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // Subscribers hear of both success and failure through the pass flag.
            if (MakePermanentCompleteEvent != null)
                MakePermanentCompleteEvent(e.Result != null);

            // Raised on both outcomes, so the display shows the flag as the flash table now holds
            // it.
            NotifyPropertyChanged("Permanent");
        }
        /// <summary>
        /// Method to handle progress from the RelayWorkerHelper Make Permanent
        /// </summary>
        private void MakePermanentProgress(object sender, ProgressChangedEventArgs e)
        {
            // Notify subscribers
            if (MakePermanentProgressEvent != null)
                MakePermanentProgressEvent(e.ProgressPercentage);
        }
        /// <summary>
        /// Method to handle the results from the RelayWorkerHelper NodeConfig
        /// </summary>
        private void NodeConfigComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // Clear all the slaves for all the modules
            foreach (VirtualBlackfin vbf in Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins)
                vbf.TargetList.Clear();

            // Reset the virtual Blackfin Groups
            Model.CurrentVirtualBlackfinGroup.RefreshVirtualBlackfinGroup();

            // Update the Connected Device with the new Unit Device
            Model.ConnectedDevice.MasterUnitUpdated();
            // The connected device is told about both the master and the virtual Blackfin list
            // after the group refresh, so it sees the rebuilt group.
            Model.ConnectedDevice.VirtualBlackfinUpdate();

            // SwitchOnStreams is optional on the model; when nothing is assigned, this step is
            // skipped.
            if (Model.SwitchOnStreams != null)
                Model.SwitchOnStreams();

            // Turn on streaming for this Mater
            Model.CurrentVirtualBlackfinGroup.Master.ToggleStream(Commands.PEOPLE_COUNTER, true);  // 48 QCounts
            Model.CurrentVirtualBlackfinGroup.Master.ToggleStream(Commands.RETRACKER_TGT, true);     // 40 CountResults

            // Reset the lists of counters, count lines and relays
            Model.CurrentVirtualBlackfinGroup.Counters.Reset();
            // From here on the steps match GetFlashTableComplete, including the rule that counters
            // and count lines are parsed before relays. Unlike that handler, this one does not set
            // Programmed.
            Model.CurrentVirtualBlackfinGroup.CountLines.Reset();
            Model.CurrentVirtualBlackfinGroup.Relay.Reset();

            // Convert the flash table entries into counters, count lines and outputs
            Model.CurrentVirtualBlackfinGroup.Counters.ParseFlashEntries(Model.CurrentVirtualBlackfinGroup.Master.FlashTable.FlashEntries, Model.CurrentVirtualBlackfinGroup.Master.Build);
            Model.CurrentVirtualBlackfinGroup.CountLines.ParseFlashSettings(Model.CurrentVirtualBlackfinGroup.Master.FlashTable.FlashEntries, Model.CurrentVirtualBlackfinGroup.Master.Build);
            // As in the read handler, the relay parse uses the count-line and counter lists filled
            // by the two lines above.
            Model.CurrentVirtualBlackfinGroup.Relay.ParseFlashSettings(Model.CurrentVirtualBlackfinGroup.Master.FlashTable.FlashEntries, Model.CurrentVirtualBlackfinGroup.Master.Build, Model.CurrentVirtualBlackfinGroup.CountLines.CountLines, Model.CurrentVirtualBlackfinGroup.Counters.Counters, Model.CurrentVirtualBlackfinGroup.Master.Board == "Relay");

            // Create view models from the model elements
            m_relaySettings.Clear();
            // The view models are rebuilt from scratch, so earlier instances and their unsaved
            // edits are dropped.
            foreach (RelaySettingsModel rsm in Model.CurrentVirtualBlackfinGroup.Relay.RelaySettings)
                m_relaySettings.Add(new RelaySettingsViewModel(Model, m_handler, this, rsm));

            m_relayCounters.Clear();
            foreach (RelayCounterModel rcm in Model.CurrentVirtualBlackfinGroup.Relay.RelayCounters)
                m_relayCounters.Add(new RelayCounterViewModel(Model, m_handler, this, rcm));

            NotifyPropertyChanged("RelayCounters");
            NotifyPropertyChanged("RelaySettings");
            NotifyPropertyChanged("RelayPresent");
            NotifyPropertyChanged("RelaySettingsPresent");

            // Selects the first relay settings entry when there is one, as after a read.
            if (m_relaySettings.Count > 0)
                CurrentRelaySettings = m_relaySettings[0];

            Model.UpdateViewModels();
            // Subscribers are told last, after the model, the collections and the flags have all
            // been refreshed.
            NotifyPropertyChanged("Permanent");

            // Notify subscribers
            if (NodeConfigCompleteEvent != null)
                NodeConfigCompleteEvent(e.Result != null);
        }
        /// <summary>
        /// Method to handle progress from the RelayWorkerHelper NodeConfig
        /// </summary>
        private void NodeConfigProgress(object sender, ProgressChangedEventArgs e)
        {
            // Notify subscribers
            if (NodeConfigProgressEvent != null)
                NodeConfigProgressEvent(e.ProgressPercentage);
        }


        /// <summary>
        /// Method to initiate the background worker to load flash
        /// </summary>
        public void GetFlashSettings()
        {
            // Only the master is put in the payload; no Entries list is built for a read.
            FlashEntriesUpdate feu = new FlashEntriesUpdate();
            feu.VBF = Model.CurrentVirtualBlackfinGroup.Master;
            m_relayWorkerHelper.StartGetFlashTableWorker(feu);
        }
        /// <summary>
        /// Method to initiate the background worker to write flash
        /// </summary>
        public void WriteFlashSettings()
        {
            // Unlike GetFlashSettings, this method and MakePermanent throw when there is no model
            // instead of failing later on a null reference.
            if (Model == null)
                throw new Exception("RelayViewModel WriteFlashSettings Model null");

            // Each counter's settings are applied to its model first, so the flash entries built
            // below reflect the current edits.
            foreach (RelayCounterViewModel rcvm in RelayCounters)
                rcvm.CounterModel.ApplySettings();

            FlashEntriesUpdate feu = new FlashEntriesUpdate();
            feu.VBF = Model.CurrentVirtualBlackfinGroup.Master;
            feu.Entries = new List<BlackfinFlashEntry>();
            // Relay entries are built with the current count lines, because the relay output
            // refers to them.
            feu.Entries.AddRange(Model.CurrentVirtualBlackfinGroup.Relay.CreateFlashEntries(Model.CurrentVirtualBlackfinGroup.Master.Build, Model.CurrentVirtualBlackfinGroup.CountLines.CountLines));
            feu.Entries.AddRange(Model.CurrentVirtualBlackfinGroup.Counters.CreateFlashEntries(Model.CurrentVirtualBlackfinGroup.Master.Build));

            // Count-line entries are added only when the master's build is not greater than
            // CANIOSupportMinBuildVersion. For a master with a greater build, the payload holds
            // relay and counter entries only.
            if (!BuildVersionValidator.BuildRevisionGreaterThan(Model.CurrentVirtualBlackfinGroup.Master.Build, BuildVersionValidator.CANIOSupportMinBuildVersion))
                feu.Entries.AddRange(Model.CurrentVirtualBlackfinGroup.CountLines.CreateFlashEntries(Model.CurrentVirtualBlackfinGroup.Master.Build));

            // The order of entries in the payload is relays, then counters, then count lines when
            // included.
            m_relayWorkerHelper.StartWriteFlashTableWorker(feu);
        }
        /// <summary>
        /// Method to make the flash settings for all the slaves
        /// </summary>
        public void MakePermanent()
        {
            if (Model == null)
                throw new Exception("RelayViewModel MakePermanent Model null");

            // The group's virtual Blackfins are copied into a new list, so the worker gets its own
            // list even if the group's collection changes later.
            List<VirtualBlackfin> vbfs = new List<VirtualBlackfin>();
            foreach (VirtualBlackfin vbf in Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins)
                vbfs.Add(vbf);

            m_relayWorkerHelper.StartMakePermanentWorker(vbfs);
        }
        /// <summary>
        /// After an address change, the current group needs to be flashed to the Blackfin and its slaves
        /// </summary>
        internal void SetRelayMasterCurrentGroup(VirtualBlackfin virtualBlackfin)
        {
            FlashEntriesUpdate masterINEntries = new FlashEntriesUpdate();
            List<FlashEntriesUpdate> slavesINEntries = new List<FlashEntriesUpdate>();
            // The model fills the master payload and the slave list that are passed in; both are
            // used only after this call returns.
            Model.SetRelayMasterCurrentGroup(virtualBlackfin, masterINEntries, slavesINEntries);

            // The master's payload goes first and the slaves follow in the order the model
            // returned, so the worker receives them in that order.
            List<FlashEntriesUpdate> feus = new List<FlashEntriesUpdate>();
            feus.Add(masterINEntries);
            foreach (FlashEntriesUpdate feu in slavesINEntries)
                feus.Add(feu);

            m_relayWorkerHelper.StartNodeConfigWorker(feus);
        }

        //
        //   Property Accessors
        //
        public bool RelayPresent
        {
            get
            {
                // The group is null-checked but its Master is not, so a group with no master would
                // throw here.
                if (Model == null || Model.CurrentVirtualBlackfinGroup == null)
                    return false;

                // Exact, case-sensitive match against the Board string, the same test the parses
                // use.
                return "Relay" == Model.CurrentVirtualBlackfinGroup.Master.Board;
            }
        }
        /// <summary>
        /// Method to validate the relay counters
        /// </summary>
        public bool ValidateValues()
        {
            // Validate counters
            foreach (RelayCounterViewModel rcvm in RelayCounters)
            {
                // Unlike Programmed, this check ignores Enabled and HeartbeatEnabled: any failure
                // fails validation. Empty collections pass.
                if (rcvm.FailedValidation)
                    return false;
            }

            // Validate relay settings
            foreach (RelaySettingsViewModel rsvm in RelaySettings)
            {
                // Both heartbeat values are checked on every settings entry.
                if (rsvm.HeartbeatPeriodValidationFailed || rsvm.HeartbeatPulseWidthValidationFailed)
                    return false;
            }

            // Reached only when no counter and no settings entry has failed.
            return true;
        }
        /// <summary>
        /// Method to validate that every enabled register has a relay selected
        /// </summary>
        public bool ValidateCounters()
        {
            // Validate counters
            foreach (RelayCounterViewModel rcvm in RelayCounters)
            {
                // No relay selected so show message and return false
                if (rcvm.Enabled && rcvm.SelectedRelay == null)
                {
                	// Only the first enabled register without a relay is reported; the method
                	// stops there, so the user sees at most one message per call.
                	ShowMessageBox(string.Format("Register '{0}' must have a relay selected.", rcvm.Name));

                    return false;
                }
            }

            // Disabled registers never block this check, and an empty list passes.
            return true;
        }

        /// <summary>
        /// Method to update the GUI on whether the group was programmed
        /// </summary>
        public void UpdateProgrammed()
        {
            // The Programmed getter depends on child validation state that raises no notification
            // here, so callers use this to make bound controls read the getter again.
            NotifyPropertyChanged("Programmed");
        }
        #endregion Class Methods
    } // Class
} // Namespace
