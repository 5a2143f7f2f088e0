/*
 * Lets the user pick a people-counting mode and stores it as one ushort whose high byte is
 * immediate (1) or retrospective (2) and whose low byte is 0 when that mode's checkbox is ticked
 * and 1 when it is not. The radio and checkbox handlers write CountMode and then raise
 * CountModeChangedEvent. Writing CountMode from any side runs the property callback, which moves
 * the visual state, radios and checkbox to match the new value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Runtime;

namespace PeopleCounterSetupTool.UserControlsPort
{
    public partial class CountModeControl : UserControl
    {
        public delegate void CountModeChanged();
        /// <summary>
        /// Raised after the user changes the mode with a radio or checkbox, and listeners read
        /// CountMode for the new value. The property callback does not raise it itself.
        /// </summary>
        public event CountModeChanged CountModeChangedEvent;

        /// <summary>
        /// Registered with a change callback, so a CountMode written by a binding or by code also
        /// updates the radios, checkbox and visual state.
        /// </summary>
        public static readonly DependencyProperty CountModeProperty =
            DependencyProperty.Register("CountMode", typeof(ushort), typeof(CountModeControl),
                new PropertyMetadata(OnCountModePropertyChanged));

        public ushort CountMode
        {
            get { return (ushort)this.GetValue(CountModeProperty); }
            set { this.SetValue(CountModeProperty, value); }
        }

        public CountModeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Neither mode clears the other mode's checkbox, so switching back restores the earlier
        /// low byte. For example, choosing retrospective while Count U is ticked gives 0x0200.
        /// </summary>
        private void radio_Checked(object sender, RoutedEventArgs e)
        {
            if ((sender as RadioButton).Name == "radioCountModeImmed")
            {
                VisualStateManager.GoToState(this, "Immediate", false);
                if (checkboxAntiDither.IsChecked ?? false == true)
                {
                    CountMode = 0x0100;
                }
                else
                {
                    CountMode = 0x0101;
                }
            }
            else if ((sender as RadioButton).Name == "radioCountModeRetro")
            {
                VisualStateManager.GoToState(this, "Retrospective", false);
                if (checkboxCountU.IsChecked ?? false == true)
                {
                    CountMode = 0x0200;
                }
                else
                {
                    CountMode = 0x0201;
                }
            }

            CountModeUpdated();
        }

        /// <summary>
        /// Each checkbox handler writes a fixed value whose high byte is the mode that checkbox
        /// belongs to, without reading the radios.
        /// </summary>
        private void checkboxAntiDither_Checked(object sender, RoutedEventArgs e)
        {
            CountMode = 0x0100;
            CountModeUpdated();
        }

        private void checkboxAntiDither_Unchecked(object sender, RoutedEventArgs e)
        {
            CountMode = 0x0101;
            CountModeUpdated();
        }

        private void checkboxCountU_Checked(object sender, RoutedEventArgs e)
        {
            CountMode = 0x0200;
            CountModeUpdated();
        }

        private void checkboxCountU_Unchecked(object sender, RoutedEventArgs e)
        {
            CountMode = 0x0201;
            CountModeUpdated();
        }

        private void UpdatedCountModeState(ushort mode)
        {
            // Example: 0x0201 gives major 2 and minor 1, so the retrospective state is shown, the
            // retro radio is ticked and Count U is cleared. A major other than 1 or 2 changes
            // nothing.
            int major = (mode >> 8) & 0xFF;
            int minor = mode & 0xFF;

            if (major == 1)
            {
                VisualStateManager.GoToState(this, "Immediate", false);

                radioCountModeImmed.IsChecked = true;
                radioCountModeRetro.IsChecked = false;

                if (minor == 0)
                {
                    checkboxAntiDither.IsChecked = true;
                }
                else
                {
                    checkboxAntiDither.IsChecked = false;
                }
            }
            else if (major == 2)
            {
                VisualStateManager.GoToState(this, "Retrospective", false);

                radioCountModeImmed.IsChecked = false;
                radioCountModeRetro.IsChecked = true;

                if (minor == 0)
                {
                    checkboxCountU.IsChecked = true;
                }
                else
                {
                    checkboxCountU.IsChecked = false;
                }
            }
        }

        private static void OnCountModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as CountModeControl;
            if (obj != null)
            {
                obj.UpdatedCountModeState((ushort)e.NewValue);
            }
        }

        /// <summary>
        /// The null check makes the raise do nothing when there are no subscribers.
        /// </summary>
        private void CountModeUpdated()
        {
            if (this.CountModeChangedEvent != null)
                this.CountModeChangedEvent();
        }
    }
}
