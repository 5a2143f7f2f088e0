/*
 * Lets the user build a counter from several count lines of the current virtual Blackfin group,
 * either as a new counter or by editing an existing one. InitViewModel fills two lists from the
 * group's count lines, and AddLine and RemoveLine move entries between them. CreateNewCounter or
 * EditCounter then turns the in-use list into an AltCounterParserInfo, applies it to the group's
 * counters and calls WriteFlashSettings. That method sends the result through the single
 * FlashCommsHelper built in the constructor, whose completion and progress callbacks are forwarded
 * to the base class events. EditCounter needs InitViewModel to have been called first with a
 * non-null counter.
 */
namespace PeopleCounterSetupTool.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;
    using System.Windows;

    using DorlaTia.BlackfinCore;

    using PeopleCounterModel;
    using PeopleCounterModel.Comms.Helpers;

    using Translations.Resources;
    
    public class AddAlternativeViewModel : AddCounterViewModelBase
    {
        public const ushort MAX_LINES = 8;

        /// <summary>
        /// Called on the failure paths after the error message is shown; if it is left null,
        /// nothing is hidden.
        /// </summary>
        public Action HideProcessControl = null;

        //! \brief Model associated with the counter
        private IndividualCounterModel m_counterModel;

        //! \brief Reference to the flash comms probot helper
        private readonly FlashCommsHelper m_flashCommsHelper;

        public ObservableCollection<IndividualCountLineViewModel> LinesInUse { get; set; }

        public ObservableCollection<IndividualCountLineViewModel> LinesNotInUse { get; set; }
        
        public IndividualCountLineViewModel SelectedLineNotInUse { get; set; }

        public IndividualCountLineViewModel SelectedLineInUse { get; set; }

        /// <summary>
        /// True while fewer than two lines are in use, for example with zero or one line; this
        /// keeps OKEnabled false through IsFormValid.
        /// </summary>
        public bool InsufficientLinesAdded
        {
            get
            {
                return this.LinesInUse.Count < 2;
            }
        }

        /// <summary>
        /// Adds the line-count rule to the base check, which passes only when no validation rules
        /// have failed.
        /// </summary>
        protected override bool IsFormValid()
        {
            return base.IsFormValid() && !this.InsufficientLinesAdded;
        }

        /// <summary>
        /// The helper and its callbacks are set up once here and reused for every later write, so
        /// each WriteFlashSettings call starts the same single-task sequence.
        /// </summary>
        internal AddAlternativeViewModel(PeopleCounterModel.PeopleCounterModelMain model, PeopleCounterViewModelBase.DisplayDialogHandler handler)
            : base(model, handler)
        {
            this.LinesInUse = new ObservableCollection<IndividualCountLineViewModel>();

            this.LinesNotInUse = new ObservableCollection<IndividualCountLineViewModel>();

            //Create the Flash Comms Helper to intiialise and initialise the probot connection 
            FlashCommsHelperSetEntriesTask writeFlashSettingsTask = new FlashCommsHelperSetEntriesTask();

            this.m_flashCommsHelper = new FlashCommsHelper();

            //Attach to the completed event so we can know when the sequence has been completed
            this.m_flashCommsHelper.AddCompleteHandler(this.WriteFlashSettingsComplete);

            //Attach to the progress event so we can update the view with progress updates
            this.m_flashCommsHelper.AddProgressHandler(this.WriteFlashSettingsProgress);

            //Add our write flash settings task to the sequence of tasks we want
            this.m_flashCommsHelper.AddTask(writeFlashSettingsTask);
        }

        /// <summary>
        /// A null counter means a new counter: the name is emptied and every enabled line is
        /// offered. A non-null counter has its name and lines read back from the group's count
        /// lines by AltCounterParser. Throws if the model, group or its count lines are missing.
        /// </summary>
        internal void InitViewModel(IndividualCounterModel counter)
        {
            if (Model == null)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " Model can not be null");
            }

            if (Model.CurrentVirtualBlackfinGroup == null)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " Model.CurrentVirtualBlackfinGroup can not be null");
            }

            if (Model.CurrentVirtualBlackfinGroup.CountLines == null)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " Model.CurrentVirtualBlackfinGroup.CountLines can not be null");
            }

            // Clearing first stops repeated calls from piling up entries from an earlier counter.
            this.LinesInUse.Clear();
            this.LinesNotInUse.Clear();

            // Kept so EditCounter knows which counter to modify; EditCounter throws while this is
            // null.
            this.m_counterModel = counter;

            if (counter != null)
            {
                AltCounterParserInfo altInfo = AltCounterParser.ExtractAltCounterInformation(Model.CurrentVirtualBlackfinGroup.CountLines, counter);

                this.CounterName = altInfo.CounterName;

                foreach (IndividualCountLineModel lineInUse in altInfo.LineList)
                {
                    IndividualCounterModel associatedCounterModel = null;
                    
                    // Finds the first BASIC_LINE counter whose script uses this line index, or
                    // null if there is none.
                    associatedCounterModel = GetAssociatedCounterModelBasicLine(lineInUse.Index);

                    this.LinesInUse.Add(new IndividualCountLineViewModel(null, this.Model, lineInUse, associatedCounterModel));
                }

                foreach (IndividualCountLineModel line in Model.CurrentVirtualBlackfinGroup.CountLines.CountLines)
                {
                    // Lines already in this counter are left out, and disabled lines are never
                    // offered; the Contains check depends on how the line models compare for
                    // equality.
                    if (!altInfo.LineList.Contains(line) && line.Enabled)
                    {
                        IndividualCounterModel associatedCounterModel = null;

                        associatedCounterModel = GetAssociatedCounterModelBasicLine(line.Index);

                        this.LinesNotInUse.Add(new IndividualCountLineViewModel(null, this.Model, line, associatedCounterModel));
                    }
                }
            }
            else
            {
                this.CounterName = string.Empty;
                
                foreach (IndividualCountLineModel line in Model.CurrentVirtualBlackfinGroup.CountLines.CountLines)
                {
                    if (line.Enabled)
                    {
                        IndividualCounterModel associatedCounterModel = null;

                        associatedCounterModel = GetAssociatedCounterModelBasicLine(line.Index);

                        this.LinesNotInUse.Add(new IndividualCountLineViewModel(null, Model, line, associatedCounterModel));
                    }
                }
            }

            // Preselecting the first available line lets AddLine work straight away without the
            // user picking one.
            if (this.LinesNotInUse.Count > 0)
            {
                this.SelectedLineNotInUse = this.LinesNotInUse.First();
                this.NotifyPropertyChanged("SelectedLineNotInUse");
            }

            //Changing lines in use notification
            this.NotifyPropertyChanged("InsufficientLinesAdded");

            //Now do the nofitication of changed properties
            string syntethicResult = string.Empty;

            // The getting flag is passed as true here and the output value is discarded; the call
            // only records whether the loaded name passes, so OKEnabled reflects it.
            this.ValidateCounterName("CounterName", "Value must not be empty and must be less than 23 characters", m_counterName, out syntethicResult, true);
                    
            // A null property name asks bindings to refresh every property at once.
            this.NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Re-reads the existing counter's information, replaces its name and line list with the
        /// current form state, modifies the counter in the group and then writes to flash.
        /// </summary>
        internal void EditCounter()
        {
            if (this.m_counterModel == null)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " m_counterModel can not be null");
            }

            if (Model == null)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " Model can not be null");
            }

            if (Model.CurrentVirtualBlackfinGroup == null)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " Model.CurrentVirtualBlackfinGroup can not be null");
            }

            if (Model.CurrentVirtualBlackfinGroup.CountLines == null)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " Model.CurrentVirtualBlackfinGroup.CountLines can not be null");
            }

            AltCounterParserInfo altInfo = AltCounterParser.ExtractAltCounterInformation(Model.CurrentVirtualBlackfinGroup.CountLines, this.m_counterModel);

            altInfo.CounterName = CounterName;

            // The line list is rebuilt in the order of LinesInUse, so the user's ordering is what
            // gets saved.
            altInfo.LineList.Clear();

            foreach (IndividualCountLineViewModel line in LinesInUse)
            {
                altInfo.LineList.Add(line.Model);
            }

            // Only InvalidScriptStackException is handled here; any other exception reaches the
            // caller. On success the process display stays up until the completion callback
            // reports the result.
            try
            {
                AltCounterParser.ModifyAltCounter(Model.CurrentVirtualBlackfinGroup.Counters, this.m_counterModel, altInfo);

                this.WriteFlashSettings();
            }
            catch (InvalidScriptStackException e)
            {
                this.ShowMessageBox("Error modifying register " + e.Message);

                if (HideProcessControl != null)
                    HideProcessControl();
            }
        }

        /// <summary>
        /// Builds a fresh AltCounterParserInfo from the form and asks AltCounterParser to add it to
        /// the group's counters. The null checks here throw NullReferenceException rather than
        /// InvalidOperationException.
        /// </summary>
        internal void CreateNewCounter()
        {
            if (Model == null)
            {
                throw new NullReferenceException(MethodBase.GetCurrentMethod().Name + " Model can not be null");
            }

            if (Model.CurrentVirtualBlackfinGroup == null)
            {
                throw new NullReferenceException(MethodBase.GetCurrentMethod().Name + " Model.CurrentVirtualBlackfinGroup can not be null");
            }

            if (Model.CurrentVirtualBlackfinGroup.Counters == null)
            {
                throw new NullReferenceException(MethodBase.GetCurrentMethod().Name + " Model.CurrentVirtualBlackfinGroup.Counters can not be null");
            }

            AltCounterParserInfo info = new AltCounterParserInfo();

            info.CounterName = this.CounterName;

            foreach (IndividualCountLineViewModel line in LinesInUse)
            {
                info.LineList.Add(line.Model);
            }
            
            try
            {
                IndividualCounterModel model = AltCounterParser.CreateAltCounter(Model.CurrentVirtualBlackfinGroup.Counters, info);
                
                // A null model is treated as the parser being unable to allocate, so the user is
                // told no registers are free and nothing is written.
                if (model == null)
                {
                    this.ShowMessageBox("Not enough free registers");

                    if (HideProcessControl != null)
                        HideProcessControl();

                    return;
                }
                else
                {
                    this.WriteFlashSettings();
                }
            }
            catch (InvalidScriptStackException e)
            {
                this.ShowMessageBox("Error creating register " + e.Message);

                if (HideProcessControl != null)
                    HideProcessControl();
            }
        }

        /// <summary>
        /// The payload holds the group's master VBF, then the flash entries generated from all
        /// counters for the master's build, and finally an entry with KeyID 0xFFFF appended last.
        /// </summary>
        private void WriteFlashSettings()
        {
            FlashCommsHelperPayload payload = new FlashCommsHelperPayload();

            payload.VBFs.Add(this.Model.CurrentVirtualBlackfinGroup.Master);
            payload.FlashEntries.AddRange(this.Model.CurrentVirtualBlackfinGroup.Counters.CreateFlashEntries(this.Model.CurrentVirtualBlackfinGroup.Master.Build));
            payload.FlashEntries.Add(new BlackfinFlashEntry { KeyID = 0xFFFF });

            m_flashCommsHelper.StartFlashCommsOperation(payload);
        }

        /// <summary>
        /// Counts as a pass only when there is no error and Result is null; any non-null Result is
        /// reported as a failure. Only on a pass are the model's view models refreshed.
        /// </summary>
        private void WriteFlashSettingsComplete(object obj, System.ComponentModel.RunWorkerCompletedEventArgs args)
        {
            if (args.Error != null)
            {
                this.ProgramCompleted(false);
            }
            else if (args.Result == null)
            {
                this.ProgramCompleted(true);
                this.Model.UpdateViewModels();
            }
            else
            {
                this.ProgramCompleted(false);
            }
        }

        /// <summary>
        /// Passes the helper's progress percentage straight through to ProgramProgressEvent.
        /// </summary>
        private void WriteFlashSettingsProgress(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            this.ProgramProcessUpdate(e.ProgressPercentage);
        }

        /// <summary>
        /// Moves the selected available line to the end of the in-use list. Nothing happens if the
        /// available list is empty or nothing is selected.
        /// </summary>
        internal void AddLine()
        {
            if(LinesNotInUse.Count > 0)
            {
                if (SelectedLineNotInUse != null)
                {
                    // Looking the item up by index yields the same instance as
                    // SelectedLineNotInUse, kept so it can be reused after removal.
                    int index = LinesNotInUse.IndexOf(SelectedLineNotInUse);
                    IndividualCountLineViewModel selected = LinesNotInUse[index];
                    LinesNotInUse.Remove(SelectedLineNotInUse);
                    LinesInUse.Add(selected);
                    
                    if (LinesNotInUse.Count > 0)
                    {
                        // The next available line is preselected so repeated adds need no
                        // reselection; if none remain, the old selection is left as it is.
                        this.SelectedLineNotInUse = LinesNotInUse.First();
                        this.NotifyPropertyChanged("SelectedLineNotInUse");
                    }

                    // The moved line becomes the in-use selection, so an immediate RemoveLine
                    // would undo this add.
                    this.SelectedLineInUse = selected;
                    this.NotifyPropertyChanged("SelectedLineInUse");

                    //We will need to reset OKEnabled now we have added some lines
                    this.NotifyPropertyChanged("OKEnabled");

                    //Update number of lines added
                    this.NotifyPropertyChanged("InsufficientLinesAdded");
                }
            }
        }

        /// <summary>
        /// Moves the selected in-use line back to the available list and keeps that list ordered by
        /// line Number. Nothing happens if the in-use list is empty or nothing is selected.
        /// </summary>
        internal void RemoveLine()
        {
            if(LinesInUse.Count > 0)
            {
                if (SelectedLineInUse != null)
                {
                    int index = LinesInUse.IndexOf(SelectedLineInUse);
                    IndividualCountLineViewModel selected = LinesInUse[index];
                    LinesInUse.Remove(SelectedLineInUse);
                    LinesNotInUse.Add(selected);

                    //Now sort the lines not in use list so it's always sequential
                    List<IndividualCountLineViewModel> intermediate = new List<IndividualCountLineViewModel>();

                    foreach (IndividualCountLineViewModel line in this.LinesNotInUse)
                    {
                        intermediate.Add(line);
                    }

                    IOrderedEnumerable<IndividualCountLineViewModel> sorted = intermediate.OrderBy(l => l.Number);

                    this.LinesNotInUse.Clear();
                    
                    foreach (IndividualCountLineViewModel line in sorted)
                    {
                        this.LinesNotInUse.Add(line);
                    }

                    if (LinesInUse.Count > 0)
                    {
                        this.SelectedLineInUse = LinesInUse.First();
                        this.NotifyPropertyChanged("SelectedLineInUse");
                    }

                    // The returned line is selected in the available list, so AddLine would put it
                    // straight back.
                    this.SelectedLineNotInUse = selected;
                    this.NotifyPropertyChanged("SelectedLineNotInUse");

                    //We will need to reset OKEnabled now we have removed a line
                    this.NotifyPropertyChanged("OKEnabled");

                    //Update Number of lines added
                    this.NotifyPropertyChanged("InsufficientLinesAdded");
                }
            }
        }
    }
}
