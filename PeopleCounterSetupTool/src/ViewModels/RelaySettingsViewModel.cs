/*
 * Presents one relay's settings for binding. Polarity and the heartbeat switch pass straight
 * through to the model. Heartbeat pulse width and period are held as the text the user typed and
 * are copied into the model only once they parse and fall in range. Each accepted change clears
 * the parent RelayViewModel's Programmed flag, and each text edit, valid or not, ends with the
 * parent's UpdateProgrammed.
 */
using System;
using PeopleCounterModel;

namespace PeopleCounterSetupTool.ViewModels
{
    public class RelaySettingsViewModel : PeopleCounterViewModelBase
    {
        private RelaySettingsModel m_settingsModel;

        /// <summary>
        /// True while the last text entered for HeartbeatPulseWidth failed parsing or its range
        /// check; HeartbeatPeriodValidationFailed below does the same for the period.
        /// </summary>
        public Boolean HeartbeatPulseWidthValidationFailed { get; set;}

        public Boolean HeartbeatPeriodValidationFailed { get; set; }

        /// <summary>
        /// Text as last typed, kept even when invalid so the box still shows it; the model holds
        /// the last valid number.
        /// </summary>
        private String m_heartbeatPulseWidth;
        private String m_heartbeatPeriod;
        
        internal RelayViewModel ParentModel;

        internal RelaySettingsViewModel(PeopleCounterModelMain model, DisplayDialogHandler handler, RelayViewModel cvm,
            RelaySettingsModel settingsModel) : base(model, handler)
        {
            this.ParentModel = cvm;
            m_settingsModel = settingsModel;
            InitialiseValues();
        }

        /// <summary>
        /// Called only from the constructor, so later changes made directly to the model are not
        /// reflected in the two text fields.
        /// </summary>
        private void InitialiseValues()
        {
            m_heartbeatPeriod = m_settingsModel.HeartbeatPeriod.ToString();
            m_heartbeatPulseWidth = m_settingsModel.HeartbeatPulseWidth.ToString();        
        }

        public string Name
        {
            // The display name is whatever the settings model's ToString returns.
            get { return m_settingsModel.ToString();  }
        }

        public Boolean Polarity
        {
            // Inverted: the view's true is stored as false in the model and the other way round.
            get { return !m_settingsModel.Polarity; }
            set
            {
                m_settingsModel.Polarity = !value;
                NotifyPropertyChanged("Polarity");
                ParentModel.Programmed = false;
            }
        }

        public Boolean HeartbeatEnabled
        {
            get { return m_settingsModel.HeartbeatEnabled; }
            set
            {
                m_settingsModel.HeartbeatEnabled = value;
                NotifyPropertyChanged("HeartbeatEnabled");
                ParentModel.Programmed = false;
            }
        }

        public String HeartbeatPulseWidth
        {
            get { return m_heartbeatPulseWidth; }
            set
            {
                UInt16 temp_result = 0;
                m_heartbeatPulseWidth = value;
                // Accepted range is 10 to 1000 inclusive; the text was stored above before this
                // check, so a rejected value such as "5" stays visible while the model keeps its
                // old width.
                if (ValidatePropertyMinMaxInclusiveUShort("HeartbeatPulseWidth", "Value must be between 10 and 1000", value, 10, 1000, out temp_result))
                {
                    m_settingsModel.HeartbeatPulseWidth = temp_result;
                    NotifyPropertyChanged("HeartbeatPulseWidth");
                    HeartbeatPulseWidthValidationFailed = false;
                    ParentModel.Programmed = false;
                }
                else
                {
                    HeartbeatPulseWidthValidationFailed=true;
                }
                ParentModel.UpdateProgrammed();
            }
        }

        public String HeartbeatPeriod
        {
            get { return m_heartbeatPeriod; }
            set
            {
                UInt16 tempResult = 0;
                m_heartbeatPeriod = value;
                // Accepted range is 10 to 600 inclusive, handled the same way as the pulse width.
                if (ValidatePropertyMinMaxInclusiveUShort("HeartbeatPeriod", "Value must be between 10 and 600", value, 10, 600, out tempResult))
                {
                    m_settingsModel.HeartbeatPeriod = tempResult;
                    NotifyPropertyChanged("HeartbeatPeriod");
                    HeartbeatPeriodValidationFailed = false;
                    ParentModel.Programmed = false;
                }
                else
                {
                    HeartbeatPeriodValidationFailed = true;
                }
                ParentModel.UpdateProgrammed();
            }
        }

        /// <summary>
        /// RelayCounterViewModel matches its counter's OnRelay against this value to find the
        /// selected relay.
        /// </summary>
        public AvailableRelay RelayID { 
            get { 
                return m_settingsModel.RelayIndex;
            } 
        }
    }
}
