/*
 * Presents the counters of the current device group's master unit (or, on older device builds, its
 * enabled count lines), keeps their displayed totals current, and writes changes back to the
 * unit's flash. LoadCounters builds one IndividualCountViewModel per active entry. Count data
 * events from the master drive CountsUpdated, which copies each value from the Counts property
 * into the entry at the same position. Counts shows either raw unit totals or totals relative to a
 * stored baseline, and a reset either rebases that baseline locally or asks the unit to clear its
 * counts. Adding lines and reordering counters send flash payloads through two separate
 * FlashCommsHelper instances, whose completion handlers report through ProcessControl, so
 * ProcessControl must be assigned before any of these operations run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using JaldeRix;
using System.Windows.Input;
using PeopleCounterSetupTool.Helpers;
using PeopleCounterModel;
using System.Windows.Threading;
using DorlaTia.BlackfinCore;
using System.Windows;
using PeopleCounterModel.Comms.Helpers;
using PeopleCounterSetupTool.Validators;


namespace PeopleCounterSetupTool.ViewModels
{
    /// <summary>
    /// Built only inside the assembly, with the shared model and the dialog handler passed to the
    /// base class; the constructor wires the commands, timer, reset handler and flash helpers
    /// before any entry is loaded.
    /// </summary>
    public class CountsViewModel : PeopleCounterViewModelBase
    {
        #region Delegates
        /// <summary>
        /// Signature of CounterClickedEvent; the argument is the IndividualCounterModel to edit, or
        /// null when AddCounter asks for a new counter on newer builds.
        /// </summary>
        public delegate void CounterClicked(Object counter);
        #endregion

        #region Events
        /// <summary>
        /// Raised by an entry's edit click for editable counters and by AddCounter with null;
        /// external and custom counters never reach it, because the handler set up in LoadCounters
        /// shows a message for them instead.
        /// </summary>
        public event CounterClicked CounterClickedEvent;
        #endregion

        #region Properties

        #region Commands
        /// <summary>
        /// Created in the constructor as DelegateCommand instances, each paired with its CanExecute
        /// predicate: CanAddCounter for adding and CanMoveCounter for both moves.
        /// </summary>
        public ICommand AddCounterCommand { get; set; }
        public ICommand MoveCounterUpCommand { get; set; }
        public ICommand MoveCounterDownCommand { get; set; }

        #endregion

        #region Counters
        /// <summary>
        /// Entries shown in the view, kept in the same order as the values of Counts because
        /// CountsUpdated matches them by index; LoadCounters clears and refills this same instance.
        /// </summary>
        private ObservableCollection<IndividualCountViewModel> m_counters;
        public ObservableCollection<IndividualCountViewModel> Counters
        {
            get { return m_counters; }
            set { m_counters = value; }
        }
        #endregion

        #region Counts

        /// <summary>
        /// When set, the next read of Counts appends the newest unit count to the baseline, so the
        /// last entry reads zero in adjusted mode; it only appends when the baseline is shorter
        /// than the unit's count list.
        /// </summary>
        bool addedLine = false;
        /// <summary>
        /// Set by outside code; the next read of Counts clears it and rebases every count through
        /// ResetCountBase(true), so all adjusted values restart at zero.
        /// </summary>
        public bool finishedWizard = false;

        /// <summary>
        /// True shows raw unit totals; false shows each total minus its entry in
        /// m_adjustedCountsBaseValues. It is changed through SystemCounts.
        /// </summary>
        private bool m_systemCounts;

        /// <summary>
        /// Holds the adjusted values of the latest Counts read; the getter clears and refills this
        /// same list and returns it, so a reference kept by a caller changes on the next read.
        /// </summary>
        private readonly List<long> m_adjustedCounts;
        /// <summary>
        /// Baseline per count index, stored as raw unit values; adjusted value i is unit count i
        /// minus entry i. An empty list means there is no baseline yet, and the next adjusted read
        /// seeds it from the current unit totals.
        /// </summary>
        private readonly List<uint> m_adjustedCountsBaseValues;

        /// <summary>
        /// Debounce for AddCounter: after each accepted add, further adds are ignored until this
        /// 500 ms timer ticks once.
        /// </summary>
        private DispatcherTimer preventDoubleClick = new DispatcherTimer();

        /// <summary>
        /// Cleared by AddCounter and set back by preventDoubleClick_Tick.
        /// </summary>
        private bool okToAction = true;

        //This is the main list of counts to be used (includes count adjustment)
        public List<long> Counts
        {
            get
            {
                // Wizard completion rebases before anything else. ResetCountBase(true) calls
                // CountsUpdated, which reads Counts again, and clearing the flag first keeps that
                // nested read from rebasing a second time.
                if (this.finishedWizard)
                {
                    this.finishedWizard = false;
                    this.ResetCountBase(true);
                }
                if (this.addedLine)
                {
                    this.addedLine = false;
                    // The appended value is the last unit count, so that newest entry starts at
                    // zero once adjusted.
                    if (m_adjustedCountsBaseValues.Count < this.Model.CurrentVirtualBlackfinGroup.Master.ResultData.Counts.Count)
                    {
                        this.m_adjustedCountsBaseValues.Add(this.Model.CurrentVirtualBlackfinGroup.Master.ResultData.Counts[this.Model.CurrentVirtualBlackfinGroup.Master.ResultData.Counts.Count - 1]);
                    }
                }
                // Raw mode copies each uint unit count into a new long list and leaves the
                // baseline untouched.
                if (m_systemCounts)
                {
                    if (this.Model != null && this.Model.CurrentVirtualBlackfinGroup != null && this.Model.CurrentVirtualBlackfinGroup.Master != null)
                    {
                        List<long> ret = new List<long>();

                        foreach (uint c in this.Model.CurrentVirtualBlackfinGroup.Master.ResultData.Counts)
                        {
                            ret.Add(c);
                        }

                        return ret;
                    }
                }
                else
                {
                    if (this.Model != null && this.Model.CurrentVirtualBlackfinGroup != null && this.Model.CurrentVirtualBlackfinGroup.Master != null)
                    {
                        int i = 0;

                        // With no baseline yet, seeding it with the current totals makes every
                        // adjusted value start at zero.
                        if (m_adjustedCountsBaseValues.Count == 0)
                        {
                            if (this.Model != null && this.Model.CurrentVirtualBlackfinGroup != null && this.Model.CurrentVirtualBlackfinGroup.Master != null)
                            {
                                this.m_adjustedCountsBaseValues.AddRange(this.Model.CurrentVirtualBlackfinGroup.Master.ResultData.Counts);
                            }
                            else
                            {
                                return new List<long>();
                            }
                        }

                        this.m_adjustedCounts.Clear();

                        // Keeps the baseline no longer than the unit's count list by dropping
                        // entries from the end; this also trims the zero padding that
                        // ResetCountBase adds up to eight entries.
                        while (this.Model.CurrentVirtualBlackfinGroup.Master.ResultData.Counts.Count < this.m_adjustedCountsBaseValues.Count)
                        {
                            this.m_adjustedCountsBaseValues.RemoveAt(this.m_adjustedCountsBaseValues.Count - 1);
                        }

                        // Counts that are new on the unit take their current value as baseline, in
                        // index order. For example, with five unit counts and a three-entry
                        // baseline, diff is 2, so indexes 3 and then 4 are appended, and both
                        // entries read zero.
                        int diff = this.Model.CurrentVirtualBlackfinGroup.Master.ResultData.Counts.Count - this.m_adjustedCountsBaseValues.Count;
                        if (diff > 0)
                        {
                            while (diff > 0)
                            {
                                this.m_adjustedCountsBaseValues.Add(this.Model.CurrentVirtualBlackfinGroup.Master.ResultData.Counts[this.Model.CurrentVirtualBlackfinGroup.Master.ResultData.Counts.Count - diff--]);
                            }
                        }

                        foreach (uint c in this.Model.CurrentVirtualBlackfinGroup.Master.ResultData.Counts)
                        {
                            // Both values go through int before the subtraction, so they act as
                            // signed 32-bit numbers, and a unit count below its baseline gives a
                            // negative result: unit 3 with base 5 yields -2. The two lists now
                            // have equal length, so i stays in range.
                            this.m_adjustedCounts.Add((long)(int)c - (int)this.m_adjustedCountsBaseValues[i]);
                            i++;
                        }

                        // Returns the shared field list itself, not a copy.
                        return this.m_adjustedCounts;
                    }
                }
                // With no model, group or master, both modes give an empty list, and CountsUpdated
                // then leaves every entry unchanged.
                return new List<long>();
            }
        }

        //Flag to determine to show the straight counts or the adjusted counts
        public bool SystemCounts
        {
            get { return this.m_systemCounts; }
            // Switching modes refreshes every displayed value at once. The baseline is kept, so
            // returning to adjusted mode shows values relative to the same base.
            set
            {
                this.m_systemCounts = value;
                CountsUpdated();
            }
        }
        #endregion

        #endregion

        #region Private Variables

        /// <summary>
        /// Runs the unit count reset; its RESET_COUNTS completion is routed to ResetCountsComplete.
        /// </summary>
        readonly PeopleCounterSetupTool.Helpers.CountsHelper m_countsHelper = new PeopleCounterSetupTool.Helpers.CountsHelper();

        /// <summary>
        /// Sends count line entries for AddCounter on older builds and for its retry; completion
        /// lands in WriteFlashSettingsComplete.
        /// </summary>
        private readonly FlashCommsHelper m_flashCommsHelper;
        /// <summary>
        /// Sends counter entries after a reorder; completion lands in WriteCountersComplete, so a
        /// failure there offers the move retry instead of the line retry.
        /// </summary>
        private readonly FlashCommsHelper m_countersFlashCommsHelper;
        private PeopleCounterViewModelBase.DisplayDialogHandler m_handler;

        #endregion

        #region Constructor

        internal CountsViewModel(PeopleCounterModel.PeopleCounterModelMain model, PeopleCounterViewModelBase.DisplayDialogHandler handler)
            : base(model, handler)
        {
            // Registered first, so a reset started at any time after construction reaches
            // ResetCountsComplete.
            this.m_countsHelper.AddCompleteHandler(CountsHelper.CountsHelperType.RESET_COUNTS, this.ResetCountsComplete);

            // Assigned before the lists below exist. The setter's CountsUpdated call does nothing
            // here only because m_counters is still null and fails the check there.
            this.SystemCounts = false;
            this.m_adjustedCounts = new List<long>();
            this.m_adjustedCountsBaseValues = new List<uint>();
            this.AddCounterCommand = new PeopleCounterSetupTool.Helpers.DelegateCommand(this.AddCounter, this.CanAddCounter);
            this.MoveCounterUpCommand = new PeopleCounterSetupTool.Helpers.DelegateCommand(this.MoveCounterUp, this.CanMoveCounter);
            this.MoveCounterDownCommand = new PeopleCounterSetupTool.Helpers.DelegateCommand(this.MoveCounterDown, this.CanMoveCounter);
            this.m_counters = new ObservableCollection<IndividualCountViewModel>();
            this.m_handler = handler;
            // Each tick re-enables AddCounter, and the handler stops the timer, so it fires once
            // per add.
            this.preventDoubleClick.Tick += new EventHandler(preventDoubleClick_Tick);
            preventDoubleClick.Interval = new TimeSpan(0, 0, 0, 0, 500);

            // Each helper gets its own set-entries task, so the two flash operations never share a
            // task instance.
            FlashCommsHelperSetEntriesTask setEntriesTask = new FlashCommsHelperSetEntriesTask();
            FlashCommsHelperSetEntriesTask setEntriesTask2 = new FlashCommsHelperSetEntriesTask();

            this.m_flashCommsHelper = new FlashCommsHelper();
            this.m_flashCommsHelper.AddCompleteHandler(this.WriteFlashSettingsComplete);
            this.m_flashCommsHelper.AddProgressHandler(this.WriteFlashSettingsProgress);
            this.m_flashCommsHelper.AddTask(setEntriesTask);


            this.m_countersFlashCommsHelper = new FlashCommsHelper();
            this.m_countersFlashCommsHelper.AddCompleteHandler(new RunWorkerCompletedEventHandler(WriteCountersComplete));
            this.m_countersFlashCommsHelper.AddProgressHandler(this.WriteFlashSettingsProgress);
            this.m_countersFlashCommsHelper.AddTask(setEntriesTask2);
        }
        #endregion

        #region Methods

        #region ProcessControl
        /// <summary>
        /// Assigned from outside; every progress update, retry and end message in this class goes
        /// through it.
        /// </summary>
        JaldeRix.ProcessControl m_processControl;

        public ProcessControl ProcessControl
        {
            get { return this.m_processControl; }
            set
            {
                // Assigning the control rebuilds all four dialog buttons. Each retry button
                // restarts the progress display and reruns its own operation: the line write, the
                // register delete or the register move. The buttons do not exist until the first
                // assignment.
                this.m_processControl = value;

                this.RetryButton = new ProcessControlButton();
                this.RetryButton.ButtonText = "Retry";
                this.RetryButton.ProcessControlButtonEvent +=
                    delegate()
                    {
                        this.ProcessControl.StartProcess("Adding line");
                        this.WriteFlashSettings();
                    };

                this.RetryDeleteButton = new ProcessControlButton();
                this.RetryDeleteButton.ButtonText = "Retry";
                this.RetryDeleteButton.ProcessControlButtonEvent +=
                    delegate()
                    {
                        this.ProcessControl.StartProcess("Deleting register");
                        // The delete retry reruns RemoveCounter on the entry stored by
                        // CallStartDeleteCounter; with no entry stored, only the progress display
                        // restarts.
                        if (this.SelectedIndividualCount != null)
                        {
                            this.SelectedIndividualCount.RemoveCounter(null);
                        }
                    };

                this.RetryCounterButton = new ProcessControlButton();
                this.RetryCounterButton.ButtonText = "Retry";
                this.RetryCounterButton.ProcessControlButtonEvent +=
                    delegate()
                    {
                        this.ProcessControl.StartProcess("Moving register");
                        this.MoveCounter();
                    };

                this.CloseButton = new ProcessControlButton();
                this.CloseButton.ButtonText = "Close";
                this.CloseButton.CloseOnClick = true;
                this.CloseButton.ProcessControlButtonEvent +=
                    delegate()
                    {
                        // Close ends the process without a message.
                        this.ProcessControl.EndProcess();
                    };

            }
        }

        JaldeRix.ProcessControlButton RetryButton;
        JaldeRix.ProcessControlButton RetryDeleteButton;
        JaldeRix.ProcessControlButton RetryCounterButton;
        JaldeRix.ProcessControlButton CloseButton;
        IndividualCountViewModel SelectedIndividualCount;

        /// <summary>
        /// Remembers the entry being deleted so RetryDeleteButton can rerun the removal on it
        /// later, then shows the delete progress.
        /// </summary>
        internal void CallStartDeleteCounter(IndividualCountViewModel count)
        {
            this.SelectedIndividualCount = count;
            this.ProcessControl.StartProcess("Deleting register");
        }
        /// <summary>
        /// Reports a failed delete with Retry and Close; Retry acts on SelectedIndividualCount,
        /// which LoadCounters sets back to null.
        /// </summary>
        internal void CallRetryDeleteCounter()
        {
            this.ProcessControl.EndProcess("Failed to delete register.", this.RetryDeleteButton, this.CloseButton);
        }
        #endregion

        #region Counters

        /// <summary>
        /// Acts only on the first entry marked SelectedOnGUI. After the user confirms, the model
        /// moves the counter up, the whole counter list is written to flash, and the unit's counts
        /// are reset through ResetCountsFromGroundPlane without a second prompt.
        /// </summary>
        internal void MoveCounterUp(Object obj)
        {
            foreach (var c in this.Counters)
            {
                if (c.SelectedOnGUI == true)
                {
                    string name = Translations.Resources.Translations.COUNTS_DIALOG_ORDER_COUNTER_WARNING;
                    PeopleCounterViewModelBase.DialogClosedHandler handler;
                    handler = (o, r) =>
                        {
                            if (r == MessageBoxResult.OK)
                            {
                                this.ProcessControl.StartProcess("Moving register");
                                // The model changes first, so MoveCounter builds its flash entries
                                // from the new order.
                                this.Model.CurrentVirtualBlackfinGroup.Counters.MoveCounterUpOneInList(c.Counter);
                                this.MoveCounter();
                                this.ResetCountsFromGroundPlane();
                            }
                        };
                    this.ShowMessageBox(name, MessageBoxButton.OKCancel, false, handler);
                    break;
                }
            }
        }

        /// <summary>
        /// Reordering needs a build above CANIOSupportMinBuildVersion, the same test that makes
        /// LoadCounters list counters rather than count lines. Without a model, group or master the
        /// result is false.
        /// </summary>
        internal bool CanMoveCounter(Object obj)
        {
            if (this.Model != null && this.Model.CurrentVirtualBlackfinGroup != null && this.Model.CurrentVirtualBlackfinGroup.Master != null)
            {
                if (BuildVersionValidator.BuildRevisionGreaterThan(this.Model.CurrentVirtualBlackfinGroup.Master, BuildVersionValidator.CANIOSupportMinBuildVersion))
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Finds the selected entry's position in the model list by CounterIndex. It asks for
        /// confirmation only when a next entry exists and is not DISABLED; at the end of the list,
        /// or above a disabled slot, it returns with no prompt. For example, with counters at
        /// positions 0 to 2 and position 2 selected, y is 3, equal to the count, so nothing
        /// happens.
        /// </summary>
        internal void MoveCounterDown(Object obj)
        {
            foreach (var c in this.Counters)
            {
                if (c.SelectedOnGUI == true)
                {
                    // The dialog handler uses this counter object, not the selection flag, so it
                    // moves the same counter even if the selection changes before the user
                    // answers.
                    var counter = c.Counter;
                    var counters = this.Model.CurrentVirtualBlackfinGroup.Counters.Counters;
                    PeopleCounterViewModelBase.DialogClosedHandler handler;
                    for (int i = 0; i < counters.Count; i++)
                    {
                        if (counters[i].CounterIndex == counter.CounterIndex)
                        {
                            int y = i + 1;
                            if (y < counters.Count)
                            {
                                if (counters[y].CounterType != AvailableCounterTypes.DISABLED)
                                {
                                    string name = Translations.Resources.Translations.COUNTS_DIALOG_ORDER_COUNTER_WARNING;
                                    handler = (o, r) =>
                                        {
                                            if (r == MessageBoxResult.OK)
                                            {
                                                this.ProcessControl.StartProcess("Moving register");
                                                this.Model.CurrentVirtualBlackfinGroup.Counters.MoveCounterDownOneInList(counter);
                                                this.MoveCounter();
                                                this.ResetCountsFromGroundPlane();
                                            }
                                        };
                                    this.ShowMessageBox(name, MessageBoxButton.OKCancel, false, handler);
                                }
                                else
                                {
                                    return;
                                }
                            }
                            else
                            {
                                return;
                            }
                        }
                    }
                    // Only the first selected entry is handled, whether or not a prompt was shown.
                    break;
                }
            }
        }

        /// <summary>
        /// Writes the group's whole current counter list to the master through
        /// m_countersFlashCommsHelper, using entries built for the master's firmware build; the
        /// result arrives in WriteCountersComplete.
        /// </summary>
        internal void MoveCounter()
        {
            FlashCommsHelperPayload setEntriesPayload = new FlashCommsHelperPayload();
            setEntriesPayload.VBFs.Add(this.Model.CurrentVirtualBlackfinGroup.Master);
            setEntriesPayload.FlashEntries.AddRange(this.Model.CurrentVirtualBlackfinGroup.Counters.CreateFlashEntries(this.Model.CurrentVirtualBlackfinGroup.Master.Build));
            // Appended after all counter entries, the same payload layout that WriteFlashSettings
            // uses.
            setEntriesPayload.FlashEntries.Add(new BlackfinFlashEntry() { KeyID = 0xFFFF });

            this.m_countersFlashCommsHelper.StartFlashCommsOperation(setEntriesPayload);
        }

        /// <summary>
        /// Ends the debounce started by AddCounter; stopping the timer first keeps it from firing
        /// again.
        /// </summary>
        void preventDoubleClick_Tick(object sender, EventArgs e)
        {
            this.preventDoubleClick.Stop();
            this.okToAction = true;
        }

        #region CounterLoaders

        /// <summary>
        /// Rebuilds the entries from the model. Builds above CANIOSupportMinBuildVersion get one
        /// entry per counter that is not DISABLED; older builds get one entry per enabled count
        /// line, with no counter model. Clearing SelectedIndividualCount drops any delete target
        /// held from the previous list.
        /// </summary>
        public void LoadCounters()
        {
            this.m_counters.Clear();

            SelectedIndividualCount = null;

            if (BuildVersionValidator.BuildRevisionGreaterThan(this.Model.CurrentVirtualBlackfinGroup.Master, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                foreach (var counter in this.Model.CurrentVirtualBlackfinGroup.Counters.Counters)
                {
                    if (counter.CounterType != AvailableCounterTypes.DISABLED)
                    {
                        IndividualCountViewModel vm = null;
                        IndividualCountLineModel countLine = null;
                        CANIOChannelModel canioChannel = null;

                        if (counter.CounterType == AvailableCounterTypes.BASIC_LINE)
                        {
                            // A line counter finds its count line through the first L operand of
                            // the first stack in its script, and that operand index is used
                            // directly as the index into CountLines.
                            int countLineIndex = counter.CounterScript.GetAllStacks()[0].GetOperandsByType(CounterScriptOperand.OP.L)[0].OperandIndex;
                            countLine = this.Model.CurrentVirtualBlackfinGroup.CountLines.CountLines[countLineIndex];
                        }

                        if (counter.CounterType == AvailableCounterTypes.BASIC_EXTERNAL)
                        {
                            // An external counter finds its CANIO channel the same way, through
                            // the first E operand.
                            int canioChannelIndex = counter.CounterScript.GetAllStacks()[0].GetOperandsByType(CounterScriptOperand.OP.E)[0].OperandIndex;
                            canioChannel = this.Model.CurrentVirtualBlackfinGroup.CANIO.Channels[canioChannelIndex];
                        }

                        // Counter types other than line and external pass null for both the line
                        // and the channel.
                        vm = new IndividualCountViewModel(this, counter, countLine, canioChannel);

                        // Edit clicks on external and custom counters only show a message; other
                        // types are forwarded through CounterClickedEvent when a listener is
                        // attached.
                        vm.EditCounterClickedEvent += delegate(object c)
                        {
                            if ((c as IndividualCounterModel).CounterType == AvailableCounterTypes.BASIC_EXTERNAL)
                            {
                                this.ShowMessageBox(Translations.Resources.Translations.COUNTER_EDIT_EXTERNAL);
                                return;
                            }
                            if ((c as IndividualCounterModel).CounterType == AvailableCounterTypes.CUSTOM)
                            {
                                this.ShowMessageBox(Translations.Resources.Translations.COUNTER_EDIT_CUSTOM);
                                return;
                            }
                            if (this.CounterClickedEvent != null)
                            {
                                this.CounterClickedEvent(c);
                            }
                        };

                        this.m_counters.Add(vm);
                    }
                }
            }
            else
            {
                foreach (var cl in this.Model.CurrentVirtualBlackfinGroup.CountLines.CountLines)
                {
                    if (cl.Enabled == true)
                    {
                        IndividualCountViewModel vm = new IndividualCountViewModel(this, null, cl, null);
                        this.m_counters.Add(vm);
                    }
                }
            }

            // Raised after the refill so that bindings read Counters again.
            this.NotifyPropertyChanged("Counters");

            // These calls only evaluate the predicates; their results are discarded.
            this.AddCounterCommand.CanExecute(null);
            this.MoveCounterUpCommand.CanExecute(null);
            this.MoveCounterDownCommand.CanExecute(null);
        }

        /// <summary>
        /// Returns true as soon as a second counter that is not DISABLED is found; with zero or one
        /// such counter it returns false.
        /// </summary>
        internal bool CanRemoveCounter()
        {
            int count = 0;
            foreach (var c in this.Model.CurrentVirtualBlackfinGroup.Counters.Counters)
            {
                if (c.CounterType != AvailableCounterTypes.DISABLED)
                {
                    if (++count > 1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Ignored while the debounce is active. On newer builds it only raises CounterClickedEvent
        /// with null and writes nothing here. On older builds it enables the first free count line,
        /// gives it a default name and a two-point line, and writes all count lines to flash.
        /// </summary>
        internal void AddCounter(Object obj)
        {
            if (this.okToAction == true)
            {
                if (BuildVersionValidator.BuildRevisionGreaterThan(this.Model.CurrentVirtualBlackfinGroup.Master, BuildVersionValidator.CANIOSupportMinBuildVersion))
                {
                    if (this.CounterClickedEvent != null)
                    {
                        this.CounterClickedEvent(null);
                    }
                }
                else
                {
                    this.ProcessControl.StartProcess("Adding line");

                    IndividualCountLineModel countline = this.Model.CurrentVirtualBlackfinGroup.CountLines.GetFreeDisabledCountLineModel();
                    // When no line is free, closing the message ends the process, and the method
                    // returns before the debounce starts.
                    if (countline == null)
                    {
                        string msg = "No more count lines can be added";
                        PeopleCounterViewModelBase.DialogClosedHandler handler;
                        handler = (a, b) =>
                        {
                            this.ProcessControl.EndProcess();
                        };
                        this.ShowMessageBox(msg, MessageBoxButton.OK, true, handler);
                        return;
                    }
                    countline.Enabled = true;
                    countline.Name = "Line " + (countline.Index + 1);
                    // The default line runs 400 units horizontally, centred on the origin, from
                    // (-200, 0) to (200, 0).
                    countline.CountlinePoints.Add(new Point(-200, 0));
                    countline.CountlinePoints.Add(new Point(200, 0));

                    this.WriteFlashSettings();
                }

                // The debounce starts on both build paths, after the work has begun.
                this.okToAction = false;
                this.preventDoubleClick.Start();
            }
        }

        #endregion

        #region Flash Write

        /// <summary>
        /// This method creates the FlashCommsHelperPayload and starts the transfer
        /// </summary>
        private void WriteFlashSettings()
        {
            // Sends every count line of the group, not just the new one, built for the master's
            // firmware build, through m_flashCommsHelper; the result arrives in
            // WriteFlashSettingsComplete.
            FlashCommsHelperPayload setEntriesPayload = new FlashCommsHelperPayload();
            setEntriesPayload.VBFs.Add(this.Model.CurrentVirtualBlackfinGroup.Master);
            setEntriesPayload.FlashEntries.AddRange(this.Model.CurrentVirtualBlackfinGroup.CountLines.CreateFlashEntries(this.Model.CurrentVirtualBlackfinGroup.Master.Build));
            setEntriesPayload.FlashEntries.Add(new BlackfinFlashEntry() { KeyID = 0xFFFF });

            this.m_flashCommsHelper.StartFlashCommsOperation(setEntriesPayload);
        }

        /// <summary>
        /// This is the event handler for the radar side implementation of the
        /// system settings write command.  Done is done, the worker method does
        /// a report this callback displays any error to the user
        /// </summary>
        private void WriteFlashSettingsComplete(object obj, System.ComponentModel.RunWorkerCompletedEventArgs args)
        {
            // A worker error and a non-null Result both count as failure and leave the process
            // open with Retry and Close. Only a null Result is success; it refreshes all view
            // models through the model before the process ends.
            if (args.Error != null)
            {
                this.ProcessControl.EndProcess("Failed to create count line.", this.RetryButton, this.CloseButton);
                return;
            }
            else
            {
                if (args.Result == null)
                {
                    //Raise the Model Re-write
                    this.Model.UpdateViewModels();
                }
                else
                {
                    this.ProcessControl.EndProcess("Failed to create count line.", this.RetryButton, this.CloseButton);
                    return;
                }
            }
            this.ProcessControl.EndProcess();
        }

        private void WriteCountersComplete(object obj, System.ComponentModel.RunWorkerCompletedEventArgs args)
        {
            // Uses the same result rules as WriteFlashSettingsComplete, but a failure offers
            // RetryCounterButton, which rewrites the counter list through MoveCounter.
            if (args.Error != null)
            {
                this.ProcessControl.EndProcess("Failed to move register.", this.RetryCounterButton, this.CloseButton);
                return;
            }
            else
            {
                if (args.Result == null)
                {
                    //Raise the Model Re-write
                    this.Model.UpdateViewModels();
                }
                else
                {
                    this.ProcessControl.EndProcess("Failed to move register.", this.RetryCounterButton, this.CloseButton);
                    return;
                }
            }
            this.ProcessControl.EndProcess();
        }

        /// <summary>
        /// Called when there is progress information for the settings transfer
        /// Updates the ProcessControl display
        /// </summary>
        private void WriteFlashSettingsProgress(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // Shared by both flash helpers, so line writes and register moves report progress in
            // the same control.
            this.ProcessControl.UpdateProgress(e.ProgressPercentage);
        }

        #endregion

        #region Count Adds / Counts

        /// <summary>
        /// The limit is 32 loaded entries above CANIOSupportMinBuildVersion and 8 on older builds.
        /// With no model, group or master it returns true.
        /// </summary>
        internal bool CanAddCounter(Object obj)
        {
            if (this.Model != null && this.Model.CurrentVirtualBlackfinGroup != null && this.Model.CurrentVirtualBlackfinGroup.Master != null)
            {
                if (BuildVersionValidator.BuildRevisionGreaterThan(this.Model.CurrentVirtualBlackfinGroup.Master, BuildVersionValidator.CANIOSupportMinBuildVersion))
                {
                    if (this.m_counters.Count >= 32)
                    {
                        return false;   
                    }
                }
                else if (this.m_counters.Count >= 8)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Reset Button
        /// </summary>
        internal void ResetCounts()
        {
            // Raw mode resets the unit's counts after confirmation; adjusted mode only rebases
            // locally, with no prompt and no unit traffic.
            if (this.m_systemCounts)
            {
                string name = Translations.Resources.Translations.COUNTS_MESSAGEBOX_RESET;
                PeopleCounterViewModelBase.DialogClosedHandler handler;
                handler = (o, r) =>
                {
                    if (r == MessageBoxResult.OK)
                    {
                        if (this.Model != null && this.Model.CurrentVirtualBlackfinGroup != null && this.Model.CurrentVirtualBlackfinGroup.Master != null)
                        {
                            // Count events are detached while the unit resets, and
                            // ResetCountsComplete attaches them again; detaching here keeps that
                            // pairing at one subscription.
                            this.Model.CurrentVirtualBlackfinGroup.Master.CurrentCountDataEvent -= Master_CurrentCountDataEvent;
                        }

                        this.m_countsHelper.StartResetCounts(this.Model.CurrentVirtualBlackfinGroup.Master);
                    }
                    else
                    {
                        // Cancelling still raises ResetCountsCompleteEvent with true, although
                        // nothing was reset.
                        this.ResetCountsCompleteEvent(true);
                    }
                };
                this.ShowMessageBox(name, MessageBoxButton.OKCancel, false, handler);
            }
            else
            {
                // Rebases to the current unit totals, so every adjusted value becomes zero. The
                // baseline is cleared even when there is no master; in that case it is reseeded on
                // the next adjusted read of Counts.
                this.m_adjustedCountsBaseValues.Clear();
                if (this.Model != null && this.Model.CurrentVirtualBlackfinGroup != null && this.Model.CurrentVirtualBlackfinGroup.Master != null)
                {
                    this.m_adjustedCountsBaseValues.AddRange(this.Model.CurrentVirtualBlackfinGroup.Master.ResultData.Counts);
                    this.m_adjustedCounts.Clear();
                }

                this.CountsUpdated();

                if (this.ResetCountsCompleteEvent != null)
                {
                    this.ResetCountsCompleteEvent(true);
                }
            }

        }

        /// <summary>
        /// Called to reset the counts without asking the user - typically from the ground plane after a delete
        /// </summary>
        internal void ResetCountsFromGroundPlane()
        {
            //Logic taken from ResetCounts
            if (this.Model != null && this.Model.CurrentVirtualBlackfinGroup != null && this.Model.CurrentVirtualBlackfinGroup.Master != null)
            {
                // There is no confirmation here; MoveCounterUp and MoveCounterDown call this only
                // after the user has confirmed. Count events are detached, and ResetCountsComplete
                // attaches them again, as in ResetCounts.
                this.Model.CurrentVirtualBlackfinGroup.Master.CurrentCountDataEvent -= Master_CurrentCountDataEvent;
            }

            // This optional callback lets the view disable its reset button before the reset
            // starts.
            if (this.DisableResetCountsButton != null)
            {
                this.DisableResetCountsButton();
            }

            this.m_countsHelper.StartResetCounts(this.Model.CurrentVirtualBlackfinGroup.Master);
        }

        /// <summary>
        /// Clearing the baseline makes the next adjusted read of Counts reseed it from the unit's
        /// totals after the reset. Here a null Result means failure, the opposite of the flash
        /// completion handlers, and listeners get pass set to true only for a non-null Result.
        /// </summary>
        private void ResetCountsComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            if (this.Model != null && this.Model.CurrentVirtualBlackfinGroup != null && this.Model.CurrentVirtualBlackfinGroup.Master != null)
            {
                this.m_adjustedCountsBaseValues.Clear();

                this.Model.CurrentVirtualBlackfinGroup.Master.CurrentCountDataEvent += Master_CurrentCountDataEvent;
            }

            string name = Translations.Resources.Translations.COUNTS_MESSAGEBOX_RESET_FAILED;

            if (e.Result == null)
            {
                this.ShowMessageBox(name);
            }


            if (this.ResetCountsCompleteEvent != null)
            {
                this.ResetCountsCompleteEvent(e.Result != null);
            }
        }

        /// <summary>
        /// Detaches from the master's count events, so that master no longer drives CountsUpdated.
        /// </summary>
        internal void GroupAssignmentRemoved()
        {
            if (this.Model != null && this.Model.CurrentVirtualBlackfinGroup != null && this.Model.CurrentVirtualBlackfinGroup.Master != null)
            {
                this.Model.CurrentVirtualBlackfinGroup.Master.CurrentCountDataEvent -= Master_CurrentCountDataEvent;
            }
         }
        /// <summary>
        /// Attaches to the master's count events and rebuilds the entries. In adjusted mode it also
        /// rebases to the current totals, so adjusted values start at zero; raw mode keeps the
        /// baseline as it is.
        /// </summary>
        internal void GroupAssignmentMade()
        {
            if (this.Model != null && this.Model.CurrentVirtualBlackfinGroup != null && this.Model.CurrentVirtualBlackfinGroup.Master != null)
            {
                this.Model.CurrentVirtualBlackfinGroup.Master.CurrentCountDataEvent += Master_CurrentCountDataEvent;

                if (this.m_systemCounts == false)
                {
                    this.m_adjustedCountsBaseValues.Clear();
                    this.m_adjustedCountsBaseValues.AddRange(this.Model.CurrentVirtualBlackfinGroup.Master.ResultData.Counts);
                    this.m_adjustedCounts.Clear();
                }
                this.LoadCounters();
            }
        }
        /// <summary>
        /// Raised with the reset outcome by ResetCounts and ResetCountsComplete.
        /// </summary>
        public event ResetCountsCompleteDelegate ResetCountsCompleteEvent;
        public delegate void ResetCountsCompleteDelegate(Boolean pass);

        /// <summary>
        /// Optional callback, invoked only by ResetCountsFromGroundPlane before it starts the
        /// reset.
        /// </summary>
        public Action DisableResetCountsButton;

        /// <summary>
        /// Rebases to the current unit totals and pads the baseline with zeros to at least eight
        /// entries; for example, three unit counts give three copied values and five zeros. A later
        /// adjusted read of Counts trims the padding back to the unit's count length. Passing false
        /// for withUpdate skips pushing the new values to the entries.
        /// </summary>
        public void ResetCountBase(bool withUpdate)
        {
            this.m_adjustedCountsBaseValues.Clear();
            this.m_adjustedCountsBaseValues.AddRange(this.Model.CurrentVirtualBlackfinGroup.Master.ResultData.Counts);
            for (int i = this.Model.CurrentVirtualBlackfinGroup.Master.ResultData.Counts.Count; i < 8; i++)
            {
                this.m_adjustedCountsBaseValues.Add(0);
            }
            this.m_adjustedCounts.Clear();
            if (withUpdate)
            {
                this.CountsUpdated();
            }
        }

        /// <summary>
        /// Every count data event refreshes all entries. The event data itself is not read; Counts
        /// reads the master's ResultData instead.
        /// </summary>
        void Master_CurrentCountDataEvent(object sender, BlackfinEventArgs<ResultDataCommsStruct> data)
        {
            this.CountsUpdated();
        }
        #endregion

        #endregion

        #region Count Updaters

        /// <summary>
        /// Pushes each value of Counts to the entry at the same index; entries beyond the length of
        /// Counts keep their old value. Each access to Counts rebuilds the list, and in adjusted
        /// mode also adjusts the baseline, so one call reads it twice per entry.
        /// </summary>
        private void CountsUpdated()
        {
            if (this.m_counters != null && this.m_counters.Count > 0)
            {
                for (int i = 0; i < this.m_counters.Count; i++)
                {
                    if (i < this.Counts.Count)
                    {
                        this.m_counters[i].CountValue = this.Counts[i];
                    }
                }
            }
        }

        #endregion

        #region Util methods

        /// <summary>
        /// LoadCounters also clears the entries, so the list is rebuilt from the model before the
        /// base refresh runs.
        /// </summary>
        public override void RefreshViewModel()
        {
            this.m_counters.Clear();
            this.LoadCounters();
            base.RefreshViewModel();
        }

        #endregion

        #endregion
    }
}
