/*
 * Lists the counter types that may be added to the current group and tracks which one the user
 * picks. InitViewModel refills AvailableCounters from the master's build and, on newer builds,
 * from CanCreateBasicLineCounter, then clears the selection. The SelectedCounter setter re-raises
 * OKEnabled, which is true only while a selection exists. AvailableCounterInfo pairs a type with
 * its translated name, which ToString returns for display.
 */
namespace PeopleCounterSetupTool.ViewModels
{
    using System.Collections.ObjectModel;
    using System.Windows;

    using PeopleCounterModel;
    using PeopleCounterSetupTool.Validators;

    using Translations.Resources;

    /// <summary>
    /// Offers the counter types that can be added to the current group, based on its master's
    /// build.
    /// </summary>
    public class AddCounterDialogViewModel : PeopleCounterViewModelBase
    {
        #region Types

        public class AvailableCounterInfo
        {
            public AvailableCounterTypes CounterType { get; set; }

            /// <summary>
            /// Translated display text, also returned by ToString.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Two entries are equal when both the type and the display name match, consistent with
            /// GetHashCode.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                AvailableCounterInfo counter = obj as AvailableCounterInfo;

                if (counter == null)
                {
                    return false;
                }

                // String equality here is ordinal and accepts a null Name on either side.
                return this.CounterType == counter.CounterType && this.Name == counter.Name;
            }

            public override int GetHashCode()
            {
                // Calls Name.GetHashCode, so a null Name throws here even though Equals accepts
                // it.
                return this.Name.GetHashCode() ^ this.CounterType.GetHashCode();
            }

            public override string ToString()
            {
                return this.Name;
            }
        }

        #endregion

        #region Properties

        public ObservableCollection<AvailableCounterInfo> AvailableCounters
        {
            get
            {
                return m_availableCounters;
            }
        }

        /// <summary>
        /// The same instance is cleared and refilled by InitViewModel, so views bound to
        /// AvailableCounters keep the same collection.
        /// </summary>
        private readonly ObservableCollection<AvailableCounterInfo> m_availableCounters = new ObservableCollection<AvailableCounterInfo>();


        public AvailableCounterInfo SelectedCounter
        {
            get { return m_selectedCounter; }

            set
            {
                m_selectedCounter = value;
                this.NotifyPropertyChanged("SelectedCounter");
                // OKEnabled is derived from the selection, so it is re-notified whenever the
                // selection changes.
                this.NotifyPropertyChanged("OKEnabled");
            }
        }

        public bool OKEnabled
        {
            get
            {
                // Checks nothing but whether an entry is selected.
                return SelectedCounter != null;
            }
        }

        private AvailableCounterInfo m_selectedCounter = null;

        #endregion

        internal AddCounterDialogViewModel(PeopleCounterModel.PeopleCounterModelMain model, PeopleCounterViewModelBase.DisplayDialogHandler handler)
            : base(model, handler)
        {
            // Set through the property so OKEnabled is notified as false from the start.
            this.SelectedCounter = null;
        }

        public void InitViewModel()
        {
            // Cleared first so calling InitViewModel again does not duplicate entries.
            this.m_availableCounters.Clear();
            
            // Newer builds offer all four types, with basic line only while the group can still
            // take one; older builds offer basic line only.
            if (BuildVersionValidator.BuildRevisionGreaterThan(this.Model.CurrentVirtualBlackfinGroup.Master, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                if (this.Model.CurrentVirtualBlackfinGroup.CanCreateBasicLineCounter())
                {
                    m_availableCounters.Add(
                        new AvailableCounterInfo
                        {
                            CounterType = AvailableCounterTypes.BASIC_LINE,
                            Name = global::Translations.Resources.Translations.BASIC_LINE
                        });
                }

                // Entries are added in the order basic line, sequential, alternative, summation,
                // which is the order the list shows.
                m_availableCounters.Add(
                    new AvailableCounterInfo
                    {
                        CounterType = AvailableCounterTypes.SEQUENTIAL,
                        Name = global::Translations.Resources.Translations.SEQUENTIAL_LINE
                    });

                m_availableCounters.Add(
                    new AvailableCounterInfo
                    {
                        CounterType = AvailableCounterTypes.ALTERNATIVE,
                        Name = global::Translations.Resources.Translations.ALTERNATIVE_LINE
                    });

                m_availableCounters.Add(
                    new AvailableCounterInfo
                    {
                        CounterType = AvailableCounterTypes.SUMMATION,
                        Name = global::Translations.Resources.Translations.SUMMATION
                    });
            }
            else
            {
                // This branch adds BASIC_LINE without asking CanCreateBasicLineCounter.
                m_availableCounters.Add(
                    new AvailableCounterInfo
                    {
                        CounterType = AvailableCounterTypes.BASIC_LINE,
                        Name = global::Translations.Resources.Translations.BASIC_LINE
                    });
            }

            // The selection is reset so OK stays disabled until the user picks a type.
            this.SelectedCounter = null;
        }
    }
}
