/*
 * Presents one relay counter model for binding. The chosen relay is found by matching the
 * counter's OnRelay against the relay list owned by the parent RelayViewModel. Every accepted edit
 * writes through to the model and clears the parent's Programmed flag.
 */
using System;
using System.Collections.ObjectModel;

namespace PeopleCounterSetupTool.ViewModels
{
    public class RelayCounterViewModel : PeopleCounterViewModelBase
    {
        /// <summary>
        /// Pulse width is accepted only from 10 to 500 inclusive; the message text below states the
        /// same bounds and has to change with them.
        /// </summary>
        protected const UInt16 PULSE_WIDTH_MIN = 10;
        protected const UInt16 PULSE_WIDTH_MAX = 500;
        protected const string PULSE_WIDTH_MAX_STRING = "Value must be between 10 and 500";
        
        internal RelayViewModel ParentModel;
        
        private PeopleCounterModel.RelayCounterModel m_CounterModel;
        internal PeopleCounterModel.RelayCounterModel CounterModel { get { return m_CounterModel; } }

        internal RelayCounterViewModel(PeopleCounterModel.PeopleCounterModelMain model, DisplayDialogHandler handler,
            RelayViewModel cvm, PeopleCounterModel.RelayCounterModel counterModel) : base(model, handler)
        {
            ParentModel = cvm;
            m_CounterModel = counterModel;
        }

        public ObservableCollection<RelaySettingsViewModel> Relays { get { return ParentModel.RelaySettings; } }

        /// <summary>
        /// The getter scans Relays for the entry whose RelayID equals the model's OnRelay and gives
        /// null when none matches, for example when the list is empty.
        /// </summary>
        public RelaySettingsViewModel SelectedRelay
        {
            get
            {
                foreach (RelaySettingsViewModel item in Relays)
                {
                    if (item.RelayID == m_CounterModel.OnRelay)
                        return item;
                }
                return null;
            }
            set
            {
                // A null selection leaves OnRelay and Programmed untouched, yet the change
                // notification is still raised so the view rereads the getter.
                if (value != null)
                {
                    m_CounterModel.OnRelay = value.RelayID;
                    ParentModel.Programmed = false;
                }
                NotifyPropertyChanged("SelectedRelay");
            }
        }

		public string PulseWidth
        {
			get { return m_CounterModel.PulseWidth.ToString(); }
			set {
                UInt16 tempResult = 0;
                // On a failed parse or range check the model keeps its previous width and only
                // FailedValidation is set; UpdateProgrammed below runs on both paths.
                if (ValidatePropertyMinMaxInclusiveUShort("PulseWidth", PULSE_WIDTH_MAX_STRING, value, PULSE_WIDTH_MIN, PULSE_WIDTH_MAX, out tempResult))
                {
                    m_CounterModel.PulseWidth = tempResult;
                    NotifyPropertyChanged("PulseWidth");
                    FailedValidation = false;
                    ParentModel.Programmed = false;
                }
                else
                {
                    FailedValidation = true;
                }
                ParentModel.UpdateProgrammed();
			}
		}

        public Boolean FailedValidation { get; set; }

        public Boolean Enabled
        {
            get { return m_CounterModel.Enabled;  }
            set
            {
                m_CounterModel.Enabled = value;
                NotifyPropertyChanged("Enabled");
                ParentModel.Programmed = false;
            }
        }
        public String Name
        {
            get { return m_CounterModel.Name; }
        }
        /// <summary>
        /// True only while the parent holds at least one relay.
        /// </summary>
        public Boolean CanBeChanged
        {
            get
            {
                return (Relays.Count > 0);
            }
        }
    }
}
