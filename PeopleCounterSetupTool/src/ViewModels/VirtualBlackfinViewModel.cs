/*
 * Wraps a VirtualBlackfin so a view can bind to its flash-table values, coverage figures, targets
 * and warm-up state, and passes the device's changes on through PropertyChanged. Only with
 * groundPlane true does it subscribe to the device's flash-table and world-position events and, if
 * the device is not yet warmed up, check warm-up state once a second with a DispatcherTimer. A
 * flash-table change refreshes every binding, while a world-position change refreshes the two
 * coverage properties. UnWire detaches those handlers and clears the device reference, so it must
 * be the last call made on the object.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Threading;
using DorlaTia.BlackfinCore;
using JaldeRix;

namespace PeopleCounterSetupTool.ViewModels
{
    public class VirtualBlackfinViewModel : IFOV, INotifyPropertyChanged
    {
        VirtualBlackfin _vbf;
        DispatcherTimer m_dispTimer;
        bool _streaming;
        bool _isWarmingUp;

        /// <summary>
        /// With a null vbf, or with groundPlane false, nothing is subscribed and no timer is
        /// started.
        /// </summary>
        internal VirtualBlackfinViewModel(VirtualBlackfin vbf, bool groundPlane)
        {
            _vbf = vbf;
            if (_vbf != null)
            {
                // for the ground plane calculations
                if(groundPlane)
                {
                    vbf.FlashTableChanged += vbf_FlashTableChanged;
                    vbf.WorldPosition.PropertyChanged += WorldPosition_PropertyChanged;
                    // A device that is already warmed up never gets a timer, so IsWarmingUp stays
                    // false.
                    if (vbf.InWarmup != VirtualBlackfin.WarmupState.WARMED_UP)
                    {
                        m_dispTimer = new DispatcherTimer();
                        m_dispTimer.Interval = new TimeSpan(0, 0, 1);
                        m_dispTimer.Tick += new EventHandler(m_dispTimer_Tick);
                        m_dispTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// WARMED_UP switches the diagnostics stream off, stops this timer and clears the flag.
        /// NOT_PRESENT returns before any notification. WARMING_UP notifies only on the first tick
        /// that sees it, so later ticks raise nothing. Any other state falls through and notifies.
        /// </summary>
        void m_dispTimer_Tick(object sender, EventArgs e)
        {
            switch (VirtualBlackfin.InWarmup)
            {
                case VirtualBlackfin.WarmupState.WARMED_UP:
                    VirtualBlackfin.ToggleStream(Commands.DIAGNOSTICS, false); //turn stats off, we dont need them anymore.
                    ((DispatcherTimer)sender).Tick -= new EventHandler(m_dispTimer_Tick);
                    ((DispatcherTimer)sender).Stop();
                    _isWarmingUp = false;
                    break;
                case VirtualBlackfin.WarmupState.NOT_PRESENT:
                    return;
                case VirtualBlackfin.WarmupState.WARMING_UP:
                    if (_isWarmingUp)
                        return;
                    _isWarmingUp = true;
                    break;
            }
            NotifyPropertyChanged("IsWarmingUp");
        }


        /// <summary>
        /// The timer is only stopped here while still enabled, because a timer stopped by its own
        /// tick is already finished.
        /// </summary>
        public void UnWire()
        {
            if (m_dispTimer != null && m_dispTimer.IsEnabled)
            {
                m_dispTimer.Stop();
                m_dispTimer = null;
            }
            VirtualBlackfin.FlashTableChanged -= vbf_FlashTableChanged;
            VirtualBlackfin.WorldPosition.PropertyChanged -= WorldPosition_PropertyChanged;
            VirtualBlackfin = null;
        }

        /// <summary>
        /// Passing a null property name tells WPF bindings that every property may have changed,
        /// since any flash-table field can feed several properties.
        /// </summary>
        void vbf_FlashTableChanged(VirtualBlackfin sender)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(null));
        }

        void vbf_FlashTableChanged(object sender, BlackfinEventArgs<bool> data)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(null));
        }

        // for the ground plane updates
        void WorldPosition_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("FOVMaxCoverage");
            NotifyPropertyChanged("FOVTypicalCoverage");
        }

        internal VirtualBlackfin VirtualBlackfin { get { return _vbf; } private set { _vbf = value; } }
        public ObservableCollection<SimpleTarget> Targets { get { return VirtualBlackfin.TargetList; } }
        public bool Streaming { get { return _streaming; } set { _streaming = value; NotifyPropertyChanged("Streaming"); } }
        /// <summary>
        /// These setters discard the value, so a two-way binding can never write to the device.
        /// </summary>
        public int XPosition { get { return VirtualBlackfin.FlashTable.X; } set { } }
        public int YPosition { get { return VirtualBlackfin.FlashTable.Y; } set { } }
        public int MountingHeight { get { return VirtualBlackfin.FlashTable.Height; } set { } }
        public int CommunicationsID { get { return VirtualBlackfin.CanID; } set { } }
        public System.UInt32 ProtocolVersion { get { return VirtualBlackfin.ProtocolVersion; } set { } }
        public string Build
        {
            get { return VirtualBlackfin.Build; }
        }
        public bool IsWarmingUp { get { return _isWarmingUp; } set { } }
        /// <summary>
        /// Lens types with no matching case, including any added later, map to LensAngle.Unknown.
        /// </summary>
        public LensAngle LensAngle {
            get
            {
                switch (VirtualBlackfin.FlashTable.Lens)
                {
                    case LensType.TRK_LENS_20: return LensAngle.Twenty;
                    case LensType.TRK_LENS_40: return LensAngle.Forty;
                    case LensType.TRK_LENS_50: return LensAngle.Fifty;
                    case LensType.TRK_LENS_60: return LensAngle.Sixty;
                    case LensType.TRK_LENS_90: return LensAngle.Ninety;
                    default: return LensAngle.Unknown;
                }
            }
            set{}
        }
        public int FOVMaxCoverage { get { return VirtualBlackfin.WorldPosition.MaxCoverage; } set {} }
        public int FOVTypicalCoverage { get { return VirtualBlackfin.WorldPosition.TypicalCoverage;} set{} }
        public int FOVMinCoverage { get { return CalculateMinCoverage(); } set { } }
        /// <summary>
        /// Only the label follows the global unit setting; the numbers returned by the other
        /// properties are not converted.
        /// </summary>
        public string UOM { get { if(Global.GlobalData.CurrentUnitsOfMeasurement == UnitOfMeasurement.METRE) return "cm"; return "inches"; } }
        /// <summary>
        /// Takes half of a straight-line function of the mounting height, using a different slope
        /// and offset for each lens, and rounds it with Convert.ToInt32. For example, the 20 lens
        /// at height 300 gives (0.2889 × 300 − 13.712) × 0.5 ≈ 36.48, which rounds to 36. The 90
        /// lens and any unknown lens return 0.
        /// </summary>
        private int CalculateMinCoverage()
        {
            var mh = VirtualBlackfin.FlashTable.Height;
            switch (VirtualBlackfin.FlashTable.Lens)
            {
                case LensType.TRK_LENS_20:
                     //mH * 0.288903548304638 - 13.7123940571479
                    return System.Convert.ToInt32(((0.288903548304638 * mh) - 13.7123940571479) * 0.5);
                case LensType.TRK_LENS_40:
                    return System.Convert.ToInt32(((0.621520483630245 * mh) - 32.3717471264623) * 0.5);
                case LensType.TRK_LENS_50:
                    return System.Convert.ToInt32(((0.800458785755749 * mh) - 38.844499661278) * 0.5);
                case LensType.TRK_LENS_60:
                    return System.Convert.ToInt32(((0.979027823 * mh) - 36.9109627) * 0.5);
                default:
                    return 0;
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when it has subscribers.
        /// </summary>
        protected virtual void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
