/*
 * Shows a collection of VirtualBlackfinGroup items in a tree and reports which one the user
 * selects. Assigning Networks triggers the property callback, which makes that collection the
 * ItemsSource of NetworkTree. When the tree's selection becomes a VirtualBlackfinGroup, it is
 * passed to subscribers of NetworkSelectionChangedEvent.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using PeopleCounterModel;

namespace PeopleCounterSetupTool.UserControlsPort
{
    public partial class NetworkTreeViewControl : UserControl
    {
        public delegate void NetworkSelectionChanged(VirtualBlackfinGroup vbg);
        NetworkSelectionChanged netSelChanged;

        /// <summary>
        /// Handlers are kept in the private netSelChanged delegate, which the selection handler
        /// invokes directly.
        /// </summary>
        public event NetworkSelectionChanged NetworkSelectionChangedEvent
        {
            add { netSelChanged += value; }
            remove { netSelChanged -= value; }
        }

        
        public static readonly DependencyProperty NetworksProperty =
           DependencyProperty.Register("Networks", typeof(ObservableCollection<VirtualBlackfinGroup>), typeof(NetworkTreeViewControl),
           new PropertyMetadata(new PropertyChangedCallback(NetworksChanged)));        
        
        public ObservableCollection<VirtualBlackfinGroup> Networks
        {
            get { return (ObservableCollection<VirtualBlackfinGroup>)GetValue(NetworksProperty); }
            set { SetValue(NetworksProperty, value); }
        }
        
        public NetworkTreeViewControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on each new Networks value, including null, which clears the tree's items.
        /// </summary>
        private static void NetworksChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as NetworkTreeViewControl).NetworkTree.ItemsSource = (ObservableCollection<VirtualBlackfinGroup>)e.NewValue;
        }

        private void NetworkTree_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            VirtualBlackfinGroup item = e.NewValue as VirtualBlackfinGroup;           
            // Nothing is raised when the selection is cleared or is not a VirtualBlackfinGroup.
            if (netSelChanged != null && item != null)
                netSelChanged(item);
        }
    }
}
