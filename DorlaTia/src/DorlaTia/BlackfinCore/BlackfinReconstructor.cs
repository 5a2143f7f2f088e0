/*
 * Reassembles a payload that arrives split across several incoming packets into one packet.
 * Reconstruct reads each packet's header and picks a slot: first one whose stored header matches
 * on command, from, local, priority and to, otherwise a freshly reset free slot. A start packet
 * claims the slot and enables collection, and middle and end packets append their payload bytes
 * through AddPacket. On the end packet, a CRC8 over all collected bytes but the last is compared
 * with that last byte, and on a match GetCompletePacket builds the result and frees the slot. The
 * m_Started and m_Finished flags are shared by all slots, so Reset halts collection for every slot
 * until the next start packet.
 */
using System.Collections.Generic;
using System.IO;

namespace DorlaTia.BlackfinCore
{
    class BlackfinReconstructorData
    {
        public PacketHeader m_header = new PacketHeader();
        public int m_DataSize;
        /// <summary>
        /// Fixed 10000-byte buffer; AddPacket discards the slot once m_DataSize reaches this
        /// length.
        /// </summary>
        public byte[] m_Data = new byte[10000];

        /// <summary>
        /// Set by a start packet; only slots with this false are reused by the second search in
        /// FindReconstructorDataOrEmptyRecon.
        /// </summary>
        public bool m_inUse;

        public void ResetData()
        {
            int I;
            m_header.ResetHeader();
            for (I = 0; I < m_Data.Length; I++)
                m_Data[I] = 0;
            m_DataSize = 0;
            m_inUse = false;
        }
    }

    class BlackfinReconstructor
    {
        private bool m_Started;
        private bool m_Finished;
		private List<BlackfinReconstructorData> m_reconstructorData = new List<BlackfinReconstructorData>();
        private CRC.CRC8 crc = new CRC.CRC8();

        public BlackfinReconstructor()
        {

        }

        ~BlackfinReconstructor()
        {
            m_reconstructorData.Clear();
        }

        /// <summary>
        /// A header match wins even for a slot not in use; an unmatched header gets the first free
        /// slot, reset first; null means the list is empty or every slot is in use without a match.
        /// </summary>
        private BlackfinReconstructorData FindReconstructorDataOrEmptyRecon(PacketHeader header)
        {
            BlackfinReconstructorData rcd;
            PacketHeader tempHeader;

            foreach (var xx in m_reconstructorData)
            {
                rcd = xx;
                tempHeader = rcd.m_header;
                if (tempHeader.Command != header.Command) { continue; }
                if (tempHeader.From != header.From) { continue; }
                if (tempHeader.Local != header.Local) { continue; }
                if (tempHeader.Priority != header.Priority) { continue; }
                if (tempHeader.To != header.To) { continue; }

                return rcd;
            }

            foreach (var xx in m_reconstructorData)
            {
                rcd = xx;
                if (rcd.m_inUse) { continue; }

                rcd.ResetData();
				return rcd;
            }

			return null;
        }

        internal Packet Reconstruct(Packet packet)
        {
            PacketHeader header = packet.GetHeaderIncoming();
            BlackfinReconstructorData recon = FindReconstructorDataOrEmptyRecon(header);

            // Values outside the three handled statuses fall through the switch and return null.
            MultiPacketStatus multiPacketStatus = (MultiPacketStatus)header.MultiStatus;
            switch (multiPacketStatus)
            {
                case MultiPacketStatus.START_OF_MANY:
                    if (recon == null)
                    {
                        recon = new BlackfinReconstructorData();
                        m_reconstructorData.Add(recon);
                    }
                    else
                        recon.ResetData();

                    recon.m_inUse = true;
                    m_Started = true;
                    m_Finished = false;

                    recon.m_header = header;
                    // Clearing the status on the stored header means the packet built by
                    // GetCompletePacket carries status 0.
                    recon.m_header.MultiStatus = 0;
                    AddPacket(recon, packet);
                    break;

                case MultiPacketStatus.ONE_OF_MANY:
                    // Reset only changes the shared flags, so this stops collection for all slots,
                    // not just this one.
                    if (!m_Started)
                    {
                        Reset();
                        break;
                    }
                    
                    if (recon == null)
                    {
                        Reset();
                        break;
                    }
                    AddPacket(recon, packet);
                    break;

                case MultiPacketStatus.END_OF_MANY:
                    if (!m_Started)
                    {
                        Reset();
                        break;
                    }
                    if (recon == null)
                    {
                        Reset();
                        break;
                    }
                    AddPacket(recon, packet);
                    // A free slot found by the second search was just reset with m_inUse false, so
                    // an end packet with no matching start is rejected here.
                    if (!recon.m_inUse || recon.m_DataSize < 1)
                    {
                        Reset();
                        break;
                    }
                    // The last collected byte is the checksum: with 6 bytes collected, bytes 0 to
                    // 4 feed the CRC and byte 5 is compared.
                    byte checksumByte = recon.m_Data[recon.m_DataSize - 1];

                    for (int I = 0; I < recon.m_DataSize - 1; I++)
                    {
                        crc.PutByte(recon.m_Data[I]);
                    }
                    byte checksum = crc.Done();

					if (checksum == checksumByte)
                    {
                        return GetCompletePacket(recon);
                    }
                    else
                    {
                        //We are already done here
                        break;
                    }
            }
            return null;
        }

        private void AddPacket(BlackfinReconstructorData recon, Packet packet)
        {
			PacketHeader head = packet.GetHeaderIncoming();

            if (!m_Started)
                return;
            if (m_Finished)
                return;

			// Reads the packet size less 5 bytes from the packet's read position; an end of stream
			// ends the copy early and keeps the bytes already stored.
			long length = packet.GetPacketSize() - 5;
            try
            {
                for (long i = 0; i < length; i++)
                {
                    // On a full buffer the slot is wiped and collection stops for every slot.
                    if (recon.m_DataSize >= recon.m_Data.Length)
                    {
                        recon.ResetData();
                        Reset();
                        return;
                    }
                    recon.m_Data[recon.m_DataSize++] = packet.ReadByte();
                }
            }
            catch (EndOfStreamException)
            {

            }
        }

        /// <summary>
        /// After this AddPacket ignores all packets until a start packet sets m_Started again.
        /// </summary>
        public void Reset()
        {
            m_Started = false;
            m_Finished = true;
        }

        /// <summary>
        /// Writes the stored header, then every collected byte including the checksum byte, and
        /// rewinds the read pointer so the caller reads from the start; resetting the slot frees it
        /// for reuse.
        /// </summary>
        private Packet GetCompletePacket(BlackfinReconstructorData recon)
        {
            Packet ret = new Packet();
            ret.WriteHeader(recon.m_header, BlackfinConnectionPoint.PRODUCT_ID, false);

            for (int I = 0; I < recon.m_DataSize; I++)
            {
                ret.WriteRawByte(recon.m_Data[I]);
            }
            ret.ResetReadPtr();
            recon.ResetData();

            return ret;
        }
    }
}
