using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading;
using System.Net.Sockets;
using System.ComponentModel;
using System.IO.Ports;
using CRC;

namespace DorlaTia.BlackfinCore
{
    // this is designed to be the thing that sends out and consumes blackfin packets

    sealed class BlackfinEngine : INotifyPropertyChanged
    {
        // The names the flash table's setters announce when they change a value.
        internal static class ParameterKeys
        {
            public const string KEY_POLARITY = nameof(BlackfinFlashTable.Relay2Polarity);
            public const string KEY_ACTIVEPULSE = nameof(BlackfinFlashTable.Relay2CountlinePulseWidths);
            public const string KEY_PERIOD = nameof(BlackfinFlashTable.Relay2HeartbeatPeriod);
            public const string KEY_PULSEWIDTH = nameof(BlackfinFlashTable.Relay2HeartbeatPulsewidth);
            public const string KEY_DEVNAME = nameof(BlackfinFlashTable.Name);
            public const string KEY_DEVICEID = nameof(BlackfinFlashTable.DeviceID);
            public const string KEY_TIMEZONE = nameof(BlackfinFlashTable.TimeZone);
            public const string KEY_INTERVAL = nameof(BlackfinFlashTable.LogInterval);
            public const string KEY_SERIALNUMBER = nameof(BlackfinFlashTable.SerialNumber);
            public const string KEY_SITENAME = nameof(BlackfinFlashTable.SiteName);
            public const string KEY_SITEID = nameof(BlackfinFlashTable.SiteID);
        }

        // What the flash table reads for a string entry that is missing or empty.
        internal static class DefaultStrings
        {
            public const string DEV_NAME = "";
            public const string DEVICE_ID = "";
            public const string DEV_TIMEZONE = "";
            public const string DEV_SITEID = "";
        }

        // The string decoders are not part of this source: they decode nothing and never throw.
        internal static string Ⴐ(int key) { return string.Empty; }
        internal static string ႷႠ(int key) { return string.Empty; }
        internal static string Ⴜ(int key) { return string.Empty; }
        internal static string Ⴄ(int key) { return string.Empty; }
        internal static string Ⴍ(int key) { return string.Empty; }
        internal static string DecodeStringA(int key) { return string.Empty; }
        internal static string DecodeStringB(int key) { return string.Empty; }
        internal static string DecodeStringC(int key) { return string.Empty; }
        internal static string DecodeStringD(int key) { return string.Empty; }
        internal static string DecodeStringE(int key) { return string.Empty; }

        private bool m_threadRunning = false;
        private bool m_threadStopped = false;
        private Thread m_Clocker = null;
        private Object m_threadSync = new Object();
        private BlackfinConnectionPoint m_counter = null;
        private ObservableCollection<BlackfinConnectionPoint> m_Counters = new ObservableCollection<BlackfinConnectionPoint>();

        /// <summary>
        /// Constructor for the BlackfinEngine class which initialises the CRC tables
        /// </summary>
        public BlackfinEngine()
        {
            CRC8.InitTable();
        }

        /// <summary>
        /// performs the shutdown of the engine object when the object is finally garbage collected
        /// </summary>
        ~BlackfinEngine()
        {
            ShutdownEngine();
        }

        /// <summary>
        /// starts the engine prior to use
        /// </summary>
        public void StartEngine()
        {
            // start clocking the heartbeats
            m_Clocker = new Thread(ThreadClockCounters);
            m_Clocker.Start();           
        }

        /// <summary>
        /// shuts down the engine and stops the heartbeat clock
        /// </summary>
        public void ShutdownEngine()
        {
            m_threadRunning = false;

            DateTime now = DateTime.Now;

            while (m_threadStopped != true)
            {
                // allow time for the thread to execute to finish
                Thread.Sleep(1);

                TimeSpan diff = DateTime.Now - now;
                if (diff.TotalMilliseconds > 5000)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// adds a new BlackfinConnectionPoint that binds to an Ethernet socket a to the vector of counter objects
        /// </summary>
        /// <param name="socket">this is the designated ethernet socket</param>
        /// <param name="conComplete">the event handler associated with a completed connection</param>
        /// <param name="conReset">the event handler associated with a reset connection</param>
        /// <param name="conPaused">the event handler associated with a paused connection</param>
        /// <param name="conResumed">the event handler associated with a resumed connection</param>
        public BlackfinConnectionPoint AddNewCounterEndPoint(Socket socket,
                                                  BlackfinConnectionPoint.ConnectionComplete conComplete,
                                                  BlackfinConnectionPoint.ConnectionPaused conPaused,
                                                  BlackfinConnectionPoint.ConnectionReset conReset,
                                                  BlackfinConnectionPoint.ConnectionResumed conResumed,
                                                  DorbeFen.DeviceMaster<Packet>.ConnectionError conError)
        {
            if (socket == null)
            {
                throw new ArgumentNullException("socket", "Socket cannot be null if specified");
            }

            if (socket.Connected == false)
            {
                throw new System.SystemException("Blackfin End Point dervived objects must have a connected socket");
            }

            CommsEndpoint endpoint = new CommsEndpoint();
            BlackfinConnectionPoint counter = new BlackfinConnectionPoint(endpoint, null);

            if (conComplete != null)
            {
                counter.ConnectionCompleteEvent += conComplete;
            }

            if (conPaused != null )
            {
                counter.ConnectionPausedEvent += conPaused;
            }

            if (conReset != null)
            {
                counter.ConnectionResetEvent += conReset;
            }

            if (conResumed != null)
            {
                counter.ConnectionResumedEvent += conResumed;
            }

            if (conError != null)
            {
                endpoint.ConnectionErrorEvent += conError;
            }

            endpoint.ConnectionPoint = counter;
            endpoint.CommsSocket = socket;

            // add the end point to the queue
            lock (m_threadSync)
            {
                m_Counters.Add(counter);

                // set the current active counter to the new one
                Counter = counter;
            }

            // send a ping to the opposing device. 
            if (counter.WritePing() == false)
            {
                // detach the event handlers as the ping didn't get sent
                if (conComplete != null)
                {
                    counter.ConnectionCompleteEvent -= conComplete;
                }

                if (conPaused != null)
                {
                    counter.ConnectionPausedEvent -= conPaused;
                }

                if (conReset != null)
                {
                    counter.ConnectionResetEvent -= conReset;
                }

                if (conResumed != null)
                {
                    counter.ConnectionResumedEvent -= conResumed;
                }

                if (conError != null)
                {
                    endpoint.ConnectionErrorEvent -= conError;
                }

                // shutdown the device
                counter.ShutdownDevice();

                // remove the end point from the queue
                lock (m_threadSync)
                {
                    m_Counters.Remove(counter);
                    Counter = null;
                }

                // return null as the new connection was not added
                return null;
            }

            return counter;
        }

        /// <summary>
        /// adds a new BlackfinConnectionPoint that binds to a serial port to the vector of counter objects
        /// </summary>
        /// <param name="serialPort">this is the designated serial port object</param>
        /// <param name="conComplete">the event handler associated with a completed connection</param>
        /// <param name="conReset">the event handler associated with a reset connection</param>
        /// <param name="conPaused">the event handler associated with a paused connection</param>
        /// <param name="conResumed">the event handler associated with a resumed connection</param>
        public BlackfinConnectionPoint AddNewCounterEndPoint(SerialPort serialPort,
                                                  BlackfinConnectionPoint.ConnectionComplete conComplete,
                                                  BlackfinConnectionPoint.ConnectionPaused conPaused,
                                                  BlackfinConnectionPoint.ConnectionReset conReset,
                                                  BlackfinConnectionPoint.ConnectionResumed conResumed,
                                                  DorbeFen.DeviceMaster<Packet>.ConnectionError conError)
        {
            if (serialPort == null)
            {
                throw new ArgumentNullException("serialPort", "Serial Port cannot be null if specified");
            }

            if (serialPort.IsOpen == false)
            {
                throw new System.SystemException("Blackfin End Point dervived objects must have an open serial port");
            }

            CommsEndpoint endpoint = new CommsEndpoint();
            BlackfinConnectionPoint counter = new BlackfinConnectionPoint(endpoint, null);

            if (conComplete != null)
            {
                counter.ConnectionCompleteEvent += conComplete;
            }

            if (conPaused != null)
            {
                counter.ConnectionPausedEvent += conPaused;
            }

            if (conReset != null)
            {
                counter.ConnectionResetEvent += conReset;
            }

            if (conResumed != null)
            {
                counter.ConnectionResumedEvent += conResumed;
            }

            if (conError != null)
            {
                endpoint.ConnectionErrorEvent += conError;
            }

            endpoint.ConnectionPoint = counter;
            endpoint.CommsSerialPort = serialPort;

            // add the end point to the queue
            lock (m_threadSync)
            {
                m_Counters.Add(counter);

                // set the current active counter to the new one
                Counter = counter;
            }

            // send a ping to the opposing device. 
            if (counter.WritePing() == false)
            {
                // detach the event handlers as the ping didn't get sent
                if (conComplete != null)
                {
                    counter.ConnectionCompleteEvent -= conComplete;
                }

                if (conPaused != null)
                {
                    counter.ConnectionPausedEvent -= conPaused;
                }

                if (conReset != null)
                {
                    counter.ConnectionResetEvent -= conReset;
                }

                if (conResumed != null)
                {
                    counter.ConnectionResumedEvent -= conResumed;
                }

                if (conError != null)
                {
                    endpoint.ConnectionErrorEvent -= conError;
                }

                // shutdown the device
                counter.ShutdownDevice();

                // remove the end point from the queue
                lock (m_threadSync)
                {
                    m_Counters.Remove(counter);
                    Counter = null;
                }

                // return null as the new connection was not added
                return null;
            }

            return counter;
        }


        /// <summary>
        /// removes the active counter from the end point queue
        /// </summary>
        /// <param name="counter">this is the blackfin counter to remove</param>
        public object RemoveCounterEndPoint(BlackfinConnectionPoint counter)
        {
            lock (m_threadSync)
            {
                if (m_Counters.Contains(counter) == true)
                {
                    counter.ShutdownDevice();
                    m_Counters.Remove(counter);

                    // anything left in the list and previously set in the counter pointer
                    // should become the new counter again
                    if (Counter == counter)
                    {
                        if (m_Counters.Count > 0)
                        {
                            // the current counter has been updated
                            Counter = m_Counters[0];
                        }
                        else
                        {
                            Counter = null;
                        }
                    }

                    CommsEndpoint cep = counter.Packetiser as CommsEndpoint;

                    if (cep.CommsSocket != null)
                    {
                        Socket theResult = cep.CommsSocket;
                        counter = null;

                        return theResult;
                    }
                    else if (cep.CommsSerialPort != null)                        
                    {
                        SerialPort theResult = cep.CommsSerialPort;
                        counter = null;

                        return theResult;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// clocks the counts for each of the counters in the count of counter objects
        /// </summary>
        private void ThreadClockCounters()
        {
            m_threadRunning = true;
            m_threadStopped = false;

            while (m_threadRunning == true)
            {
                lock (m_threadSync)
                {
                    foreach (BlackfinConnectionPoint counter in m_Counters)
                    {
                        counter.ProcessPacketQueue();
                        counter.ClockObject();
                    }
                }

                Thread.Sleep(1);
            }

            m_threadStopped = true;
        }


        /// <summary>
        /// clocks the counters once held by this object
        /// </summary>
        public void ClockCounters()
        {
            m_threadRunning = false;
            m_threadStopped = true;

            lock (m_threadSync)
            {
                foreach (BlackfinConnectionPoint counter in m_Counters)
                {
                    if (counter.IsShutdown() == false)
                    {
                        counter.ProcessPacketQueue();
                    }

                    counter.ClockObject();
                }
            }

        }


        // Handler for property changed events

        public event PropertyChangedEventHandler PropertyChanged;

        // Helper for raising the PropertyChanged event.

        private void NotifyPropertyChanged(string info)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }


        // the end point for counting
        public BlackfinConnectionPoint Counter
        {
            get { return m_counter; }
            set { m_counter = value; NotifyPropertyChanged("Blackfin_CounterItem"); }
        }

        // this is an enumerable of all of the count end points
        public IEnumerable<BlackfinConnectionPoint> Counters
        {
            // Connect the control to the collection.
            get { return m_Counters; }
        }
    }

}
