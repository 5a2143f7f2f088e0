/*
 * Holds one side of the restore dialog, either the ceiling or the restore file. It keeps that
 * side's configured and unconfigured unit lists and the one unit selected from them. The dialog
 * view model fills the lists and sets CurrentUnit. Clear resets all three.
 */
using System.Collections.ObjectModel;
using JaldeRix;
using Translations.Resources;
using Global;

namespace PeopleCounterSetupTool.ViewModels.Restore
{
    public class RestoreGroundPlaneViewModel : ViewModelBase
    {
        #region constructor

        public RestoreGroundPlaneViewModel(RestorePlaneType t)
        {
            ConfiguredUnits = new ObservableCollection<RestoreUnitViewModel>();
            UnconfiguredUnits = new ObservableCollection<RestoreUnitViewModel>();
            PlaneType = t;
        }

        #endregion

        #region public

        public enum RestorePlaneType { FILE, CEILING }

        /// <summary>
        /// Read live from global data, so nothing changes here until UpdateUOM raises the
        /// notification.
        /// </summary>
        public UnitOfMeasurement Units
        {
            get
            {
                return GlobalData.CurrentUnitsOfMeasurement;
            }
        }

        public void UpdateUOM()
        {
            NotifyPropertyChanged("Units");
        }

        public ObservableCollection<RestoreUnitViewModel> ConfiguredUnits { get; private set; }

        public ObservableCollection<RestoreUnitViewModel> UnconfiguredUnits { get; private set; }

        public RestorePlaneType PlaneType { get; set; }

        public RestoreUnitViewModel CurrentUnit
        {
            get
            {
                return currentUnit;

            }
            set
            {
                currentUnit = value;
                // The notification uses the name "CurrentUnit", so
                // bindings to CurrentUnit are told of this change.
                NotifyPropertyChanged("CurrentUnit");
            }
        }

        /// <summary>
        /// The label follows PlaneType each time it is read, so changing PlaneType later changes
        /// the label too.
        /// </summary>
        public string Label { get { return (PlaneType == RestorePlaneType.CEILING) ? Translations.Resources.Translations.CEILING : Translations.Resources.Translations.RESTORE_FILE; } }

        public void Clear()
        {
            ConfiguredUnits.Clear();
            UnconfiguredUnits.Clear();
            // Goes through the setter so bindings see the selection removed.
            CurrentUnit = null;
        }

        #endregion

        #region private
        //Private members
        RestoreUnitViewModel currentUnit;
        #endregion
    }
}
