/*
 * Backs the dialog that builds or edits a summation counter from other counters of the current
 * group, each flagged as a negative or positive contribution. InitViewModel must run first. It
 * stores the counter being edited, or null, and fills CountersInUse and CountersNotInUse.
 * AddCounter and RemoveCounter move entries between the two, wrapping each in the view model type
 * of its target list. On confirm, CreateNewCounter or EditCounter builds a SumCounterParserInfo
 * from CountersInUse, updates the group's Counters through SumCounterParser, and starts a flash
 * write whose progress and completion return through handlers wired in the constructor.
 */
namespace PeopleCounterSetupTool.ViewModels
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using PeopleCounterModel;
    using PeopleCounterModel.Comms.Helpers;


    /// <summary>
    /// A View model which supports the Add / Edit summation counter dialog
    /// </summary>
    public class AddSummationViewModel : AddCounterViewModelBase
    {
        #region Constants
        public const ushort MAX_COUNTERS = 8;
        #endregion

        #region Delegates
        /// <summary>
        /// Hide the process control system
        /// </summary>
        public Action HideProcessControl;
        #endregion

        #region Members
        /// <summary>
        /// The counter being edited, null when creating a new counter
        /// </summary>
        private IndividualCounterModel m_counterModel;

        /// <summary>
        /// Helper used to write the settings to flash
        /// </summary>
        private readonly FlashCommsHelper m_flashCommsHelper;
        #endregion

        #region Properties
        /// <summary>
        /// All the possible groups of counters
        /// </summary>
        public ObservableCollection<IndividualSumCounterViewModel> CountersInUse { get; set; }

        /// <summary>
        /// All the groups not in use
        /// </summary>
        public ObservableCollection<IndividualCounterViewModel> CountersNotInUse { get; set; }

        /// <summary>
        /// All the groups not in use which are currently selected
        /// </summary>
        public IndividualCounterViewModel SelectedCounterNotInUse { get; set; }

        /// <summary>
        /// All the groups in use which are currently selected
        /// </summary>
        public IndividualSumCounterViewModel SelectedCounterInUse { get; set; }

        /// <summary>
        /// We need to test if at least one counter is added
        /// </summary>
        public bool InsufficientCountersAdded
        {
            get
            {
                // A summation needs at least one counter, so this is true only while CountersInUse
                // is empty.
                return this.CountersInUse.Count < 1;
            }
        }
        #endregion

        #region Methods

        #region Public Methods
        /// <summary>
        /// Validity check
        /// </summary>
        protected override bool IsFormValid()
        {
            // The form is valid only when the base class checks pass and at least one counter is
            // in use.
            return (base.IsFormValid() && !this.InsufficientCountersAdded);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="model">Model</param>
        /// <param name="handler">Handler for the display message box</param>
        internal AddSummationViewModel(PeopleCounterModelMain model, PeopleCounterViewModelBase.DisplayDialogHandler handler)
            : base(model, handler)
        {
            // Both collections are created here. InitViewModel and the add and remove methods only
            // clear and refill them, so bindings to these instances stay current.
            this.CountersInUse = new ObservableCollection<IndividualSumCounterViewModel>();
            this.CountersNotInUse = new ObservableCollection<IndividualCounterViewModel>();

            // Configure the helper that writes the flash entries
            FlashCommsHelperSetEntriesTask writeFlashTask = new FlashCommsHelperSetEntriesTask();
            // One helper is built per view model, with handlers and a single set-entries task
            // registered once. Each WriteFlashSettings call reuses it with a new payload.
            this.m_flashCommsHelper = new FlashCommsHelper();
            this.m_flashCommsHelper.AddCompleteHandler(WriteFlashSettingsComplete);
            this.m_flashCommsHelper.AddProgressHandler(WriteFlashSettingsProgress);
            this.m_flashCommsHelper.AddTask(writeFlashTask);
        }

        /// <summary>
        /// Public function to create a new group
        /// </summary>
        internal void InitViewModel(IndividualCounterModel counter)
        {
            // All guards run before the collections are cleared, so a call that throws leaves the
            // previous state unchanged.
            if (this.Model == null)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " Model can not be null");
            }
            if (this.Model.CurrentVirtualBlackfinGroup == null)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " Model.CurrentVirtualBlackfinGroup can not be null");
            }
            if (this.Model.CurrentVirtualBlackfinGroup.CountLines == null)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " Model.CurrentVirtualBlackfinGroup.CountLines can not be null");
            }

            // Clear
            this.CountersInUse.Clear();
            // Both lists are emptied so repeated initialisation does not keep entries from an
            // earlier session.
            this.CountersNotInUse.Clear();

            // EditCounter reads this stored counter; null means create mode.
            this.m_counterModel = counter;
            if (counter != null)
            {
                // Extract the information parser for this
                SumCounterParserInfo sumInfo = SumCounterParser.ExtractSumCounterInformation(this.Model.CurrentVirtualBlackfinGroup.Counters, counter);

                // Populate the segments with the provided data
                this.CounterName = sumInfo.CounterName;
                // Each extracted group becomes an in-use row whose initial sign comes from its
                // Subtraction flag.
                foreach (SumCounterParserInfo.CounterGroup line in sumInfo.CounterList)
                {
                    this.CountersInUse.Add(new IndividualSumCounterViewModel(line.CounterModel, line.Subtraction));
                }

                // Populate the segments not in used
                foreach (IndividualCounterModel countermodel in this.Model.CurrentVirtualBlackfinGroup.Counters.Counters)
                {
                    // addCounter is set true when the counter already appears in the extracted
                    // CounterList, and such counters are skipped. The inner loop does not stop
                    // early, so every group is compared.
                    bool addCounter = false;
                    foreach (SumCounterParserInfo.CounterGroup line in sumInfo.CounterList)
                    {
                        if (line.CounterModel.Equals(countermodel))
                        {
                            // It is already in the list
                            addCounter = true;
                        }
                    }

                    // Add it if it is not in use, is not a summation and is not this counter
                    if (!addCounter &&
                        countermodel.CounterType != AvailableCounterTypes.SUMMATION &&
                        !countermodel.Equals(counter))
                    {
                        // A counter is offered only if it is not already in the sum, is not of
                        // type SUMMATION, and is not the counter being edited.
                        this.CountersNotInUse.Add(new IndividualCounterViewModel(countermodel));
                    }
                }
            }
            else
            {
                // Create mode starts with a blank name and nothing in use. Every non-summation
                // counter in the group is offered.
                this.CounterName = string.Empty;
                foreach (IndividualCounterModel countermodel in this.Model.CurrentVirtualBlackfinGroup.Counters.Counters)
                {
                    if (countermodel.CounterType != AvailableCounterTypes.SUMMATION)
                    {
                        this.CountersNotInUse.Add(new IndividualCounterViewModel(countermodel));
                    }
                }
            }

            // Update selections
            if (this.CountersNotInUse.Count > 0)
            {
                // Only the available list gets a default selection. SelectedCounterInUse is not
                // assigned here.
                this.SelectedCounterNotInUse = this.CountersNotInUse.First();
                this.NotifyPropertyChanged("SelectedCounterNotInUse");
            }
            this.NotifyPropertyChanged("InsufficientCountersAdded");

            string newCounterNameError = string.Empty;
            // Runs the base class's name validation on the loaded name, so the dialog shows the
            // name's state immediately.
            this.ValidateCounterName("CounterName", "Value must not be empty and must be less than 23 characters", this.m_counterName, out newCounterNameError, true);
            // A null property name tells bindings that every property may have changed.
            this.NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Edit the counter
        /// </summary>
        internal void EditCounter()
        {
            // Only valid after InitViewModel with an existing counter; in create mode this throws.
            if (this.m_counterModel == null)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " m_counterModel can not be null");
            }
            if (this.Model == null)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " Model can not be null");
            }
            if (this.Model.CurrentVirtualBlackfinGroup == null)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " Model.CurrentVirtualBlackfinGroup can not be null");
            }
            if (this.Model.CurrentVirtualBlackfinGroup.CountLines == null)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " Model.CurrentVirtualBlackfinGroup.CountLines can not be null");
            }

            // Extract this group
            SumCounterParserInfo sumInfo = SumCounterParser.ExtractSumCounterInformation(this.Model.CurrentVirtualBlackfinGroup.Counters, this.m_counterModel);

            // Copy in the details
            sumInfo.CounterName = this.CounterName;
            // The extracted settings are reused so unedited fields carry over. Only the name and
            // the counter list are replaced, in the on-screen order of CountersInUse.
            sumInfo.CounterList.Clear();
            foreach (IndividualSumCounterViewModel viewModel in this.CountersInUse)
            {
                // Each row's NegativeContribution is copied to the group's Subtraction flag. For
                // example, rows A (false) and B (true) give groups {A, Subtraction false} and {B,
                // Subtraction true}.
                sumInfo.CounterList.Add(new SumCounterParserInfo.CounterGroup { CounterModel = viewModel.Model, Subtraction = viewModel.NegativeContribution });
            }

            // Create the group
            try
            {
                // ModifySumCounter updates the counter within the group's Counters, which
                // WriteFlashSettings then turns into flash entries. An InvalidScriptStackException
                // skips the write.
                SumCounterParser.ModifySumCounter(this.Model.CurrentVirtualBlackfinGroup.Counters, this.m_counterModel, sumInfo);

                // Update the viewModel
                this.WriteFlashSettings();
            }
            catch (InvalidScriptStackException ex)
            {
                // No flash write started, so no completion callback will follow. The progress
                // display is hidden here.
                this.ShowMessageBox("Error modifying register " + ex.Message);

                // Hide the progress control
                if (this.HideProcessControl != null)
                {
                    this.HideProcessControl();
                }
            }
        }

        /// <summary>
        /// Create a new group
        /// </summary>
        internal void CreateNewCounter()
        {
            // Create needs only the group's Counters collection and the dialog state.
            if (this.Model == null)
            {
                throw new NullReferenceException(MethodBase.GetCurrentMethod().Name + " Model can not be null");
            }
            if (this.Model.CurrentVirtualBlackfinGroup == null)
            {
                throw new NullReferenceException(MethodBase.GetCurrentMethod().Name + " Model.CurrentVirtualBlackfinGroup can not be null");
            }
            if (this.Model.CurrentVirtualBlackfinGroup.Counters == null)
            {
                throw new NullReferenceException(MethodBase.GetCurrentMethod().Name + " Model.CurrentVirtualBlackfinGroup.Counters can not be null");
            }

            // Create the config
            SumCounterParserInfo sumInfo = new SumCounterParserInfo();
            // A new info object is built from the entered name and each in-use row with its sign.
            sumInfo.CounterName = this.CounterName;
            foreach (IndividualSumCounterViewModel viewModel in this.CountersInUse)
            {
                sumInfo.CounterList.Add(new SumCounterParserInfo.CounterGroup { CounterModel = viewModel.Model, Subtraction = viewModel.NegativeContribution });
            }

            // Create the group
            try
            {
                IndividualCounterModel newModel = SumCounterParser.CreateSumCounter(this.Model.CurrentVirtualBlackfinGroup.Counters, sumInfo);
                // A null result from CreateSumCounter is reported as a lack of free registers.
                // Nothing is written, and the progress control is hidden before returning.
                if (newModel == null)
                {
                    this.ShowMessageBox("Not enough free registers");

                    // Hide the progress control
                    if (this.HideProcessControl != null)
                    {
                        this.HideProcessControl();
                    }

                    // Return
                    return;
                }

                // Update the viewModel
                this.WriteFlashSettings();
            }
            catch (InvalidScriptStackException ex)
            {
                this.ShowMessageBox("Error creating register " + ex.Message);

                // Hide the progress control
                if (this.HideProcessControl != null)
                {
                    this.HideProcessControl();
                }
            }
        }
        #endregion

        #region Flash Methods
        /// <summary>
        /// Write the settings to flash
        /// </summary>
        private void WriteFlashSettings()
        {
            // The payload targets the group's Master device and carries the entries for all of the
            // group's counters, generated for Master.Build. An entry with KeyID 0xFFFF is always
            // appended last.
            FlashCommsHelperPayload payload = new FlashCommsHelperPayload();
            payload.VBFs.Add(this.Model.CurrentVirtualBlackfinGroup.Master);
            payload.FlashEntries.AddRange(this.Model.CurrentVirtualBlackfinGroup.Counters.CreateFlashEntries(this.Model.CurrentVirtualBlackfinGroup.Master.Build));
            payload.FlashEntries.Add(new DorlaTia.BlackfinCore.BlackfinFlashEntry { KeyID = 0xFFFF });
            this.m_flashCommsHelper.StartFlashCommsOperation(payload);
        }

        /// <summary>
        /// Write the settings completed
        /// </summary>
        private void WriteFlashSettingsComplete(object obj, RunWorkerCompletedEventArgs args)
        {
            // An exception or a non-null Result reports failure. Only a null Result reports
            // success and refreshes the model's view models.
            if (args.Error != null)
            {
                // Error
                this.ProgramCompleted(false);
                return;
            }
            else if (args.Result == null)
            {
                // Success
                this.ProgramCompleted(true);

                // Refresh
                this.Model.UpdateViewModels();
            }
            else
            {
                // Failure
                this.ProgramCompleted(false);
                return;
            }
        }

        /// <summary>
        /// Write the setting progress
        /// </summary>
        private void WriteFlashSettingsProgress(object sender, ProgressChangedEventArgs e)
        {
            // Forwards the helper's progress percentage to the base class's progress display.
            this.ProgramProcessUpdate(e.ProgressPercentage);
        }
        #endregion

        #region Group Management
        /// <summary>
        /// Add a counter
        /// </summary>
        internal void AddCounter()
        {
            // Does nothing without an available counter and a selection. The counter is wrapped in
            // a new sum row whose NegativeContribution starts false, so a removed and re-added
            // counter always comes back with that flag cleared.
            if ((this.CountersNotInUse.Count > 0) && (this.SelectedCounterNotInUse != null))
            {
                // Does this exist?
                int index = this.CountersNotInUse.IndexOf(this.SelectedCounterNotInUse);

                // Extract out the stats
                IndividualSumCounterViewModel sumViewModel = new IndividualSumCounterViewModel(this.SelectedCounterNotInUse.Model, false);

                // Remove this
                this.CountersNotInUse.Remove(this.SelectedCounterNotInUse);

                // Add this
                this.CountersInUse.Add(sumViewModel);

                // Reset selection
                if (this.CountersNotInUse.Count > 0)
                {
                    // The available selection moves to the first remaining counter. When the list
                    // empties, it still refers to the moved counter, and the Count check at the
                    // top prevents a repeat add.
                    this.SelectedCounterNotInUse = this.CountersNotInUse.First();
                    this.NotifyPropertyChanged("SelectedCounterNotInUse");
                }
                // The new row becomes the in-use selection so its sign can be set straight away.
                this.SelectedCounterInUse = sumViewModel;
                this.NotifyPropertyChanged("SelectedCounterInUse");

                // Update state
                this.NotifyPropertyChanged("OKEnabled");
                // Lets the view re-evaluate the OK button and the warning after the in-use count
                // changes.
                this.NotifyPropertyChanged("InsufficientCountersAdded");
            }
        }

        /// <summary>
        /// Remove a count
        /// </summary>
        internal void RemoveCounter()
        {
            // Ensure we are not removing the available count
            if (this.CountersInUse.Count > 0 && this.SelectedCounterInUse != null)
            {
                // Does this exist?
                int index = this.CountersInUse.IndexOf(this.SelectedCounterInUse);

                // Extract out the stats
                IndividualCounterViewModel viewModel = new IndividualCounterViewModel(this.SelectedCounterInUse.Model);

                // Remove this
                this.CountersInUse.Remove(this.SelectedCounterInUse);

                // Add this
                this.CountersNotInUse.Add(viewModel);

                // Sort the CountersNotInUse
                List<IndividualCounterViewModel> countersNotInUseAsList = new List<IndividualCounterViewModel>();
                // A fresh IndividualCounterViewModel replaces the sum row, dropping its sign. The
                // available list is then rebuilt in place, ordered by CounterIndex. The copy is
                // needed because OrderBy is deferred and LinesNotInUse-style in-place clearing
                // would otherwise empty the source. For example, [0, 3] with counter 1 returned
                // becomes [0, 1, 3].
                foreach (IndividualCounterViewModel list in this.CountersNotInUse)
                {
                    countersNotInUseAsList.Add(list);
                }
                var sortedCounters = countersNotInUseAsList.OrderBy(l => l.CounterIndex);
                this.CountersNotInUse.Clear();
                foreach (var counter in sortedCounters)
                {
                    this.CountersNotInUse.Add(counter);
                }

                // Reset selection
                if (this.CountersInUse.Count > 0)
                {
                    // The in-use selection falls back to the first remaining row. If none remain,
                    // SelectedCounterInUse still refers to the removed row, and the Count check at
                    // the top stops a repeat remove.
                    this.SelectedCounterInUse = this.CountersInUse.First();
                    this.NotifyPropertyChanged("SelectedCounterInUse");
                }
                // The returned counter is selected in the available list.
                this.SelectedCounterNotInUse = viewModel;
                this.NotifyPropertyChanged("SelectedCounterNotInUse");

                // Update state
                this.NotifyPropertyChanged("OKEnabled");
                // Lets the view re-evaluate the OK button and the warning after the in-use count
                // changes.
                this.NotifyPropertyChanged("InsufficientCountersAdded");
            }
        }
        #endregion

        #endregion
    }
}
