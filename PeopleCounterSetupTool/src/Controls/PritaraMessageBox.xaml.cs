/*
 * Shows a message and title in a dialog-style control with one of four button sets, and reports
 * which button was pressed. The constructor stores the texts and error flag, announces them
 * through PropertyChanged, and makes visible only the buttons of the requested MessageBoxButton
 * value. Each click handler writes a MessageBoxResult into DialogResult, whose setter stores it
 * and raises DialogClosed. A DialogClosed handler is expected to be attached before any button is
 * clicked.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using PeopleCounterSetupTool.ViewModels;
using Translations;

namespace PeopleCounterSetupTool.Controls
{
    /// <summary>
    /// Interaction logic for PritaraMessageBox.xaml
    /// </summary>
    public partial class PritaraMessageBox : UserControl, INotifyPropertyChanged
    {
        // ---------------------------------------------------------------------------------------------
        public string Message { get; private set; }
        public string DialogTitle { get; private set; }

        // ---------------------------------------------------------------------------------------------
        #region Events
        public event PeopleCounterViewModelBase.DialogClosedHandler DialogClosed;
        /// <summary>
        /// Lets bindings to Message, DialogTitle and IsErrorMessage pick up the values set in the
        /// constructor.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        // ---------------------------------------------------------------------------------------------
        #region Variables
        public static readonly bool? OK_Result = true;
        /// <summary>
        /// OK and Yes share true, No is false and Cancel is null. These values alone cannot tell OK
        /// from Yes.
        /// </summary>
        public static readonly bool? Yes_Result = true;
        public static readonly  bool? No_Result = false;
        public static readonly bool? Cancel_Result = null;

        /// <summary>
        /// Backing field of DialogResult; it holds the default MessageBoxResult, None, until a
        /// button is clicked.
        /// </summary>
        private MessageBoxResult result;
        #endregion

        // ---------------------------------------------------------------------------------------------
        #region Properties
        public MessageBoxResult DialogResult
        {
            get { return result; }
            set
            {
                result = value;
                // Every button click goes through this setter, so DialogClosed is raised with the
                // chosen result.
                DialogClosed(this, value);
            }
        }
        #endregion
        // ---------------------------------------------------------------------------------------------
        public bool IsErrorMessage { get; private set; }

        // ---------------------------------------------------------------------------------------------
        #region Constructor
        public PritaraMessageBox(string message, bool error, MessageBoxButton buttons, string title)
        {
            // InitializeComponent must run first because it creates the named buttons Cancel, OK,
            // Yes and No that the switch below changes.
            InitializeComponent();

            // These properties have private setters, so title, message and error flag stay fixed
            // after construction.
            this.DialogTitle = title;
            this.Message = message;
            this.IsErrorMessage = error;

            if (PropertyChanged != null)
            {
                // A null property name tells listeners that every property may have changed, so
                // one event covers all three values.
                PropertyChanged(this, new PropertyChangedEventArgs(null)); 
            }

            // Only the buttons of the requested button set are shown; the others are collapsed.
            switch(buttons)
            {
                // A single OK button, as in a plain notice.
                case MessageBoxButton.OK:
                    {
                        Cancel.Visibility = Visibility.Collapsed;
                        OK.Visibility = Visibility.Visible;
                        Yes.Visibility = Visibility.Collapsed;
                        No.Visibility = Visibility.Collapsed;
                        break;
                    }
                // OK and Cancel, so a click yields OK or Cancel.
                case MessageBoxButton.OKCancel:
                    {
                        Cancel.Visibility = Visibility.Visible;
                        OK.Visibility = Visibility.Visible;
                        Yes.Visibility = Visibility.Collapsed;
                        No.Visibility = Visibility.Collapsed;
                        break;
                    }
                // Yes and No with no Cancel, so the dialog can only close with Yes or No.
                case MessageBoxButton.YesNo:
                    {
                        Cancel.Visibility = Visibility.Collapsed;
                        OK.Visibility = Visibility.Collapsed;
                        Yes.Visibility = Visibility.Visible;
                        No.Visibility = Visibility.Visible;
                        break;
                    }
                // Yes, No and Cancel together, giving three possible results.
                case MessageBoxButton.YesNoCancel:
                    {
                        Cancel.Visibility = Visibility.Visible;
                        OK.Visibility = Visibility.Collapsed;
                        Yes.Visibility = Visibility.Visible;
                        No.Visibility = Visibility.Visible;
                        break;
                    }
                // Any other value changes no button, leaving each one's visibility as the markup
                // defines it.
                default:
                    break;
            }
        }
        #endregion

        // ---------------------------------------------------------------------------------------------
        #region Event handlers
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Each handler sets the MessageBoxResult matching its button, which tells OK from Yes
            // where the bool? constants above cannot.
            this.DialogResult = MessageBoxResult.OK;
        }

        /// <summary>
        /// Cancel yields MessageBoxResult.Cancel through the same setter.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = MessageBoxResult.Cancel;
        }

        /// <summary>
        /// Yes is distinct from OK only in MessageBoxResult form.
        /// </summary>
        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = MessageBoxResult.Yes;
        }

        /// <summary>
        /// No yields MessageBoxResult.No, closing the dialog through DialogResult.
        /// </summary>
        private void No_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = MessageBoxResult.No;
        }

        #endregion

        /// <summary>
        /// Handles the Loaded event but performs no work.
        /// </summary>
        private void me_Loaded(object sender, RoutedEventArgs e)
        {
           
        }
    }
}
