/*
 * Code-behind for the PauseDialog view, which only loads its XAML-defined content and adds no
 * logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace PeopleCounterSetupTool.UserControls
{
    /// <summary>
    /// Interaction logic for PauseDialog.xaml
    /// </summary>
    public partial class PauseDialog : UserControl
    {
        public PauseDialog()
        {
            InitializeComponent();
        }
    }
}
