/*
 * Turns a unit's stored data into display values for the restore and relay-node screens: ID, lens
 * label, tooltip, position, and master and unconfigured flags. RestoreUnitViewModel reads these
 * from the flash table and world position. RelayNodeViewModel reuses the same properties but fills
 * them from the CAN ID and detect flag, and it places every node at one fixed position.
 */
using System;
using DorlaTia.BlackfinCore;
using JaldeRix;

namespace PeopleCounterSetupTool.ViewModels.Restore
{
    public class RestoreUnitViewModel : ViewModelBase
    {
        #region fields

        private Boolean isSelected;

        #endregion 

        #region properties

        public string ID { get; protected set; }
        public string Lens { get; protected set; }
        public string ToolTip { get; protected set; }

        public Boolean IsMaster { get; protected set; }

        public Boolean IsUnconfigured { get; protected set; }

        public Int16 X { get; protected set; }

        public Int16 Y { get; protected set; }

        internal VirtualBlackfin VirtualBlackfin { get; set; }

        /// <summary>
        /// Only the selection flag raises its own change notification; the other properties are set
        /// once in a constructor.
        /// </summary>
        public Boolean IsSelected
        {
            get { return isSelected; }
            set { 
                isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        #endregion

        #region constructors

        /// <summary>
        /// Leaves every property at its default; RelayNodeViewModel's constructor runs through this
        /// one and then sets the properties itself.
        /// </summary>
        public RestoreUnitViewModel() { }

        internal RestoreUnitViewModel(VirtualBlackfin value)
        {
            VirtualBlackfin = value;

            // A null unit leaves every display property at its default.
            if (value != null)
            {
                X = value.FlashTable.X;
                // Y is stored negated, while the tooltip below shows the unnegated flash table
                // value.
                Y = (Int16)(-value.FlashTable.Y);

                // In non-metre mode each value is scaled by the factor and rounded up toward
                // positive infinity: 100 gives 39.37..., shown as 40, and -100 gives -39.37...,
                // shown as -39.
                if (Global.GlobalData.CurrentUnitsOfMeasurement != UnitOfMeasurement.METRE)
                {
                    Int16 x = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(value.FlashTable.X) * 0.39370078740157477));
                    Int16 y = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(value.FlashTable.Y) * 0.39370078740157477));
                    Int16 z = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(value.FlashTable.Height) * 0.39370078740157477));
                    ToolTip = "X:" + x + ", Y:" + y + ", H:" + z;
                }
                else ToolTip = "X:" + value.FlashTable.X + ", Y:" + value.FlashTable.Y + ", H:" + value.FlashTable.Height;

                ID = value.FlashTable.ID.ToString();
                // An ID of 127 marks the unit as unconfigured.
                if (value.FlashTable.ID == 127) IsUnconfigured = true;
                else IsUnconfigured = false;

                // Lens types without a label here are shown as "N/A".
                if (value.FlashTable.Lens == LensType.TRK_LENS_40) this.Lens = "40°";
                else if (value.FlashTable.Lens == LensType.TRK_LENS_60) this.Lens = "60°";
                else if (value.FlashTable.Lens == LensType.TRK_LENS_50) this.Lens = "50°";
                else if (value.FlashTable.Lens == LensType.TRK_LENS_20) this.Lens = "20°";
                else this.Lens = "N/A";

                IsMaster = value.WorldPosition.Master;
                // A null property name tells bindings that every property may have changed.
                NotifyPropertyChanged(null);
            }
        }

        #endregion
    }

    /// <summary>
    /// Entry type for RelayNodeConfigViewModel's device list.
    /// </summary>
    public class RelayNodeViewModel : RestoreUnitViewModel
    {
        public enum DeviceType : byte
        {
            Auto = 0,
            Master = 1,
            Node = 2
        }

        #region constructors

        internal RelayNodeViewModel(VirtualBlackfin vbf)
        {
            VirtualBlackfin = vbf;

            // When the detect flag has a value, the unit is master only if that value equals 1;
            // otherwise IsMaster keeps its default false.
            if (null != vbf.FlashTable.DetectFlag)
            {
                byte detectFlag = (byte)vbf.FlashTable.DetectFlag;
            IsMaster = (detectFlag == 1);
            }
            // Unlike the base class, which checks the flash table ID, this class marks a node as
            // unconfigured when its CAN ID is 127 or 0.
            IsUnconfigured = vbf.CanID == 127 || vbf.CanID == 0;

            ID = vbf.CanID.ToString();
            ToolTip = "Can ID: " + ID;

            // Every relay node gets the same position, whatever the unit's stored coordinates.
            X = 60;
            Y = -60;

            if (vbf.FlashTable.Lens == DorlaTia.BlackfinCore.LensType.TRK_LENS_20)
            {
                Lens = "20°";
            }
            else if (vbf.FlashTable.Lens == DorlaTia.BlackfinCore.LensType.TRK_LENS_40)
            {
                Lens = "40°";
            }
            else if (vbf.FlashTable.Lens == DorlaTia.BlackfinCore.LensType.TRK_LENS_60)
            {
                Lens = "60°";
            }
            else if (vbf.FlashTable.Lens == DorlaTia.BlackfinCore.LensType.TRK_LENS_50)
            {
                Lens = "50°";
            }
            else Lens = "N/A";
        }

        #endregion
    }
}
