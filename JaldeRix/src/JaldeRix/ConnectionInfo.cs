/*
 * Holds an IP address, a serial port name, and socket or serial port objects as settable
 * properties, with no validation.
 */
using System.Net.Sockets;
using DorlaTia.BlackfinCore;
using System.IO.Ports;

namespace JaldeRix
{
    public class ConnectionInfo
    {
        public string IPAddress { get; set; }
        internal BlackfinConnectionPoint ConnectionPoint { get; set; }
        public string SerialPortName { get; set; }
        public SerialPort SerialPort { get; set; }
        public Socket Socket { get; set; }
    }
}
