using System;
using DorbeFen;
using DorlaTia.BlackfinCore;

namespace JaldeRix
{
    partial class Connection
    {
        /// <summary>
        /// A link error from a connection point's endpoint (the sender), passed on as ConnectionError.
        /// </summary>
        private void ConnectionPoint_ConnectionErrorEvent(object sender, string errorString, Exception exp, DeviceMaster<Packet>.ConnectionErrorType errorType)
        {
            CommsEndpoint endpoint = sender as CommsEndpoint;
            if (ConnectionError != null)
                ConnectionError(errorString, errorType == DeviceMaster<Packet>.ConnectionErrorType.FATAL,
                    endpoint != null && endpoint.ConnectionPoint != null ? endpoint.ConnectionPoint : ConnectionPoint);
        }
    }
}
