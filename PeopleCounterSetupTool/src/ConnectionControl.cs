/*
 * Opens a connection using settings kept in application resources and passes each connection
 * outcome to a ConnectionViewModel. Setting ViewModel gives CC the view model's bfe and subscribes
 * view model handlers to CC's completion, error, failure, reset, pause and resume events.
 * MakeConnection then reads either a network address and port or a COM port name and passes it to
 * CC.Connect. Set ViewModel before calling MakeConnection so the handlers are attached when
 * results arrive.
 */
using PeopleCounterSetupTool.ViewModels;
using System;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;

namespace PeopleCounterSetupTool
{
    /// <summary>
    /// Interaction logic for ConnectionControl.xaml
    /// </summary>
    public partial class ConnectionControl : UserControl
    {
        private ConnectionViewModel _vm;

        #region ViewModel Properties

        internal ConnectionViewModel ViewModel
        {
            get { return _vm; }
            // A null value throws at _vm.bfe. Each set adds another subscription to every event,
            // so assign once per control.
            set
            {
                _vm = value;
                CC.BlackfinEngineWrapper = _vm.bfe;
                // The connection mode is stored before ConnectionComplete runs, so the view model
                // can already read it there.
                CC.ConnectionCompleteDelegeteEvent += new JaldeRix.ConnectionControl.ConnectionCompleteDelegete(() =>
                {
                 // Store connection mode 
                 Global.GlobalData.ConnectionMode = CC.ConnectionMode;   
                    _vm.ConnectionComplete();
                });
                CC.ConnectionErrorDelegeteEvent += new JaldeRix.ConnectionControl.ConnectionErrorDelegete(_vm.ConnectionError);
                CC.ConnectionFailureDelegeteEvent += new JaldeRix.ConnectionControl.ConnectionFailureDelegete(_vm.ConnectionFailed);
                CC.ConnectionResetDelegeteEvent += new JaldeRix.ConnectionControl.ConnectionResetDelegete(_vm.ConnectionReset);
                CC.ConnectionPausedDelegeteEvent += new JaldeRix.ConnectionControl.ConnectionPausedDelegete(_vm.ConnectionPaused);
                CC.ConnectionResumedDelegeteEvent += new JaldeRix.ConnectionControl.ConnectionResumedDelegete(_vm.ConnectionResumed);
            }
        }


        #endregion

        #region Constructors
        public ConnectionControl()
        {
            InitializeComponent();
        }

        public void MakeConnection()
        {
            string IPAddress = string.Empty;
            int Port = 0;
            string PortName = string.Empty;

            // Network settings win when both IPAddress and Port exist; otherwise COM is used; with
            // neither, nothing happens.
            if (Application.Current.Resources["IPAddress"] != null
                && Application.Current.Resources["Port"] != null)
            {
                IPAddress = Application.Current.Resources["IPAddress"].ToString();
                // Throws FormatException if the Port resource is not integer text.
                Port = Int32.Parse(Application.Current.Resources["Port"].ToString());
                CC.Connect(IPAddress, Port);
            }

            else if (Application.Current.Resources["COM"] != null)
            {
                PortName = Application.Current.Resources["COM"].ToString();
                // Only the baud rate differs from SerialPort's defaults.
                SerialPort sp = new SerialPort(PortName);
                sp.BaudRate = 115200;
                CC.Connect(sp);
            }
        }
        #endregion
    }
}
