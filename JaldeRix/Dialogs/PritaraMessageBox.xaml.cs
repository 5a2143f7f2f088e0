/*
 * Shows a message with either the Error or the Info element and one of four button layouts, on top
 * of the PritaraDialog base. The constructors chain down to the two-argument one, which loads the
 * markup, picks Error or Info, shows only OK and copies the main window's title. The outer
 * constructors then change the buttons and the title in that order. Each button writes a fixed
 * value to DialogResult, which raises the base class's closing events.
 */
namespace JaldeRix.Dialogs {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    
    
    /// <summary>
    /// PritaraMessageBox
    /// </summary>
    public partial class PritaraMessageBox : PritaraDialog, System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// OK and Yes share true, so a caller cannot tell them apart; no layout below shows both
        /// together. Cancel maps to null, so a nullable check separates all three outcomes.
        /// </summary>
        public static readonly bool? OK_Result = true;
        public static readonly bool? Yes_Result = true;
        public static readonly bool? No_Result = false;
        public static readonly bool? Cancel_Result = null;

        public string Message { get; private set; }

        /// <summary>
        /// The chained constructors run first, so this title replaces the main window's title set
        /// by the two-argument constructor.
        /// </summary>
        public PritaraMessageBox(string message, bool error, MessageBoxButton buttons, string title)
            : this(message, error, buttons)
        {
            DialogTitle = title;
        }

        public PritaraMessageBox(string message, bool error, MessageBoxButton buttons) : this(message, error)
        {
            // MessageBoxButton has only these four values, and each case sets all four buttons.
            // The OK case restates the single-OK layout the two-argument constructor already set.
            switch (buttons)
            {
                case MessageBoxButton.OK:
                    Cancel.Visibility = System.Windows.Visibility.Collapsed;
                    OK.Visibility = System.Windows.Visibility.Visible;
                    Yes.Visibility = System.Windows.Visibility.Collapsed;
                    No.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case MessageBoxButton.OKCancel:
                    Cancel.Visibility = System.Windows.Visibility.Visible;
                    OK.Visibility = System.Windows.Visibility.Visible;
                    Yes.Visibility = System.Windows.Visibility.Collapsed;
                    No.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case MessageBoxButton.YesNo:
                    Cancel.Visibility = System.Windows.Visibility.Collapsed;
                    OK.Visibility = System.Windows.Visibility.Collapsed;
                    Yes.Visibility = System.Windows.Visibility.Visible;
                    No.Visibility = System.Windows.Visibility.Visible;
                    break;
                case MessageBoxButton.YesNoCancel:
                    OK.Visibility = System.Windows.Visibility.Collapsed;
                    Yes.Visibility = System.Windows.Visibility.Visible;
                    No.Visibility = System.Windows.Visibility.Visible;
                    Cancel.Visibility = System.Windows.Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// The named elements such as Error, Info and OK are fields filled by InitializeComponent,
        /// so they can only be touched after it runs.
        /// </summary>
        public PritaraMessageBox(string message, bool error)
        {
            Message = message;
            this.InitializeComponent();

            if (error)
            {
                Error.Visibility = System.Windows.Visibility.Visible;
                Info.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                Error.Visibility = System.Windows.Visibility.Collapsed;
                Info.Visibility = System.Windows.Visibility.Visible;
            }
            
            OK.Visibility = System.Windows.Visibility.Visible;
            Yes.Visibility = System.Windows.Visibility.Collapsed;
            No.Visibility = System.Windows.Visibility.Collapsed;
            Cancel.Visibility = System.Windows.Visibility.Collapsed;

            // Reads Application.Current.MainWindow, so a main window must exist when the box is
            // constructed.
            DialogTitle = Application.Current.MainWindow.Title;
        }

        /// <summary>
        /// Setting DialogResult raises DialogClosing, then DialogClosed, then marks the dialog
        /// finished. The four click handlers differ only in the value they pass.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = OK_Result;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = Cancel_Result;
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = Yes_Result;
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = No_Result;
        }

        /// <summary>
        /// Every layout above makes either OK or Yes visible, so one of them takes focus when the
        /// dialog loads.
        /// </summary>
        private void me_Loaded(object sender, RoutedEventArgs e)
        {
            if (OK.IsVisible)
                OK.Focus();
            else
                Yes.Focus();
        }
    }
}
