/*
 * Implements a templated WPF control that lets a user, or a host program, open and close a device
 * connection in one of three modes: IP, SERIAL or CR. The work is handed to a Connection object,
 * whose events come back here and are forwarded as this control's own events. Most Connection
 * events are first marshalled onto the UI thread through LocalDispatcher. The control finds its
 * named template parts in OnApplyTemplate, and every method that touches those parts depends on
 * that having run first. Button state comes from two sources: GoToConnectionState sets fixed
 * enable patterns per state, while the Evaluate* methods recompute Connect, Disconnect and CR
 * availability from the Connected and IsConnecting flags and the current input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DorlaTia;
using DorlaTia.BlackfinCore;
using VelriBex.ConnectionRouterWCFService;

namespace JaldeRix
{
    /// <summary>
    /// The template must supply every part named in the constants below. OnApplyTemplate
    /// dereferences each FindName result without a null check, so a missing or misnamed part throws
    /// there.
    /// </summary>
    public class ConnectionControl : Control
    {
        #region Constructor/Template Setup
        public ConnectionControl()
        {
            // The router panel control, the worker and the Connection are created here rather than
            // in OnApplyTemplate, because OnApplyTemplate subscribes to events on all three and
            // the dependency property callbacks can reach Connection before any template exists.
            crc = new ConnectionRouterControl();
            CheckConnectionRouter = new BackgroundWorker();

            // ApplyTemplate runs OnApplyTemplate only when the template has not been applied yet.
            // This ensures the named parts, the handlers and LocalDispatcher are in place once the
            // control is loaded.
            this.Loaded += delegate
                {
                    this.ApplyTemplate();
                };

            IsConnecting = false;

            Connection = new Connection();
        }

        /// <summary>
        /// Copies the engine out of the wrapper into Connection. MakeConnection, both Connect
        /// overloads and ContinueConnectionRouterSilent report "No Engine" while Connection.Engine
        /// is null, so this property must be set before any connection is attempted.
        /// </summary>
        private static void BlackfinEngineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ConnectionControl).Connection.Engine = ((BlackfinEngineWrapper)e.NewValue).BlackfinEngine;
        }

        private static void IPTextBoxIsEditableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The property can change before OnApplyTemplate has found the parts.
            // EvaluateConnectionButtons dereferences the text box and radio buttons, so it is
            // skipped until they exist.
            if((d as ConnectionControl).IPAddressTextBox != null)
            {
                (d as ConnectionControl).EvaluateConnectionButtons();
            }
        }

        private static void IPAddressIsValidatedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Same guard as the editable callback. Turning validation off lets
            // EvaluateConnectButton accept any non-empty IP text.
            if ((d as ConnectionControl).IPAddressTextBox != null)
            {
                (d as ConnectionControl).EvaluateConnectionButtons();
            }
        }

        private static void ConnectionControlSupportsSerialChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Re-evaluates so that the serial radio button's IsEnabled follows the new support
            // flag once the template is present.
            if ((d as ConnectionControl).SerialConnectionRadioButton != null)
            {
                (d as ConnectionControl).EvaluateConnectionButtons();
            }
        }

        private static void ConnectionControlSupportsConnectionRouterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Re-evaluates so that the CR radio button's IsEnabled follows the new support flag
            // once the template is present.
            if ((d as ConnectionControl).ConnectionRouterRadioButton != null)
            {
                (d as ConnectionControl).EvaluateConnectionButtons();
            }
        }

        public static readonly DependencyProperty BlackfinEngineWrapperProperty =
            DependencyProperty.Register("BlackfinEngineWrapper", typeof(BlackfinEngineWrapper), typeof(ConnectionControl), new PropertyMetadata(BlackfinEngineChanged));

        /// <summary>
        /// Read only once, in OnApplyTemplate, and it has no change callback. Changing it after the
        /// template is applied does not collapse or show the control.
        /// </summary>
        public static readonly DependencyProperty ConnectionControlIsVisibleProperty =
            DependencyProperty.Register("ConnectionControlIsVisible", typeof(bool), typeof(ConnectionControl), new PropertyMetadata(true));
        
        public static readonly DependencyProperty IPTextBoxIsEditableProperty = DependencyProperty.Register(
            "IPTextBoxIsEditable", typeof(bool), typeof(ConnectionControl), new PropertyMetadata(true, new PropertyChangedCallback(IPTextBoxIsEditableChanged)));

        public static readonly DependencyProperty IPAddressIsValidatedProperty = DependencyProperty.Register(
            "IPAddressIsValidated", typeof(bool), typeof(ConnectionControl), new PropertyMetadata(true, new PropertyChangedCallback(IPAddressIsValidatedChanged)));

        public static readonly DependencyProperty ConnectionControlSupportsSerialProperty = DependencyProperty.Register(
            "ConnectionControlSupportsSerial", typeof(bool), typeof(ConnectionControl), new PropertyMetadata(true, new PropertyChangedCallback(ConnectionControlSupportsSerialChanged)));

        public static readonly DependencyProperty ConnectionControlSupportsConnectionRouterProperty = DependencyProperty.Register(
            "ConnectionControlSupportsConnectionRouter", typeof(bool), typeof(ConnectionControl), new PropertyMetadata(true, new PropertyChangedCallback(ConnectionControlSupportsConnectionRouterChanged)));
        
        /// <summary>
        /// Makes the default style keyed by this type supply the control template, which must
        /// contain the named parts listed in the constants.
        /// </summary>
        static ConnectionControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ConnectionControl), new FrameworkPropertyMetadata(typeof(ConnectionControl)));
        }
        #endregion

        #region Public delegetes
        public delegate void ConnectionCompleteDelegete();
        public event ConnectionCompleteDelegete ConnectionCompleteDelegeteEvent;

        /// <summary>
        /// userInitiated is passed straight through from Connection's DisconnectionComplete event.
        /// </summary>
        public delegate void DisconnectionCompleteDelegete(bool userInitiated);
        public event DisconnectionCompleteDelegete DisconnectionCompleteDelegeteEvent;

        public delegate void ConnectionFailureDelegete();
        public event ConnectionFailureDelegete ConnectionFailureDelegeteEvent;

        /// <summary>
        /// Internal event that forwards Connection's lists of added and removed VirtualBlackfin
        /// objects unchanged.
        /// </summary>
        internal delegate void ConnectionResetDelegete(List<VirtualBlackfin> newVbfs, List<VirtualBlackfin> removedVbfs);
        internal event ConnectionResetDelegete ConnectionResetDelegeteEvent;

        /// <summary>
        /// Raised for both fatal and non-fatal errors. bcp is the BlackfinConnectionPoint received
        /// from Connection, typed here as object.
        /// </summary>
        public delegate void ConnectionErrorDelegete(string Error, bool fatal, object bcp);
        public event ConnectionErrorDelegete ConnectionErrorDelegeteEvent;

        public delegate void ConnectionPausedDelegete();
        public event ConnectionPausedDelegete ConnectionPausedDelegeteEvent;

        public delegate void ConnectionResumedDelegete();
        public event ConnectionResumedDelegete ConnectionResumedDelegeteEvent;

        public delegate void ConnectionStartedDelegete();
        public event ConnectionStartedDelegete ConnectionStartedDelegeteEvent; 
        #endregion

        #region const text
        /// <summary>
        /// Each value must equal an x:Name in the control template, because OnApplyTemplate looks
        /// the parts up by these strings.
        /// </summary>
        const string _RefreshButton = "RefreshButton";
        const string _ConnectButton = "ConnectButton";
        const string _DisconnectButton = "DisconnectButton";
        const string _SerialPortComboBox = "SerialPortComboBox";
        const string _SerialPortWatermark = "SerialPortWatermark";
        const string _IPConnectionRadioButton = "IPConnectionRadioButton";
        const string _SerialConnectionRadioButton = "SerialConnectionRadioButton";
        const string _ConnectionRouterRadioButton = "ConnectionRouterRadioButton";
        const string _IPAddressTextBox = "IPAddressTextBox";
        const string _CRIPAddressTextBox = "CRIPAddressTextBox";
        const string _CRPortTextBox = "CRPortTextBox";
        const string _CRProtocolComboBox = "CRProtocol";
        const string _CRConnectButton = "CRConnectButton";
        const string _ConnectingProgressListBox = "ConnectingProgressListBox";
        const string _ConnectionRouterGrid = "ConnectionRouter";
        const string _ConnectionRouterConnectGrid = "ConnectionRouterConnect";

        #endregion

        #region values that stuff is hooked up to

        /// <summary>
        /// Captured in OnApplyTemplate from the thread applying the template. Connection callbacks
        /// that touch controls post their work through it, so it is null until the template has
        /// been applied.
        /// </summary>
        protected System.Windows.Threading.Dispatcher LocalDispatcher { get; set; }

        //knows how to do all the connecting stuff
        private Connection Connection { get; set; }

        //Shortcut to find the connect button
        private Button ConnectButton { get; set; }
        //Shortcut to find the disconnect button
        private Button DisconnectButton { get; set; }
        //Shortcut to find the connection router panel
        private Grid ConnectionRouter { get; set; }
        //Shortcut to find the extra crap for the CR
        private Grid ConnectionRouterConnect { get; set; }
        //Shortcut to find the ConnectingProgress list box
        private ListBox ConnectingProgress { get; set; }

        //Shortcut to find the serial connection radio button
        private RadioButton SerialConnectionRadioButton { get; set; }
        //Shortcut to find the ip connection radio button
        private RadioButton IPConnectionRadioButton { get; set; }
        //Shortcut to find the connection router radio button
        private RadioButton ConnectionRouterRadioButton { get; set; }

        //Shortcut to find the IP textbox
        private TextBox IPAddressTextBox { get; set; }
        //Shortcut to find the CR textbox
        private TextBox CRIPAddressTextBox { get; set; }
        //Shortcut to find the CR port box
        private TextBox CRPortTextBox { get; set; }
        //Shortcut to find the CR protocol box
        private ComboBox CRProtocolComboBox { get; set; }
        //Shortcut to find the CRConnect button
        private Button CRConnectButton { get; set; }

        //Shortcut to find the serial port box
        private ComboBox SerialPortComboBox { get; set; }
        //Shortcut to find the serial watermark field
        private TextBlock SerialPortWatermark { get; set; }

        //What is the connection mode
        public ConnectionMode ConnectionMode { get; private set; }

        //Remember the connection mode
        public ConnectionMode ConnectedMode { get; private set; }

        //Are we connected?
        private bool Connected { get; set; }
        /// <summary>
        /// These flags mirror the IsEnabled state of the Connect, CR connect and Disconnect
        /// buttons. ConnectionControl_KeyDown reads them to decide what the Return key triggers.
        /// </summary>
        private bool CanConnectKey { get; set; }
        private bool CanConnectConnectionRouterKey { get; set; }
        /// <summary>
        /// Stays true from the start of an attempt until completion, failure or a fatal error.
        /// While it is true, EvaluateConnectionButtons disables the serial and CR radio buttons.
        /// </summary>
        private bool IsConnecting { get; set; }
        private bool CanDisconnectKey { get; set; }


        //IP Address of the (serial tools connection gizmo)
        private string _ipAddress;
        /// <summary>
        /// Holds either a bare host or "host:port". The setter re-evaluates the buttons, so code
        /// that must avoid an intermediate evaluation writes _ipAddress directly.
        /// </summary>
        public string IPAddress
        {
            get { return _ipAddress; }
            private set { _ipAddress = value; EvaluateConnectionButtons(); }
        }

        //Connection Router Address
        private string _crIPAddress;
        /// <summary>
        /// The validity flags are set by the text-changed handlers before this setter runs.
        /// EvaluateCRConnectButton reads those flags, not this value.
        /// </summary>
        public string CRIPAddress
        {
            get { return _crIPAddress; }
            private set { _crIPAddress = value; EvaluateCRConnectButton(); }
        }

        //Connection router protocol
        private string _crProtocol;
        public string CRProtocol
        {
            get { return _crProtocol; }
            private set { _crProtocol = value; }
        }

        //Is this connection control just persistant trying to make the connection in silent mode?
        private bool CRSilent { get; set; }

        //serial number to search for
        private string CRSilentSerial { get; set; }

        //Have we started the tool server?
        private bool CRServerStarted { get; set; }

        //CR port
        private string _crPort;
        /// <summary>
        /// Holds the raw port text. Range checking happens in CRPortTextBox_TextChanged, not here.
        /// </summary>
        public string CRPort
        {
            get { return _crPort; }
            private set { _crPort = value; EvaluateCRConnectButton(); }
        }

        //name of the port we want to talk to
        private string _serialPortName;
        /// <summary>
        /// Set from the combo box selection. An empty value leaves the Connect button disabled in
        /// SERIAL mode.
        /// </summary>
        public string SerialPortName
        {
            get { return _serialPortName; }
            private set { _serialPortName = value; EvaluateConnectionButtons(); }
        }

        /// <summary>
        /// Added as a child of the ConnectionRouter grid in OnApplyTemplate. Its SelectedMaster
        /// drives both CR-mode connection and Connect button availability.
        /// </summary>
        private ConnectionRouterControl crc;
        /// <summary>
        /// Runs ConnectToConnectionRouter off the UI thread for the interactive CR query.
        /// ConnectionRouterSilent calls the same method directly on the calling thread instead.
        /// </summary>
        private BackgroundWorker CheckConnectionRouter;

        //What was the previous connection mode
        private ConnectionMode PreviousConnectionMode { get; set; }

        //Previous connection ip address
        private string PreviousIPAddress { get; set; }

        //Previous connection port
        private int PreviousIPPort { get; set; }

        //Previous serial Port
        private System.IO.Ports.SerialPort PreviousSerialPort { get; set; }
        #endregion

        #region Connection Control Properties
        public BlackfinEngineWrapper BlackfinEngineWrapper
        {
            get { return (BlackfinEngineWrapper)GetValue(BlackfinEngineWrapperProperty); }
            set { SetValue(BlackfinEngineWrapperProperty, value); }
        }

        public bool ConnectionControlIsVisible
        {
            get { return (bool)GetValue(ConnectionControlIsVisibleProperty); }
            set { SetValue(ConnectionControlIsVisibleProperty, value); }
        }

        public bool IPTextBoxIsEditable
        {
            get { return (bool)GetValue(IPTextBoxIsEditableProperty); }
            set { SetValue(IPTextBoxIsEditableProperty, value); }
        }

        public bool IPAddressIsValidated
        {
            get { return (bool)GetValue(IPAddressIsValidatedProperty); }
            set { SetValue(IPAddressIsValidatedProperty, value); }
        }

        public bool ConnectionControlSupportsSerial
        {
            get { return (bool)GetValue(ConnectionControlSupportsSerialProperty); }
            set { SetValue(ConnectionControlSupportsSerialProperty, value); }
        }

        public bool ConnectionControlSupportsConnectionRouter
        {
            get { return (bool)GetValue(ConnectionControlSupportsConnectionRouterProperty); }
            set { SetValue(ConnectionControlSupportsConnectionRouterProperty, value); }
        }
        #endregion

        #region Template Logic
        /// <summary>
        /// Order matters here. Connection events are wired first, then the parts are found, then
        /// part handlers are attached. Only after that are the mode and dispatcher set and the
        /// buttons evaluated, because EvaluateConnectionButtons needs every part to be non-null.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Connection.ConnectionComplete += new Connection.ConnectionCompleteEvent(Connection_ConnectionComplete);
            Connection.DisconnectionComplete += new Connection.DisconnectionCompleteEvent(Connection_DisconnectionComplete);
            Connection.ConnectionError += new Connection.ConnectionErrorEvent(Connection_ConnectionError);
            Connection.ConnectionFailure += new Connection.ConnectionFailureEvent(Connection_ConnectionFailure);
            Connection.ConnectionReset += new Connection.ConnectionResetEvent(Connection_ConnectionReset);
            Connection.ConnectionPaused += new Connection.ConnectionPausedEvent(Connection_ConnectionPaused);
            Connection.ConnectionResumed += new Connection.ConnectionResumedEvent(Connection_ConnectionResumed);
            Connection.ConnectionRouterConnectionComplete += new Connection.ConnectionRouterConnectionCompleteEvent(Connection_ConnectionRouterConnectionComplete);
            Connection.ConnectionRouterToolsServerComplete += new Connection.ConnectionRouterToolsServerEvent(Connection_ConnectionRouterToolsServerComplete);

            crc.SelectedIPChanged += new ConnectionRouterControl.SelectedIPChangedDelegate(crc_SelectedIPChanged);
            
            CheckConnectionRouter.DoWork += delegate(object a, DoWorkEventArgs b)
                {
                    Connection.ConnectToConnectionRouter(b.Argument as string);
                };

            SerialPortComboBox = Template.FindName(_SerialPortComboBox, this) as ComboBox;
            // The port list is read once, here. A port that appears later is not offered until the
            // template is applied again.
            SerialPortComboBox.ItemsSource = System.IO.Ports.SerialPort.GetPortNames();
            SerialPortComboBox.SelectionChanged += new SelectionChangedEventHandler(SerialPortComboBox_SelectionChanged);
            SerialPortWatermark = Template.FindName(_SerialPortWatermark, this) as TextBlock;

            IPAddressTextBox = Template.FindName(_IPAddressTextBox, this) as TextBox;
            CRIPAddressTextBox = Template.FindName(_CRIPAddressTextBox, this) as TextBox;
            CRPortTextBox = Template.FindName(_CRPortTextBox, this) as TextBox;
            CRProtocolComboBox = Template.FindName(_CRProtocolComboBox, this) as ComboBox;

            ConnectButton = Template.FindName(_ConnectButton, this) as Button;
            DisconnectButton = Template.FindName(_DisconnectButton, this) as Button;
            CRConnectButton = Template.FindName(_CRConnectButton, this) as Button;

            SerialConnectionRadioButton = this.Template.FindName(_SerialConnectionRadioButton, this) as RadioButton;
            IPConnectionRadioButton = this.Template.FindName(_IPConnectionRadioButton, this) as RadioButton;
            ConnectionRouterRadioButton = this.Template.FindName(_ConnectionRouterRadioButton, this) as RadioButton;

            ConnectionRouter = this.Template.FindName(_ConnectionRouterGrid, this) as Grid;
            ConnectionRouterConnect = this.Template.FindName(_ConnectionRouterConnectGrid, this) as Grid;
            ConnectingProgress = this.Template.FindName(_ConnectingProgressListBox, this) as ListBox;

            // The router control is hosted inside the template grid. It is reset and hidden until
            // a CR query has run.
            ConnectionRouter.Children.Add(crc);
            crc.InitialState();

            ConnectionRouter.Visibility = Visibility.Collapsed;

            IPAddressTextBox.TextChanged += new TextChangedEventHandler(IPAddressTextBox_TextChanged);
            CRIPAddressTextBox.TextChanged += new TextChangedEventHandler(CRAddressTextBox_TextChanged);
            CRIPAddressTextBox.GotFocus += new RoutedEventHandler(CRAddress_GotFocus);
            CRIPAddressTextBox.LostFocus += new RoutedEventHandler(CRAddress_LostFocus);

            CRPortTextBox.TextChanged += new TextChangedEventHandler(CRPortTextBox_TextChanged);
            CRPortTextBox.GotFocus += new RoutedEventHandler(CRAddress_GotFocus);
            CRPortTextBox.LostFocus += new RoutedEventHandler(CRAddress_LostFocus);

            CRProtocolComboBox.SelectionChanged += new SelectionChangedEventHandler(CRProtocolComboBox_SelectionChanged);
            CRProtocolComboBox.GotFocus += new RoutedEventHandler(CRAddress_GotFocus);
            CRProtocolComboBox.LostFocus += new RoutedEventHandler(CRAddress_LostFocus);

            ConnectButton.Click += new RoutedEventHandler(ConnectButton_Click);
            DisconnectButton.Click += new RoutedEventHandler(DisconnectButton_Click);
            CRConnectButton.Click += new RoutedEventHandler(CRConnectButton_Click);
            
            this.KeyDown += new KeyEventHandler(ConnectionControl_KeyDown);

            SerialConnectionRadioButton.Checked += new RoutedEventHandler(SerialConnectionRadioButton_Checked);
            IPConnectionRadioButton.Checked += new RoutedEventHandler(IPConnectionRadioButton_Checked);
            ConnectionRouterRadioButton.Checked += new RoutedEventHandler(ConnectionRouterRadioButton_Checked);
            // GoToConnectionState checks the IP radio button. Because the Checked handlers are
            // already attached, this also runs IPConnectionRadioButton_Checked.
            ConnectionMode = global::JaldeRix.ConnectionMode.IP;
            GoToConnectionState(global::JaldeRix.ConnectionMode.IP);

            LocalDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            // The visibility flag is applied once here, by collapsing the whole control.
            if (!ConnectionControlIsVisible)
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
            }

            EvaluateConnectionButtons();
        }
        #endregion

        #region Editor Logic
        /// <summary>
        /// Any protocol change turns the button label back from "Refresh" to "Go", signalling that
        /// a new query is needed.
        /// </summary>
        private void CRProtocolComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CRConnectButton.Content = "Go";
        }

        /// <summary>
        /// Shared by the CR address box, port box and protocol combo. It is true while any of them
        /// has focus, so Return in those fields runs the CR query instead of Connect.
        /// </summary>
        private bool CRAddressHasFocus;

        private void CRAddress_LostFocus(object sender, RoutedEventArgs e)
        {
            CRAddressHasFocus = false;
        }

        private void CRAddress_GotFocus(object sender, RoutedEventArgs e)
        {
            CRAddressHasFocus = true;
        }

        /// <summary>
        /// Chooses the "Hidden" visual state without transitions when the sending box holds text,
        /// and "Normal" with transitions when it is empty.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox t = (TextBox)sender;
            if (t.Text.Length > 0)
            {
                VisualStateManager.GoToState(t, "Hidden", false);
            }
            else
            {
                VisualStateManager.GoToState(t, "Normal", true);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Get a list of current connections
        /// </summary>
        /// <returns></returns>
        public List<ConnectionInfo> GetCurrentConnections()
        {
            return Connection.GetCurrentConnections();
        }
        #endregion

        #region Connection Control Logic
        /// <summary>
        /// Return picks one action in priority order: CR query when it is allowed and a CR field
        /// has focus, then Connect, then Disconnect. Null sender and args are passed because the
        /// click handlers do not read them.
        /// </summary>
        void ConnectionControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (CanConnectConnectionRouterKey && CRAddressHasFocus)
                {
                    CRConnectButton_Click(null, null);
                }
                else if (CanConnectKey)
                {
                    ConnectButton_Click(null, null);
                }
                else if (CanDisconnectKey)
                {
                    DisconnectButton_Click(null, null);
                }
            }
        }

        /// <summary>
        /// We have finished determining the status of the connection router, 
        /// we can choose to continue doing either the initial connect or a
        /// silent connection to a counter we know about.
        /// </summary>
        /// <param name="crs"></param>
        void Connection_ConnectionRouterConnectionComplete(ConnectionRouterState crs)
        {
            // Posted to the UI thread because both branches touch controls. In silent mode the
            // router state decides whether the search for the known serial goes on. In interactive
            // mode the unit list is filled from Connection.CRObjects for the user to pick from.
            LocalDispatcher.BeginInvoke(
                new Action(
                    delegate
                    {
                        if (CRSilent)
                        {
                            //is the CR in a normal state?
                            if (crs == ConnectionRouterState.OK)
                            {
                                //continue trying to connect
                                ContinueConnectionRouterSilent();
                            }
                            else
                            {
                                //oh, noes
                                Connection_ConnectionFailure("Connection failed");
                            }
                        }
                        else
                        {
                            GoToConnectionState(ConnectionState.CRFINISHEDCONNECTING);
                            crc.ConnectionRouterFinished(crs);
                            crc.DataContext = this.Connection.CRObjects;
                            crc.RefreshMasterUnits();
                        }
                    }
                ));
        }

        /// <summary>
        /// Make the connection now that we are silently trying to connect to a counter we know about
        /// </summary>
        private void ContinueConnectionRouterSilent()
        {
            // Searches every router object's masters for the serial given to
            // ConnectionRouterSilent and stops at the first match.
            CountingNetworkDetails cnd = null;

            foreach (ConnectionRouterObject cro in this.Connection.CRObjects)
            {
                var masters = cro.Masters;
                cnd = masters.Where(m => m.UnitSummary.MasterSerialNumber == CRSilentSerial).FirstOrDefault();
                if (cnd != null) break;
            }

            if (cnd == null)
            {
                //couldn't find a match, give up
                Connection_ConnectionFailure("No matching serial number");
                return;
            }

            //is the tool server started?
            if (!cnd.ToolsServerRunning)
            {
                if (!CRServerStarted)
                {
                    //no, start it and come back here once it is running
                    this.Connection.StartToolsServer(cnd.UnitSummary.MasterSerialNumber);
                    return;
                }
                CRServerStarted = false;
                //already tried starting it, go on anyway
            }

            //make the connection
            if (this.Connection.Engine != null)
            {
                Connected = true;
                // Stored as "ip:port" so that DisconnectButton_Click can match the connection by
                // host.
                IPAddress = cnd.ToolsServerIP + ":" + cnd.ToolsServerPort;
                ConnectedMode = global::JaldeRix.ConnectionMode.CR;
                this.Connection.Connect(cnd.ToolsServerIP, cnd.ToolsServerPort);
                return;
            }

            //oh, noes
            Connection_ConnectionFailure("No Engine");
        }

        /// <summary>
        /// The router control raises this when the user picks a unit. It enables Connect only while
        /// not connected; it never disables it.
        /// </summary>
        void crc_SelectedIPChanged()
        {
            if (!this.Connected) CanConnect(true);
        }

        /// <summary>
        /// Tool server has started, connect now
        /// </summary>
        /// <param name="Success"></param>
        void Connection_ConnectionRouterToolsServerComplete(bool Success)
        {
            // In silent mode the flag marks the one allowed start attempt before re-entering the
            // silent search. In interactive mode the selected master's address is written to the
            // field directly, and ContinueConnecting then evaluates the buttons.
            if (Success)
            {
                //if were connecting silently, we do things slightly different
                if (CRSilent)
                {
                    CRServerStarted = true;
                    ContinueConnectionRouterSilent();
                }
                else
                {
                    _ipAddress = crc.SelectedMaster.CRAddress;
                    crc.SelectedMaster.IsToolServerRunning = true;
                    ContinueConnecting();
                }
            }
            else
            {
                // The failure handler posts its work through the dispatcher, so the message and
                // NOTCONNECTING state set just after it run first. The posted handler then adds
                // the failure text and moves to DISCONNECT.
                Connection_ConnectionFailure("Failed to start tool server");
                UpdateConnectingProgress("Connection failed.", false);
                GoToConnectionState(ConnectionState.NOTCONNECTING);
            }
        }

        private void CRConnectButton_Click(object sender, RoutedEventArgs e)
        {
            // BackgroundWorker.RunWorkerAsync throws while a run is in progress, so a second click
            // or Return during a query is ignored.
            if (CheckConnectionRouter.IsBusy) return;

            CRSilent = false;
            // Clears any earlier unit choice so that Connect stays disabled until the new query
            // result is picked from.
            crc.SelectedMaster = null;

            ConnectionRouter.Visibility = Visibility.Visible;
            crc.ConnectionRouterStarted();
            //search for units on the CR
            GoToConnectionState(ConnectionState.CONNECTING);

            string proto = (CRProtocolComboBox.SelectedItem as ComboBoxItem).Content.ToString();
            _crProtocol = proto;

            CheckConnectionRouter.RunWorkerAsync(proto + "://" + CRIPAddress + ":" + CRPort);

            CRConnectButton.Content = "Refresh";
        }

        /// <summary>
        /// In CR mode, a master whose tools server is not running causes a server start and an
        /// early return. The attempt then resumes in
        /// Connection_ConnectionRouterToolsServerComplete. SERIAL mode relies on SerialPortName
        /// already set by the combo box selection.
        /// </summary>
        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            GoToConnectionState(ConnectionState.CONNECTING);

            if (ConnectionMode == ConnectionMode.CR)
            {
                if (crc.SelectedMaster == null)
                {
                    UpdateConnectingProgress("No master selected.", false);
                    GoToConnectionState(ConnectionState.NOTCONNECTING);
                    return;
                }
                if (!crc.SelectedMaster.IsToolServerRunning)
                {
                    this.Connection.StartToolsServer(crc.SelectedMaster.MasterSerialNumber);
                    return;
                }
                else
                {
                    _ipAddress = crc.SelectedMaster.CRAddress;
                }
            }
            else if (ConnectionMode == ConnectionMode.IP)
            {
                _ipAddress = IPAddressTextBox.Text;
            }

            ContinueConnecting();
        }

        /// <summary>
        /// Connect now
        /// </summary>
        private void ContinueConnecting()
        {
            // Both flags are set before MakeConnection so that EvaluateConnectionButtons disables
            // Connect, because Connected is true, and the radio buttons, because IsConnecting is
            // true.
            IsConnecting = true;
            Connected = true;
            MakeConnection();
            EvaluateConnectionButtons();
        }

        private void DisconnectButton_Click(object sender, RoutedEventArgs e)
        {
            BlackfinConnectionPoint bcp;
            // The ports are stripped from both sides before comparing. For example, a stored
            // IPAddress "h:4505" matches a connection listed as "h:4600" because only "h" is
            // compared. The first matching connection is used.
            if (ConnectedMode == ConnectionMode.IP || ConnectedMode == ConnectionMode.CR)
            {
                //Find BlackfinConnectionPoint using IP address, ignoring the ports
                bcp = GetCurrentConnections().FirstOrDefault(b => (b.IPAddress.Contains(":") ? b.IPAddress.Substring(0, b.IPAddress.IndexOf(':')) : b.IPAddress).Equals(IPAddress.Contains(":") ? IPAddress.Substring(0, IPAddress.IndexOf(':')) : IPAddress))?.ConnectionPoint;
            }
            else
            {
                //Find BlackfinConnectionPoint using serial port
                bcp = GetCurrentConnections().FirstOrDefault(b => b.SerialPortName == SerialPortName)?.ConnectionPoint;
            }
            // bcp is null when no current connection matched. It is passed on unchanged.
            Connection.Disconnect(bcp, true);

            UpdateConnectingProgress("Disconnected.", true);
            GoToConnectionState(ConnectionState.DISCONNECT);
            Connected = false;
            EvaluateConnectionButtons();
        }

        /// <summary>
        /// Disconnect event has occured
        /// </summary>
        /// <param name="userInitated">Did the user disconnect, or did something wrong happen</param>
        private void Connection_DisconnectionComplete(bool userInitated)
        {
            if (DisconnectionCompleteDelegeteEvent != null)
            {
                DisconnectionCompleteDelegeteEvent(userInitated);
            }
        }

        private void SerialConnectionRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The selection is cleared so the user must pick a port again. The SerialPortName
            // setter then re-evaluates the buttons with an empty name, which leaves Connect
            // disabled.
            ConnectionMode = global::JaldeRix.ConnectionMode.SERIAL;
            SerialPortComboBox.SelectedIndex = -1;
            SerialPortName = string.Empty;
            GoToConnectionState(global::JaldeRix.ConnectionMode.SERIAL);
            EvaluateConnectionButtons();
        }

        private void IPConnectionRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            ConnectionMode = global::JaldeRix.ConnectionMode.IP;
            GoToConnectionState(global::JaldeRix.ConnectionMode.IP);
            EvaluateConnectionButtons();
        }

        private void ConnectionRouterRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The CR connect button is evaluated from the flags set by the CR text handlers.
            // Connect stays disabled until a master is selected.
            ConnectionMode = global::JaldeRix.ConnectionMode.CR;
            GoToConnectionState(global::JaldeRix.ConnectionMode.CR);
            EvaluateCRConnectButton();
            EvaluateConnectionButtons();

        }
        #endregion

        #region Editor Validators Logic
        /// <summary>
        /// Enabled only when both the CR address and the CR port last passed validation. The
        /// Return-key flag follows the button.
        /// </summary>
        private void EvaluateCRConnectButton()
        {
            if (CRIPAddressValid && CRPortAddressValid)
            {
                CRConnectButton.IsEnabled = true;
                CanConnectConnectionRouterKey = true;
            }
            else
            {
                CRConnectButton.IsEnabled = false;
                CanConnectConnectionRouterKey = false;
            }
        }

        /// <summary>
        /// Recomputes Connect and Disconnect, and disables the serial and CR radio buttons while
        /// connecting or when they are unsupported. The IP radio button is not changed here.
        /// </summary>
        private void EvaluateConnectionButtons()
        {
            EvaluateConnectButton();
            EvaluateDisconnectButton();

            SerialConnectionRadioButton.IsEnabled = ConnectionControlSupportsSerial && !IsConnecting;
            ConnectionRouterRadioButton.IsEnabled = ConnectionControlSupportsConnectionRouter && !IsConnecting;

            IPAddressTextBox.IsReadOnly = !IPTextBoxIsEditable;
        }

        /// <summary>
        /// Connect is allowed only when not connected. In IP mode with validation on, for example,
        /// "h:abc" fails the port parse and "a:b:c" splits into three parts and is rejected.
        /// "h:99999" passes the parse and then only the address is checked. A text without a colon
        /// uses address = text.
        /// </summary>
        private void EvaluateConnectButton()
        {
            if (!Connected) //if we're connected, just fuggetaboutit
            {

                if (ConnectionMode == global::JaldeRix.ConnectionMode.IP && !string.IsNullOrEmpty(IPAddressTextBox.Text))
                {
                    //check IP address
                    if(IPAddressIsValidated)
                    {
                        string address = IPAddress;
                        // The default port value only acts as the TryParse output. No range check
                        // is applied here.
                        int port = 4505;
                        string[] spl = IPAddress.Split(':');
                        if(spl.Length == 2)
                        {
                            address = spl[0];
                            if(!int.TryParse(spl[1], out port))
                            {
                                CanConnect(false);
                                return;
                            }
                        }
                        else if(spl.Length == 1)
                        {
                            address = spl[0];
                        }
                        else
                        {
                            CanConnect(false);
                            return;
                        }

                        // The pattern accepts exactly four dot-separated decimal numbers from 0 to
                        // 255 with no leading zeros. A part such as 256 or 01 makes it fail, and
                        // so does any host name.
                        if(System.Text.RegularExpressions.Regex.IsMatch(address, @"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$"))
                        {
                            CanConnect(true);
                        }
                        else
                        {
                            CanConnect(false);
                        }
                    }
                    else
                    {
                        CanConnect(true);
                    }

                    
                }
                else if (ConnectionMode == global::JaldeRix.ConnectionMode.SERIAL && !string.IsNullOrEmpty(SerialPortName))
                {
                    CanConnect(true);
                }
                else if (ConnectionMode == global::JaldeRix.ConnectionMode.CR && crc.SelectedMaster != null)
                {
                    CanConnect(true);
                }
                else
                {
                    CanConnect(false);
                }
            }
            else
            {
                CanConnect(false);
            }
        }

        private void CanConnect(bool state)
        {
            if (state)
            {
                ConnectButton.IsEnabled = true;
                CanConnectKey = true;
            }
            else
            {
                ConnectButton.IsEnabled = false;
                CanConnectKey = false;
            }
        }

        private void EvaluateDisconnectButton()
        {
            // While connected and not connecting, Disconnect is enabled and the CR query is
            // blocked. Otherwise Disconnect ends up disabled.
            if (Connected && !IsConnecting)
            {
                CanDisconnect(true);

                CRConnectButton.IsEnabled = false;
                CanConnectConnectionRouterKey = false;
            }
            else
            {
                CanDisconnect(true);
                CanDisconnect(false); 
            }
        }

        private void CanDisconnect(bool state)
        {
            if (state)
            {
                DisconnectButton.IsEnabled = true;
                CanDisconnectKey = true;
            }
            else
            {
                DisconnectButton.IsEnabled = false;
                CanDisconnectKey = false;
            }
        }

        /// <summary>
        /// The watermark shows whenever nothing is selected. A cleared selection (index -1) leaves
        /// SerialPortName unchanged, so resetting code clears it separately where needed.
        /// </summary>
        private void SerialPortComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = sender as ComboBox;

            SerialPortWatermark.Visibility = cb.SelectedItem == null ? Visibility.Visible : Visibility.Collapsed;

            if (cb.SelectedIndex != -1)
            {
                SerialPortName = (string)e.AddedItems[0];
            }
        }

        private void IPAddressTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = (TextBox)sender;

            IPAddress = t.Text;
        }

        bool CRIPAddressValid = false;
        bool CRPortAddressValid = false;
        /// <summary>
        /// Sets CRIPAddressValid before assigning CRIPAddress, because that setter calls
        /// EvaluateCRConnectButton, which reads the flag. For example, "1.2.3" fails the IPv4
        /// pattern and also the host-name pattern, since each label must start with a letter.
        /// "a-b.c" passes as a host name, while "-a" and "a." fail.
        /// </summary>
        private void CRAddressTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = (TextBox)sender;

            // V2.1 has localhost as an opiton, let it through!
            // V2.0 doesn't like it
            if (t.Text != "localhost")
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(t.Text, @"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$"))
                {
                    CRIPAddressValid = true;
                }
                else if (System.Text.RegularExpressions.Regex.IsMatch(t.Text, @"^(([a-zA-Z]|[a-zA-Z][a-zA-Z0-9\-]*[a-zA-Z0-9])\.)*([A-Za-z]|[A-Za-z][A-Za-z0-9\-]*[A-Za-z0-9])$")) //host name
                {
                    CRIPAddressValid = true;
                }
                else //bogus IP address
                {
                    CRIPAddressValid = false;
                }
            }else{
                CRIPAddressValid = true;
            }
            CRIPAddress = t.Text;
            CRConnectButton.Content = "Go";
        }

        /// <summary>
        /// The regex allows one to five digits, and the range check then allows 1 to 65535. For
        /// example, "0" and "70000" are rejected, and "123456" fails the regex. As with the
        /// address, the flag is set before the setter calls EvaluateCRConnectButton.
        /// </summary>
        private void CRPortTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = (TextBox)sender;

            //is it within a TCP/UCP port range?
            if (System.Text.RegularExpressions.Regex.IsMatch(t.Text, @"^\d{1,5}$"))
            {
                int port = Convert.ToInt32(t.Text);
                if (port >= 1 && port <= 65535)
                {
                    CRPortAddressValid = true;
                }
                else
                {
                    CRPortAddressValid = false;
                }
            }
            else //bogus number
            {
                CRPortAddressValid = false;
            }

            CRPort = t.Text;
            CRConnectButton.Content = "Go";
        }
        #endregion

        #region Connection Logic
        /// <summary>
        /// Inserts at index 0, so the newest message appears at the top. clear starts a fresh list
        /// for a new attempt.
        /// </summary>
        private void UpdateConnectingProgress(string text, bool clear)
        {
            if (clear)
            {
                ConnectingProgress.Items.Clear();
            }

            ConnectingProgress.Items.Insert(0, text);
        }

        /// <summary>
        /// Connect paths funnel through here after the flags are set. ConnectedMode records the
        /// mode used, which DisconnectButton_Click later reads. Any exception, such as
        /// Convert.ToInt32 on "h:abc", is turned into a connection failure.
        /// </summary>
        private void MakeConnection()
        {
            if (Connection.Engine != null)
            {
                UpdateConnectingProgress("Connecting...", true);
                try
                {
                    PreviousConnectionMode = ConnectionMode;
                    ConnectedMode = ConnectionMode;
                    if (ConnectionMode == global::JaldeRix.ConnectionMode.IP || ConnectionMode == global::JaldeRix.ConnectionMode.CR)
                    {
                        int port = 4505;
                        string ip = IPAddress;
                        // Splits at the first colon. For example, "h:4600" gives ip "h" and port
                        // 4600, while "h" keeps the default port 4505.
                        if (IPAddress.IndexOf(':') >= 0)
                        {
                            int pi = IPAddress.IndexOf(':');
                            port = Convert.ToInt32(IPAddress.Substring(pi + 1));
                            ip = IPAddress.Substring(0, pi);
                        }
                        else
                        {
                            // The default port is appended to the stored address so that later
                            // code sees an explicit port. This goes through the setter, which
                            // re-evaluates the buttons; Connected is already true, so Connect
                            // stays disabled.
                            IPAddress = IPAddress + ":4505";
                        }

                        if (ConnectionMode == global::JaldeRix.ConnectionMode.IP)
                        {
                            // The previous address is kept only for IP mode, so ResetControl(true)
                            // can restore the IP text box but not a CR address.
                            PreviousIPPort = port;
                            PreviousIPAddress = ip;
                        }

                        Connection.Connect(ip, port);

                        if (ConnectionStartedDelegeteEvent != null)
                        {
                            ConnectionStartedDelegeteEvent();
                        }
                    }
                    else if (ConnectionMode == global::JaldeRix.ConnectionMode.SERIAL)
                    {
                        // The port object is created with a fixed baud rate of 115200 and is kept
                        // for ResetControl(true) in serial mode.
                        System.IO.Ports.SerialPort port = new System.IO.Ports.SerialPort(SerialPortName);
                        port.BaudRate = 115200;
                        PreviousSerialPort = port;
                        Connection.Connect(port);
                        if (ConnectionStartedDelegeteEvent != null)
                        {
                            ConnectionStartedDelegeteEvent();
                        }
                    }
                }
                catch (Exception)
                {
                    Connection_ConnectionFailure("Connection Failed");
                }
            }
            else
            {
                Connection_ConnectionFailure("No Engine");
            }
        }

        void Connection_ConnectionComplete()
        {
            // The buttons are evaluated before the CONNECTED state is applied, so the state's
            // fixed pattern wins: Disconnect on, everything else off.
            LocalDispatcher.BeginInvoke(
                new Action(
                    delegate
                    {
                        IsConnecting = false;
                        UpdateConnectingProgress("Connected!", false);
                        EvaluateConnectionButtons();
                        GoToConnectionState(ConnectionState.CONNECTED);

                        if (ConnectionCompleteDelegeteEvent != null)
                        {
                            ConnectionCompleteDelegeteEvent();
                        }
                    }
                ));
        }

        void Connection_ConnectionReset(List<VirtualBlackfin> newVbfs, List<VirtualBlackfin> removedVbfs)
        {
            if (ConnectionResetDelegeteEvent != null)
            {
                ConnectionResetDelegeteEvent(newVbfs, removedVbfs);
            }
        }

        /// <summary>
        /// Posted to the UI thread because it may be raised from Connection's side. It tears down
        /// any partial connection with a null connection point, then clears both flags before the
        /// buttons are recomputed.
        /// </summary>
        void Connection_ConnectionFailure(string text)
        {
            LocalDispatcher.BeginInvoke(
                new Action(
                    delegate
                    {
                        IsConnecting = false;

                        UpdateConnectingProgress(text, false);
                        Connection.Disconnect(null, false);
                        Connected = false;
                        GoToConnectionState(ConnectionState.DISCONNECT);
                        EvaluateConnectionButtons();

                        if (ConnectionFailureDelegeteEvent != null)
                        {
                            ConnectionFailureDelegeteEvent();
                        }
                    }
                ));
        }

        void Connection_ConnectionError(string Error, bool fatal, BlackfinConnectionPoint bcp)
        {
            LocalDispatcher.BeginInvoke(
                new Action(
                    delegate
                    {
                        // Only fatal errors reset the control. The router panel is hidden and the
                        // router control reset, and Connect is forced off in CR mode because no
                        // master is selected any more. Non-fatal errors are only forwarded.
                        if (fatal)
                        {
                            IsConnecting = false;

                            UpdateConnectingProgress(Error, false);
                            Connected = false;
                            GoToConnectionState(ConnectionState.DISCONNECT);

                            if (crc != null)
                            {
                                ConnectionRouter.Visibility = Visibility.Collapsed;
                                crc.SelectedMaster = null;
                                crc.InitialState();
                                if (ConnectionMode == global::JaldeRix.ConnectionMode.CR)
                                {
                                    ConnectButton.IsEnabled = false;
                                }
                            }

                            Connection.Disconnect(bcp, false);
                            Connected = false;
                            EvaluateConnectionButtons();
                        }
                        if (ConnectionErrorDelegeteEvent != null)
                        {
                            ConnectionErrorDelegeteEvent(Error, fatal, bcp);
                        }
                    }
                ));
        }

        void Connection_ConnectionPaused()
        {
            if (ConnectionPausedDelegeteEvent != null)
            {
                ConnectionPausedDelegeteEvent();
            }
        }

        void Connection_ConnectionResumed()
        {
            if (ConnectionResumedDelegeteEvent != null)
            {
                ConnectionResumedDelegeteEvent();
            }
        }

        /// <summary>
        /// Make the connection from outside the control
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="Port"></param>
        public void Connect(string ipAddress, int Port)
        {
            PreviousConnectionMode = global::JaldeRix.ConnectionMode.IP;
            PreviousIPAddress = ipAddress;
            PreviousIPPort = Port;
            ConnectionMode = global::JaldeRix.ConnectionMode.IP;
            ConnectedMode = global::JaldeRix.ConnectionMode.IP;
            GoToConnectionState(global::JaldeRix.ConnectionMode.IP);
            IPAddress = ipAddress + ":" + Port.ToString();
            // Setting the text raises TextChanged, which assigns IPAddress from the box contents.
            IPAddressTextBox.Text = ipAddress;
            Connected = true;
            GoToConnectionState(ConnectionState.CONNECTING);

            if (Connection.Engine != null)
            {
                IsConnecting = true;
                UpdateConnectingProgress("Connecting...", true);
                Connection.Connect(ipAddress, Port);

                if (ConnectionStartedDelegeteEvent != null)
                {
                    ConnectionStartedDelegeteEvent();
                }
            }
            else
            {
                Connection_ConnectionFailure("No Engine");
            }

        }

        /// <summary>
        /// Make the connection from outside the connection control
        /// </summary>
        /// <param name="SerialPort"></param>
        public void Connect(System.IO.Ports.SerialPort SerialPort)
        {
            PreviousConnectionMode = global::JaldeRix.ConnectionMode.SERIAL;
            PreviousSerialPort = SerialPort;
            ConnectionMode = global::JaldeRix.ConnectionMode.SERIAL;
            ConnectedMode = global::JaldeRix.ConnectionMode.SERIAL;
            GoToConnectionState(global::JaldeRix.ConnectionMode.SERIAL);
            int si = -1;
            foreach (string s in SerialPortComboBox.Items)
            {

                if (s == SerialPort.PortName)
                {
                    si = SerialPortComboBox.Items.IndexOf(s);
                    break;
                }
            }

            SerialPortComboBox.SelectedIndex = si;
            Connected = true;
            GoToConnectionState(ConnectionState.CONNECTING);
            if (Connection.Engine != null)
            {
                IsConnecting = true;
                UpdateConnectingProgress("Connecting...", true);
                Connection.Connect(SerialPort);
                if (ConnectionStartedDelegeteEvent != null)
                {
                    ConnectionStartedDelegeteEvent();
                }
            }
            else
            {
                Connection_ConnectionFailure("No Engine");
            }
        }

        /// <summary>
        /// Starts an unattended CR connection to the unit with the given serial. Setting the two
        /// text boxes runs their validators. The router query runs synchronously on the calling
        /// thread, and its completion continues in Connection_ConnectionRouterConnectionComplete
        /// down the silent branch.
        /// </summary>
        public void ConnectionRouterSilent(string protocol, string address, string port, string counterSerial)
        {
            CRSilent = true;
            CRSilentSerial = counterSerial;
            CRServerStarted = false;

            ConnectionMode = global::JaldeRix.ConnectionMode.CR;
            CRProtocol = protocol;
            CRIPAddressTextBox.Text = address;
            CRPortTextBox.Text = port;
            GoToConnectionState(global::JaldeRix.ConnectionMode.CR);
            CRProtocolComboBox.SelectedValue = protocol;
            GoToConnectionState(ConnectionState.CONNECTING);
            IsConnecting = true;
            UpdateConnectingProgress("Connecting...", true);

            if (ConnectionStartedDelegeteEvent != null)
            {
                ConnectionStartedDelegeteEvent();
            }

            Connection.ConnectToConnectionRouter(protocol + "://" + address + ":" + port);
        }

        /// <summary>
        /// Disconnect from outside the control
        /// </summary>
        /// <param name="bcp"></param>
        public void Disconnect(object bcp)
        {
            Connection.Disconnect((BlackfinConnectionPoint)bcp, false);

            ResetControl(false);

            GoToConnectionState(ConnectionState.DISCONNECT);
        }

        /// <summary>
        /// reset the control back to its inital state
        /// </summary>
        /// <param name="usePrevious">Should the control revert to the previous mode info?</param>
        public void ResetControl(bool usePrevious)
        {
            Connected = false;
            GoToConnectionState(global::JaldeRix.ConnectionMode.IP);
            IPAddressTextBox.Text = string.Empty;
            SerialPortComboBox.SelectedIndex = -1;
            SerialPortWatermark.Visibility = Visibility.Collapsed;

            switch (PreviousConnectionMode)
            {
                case global::JaldeRix.ConnectionMode.IP:
                    if (usePrevious)
                    {
                        // The field is written directly to avoid re-evaluating the buttons
                        // mid-reset. The single EvaluateConnectionButtons call at the end covers
                        // it.
                        _ipAddress = PreviousIPAddress + ":" + PreviousIPPort;
                        IPAddressTextBox.Text = PreviousIPAddress;
                    }
                    else
                    {
                        _ipAddress = string.Empty;
                    }
                    break;
                case global::JaldeRix.ConnectionMode.SERIAL:
                    if (usePrevious)
                    {
                        GoToConnectionState(global::JaldeRix.ConnectionMode.SERIAL);
                        int si = -1;
                        foreach (string s in SerialPortComboBox.Items)
                        {

                            // Uses the port object saved by MakeConnection or by
                            // Connect(SerialPort) to reselect it by name. A name no longer listed
                            // gives index -1.
                            if (s == PreviousSerialPort.PortName)
                            {
                                si = SerialPortComboBox.Items.IndexOf(s);
                                break;
                            }
                        }

                        SerialPortComboBox.SelectedIndex = si;
                    }
                    else
                    {
                        _serialPortName = string.Empty;
                    }
                    break;
                case global::JaldeRix.ConnectionMode.CR:
                    if (usePrevious)
                    {
                        GoToConnectionState(global::JaldeRix.ConnectionMode.CR);
                    }
                    else
                    {
                        _ipAddress = string.Empty;
                        _crIPAddress = string.Empty;
                        _crPort = string.Empty;
                        CRIPAddressTextBox.Text = string.Empty;
                        CRPortTextBox.Text = string.Empty;
                        crc.SelectedMaster = null;
                        crc.InitialState();
                    }
                    break;
            }

            ConnectingProgress.Items.Clear();

            EvaluateConnectionButtons();
        }

        /// <summary>
        /// rest the control back to initial state with a connection router
        /// </summary>
        /// <param name="port"></param>
        public void ResetControl(string connectionRouterAddress, string port)
        {
            Connected = false;
            GoToConnectionState(global::JaldeRix.ConnectionMode.CR);
            _ipAddress = string.Empty;
            _crIPAddress = string.Empty;
            _crPort = string.Empty;
            CRIPAddressTextBox.Text = string.Empty;
            CRPortTextBox.Text = string.Empty;
            crc.SelectedMaster = null;
            crc.InitialState();

            ConnectingProgress.Items.Clear();
            EvaluateConnectionButtons();
        }

        /// <summary>
        /// reset the control back to intiial state with ip address pre-populated
        /// </summary>
        /// <param name="ipaddress"></param>
        public void ResetControl(string ipaddress)
        {
            Connected = false;
            GoToConnectionState(global::JaldeRix.ConnectionMode.IP);
            IPAddressTextBox.Text = ipaddress;
            SerialPortComboBox.SelectedIndex = -1;

            ConnectingProgress.Items.Clear();
            EvaluateConnectionButtons();
        }

        /// <summary>
        /// Reset control back to intial state with serial connection pre-populated
        /// </summary>
        /// <param name="port"></param>
        public void ResetControl(System.IO.Ports.SerialPort port)
        {
            Connected = false;
            IPAddressTextBox.Text = "";
            GoToConnectionState(global::JaldeRix.ConnectionMode.SERIAL);
            int si = -1;
            foreach (string s in SerialPortComboBox.Items)
            {

                if (s == port.PortName)
                {
                    si = SerialPortComboBox.Items.IndexOf(s);
                    break;
                }
            }

            SerialPortComboBox.SelectedIndex = si;

            ConnectingProgress.Items.Clear();
            EvaluateConnectionButtons();
        }

        /// <summary>
        /// Screen states used by GoToConnectionState. They are separate from the Connected and
        /// IsConnecting flags.
        /// </summary>
        private enum ConnectionState
        {
            CONNECTING, NOTCONNECTING, CONNECTED, CRFINISHEDCONNECTING, DISCONNECT
        }

        /// <summary>
        /// Applies a fixed enable pattern per state. DISCONNECT leaves the Connect and Disconnect
        /// buttons unchanged, so its callers run EvaluateConnectionButtons with it. CONNECTING
        /// disables every input, including the children of the CR input grid.
        /// </summary>
        private void GoToConnectionState(ConnectionState cs)
        {
            switch (cs)
            {
                case ConnectionState.CONNECTING:
                    IPConnectionRadioButton.IsEnabled = false;
                    SerialConnectionRadioButton.IsEnabled = false;
                    ConnectionRouterRadioButton.IsEnabled = false;

                    crc.IsEnabled = false; //disable the unit selector
                    foreach (UIElement ui in ConnectionRouterConnect.Children)
                    {
                        if (ui is Control)
                        {
                            (ui as Control).IsEnabled = false;
                        }
                    }

                    CRConnectButton.IsEnabled = false; //disable refresh
                    CanConnectConnectionRouterKey = false;
                    SerialPortComboBox.IsEnabled = false;
                    IPAddressTextBox.IsEnabled = false;
                    DisconnectButton.IsEnabled = false;
                    ConnectButton.IsEnabled = false;

                    break;
                case ConnectionState.CONNECTED:
                    IPConnectionRadioButton.IsEnabled = false;
                    SerialConnectionRadioButton.IsEnabled = false;
                    ConnectionRouterRadioButton.IsEnabled = false;

                    crc.IsEnabled = false; //disable the unit selector
                    foreach (UIElement ui in ConnectionRouterConnect.Children)
                    {
                        if (ui is Control)
                        {
                            (ui as Control).IsEnabled = false;
                        }
                    }

                    CRConnectButton.IsEnabled = false; //disable refresh
                    CanConnectConnectionRouterKey = false;
                    SerialPortComboBox.IsEnabled = false;
                    IPAddressTextBox.IsEnabled = false;
                    DisconnectButton.IsEnabled = true;
                    ConnectButton.IsEnabled = false;
                    break;
                case ConnectionState.NOTCONNECTING:
                    IPConnectionRadioButton.IsEnabled = true;
                    SerialConnectionRadioButton.IsEnabled = ConnectionControlSupportsSerial;
                    ConnectionRouterRadioButton.IsEnabled = ConnectionControlSupportsConnectionRouter;

                    crc.IsEnabled = true; //enable the unit selector
                    foreach (UIElement ui in ConnectionRouterConnect.Children)
                    {
                        if (ui is Control)
                        {
                            (ui as Control).IsEnabled = true;
                        }
                    }

                    SerialPortComboBox.IsEnabled = true;
                    IPAddressTextBox.IsEnabled = true;
                    DisconnectButton.IsEnabled = false;
                    ConnectButton.IsEnabled = true;
                    break;
                // After a CR query, every input is re-enabled so the user can pick a unit or
                // refresh, but Connect stays off until crc_SelectedIPChanged enables it.
                case ConnectionState.CRFINISHEDCONNECTING:
                    IPConnectionRadioButton.IsEnabled = true;
                    SerialConnectionRadioButton.IsEnabled = ConnectionControlSupportsSerial;
                    ConnectionRouterRadioButton.IsEnabled = ConnectionControlSupportsConnectionRouter;

                    crc.IsEnabled = true; //enable the unit selector
                    foreach (UIElement ui in ConnectionRouterConnect.Children)
                    {
                        if (ui is Control)
                        {
                            (ui as Control).IsEnabled = true;
                        }
                    }

                    CRConnectButton.IsEnabled = true; //enable refresh
                    CanConnectConnectionRouterKey = true;
                    SerialPortComboBox.IsEnabled = true;
                    IPAddressTextBox.IsEnabled = true;
                    DisconnectButton.IsEnabled = false;
                    ConnectButton.IsEnabled = false;
                    break;
                case ConnectionState.DISCONNECT:
                    IPConnectionRadioButton.IsEnabled = true;
                    SerialConnectionRadioButton.IsEnabled = ConnectionControlSupportsSerial;
                    ConnectionRouterRadioButton.IsEnabled = ConnectionControlSupportsConnectionRouter;

                    SerialPortComboBox.IsEnabled = true;
                    IPAddressTextBox.IsEnabled = true;

                    crc.IsEnabled = true; //enable the unit selector
                    foreach (UIElement ui in ConnectionRouterConnect.Children)
                    {
                        if (ui is Control)
                        {
                            (ui as Control).IsEnabled = true;
                        }
                    }

                    CRConnectButton.IsEnabled = true; //enable refresh
                    CanConnectConnectionRouterKey = true;
                    break;
            }
        }

        /// <summary>
        /// Shows only the input area for the given mode and checks the matching radio button. The
        /// router unit panel stays collapsed while the router control is still in its initial
        /// state, even in CR mode.
        /// </summary>
        private void GoToConnectionState(ConnectionMode cm)
        {
            Visibility serialVis = cm == global::JaldeRix.ConnectionMode.SERIAL ? Visibility.Visible : Visibility.Collapsed;
            Visibility ipVis = cm == global::JaldeRix.ConnectionMode.IP ? Visibility.Visible : Visibility.Collapsed;
            Visibility crVis = cm == global::JaldeRix.ConnectionMode.CR ? Visibility.Visible : Visibility.Collapsed;

            SerialPortComboBox.Visibility = serialVis;
            if (cm == global::JaldeRix.ConnectionMode.SERIAL && SerialPortComboBox.SelectedItem == null)
            {
                SerialPortWatermark.Visibility = Visibility.Visible;
            }
            else
            {
                SerialPortWatermark.Visibility = Visibility.Collapsed;
            }
            IPAddressTextBox.Visibility = ipVis;
            ConnectionRouterConnect.Visibility = crVis;
            if (crc.IsInInitialState)
            {
                ConnectionRouter.Visibility = Visibility.Collapsed;
            }
            else
            {
                ConnectionRouter.Visibility = crVis;
            }

            // Checking a button that was unchecked raises its Checked handler, which sets
            // ConnectionMode and calls this method again with the same mode. No further Checked
            // event follows because the button is already checked.
            IPConnectionRadioButton.IsChecked = cm == global::JaldeRix.ConnectionMode.IP ? true : false;
            SerialConnectionRadioButton.IsChecked = cm == global::JaldeRix.ConnectionMode.SERIAL ? true : false;
            ConnectionRouterRadioButton.IsChecked = cm == global::JaldeRix.ConnectionMode.CR ? true : false;
        }
        #endregion
    }
}
