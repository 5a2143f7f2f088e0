/*
 * A wizard page view model that edits one virtual device's height, X, Y and comms ID. Typed text
 * is held in temporary fields, checked by the validators through the base class's per-property
 * rule tracking, and written into the device's FlashTable only when it passes or merely warns.
 * Each getter shows the stored value while its property is valid and the raw typed text otherwise,
 * and it re-runs validation and refreshes the warning flags on every read. Initialize must run
 * before anything is bound, because every notification and validation calls back into the parent
 * wizard.
 */
using System;
using System.Linq;
using DorlaTia.BlackfinCore;
using PeopleCounterSetupTool.Validators;
using System.Collections.ObjectModel;

namespace PeopleCounterSetupTool.ViewModels
{
    public class WizardCurrentBlackfinViewModel : ViewModelBase
    {
        internal VirtualBlackfin VirtualBlackfin { get; private set; }
        public int Index { get; private set; }
        public int TotalCount { get; private set; }


        private BlackfinConnectionPoint bcp;
        private WizardViewModel m_parent;

        //Temporary storage for invalid not-yet-valid values
        private string tmpHeight;
        private string tmpX;
        private string tmpY;
        private string tmpID;

        /// <summary>
        /// Prepares this page for one device, so one instance can be reused as the wizard moves
        /// between devices.
        /// </summary>
        internal void Initialize(WizardViewModel parent, BlackfinConnectionPoint bcp, VirtualBlackfin vbf, int index)
        {
            VirtualBlackfin = vbf;
            Index = index;
            m_parent = parent;
            this.bcp = bcp;
            // TotalCount counts the connection point's devices with VideoMasterID 0, a device type
            // other than the tool type, and a CanID other than 123. For example, five devices
            // where one is the tool and one has VideoMasterID 3 give 3.
            this.TotalCount = bcp.VirtualBlackfins.Where(v => v.FlashTable.VideoMasterID == 0 && v.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL && v.CanID != 123).Count();

            // Clearing the typed text and the failed rules keeps a reused page from showing the
            // previous device's leftover input or errors, since getters fall back to these fields
            // whenever a property is marked invalid.
            tmpHeight = null;
            tmpX = null;
            tmpY = null;
            tmpID = null;
            this.FailedValidationRules.Clear();

            NotifyPropertyChanged("TotalCount");
            // A null property name is passed so that every bound property is re-read for the new
            // device, which in turn re-validates each one through its getter.
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Every change notification also asks the parent to refresh its commands, so the wizard's
        /// navigation can react to this page's state. This throws if Initialize has not set
        /// m_parent yet.
        /// </summary>
        protected override void NotifyPropertyChanged(String info)
        {
            base.NotifyPropertyChanged(info);
            m_parent.RefreshCommands();
        }

        /// <summary>
        /// Refreshes the parent's commands after each validation, because the pass or fail state of
        /// a property changes which wizard commands are usable.
        /// </summary>
        protected override bool ValidateProperty(String propertyName, string message, Func<bool> validationRule)
        {
            bool valid = base.ValidateProperty(propertyName, message, validationRule);
            m_parent.RefreshCommands();
            return valid;
        }

        #region Warnings

        private bool m_heightWarning;
        public bool HeightWarning
        {
            get { return m_heightWarning; }
            // Each flag setter raises a "Warnings" notification so the bound list is rebuilt.
            // Getters set these flags, so reading Height, X or Y also triggers this notification
            // and a command refresh.
            set { m_heightWarning = value; NotifyPropertyChanged("Warnings"); }
        }

        private bool m_gapWarning;
        public bool GapWarning
        {
            get { return m_gapWarning; }
            set { m_gapWarning = value; NotifyPropertyChanged("Warnings"); }
        }

        private bool m_xWarning;
        public bool XWarning
        {
            get { return m_xWarning; }
            set { m_xWarning = value; NotifyPropertyChanged("Warnings"); }
        }

        private bool m_yWarning;
        public bool YWarning
        {
            get { return m_yWarning; }
            set { m_yWarning = value; NotifyPropertyChanged("Warnings"); }
        }

        /// <summary>
        /// A single collection instance is cleared and refilled on each read, so the view stays
        /// bound to the same object. Entries appear in height, X, Y order.
        /// </summary>
        ObservableCollection<string> m_warnings = new ObservableCollection<string>();
        public ObservableCollection<string> Warnings
        {
            get
            {
                m_warnings.Clear();
                if (m_heightWarning) m_warnings.Add(Translations.Resources.Translations.CONFIG_DIALOG_HEIGHT_WARNING);
                if (m_xWarning) m_warnings.Add(Translations.Resources.Translations.CONFIG_DIALOG_X_WARNING);
                if (m_yWarning) m_warnings.Add(Translations.Resources.Translations.CONFIG_DIALOG_Y_WARNING);
                return m_warnings;
            }
        }

        #endregion

        #region Validation

        /// <summary>
        /// Runs HeightValidator as the rule recorded under "Height", where PASS and WARNING both
        /// count as valid. The lambda writes to locals that are then copied to the out parameters,
        /// because C# lambdas cannot capture out parameters. If the rule is never invoked, the
        /// outputs stay PASS and 0.
        /// </summary>
        internal bool ValidateHeight(string valIn, out HeightValidator.HEIGHT_VALIDATION_RESULT result, out Int16 heightOut)
        {
            result = HeightValidator.HEIGHT_VALIDATION_RESULT.PASS;
            heightOut = 0;

            HeightValidator.HEIGHT_VALIDATION_RESULT localResult = HeightValidator.HEIGHT_VALIDATION_RESULT.PASS;
            Int16 localHeightOut = 0;

            bool valid = this.ValidateProperty("Height", Translations.Resources.Translations.VALIDATION_CC_HEIGHT, () =>
            {
                localResult = HeightValidator.ValidateHeight(this.VirtualBlackfin, valIn, out localHeightOut);

                if (localResult == HeightValidator.HEIGHT_VALIDATION_RESULT.PASS || localResult == HeightValidator.HEIGHT_VALIDATION_RESULT.WARNING) return true;
                else return false;
            });
            result = localResult;
            heightOut = localHeightOut;
            return valid;
        }

        /// <summary>
        /// Discards the detailed result and parsed height, and is used by the Height getter only to
        /// refresh the "Height" rule state.
        /// </summary>
        internal bool ValidateHeight(string valIn)
        {
            HeightValidator.HEIGHT_VALIDATION_RESULT result = HeightValidator.HEIGHT_VALIDATION_RESULT.PASS;
            Int16 heightOut = 0;
            return this.ValidateHeight(valIn, out result, out heightOut);
        }

        /// <summary>
        /// Validates the comms ID using the overload that also receives the connection point and
        /// returns the parsed ID. The failure is recorded under "ID".
        /// </summary>
        internal bool ValidateID(string valIn, out Int16 idOut)
        {
            idOut = 0;
            Int16 localID = 0;

            bool valid = this.ValidateProperty("ID", Translations.Resources.Translations.VALIDATION_CC_COMMS_ID, () =>
            {
                if (IDValidator.ValidateCommsID(this.bcp, this.VirtualBlackfin, valIn, out localID))
                {
                    return true;
                }
                else return false;
            });
            idOut = localID;
            return valid;
        }

        /// <summary>
        /// Records under the same "ID" key as ValidateID but calls the overload without the
        /// connection point, and it discards the parsed value. The ID getter uses it.
        /// </summary>
        internal bool ValidateIDIn(string valIn)
        {
            Int16 localID = 0;

            bool valid = this.ValidateProperty("ID", Translations.Resources.Translations.VALIDATION_CC_COMMS_ID, () =>
            {
                if (IDValidator.ValidateCommsID(this.VirtualBlackfin, valIn, out localID))
                {
                    return true;
                }
                else return false;
            });
            return valid;
        }

        /// <summary>
        /// Same pattern as ValidateHeight: PASS or WARNING is treated as valid, and the parsed
        /// value is passed out through locals.
        /// </summary>
        internal bool ValidateX(string valIn, out XValidator.X_VALIDATION_RESULT result, out Int16 xOut)
        {
            result = XValidator.X_VALIDATION_RESULT.PASS;
            xOut = 0;

            XValidator.X_VALIDATION_RESULT localResult = XValidator.X_VALIDATION_RESULT.PASS;
            Int16 shortValue = 0;

            bool valid = this.ValidateProperty("X", Translations.Resources.Translations.VALIDATION_CC_X_POS, () =>
            {
                localResult = XValidator.ValidateX(this.VirtualBlackfin, valIn, out shortValue);

                if (localResult == XValidator.X_VALIDATION_RESULT.PASS || localResult == XValidator.X_VALIDATION_RESULT.WARNING) return true;
                else return false;
            });
            result = localResult;
            xOut = shortValue;
            return valid;
        }

        internal bool ValidateX(string valIn)
        {
            XValidator.X_VALIDATION_RESULT result = XValidator.X_VALIDATION_RESULT.PASS;
            Int16 xOut = 0;
            return this.ValidateX(valIn, out result, out xOut);
        }

        internal bool ValidateY(string valIn, out YValidator.Y_VALIDATION_RESULT result, out Int16 yOut)
        {
            result = YValidator.Y_VALIDATION_RESULT.PASS;
            yOut = 0;

            YValidator.Y_VALIDATION_RESULT localResult = YValidator.Y_VALIDATION_RESULT.PASS;
            Int16 shortValue = 0;

            bool valid = this.ValidateProperty("Y", Translations.Resources.Translations.VALIDATION_CC_Y_POS, () =>
            {
                localResult = YValidator.ValidateY(this.VirtualBlackfin, valIn, out shortValue);

                if (localResult == YValidator.Y_VALIDATION_RESULT.PASS || localResult == YValidator.Y_VALIDATION_RESULT.WARNING) return true;
                else return false;
            });
            result = localResult;
            yOut = shortValue;
            return valid;
        }

        internal bool ValidateY(string valIn)
        {
            YValidator.Y_VALIDATION_RESULT result = YValidator.Y_VALIDATION_RESULT.PASS;
            Int16 yOut = 0;
            return this.ValidateY(valIn, out result, out yOut);
        }
        #endregion

        #region Bound Values

        public string Height
        {
            get
            {
                // While the property is valid, the warning flag is recomputed from the stored
                // height, the rule is re-run, and the stored value is returned. Otherwise the
                // user's raw text is returned. For example, typing "abc" fails validation and
                // leaves the flash value unchanged, so the box keeps showing "abc" with its error.
                if (this.VirtualBlackfin != null && this.IsPropertyValid("Height"))
                {
                    Int16 height = 0;
                    if (HeightValidator.ValidateHeight(this.VirtualBlackfin, this.VirtualBlackfin.FlashTable.Height.ToString(), out height) == HeightValidator.HEIGHT_VALIDATION_RESULT.WARNING)
                    {
                        this.HeightWarning = true;
                    }
                    else
                    {
                        this.HeightWarning = false;
                    }
                    this.ValidateHeight(this.VirtualBlackfin.FlashTable.Height.ToString());
                    return this.VirtualBlackfin.FlashTable.Height.ToString();
                }
                else return tmpHeight;
            }
            set
            {
                // The raw text is stored first, so that if validation fails the getter can echo
                // exactly what was typed.
                tmpHeight = value;
                Int16 height = 0;
                HeightValidator.HEIGHT_VALIDATION_RESULT result = HeightValidator.HEIGHT_VALIDATION_RESULT.PASS;
                if (this.VirtualBlackfin != null)
                {
                    // The flash table is only written on PASS or WARNING. On failure the previous
                    // stored height remains and only the rule state records the error.
                    if (this.ValidateHeight(value, out result, out height))
                    {
                        this.VirtualBlackfin.FlashTable.Height = height;
                        NotifyPropertyChanged("Height");
                    }

                    // This runs whether or not the value was accepted. A failed result is never
                    // WARNING, so a rejected entry clears the height warning.
                    if (result == HeightValidator.HEIGHT_VALIDATION_RESULT.WARNING)
                    {
                        this.HeightWarning = true;
                    }
                    else
                    {
                        this.HeightWarning = false;
                    }
                }
            }
        }

        public string X
        {
            get
            {
                // Mirrors Height: the flag is recomputed and the rule re-run from the stored X
                // while valid, and otherwise the typed text is returned.
                if (this.VirtualBlackfin != null && this.IsPropertyValid("X"))
                {
                    Int16 x = 0;
                    if (XValidator.ValidateX(this.VirtualBlackfin, this.VirtualBlackfin.FlashTable.X.ToString(), out x) == XValidator.X_VALIDATION_RESULT.WARNING)
                    {
                        this.XWarning = true;
                    }
                    else
                    {
                        this.XWarning = false;
                    }
                    this.ValidateX(this.VirtualBlackfin.FlashTable.X.ToString());
                    return this.VirtualBlackfin.FlashTable.X.ToString();
                }
                else return tmpX;
            }
            set
            {
                // put it into the temp field in case it gets painted again
                tmpX = value;
                Int16 x = 0;
                XValidator.X_VALIDATION_RESULT result = XValidator.X_VALIDATION_RESULT.PASS;
                // Unlike Height, the setter leaves XWarning alone. The flag is only refreshed when
                // the X getter next runs against the stored value.
                if (this.VirtualBlackfin != null && this.ValidateX(value, out result, out x))
                {
                    this.VirtualBlackfin.FlashTable.X = x;
                    NotifyPropertyChanged("X");
                }
            }
        }

        public string Y
        {
            get
            {
                // Same valid-or-typed-text choice as X, applied to the Y coordinate.
                if (this.VirtualBlackfin != null && this.IsPropertyValid("Y"))
                {
                    Int16 y = 0;
                    if (YValidator.ValidateY(this.VirtualBlackfin, this.VirtualBlackfin.FlashTable.Y.ToString(), out y) == YValidator.Y_VALIDATION_RESULT.WARNING)
                    {
                        this.YWarning = true;
                    }
                    else
                    {
                        this.YWarning = false;
                    }
                    this.ValidateY(this.VirtualBlackfin.FlashTable.Y.ToString());
                    return this.VirtualBlackfin.FlashTable.Y.ToString();
                }
                else return tmpY;
            }
            set
            {
                // put it into the temp field in case it gets painted again
                tmpY = value;
                Int16 y = 0;
                YValidator.Y_VALIDATION_RESULT result = YValidator.Y_VALIDATION_RESULT.PASS;
                // As with X, YWarning is left for the getter to recompute from the stored value.
                if (this.VirtualBlackfin != null && this.ValidateY(value, out result, out y))
                {
                    this.VirtualBlackfin.FlashTable.Y = y;
                    NotifyPropertyChanged("Y");
                }
            }
        }

        public string ID
        {
            get
            {
                // ID has no warning state. The getter re-validates the stored ID through
                // ValidateIDIn rather than the connection-point overload used by the setter.
                if (this.VirtualBlackfin != null && this.IsPropertyValid("ID"))
                {
                    this.ValidateIDIn(this.VirtualBlackfin.FlashTable.ID.ToString());
                    return this.VirtualBlackfin.FlashTable.ID.ToString();
                }
                else return tmpID;
            }
            set
            {
                // put it into the temp field in case it gets painted again
                tmpID = value;
                Int16 id = 0;
                // Uses ValidateID, which checks the ID with the connection point and yields the
                // parsed value that is written to the flash table.
                if (this.VirtualBlackfin != null && this.ValidateID(value, out id))
                {
                    this.VirtualBlackfin.FlashTable.ID = id;
                    NotifyPropertyChanged("ID");
                }
            }
        }
        #endregion
    }
}
