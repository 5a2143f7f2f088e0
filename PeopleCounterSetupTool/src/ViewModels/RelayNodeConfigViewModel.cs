/*
 * Holds the list of units offered in the wizard when choosing a relay node, and tracks the user's
 * choice so the wizard can enable its continue step. Initialize rebuilds the list from the given
 * units and leaves out CAN IO modules. Depending on how many units have their detect flag set to
 * 1, it narrows the list further.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PeopleCounterSetupTool.ViewModels.Restore;
using DorlaTia.BlackfinCore;
using PeopleCounterSetupTool.Validators;

namespace PeopleCounterSetupTool.ViewModels
{
    public class RelayNodeConfigViewModel : ViewModelBase
    {
        private RelayNodeViewModel device;

        public ObservableCollection<RelayNodeViewModel> Devices { get; private set; }
        public Boolean CanContinue { get; private set; }
        public WizardViewModel Parent { get; set; }

        /// <summary>
        /// Setting a device enables CanContinue only for a non-null value and asks the parent
        /// wizard, when one is attached, to re-evaluate its commands.
        /// </summary>
        public RelayNodeViewModel SelectedDevice { 
            get{
                return device;
            }
            set{
                device = value;
                CanContinue = (device != null);
                NotifyPropertyChanged("CanContinue");
                NotifyPropertyChanged("SelectedDevice");
                if (Parent != null) 
                {
                    Parent.RefreshCommands();    
                }
            }
        }

        public RelayNodeConfigViewModel()
        {
            Devices = new ObservableCollection<RelayNodeViewModel>();
            CanContinue = false;

        }

        internal void Initialize(IEnumerable<DorlaTia.BlackfinCore.VirtualBlackfin> list)
        {
            Devices.Clear();
            // Clearing the selection here also resets CanContinue and refreshes the wizard's
            // commands before the list is refilled.
            SelectedDevice = null;
            
            byte detectFlagCount = 0;

            List<VirtualBlackfin> localList = new List<VirtualBlackfin>();
            bool containsExpectedMinBuild = false;

            foreach (VirtualBlackfin vbf in list)
            {
                if (vbf.FlashTable.DetectFlag == 1)
                {
                    localList.Add(vbf);
                    // Overwritten on each detect-flagged unit, so after the loop it holds the
                    // result for the last such unit; it is read only in the single-unit branch
                    // below.
                    containsExpectedMinBuild =
                        BuildVersionValidator.BuildRevisionGreaterThan(vbf.Build,
                                                                       BuildVersionValidator.CANIOSupportMinBuildVersion);
                detectFlagCount++;
            }

            }


            // With two or more detect-flagged units, only those units are listed.
            if (detectFlagCount > 1)
            {
                //we have to mask off all the non-detect ones since this will appear in the commissioning menu
                foreach (VirtualBlackfin vbf in localList)
                {
                    if (!BuildVersionValidator.IsCANIOModule(vbf)) Devices.Add(new RelayNodeViewModel(vbf));
                }
            }
            else if (detectFlagCount <= 0)
            {
                // With no detect-flagged unit, every unit except CAN IO modules is listed.
                foreach (VirtualBlackfin vbf in list)
                {
                    if (!BuildVersionValidator.IsCANIOModule(vbf)) Devices.Add(new RelayNodeViewModel(vbf));
                }
                }
            else
            {//we have available detection devices with a mixed bag of firmware.
                // With exactly one detect-flagged unit, a unit is listed when its build falls on
                // the same side of the CAN IO minimum build as that unit's build. Example: if the
                // flagged unit is above the minimum, only units above it are listed, and the
                // flagged unit itself is included unless it is a CAN IO module.
                foreach (VirtualBlackfin vbf in list)
            {
                    if (!BuildVersionValidator.IsCANIOModule(vbf) &&
                        containsExpectedMinBuild ==
                        BuildVersionValidator.BuildRevisionGreaterThan(vbf.Build,
                                                                       BuildVersionValidator.CANIOSupportMinBuildVersion)) 
                        Devices.Add(new RelayNodeViewModel(vbf));
            }
        }
            
    }
}
}
