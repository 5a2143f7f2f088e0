/*
 * Exposes the selected counter group's advanced flash-table settings (disc preset, ghost filter,
 * count mode, couple detect and supermarket variant) to the UI as bindable properties, and pushes
 * them to the device through AdvancedHelper. Most setters change only the group master's flash
 * table, while Ghost and SuperMarketDetect change every member whose Board is not "ValCam".
 * Getters fall back to 0 or false when no group or master is selected. SetSettings starts the
 * SET_SETTINGS write, and the constructor relays that write's progress and outcome through the two
 * events. Opening refreshes every binding while blocking SetSettings, and ResetPathMap clears path
 * maps only after the user confirms.
 */
using System;
using System.Linq;
using System.Windows;
using PeopleCounterModel;
using DorlaTia;
using DorlaTia.BlackfinCore;
using PeopleCounterSetupTool.Helpers;
using PeopleCounterSetupTool.Validators;

namespace PeopleCounterSetupTool.ViewModels
{
    /// <summary>
    /// ViewModel for advanced counter functions
    /// </summary>
    public class AdvancedViewModel : PeopleCounterViewModelBase
    {
        /// <summary>
        /// Runs the SET_SETTINGS write; its progress and completion handlers are registered once,
        /// in the constructor.
        /// </summary>
        AdvancedHelper m_advancedHelper = new AdvancedHelper();
        /// <summary>
        /// Backing field for PathMapping; nothing else in this class reads it.
        /// </summary>
        private bool pathmap; 
        /// <summary>
        /// True only while Opening raises its blanket refresh, so any SetSettings call made during
        /// that refresh returns without starting a write.
        /// </summary>
        private bool isOpening;
        internal AdvancedViewModel(PeopleCounterModelMain model, DisplayDialogHandler handler)
            : base(model, handler)
        {
            // Forwards the helper's percentage unchanged; the event is raised without a null
            // check, so a subscriber has to be attached before SetSettings is first called.
            m_advancedHelper.AddProgressHandler(AdvancedHelper.AdvancedHelperType.SET_SETTINGS, (o, e) =>
            {
                SetSettingsProgressEvent(e.ProgressPercentage);
            });

            m_advancedHelper.AddCompleteHandler(AdvancedHelper.AdvancedHelperType.SET_SETTINGS, (o, e) =>
            {
                // Success is judged only by Result being non-null: a null Result reports false to
                // subscribers and also shows the failure message box.
                SetSettingsCompleteEvent(e.Result != null);

                if(e.Result == null)
                    ShowMessageBox(Translations.Resources.Translations.ADVANCED_MESSAGEBOX_SETTING_FAILED);
            });
 
        }

        public delegate void SetSettingsCompleteDelegate(bool pass);
        public event SetSettingsCompleteDelegate SetSettingsCompleteEvent;

        public delegate void SetSettingsProgressDelegate(int percent);
        public event SetSettingsProgressDelegate SetSettingsProgressEvent;

        /// <summary>
        /// Property called by ui for the disc preset filter value
        /// </summary>
        public ushort DiscPreset
        {
            get
            {
                // Reads the master's flash table only, and returns 0 when there is no group or
                // master.
                if (Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null)
                    return Model.CurrentVirtualBlackfinGroup.Master.FlashTable.DiscPreset;
                return 0;
            }

            set
            {
                // Writes only when the value differs, so setting the same preset raises no change
                // notification; only the master is updated.
                if (Model != null && Model.CurrentVirtualBlackfinGroup != null 
                    && Model.CurrentVirtualBlackfinGroup.Master != null
                    && Model.CurrentVirtualBlackfinGroup.Master.FlashTable.DiscPreset != value)
                {
                    Model.CurrentVirtualBlackfinGroup.Master.FlashTable.DiscPreset = value;
                    NotifyPropertyChanged("DiscPreset");
                }
            }
        }

        /// <summary>
        /// Property called by ui for the ghost filter enable/disable
        /// Sets flash tables for all group members
        /// </summary>
        public bool Ghost
        {
            get
            {
                return Model != null && Model.CurrentVirtualBlackfinGroup != null
                    && Model.CurrentVirtualBlackfinGroup.Master != null
                    && Model.CurrentVirtualBlackfinGroup.Master.FlashTable.Ghost;                   
            }

            set
            {
                if (Model != null && Model.CurrentVirtualBlackfinGroup != null
                    && Model.CurrentVirtualBlackfinGroup.Master != null)
                {
                    // Members with Board "ValCam" are skipped; the getter reads only the master,
                    // so it reflects the group only when the master is itself not a ValCam board.
                    foreach (VirtualBlackfin vbf in Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins.Where(vbf => vbf.Board != "ValCam"))
                    {
                        if (vbf.FlashTable.Ghost != value)
                        {
                            vbf.FlashTable.Ghost = value;
                        }
                    }
                    // Raised whenever a group and master exist, even if no member's value actually
                    // changed.
                    NotifyPropertyChanged("Ghost");
                }
            }
        }

        /// <summary>
        /// Property called by ui for the count mode filter value
        /// </summary>
        public ushort CountMode
        {
            get
            {
                if (Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null)
                    return Model.CurrentVirtualBlackfinGroup.Master.FlashTable.CountMode;
                return 0;
            }
            set
            {
                if (Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null
                    && Model.CurrentVirtualBlackfinGroup.Master.FlashTable.CountMode != value)
                {
                    Model.CurrentVirtualBlackfinGroup.Master.FlashTable.CountMode = value;
                    NotifyPropertyChanged("CountMode");
                    // CountModeSupported is re-raised together with CountMode so that bindings
                    // depending on it are re-read.
                    NotifyPropertyChanged("CountModeSupported");
                }
            }
        }

        /// <summary>
        /// True if count mode is supported
        /// </summary>
        public bool CountModeSupported
        {
            get
            {
                // Count mode is offered only when the master's build revision is not greater than
                // CANIOSupportMinBuildVersion, so newer builds hide it.
                return Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null
                    && !BuildVersionValidator.BuildRevisionGreaterThan(Model.CurrentVirtualBlackfinGroup.Master, BuildVersionValidator.CANIOSupportMinBuildVersion);
            }
        }

        /// <summary>
        /// property called by sui for the couple detect enable/disable
        /// </summary>
        public bool CoupleDetect
        {
            get
            {
                return Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null
                    && Model.CurrentVirtualBlackfinGroup.Master.FlashTable.CoupleDetect;
            }

            set
            {
                if (Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null
                    && Model.CurrentVirtualBlackfinGroup.Master.FlashTable.CoupleDetect != value)
                {
                    Model.CurrentVirtualBlackfinGroup.Master.FlashTable.CoupleDetect = value;
                    NotifyPropertyChanged("CoupleDetect");
                }
            }
        }

        /// <summary>
        /// Property called by ui for the supermarket detect enable/disable
        /// Sets flash tables for all group members
        /// </summary>
        public bool SuperMarketDetect
        {
            get
            {
                if (Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null) {
                    // ApplicationVariant 1 or 2 reads as enabled; any other value, for example 0,
                    // reads as disabled.
                    if (Model.CurrentVirtualBlackfinGroup.Master.FlashTable.ApplicationVariant == 2
                        || Model.CurrentVirtualBlackfinGroup.Master.FlashTable.ApplicationVariant == 1)
                        return true;
                    else
                        return false;
                }

                return false;
            }

            set
            {
                if (Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null)
                {
                    foreach (VirtualBlackfin vbf in Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins.Where(vbf => vbf.Board != "ValCam"))
                    {
                        // Upper-casing makes the match case-insensitive: a ProductID containing
                        // "irc4" gets variant 1, any other gets variant 2, and switching the
                        // feature off writes 0 to every non-ValCam member.
                        string productId = vbf.FlashTable.ProductID.ToUpper();
                        short smVariant;
                        if (productId.Contains("IRC4"))
                            smVariant = 1;
                        else
                            smVariant = 2;

                        if (value)
                            vbf.FlashTable.ApplicationVariant = smVariant;
                        else
                            vbf.FlashTable.ApplicationVariant = 0;
                    }
                    NotifyPropertyChanged("SuperMarketDetect");
                }
            }
        }

        /// <summary>
        /// True if supermarket detect is supported
        /// </summary>
        public bool SuperMarketSupported
        {
            get
            {
                char productLine;
                if (Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null)
                {
                    // Every non-ValCam member has to pass its minimum network unit version (430
                    // for IDs without "IRC4", 333 for IDs with it), and the first failure returns
                    // false. With no non-ValCam members the loop never runs and the result is
                    // true.
                    foreach (VirtualBlackfin vbf in Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins.Where(vbf => vbf.Board != "ValCam"))
                    {
                        string productId = vbf.FlashTable.ProductID.ToUpper();
                        if(productId.Contains("IRC4"))
                            productLine = '4';
                        else
                            productLine = '3';

                        if (productLine == '3')
                        {
                            if (!BuildVersionValidator.VerifyNetworkUnitVersion(vbf, (ushort)430))
                                return false;
                        }
                        else if (productLine == '4')
                        {
                            if (!BuildVersionValidator.VerifyNetworkUnitVersion(vbf, (ushort)333))
                                return false;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// True if path map is supported
        /// </summary>
        public bool PathMapSupported
        {
            get
            {
                // Only the master is checked, against a minimum network unit version of 349.
                return Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null
                    && BuildVersionValidator.VerifyNetworkUnitVersion(Model.CurrentVirtualBlackfinGroup.Master, (ushort)349);
            }
        }

        /// <summary>
        /// Property set when a path map should be cleared
        /// </summary>
        public bool PathMapping
        {
            get { return pathmap; }
            set { 
                // Notifies on every assignment, even when the value is unchanged.
                pathmap = value;
                NotifyPropertyChanged("PathMapping");
            } 
        }

        /// <summary>
        /// Called when the advanced view is being opened
        /// </summary>
        public void Opening()
        {
            isOpening = true;
            // A null property name is the INotifyPropertyChanged convention for "all properties
            // changed", so every binding is re-read from the newly selected group.
            NotifyPropertyChanged(null);
            isOpening = false;
        }

        /// <summary>
        /// Function called by the ui when it wants to set the flash settings for the counter
        /// </summary>
        public void SetSettings()
        {
            if (isOpening)
                return;

            // Passes the group as it stands now; the outcome arrives asynchronously through the
            // handlers registered in the constructor.
            m_advancedHelper.StartSetSettings(Model.CurrentVirtualBlackfinGroup);
        }

        /// <summary>
        /// Function for resetting path maps
        /// </summary>
        internal void ResetPathMap()
        {
            // The dialog offers OK and Cancel, and only OK triggers the reset; Cancel leaves both
            // the device and the local path maps untouched.
            ShowMessageBox(Translations.Resources.Translations.RESET_PATH_MAP,
                    System.Windows.MessageBoxButton.OKCancel,
                    false, delegate(object ox, MessageBoxResult r) {

                        if (r == MessageBoxResult.OK)
                        {
                            try
                            {
                                // The device reset is written first, so if it throws, the local
                                // PathMaps list is left intact and the exception is discarded
                                // without any message to the user.
                                Model.CurrentVirtualBlackfinGroup.Master.WriteWorldInfoReset();
                                Model.CurrentVirtualBlackfinGroup.Master.WorldPosition.PathMaps.Clear();
                            }
                            catch (Exception)
                            { }
                        }

                    });    
        }

        /// <summary>
        /// Function called when this view model becomes the active model
        /// Does not need refreshing
        /// </summary>
        public override void RefreshViewModel()
        {
        }
    }
}
