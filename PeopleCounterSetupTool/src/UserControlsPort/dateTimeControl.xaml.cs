/*
 * Edits a single UTC DateTime through a date picker and a typed time box, and shows it in local
 * time. Writing Time runs SetupControl, which fills both boxes. User edits go the other way
 * through createNewDate, which parses the boxes, sets DateTimeValid, colours the time box and
 * raises NewTimeCreatedEvent. m_rawTime holds the last value either path handled, which stops the
 * boxes being rewritten with a value that just came from them.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PeopleCounterSetupTool.UserControlsPort
{
    public partial class dateTimeControl : UserControl
    {
        public delegate void NewTimeCreated();
        public event NewTimeCreated NewTimeCreatedEvent;

        public static readonly DependencyProperty ValuableProperty =
            DependencyProperty.Register("Time", typeof(DateTime), typeof(dateTimeControl),
                new PropertyMetadata(OnValuablePropertyChanged));

        public static readonly DependencyProperty DateTimeValidDP =
            DependencyProperty.Register("DateTimeValid", typeof(bool), typeof(dateTimeControl),
                new PropertyMetadata(null));

        private DateTime m_rawTime;

        public DateTime Time
        {
            get { return (DateTime)this.GetValue(ValuableProperty); }
            set { this.SetValue(ValuableProperty, value); }
        }

        public bool DateTimeValid
        {
            get { return (bool)this.GetValue(DateTimeValidDP); }
            set { this.SetValue(DateTimeValidDP, value); }
        }

        public dateTimeControl()
        {
            InitializeComponent();
        }

        public void ChangeHourMinSecBackground(SolidColorBrush colour)
        {
            HourMinSec.Background = colour;
        }

        private static void OnValuablePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as dateTimeControl;
            if (obj != null)
            {
                obj.SetupControl((DateTime)e.NewValue);
            }
        }

        private void SetupControl(DateTime tm)
        {
            // Skips the refresh when the value equals m_rawTime. createNewDate sets m_rawTime
            // before writing Time, so the text the user is typing is not replaced by its
            // reformatted version.
            if (m_rawTime.CompareTo(tm) != 0)
            {
                m_rawTime = tm;   
                // Uses the culture's long time pattern, the same pattern whose separators the '.'
                // check in createNewDate looks at.
                HourMinSec.Text = m_rawTime.ToLocalTime().ToLongTimeString();
                DayMonthYear.SelectedDate = m_rawTime.ToLocalTime();
            }
        }

        /// <summary>
        /// Joins the picked date and the typed time, then parses them as local time. An empty box,
        /// an unparsable string or a '.' in the typed time that the culture's time format does not use
        /// marks the entry invalid and turns the box red. No date
        /// picked means nothing happens and no event is raised.
        /// </summary>
        private void createNewDate()
        {
            if (DayMonthYear.SelectedDate == null)
            {
                return;
            }

            string dateTimeString = DayMonthYear.SelectedDate.Value.ToShortDateString() + " " + HourMinSec.Text;

            if (HourMinSec.Text == string.Empty)
            {
                HourMinSec.Background = new SolidColorBrush(Colors.Red);
                DateTimeValid = false;
            }
            else
            {
                try
                {
                    if (HourMinSec.Text.Contains(".") &&
                        !CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern.Contains("."))
                    {
                        throw new FormatException();
                    }

                    // Parsed as local time and stored in UTC. For example, 14:30:00 typed in a
                    // UTC+2 zone becomes 12:30:00 UTC.
                    DateTime newTime = DateTime.Parse(dateTimeString).ToUniversalTime();
                    HourMinSec.Background = new SolidColorBrush(Colors.White);
                    m_rawTime = newTime;
                    DateTimeValid = true;
                    Time = newTime;
                }
                catch (FormatException)
                {
                    HourMinSec.Background = new SolidColorBrush(Colors.Red);
                    DateTimeValid = false;
                }
            }

            // Raised for valid and invalid entries alike, so listeners must check DateTimeValid
            // before using Time.
            if (NewTimeCreatedEvent != null)
                NewTimeCreatedEvent();
        }

        /// <summary>
        /// Runs on every key release, so a half-typed time shows red until it parses.
        /// </summary>
        private void HourMinSec_KeyUp(object sender, KeyEventArgs e)
        {
            createNewDate();
        }

        private void DayMonthYear_CalendarClosed(object sender, RoutedEventArgs e)
        {
            createNewDate();
        }

        private void btnSetToCurrent_Click(object sender, RoutedEventArgs e)
        {
            DateTime now = DateTime.Now.ToUniversalTime();
            this.Time = now;
            // Repeats what the property callback does. Its m_rawTime check makes it do nothing
            // when the callback has already refreshed the boxes.
            this.SetupControl(now);
            HourMinSec.Background = new SolidColorBrush(Colors.White);
            DateTimeValid = true;
            if (NewTimeCreatedEvent != null)
                NewTimeCreatedEvent();
        }
    }
}
