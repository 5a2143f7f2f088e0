/*
 * Keeps the CAN IO channel list of the current virtual Blackfin group in step with that group's
 * flash table. GetFlashSettings starts a background read through m_worker. Its completion handler
 * re-parses the CAN IO and counter models and rebuilds one CANIOChannelViewModel per channel,
 * pairing each with the basic external counter whose ExternalNumber is ChannelID minus one. Before
 * writing, PerformProgrammingPreChecks validates the edited channels. WriteFlashSettings then
 * removes and creates counters, builds the flash entries and starts a background write, whose
 * completion rebuilds the channels the same way. Worker progress and completion are passed on
 * through this class's own events, and state is read from and written to
 * Model.CurrentVirtualBlackfinGroup and its Master flash table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Text;
using PeopleCounterModel;
using System.Windows;
using PeopleCounterSetupTool.Helpers;


namespace PeopleCounterSetupTool.ViewModels
{
    public class CANIOViewModel : PeopleCounterViewModelBase
    {
        #region Private Members
        /// <summary>
        /// Readonly and created once in the constructor, so bindings keep the same collection. Both
        /// completion handlers Clear and refill it, which raises collection change notifications
        /// for each removal and addition.
        /// </summary>
        private readonly ObservableCollection<CANIOChannelViewModel> m_channels;

        private CANIOChannelViewModel m_selectedChannel;

        #endregion

        #region Public Acessors
    
        public ObservableCollection<CANIOChannelViewModel> Channels
        {
            get { return m_channels; }
        }

   

        public CANIOChannelViewModel SelectedChannel
        {
            get { return m_selectedChannel; }
            set
            {
                m_selectedChannel = value;
                
                NotifyPropertyChanged("SelectedChannel");

            }
        }


        /// <summary>
        /// The getter is false when there is no current group. The setter dereferences the group
        /// directly, so it needs one. Disabling first makes each channel drop its counter name and
        /// reload its model values. Any change then clears the flash table's Programmed flag.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return ((Model.CurrentVirtualBlackfinGroup != null) && (Model.CurrentVirtualBlackfinGroup.CanIOEnabled));
            } 
            set
            {
                if (value == false)
                {
                    foreach (var channel in Channels)
                    {
                        channel.RemoveCounterName();
                        channel.AssignModelValues();
                    }
                }
                Model.CurrentVirtualBlackfinGroup.CanIOEnabled = value;
                NotifyPropertyChanged("Enabled");
                // Disabled is derived from Enabled and has no setter, so its change must be raised
                // here.
                NotifyPropertyChanged("Disabled");
                Programmed = false;
            }
        }

        public bool Disabled
        {
            get
            {
                return !Enabled;
            }
        }

        /// <summary>
        /// The flag lives on Master.FlashTable, not in this class. The getter is false if any link
        /// in the chain is null. The setter does nothing, and raises no notification, in that case.
        /// </summary>
        public bool Programmed
        {
            get 
            {
                return ((Model != null) && (Model.CurrentVirtualBlackfinGroup != null) && (Model.CurrentVirtualBlackfinGroup != null) && (Model.CurrentVirtualBlackfinGroup.Master != null)) && (Model.CurrentVirtualBlackfinGroup.Master.FlashTable.Programmed); 
            }
            
            set
            {
                if ((Model != null) && (Model.CurrentVirtualBlackfinGroup != null) && (Model.CurrentVirtualBlackfinGroup != null) && (Model.CurrentVirtualBlackfinGroup.Master != null))
                {
                    Model.CurrentVirtualBlackfinGroup.Master.FlashTable.Programmed = value;
                    NotifyPropertyChanged("Programmed");
                }
            }
        }

        /// <summary>
        /// When asked to clear the flag, a channel with an invalid counter name forces Programmed
        /// to true instead and returns at once. For example, if programmed is false and only
        /// channel 2 has CounterNameValid false, Programmed ends up true. In every other case the
        /// argument is stored as given.
        /// </summary>
        internal void UpdateProgrammedFlag(bool programmed)
        {
            if (!programmed)
            {
                foreach(var channel in Channels)
                {
                    if (!channel.CounterNameValid)
                    {
                        Programmed = true;
                        return;
                    }
                }
            }
            Programmed = programmed;
        }

        /// <summary>
        /// Read-only view of FlashTable.Permanent, false if any link is null. It is refreshed by
        /// the notifications raised after make-permanent, read and write complete.
        /// </summary>
        public bool Permanent
        {
            get
            {
                return ((Model != null) && (Model.CurrentVirtualBlackfinGroup != null) && (Model.CurrentVirtualBlackfinGroup.Master != null) && (Model.CurrentVirtualBlackfinGroup.Master.FlashTable.Permanent));
            }
        }


        /// <summary>
        /// True while an error message box from DisplayErrorMessage is open. The box's callback
        /// sets it back to false.
        /// </summary>
        private bool m_modalVisible;
        public bool ModalVisible
        {
            get { return m_modalVisible; }
            set
            {
                m_modalVisible = value;
                NotifyPropertyChanged("ModalVisible");
            }
        }
        #endregion

        #region Events
        
        /// <summary>
        /// Each public event mirrors one m_worker event. The relay handlers below check for null
        /// before raising them.
        /// </summary>
        public delegate void GetFlashTableCompleteDelegate(bool pass);
        public event GetFlashTableCompleteDelegate GetFlashTableCompleteEvent;

        public delegate void GetFlashTableProgressDelegate(int percent);
        public event GetFlashTableProgressDelegate GetFlashTableProgressEvent;

        public delegate void WriteFlashTableCompleteDelegate(bool pass);
        public event WriteFlashTableCompleteDelegate WriteFlashTableCompleteEvent;

        public delegate void WriteFlashTableProgressDelegate(int percent);
        public event WriteFlashTableProgressDelegate WriteFlashTableProgressEvent;

        public delegate void MakePermanentCompleteDelegate(bool pass);
        public event MakePermanentCompleteDelegate MakePermanentCompleteEvent;

        public delegate void MakePermanentProgressDelegate(int percent);
        public event MakePermanentProgressDelegate MakePermanentProgressEvent;

        #endregion

        /// <summary>
        /// All six worker events are subscribed here. Channels stays empty until a flash read or
        /// write completes.
        /// </summary>
        internal CANIOViewModel(PeopleCounterModelMain model, DisplayDialogHandler handler)
            : base(model, handler)
        {
            m_worker = new BackgroundWorkerHelper();
            m_worker.GetFlashTableCompleteEvent += new BackgroundWorkerHelper.GetFlashTableCompleteDelegate(m_worker_GetFlashTableCompleteEvent);
            m_worker.GetFlashTableProgressEvent += new BackgroundWorkerHelper.GetFlashTableProgressDelegate(m_worker_GetFlashTableProgressEvent);
            m_worker.WriteFlashTableCompleteEvent += new BackgroundWorkerHelper.WriteFlashTableCompleteDelegate(m_worker_WriteFlashTableCompleteEvent);
            m_worker.WriteFlashTableProgressEvent += new BackgroundWorkerHelper.WriteFlashTableProgressDelegate(m_worker_WriteFlashTableProgressEvent);
            m_worker.MakePermanentCompleteEvent += new BackgroundWorkerHelper.MakePermanentCompleteDelegate(m_worker_MakePermanentCompleteEvent);
            m_worker.MakePermanentProgressEvent += new BackgroundWorkerHelper.MakePermanentProgressDelegate(m_worker_MakePermanentProgressEvent);
            
            m_channels = new ObservableCollection<CANIOChannelViewModel>();
            
        }

        void m_worker_MakePermanentProgressEvent(int percent)
        {
            if (MakePermanentProgressEvent != null)
            {
                MakePermanentProgressEvent(percent);
            }
        }

        /// <summary>
        /// Make-permanent changes flash table state, so Permanent and Programmed are re-notified
        /// after listeners have been told.
        /// </summary>
        void m_worker_MakePermanentCompleteEvent(bool pass)
        {
            if (MakePermanentCompleteEvent != null)
            {
                MakePermanentCompleteEvent(pass);
            }
            NotifyPropertyChanged("Permanent");
            NotifyPropertyChanged("Programmed");
        }

        void m_worker_WriteFlashTableProgressEvent(int percent)
        {
            if (WriteFlashTableProgressEvent != null)
            {
                WriteFlashTableProgressEvent(percent);
            }
        }

        /// <summary>
        /// The selected ChannelID is saved before the list is rebuilt, because Clear discards the
        /// old view models; 0 means nothing was selected. The rebuild below runs whatever the value
        /// of pass.
        /// </summary>
        void m_worker_WriteFlashTableCompleteEvent(bool pass)
        {
            int channelId = 0;
            if (SelectedChannel != null)
            {
                channelId = SelectedChannel.ChannelID;
            }

            // Each model is Reset before parsing, so parsing starts from empty rather than adding
            // to previous state.
            Model.CurrentVirtualBlackfinGroup.CANIO.Reset();
            Model.CurrentVirtualBlackfinGroup.CANIO.ParseFlashSettings(Model.CurrentVirtualBlackfinGroup.Master.FlashTable.FlashEntries);

            Model.CurrentVirtualBlackfinGroup.Counters.Reset();
            Model.CurrentVirtualBlackfinGroup.Counters.ParseFlashEntries(Model.CurrentVirtualBlackfinGroup.Master.FlashTable.FlashEntries, Model.CurrentVirtualBlackfinGroup.Master.Build);

            m_channels.Clear();
            // Matching takes the first BASIC_EXTERNAL counter whose ExternalNumber equals
            // ChannelID minus one. For example, channel 1 matches ExternalNumber 0. A channel with
            // no match gets a null counter.
            foreach (var channel in Model.CurrentVirtualBlackfinGroup.CANIO.Channels)
            {
                IndividualCounterModel counter = null;
                foreach (var cCounter in Model.CurrentVirtualBlackfinGroup.Counters.Counters)
                {
                    if (cCounter.CounterType == AvailableCounterTypes.BASIC_EXTERNAL)
                    {
                        BasicExternalCounterParserInfo cInfo = BasicExternalCounterParser.ExtractBasicExternalCounterInformation(cCounter);
                        if (cInfo.ExternalNumber == (channel.ChannelID - 1))
                        {
                            counter = cCounter;
                            break;
                        }
                    }

                    
                }
                m_channels.Add(new CANIOChannelViewModel(channel, counter, this));
            }

            // Re-selection is by position. A saved ID of 4 needs at least four channels and
            // selects m_channels[3]. Otherwise SelectedChannel is not reassigned.
            if ((channelId != 0) && (m_channels.Count >= channelId))
            {
                SelectedChannel = m_channels[channelId - 1];
            }

            NotifyPropertyChanged("Enabled");
            // Programmed is notified again explicitly, since its setter raises nothing when the
            // Master chain is incomplete.
            Programmed = true;
            NotifyPropertyChanged("Programmed");
            NotifyPropertyChanged("Permanent");
            Model.UpdateViewModels();
            
            // The flag is cleared before the callback runs, so a reset happens only for the write
            // that asked for it.
            if (_resetCounts)
            {
                _resetCounts = false;
                if (ResetCounts != null)
                {
                    ResetCounts();
                }
            }

            // Listeners are told last, after the model view models have been updated and any count
            // reset has run.
            if (WriteFlashTableCompleteEvent!=null)
            {
                WriteFlashTableCompleteEvent(pass);
            }
        }

        void m_worker_GetFlashTableProgressEvent(int percent)
        {
            if (GetFlashTableProgressEvent != null)
            {
                GetFlashTableProgressEvent(percent);
            }
        }

        /// <summary>
        /// Same rebuild as after a write, but it always selects the first channel, if any. It also
        /// raises the completion event before Model.UpdateViewModels rather than after.
        /// </summary>
        void m_worker_GetFlashTableCompleteEvent(bool pass)
        {
            Model.CurrentVirtualBlackfinGroup.CANIO.Reset();
            Model.CurrentVirtualBlackfinGroup.CANIO.ParseFlashSettings(Model.CurrentVirtualBlackfinGroup.Master.FlashTable.FlashEntries);

            Model.CurrentVirtualBlackfinGroup.Counters.Reset();
            Model.CurrentVirtualBlackfinGroup.Counters.ParseFlashEntries(Model.CurrentVirtualBlackfinGroup.Master.FlashTable.FlashEntries, Model.CurrentVirtualBlackfinGroup.Master.Build);

            m_channels.Clear();
            foreach (var channel in Model.CurrentVirtualBlackfinGroup.CANIO.Channels)
            {
                IndividualCounterModel counter = null;
                foreach (var cCounter in Model.CurrentVirtualBlackfinGroup.Counters.Counters)
                {
                    if (cCounter.CounterType == AvailableCounterTypes.BASIC_EXTERNAL)
                    {
                        BasicExternalCounterParserInfo cInfo = BasicExternalCounterParser.ExtractBasicExternalCounterInformation(cCounter);
                        if (cInfo.ExternalNumber == (channel.ChannelID -1))
                        {
                            counter = cCounter;
                            break;
                        }
                    }

                    
                }
                m_channels.Add(new CANIOChannelViewModel(channel, counter, this));
            }

            if (m_channels.Count > 0)
            {
                SelectedChannel = m_channels[0];
            }

            NotifyPropertyChanged("Enabled");
            Programmed = true;
            NotifyPropertyChanged("Programmed");
            NotifyPropertyChanged("Permanent");
            
            if (GetFlashTableCompleteEvent != null)
            {
                GetFlashTableCompleteEvent(pass);
            }

            Model.UpdateViewModels();

        }

        /// <summary>
        /// Keys requested on every read and passed as UEntries on every write. The static
        /// constructor adds 37 IDs: three single IDs, the 32 consecutive IDs 7696 through 7727,
        /// then 7680, then UInt16.MaxValue, which matches the terminator entry WriteFlashSettings
        /// appends.
        /// </summary>
        private static readonly List<ushort> RequiredFlashSettingIDs;
        static CANIOViewModel()
        {
            RequiredFlashSettingIDs = new List<ushort>();
            RequiredFlashSettingIDs.Add(14337);
            RequiredFlashSettingIDs.Add(14336);
            RequiredFlashSettingIDs.Add(14338);
            for (ushort i = 7696; i < 7728; i++)
            {
                RequiredFlashSettingIDs.Add(i);
            }
            RequiredFlashSettingIDs.Add(7680);
            RequiredFlashSettingIDs.Add(UInt16.MaxValue);
        }

        /// <summary>
        /// Only starts the asynchronous read; Channels is filled later by
        /// m_worker_GetFlashTableCompleteEvent. Throws if Model is null, but assumes a current
        /// group exists.
        /// </summary>
        internal void GetFlashSettings()
        {
            if (Model == null)
            {
                throw new Exception("CANIOViewModel GetFlashSettings Model null");
            }
            PeopleCounterModel.FlashEntriesUpdate options = new PeopleCounterModel.FlashEntriesUpdate();
            options.VBF = Model.CurrentVirtualBlackfinGroup.Master;
            options.UEntries = RequiredFlashSettingIDs;

            m_worker.StartGetFlashTableWorker(options);
        }
        
        /// <summary>
        /// Returns false after showing a message when programming must not go ahead. The out value
        /// counts output channels whose basic external counter has no C-type dependants, which is
        /// the number of counters the write will remove.
        /// </summary>
        internal bool PerformProgrammingPreChecks(out int numberOfCountersToRemove)
        {
            if (Model == null)
            {
                throw new Exception("CANIOViewModel WriteFlashSettings Model null");
            }
            int numberOfInputs = 0;
            numberOfCountersToRemove = 0;
            List<CANIOChannelViewModel> badChannels = new List<CANIOChannelViewModel>();
            foreach (var channel in Channels)
            {
                if (!channel.Input)
                {
                    if (channel.AssociatedCounter != null && channel.AssociatedCounter.CounterType == AvailableCounterTypes.BASIC_EXTERNAL)
                    {
                        List<IndividualCounterModel> due = null;
                        // Any dependant counter means this channel's counter cannot be removed, so
                        // the channel is marked bad instead of counted.
                        due = Model.CurrentVirtualBlackfinGroup.Counters.GetDependantCounters(channel.AssociatedCounter, CountersModel.DepedancySearchType.C_TYPE_ONLY);
                        if (due.Count > 0)
                        {
                            badChannels.Add(channel);
                        }
                        else
                        {
                            numberOfCountersToRemove = numberOfCountersToRemove + 1;
                        }
                    }
                }
                else if (channel.Input)
                {
                    // An input channel counts as a new counter only when GetCounterInfo returns
                    // info.
                    BasicExternalCounterParserInfo info = null;
                    info = channel.GetCounterInfo();
                    if (info != null)
                    {
                        numberOfInputs++;
                    }
                }
            }

            // When the number of changed channels equals the number of bad channels, including
            // when both are zero, Programmed is set true. For example, if two channels changed and
            // both are bad, they are about to be reverted below.
            if (Channels.Where(x => x.ChannelHasChanged()).Count() == badChannels.Count())
            {
                Programmed = true;
            }

            if (badChannels.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (var channel in badChannels)
                {
                    channel.AssignModelValues();
                    sb.Append(channel.ChannelName);
                    sb.Append(", ");
                }
                sb.Remove(sb.Length - 2, 2);
                DisplayErrorMessage(Translations.Resources.Translations.CANIO_PROGRAM_FAIL_ONE + "\n" + sb.ToString() + "\n" + Translations.Resources.Translations.CANIO_PROGRAM_FAIL_TWO);
                return false;
            }
            else if (Model.CurrentVirtualBlackfinGroup.Counters.GetNumberOfCountersInUse() - numberOfCountersToRemove + numberOfInputs > 32)
            {
                DisplayErrorMessage(Translations.Resources.Translations.CANIO_VALIDATION_FAILED);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Set by the WriteFlashSettings overload and consumed in
        /// m_worker_WriteFlashTableCompleteEvent.
        /// </summary>
        private bool _resetCounts;

        /// <summary>
        /// Optional callback run after a write that was started with resetCounts true.
        /// </summary>
        public Action ResetCounts;
        internal void WriteFlashSettings(bool resetCounts)
        {
            _resetCounts = resetCounts;
            WriteFlashSettings();
        }

        /// <summary>
        /// Expects PerformProgrammingPreChecks to have passed. Order matters. First the output
        /// channels' counters are removed, then input channels get counters, relay defaults are
        /// queued, channel settings are applied, and finally the entries are collected and written.
        /// </summary>
        internal void WriteFlashSettings()
        {
            if (Model == null)
            {
                throw new Exception("CANIOViewModel WriteFlashSettings Model null");
            }


            {
                List<IndividualCounterModel> externalCounters = new List<IndividualCounterModel>();
                foreach (var channel in Channels)
                {
                    if (!channel.Input && channel.AssociatedCounter != null && channel.AssociatedCounter.CounterType == AvailableCounterTypes.BASIC_EXTERNAL)
                    {
                        externalCounters.Add(channel.AssociatedCounter);
                    }
                }
                // The collected counters are removed from the highest CounterFlashID down.
                externalCounters = externalCounters.OrderByDescending(x => x.CounterFlashID).ToList();

                foreach (var counter in externalCounters)
                {
                    Model.CurrentVirtualBlackfinGroup.RemoveCounterLeaveAssociatedEntities(counter);
                }
            }

            // An input channel whose AssociatedCounter is not found in the group's counter list
            // gets a new basic external counter built from its info. A null info leaves the
            // channel unchanged.
            foreach (var channel in Channels)
            {
                if (channel.Input)
                {
                    bool exists = false;
                    foreach (var counter in Model.CurrentVirtualBlackfinGroup.Counters.Counters)
                    {
                        if (counter.Equals(channel.AssociatedCounter))
                        {
                            exists = true;
                            break;
                        }
                    }
                    if (!exists)
                    {
                        BasicExternalCounterParserInfo info = null;

                        info = channel.GetCounterInfo();

                        if(info != null)
                        {
                            IndividualCounterModel newCounter = null;
                            newCounter = BasicExternalCounterParser.CreateBasicExternalCounter(Model.CurrentVirtualBlackfinGroup.Counters, info);
                            channel.AssociatedCounter = newCounter;

                        }
                    }
                }
            }

            Model.CurrentVirtualBlackfinGroup.CanIOEnabled = Enabled;

            // Entries are appended in this order: default relay settings, CAN IO settings, counter
            // entries and a final entry keyed UInt16.MaxValue.
            PeopleCounterModel.FlashEntriesUpdate options = new PeopleCounterModel.FlashEntriesUpdate();
            options.VBF = Model.CurrentVirtualBlackfinGroup.Master;
            options.Entries = new List<DorlaTia.BlackfinCore.BlackfinFlashEntry>();
            options.UEntries = RequiredFlashSettingIDs;

            foreach (var channel in Channels)
            {
                // A channel that is disabled, or changed to input, and that the group reports as
                // disabled gets a default relay flash setting. Its key is 11282 plus ChannelID
                // minus one, so channel 3 uses 11284.
                if (channel.Disable || channel.StateChangedToInput())
                {
                    if (Model.CurrentVirtualBlackfinGroup.HasCANIOChannelBeenDisabled(channel.ChannelID))
                    {
                        ushort key = (ushort)(11282 + (channel.ChannelID - 1));
                        byte canIOIndex = (byte)(channel.ChannelID - 1);
                        // The relay is the one on CAN IO whose RelayID is the zero-based channel
                        // index. If there is none, no counters are touched, but the default entry
                        // is still added.
                        var relaySetting = Model.CurrentVirtualBlackfinGroup.Relay.RelaySettings.Where(x => x.RelayIndex.OnCANIO && x.RelayIndex.RelayID == canIOIndex).FirstOrDefault();

                        if (relaySetting != null)
                        {
                            foreach (var rCounter in Model.CurrentVirtualBlackfinGroup.Relay.RelayCounters)
                            {
                                if (rCounter.OnRelay == relaySetting.RelayIndex)
                                {
                                    IndividualCounterModel counter = Model.CurrentVirtualBlackfinGroup.Counters.Counters.Where(x => x.CounterIndex == rCounter.Index).FirstOrDefault();
                                    if (counter != null)
                                    {
                                        // Each counter whose index belongs to a relay counter on
                                        // this relay loses its relay output.
                                        counter.RelayOutputEnabled = false;
                                    }
                                }
                            }
                        }



                        options.Entries.Add(Model.CurrentVirtualBlackfinGroup.Relay.CreateDefaultFlashSetting(key));
                    }

                }
            }

            // Every channel applies its edited values before the group's CAN IO flash settings are
            // collected on the next step.
            foreach (var channel in Channels)
            {
                channel.ApplySettings();
            }

            options.Entries.AddRange(Model.CurrentVirtualBlackfinGroup.CANIO.GetFlashSettings());
            options.Entries.AddRange(Model.CurrentVirtualBlackfinGroup.Counters.CreateFlashEntries(Model.CurrentVirtualBlackfinGroup.Master.Build));
            options.Entries.Add(new DorlaTia.BlackfinCore.BlackfinFlashEntry() { KeyID = UInt16.MaxValue });

            // Runs asynchronously. m_worker_WriteFlashTableCompleteEvent re-parses the written
            // table and rebuilds Channels.
            m_worker.StartWriteFlashTableWorker(options);
        }

        /// <summary>
        /// ModalVisible stays true from showing the box until its result callback runs.
        /// </summary>
        private void DisplayErrorMessage(string message)
        {
            ModalVisible = true;
            ShowMessageBox(message, MessageBoxButton.OK, true, (sender, result) =>
            {
                ModalVisible = false;
            });
        }
        /// <summary>
        /// Starts the asynchronous make-permanent; its completion re-notifies Permanent and
        /// Programmed.
        /// </summary>
        internal void MakePermanent()
        {
            if (Model == null)
            {
                throw new Exception("CANIOViewModel MakePermanent Model null");
            }
            m_worker.StartMakePermanentWorker(Model.CurrentVirtualBlackfinGroup.Master);
        }

        /// <summary>
        /// One worker, created in the constructor, serves read, write and make-permanent.
        /// </summary>
        private BackgroundWorkerHelper m_worker;

        /// <summary>
        /// Throws on null arguments. It compares each other channel's CounterName with
        /// string.Equals, which is case-sensitive, and skips the channel passed in, so a channel
        /// never clashes with its own name.
        /// </summary>
        internal bool DoesNameExistInOtherChannels(string name, CANIOChannelViewModel channelViewModel)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name", MethodBase.GetCurrentMethod().Name + " name can not be null");
            }
            if (channelViewModel == null)
            {
                throw new ArgumentNullException("channelViewModel", MethodBase.GetCurrentMethod().Name + " channelViewModel can not be null");
            }

            foreach (var channel in Channels)
            {
                if (channel != channelViewModel)
                {
                    if (channel.CounterName.Equals(name))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

    }
}
