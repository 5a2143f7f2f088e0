/*
 * Contract that turns received bytes into a queue of packet headers and takes outgoing packets,
 * each tagged with an origin end point.
 */
using System.Collections.Generic;
using DorlaTia.BlackfinCore;

namespace Pritara.BlackfinAPI.Interfaces
{
    interface IPacketiser
    {
        Queue<PacketHeader> ProcessData(byte[] buffer, uint size, IPacketEndPoint origin);
        void AddOutgoingPacket(Packet pkt, IPacketEndPoint origin);
    }
}
