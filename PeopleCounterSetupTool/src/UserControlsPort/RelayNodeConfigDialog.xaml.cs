/*
 * Shows a modal panel for choosing the relay master among given units and reports how it closed.
 * OpenRelayNodeConfigDialog loads the units into the view model, then shows the panel; OK or
 * Cancel hides it and raises DialogClosedEvent with true or false.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DorlaTia.BlackfinCore;
using PeopleCounterSetupTool.ViewModels;

namespace PeopleCounterSetupTool.UserControlsPort
{
    /// <summary>
    /// Lets the user pick the unit that becomes the relay master.
    /// </summary>
    public partial class RelayNodeConfigDialog : UserControl
    {
        public delegate void DialogClosed(bool completed);
        public event DialogClosed DialogClosedEvent;

        /// <summary>
        /// Created once in the constructor, so each opening reuses this instance and initializes it
        /// again with the new units.
        /// </summary>
        internal RelayNodeConfigViewModel ViewModel { get; private set; }

        public RelayNodeConfigDialog()
        {
            InitializeComponent();
            ViewModel = new RelayNodeConfigViewModel();
            DataContext = ViewModel;
        }

        internal void OpenRelayNodeConfigDialog(IEnumerable<VirtualBlackfin> units)
        {
            ViewModel.Initialize(units);
            modal.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides the panel before notifying listeners; with no subscriber the dialog still closes.
        /// </summary>
        private void Close(bool completed)
        {
            modal.Visibility = Visibility.Collapsed;
            if (DialogClosedEvent != null)
            {
                DialogClosedEvent(completed);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close(true);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close(false);
        }
    }
}
