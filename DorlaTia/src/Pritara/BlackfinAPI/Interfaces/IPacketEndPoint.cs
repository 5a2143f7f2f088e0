/*
 * Contract for a packet consumer: it holds a packetiser, takes packets, and carries a removal
 * mark.
 */
using DorlaTia.BlackfinCore;

namespace Pritara.BlackfinAPI.Interfaces
{
    interface IPacketEndPoint
    {
        IPacketiser CommsPacketiser { get;set; }
        void ProcessPacket(Packet pkt);
        bool EndPointLinkToID(byte id);
        bool MarkForRemoval { get; set; }
    }


}
