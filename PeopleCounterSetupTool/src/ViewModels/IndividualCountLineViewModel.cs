/*
 * Wraps one count line model and the counter linked to it, so the floor plan can read and edit the
 * line's points, flags, count mode and name. GroundPlaneViewModel builds a fresh set of these on
 * every read of its Countlines property, and passes each line the first basic counter whose script
 * uses that line's index, or null. Property setters change only the in-memory models and raise a
 * property change. The line's settings reach the sensor later, when
 * GroundPlaneViewModel.UpdateCountLines sends the whole line and counter set. Delete asks the
 * current group to remove the line, shows any dependants failure through the parent view model,
 * and then refreshes the view models.
 */
using PeopleCounterSetupTool.Validators;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using PeopleCounterModel;
using System.Windows.Media;

namespace PeopleCounterSetupTool.ViewModels
{
    /// <summary>
    /// View model for one count line and the basic counter linked to it, if there is one. A rename
    /// is written to both.
    /// </summary>
    public class IndividualCountLineViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// The constructor throws on a null model, so this field is always set on a built instance,
        /// and the null fallbacks in the getters below are never reached.
        /// </summary>
        private readonly IndividualCountLineModel m_model;
        /// <summary>
        /// Null when no basic counter matched the line; the rename, text colour and icon code then
        /// skip the counter.
        /// </summary>
        private readonly IndividualCounterModel m_associatedCounter;
        private readonly PeopleCounterModelMain m_peopleCounterModel;
        /// <summary>
        /// May be null, since the constructor accepts it; it is used only by Delete, to show the
        /// dependants message.
        /// </summary>
        private readonly PeopleCounterViewModelBase m_parentViewModel;
        #endregion

        #region Properties
        internal IndividualCountLineModel Model
        {
            get
            {
                return m_model;
            }
        }

        internal IndividualCounterModel CounterModel
        {
            get
            {
                return this.m_associatedCounter;
            }
        }

        public List<Point> Points
        {
            get
            {
                if (m_model != null)
                {
                    // The cast returns the model's own list object, so callers that edit the
                    // returned list change the line's points directly.
                    return (List<Point>)m_model.CountlinePoints;
                }
                return null;
            }
        }

        public Boolean Enabled
        {
            get
            {
                if (m_model != null)
                {
                    return m_model.Enabled;
                }
                return false;
            }
            set
            {
                if (m_model != null)
                {
                    // GroundPlaneViewModel.EnabledLines counts this flag, but it reads a freshly
                    // built set of view models, so it sees the change only through the model.
                    m_model.Enabled = value;
                }
                NotifyPropertyChanged("Enabled");
            }
        }

        public Boolean RelayEnabled
        {
            get
            {
                if (m_model != null)
                {
                    return m_model.RelayOutputEnabled;
                }
                return false;
            }
            set
            {
                if (m_model != null)
                {
                    m_model.RelayOutputEnabled = value;
                }
                NotifyPropertyChanged("RelayEnabled");
            }
        }

        public CountMode CountMode
        {
            get
            {
                if (m_model != null)
                {
                    return m_model.CountMode;
                }
                // NOT_SET is the fallback count mode when there is no model.
                return CountMode.NOT_SET;
            }
            set
            {
                if (m_model != null)
                {
                    m_model.CountMode = value;
                }
                NotifyPropertyChanged("CountMode");
            }
        }

        public UInt16 Number
        {
            get
            {
                if (m_model != null)
                {
                    return m_model.Number;
                }
                return 0;
            }
        }

        public UInt16 Index
        {
            get
            {
                if (m_model != null)
                {
                    return m_model.Index;
                }
                // UInt16.MaxValue is the value used when there is no model, so it can't be
                // mistaken for a real index such as 0.
                return UInt16.MaxValue;
            }
        }

        public String Name
        {
            get
            {
                if (m_model != null)
                {
                    return m_model.Name;
                }
                return string.Empty;
            }
            set
            {
                if (m_model != null)
                {
                    m_model.Name = value;
                    // The linked basic counter is renamed along with the line, so the two names
                    // stay the same.
                    if(m_associatedCounter != null)
                    {
						m_associatedCounter.CounterName = value;
                    }
                }
                NotifyPropertyChanged("Name");
            }
        }

        public SolidColorBrush TextColour 
        { 
            get
            {
                // Only lines that have a basic counter can show white text; it is used for the
                // three magic count numbers.
                if (m_associatedCounter != null && m_associatedCounter.CounterType == AvailableCounterTypes.BASIC_LINE)
                {
                    // For example, number 7186 with a basic counter gives white text, but the same
                    // number on a line with no counter gives black. m_model is not null-checked
                    // here; this relies on the constructor check.
                    if (m_model.Number == 7170 //Positive magic count
                        || m_model.Number == 7186 //Negative magic count
                        || m_model.Number == 7194)//Magic count
                    {
                        return App.Current.Resources["Pritara White"] as SolidColorBrush;
                    }
                }
                return App.Current.Resources["Pritara Black"] as SolidColorBrush;
            }
        }

        public string TempIcon
        {
            get
            {
                if (this.m_associatedCounter != null)
                {
                    // A line with no counter, or a counter type not listed below, shows the empty
                    // string.
                    switch(m_associatedCounter.CounterType)
                    {
                        case AvailableCounterTypes.BASIC_LINE:
                            return "B";
                        case AvailableCounterTypes.ALTERNATIVE:
                            return "A";
                        case AvailableCounterTypes.SEQUENTIAL:
                            return "S";
                        case AvailableCounterTypes.BASIC_EXTERNAL:
                            return "E";
                        case AvailableCounterTypes.SUMMATION:
                            return "=";
                        case AvailableCounterTypes.CUSTOM:
                            return "C";
                    }
                }
                return "";
            }
        }

        #endregion Properties

        #region Constructor

        internal IndividualCountLineViewModel(PeopleCounterViewModelBase parentViewModel, PeopleCounterModel.PeopleCounterModelMain peopleCounterModel, IndividualCountLineModel model, IndividualCounterModel associatedCounter)
        {
            if (model == null)
            {
                // Inside a constructor, GetCurrentMethod().Name is ".ctor", so the message reads
                // ".ctor model can not be null".
                throw new ArgumentNullException("model", String.Format("{0} model can not be null", MethodBase.GetCurrentMethod().Name));
            }
            if (peopleCounterModel == null)
            {
                throw new ArgumentNullException("peopleCounterModel", String.Format("{0} peopleCounterModel can not be null", MethodBase.GetCurrentMethod().Name));
            }
            m_model = model;
            // The parent and the counter are stored as given, and either may be null.
            m_parentViewModel = parentViewModel;
            m_associatedCounter = associatedCounter;
            m_peopleCounterModel = peopleCounterModel;

        }

        #endregion

        #region Methods

        internal void Flip()
        {
            if (m_model != null)
            {
                // No property change is raised here or in Reset, so bound views update only when
                // something else notifies them, such as NotifyCountlines on the ground plane view
                // model.
                m_model.Flip();
            }
        }

        internal void Reset()
        {
            if (m_model != null)
            {
                m_model.Reset();
            }
        }

        /// <summary>
        /// Removes the line together with its linked counter. This fails when other counters depend
        /// on it, and the user is then told their names.
        /// </summary>
        internal bool Delete()
        {
            bool result = true;
            if (m_model != null)
            {
                VirtualBlackfinGroup.CounterCountlineRemoveResult checkResult = null;
                // The group is read at delete time, so the line is removed from whichever group is
                // current at that moment.
                checkResult = m_peopleCounterModel.CurrentVirtualBlackfinGroup.RemoveCountLineAndAssociatedCounter(m_model);

                // A dependants failure is reported only when there is a parent to show the message
                // on. Without one, the method still returns true.
                if (checkResult.State == VirtualBlackfinGroup.CounterCountlineRemoveResult.CCRSState.DEPENDANTS && m_parentViewModel != null)
                {
                    string names = string.Empty;
                    foreach (IndividualCounterModel dependant in checkResult.Dependants)
                    {
                        // Each name is followed by a space, so two dependants named "In" and "Out"
                        // give "In Out " after the translated failure text.
                        names += dependant.CounterName + " ";
                    }
                    m_parentViewModel.ShowMessageBox(Translations.Resources.Translations.COUNTER_REMOVE_FAIL_DEP + names);
                    result = false;
                }
            }

            // View models are refreshed on every path, including failure, so the UI matches the
            // model again.
            m_peopleCounterModel.UpdateViewModels();
            // Also true when the removal result reports dependants but there is no parent to show
            // the message on.
            return result;
        }

        #endregion
    }
}
