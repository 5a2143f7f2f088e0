/*
 * Code-behind for a WPF user control; its constructor only builds the layout declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using JaldeRix;

namespace PeopleCounterSetupTool.UserControls
{
    /// <summary>
    /// Interaction logic for RestoreUnit.xaml
    /// </summary>
    public partial class RestoreUnit : UserControl
    {
        public RestoreUnit()
        {
            // Loads the control's XAML markup; without this call the control has no content.
            InitializeComponent();
        }
    }
}
