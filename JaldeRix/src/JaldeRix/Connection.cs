/*
 * Opens serial or TCP links to counting devices, registers each one with the BlackfinEngine on a
 * BackgroundWorker, and separately walks a WCF connection router to list its devices and their
 * counting-network masters. A connect call stores the port or socket in shared fields and starts a
 * single 100 ms dispatcher timer that clocks the engine's counters. Once the link is up, a private
 * completion event queues the worker. The worker sets ConnectionPoint, and the point's completion
 * or a failure then records a ConnectionInfo built from those same fields. The router walk is a
 * chain of async callbacks on one client: first the device list, then for each device a master
 * total and pages of up to ten masters, with ConnectedDevices as a countdown cursor. The walk ends
 * by raising ConnectionRouterConnectionComplete with OK, NO_DEVICES or NETWORK, and
 * StartToolsServer reuses the router address only once that client has been closed or aborted.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Threading;
using System.ComponentModel;
using DorlaTia.BlackfinCore;
using System.ServiceModel;
using System.Collections.ObjectModel;
using VelriBex.ConnectionRouterWCFService;

namespace JaldeRix
{
    partial class Connection
    {
        //Private Data
        private BlackfinConnectionPoint ConnectionPoint;
        /// <summary>
        /// Socket of the latest IP connect. A serial connect clears it, so the ConnectionInfo
        /// recorded afterwards holds only the serial port.
        /// </summary>
        private Socket Socket = null;

        /// <summary>
        /// Single clock timer shared by every connection. Null means stopped, which lets
        /// StartClockTimer create it again after StopClockTimer.
        /// </summary>
        private DispatcherTimer DispTimer = null;
        /// <summary>
        /// Router client in use. It is replaced for each walk and each tools-server request, and
        /// its State decides whether StartToolsServer may build a new one.
        /// </summary>
        ConnectionDetailsClient m_connectionRouterClient = null;
        /// <summary>
        /// During a router walk this first holds the device count and then the index of the device
        /// being walked, counting down to zero. All three walk callbacks index CRObjects through
        /// it.
        /// </summary>
        private int ConnectedDevices = 0;
        /// <summary>
        /// Shared by every router client built here, both for the walk and for StartToolsServer,
        /// and configured once in the constructor.
        /// </summary>
        private BasicHttpBinding Binding;
        /// <summary>
        /// Result of the router walk: one entry per device the router reports, each filled with its
        /// master count and master details. It is rebuilt as an empty list on each
        /// CreateConnectionRouterConnection.
        /// </summary>
        public List<ConnectionRouterObject> CRObjects;

        /// <summary>
        /// Runs Engine.AddNewCounterEndPoint off the dispatcher. Its argument is the serial port or
        /// socket, and its completion checks the ConnectionPoint field that DoWork sets.
        /// </summary>
        BackgroundWorker ConnectionWorker = new BackgroundWorker();
        /// <summary>
        /// One SocketAsyncEventArgs reused by every IP connect. Its UserToken and RemoteEndPoint
        /// are overwritten on each attempt.
        /// </summary>
        SocketAsyncEventArgs SocketEvent = new SocketAsyncEventArgs();

        /// <summary>
        /// Full endpoint address, host plus "/ConnectionRouterControl". It is kept so
        /// StartToolsServer can reach the same router after the walk.
        /// </summary>
        private string m_connectionRouterAddress = string.Empty;

        /// <summary>
        /// Page size for master requests: each GetCountingNetworkDetailsWithIndex call asks for at
        /// most this many consecutive indices.
        /// </summary>
        private readonly byte COUNTER_REQUEST_RANGE = 10;
        /// <summary>
        /// Main Constructor.
        /// </summary>
        public Connection()
        {            
            // The private completion events are hooked here, so both Connect overloads reach the
            // worker through them.
            SocketConnectionComplete += new SocketConnectionCompleteEvent(Connection_SocketConnectionComplete);
            SerialConnectionComplete += new SerialConnectionCompleteEvent(Connection_SerialConnectionComplete);

            //Set up this worker to add additional Counters Asynchronously.
            ConnectionWorker.DoWork += ConnectionWorker_DoWork;
            // BackgroundWorker raises RunWorkerCompleted on the synchronization context of the
            // thread that called RunWorkerAsync, so a worker started from the dispatcher completes
            // there.
            ConnectionWorker.RunWorkerCompleted += ConnectionWorker_RunWorkerCompleted;

            // Built once; every ConnectionDetailsClient created later in this class is constructed
            // with it.
            Binding = new BasicHttpBinding();
            Binding.SendTimeout = TimeSpan.FromMinutes(1);
            Binding.OpenTimeout = TimeSpan.FromMinutes(1);
            Binding.CloseTimeout = TimeSpan.FromMinutes(1);
            Binding.ReceiveTimeout = TimeSpan.FromMinutes(10);
            Binding.TextEncoding = Encoding.UTF8;
            Binding.TransferMode = TransferMode.Buffered;

            // Starts empty. Both successful and failed connects append to it.
            CurrentConnections = new List<ConnectionInfo>();
        }


        /// <summary>
        /// Establish a Connection to a Serial Port.
        /// </summary>
        /// <param name="SerialPort">Serial Port</param>
        public void Connect(SerialPort SerialPort)
        {
            // Fields from any earlier IP connection are cleared first, because ConnectionInfo is
            // built from these fields when the device completes or fails.
            IPAddress = null;
            ConnectionPoint = null;
            Socket = null;
            this.SerialPort = SerialPort;
            try
            {
                // Open throws when the port does not exist or is already in use. That lands in the
                // catch below and is reported through ConnectionFailure.
                SerialPort.Open();

                if (SerialPort.IsOpen)
                {
                    //Start the Clock Timer
                    StartClockTimer();

                    //Entry Point for Starting a Connection.
                    if (SerialConnectionComplete != null)
                        SerialConnectionComplete(SerialPort);
                }
                else
                {
                    //Report Connection Failure.
                    ConnectionFailed("Serial port failed to open");
                }
            }
            catch (Exception ex)
            {
                //Report Connection Failure.
                ConnectionFailed(ex.Message);
            }
        }
        
        /// <summary>
        /// Establish a Connection to an IP Address.
        /// </summary>
        /// <param name="IPAddress">IP Address</param>
        /// <param name="Port">TCP Port Number</param>
        public void Connect(string IPAddress, int Port)
        {
            // Serial state is cleared so the ConnectionInfo recorded for this attempt carries only
            // the address, port and socket.
            SerialPort = null;
            ConnectionPoint = null;
            this.IPAddress = IPAddress;
            this.Port = Port;

            try
            {
                // System.Net.IPAddress is spelled out because the IPAddress property hides the
                // type name here. Parse throws on a malformed address, which ends in
                // ConnectionFailed.
                IPEndPoint RemoteEP = new IPEndPoint(System.Net.IPAddress.Parse(IPAddress), Port);
                this.Socket = new Socket(RemoteEP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                // UserToken carries the socket to SocketEvent_Completed, which hands it on to
                // SocketConnectionComplete.
                SocketEvent.UserToken = Socket;
                SocketEvent.RemoteEndPoint = RemoteEP;
                // Subscribed on every call. SocketEvent_Completed removes it again, so repeated
                // Connect calls do not stack handlers on the shared args.
                SocketEvent.Completed += SocketEvent_Completed;

                //Start the Clock Timer
                StartClockTimer();

                // ConnectAsync returns false when it finished synchronously, and then Completed is
                // not raised, so the handler is called directly. Either way exactly one completion
                // path runs.
                if (!Socket.ConnectAsync(SocketEvent))
                {
                    SocketEvent_Completed(this, SocketEvent);
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine("Connect failed: " + ex.Message);
                ConnectionFailed("Connect(IP) failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Create connection to connection router
        /// </summary>
        protected void CreateConnectionRouterConnection()
        {
            try
            {
                // A fresh list for each walk, so devices from an earlier walk are dropped.
                CRObjects = new List<ConnectionRouterObject>();
                m_connectionRouterClient =
                    new ConnectionDetailsClient(Binding,
                                                new EndpointAddress(m_connectionRouterAddress));

                // UnHookClient detaches all three walk callbacks when the walk ends or fails.
                m_connectionRouterClient.GetCounterServerDetailsCompleted
                    += m_connectionRouterClient_GetCounterServerDetailsCompleted;

                m_connectionRouterClient.GetCountingNetworkDetailsTotalCompleted
                    += m_connectionRouterClient_GetCountingNetworkDetailsTotalCompleted;

                m_connectionRouterClient.GetCountingNetworkDetailsWithIndexCompleted
                    += m_connectionRouterClient_GetCountingNetworkDetailsWithIndexCompleted;

                // This is a process-wide setting: HTTP requests from any part of the program stop
                // sending Expect: 100-continue and waiting for the interim reply.
                ServicePointManager.Expect100Continue = false;
                m_connectionRouterClient.Open();
            }
            catch (Exception)
            {
                // The caller still goes on to request the device list. Any exception from that
                // request is swallowed by the catch there.
                RouterWalkFailed();
            }
        }

        /// <summary>
        /// Create and hook up events to connection router connection.
        /// </summary>
        /// <param name="host">host address</param>
        public void ConnectToConnectionRouter(string host)
        {
            // Host is joined as given with one slash added. EndpointAddress needs the result to be
            // an absolute URI, so host must carry its scheme; otherwise the walk ends with
            // NETWORK.
            m_connectionRouterAddress = host + "/" + "ConnectionRouterControl";

            CreateConnectionRouterConnection();

            try
            {
                // Starts the walk. The rest runs in the three completion handlers, each of which
                // issues the next request.
                m_connectionRouterClient.GetCounterServerDetailsAsync(new GetCounterServerDetailsRequest());
            }
            catch (Exception)
            {
                //Do nothing, handled in the m_connectionRouterClient_GetCounterServerDetailsCompleted function
            }
        }

        /// <summary>
        /// Event to gather all connection router details
        /// </summary>
        private void m_connectionRouterClient_GetCounterServerDetailsCompleted(
            object sender, GetCounterServerDetailsCompletedEventArgs e)
        {
            // check for errors
            if (e.Error != null)
            {
                // The error is checked before e.Result is read, since reading Result on a failed
                // call throws.
                RouterWalkFailed();
                return;
            }
            ConnectionDetailsClient client = sender as ConnectionDetailsClient;

            if (client != null)
            {
                try
                {
                    CounterServerDetails[] counterServerArray = e.Result.GetCounterServerDetailsResult;

                    // track device total
                    ConnectedDevices = counterServerArray.Length;

                    // check for 0 devices
                    if (ConnectedDevices == 0)
                    {
                        // An empty router ends the walk here with NO_DEVICES, and no master
                        // requests are sent.
                        if (ConnectionRouterConnectionComplete != null)
                        {
                            ConnectionRouterConnectionComplete(ConnectionRouterState.NO_DEVICES);
                        }

                        return;
                    }

                    // add all devices to CR object
                    for (int i = 0; i < ConnectedDevices; i++)
                    {
                        // One entry per device in router order, each with an empty Masters
                        // collection to be filled page by page. The request that follows
                        // pre-decrements ConnectedDevices, so with three devices it asks about
                        // index 2 first, then 1, then 0.
                        CRObjects.Add(
                            new ConnectionRouterObject
                            {
                                DeviceEndPoint = counterServerArray[i].EndPointDetails,
                                Masters = new ObservableCollection<CountingNetworkDetails>()
                            });
                    }

                    // get total masters
                    client.GetCountingNetworkDetailsTotalAsync(
                        new GetCountingNetworkDetailsTotalRequest(CRObjects[--ConnectedDevices].DeviceEndPoint));
                }
                catch (Exception)
                {
                    // Any exception while reading the result or sending the first total request
                    // ends the walk as NETWORK.
                    RouterWalkFailed();
                }
            }
        }

        /// <summary>
        /// Event to gather all connection router masters total count
        /// </summary>
        private void m_connectionRouterClient_GetCountingNetworkDetailsTotalCompleted(
            object sender, GetCountingNetworkDetailsTotalCompletedEventArgs e)
        {
            #region TOTAL
            // ConnectedDevices already points at the device this total belongs to. Only one
            // request is outstanding at a time, so the reply matches that index.
            if (e.Error != null) { RouterWalkFailed(); return; }
            // set total masters
            CRObjects[ConnectedDevices].NumberOfMasters = e.Result.GetCountingNetworkDetailsTotalResult;

            // run a few masters at first
            if (CRObjects[ConnectedDevices].NumberOfMasters < COUNTER_REQUEST_RANGE)
            {
                // Fewer masters than a page, so all are asked for at once: for example, 4 masters
                // gives indices 0 to 3 inclusive.
                m_connectionRouterClient.GetCountingNetworkDetailsWithIndexAsync(
                    new GetCountingNetworkDetailsWithIndexRequest(
                        CRObjects[ConnectedDevices].DeviceEndPoint,
                        0,
                        CRObjects[ConnectedDevices].NumberOfMasters - 1));
            }
            else
            {
                // Otherwise only the first page, indices 0 to 9, is requested, and the details
                // handler asks for the rest.
                m_connectionRouterClient.GetCountingNetworkDetailsWithIndexAsync(
                    new GetCountingNetworkDetailsWithIndexRequest(
                        CRObjects[ConnectedDevices].DeviceEndPoint,
                        0,
                        COUNTER_REQUEST_RANGE - 1));
            }
            #endregion
        }

        /// <summary>
        /// Event to gather all connection router masters details
        /// </summary>
        private void m_connectionRouterClient_GetCountingNetworkDetailsWithIndexCompleted(
            object sender, GetCountingNetworkDetailsWithIndexCompletedEventArgs e)
        {
            #region DETAILS
            if (e.Error != null) { RouterWalkFailed(); return; }
            // get results
            CountingNetworkDetails[] returnDetails = e.Result.GetCountingNetworkDetailsWithIndexResult;

            // add to CRObjects
            for (int i = 0; i < returnDetails.Length; i++)
            {
                // Masters accumulate across pages, so their count is also the next index to ask
                // for.
                CRObjects[ConnectedDevices].Masters.Add(returnDetails[i]);
            }

            int startingIndex = CRObjects[ConnectedDevices].Masters.Count;
            // Worked case with 23 masters: after pages 0–9 and 10–19, leftOverMasters is 13 and
            // then 3, so the last request is 20 to 22. After that leftOverMasters is 0.
            int leftOverMasters = CRObjects[ConnectedDevices].NumberOfMasters - startingIndex;

            if (leftOverMasters != 0)
            {
                if (leftOverMasters < COUNTER_REQUEST_RANGE)
                {
                    // Last partial page, ending at NumberOfMasters - 1.
                    m_connectionRouterClient.GetCountingNetworkDetailsWithIndexAsync(
                        new GetCountingNetworkDetailsWithIndexRequest(
                            CRObjects[ConnectedDevices].DeviceEndPoint,
                            startingIndex,
                            leftOverMasters + startingIndex - 1));
                }
                else
                {
                    // A full page of ten, starting at the current count.
                    m_connectionRouterClient.GetCountingNetworkDetailsWithIndexAsync(
                        new GetCountingNetworkDetailsWithIndexRequest(
                            CRObjects[ConnectedDevices].DeviceEndPoint,
                            startingIndex,
                            COUNTER_REQUEST_RANGE + startingIndex - 1));
                }
            }
            else if (ConnectedDevices == 0)
            {
                // Device 0 is walked last, so the walk is complete. Closing the client lets
                // StartToolsServer build a new one, and OK is raised with CRObjects filled.
                m_connectionRouterClient.Close();
                UnHookClient();
                if (ConnectionRouterConnectionComplete != null)
                {
                    ConnectionRouterConnectionComplete(ConnectionRouterState.OK);
                }
            }
            else
            {
                // More devices remain, so the next total request moves the cursor down by one
                // device.
                ConnectionDetailsClient client = sender as ConnectionDetailsClient;
                if (client != null)
                {
                    // get total masters
                    client.GetCountingNetworkDetailsTotalAsync(
                        new GetCountingNetworkDetailsTotalRequest(CRObjects[--ConnectedDevices].DeviceEndPoint));
                }
            }
            #endregion
        }

        /// <summary>
        /// Start the tools server for a Counting Network on Connection Router
        /// </summary>
        /// <param name="MasterSerialNumber">Master Serial Number</param>
        public void StartToolsServer(string MasterSerialNumber)
        {
            try
            {
                // A new client is built only once the previous one is Closed. This happens after
                // the device walk finishes or fails, or a tools-server call ends. Otherwise no
                // request is sent.
                if (m_connectionRouterClient.State == CommunicationState.Closed)
                {
                    m_connectionRouterClient = new ConnectionDetailsClient(Binding, new EndpointAddress(m_connectionRouterAddress));
                    // Only the tools-server completion is hooked on this client; the walk
                    // callbacks are not.
                    m_connectionRouterClient.StartToolsSeverOnCountingNetworkCompleted +=
                        new EventHandler<StartToolsSeverOnCountingNetworkCompletedEventArgs>(m_connectionRouterClient_StartToolsSeverOnCountingNetworkCompleted);

                    m_connectionRouterClient.Open();
                    // The outcome arrives in the completion handler, which closes the client again
                    // so that the next call can proceed.
                    m_connectionRouterClient.StartToolsSeverOnCountingNetworkAsync(new StartToolsSeverOnCountingNetworkRequest(MasterSerialNumber));
                }
            }
            catch (Exception)
            {
                // This is also reached when no router client exists yet, because State is read on
                // a null field; the caller then gets false.
                UnHookClient();
                if (ConnectionRouterToolsServerComplete != null)
                {
                    ConnectionRouterToolsServerComplete(false);
                }
            }
        }

        /// <summary>
        /// Event when StartTools Server Completes
        /// </summary>
        private void m_connectionRouterClient_StartToolsSeverOnCountingNetworkCompleted(
            object sender, StartToolsSeverOnCountingNetworkCompletedEventArgs e)
        {
            try
            {
                if (ConnectionRouterToolsServerComplete != null)
                {
                    // Reading e.Result throws when the call failed, so the caller gets false
                    // through the catch instead.
                    ConnectionRouterToolsServerComplete(e.Result.StartToolsSeverOnCountingNetworkResult);
                }
            }
            catch (Exception)
            {
                if (ConnectionRouterToolsServerComplete != null)
                {
                    ConnectionRouterToolsServerComplete(false);
                }
            }
            finally
            {
                // Close runs on success and failure alike, returning State to Closed for the next
                // StartToolsServer.
                m_connectionRouterClient.Close();
                UnHookClient();
            }
        }

        /// <summary>
        /// A failed device walk: the client is aborted (so it reads Closed and StartToolsServer
        /// builds a new one), unhooked, and NETWORK is reported.
        /// </summary>
        private void RouterWalkFailed()
        {
            UnHookClient();
            if (m_connectionRouterClient != null)
                m_connectionRouterClient.Abort();
            if (ConnectionRouterConnectionComplete != null)
            {
                ConnectionRouterConnectionComplete(ConnectionRouterState.NETWORK);
            }
        }

        /// <summary>
        /// unhook all events from the connection router client
        /// </summary>
        private void UnHookClient()
        {
            // Removing a handler that was never attached has no effect, so this serves walk
            // clients and tools-server clients alike.
            if (m_connectionRouterClient != null)
            {
                m_connectionRouterClient.GetCounterServerDetailsCompleted -=
                    m_connectionRouterClient_GetCounterServerDetailsCompleted;
                m_connectionRouterClient.StartToolsSeverOnCountingNetworkCompleted -=
                    m_connectionRouterClient_StartToolsSeverOnCountingNetworkCompleted;
                m_connectionRouterClient.GetCountingNetworkDetailsTotalCompleted -=
                    m_connectionRouterClient_GetCountingNetworkDetailsTotalCompleted;
                m_connectionRouterClient.GetCountingNetworkDetailsWithIndexCompleted -=
                    m_connectionRouterClient_GetCountingNetworkDetailsWithIndexCompleted;
            }
        }
        
        /// <summary>
        /// Called once the connection completes, successfully or otherwise.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Event Arguments</param>
        private void SocketEvent_Completed(object sender, SocketAsyncEventArgs e)
        {
            // On success the socket travels from UserToken into the worker. On failure the
            // SocketError name, such as ConnectionRefused or TimedOut, becomes the
            // ConnectionFailure message.
            e.Completed -= SocketEvent_Completed;
            if (e.SocketError == SocketError.Success)
            {
                if (SocketConnectionComplete != null)
                    SocketConnectionComplete((Socket)e.UserToken);
            }
            else
            {
                ConnectionFailed(e.SocketError.ToString());
            }
        }

        /// <summary>
        /// Start the Clock Timer.
        /// </summary>
        private void StartClockTimer()
        {
            // Only one timer runs however many connections are open. It is created on the first
            // connect and ticks on the dispatcher of the thread that made it.
            if(DispTimer == null)
            {
                DispTimer = new DispatcherTimer();
                // The 100 ms interval means the engine's counters are clocked about ten times a
                // second.
                DispTimer.Interval = new TimeSpan(0,0,0,0,100);
                DispTimer.Tick += DispTimer_Tick;
                DispTimer.Start();
            }
        }

        /// <summary>
        /// Event for Timer Tick.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Event Arguments</param>
        private void DispTimer_Tick(object sender, EventArgs e)
        {
            // Runs on the dispatcher thread, so each ClockCounters call is serialized with other
            // dispatcher work.
            ClockEngine();
        }

        /// <summary>
        /// Stop and remove the Clock Timer.
        /// </summary>
        private void StopClockTimer()
        {
            if(DispTimer != null)
            {
                DispTimer.Stop();
                // Nulling the field lets StartClockTimer build a fresh timer on the next connect.
                DispTimer = null;
            }
        }

        /// <summary>
        /// Main Clock for Counters.
        /// </summary>
        public void ClockEngine()
        {
            Engine.ClockCounters();
        }

        /// <summary>
        /// Disconnect a Connection Point and release its Serial Port or Socket.
        /// </summary>
        /// <param name="bcp">Connection Point</param>
        /// <param name="userInitiated">Whether the user asked for the disconnection</param>
        public void Disconnect(BlackfinConnectionPoint bcp, bool userInitiated)
        {
            if (Engine != null && bcp != null)
            {
                // LEDs are turned off on every virtual counter of this point before the endpoint
                // is removed, because writes need the endpoint still attached.
                foreach (VirtualBlackfin vbf in bcp.VirtualBlackfins)
                {
                    vbf.WriteTurnOffLEDs();
                }
                Engine.RemoveCounterEndPoint(bcp);
            }

            // A failed connect also leaves an entry with a null ConnectionPoint, so passing null
            // here finds the first such entry and releases its port or socket.
            ConnectionInfo info = GetCurrentConnections().FirstOrDefault(c => c.ConnectionPoint == bcp);
            if (info != null)
            {
                if (info.SerialPort != null)
                {
                    // Close followed by Dispose frees the port so a later Connect can open it
                    // again.
                    info.SerialPort.Close();
                    info.SerialPort.Dispose();
                    info.SerialPort = null;
                }
                if (info.Socket != null)
                {
                    info.Socket.Close();
                    info.Socket = null;
                }
                CurrentConnections.Remove(info);
            }

            // The clock stops only when the engine has no counters left; any remaining connection
            // keeps it running.
            if (Engine != null && Engine.Counters.Count() == 0)
            {
                StopClockTimer();
            }

            // Raised even when bcp matched no recorded connection.
            if (DisconnectionComplete != null)
                DisconnectionComplete(userInitiated);
        }
        
        /// <summary>
        /// Main Engine for grabbing the Blackfin Engine.
        /// </summary>
        public BlackfinEngine Engine { get; set; }

        #region "Public Delegates"

        public delegate void DisconnectionCompleteEvent(bool userInitiated);
        public delegate void ConnectionRouterConnectionCompleteEvent(ConnectionRouterState crs);
        public delegate void ConnectionRouterToolsServerEvent(bool Success);
        public delegate void ConnectionFailureEvent(string String);
        public delegate void ConnectionCompleteEvent();
        public delegate void ConnectionResetEvent(List<VirtualBlackfin> newVbfs, List<VirtualBlackfin> removedVbfs);
        public delegate void ConnectionPausedEvent();
        public delegate void ConnectionResumedEvent();
        public delegate void ConnectionErrorEvent(string Error, bool fatal, BlackfinConnectionPoint bcp);

        #endregion

        #region "Public Events"

        /// <summary>
        /// ConnectionComplete is raised after the point's ConnectionInfo is added; the router
        /// events carry the walk state or, for the tools server, the success flag from the service
        /// result.
        /// </summary>
        public event ConnectionCompleteEvent ConnectionComplete;
        public event ConnectionRouterConnectionCompleteEvent ConnectionRouterConnectionComplete;
        public event ConnectionRouterToolsServerEvent ConnectionRouterToolsServerComplete;
        public event DisconnectionCompleteEvent DisconnectionComplete;
        public event ConnectionFailureEvent ConnectionFailure;
        public event ConnectionResetEvent ConnectionReset;
        public event ConnectionPausedEvent ConnectionPaused;
        public event ConnectionResumedEvent ConnectionResumed;
        public event ConnectionErrorEvent ConnectionError;
        #endregion

        #region "Properties"

        /// <summary>
        /// Public Method for Accessing all Connections
        /// </summary>
        /// <returns></returns>
        public List<ConnectionInfo> GetCurrentConnections()
        {
            // Returns the live list rather than a copy, so changes made by callers are seen by
            // Disconnect.
            return CurrentConnections;
        }

        public List<ConnectionInfo> CurrentConnections { get; set; }
        
        
        /// <summary>
        /// IP Address for Current Connection.
        /// </summary>
        private string IPAddress { get; set; }
        
        /// <summary>
        /// Port Number for Current Connection
        /// </summary>
        private int Port { get; set; }
        
        /// <summary>
        /// Serial Port for Current Connection.
        /// </summary>
        private SerialPort SerialPort { get; set; }
        #endregion

        #region "Private Methods"

        /// <summary>
        /// Called when attempting to Add a New Counter Event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void AddCounterEventSerial(object sender, EventArgs args)
        {
            // RunWorkerAsync throws while the worker is busy. The busy flag clears only in the
            // completion posted to this dispatcher, so the add is posted again behind it.
            if (ConnectionWorker.IsBusy)
            {
                Dispatcher.CurrentDispatcher.BeginInvoke((EventHandler)this.AddCounterEventSerial, System.Windows.Threading.DispatcherPriority.Background, sender, args);
                return;
            }
            ConnectionWorker.RunWorkerAsync(sender);
        }

        private void AddCounterEvent(object sender, EventArgs args)
        {
            // The socket path waits by polling instead of requeuing. The worker is idle again only
            // after RunWorkerCompleted, so this blocks the calling thread in 1 ms sleeps until
            // then.
            while(ConnectionWorker.IsBusy)
            { System.Threading.Thread.Sleep(1); }
            ConnectionWorker.RunWorkerAsync(sender);            
        }
        
        /// <summary>
        /// Call to Actually Add a Counter to the List.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnectionWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // With no engine nothing is added. ConnectionPoint keeps the null set by Connect, and
            // RunWorkerCompleted reports Device Not Found.
            if (Engine != null)
            {
                // Anything that is not a Socket is taken as a SerialPort. Both branches pass the
                // same callbacks, so either kind of link reports back through the handlers below.
                if (!(e.Argument is Socket))
                {
                    ConnectionPoint = Engine.AddNewCounterEndPoint(e.Argument as SerialPort,
                    new BlackfinConnectionPoint.ConnectionComplete(ConnectionPoint_ConnectionCompleteEvent),
                    new BlackfinConnectionPoint.ConnectionPaused(ConnectionPoint_ConnectionPausedEvent),
                    new BlackfinConnectionPoint.ConnectionReset(ConnectionPoint_ConnectionResetEvent),
                    new BlackfinConnectionPoint.ConnectionResumed(ConnectionPoint_ConnectionResumedEvent),
                    new DorbeFen.DeviceMaster<Packet>.ConnectionError(ConnectionPoint_ConnectionErrorEvent));
                }
                else
                {
                    ConnectionPoint = Engine.AddNewCounterEndPoint(e.Argument as Socket,
                    new BlackfinConnectionPoint.ConnectionComplete(ConnectionPoint_ConnectionCompleteEvent),
                    new BlackfinConnectionPoint.ConnectionPaused(ConnectionPoint_ConnectionPausedEvent),
                    new BlackfinConnectionPoint.ConnectionReset(ConnectionPoint_ConnectionResetEvent),
                    new BlackfinConnectionPoint.ConnectionResumed(ConnectionPoint_ConnectionResumedEvent),
                    new DorbeFen.DeviceMaster<Packet>.ConnectionError(ConnectionPoint_ConnectionErrorEvent));
                }
            }

        }
        
        /// <summary>
        /// Response to the Completion Event of Ading a Counter.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnectionWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //User Dropped Bar Code or Something Else Wrong.
            if (ConnectionPoint == null)
            {
                // ConnectionFailed then records an entry with a null ConnectionPoint, keeping the
                // port or socket so Disconnect can release it.
                ConnectionFailed("Device Not Found");
            }
        }       

        /// <summary>
        /// Event Handler for a Completed Serial Connection.
        /// </summary>
        /// <param name="serial"></param>
        private void Connection_SerialConnectionComplete(SerialPort serial)
        {
            // Queued at Background priority rather than run inline, so the serial add happens
            // after pending dispatcher work on the thread that raised the event.
            Dispatcher.CurrentDispatcher.BeginInvoke((EventHandler)this.AddCounterEventSerial, System.Windows.Threading.DispatcherPriority.Background, serial, null);
        }

        /// <summary>
        /// Event Handler for a Completed Socket Connection.
        /// </summary>
        /// <param name="sock"></param>
        private void Connection_SocketConnectionComplete(Socket sock)
        {
            // Called from the socket completion, which may run on a pool thread, so the polling
            // wait in AddCounterEvent need not run on the dispatcher.
            AddCounterEvent(sock, null);
        }

        /// <summary>
        /// Event Handler for a Completed Add Counter
        /// </summary>
        private void ConnectionPoint_ConnectionCompleteEvent()
        {
            // Built from the shared fields, so it describes the connection whose Connect call ran
            // last. For a serial connect IPAddress is null, and the text becomes ':' followed by
            // the last Port value.
            CurrentConnections.Add(new ConnectionInfo()
            {
                ConnectionPoint = ConnectionPoint,

                IPAddress = IPAddress + ":" + Port,
                SerialPortName = SerialPort == null ? null : SerialPort.PortName,
                SerialPort = SerialPort,
                Socket = Socket              
            });

            if (ConnectionComplete != null)
                ConnectionComplete();
        }

        /// <summary>
        /// Passes the point's added and removed virtual counters straight through to subscribers.
        /// </summary>
        private void ConnectionPoint_ConnectionResetEvent(List<VirtualBlackfin> newVbfs, List<VirtualBlackfin> removedVbfs)
        {
            if (ConnectionReset != null)
                ConnectionReset(newVbfs, removedVbfs);
        }

        private void ConnectionPoint_ConnectionPausedEvent()
        {
            if (ConnectionPaused != null) ConnectionPaused();
        }

        private void ConnectionPoint_ConnectionResumedEvent()
        {
            if (ConnectionResumed != null) ConnectionResumed();
        }

        /// <summary>
        /// Private Method for Connection Failures.
        /// </summary>
        /// <param name="Error"></param>
        private void ConnectionFailed(string Error)
        {                         
            // Failures are recorded too, so their serial port or socket stays reachable for
            // Disconnect to close.
            CurrentConnections.Add(new ConnectionInfo()
            {
                ConnectionPoint = ConnectionPoint,
                IPAddress = IPAddress + ":" + Port,                                               
                SerialPortName = SerialPort == null ? null : SerialPort.PortName,
                SerialPort = SerialPort,
                Socket = Socket                
            });

            if (ConnectionFailure != null)
                ConnectionFailure(Error);
        }
        #endregion

        #region "Private Delagates"
        private delegate void SocketConnectionCompleteEvent(Socket sock);
        private delegate void SerialConnectionCompleteEvent(SerialPort serial);

        /// <summary>
        /// Internal hand-off from a finished connect to the worker queueing. Only the constructor
        /// subscribes.
        /// </summary>
        private event SocketConnectionCompleteEvent SocketConnectionComplete;
        private event SerialConnectionCompleteEvent SerialConnectionComplete;
        #endregion
    }
}
