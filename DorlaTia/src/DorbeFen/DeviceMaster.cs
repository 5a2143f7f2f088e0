/*
 * Turns a byte stream from a connected socket or a polled serial port into framed packets, and
 * writes packets back out over whichever link is open. Bytes from socket receive completions or
 * from the serial worker loop all pass through ProcessData. ProcessData is a two-state parser: an
 * escape byte followed by start or end markers sets frame boundaries, and other escaped bytes are
 * unescaped. Each finished frame is put into a new packet and queued under a lock. A caller then
 * drains the queue with ProcessPackets, which hands each packet to the subclass's GotPacket. Link
 * failures are raised through ConnectionErrorEvent, and ShutdownDevice sets the stop flag before
 * it releases the receive resources and parser state.
 */
using System;
using System.IO.Ports;
using System.Net.Sockets;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace DorbeFen
{
    /// <summary>
    /// Derived types pick the packet type and implement GotPacket to consume finished frames. The
    /// packet type needs a parameterless constructor because the parser creates packets itself.
    /// </summary>
    abstract class DeviceMaster<PacketType> where PacketType : StandardPacket, new()
    {
        public enum ConnectionErrorType { FATAL, WARNING };
        private enum PacketState { LOOKING_FOR_HEADER, DATA_SECTION };
        /// <summary>
        /// Handlers get the message text and the caught exception, if there was one. The exception
        /// is null for socket error codes, closed connections and SendConnectionWarningError calls.
        /// </summary>
        public delegate void ConnectionError(object sender, string errorString, Exception exp, ConnectionErrorType errorType);
        private const string TraceCategory = "DorbeFen.DeviceMaster";
        public event ConnectionError ConnectionErrorEvent;
        /// <summary>
        /// Called from ProcessPackets on the caller's thread, once per queued frame. Exceptions
        /// thrown here are swallowed so that one bad packet doesn't stop the rest of the queue.
        /// </summary>
        protected abstract void GotPacket(PacketType packet);


        //********************************
        //Class construction
        public DeviceMaster(){ }
        ~DeviceMaster(){ }		// destructor

        
        /// <summary>
        /// The working packet the parser fills while inside a frame. It is reused across frames
        /// through ResetPacket, and its contents go to a separate queued packet at EOF.
        /// </summary>
        private PacketType m_packet = null;
        /// <summary>
        /// Shared between the receiving side, which enqueues at EOF, and the caller of
        /// ProcessPackets, which dequeues. Both sides lock on this queue object.
        /// </summary>
        private Queue<PacketType> m_packetList = new Queue<PacketType>();
        /// <summary>
        /// One receive args object serves every socket receive, so only one receive can be
        /// outstanding. The next receive is issued only after ProcessReceive has finished with the
        /// last one.
        /// </summary>
        private SocketAsyncEventArgs m_receiveEvent = new SocketAsyncEventArgs();
        /// <summary>
        /// Used by both socket receives and serial reads. Its contents are only meaningful until
        /// ProcessData has consumed them.
        /// </summary>
        private byte[] m_receiveBuffer = new byte[4096];
        /// <summary>
        /// Parser state lives in fields rather than locals, so a frame or escape pair split across
        /// two reads still decodes.
        /// </summary>
        private PacketState m_packetState = PacketState.LOOKING_FOR_HEADER;
        private bool m_gotEsc = false;


        #region Device setup stuff
        //********************************
        //Device setup stuff
        private Socket m_socket = null;
        /// <summary>
        /// Set by ShutdownDevice or by a serial read failure. It ends the serial loop, blocks new
        /// sends and receives, and suppresses most error events.
        /// </summary>
        private bool m_deviceShutdown = false;
        private bool m_deviceShutdownComplete = false;

        private void InitSocketComms()
        {
            m_receiveEvent.AcceptSocket = m_socket;
            // Removing the handler before adding it keeps it attached exactly once when
            // CommsSocket is assigned more than once. Removing a handler that isn't attached does
            // nothing.
            m_receiveEvent.Completed -= new EventHandler<SocketAsyncEventArgs>(OnSocketReceive);
            m_receiveEvent.Completed += new EventHandler<SocketAsyncEventArgs>(OnSocketReceive);
            m_receiveEvent.SetBuffer(m_receiveBuffer, 0, m_receiveBuffer.Length - 1);
        }

        public Socket CommsSocket
        {
            get { return m_socket; }
            set
            {
                // Assigning a socket starts receiving at once. InitSocketReceive does nothing
                // unless the socket is already connected and shutdown hasn't begun.
                m_socket = value;
                InitSocketComms();
                InitSocketReceive();
            }
        }


        private SerialPort m_serialPort = null;
        private BackgroundWorker m_serialThread;
        public SerialPort CommsSerialPort
        {
            get { return m_serialPort; }
            // The first assignment starts the polling worker; later ones hand it the new port.
            set
            {
                m_serialPort = value;
                if (m_serialThread != null)
                    return;

                m_serialThread = new BackgroundWorker();
                m_serialThread.DoWork += new DoWorkEventHandler(m_serialThread_DoWork);
                m_serialThread.ProgressChanged += new ProgressChangedEventHandler(m_serialThread_ProgressChanged);
                m_serialThread.WorkerReportsProgress = true;
                m_serialThread.RunWorkerAsync();
            }
        }


        /// <summary>
        /// Reached only through ReportProgress in the serial loop, which passes the caught
        /// exception as UserState. The exception is raised as fatal, then the port is closed.
        /// </summary>
        private void m_serialThread_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Exception exp = e.UserState as Exception;
            if (ConnectionErrorEvent != null)
                ConnectionErrorEvent(this, exp.Message , exp, ConnectionErrorType.FATAL);

            m_serialPort.Close();
        }


        /// <summary>
        /// Polls every millisecond or so instead of blocking in Read, so the loop sees
        /// m_deviceShutdown soon after it is set. It reads only when bytes are waiting.
        /// </summary>
        private void m_serialThread_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!m_deviceShutdown)
            {
                if (m_serialPort != null && m_serialPort.IsOpen && m_serialPort.BytesToRead > 0)
                {
                    try
                    {
                        int bytesRead = m_serialPort.Read(m_receiveBuffer, 0, m_receiveBuffer.Length);
                        if (bytesRead > 0)
                            ProcessData(m_receiveBuffer, bytesRead);
                    }
                    catch(Exception exp)
                    {
                        // The exception goes to ProgressChanged, and setting the flag ends the
                        // loop on its next check.
                        m_serialThread.ReportProgress(0, exp);
                        m_deviceShutdown = true;
                    }
                }

                Thread.Sleep(1);
            }

            // Lets IsShutdown report that the polling loop has actually exited, not just been
            // asked to stop.
            m_deviceShutdownComplete = true;
        }
        #endregion


        /// <summary>
        /// The stop flag is set first so the serial loop, new sends and the receive restart all
        /// stand down before resources are released. The worker is disposed and dropped, but its
        /// loop ends on its own at the next flag check. The socket is shut down in both directions
        /// here but not closed.
        /// </summary>
        public virtual void  ShutdownDevice() 
		{ 
			m_deviceShutdown = true;

            if (m_serialThread != null)
            {
                m_serialThread.DoWork -= new DoWorkEventHandler(m_serialThread_DoWork);
                m_serialThread.ProgressChanged -= new ProgressChangedEventHandler(m_serialThread_ProgressChanged);
                m_serialThread.Dispose();
                m_serialThread = null;
            }

			if (m_socket != null)
			{
				// Shutdown can throw if the socket is already disconnected. That is ignored
				// because the device is being torn down anyway.
				try {m_socket.Shutdown(SocketShutdown.Both);} catch (Exception) {}
			}


			if (m_socket != null)
                m_deviceShutdownComplete = true;

            if (m_receiveEvent != null)
            {
                m_receiveEvent.AcceptSocket = null;
                m_receiveEvent.Completed -= new EventHandler<SocketAsyncEventArgs>(OnSocketReceive);
                m_receiveEvent.Dispose();
                m_receiveEvent = null;
            }
            m_packetState = PacketState.LOOKING_FOR_HEADER;
            // Frames still queued are dropped without reaching GotPacket.
            m_packetList.Clear();

            if (m_packet != null)
            {
                m_packet.CleanupPacket();
                m_packet = null;
            }

            m_gotEsc = false;
            m_receiveBuffer = null;
		}



        /// <summary>
        /// Lets other code raise ConnectionErrorEvent with its own message and severity and no
        /// exception attached.
        /// </summary>
        public void SendConnectionWarningError(string message, ConnectionErrorType type)
        {
            if (ConnectionErrorEvent != null)
                ConnectionErrorEvent(this, message, null, type);
        }


        //********************************
        //Device query stuff
        public bool IsShutdown() { return m_deviceShutdownComplete; }

        //Loop through the received packets and process them.
        public void ProcessPackets()
        {
            bool bSuccess = false;
            try
            {
                // The ref flag records whether the lock was really taken, so finally only exits a
                // lock it holds.
                Monitor.Enter(m_packetList, ref bSuccess);

                // The lock is held for the whole loop. A receiver reaching EOF meanwhile blocks
                // until every queued frame has gone to GotPacket.
                int Count = m_packetList.Count;

                while (m_packetList.Count > 0)
                {
                    try
                    {
                        GotPacket(m_packetList.Dequeue());
                    }
                    catch (Exception)
                    {
                    }
                    Count--;

                    if (Count == 0)
                    {
                        break;
                    }
                }
            }
            finally
            {
                if (bSuccess)
                {
                    Monitor.Exit(m_packetList);
                }
            }
        }
        //********************************
        //Device upload / stuff code


        private void ProcessData(byte[] buffer, int size)
        {
            // Clamps an oversized count so the loop never indexes past the buffer's end.
            if (size > buffer.Length)
                size = buffer.Length;

            for (int commsChar = 0; commsChar < size; commsChar++)
            {
                byte commsCharByte = buffer[commsChar];

                // Each byte moves a two-state machine. For example, ESC SOF 41 ESC ESC 42 ESC EOF
                // starts a frame at ESC SOF and writes 41. The ESC ESC pair writes one literal
                // ESC, then 42 is written. ESC EOF queues a packet holding 41, ESC, 42.
                switch (m_packetState)
                {
                    case PacketState.LOOKING_FOR_HEADER:
                        {
                            // After an escape outside a frame, only SOF opens a frame. ESC re-arms
                            // the escape, and any other byte drops it.
                            if (m_gotEsc == true)
                            {
                                switch (commsCharByte)
                                {
                                    case StandardPacket.SOF:
                                        {
                                            m_gotEsc = false;
                                            m_packetState = PacketState.DATA_SECTION;
                                            if (m_packet == null)
                                                m_packet = new PacketType();

                                            m_packet.ResetPacket();
                                        }
                                        break;

                                    case StandardPacket.ESC:
                                        {
                                            m_gotEsc = true;
                                        }
                                        break;

                                    default:
                                        m_gotEsc = false;
                                        break;
                                }
                            }
                            else
                            {
                                // Outside a frame every byte but ESC is ignored, so data between
                                // frames is discarded.
                                switch (commsCharByte)
                                {
                                    case StandardPacket.ESC:
                                        {
                                            m_gotEsc = true;
                                        }
                                        break;
                                }
                            }
                        }
                        break;

                    case PacketState.DATA_SECTION:
                        {
                            if (m_gotEsc == true)
                            {
                                // Escaped bytes inside a frame: EOF closes the frame, SOF restarts
                                // it, ESC stands for a literal ESC, and anything else abandons the
                                // frame.
                                switch (commsCharByte)
                                {
                                    case StandardPacket.EOF:
                                        {
                                            m_gotEsc = false;
                                            m_packetState = PacketState.LOOKING_FOR_HEADER;

                                            // A fresh packet is queued, so the working packet can
                                            // be reset for the next frame without reusing the
                                            // queued object.
                                            lock (m_packetList)
                                            {
                                                PacketType packet = new PacketType();
                                                packet.SetPacket(m_packet.GetPacket());
                                                m_packetList.Enqueue(packet);
                                            }
                                        }
                                        break;

                                    // SOF inside a frame discards the partial frame and starts
                                    // over in the same working packet.
                                    case StandardPacket.SOF:
                                        {
                                            m_gotEsc = false;
                                            m_packetState = PacketState.DATA_SECTION;
                                            if (m_packet == null)
                                                m_packet = new PacketType();

                                            m_packet.ResetPacket();
                                        }
                                        break;

                                    case StandardPacket.ESC:
                                        {
                                            m_gotEsc = false;
                                            m_packet.WriteRawByte(commsCharByte);
                                        }
                                        break;

                                    // An unrecognised escape drops the frame. The working packet
                                    // keeps its bytes until the next SOF resets it.
                                    default:
                                        {
                                            m_gotEsc = false;
                                            m_packetState = PacketState.LOOKING_FOR_HEADER;
                                        }
                                        break;
                                }
                            }
                            else
                            {
                                switch (commsCharByte)
                                {
                                    case StandardPacket.ESC:
                                        {
                                            m_gotEsc = true;
                                        }
                                        break;

                                    default:
                                        {
                                            // Ordinary bytes are appended as they arrive. Because
                                            // of the escape state, an ESC byte reaches the packet
                                            // only after another ESC.
                                            m_packet.WriteRawByte(commsCharByte);
                                        }
                                        break;
                                }
                            }
                        }
                        break;
                }
            }
            
        }


        /// <summary>
        /// Writes to the socket when it is connected, otherwise to the serial port if it is open.
        /// Bytes go out exactly as GetPacket returns them, with no framing or escaping added here.
        /// CleanupPacket runs whether or not anything was written.
        /// </summary>
        virtual protected void SendPacket(PacketType packet)
        {
            if (m_socket != null && m_socket.Connected == true)
            {
                if (m_deviceShutdown == false)
                {
                    try
                    {
                        // Each send gets its own args object, disposed in SendSocketCheck, so
                        // sends don't interfere with the single reused receive args.
                        SocketAsyncEventArgs args = new SocketAsyncEventArgs();
                        args.AcceptSocket = m_socket;

                        args.Completed += new EventHandler<SocketAsyncEventArgs>(OnSocketSend);
                        args.SetBuffer(packet.GetPacket(), 0, (int)packet.GetPacketSize());

                        // SendAsync returns false when it finished synchronously. Completed is not
                        // raised in that case, so the result is checked here.
                        if (m_socket.SendAsync(args) == false)
                            SendSocketCheck(args);
                    }
                    catch(Exception exp)
                    {
                        if (ConnectionErrorEvent != null)
                        {
                            if (m_deviceShutdown == false)
                            {
                                ConnectionErrorEvent(this, exp.Message, exp, ConnectionErrorType.FATAL);
                            }
                        }
                    }
                }
            }
            else if (m_serialPort != null && m_serialPort.IsOpen)
            {
                if (m_deviceShutdown == false)
                {
                    try
                    {
                        m_serialPort.Write(packet.GetPacket(), 0, (int)packet.GetPacketSize());
                    }
                    catch (Exception exp)
                    {
                        if(ConnectionErrorEvent != null)
                            ConnectionErrorEvent(this, exp.Message, exp, ConnectionErrorType.FATAL);
                    }
                }
            }

            //Packet clean up! since its been sent
            packet.CleanupPacket();
        }

       

        private void OnSocketSend(object sender, SocketAsyncEventArgs e)
        {
            SendSocketCheck(e);
        }


        /// <summary>
        /// Shared end of both socket send paths. A failed send is reported as fatal unless shutdown
        /// is under way, then the handler is detached and the per-send args disposed.
        /// </summary>
        private void SendSocketCheck(SocketAsyncEventArgs e)
        {
            if (e.SocketError != SocketError.Success)
            {
                if (ConnectionErrorEvent != null && m_deviceShutdown == false)
                    ConnectionErrorEvent(this, e.SocketError.ToString(), null, ConnectionErrorType.FATAL);
            }

            e.UserToken = null;
            e.Completed -= new EventHandler<SocketAsyncEventArgs>(OnSocketSend);
            e.Dispose();
        }


        /// <summary>
        /// Issues the next socket receive. If ReceiveAsync finishes synchronously, ProcessReceive
        /// runs here directly and calls back into this method to continue the loop.
        /// </summary>
        private void InitSocketReceive()
        {
            if (m_socket != null && m_socket.Connected == true)
            {
                if (m_deviceShutdown == false)
                {
                    try
                    {
                        if(m_socket.ReceiveAsync(m_receiveEvent) == false)
                            ProcessReceive(m_receiveEvent);
                    }
                    catch (Exception exp)
                    {
                        if (ConnectionErrorEvent != null)
                        {
                            if (m_deviceShutdown == false)
                            {
                                ConnectionErrorEvent(this, exp.Message, exp, ConnectionErrorType.FATAL);
                            }
                        }
                    }
                }
                else
                {
                    return;
                }
            }
        }


        private void OnSocketReceive(object sender, SocketAsyncEventArgs e)
        {
            ProcessReceive(e);
        }

        /// <summary>
        /// Handles one finished receive: the bytes go to the parser, then the next receive is
        /// issued. An error or a zero-byte result returns early, so receiving stops there.
        /// </summary>
        private void ProcessReceive(SocketAsyncEventArgs e)
        {
            //skip - if connection is closed or awaiting other packets - start again!

            if (e.SocketError == SocketError.Success && e.LastOperation == SocketAsyncOperation.Receive)
            {
                if (e.BytesTransferred > 0)
                {
                    ProcessData(e.Buffer, e.BytesTransferred);
                }
                //If 0 then connection is closed - either remotely cancelled or exception locally.
                else
                {
                    if (ConnectionErrorEvent != null)
                    {
                        // The receive loop ends here; nothing re-arms it unless a socket is
                        // assigned again.
                        ConnectionErrorEvent(this, "Device Shutdown", null, ConnectionErrorType.FATAL);
                    }
                    return;
                }

            }
            else
            {
                if (ConnectionErrorEvent != null && m_deviceShutdown == false)
                {
                    ConnectionErrorEvent(this, e.SocketError.ToString(), null, ConnectionErrorType.FATAL);
                }
                return;
            }

            // Re-arming only after ProcessData returns keeps the next receive from overwriting the
            // buffer while it is still being parsed.
            InitSocketReceive();
        }
    }
    
}
