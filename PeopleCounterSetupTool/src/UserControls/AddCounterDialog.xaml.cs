/*
 * A dialog panel that shows and hides itself by changing its own visibility. Open resets the view
 * model before showing, so ViewModel must be assigned first. OK and Cancel both collapse the
 * panel, then raise CounterSelectedEvent or DialogClosedEvent, which carry no arguments.
 */
using System.Windows;
using System.Windows.Controls;
using Translations;
using PeopleCounterSetupTool.ViewModels;

namespace PeopleCounterSetupTool.UserControls
{
    public partial class AddCounterDialog : UserControl
    {
        public delegate void DialogClosed ();
        public event DialogClosed DialogClosedEvent;

        public delegate void CounterSelected ();
        public event CounterSelected CounterSelectedEvent;

        private AddCounterDialogViewModel m_viewModel;

        internal AddCounterDialogViewModel ViewModel
        {
            get { return m_viewModel; }
            set
            {
                m_viewModel = value;
                // The XAML bindings read from the DataContext, so they follow the view model
                // assigned here.
                this.DataContext = m_viewModel;
            }
        }

        public AddCounterDialog ()
        {
            InitializeComponent ();
        }

        public void Open ()
        {
            // If ViewModel was never set, this throws a NullReferenceException.
            ViewModel.InitViewModel ();
            this.Visibility = System.Windows.Visibility.Visible;
        }

        private void buttonOK_Click (object sender, RoutedEventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Collapsed;

            // With no subscribers the event is null, so it is checked before it is raised.
            if (CounterSelectedEvent != null)
                CounterSelectedEvent ();
        }

        private void buttonCancel_Click (object sender, RoutedEventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Collapsed;

            if (DialogClosedEvent != null)
                DialogClosedEvent ();
        }
    }
}
