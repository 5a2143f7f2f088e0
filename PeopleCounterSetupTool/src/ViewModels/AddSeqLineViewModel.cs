/*
 * Backs the dialog that builds or edits a sequence counter from an ordered list of count lines.
 * InitViewModel must run first. It stores the counter being edited, or null for a new one, and
 * splits the group's lines into LinesInUse and LinesNotInUse. AddLine, RemoveLine and
 * ReorderLinesInUse then move entries between and within the two collections, raising change
 * notifications for the bound view. On confirm, CreateNewCounter or EditCounter turns LinesInUse,
 * in its current order, into a SeqCounterParserInfo and updates the group's Counters through
 * SeqCounterParser. It then starts a flash write whose progress and completion come back through
 * the handlers wired in the constructor.
 */
namespace PeopleCounterSetupTool.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.ComponentModel;
    using System.Collections.ObjectModel;

    using PeopleCounterModel;
    using PeopleCounterModel.Comms.Helpers;


    /// <summary>
    /// A View model which supports the Add / Edit individual line dialog
    /// </summary>
    public class AddSeqLineViewModel : AddCounterViewModelBase
    {
        #region Constants
        public const ushort MAX_LINES = 8;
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
        /// All the lines used by the counter
        /// </summary>
        public ObservableCollection<IndividualCountLineViewModel> LinesInUse { get; private set; }

        /// <summary>
        /// All the lines not in use
        /// </summary>
        public ObservableCollection<IndividualCountLineViewModel> LinesNotInUse { get; private set; }

        /// <summary>
        /// The line not in use which is currently selected
        /// </summary>
        public IndividualCountLineViewModel SelectedLineNotInUse { get; set; }

        /// <summary>
        /// The line in use which is currently selected
        /// </summary>
        public IndividualCountLineViewModel SelectedLineInUse { get; set; }

        /// <summary>
        /// We need to test if two lines are added
        /// </summary>
        public bool InsufficientLinesAdded
        {
            get
            {
                // A sequence needs at least two lines, so this stays true for 0 or 1 lines in use.
                // For example, after adding one line it is still true and IsFormValid keeps the
                // form invalid; the second AddLine makes it false.
                return this.LinesInUse.Count < 2;
            }
        }

        /// <summary>
        /// True when there are no more lines available
        /// </summary>
        public bool InsufficientLines
        {
            get
            {
                // Becomes true once every offered line has been moved into LinesInUse. AddLine and
                // RemoveLine re-raise its notification because the value depends only on the count
                // of LinesNotInUse.
                return this.LinesNotInUse.Count == 0;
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
            // The form is valid only when the base class checks pass and at least two lines are in
            // use.
            return (base.IsFormValid() && !this.InsufficientLinesAdded);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="model">Model</param>
        /// <param name="handler">Handler for the display message box</param>
        internal AddSeqLineViewModel(PeopleCounterModelMain model, PeopleCounterViewModelBase.DisplayDialogHandler handler)
            : base(model, handler)
        {
            // Both collections are created once here and afterwards only cleared and refilled. The
            // setters are private, so the view's bindings keep pointing at the same instances for
            // the life of the dialog.
            this.LinesInUse = new ObservableCollection<IndividualCountLineViewModel>();
            this.LinesNotInUse = new ObservableCollection<IndividualCountLineViewModel>();

            // Configure the helper that writes the flash entries
            FlashCommsHelperSetEntriesTask writeFlashTask = new FlashCommsHelperSetEntriesTask();
            // One helper is built per view model, with its completion and progress handlers and a
            // single set-entries task registered once. Every later WriteFlashSettings call reuses
            // it with a fresh payload.
            this.m_flashCommsHelper = new FlashCommsHelper();
            this.m_flashCommsHelper.AddCompleteHandler(WriteFlashSettingsComplete);
            this.m_flashCommsHelper.AddProgressHandler(WriteFlashSettingsProgress);
            this.m_flashCommsHelper.AddTask(writeFlashTask);
        }

        /// <summary>
        /// Public function to create a new line
        /// </summary>
        internal void InitViewModel(IndividualCounterModel counter)
        {
            // All guards run before either collection is touched, so a call that throws leaves the
            // previous lists and stored counter unchanged.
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
            this.LinesInUse.Clear();
            // Both lists are emptied so that calling InitViewModel again, for example when
            // reopening the dialog, does not leave duplicate entries from the previous session.
            this.LinesNotInUse.Clear();

            // EditCounter reads this stored counter later; null means the dialog is in create
            // mode.
            this.m_counterModel = counter;
            if (counter != null)
            {
                // Extract the information parser for this
                SeqCounterParserInfo seqInfo = SeqCounterParser.ExtractSeqCounterInformation(this.Model.CurrentVirtualBlackfinGroup.CountLines, counter);

                // Populate the segments with the provided data
                this.CounterName = seqInfo.CounterName;
                // The parser's LineList order becomes the LinesInUse order, and that order is
                // written back on save. Lines already in the sequence are listed without the
                // Enabled or count-mode filter used for the available list. Each line is paired
                // with the counter model that the base class's GetAssociatedCounterModelBasicLine
                // returns for its Index.
                foreach (IndividualCountLineModel line in seqInfo.LineList)
                {
                    IndividualCounterModel counterModel = null;
                    counterModel = this.GetAssociatedCounterModelBasicLine(line.Index);
                    this.LinesInUse.Add(new IndividualCountLineViewModel(null, this.Model, line, counterModel));
                }

                // Populate the segments not in used
                foreach (IndividualCountLineModel line in this.Model.CurrentVirtualBlackfinGroup.CountLines.CountLines)
                {
                    // A group line is offered only when it is not already part of this sequence,
                    // is enabled, and counts in IMMEDIATE or IMMEDIATE_ANTI_DITHER mode. Lines in
                    // any other mode never appear in either list.
                    if (!seqInfo.LineList.Contains(line) && line.Enabled)
                    {
                        if (line.CountMode == CountMode.IMMEDIATE ||
                            line.CountMode == CountMode.IMMEDIATE_ANTI_DITHER)
                        {
                            IndividualCounterModel counterModel = null;
                            counterModel = this.GetAssociatedCounterModelBasicLine(line.Index);
                            this.LinesNotInUse.Add(new IndividualCountLineViewModel(null, this.Model, line, counterModel));
                        }
                    }
                }
            }
            else
            {
                // Create mode starts with a blank name and nothing in use. Every enabled line in
                // an immediate mode goes to the available list.
                this.CounterName = string.Empty;
                foreach (IndividualCountLineModel line in this.Model.CurrentVirtualBlackfinGroup.CountLines.CountLines)
                {
                    if (line.Enabled)
                    {
                        if (line.CountMode == CountMode.IMMEDIATE ||
                            line.CountMode == CountMode.IMMEDIATE_ANTI_DITHER)
                        {
                            IndividualCounterModel counterModel = null;
                            counterModel = this.GetAssociatedCounterModelBasicLine(line.Index);
                            this.LinesNotInUse.Add(new IndividualCountLineViewModel(null, this.Model, line, counterModel));
                        }
                    }
                }
            }

            // Update selections
            if (this.LinesNotInUse.Count > 0)
            {
                // Preselecting the first available line gives AddLine a target straight away. When
                // LinesNotInUse is empty, the selection is left unchanged.
                this.SelectedLineNotInUse = this.LinesNotInUse.First();
                this.NotifyPropertyChanged("SelectedLineNotInUse");
            }
            if (this.LinesInUse.Count > 0)
            {
                this.SelectedLineInUse = this.LinesInUse.First();
                this.NotifyPropertyChanged("SelectedLineInUse");
            }
            // Raised separately because the in-use count has just changed from whatever it was
            // before the clear.
            this.NotifyPropertyChanged("InsufficientLinesAdded");

            string newCounterNameError = string.Empty;
            // Runs the base class's name validation on the freshly loaded name, so the view shows
            // the name's validation state as soon as the dialog opens rather than only after the
            // first edit.
            this.ValidateCounterName("CounterName", "Value must not be empty and must be less than 23 characters", this.m_counterName, out newCounterNameError, true);
            // By INotifyPropertyChanged convention a null property name tells bindings that every
            // property may have changed, refreshing the whole dialog after repopulation.
            this.NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Edit the counter
        /// </summary>
        internal void EditCounter()
        {
            // Only valid after InitViewModel was called with an existing counter. In create mode
            // the stored counter is null and this throws.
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

            // Extract this line
            SeqCounterParserInfo seqInfo = SeqCounterParser.ExtractSeqCounterInformation(this.Model.CurrentVirtualBlackfinGroup.CountLines, this.m_counterModel);

            // Copy in the details
            seqInfo.CounterName = this.CounterName;
            // The counter's current settings are extracted and reused so any fields this dialog
            // does not edit carry over. Only the name and the line list are overwritten, and the
            // line list keeps the LinesInUse order.
            seqInfo.LineList.Clear();
            foreach (IndividualCountLineViewModel viewModel in this.LinesInUse)
            {
                seqInfo.LineList.Add(viewModel.Model);
            }

            // Create the line
            try
            {
                // ModifySeqCounter rewrites the counter inside the group's Counters, and
                // WriteFlashSettings then builds its entries from that same collection. If the
                // parser throws InvalidScriptStackException, the write is skipped.
                SeqCounterParser.ModifySeqCounter(this.Model.CurrentVirtualBlackfinGroup.Counters, this.m_counterModel, seqInfo);

                // Update the viewModel
                this.WriteFlashSettings();
            }
            catch (InvalidScriptStackException ex)
            {
                // No flash write was started, so no completion callback will arrive for this
                // attempt. The progress display is therefore hidden here, after the error message.
                this.ShowMessageBox("Error modifying register " + ex.Message);

                // Hide the progress control
                if (this.HideProcessControl != null)
                {
                    this.HideProcessControl();
                }
            }
        }

        /// <summary>
        /// Create a new line
        /// </summary>
        internal void CreateNewCounter()
        {
            // Create only needs the group's Counters collection and the dialog state; unlike
            // EditCounter, no stored counter is required.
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
            SeqCounterParserInfo seqInfo = new SeqCounterParserInfo();
            // A new info object is filled from scratch with the entered name and the lines in
            // their on-screen order.
            seqInfo.CounterName = this.CounterName;
            foreach (IndividualCountLineViewModel viewModel in this.LinesInUse)
            {
                seqInfo.LineList.Add(viewModel.Model);
            }

            // Create the line
            try
            {
                IndividualCounterModel newModel = SeqCounterParser.CreateSeqCounter(this.Model.CurrentVirtualBlackfinGroup.Counters, seqInfo);
                // A null result from CreateSeqCounter is reported as a lack of free registers.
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
            // The payload targets the group's Master device. It carries the flash entries for all
            // of the group's counters, generated for Master.Build, followed by one extra entry
            // whose KeyID is 0xFFFF, which is always added last.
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
            // There are three outcomes. An exception in args.Error reports failure; a null Result
            // reports success and refreshes the model's view models; any non-null Result reports
            // failure without a refresh.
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
            // Passes the helper's progress percentage straight through to the base class's
            // progress display.
            this.ProgramProcessUpdate(e.ProgressPercentage);
        }
        #endregion

        #region Line Management
        /// <summary>
        /// Add a segment
        /// </summary>
        internal void AddLine()
        {
            // Does nothing unless there is an available line and one is selected. The same view
            // model object is moved, so its paired counter model goes with it.
            if ((this.LinesNotInUse.Count > 0) && (this.SelectedLineNotInUse != null))
            {
                // Does this exist?
                int index = this.LinesNotInUse.IndexOf(this.SelectedLineNotInUse);

                // Extract out the stats
                IndividualCountLineViewModel viewModel = this.LinesNotInUse[index];

                // Remove this
                this.LinesNotInUse.Remove(this.SelectedLineNotInUse);

                // Add this
                this.LinesInUse.Add(viewModel);

                // Reset selection
                if (this.LinesNotInUse.Count > 0)
                {
                    // The available selection falls back to the first remaining line. When the
                    // list has just emptied, SelectedLineNotInUse is left pointing at the moved
                    // line, and the Count check at the top stops a repeat add.
                    this.SelectedLineNotInUse = this.LinesNotInUse.First();
                    this.NotifyPropertyChanged("SelectedLineNotInUse");
                }
                // The newly added line becomes the in-use selection so it can be reordered or
                // removed straight away.
                this.SelectedLineInUse = viewModel;
                this.NotifyPropertyChanged("SelectedLineInUse");

                // Update state
                this.NotifyPropertyChanged("OKEnabled");
                // These notifications let the view re-evaluate the OK button and both warning
                // flags after the list counts change.
                this.NotifyPropertyChanged("InsufficientLinesAdded");
                this.NotifyPropertyChanged("InsufficientLines");
            }
        }

        /// <summary>
        /// Remove a line
        /// </summary>
        internal void RemoveLine()
        {
            // Ensure we are not removing the available line
            if (this.LinesInUse.Count > 0 && this.SelectedLineInUse != null)
            {
                // Does this exist?
                int index = this.LinesInUse.IndexOf(this.SelectedLineInUse);

                // Extract out the stats
                IndividualCountLineViewModel stats = this.LinesInUse[index];

                // Remove this
                this.LinesInUse.Remove(this.SelectedLineInUse);

                // Add this
                this.LinesNotInUse.Add(stats);

                // Sort the LinesNotInUse
                List<IndividualCountLineViewModel> linesNotInUseAsList = new List<IndividualCountLineViewModel>();
                foreach (IndividualCountLineViewModel list in this.LinesNotInUse)
                {
                    linesNotInUseAsList.Add(list);
                }
                // OrderBy is deferred, so it must enumerate this separate copy. Sorting
                // LinesNotInUse directly and then clearing it would leave nothing to re-add.
                var sortedLines = linesNotInUseAsList.OrderBy(l => l.Number);
                this.LinesNotInUse.Clear();
                foreach (var line in sortedLines)
                {
                    this.LinesNotInUse.Add(line);
                }

                // Reset selection
                if (this.LinesInUse.Count > 0)
                {
                    // The in-use selection falls back to the first remaining line. If none remain,
                    // SelectedLineInUse keeps referring to the removed line, and the Count check
                    // at the top stops a repeat remove.
                    this.SelectedLineInUse = this.LinesInUse.First();
                    this.NotifyPropertyChanged("SelectedLineInUse");
                }
                // The line just returned is selected in the available list, so it can be added
                // back straight away.
                this.SelectedLineNotInUse = stats;
                this.NotifyPropertyChanged("SelectedLineNotInUse");

                // Update state
                this.NotifyPropertyChanged("OKEnabled");
                this.NotifyPropertyChanged("InsufficientLinesAdded");
                this.NotifyPropertyChanged("InsufficientLines");
            }
        }

        /// <summary>
        /// Reorder the segment in the counter
        /// </summary>
        /// <param name="moveUp">True, we should move the segment up the list</param>
        internal void ReorderLinesInUse(bool moveUp)
        {
            // Throws when nothing is selected in the in-use list.
            if (this.SelectedLineInUse == null)
            {
                throw new NullReferenceException(MethodBase.GetCurrentMethod().Name + " SelectedLineInUse can not be null");
            }
            if (this.LinesInUse == null)
            {
                throw new NullReferenceException(MethodBase.GetCurrentMethod().Name + " LinesInUse can not be null");
            }

            // Extract current index
            int index = this.LinesInUse.IndexOf(this.SelectedLineInUse);

            // Attempt to move up
            int newIndex = moveUp ? index - 1 : index + 1;
            // Moves happen only within bounds. With three lines, moving index 0 up gives -1 and
            // nothing changes. Moving index 1 down removes the item at 1 and inserts it at 2,
            // which after the removal is the end of the list.
            if (newIndex >= 0 && newIndex < this.LinesInUse.Count)
            {
                // Move down in the order
                IndividualCountLineViewModel viewModel = this.LinesInUse[index];
                this.LinesInUse.RemoveAt(index);
                // The moved item is re-selected and announced so the view keeps highlighting it at
                // its new position.
                this.SelectedLineInUse = viewModel;
                this.LinesInUse.Insert(newIndex, this.SelectedLineInUse);
                this.NotifyPropertyChanged("SelectedLineInUse");
            }
        }
        #endregion

        #endregion
    }
}
