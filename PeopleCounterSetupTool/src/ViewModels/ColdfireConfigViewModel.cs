/*
 * Edits the network settings (IP address, subnet mask, gateway, password and DHCP) stored in the
 * IPBoardData of the current group's master unit, and reads or writes them through a
 * ColdfireHelper. GetColdfireSettings should run first. It marks every slot of m_validFields valid
 * and starts the helper's read, and the read's completion raises GetColdfireSettingsCompleteEvent
 * and refreshes all bindings. Each property setter writes straight into the model and updates its
 * slot. NeedsProgramming turns on only once all slots are valid, and turns off when an address is
 * rejected. SetColdfireSettings starts the helper's set on the master, and its completion sets
 * NeedsProgramming from the outcome.
 */
using System;
using System.ComponentModel;
using System.Linq;
using PeopleCounterModel;
using PeopleCounterSetupTool.Validators;
using DorlaTia.BlackfinCore;
using PeopleCounterSetupTool.Helpers;

namespace PeopleCounterSetupTool.ViewModels
{
    internal class ColdfireConfigViewModel : PeopleCounterViewModelBase
    {
        public ColdfireConfigViewModel(PeopleCounterModelMain model, DisplayDialogHandler handler)
            : base(model, handler)
        {
            // The handlers are registered in the constructor, so they are in place before any Get
            // or Set can start.
            m_coldfireHelper.AddCompleteHandler(ColdfireHelper.ColdfireHelperType.GET, GetColdfireSettingsComplete);
            m_coldfireHelper.AddCompleteHandler(ColdfireHelper.ColdfireHelperType.SET, SetColdfireSettingsComplete);

            m_coldfireHelper.AddProgressHandler(ColdfireHelper.ColdfireHelperType.GET, GetColdfireSettingsProgress);
            m_coldfireHelper.AddProgressHandler(ColdfireHelper.ColdfireHelperType.SET, SetColdfireSettingsProgress);
        }


        /// <summary>
        /// Holds one flag per INVALID_FIELDS value, from NOT_USED (0) to PASSWORD (4); MAX_ENTRY
        /// (5) lies past the end and is never used as an index. Only the loop in
        /// GetColdfireSettings writes slot 0, so before that call it stays false and AllFieldsValid
        /// returns false.
        /// </summary>
        private bool[] m_validFields = new bool[5];

        private ColdfireHelper m_coldfireHelper = new ColdfireHelper();
        /// <summary>
        /// The enum values double as indexes into m_validFields.
        /// </summary>
        private enum INVALID_FIELDS { NOT_USED = 0, IP_ADDRESS, SUBNET_MASK, GATEWAY, PASSWORD, MAX_ENTRY };

        /// <summary>
        /// Without a model, group or master, the getter returns "0" and the setter ignores the
        /// value. SubnetMask and Gateway follow the same pattern and use the same validator.
        /// </summary>
        public string IPAddress
        {
            get
            {
                if (Model != null && Model.CurrentVirtualBlackfinGroup != null  && Model.CurrentVirtualBlackfinGroup.Master != null)
                {
                    return Model.CurrentVirtualBlackfinGroup.Master.IPBoardData.IPAddress;
                }

                return "0";
            }
            set
            {
                if (Model != null && Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null)
                {
                    // A rejected value is never stored. ThrowValidationException marks the slot
                    // invalid, clears NeedsProgramming and throws, so the model keeps its previous
                    // address.
                    if (IPAddressValidator.ValidateIPAddress(value))
                    {
                        Model.CurrentVirtualBlackfinGroup.Master.IPBoardData.IPAddress = value;
                        NotifyPropertyChanged("IPAddress");
                        UpdateProgrammedStatus(INVALID_FIELDS.IP_ADDRESS);
                    }
                    else
                    {
                        ThrowValidationException(INVALID_FIELDS.IP_ADDRESS);
                    }
                }
            }
        }

        public string SubnetMask
        {
            get
            {
                if (Model != null && Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null)
                {
                    return Model.CurrentVirtualBlackfinGroup.Master.IPBoardData.SubnetMask;
                }

                return "0";
            }
            set
            {
                if (Model != null && Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null)
                {
                    if (IPAddressValidator.ValidateIPAddress(value))
                    {
                        Model.CurrentVirtualBlackfinGroup.Master.IPBoardData.SubnetMask = value;
                        NotifyPropertyChanged("SubnetMask");
                        UpdateProgrammedStatus(INVALID_FIELDS.SUBNET_MASK);
                    }
                    else
                    {
                        ThrowValidationException(INVALID_FIELDS.SUBNET_MASK);
                    }
                }
            }
        }

        public string Gateway
        {
            get
            {
                if (Model != null && Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null)
                {
                    return Model.CurrentVirtualBlackfinGroup.Master.IPBoardData.Gateway;
                }

                return "0";
            }
            set
            {
                if (Model != null && Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null)
                {
                    if (IPAddressValidator.ValidateIPAddress(value))
                    {
                        Model.CurrentVirtualBlackfinGroup.Master.IPBoardData.Gateway = value;
                        NotifyPropertyChanged("Gateway");
                        UpdateProgrammedStatus(INVALID_FIELDS.GATEWAY);
                    }
                    else
                    {
                        ThrowValidationException(INVALID_FIELDS.GATEWAY);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the address setters, this setter does no validation. Any value is stored and
        /// marks the password slot valid; only PasswordValid can mark it invalid.
        /// </summary>
        public string Password
        {
            get
            {
                if (Model != null && Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null)
                {
                    return Model.CurrentVirtualBlackfinGroup.Master.IPBoardData.Password;
                }

                return "0";
            }
            set
            {
                if (Model != null && Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null)
                {
                    Model.CurrentVirtualBlackfinGroup.Master.IPBoardData.Password = value;
                    NotifyPropertyChanged("Password");
                    UpdateProgrammedStatus(INVALID_FIELDS.PASSWORD);
                }
            }
        }

        private bool m_passwordValid;
        /// <summary>
        /// Setting false marks the password slot invalid and clears NeedsProgramming. Setting true
        /// marks the slot valid but does not recompute the flag, so the flag comes back only on the
        /// next accepted field edit.
        /// </summary>
        public bool PasswordValid
        {
            get
            {
                return m_passwordValid;
            }
            set
            {
                m_passwordValid = value;
                if (!m_passwordValid)
                {
                    m_validFields[(int)INVALID_FIELDS.PASSWORD] = false;
                    NeedsProgramming = false;
                }
                else
                {
                    m_validFields[(int)INVALID_FIELDS.PASSWORD] = true;
                }

                NotifyPropertyChanged("PasswordValid");
            }
        }

        private bool m_needsProgramming;
        public bool NeedsProgramming
        {
            get
            {
                return m_needsProgramming;
            }
            set
            {
                m_needsProgramming = value;
                NotifyPropertyChanged("NeedsProgramming");
            }
        }

        /// <summary>
        /// The getter returns null when there is no master to read. The setter always raises
        /// NeedsProgramming, even with no master or with invalid slots, and sends no notification
        /// for UseDHCP itself.
        /// </summary>
        public bool? UseDHCP
        {
            get
            {
                if (Model != null && Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null)
                {
                    return Model.CurrentVirtualBlackfinGroup.Master.IPBoardData.DHCP;
                }

                return null;
            }
            set
            {
                if (Model != null && Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null)
                {
                    Model.CurrentVirtualBlackfinGroup.Master.IPBoardData.DHCP = value;
                }
                NeedsProgramming = true;

            }
        }

        /// <summary>
        /// These events are raised from the helper's handlers below; pass is true when the worker's
        /// result is non-null.
        /// </summary>
        public delegate void GetColdfireSettingsCompleteDeletegate(bool pass);
        public event GetColdfireSettingsCompleteDeletegate GetColdfireSettingsCompleteEvent;

        public delegate void GetColdfireSettingsProgressDelegate(int percent);
        public event GetColdfireSettingsProgressDelegate GetColdfireSettingsProgressEvent;

        public delegate void SetColdfireSettingsCompleteDeletegate(bool pass);
        public event SetColdfireSettingsCompleteDeletegate SetColdfireSettingsCompleteEvent;

        public delegate void SetColdfireSettingsProgressDelegate(int percent);
        public event SetColdfireSettingsProgressDelegate SetColdfireSettingsProgressEvent;

        public void GetColdfireSettings()
        {
            
            //set all the fields to valid since we are getting new settings
            for (int i = 0; i < m_validFields.Length; ++i)
            {
                m_validFields[i] = true;
            }

            // Model and its current group must be non-null here, because this method has no guard
            // like the one in the properties.
            m_coldfireHelper.StartGetColdfireSettings(Model.CurrentVirtualBlackfinGroup.Master);
            // These lines write the fields directly, so no notification fires here. The view
            // refreshes when the read completes and NotifyPropertyChanged(null) runs.
            m_passwordValid = true; //make it valid since this is what it reads from the file
            m_needsProgramming = false;
        }

        public void SetColdfireSettings()
        {
            m_coldfireHelper.StartSetColdfireSettings(Model.CurrentVirtualBlackfinGroup.Master);
        }

        private void GetColdfireSettingsComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            if (GetColdfireSettingsCompleteEvent != null)
            {
                GetColdfireSettingsCompleteEvent(e.Result != null);
            }
            // Passing null asks for a refresh of every property, which is the
            // INotifyPropertyChanged convention for "all". Every bound field then rereads the
            // values the helper loaded.
            NotifyPropertyChanged(null);

        }

        private void SetColdfireSettingsComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            
            if (SetColdfireSettingsCompleteEvent != null)
            {
                SetColdfireSettingsCompleteEvent(e.Result != null);
            }

            // A non-null result clears the flag because the unit now holds the edited values.
            if (e.Result != null)
            {
                NeedsProgramming = false;
            }
            else //on failure it still needs programming
            {
                NeedsProgramming = true;
            }
        }

        private void GetColdfireSettingsProgress(object sender, ProgressChangedEventArgs e)
        {
            if (GetColdfireSettingsProgressEvent != null)
            {
                GetColdfireSettingsProgressEvent(e.ProgressPercentage);
            }
        }

        private void SetColdfireSettingsProgress(object sender, ProgressChangedEventArgs e)
        {
            if (SetColdfireSettingsProgressEvent != null)
            {
                SetColdfireSettingsProgressEvent(e.ProgressPercentage);
            }
        }

        /// <summary>
        /// Marks the given slot valid; NOT_USED and MAX_ENTRY only recheck. It then raises
        /// NeedsProgramming if every slot is valid, and it never clears the flag. Example after a
        /// read: a bad gateway clears slot 3, then a valid IP sets slot 1 but the flag stays off,
        /// then a valid gateway sets slot 3 and with all five slots true the flag turns on.
        /// </summary>
        private void UpdateProgrammedStatus(INVALID_FIELDS validFields)
        {
            switch (validFields)
            {
                case INVALID_FIELDS.NOT_USED:
                    break;
                case INVALID_FIELDS.MAX_ENTRY:
                    break;
                default:
                    m_validFields[(int)validFields] = true;
                    break;
            }

            if (AllFieldsValid())
            {
                m_needsProgramming = true;
                NotifyPropertyChanged("NeedsProgramming");
            }

        }

        /// <summary>
        /// Clears the flag and the slot before throwing, so the state matches the rejected input.
        /// The NOT_USED recheck cannot raise the flag, because a slot was just cleared.
        /// </summary>
        private void ThrowValidationException(INVALID_FIELDS invalidField)
        {
            m_needsProgramming = false;
            m_validFields[(int)invalidField] = false;
            UpdateProgrammedStatus(INVALID_FIELDS.NOT_USED);
            NotifyPropertyChanged("NeedsProgramming");
            throw new Exception();
        }

        /// <summary>
        /// Clears NeedsProgramming, as when the user discards the changes.
        /// </summary>
        public void ClearProgrammedFlag()
        {
            // Leaves m_validFields untouched, so the next accepted edit raises the flag again if
            // every slot is still valid.
            m_needsProgramming = false;
            NotifyPropertyChanged("NeedsProgramming");
        }

        /// <summary>
        /// Returns true only when none of the five slots is false.
        /// </summary>
        private bool AllFieldsValid()
        {
            return m_validFields.Where(b => b == false).Count() == 0;
        }
    }
}
