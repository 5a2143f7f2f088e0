using System.Windows;
using System.Windows.Controls;
using JaldeRix;
using PeopleCounterSetupTool.ViewModels;

namespace PeopleCounterSetupTool.UserControls
{
    /// <summary>
    /// The setup wizard's pages over WizardViewModel: state, current unit, relay master choice,
    /// counting network choice, device-log errors, warnings and errors, and the units of measure.
    /// </summary>
    public partial class Wizard : UserControl
    {
        private WizardViewModel m_viewModel;

        internal WizardViewModel ViewModel
        {
            get { return m_viewModel; }
            set
            {
                m_viewModel = value;
                DataContext = value;
            }
        }

        public Wizard()
        {
            InitializeComponent();
            networkTree.NetworkSelectionChangedEvent += group => ViewModel.SelectedVirtualBlackfinGroup = group;
        }

        private void radioMetric_Checked(object sender, RoutedEventArgs e)
        {
            Global.GlobalData.CurrentUnitsOfMeasurement = UnitOfMeasurement.METRE;
            ShowInChosenUnit();
        }

        private void radioImperial_Checked(object sender, RoutedEventArgs e)
        {
            Global.GlobalData.CurrentUnitsOfMeasurement = UnitOfMeasurement.YARD;
            ShowInChosenUnit();
        }

        /// <summary>
        /// The Height, X and Y boxes convert through GlobalData's unit, so they are read again in
        /// the unit just chosen.
        /// </summary>
        private void ShowInChosenUnit()
        {
            txtHeight.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            txtX.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            txtY.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
        }
    }
}
