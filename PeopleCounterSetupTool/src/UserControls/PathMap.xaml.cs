/*
 * Code-behind for the PathMap view; it only loads the XAML-defined content and adds no behaviour
 * of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace PeopleCounterSetupTool.UserControls
{
    /// <summary>
    /// Interaction logic for PathMap.xaml
    /// </summary>
    public partial class PathMap : UserControl
    {
        public PathMap()
        {
            InitializeComponent();
        }
    }
}
