/*
 * Shows the masters found by a connection router search. Callers step the control through
 * InitialState, ConnectionRouterStarted and ConnectionRouterFinished, which set the status text
 * and clear the list, except Finished, which leaves it alone. They then set DataContext to a list
 * of ConnectionRouterObject and call RefreshMasterUnits, which flattens every device's masters
 * into MasterUnit items. Picking an item raises SelectedIPChanged. MasterUnit wraps one
 * CountingNetworkDetails and formats its tools server address for display.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ServiceModel;
using VelriBex.ConnectionRouterWCFService;
using System.ServiceModel.Channels;
using DorlaTia.BlackfinCore;

namespace JaldeRix
{
    /// <summary>
    /// Holds one device end point and its master networks. NumberOfMasters is set on its own and is
    /// not computed from Masters.
    /// </summary>
    public class ConnectionRouterObject
    {
        public string DeviceEndPoint { get; set; }
        public ObservableCollection<CountingNetworkDetails> Masters { get; set; }
        public int NumberOfMasters { get; set; }
    }

    /// <summary>
    /// Lists the masters a connection router search found (DataContext: List of ConnectionRouterObject)
    /// and lets the user pick one.
    /// </summary>
    public partial class ConnectionRouterControl : UserControl
    {
        public delegate void SelectedIPChangedDelegate();
        public event SelectedIPChangedDelegate SelectedIPChanged;

        public ConnectionRouterControl()
        {
            InitializeComponent();
            // InitialState must follow InitializeComponent, since it touches the list box and
            // status text.
            InitialState();
        }

        public MasterUnit SelectedMaster
        {
            get { return MasterUnitsListBox.SelectedItem as MasterUnit; }
            set { MasterUnitsListBox.SelectedItem = value; }
        }

        public bool IsInInitialState { get; private set; }

        public void InitialState()
        {
            IsInInitialState = true;
            MasterUnitsListBox.ItemsSource = null;
            StatusTextBlock.Text = "";
        }

        public void ConnectionRouterStarted()
        {
            IsInInitialState = false;
            MasterUnitsListBox.ItemsSource = null;
            StatusTextBlock.Text = "Searching...";
        }

        public void ConnectionRouterFinished(ConnectionRouterState crs)
        {
            IsInInitialState = false;
            // OK clears the text, NO_DEVICES reports none found, and any other state shows a
            // network error; the list is not refreshed here.
            StatusTextBlock.Text = crs == ConnectionRouterState.OK ? "" : crs == ConnectionRouterState.NO_DEVICES ? "No devices found." : "Network error.";
        }

        public void RefreshMasterUnits()
        {
            List<ConnectionRouterObject> cros = DataContext as List<ConnectionRouterObject>;
            // A DataContext that is not a List of ConnectionRouterObject clears the list;
            // otherwise masters of all devices are flattened in device order.
            MasterUnitsListBox.ItemsSource = cros == null ? null : cros.SelectMany(c => c.Masters).Select(m => new MasterUnit(m)).ToList();
        }

        private void MasterUnitsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection cleared to null, as when ItemsSource is reset, does not raise the event.
            if (SelectedMaster != null && SelectedIPChanged != null) SelectedIPChanged();
        }
    }

    /// <summary>
    /// One master of a counting network as found on the connection router.
    /// </summary>
    public class MasterUnit
    {
        private CountingNetworkDetails Details;

        public MasterUnit(CountingNetworkDetails details)
        {
            Details = details;
            // The flag is copied once here, so setting it later does not change Details.
            IsToolServerRunning = details.ToolsServerRunning;
        }

        /// <summary>
        /// Joins the tools server IP and port with a colon.
        /// </summary>
        public string CRAddress { get { return Details.ToolsServerIP + ":" + Details.ToolsServerPort; } }
        public string MasterSerialNumber { get { return Details.UnitSummary.MasterSerialNumber; } }
        public bool IsToolServerRunning { get; set; }

        public override string ToString() { return MasterSerialNumber + " (" + CRAddress + ")"; }
    }
}
