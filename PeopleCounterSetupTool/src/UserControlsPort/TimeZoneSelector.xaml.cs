using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using IxtaRia;

namespace PeopleCounterSetupTool.UserControlsPort
{
    public partial class TimeZoneSelector : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Defines whether the selector should use daylight savings or standard time
        /// </summary>
        public static readonly DependencyProperty UseDaylightSavingsProperty = DependencyProperty.Register(
            "UseDaylightSavings", typeof(bool), typeof(TimeZoneSelector), new PropertyMetadata(true));

        /// <summary>
        /// Defines what the current timezone is (this is updated upon a change to the value of the combobox)
        /// </summary>
        public static readonly DependencyProperty CurrentTimeZoneProperty = DependencyProperty.Register(
            "CurrentTimeZone", typeof(IxtaRiaZoneInfo), typeof(TimeZoneSelector), new PropertyMetadata(null));

        #endregion Dependency Properties

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public TimeZoneSelector()
        {
            // The ComboBox must pick up the DataContext set below, and it can only be set after
            // InitializeComponent has created LayoutRoot.
            InitializeComponent();

            // This enables binding to itself (the user control) throughout
            LayoutRoot.DataContext = this;
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Defines whether the selector should use daylight savings or standard time
        /// </summary>
        public bool UseDaylightSavings
        {
            get
            {
                return (bool)GetValue(UseDaylightSavingsProperty);
            }
            set
            {
                SetValue(UseDaylightSavingsProperty, value);
            }
        }

        public IEnumerable<IxtaRiaZoneInfo> TimeZones
        {
            get
            {
                // The list is read once when the ComboBox binds. No change notification is raised,
                // so later changes to the static list are not shown.
                return IxtaRiaZoneInfo.TimeZones;
            }
        }

        /// <summary>
        /// The current timezone that the selector has been set to
        /// </summary>
        public IxtaRiaZoneInfo CurrentTimeZone
        {
            get
            {
                // This returns null until a zone is chosen or set, because the default is null.
                return GetValue(CurrentTimeZoneProperty) as IxtaRiaZoneInfo;
            }
            set
            {
                // The TwoWay binding writes the dependency property directly and skips this
                // setter, so logic added here would not run when the user picks a zone.
                SetValue(CurrentTimeZoneProperty, value);
            }
        }

        #endregion Properties
    }
}
