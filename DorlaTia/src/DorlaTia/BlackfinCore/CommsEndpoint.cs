using System;
using System.Collections.Generic;
using CRC;
using DorlaTia;
using Pritara.BlackfinAPI.Interfaces;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Net.Sockets;


namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// Comms deviec Core...
    /// </summary>
    internal sealed class CommsEndpoint : DorbeFen.DeviceMaster<Packet>, IPacketiser
    {
        private BlackfinConnectionPoint connPoint;

       /// <summary>
       /// Connection point exposed for parent objects to do operations on!
       /// </summary>
       public BlackfinConnectionPoint ConnectionPoint
       {
           get { return connPoint; }
           set { connPoint = value; }
       }

       /// <summary>
       /// Constructor.
       /// </summary>
       public CommsEndpoint()
        {
            ConnectionPoint = null;
        }

        /// <summary>
        /// Sends an outgoing packet.
        /// </summary>
        public void AddOutgoingPacket(Packet pkt, IPacketEndPoint origin)
        {
            // The origin argument is not used; every packet goes out through SendPacket.
            SendPacket(pkt);
        }

        /// <summary>
        /// Data processing method.
        /// </summary>
        public System.Collections.Generic.Queue<PacketHeader> ProcessData(byte[] buffer, uint size, IPacketEndPoint origin)
        {
            // This endpoint handles whole packets only, so raw byte processing is refused.
            throw new InvalidOperationException("This method should not be called in Packet Based device layers...");
        }

        /// <summary>
        /// Sink function for incoming comms packets.
        /// </summary>
        protected override void GotPacket(Packet packet)
        {
            // A packet that arrives before ConnectionPoint is set throws instead of being dropped,
            // so the connection must be attached before traffic starts.
            if (ConnectionPoint == null) throw new InvalidOperationException("Cant get a packet from the device if you haven't connected it"); ConnectionPoint.GotPacket(packet);
        }
    }


}
