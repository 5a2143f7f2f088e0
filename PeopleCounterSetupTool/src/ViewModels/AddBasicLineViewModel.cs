/*
 * Holds the dialog logic for a basic line counter, from setup through the write to the device. The
 * constructor wires one FlashCommsHelper with a set-entries task and its completion and progress
 * handlers. InitViewModel must then store the counter being edited, or null for a new one, and
 * seed CounterName. EditCounter or CreateNewCounter changes the group's in-memory counters and
 * count lines and calls WriteFlashSettings, whose outcome comes back through
 * WriteFlashSettingsComplete as ProgramCompleteEvent. Failures found before the write show a
 * message box and call HideProcessControl instead.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace PeopleCounterSetupTool.ViewModels
{
    using System;
    using System.Windows;

    using DorlaTia.BlackfinCore;
    using PeopleCounterModel;
    using PeopleCounterModel.Comms.Helpers;

    using Translations.Resources;
    using PeopleCounterSetupTool.Validators;

    /// <summary>
    /// Creates or renames a basic line counter and writes both the counter and the count-line
    /// settings to flash.
    /// </summary>
    public class AddBasicLineViewModel : AddCounterViewModelBase
    {
        /// <summary>
        /// Optional callback run after the message box on each path that stops before writing to
        /// flash; a null value is skipped, and successful runs report through ProgramCompleted
        /// instead.
        /// </summary>
        public Action HideProcessControl = null;

        //! \brief Model associated with the counter
        private IndividualCounterModel m_counterModel;

        //! \brief Reference to the flash comms probot helper
        private readonly FlashCommsHelper m_flashCommsHelper;

        internal AddBasicLineViewModel(PeopleCounterModel.PeopleCounterModelMain model, PeopleCounterViewModelBase.DisplayDialogHandler handler)
            : base(model, handler)
        {
            //Create the Flash Comms Helper to intiialise and initialise the probot connection 
            FlashCommsHelperSetEntriesTask writeFlashSettingsTask = new FlashCommsHelperSetEntriesTask();

            // Built once here, so every WriteFlashSettings call goes through this same helper with
            // the handlers and task attached below.
            this.m_flashCommsHelper = new FlashCommsHelper();

            //Attach to the completed event so we can know when the sequence has been completed
            this.m_flashCommsHelper.AddCompleteHandler(this.WriteFlashSettingsComplete);

            //Attach to the progress event so we can update the view with progress updates
            this.m_flashCommsHelper.AddProgressHandler(this.WriteFlashSettingsProgress);

            //Add our write flash settings task to the sequence of tasks we want
            this.m_flashCommsHelper.AddTask(writeFlashSettingsTask);
        }

        /// <summary>
        /// Throws InvalidOperationException when the model, its current group or that group's count
        /// lines is null. EditCounter needs the counter stored here, so this must run first.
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

            // Stored even when null; EditCounter then throws, so a dialog opened without a counter
            // can only use CreateNewCounter.
            this.m_counterModel = counter;

            if (counter != null)
            {
                BasicCounterParserInfo basicInfo = BasicCounterParser.ExtractBasicCounterInformation(counter);

                // Assigning through the CounterName property validates with getting set to false
                // and keeps the raw value even if that check fails.
                this.CounterName = basicInfo.CounterName;
            }
            else
            {
                // An empty name fails the IsNullOrEmpty check in ValidateCounterName, so a new
                // counter starts with an invalid name.
                this.CounterName = string.Empty;
            }

            string syntethicResult = string.Empty;

            // Re-checks the stored name with getting set to true, the flag passed on to
            // IsCounterNameValid; the output value in syntethicResult is not used.
            this.ValidateCounterName("CounterName", "Value must not be empty and must be less than 23 characters", m_counterName, out syntethicResult, true);
            
            // A null property name refreshes every binding, including OKEnabled after the
            // validation above.
            this.NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Rebuilds the parsed info from the stored counter, swaps in the new name, and has
        /// ModifyBasicCounter rewrite that counter in the group's Counters before the flash write.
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

            BasicCounterParserInfo basicInfo = BasicCounterParser.ExtractBasicCounterInformation(this.m_counterModel);

            // The name goes into both the counter info and the count line, found by using
            // LineNumber directly as its position in CountLines; CreateNewCounter fills LineNumber
            // from the line's Index.
            basicInfo.CounterName = CounterName;

            //Mofiy the counter name
            Model.CurrentVirtualBlackfinGroup.CountLines.CountLines[basicInfo.LineNumber].Name = CounterName;

            try
            {
                BasicCounterParser.ModifyBasicCounter(Model.CurrentVirtualBlackfinGroup.Counters, this.m_counterModel, basicInfo);

                this.WriteFlashSettings();
            }
            catch (InvalidScriptStackException e)
            {
                // On InvalidScriptStackException no flash write starts, so ProgramCompleteEvent is
                // not raised for this attempt.
                this.ShowMessageBox("Error modifying register " + e.Message);

                if (HideProcessControl != null)
                    HideProcessControl();
            }
        }

        /// <summary>
        /// Throws NullReferenceException when the model, group, counters or count lines is null.
        /// Every build needs a free disabled count line; only newer builds also get a counter
        /// register, and the line is configured in memory before the single flash write.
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

            if (Model.CurrentVirtualBlackfinGroup.CountLines == null)
            {
                throw new NullReferenceException(MethodBase.GetCurrentMethod().Name + " Model.CurrentVirtualBlackfinGroup.CountLines can not be null");
            }

            //Get a free disabled lineModel
            IndividualCountLineModel lineModel = Model.CurrentVirtualBlackfinGroup.CountLines.GetFreeDisabledCountLineModel();
            
            // With no free disabled line, the method returns before any register is created or any
            // line changed.
            if (lineModel == null)
            {
                this.ShowMessageBox("Not enough free lines");

                if (HideProcessControl != null)
                    HideProcessControl();
                
                return;
            }

            // Counter registers are only created on builds newer than the CANIO support build;
            // older builds get just the enabled line.
            if (BuildVersionValidator.BuildRevisionGreaterThan(Model.CurrentVirtualBlackfinGroup.Master, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                BasicCounterParserInfo info = new BasicCounterParserInfo();

                info.CounterName = this.CounterName;
                info.LineNumber = lineModel.Index;

                try
                {
                    IndividualCounterModel model = BasicCounterParser.CreateBasicCounter(Model.CurrentVirtualBlackfinGroup.Counters, info);

                    // A null result means no register was free; returning here leaves the line
                    // disabled and nothing written.
                    if (model == null)
                    {
                        this.ShowMessageBox("Not enough free registers");

                        if (HideProcessControl != null)
                            HideProcessControl();

                        return;
                    }
                }
                catch (InvalidScriptStackException e)
                {
                    this.ShowMessageBox("Error creating register " + e.Message);

                    if (HideProcessControl != null)
                        HideProcessControl();

                    // Returning keeps the line disabled after a script error, as with the null
                    // result above.
                    return;
                }
            }
        
            //Enable it
            lineModel.Enabled = true;
            // The line takes the counter's name, the same pairing EditCounter keeps when renaming.
            lineModel.Name = CounterName;
            // A new line is enabled in immediate mode with a horizontal segment from (-200, 0) to
            // (200, 0) as its starting position.
            lineModel.CountMode = CountMode.IMMEDIATE;

            // Both points are appended to whatever CountlinePoints already holds.
            lineModel.CountlinePoints.Add(new Point(-200, 0));
            lineModel.CountlinePoints.Add(new Point(200, 0));

            //Need to write line settings as well
            this.WriteFlashSettings();
        }

        /// <summary>
        /// Builds one payload for the group's master: counter entries, then count-line entries,
        /// each built for the master's Build, then the closing 0xFFFF entry.
        /// </summary>
        private void WriteFlashSettings()
        {
            FlashCommsHelperPayload payload = new FlashCommsHelperPayload();

            payload.VBFs.Add(this.Model.CurrentVirtualBlackfinGroup.Master);
            payload.FlashEntries.AddRange(this.Model.CurrentVirtualBlackfinGroup.Counters.CreateFlashEntries(this.Model.CurrentVirtualBlackfinGroup.Master.Build));
            // Count-line entries are included because creating or renaming a basic counter also
            // changes line settings.
            payload.FlashEntries.AddRange(this.Model.CurrentVirtualBlackfinGroup.CountLines.CreateFlashEntries(this.Model.CurrentVirtualBlackfinGroup.Master.Build));
            payload.FlashEntries.Add(new BlackfinFlashEntry { KeyID = 0xFFFF });

            // The outcome is reported through the handlers attached in the constructor, not
            // returned by this call.
            m_flashCommsHelper.StartFlashCommsOperation(payload);
        }

        /// <summary>
        /// Success needs both a null Error and a null Result; a non-null Result counts as failure,
        /// and only success refreshes the other view models.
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

        private void WriteFlashSettingsProgress(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // Forwards the helper's percentage to ProgramProgressEvent subscribers through the
            // base class.
            this.ProgramProcessUpdate(e.ProgressPercentage);
        }
    }

}
