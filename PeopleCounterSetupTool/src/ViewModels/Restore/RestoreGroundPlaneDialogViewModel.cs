/*
 * Runs the restore-settings dialog, which copies a saved unit's settings onto a unit on the
 * ceiling. OpenRestoreFile loads the file's units and checks their firmware and board types
 * against the current network. SortBlackfinLists then splits the ceiling units and the file units
 * into two plane view models. The user picks one unit in each plane through CanSelect, Select and
 * UnSelect. StartUnitRestore hands the selected pair to the helper, whose progress and completion
 * callbacks are passed on through this class's events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using DorlaTia.BlackfinCore;
using PeopleCounterSetupTool.Helpers;
using PeopleCounterSetupTool.Validators;
using Translations.Resources;
using PeopleCounterModel;

namespace PeopleCounterSetupTool.ViewModels.Restore
{
    public class RestoreGroundPlaneDialogViewModel : PeopleCounterViewModelBase
    {
        /// <summary>
        /// Background helper that runs the pre-check and the restore; the constructor attaches its
        /// callbacks by operation type.
        /// </summary>
        readonly RestoreGroundPlaneDialogHelper m_restoreHelper = new RestoreGroundPlaneDialogHelper();
        /// <summary>
        /// Units read from the restore file; refilled by OpenRestoreFile and emptied by Clear and
        /// by every validation failure.
        /// </summary>
        private List<VirtualBlackfin> m_unitsInFile;

        internal RestoreGroundPlaneDialogViewModel(PeopleCounterModelMain model, DisplayDialogHandler handler)
            : base(model, handler)
        {
            // The pre-check and the restore each get their own progress and completion handlers,
            // so each can raise its own events.
            m_restoreHelper.AddCompleteHandler(RestoreGroundPlaneDialogHelper.RestoreGroundPlaneDialogHelperType.PRE_CHECK, PreCheckCompleted);
            m_restoreHelper.AddProgressHandler(RestoreGroundPlaneDialogHelper.RestoreGroundPlaneDialogHelperType.PRE_CHECK, PreCheckProgressChanged);

            m_restoreHelper.AddCompleteHandler(RestoreGroundPlaneDialogHelper.RestoreGroundPlaneDialogHelperType.RESTORE, RestoreCompleted);
            m_restoreHelper.AddProgressHandler(RestoreGroundPlaneDialogHelper.RestoreGroundPlaneDialogHelperType.RESTORE, RestoreProgressChanged);

            CeilingGroundPlane = new RestoreGroundPlaneViewModel(RestoreGroundPlaneViewModel.RestorePlaneType.CEILING);
            FileGroundPlane = new RestoreGroundPlaneViewModel(RestoreGroundPlaneViewModel.RestorePlaneType.FILE);

            m_unitsInFile = new List<VirtualBlackfin>();
        }

        #region Events

        public delegate void DialogClosed();
        public event DialogClosed DialogClosedEvent;

        /// <summary>
        /// Called when the user dismisses the firmware mismatch message in StartUnitRestore, so the
        /// caller can end the restore flow.
        /// </summary>
        public Action EndRestore;

        internal delegate void PreCheckCompleteDelegate(bool pass, int total, int unconfigured);
        internal event PreCheckCompleteDelegate PreCheckCompleteEvent;

        internal delegate void PreCheckProgressDelegate(int percent);
        internal event PreCheckProgressDelegate PreCheckProgressEvent;

        internal delegate void RestoreUnitCompleteDelegate(bool pass);
        internal event RestoreUnitCompleteDelegate RestoreUnitCompleteEvent;

        internal delegate void RestoreUnitProgressDelegate(int percent);
        internal event RestoreUnitProgressDelegate RestoreUnitProgressEvent;

        #endregion
        
        #region Public Methods

        /// <summary>
        /// Writes LED off to every unit in the current group, raises DialogClosedEvent, and then
        /// clears. Handlers still see the selections because Clear runs last.
        /// </summary>
        internal void Close()
        {
            //Turn off LEDs
            foreach (VirtualBlackfin vBlackfin in Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins)
            {
                vBlackfin.WriteTurnOffLEDs();
            }
            if (DialogClosedEvent != null)
            {
                DialogClosedEvent();
            }
            Clear();
        }

        /// <summary>
        /// A plane takes only one selection, so it refuses a second one. If the other plane has
        /// nothing selected, any unit may be chosen. Otherwise the candidate must match the other
        /// selection in both lens and master flag. Example: ceiling has a master unit with lens A
        /// selected; a file unit with lens A that is not master is refused.
        /// </summary>
        internal bool CanSelect(RestoreGroundPlaneViewModel.RestorePlaneType planeType, RestoreUnitViewModel unit)
        {
            var currentPlaneUnit = planeType == RestoreGroundPlaneViewModel.RestorePlaneType.FILE ? FileGroundPlane.CurrentUnit : CeilingGroundPlane.CurrentUnit;
            // Same test as the line above with the roles reversed, so this picks the plane
            // opposite planeType.
            var otherPlaneUnit = planeType == RestoreGroundPlaneViewModel.RestorePlaneType.CEILING ? FileGroundPlane.CurrentUnit : CeilingGroundPlane.CurrentUnit;

            if (currentPlaneUnit != null)
            {
                return false;
            }

            if (otherPlaneUnit == null)
            {
                return true;
            }
            return unit.VirtualBlackfin.FlashTable.Lens == otherPlaneUnit.VirtualBlackfin.FlashTable.Lens && unit.VirtualBlackfin.WorldPosition.Master == otherPlaneUnit.VirtualBlackfin.WorldPosition.Master;
        }

        internal void Select(RestoreGroundPlaneViewModel.RestorePlaneType planeType, RestoreUnitViewModel unit)
        {
            if (planeType == RestoreGroundPlaneViewModel.RestorePlaneType.CEILING)
            {
                CeilingGroundPlane.CurrentUnit = unit;
            }
            else
            {
                FileGroundPlane.CurrentUnit = unit;
            }
            // RestoreEnable depends on both CurrentUnit values, so its bindings must be told after
            // every selection change.
            NotifyPropertyChanged("RestoreEnable");
        }

        internal void UnSelect(RestoreGroundPlaneViewModel.RestorePlaneType planeType, RestoreUnitViewModel unit)
        {
            if (planeType == RestoreGroundPlaneViewModel.RestorePlaneType.CEILING)
            {
                CeilingGroundPlane.CurrentUnit = null;
            }
            else
            {
                FileGroundPlane.CurrentUnit = null;
            }
            NotifyPropertyChanged("RestoreEnable");
        }

        /// <summary>
        /// Clear runs before the helper starts, so the lists and selections from an earlier run are
        /// gone while the pre-check is in progress.
        /// </summary>
        internal void StartPreCheck()
        {
            if (Model == null)
            {
                throw new Exception("RestoreGroundPlaneDialogViewModel StartPreCheck Model null");
            }
            Clear();
            m_restoreHelper.StartPreCheck(Model.CurrentVirtualBlackfinGroup);
        }

        /// <summary>
        /// Both planes must have a CurrentUnit (RestoreEnable true) before this is called, since
        /// neither is checked for null.
        /// </summary>
        internal void StartUnitRestore()
        {
            if (Model == null)
            {
                throw new Exception("RestoreGroundPlaneDialogViewModel StartUnitRestore Model null");
            }
            // The firmware comparison is skipped when the file unit has an empty build string.
            // When FirmwareMisMatch reports a mismatch, only the message is shown and no restore
            // starts.
            if (FileGroundPlane.CurrentUnit.VirtualBlackfin.Build != "" &&
                Model.FileOps.FirmwareMisMatch(FileGroundPlane.CurrentUnit.VirtualBlackfin.Build, CeilingGroundPlane.CurrentUnit.VirtualBlackfin.Build))
            {
                ShowMessageBox("Unable to restore settings from a unit with old firmware to a unit with new firmware.", MessageBoxButton.OK, false,
                               (result, box) =>
                               {
                                   if(EndRestore != null)
                                   { EndRestore.Invoke(); }
                               });
                return;
            }

            // For ceiling units whose build revision is greater than CANIOSupportMinBuildVersion,
            // the file unit's settings are converted before the restore. The conversion changes
            // the file's VirtualBlackfin itself.
            if (BuildVersionValidator.BuildRevisionGreaterThan(CeilingGroundPlane.CurrentUnit.VirtualBlackfin.Build, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                Model.FileOps.ConvertPreCANIOVirtualBlackfin(FileGroundPlane.CurrentUnit.VirtualBlackfin);
            }

            // The target (ceiling) unit is passed first and the source (file) unit second.
            m_restoreHelper.StartRestore(CeilingGroundPlane.CurrentUnit.VirtualBlackfin, FileGroundPlane.CurrentUnit.VirtualBlackfin);
        }

        /// <summary>
        /// Sets commsId when another ceiling unit, not the selected one, already has the file
        /// unit's flash ID. Sets randomID when such a unit also shares the selected ceiling unit's
        /// RandomID. Both selections must be present.
        /// </summary>
        internal void DoesCounterAlreadyExits(out bool commsId, out bool randomID)
        {
            commsId = false;
            randomID = false;

            if (Model == null)
            {
                throw new Exception("RestoreGroundPlaneDialogViewModel DoesCounterAlreadyExits Model null");
            }

            foreach (VirtualBlackfin vBlackfin in Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins)
            {
                if(vBlackfin != CeilingGroundPlane.CurrentUnit.VirtualBlackfin && vBlackfin.FlashTable.ID == FileGroundPlane.CurrentUnit.VirtualBlackfin.FlashTable.ID)
                {
                    commsId = true;
                    if (vBlackfin.RandomID == CeilingGroundPlane.CurrentUnit.VirtualBlackfin.RandomID)
                    {
                        randomID = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the file operation's result. On PASS it also fills both planes and reports the
        /// counts. Board and network-type failures are thrown as exceptions rather than returned.
        /// </summary>
        internal global::Helpers.FileOperations.RestoreResult OpenRestoreFile(out int numInFile, out int numOnCeiling)
        {
            numInFile = 0;
            numOnCeiling = 0;
            // FileGroundPlane is cleared here and not the ceiling plane, so only the file side is
            // reset before loading.
            m_unitsInFile.Clear();
            FileGroundPlane.Clear();

            bool network_contains_relays = false;
            bool network_contains_can_nodes = false;
            bool network_contains_ip_units = false;
            bool network_contains_can_master = false;

            global::Helpers.FileOperations.RestoreInfo restoreInfo = Model.FileOps.RestoreFile(m_unitsInFile);
            if(restoreInfo.Result == global::Helpers.FileOperations.RestoreResult.PASS)
            {
                // The version is parsed with the invariant culture, so "3.0" reads the same in
                // every locale. Only files at version 3.0 or later get the master firmware check.
                if (float.Parse(restoreInfo.Version, NumberStyles.Float, CultureInfo.InvariantCulture) >= 3.0)
                {
                    foreach (VirtualBlackfin vBlackfin in m_unitsInFile)
                    {
                        if (vBlackfin.WorldPosition.Master)
                        {
                            // The first master found decides the result: a match stops the search,
                            // and a mismatch returns FIRMWARE_FAIL at once, before any board
                            // checks run.
                            if(!Model.FileOps.FirmwareMisMatch(vBlackfin.Build, Model.CurrentVirtualBlackfinGroup.Master.Build))
                            {
                                break;
                            }
                            else
                            {
                                return global::Helpers.FileOperations.RestoreResult.FIRMWARE_FAIL;
                            }
                        }
                    }
                }

                foreach (VirtualBlackfin vBlackfin in m_unitsInFile)
                {
                    // Every file unit needs a known board type; the first one without it stops the
                    // whole load.
                    if (vBlackfin.Board == null || vBlackfin.Board == "" || vBlackfin.Board == "Unknown")
                    {
                        m_unitsInFile.Clear();
                        throw new Exception("Board type information not found, cannot use restore file");
                    }

                    // The file's master must have the same board type as the current master.
                    // InvalidNetworkException derives from MixedNetworkTypeException, so a catch
                    // for the base type also catches this.
                    if (vBlackfin.WorldPosition.Master && vBlackfin.Board != Model.CurrentVirtualBlackfinGroup.Master.Board)
                    {
                        m_unitsInFile.Clear();
                        throw new InvalidNetworkException();
                    }

                    // Each board sets its flag and tests the flags already set. Together the four
                    // checks refuse these pairs in either order: Relay with any other type, and IP
                    // with CAN Master. CAN Node with IP, or CAN Node with CAN Master, is allowed.
                    if (vBlackfin.Board == "Relay")
                    {
                        network_contains_relays = true;
                        if (network_contains_can_nodes || network_contains_ip_units || network_contains_can_master)
                        {
                            m_unitsInFile.Clear();
                            throw new MixedNetworkTypeException();
                        }
                    }

                    if (vBlackfin.Board == "CAN Node")
                    {
                        network_contains_can_nodes = true;
                        if (network_contains_relays)
                        {
                            m_unitsInFile.Clear();
                            throw new MixedNetworkTypeException();
                        }
                    }

                    if (vBlackfin.Board == "IP")
                    {
                        network_contains_ip_units = true;
                        if (network_contains_relays || network_contains_can_master)
                        {
                            m_unitsInFile.Clear();
                            throw new MixedNetworkTypeException();
                        }
                    }

                    if (vBlackfin.Board == "CAN Master")
                    {
                        network_contains_can_master = true;
                        if (network_contains_relays || network_contains_ip_units)
                        {
                            m_unitsInFile.Clear();
                            throw new MixedNetworkTypeException();
                        }
                    }
                }

                //Check the current units against the network types in the restore file
                foreach (VirtualBlackfin vBlackfin in Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins)
                {
                    if (vBlackfin.Board == "Relay")
                    {
                        if (network_contains_can_master || network_contains_ip_units || network_contains_can_nodes)
                        {
                            m_unitsInFile.Clear();
                            throw new InvalidNetworkException();
                        }
                    }
                    else if (vBlackfin.Board == "IP")
                    {
                        if (network_contains_relays || network_contains_can_master)
                        {
                            m_unitsInFile.Clear();
                            throw new InvalidNetworkException();
                        }
                    }
                    else if (vBlackfin.Board == "CAN Master")
                    {
                        if (network_contains_relays || network_contains_ip_units)
                        {
                            m_unitsInFile.Clear();
                            throw new InvalidNetworkException();
                        }
                    }
                }

                SortBlackfinLists(Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins, m_unitsInFile);
                numInFile = m_unitsInFile.Count;
                // Nodes holds only the non-master units, so the master is added separately.
                // Example: 4 nodes gives 5.
                numOnCeiling = Model.CurrentVirtualBlackfinGroup.Nodes.Count + 1; //Add One for Master
            }
            return restoreInfo.Result;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// A null Result means the pre-check failed, and the event is raised with zeros. Otherwise
        /// it reports the count of all units minus video units, and how many units have flash ID
        /// 127, the same ID SortBlackfinLists treats as unconfigured.
        /// </summary>
        private void PreCheckCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result != null)
            {
                int unconfigured = 0;
                foreach (VirtualBlackfin vBlackfin in Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins)
                {
                    if (vBlackfin.FlashTable.ID == 127)
                    {
                        unconfigured++;
                    }
                }
                if (PreCheckCompleteEvent != null)
                {
                    PreCheckCompleteEvent(true, Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins.Count - Model.CurrentVirtualBlackfinGroup.VideoUnits.Count, unconfigured);
                }
            }
            else// pre-check failed
            {
                if (PreCheckCompleteEvent != null)
                {
                    PreCheckCompleteEvent(false, 0, 0);
                }
            }
        }

        private void PreCheckProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (PreCheckProgressEvent != null)
            {
                PreCheckProgressEvent(e.ProgressPercentage);
            }
        }

        /// <summary>
        /// On success the lists are rebuilt, which also clears both selections, and every ceiling
        /// unit's LEDs and path maps are reset. The completion event is raised in either case, with
        /// pass set to whether Result was non-null.
        /// </summary>
        private void RestoreCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result != null)
            {
                SortBlackfinLists(Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins, m_unitsInFile);
                foreach (VirtualBlackfin vBlackfin in Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins)
                {
                    vBlackfin.WriteTurnOffLEDs();
                    vBlackfin.WorldPosition.PathMaps.Clear();
                }
            }

            if (RestoreUnitCompleteEvent != null)
            {
                RestoreUnitCompleteEvent(!(e.Result == null));
            }
        }

        /// <summary>
        /// Rebuilding clears both CurrentUnit values, so RestoreEnable is notified first. Units
        /// with ID 127 go to the unconfigured list whatever their board. Configured ValCam units
        /// are left out of both planes. The file plane is filled from m_unitsInFile.
        /// </summary>
        private void SortBlackfinLists(IEnumerable<VirtualBlackfin> ceiling, IEnumerable<VirtualBlackfin> file)
        {
            CeilingGroundPlane.Clear();
            FileGroundPlane.Clear();
            NotifyPropertyChanged("RestoreEnable");

            foreach (VirtualBlackfin vBlackfin in ceiling)
            {
                if (vBlackfin.FlashTable.ID == 127)
                {
                    CeilingGroundPlane.UnconfiguredUnits.Add(new RestoreUnitViewModel(vBlackfin));
                }
                else if(vBlackfin.Board != "ValCam")
                {
                    CeilingGroundPlane.ConfiguredUnits.Add(new RestoreUnitViewModel(vBlackfin));
                }
            }

            FileGroundPlane.ConfiguredUnits.Clear();
            FileGroundPlane.UnconfiguredUnits.Clear();
            foreach (VirtualBlackfin vBlackfin in m_unitsInFile)
            {
                if (vBlackfin.FlashTable.ID == 127)
                {
                    FileGroundPlane.UnconfiguredUnits.Add(new RestoreUnitViewModel(vBlackfin));
                }
                else if (vBlackfin.Board != "ValCam")
                {
                    FileGroundPlane.ConfiguredUnits.Add(new RestoreUnitViewModel(vBlackfin));
                }
            }
        }

        private void RestoreProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (RestoreUnitProgressEvent != null)
            {
                RestoreUnitProgressEvent(e.ProgressPercentage);
            }
        }

        /// <summary>
        /// Empties the loaded file units and both planes, including their selections, and refreshes
        /// RestoreEnable.
        /// </summary>
        internal void Clear()
        {
            m_unitsInFile.Clear();

            FileGroundPlane.Clear();
            CeilingGroundPlane.Clear();
            NotifyPropertyChanged("RestoreEnable");
        }

        internal class MixedNetworkTypeException : Exception
        {
            public MixedNetworkTypeException()
            {
            }
        }

        internal class InvalidNetworkException : MixedNetworkTypeException
        {
            public InvalidNetworkException()
            {
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// True only when a unit is selected in each plane; Select, UnSelect, SortBlackfinLists and
        /// Clear raise change notifications for it.
        /// </summary>
        public bool RestoreEnable
        {
            get
            {
                return (CeilingGroundPlane.CurrentUnit != null && FileGroundPlane.CurrentUnit != null); 

            }
        }

        public bool AreCountersSelected
        {
            get { 
                return (CeilingGroundPlane.CurrentUnit != null && FileGroundPlane.CurrentUnit != null); 
            }
        }

        /// <summary>
        /// Throws if either plane has no selection, so read it only when AreCountersSelected is
        /// true.
        /// </summary>
        public bool AreCountersTheSameID
        {
            get { 
                return (CeilingGroundPlane.CurrentUnit.VirtualBlackfin.FlashTable.ID == FileGroundPlane.CurrentUnit.VirtualBlackfin.FlashTable.ID);
            }
        }

        public RestoreGroundPlaneViewModel CeilingGroundPlane { get; private set; }
        
        public RestoreGroundPlaneViewModel FileGroundPlane { get; private set; }

        #endregion
    }
}
