using System;
using System.Collections.Generic;
using System.Linq;
using PeopleCounterModel;

namespace PeopleCounterSetupTool.ViewModels
{
    public class CANIOChannelViewModel : ViewModelBase
    {
        #region [ Private member variables ]
        readonly CANIOChannelModel m_model;
        CANIOChannelModel.ChannelState m_state;
        bool m_enablePullUp;
        CANIOChannelModel.CANIOPolarity m_polarity;
        string m_counterName;
        CANIOViewModel m_parentModel;
        PeopleCounterModel.IndividualCounterModel m_associatedCounter;
        #endregion

        internal CANIOChannelModel Model { get { return this.m_model; } }

        #region [ UI View Properties ]
        /// <summary>
        /// Property for if the current channel is set as an input channel for the UI
        /// </summary>
        public bool Input
        {
            // The three state setters act only on true, so a radio button being unchecked never
            // changes the state.
            get { return m_state == CANIOChannelModel.ChannelState.INPUT; }
            set
            {
                if (value)
                {
                    m_state = CANIOChannelModel.ChannelState.INPUT;
                    // Re-assigning the name runs input validation again now that the state is
                    // Input.
                    CounterName = m_counterName;
                    NotifyPropertyChanged("Input");
                    NotifyPropertyChanged("Output");
                    NotifyPropertyChanged("Disable");
                    NotifyPropertyChanged("CounterName");
                    NotifyPropertyChanged("PullUpEnabled");
                }
            }
        }

        /// <summary>
        /// Property for if the current channel is set as an output for the UI
        /// </summary>
        public bool Output
        {
            get { return m_state == CANIOChannelModel.ChannelState.OUTPUT; }
            set
            {
                if (value)
                {
                    m_state = CANIOChannelModel.ChannelState.OUTPUT;
                    // Output and Disable channels carry no counter, so the name is cleared and its
                    // validation error removed.
                    CounterName = String.Empty;
                    NotifyPropertyChanged("Output");
                    NotifyPropertyChanged("Input");
                    NotifyPropertyChanged("Disable");
                    NotifyPropertyChanged("CounterName");
                    NotifyPropertyChanged("PullUpEnabled");
                }
            }
        }

        /// <summary>
        /// Property for if the current channel is disabled for the UI
        /// </summary>
        public bool Disable
        {
            get { return m_state == CANIOChannelModel.ChannelState.DISABLE; }
            set
            {
                if (value)
                {
                    m_state = CANIOChannelModel.ChannelState.DISABLE;
                    // A disabled channel cannot keep a pull-up, so it is switched off before the
                    // UI is notified.
                    EnablePullUp = false;
                    CounterName = String.Empty;
                    NotifyPropertyChanged("Disable");
                    NotifyPropertyChanged("Input");
                    NotifyPropertyChanged("Output");
                    NotifyPropertyChanged("CounterName");
                    NotifyPropertyChanged("EnablePullUp");
                    NotifyPropertyChanged("PullUpEnabled");
                }
            }
        }

        /// <summary>
        /// Property for if a pull up is available for this channel
        /// </summary>
        public bool PullUpEnabled
        {
            // Channels above 8 are the R channels and never offer a pull-up; IO channels offer one
            // unless disabled.
            get { return (m_model.ChannelID > 8) ? false : m_state != CANIOChannelModel.ChannelState.DISABLE; }
        }

        /// <summary>
        /// Property for if the pull ups are enabled. pull ups are specifically for IR channels
        /// </summary>
        public bool EnablePullUp
        {
            get { return m_enablePullUp; }
            set
            {
                if (m_enablePullUp != value)
                {
                    m_enablePullUp = value;
                    // Each change reports to the parent so it can track unsaved edits.
                    m_parentModel.UpdateProgrammedFlag(false);
                }
            }
        }

        /// <summary>
        /// Property for if the polarity is set to normally open
        /// </summary>
        public bool NormallyOpen
        {
            get { return m_polarity == CANIOChannelModel.CANIOPolarity.NORMALLY_OPEN; }
            set
            {
                if (value)
                {
                    m_polarity = CANIOChannelModel.CANIOPolarity.NORMALLY_OPEN;
                    m_parentModel.UpdateProgrammedFlag(false);
                }
            }
        }

        /// <summary>
        /// Property for if the polarity is set to normally closed
        /// </summary>
        public bool NormallyClosed
        {
            get { return m_polarity == CANIOChannelModel.CANIOPolarity.NORMALLY_CLOSED; }
            set
            {
                if (value)
                {
                    m_polarity = CANIOChannelModel.CANIOPolarity.NORMALLY_CLOSED;
                    m_parentModel.UpdateProgrammedFlag(false);
                }
            }
        }

        /// <summary>
        /// Property for the channel ID. The ID starts at IO1 and ends at R3
        /// </summary>
        public int ChannelID { get { return m_model.ChannelID; } }

        /// <summary>
        /// Property for the channel name given the CANIO model and model ID
        /// </summary>
        public string ChannelName
        {
            get
            {
                if (m_model.ChannelID > 8)
                {
                    // Channel IDs 9 to 11 map to R1 to R3, and 1 to 8 map to IO1 to IO8; for
                    // example 10 gives "R2".
                    return "R" + (m_model.ChannelID - 8);
                }
                else
                {
                    return "IO" + m_model.ChannelID;
                }
            }
        }

        /// <summary>
        /// Controls the ui for inputs or outputs as IO1-8 are always inputs while R1-3 are always outputs
        /// </summary>
        public bool InputEnabled { get { return m_model.ChannelID <= 8; } }
        #endregion

        internal Boolean CounterNameValid { get; set; }
        /// <summary>
        /// Property for the Name of the counter associated with the current channel
        /// </summary>
        public string CounterName
        {
            get { return m_counterName; }
            set 
            {
                m_counterName = value;
                // Only input channels validate the name; any other state counts as valid and drops
                // an earlier name error.
                if (m_state == CANIOChannelModel.ChannelState.INPUT)
                {
                    string newCounterName = String.Empty;

                    CounterNameValid = this.ValidateCounterName("CounterName", Translations.Resources.Translations.CANIO_VALID_COUNTER_NAME, m_counterName, out newCounterName, false);
                    if (CounterNameValid)
                    {
                        // On a failed check, the typed text stays in m_counterName so the user can
                        // correct it.
                        m_counterName = newCounterName;
                    }
                }
                else
                {
                    CounterNameValid = true;
                    RemoveCounterName();
                }
                // The parent is told whether this channel now holds an invalid name.
                m_parentModel.UpdateProgrammedFlag(!CounterNameValid);
            }
        }

        /// <summary>
        /// Property for the counter object assoicated with the current channel
        /// </summary>
        public PeopleCounterModel.IndividualCounterModel AssociatedCounter 
        {
            get 
            { 
                return m_associatedCounter; 
            }
            set
            {
                m_associatedCounter = value;
                if (m_associatedCounter != null)
                {
                    // Uses the field rather than the setter, so the name is not validated and the
                    // parent flag is not updated.
                    m_counterName = m_associatedCounter.CounterName;
                }
                NotifyPropertyChanged("AssociatedCounter");
            }
        }

        /// <summary>
        /// Construct a CANIO channel with a assoicated counter and parent UI model
        /// </summary>
        /// <param name="model">The CANIO channel model to associated with</param>
        /// <param name="parent">The parent viewmodel used to interact with the validation rules and flags</param>
        internal CANIOChannelViewModel(CANIOChannelModel model, PeopleCounterModel.IndividualCounterModel associatedCounter, CANIOViewModel parent)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model", "CANIOChannelViewModel mode can not be null");
            }                
            if (parent == null)
            {
                throw new ArgumentNullException("parent", "CANIOViewModel can not be null");
            }

            m_counterName = String.Empty;
            m_parentModel = parent;
            m_model = model;
            m_associatedCounter = associatedCounter;
            // Loads state, pull-up, polarity and name from the model, so a new channel starts
            // unchanged.
            AssignModelValues();
        }

        /// <summary>
        /// Copy the values from the CANIO channel model
        /// </summary>
        public void AssignModelValues()
        {
            m_state = m_model.State;
            m_enablePullUp = m_model.EnablePullUp;
            m_polarity = m_model.Polarity;
            //If we have an associated counter, replace our counter name with the counter model counter name
            if (m_associatedCounter != null)
            {
                m_counterName = m_associatedCounter.CounterName;
            }
            else
            {
                m_counterName = String.Empty;
            }
            // A freshly loaded name counts as valid, even though it is not validated here.
            CounterNameValid = true;
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Determines if the the current channel and the ui channels are the same
        /// </summary>
        /// <returns>Return true if they differ and false if they are the same</returns>
        public bool ChannelHasChanged()
        {
            if (m_state != m_model.State)
                return true;
            if (this.m_enablePullUp != m_model.EnablePullUp)
                return true;
            if (m_polarity != m_model.Polarity)
                return true;
            // Without an associated counter, a name change alone is not reported as a change.
            if (this.AssociatedCounter != null && m_counterName != AssociatedCounter.CounterName)
                return true;
            return false;
        }

        /// <summary>
        /// Determines if the UI state has been changed to input
        /// </summary>
        /// <returns>True if the model is not input and the UI's state is input, false otherwise</returns>
        public bool StateChangedToInput()
        {
            // True only when the channel moves from a non-input state in the model to Input in the
            // UI.
            if (m_model.State == CANIOChannelModel.ChannelState.INPUT)
            {
                return false;
            }
            else if (m_state != CANIOChannelModel.ChannelState.INPUT)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        internal bool ValidateCounterName(string propertyName, string message, string valIn, out string valOut, bool getting)
        {
            valOut = String.Empty;
            bool result = ValidateProperty(propertyName, message, () =>
            {
                // A name is rejected when empty, blank, longer than 23 characters, refused by the
                // group, or already used by another channel.
                if (String.IsNullOrEmpty(valIn)) return false;
                if (String.IsNullOrWhiteSpace(valIn)) return false;
                if (valIn.Length > 23) return false;
                // Any non-zero result from the group check counts as a rejection.
                if (this.m_parentModel.Model.CurrentVirtualBlackfinGroup.IsCounterNameValid(valIn, getting) != 0)
                {
                    return false;
                }
                if (this.m_parentModel.DoesNameExistInOtherChannels(valIn, this))
                {
                    return false;
                }
                return true;
            });

            if (result)
            {
                valOut = valIn;
            }
            return result;
        }

        internal void RemoveCounterName()
        {
            if (this.FailedValidationRules.ContainsKey("CounterName"))
            {
                this.FailedValidationRules.Remove("CounterName");
            }
        }

        internal void ApplySettings()
        {
            // The counter name is not written to the model here; GetCounterInfo handles it
            // separately.
            m_model.State = m_state;
            m_model.EnablePullUp = m_enablePullUp;
            m_model.Polarity = m_polarity;
        }

        internal PeopleCounterModel.BasicExternalCounterParserInfo GetCounterInfo()
        {
            if (m_associatedCounter != null)
            {
                // An existing counter is renamed in place, and null is returned so the caller adds
                // nothing new.
                m_associatedCounter.CounterName = this.CounterName;
            }
            else
            {
                return new BasicExternalCounterParserInfo()
                {
                    CounterName = this.CounterName,
                    ExternalNumber = this.ChannelID - 1
                };
            }

            return null;
        }
    }
}
