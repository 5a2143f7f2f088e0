/*
 * PacketHeader packs routing and control fields into one 32-bit word, and each property reads or
 * rewrites only its own bit range. Packet, built on StandardPacket, frames outgoing data:
 * WriteHeader puts an ESC SOF pair and the header word first, then WriteFooter encrypts the bytes
 * after them, adds the CRC, stuffs escapes and appends ESC EOF. The header-reading methods cache
 * the word in m_Header, which EncryptDecryptPacket uses as its cipher seed. When m_Header is still
 * zero, EncryptDecryptPacket reads it from the buffer itself.
 */
using System;
using System.Linq;
using System.Text;
using DorbeFen;

namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// PacketHeader Class
    /// BIT			Description
    /// BIT(0-6)	To 			        Destination Device Comms Address
    /// BIT(7-13)	From 		        Source Device Comms Address
    /// BIT(14)		Local		        Packet from a location external to this device
    /// BIT(15-16)	MultiStatus	        Bit 15 set when a multipacket transmission, Bit 16 set when second part of packet stream.
    /// BIT(17-22)	Command		        Command being sent.
    /// BIT(23-26)	Random Sequence	    Random Number Sequence
    /// BIT(27-28)	Priority		    allows packets to be given a relative priority and transmitted first
    /// </summary>

    internal sealed class PacketHeader
    {
        /// <summary>
        /// Packed header word; bits 29-31 are not touched by any property.
        /// </summary>
        public UInt32 m_CommsID;
        /// <summary>
        /// Per-instance generator used only by ResetHeader to fill the Randomiser field.
        /// </summary>
        private Random random = new Random();

        //--------------------------------------------------------
        //--------------------------------------------------------
        private const byte PRIORITY_MASK = 0x3;
        /// <summary>
        /// Priority occupies bits 27-28, so Priority = 2 places 2 &lt;&lt; 27 = 0x10000000 in the
        /// word.
        /// </summary>
        private const Int32 PRIORITY_SHIFT = 27;

        private const byte RANDOM_MASK = 0xF;
        /// <summary>
        /// Four random bits at 23-26, sitting between Priority and Command.
        /// </summary>
        private const Int32 RANDOM_SHIFT = 23;

        private const byte COMMAND_MASK = 0x3F;
        /// <summary>
        /// Six command bits at 17-22 allow command values 0 to 63.
        /// </summary>
        private const Int32 COMMAND_SHIFT = 17;

        private const byte MSTATUS_MASK = 0x3;
        /// <summary>
        /// MultiStatus takes bits 15-16; the cipher seed mask later clears exactly these bits.
        /// </summary>
        private const Int32 MSTATUS_SHIFT = 15;

        private const byte LOCAL_MASK = 0x1;
        private const Int32 LOCAL_SHIFT = 14;

        private const byte FROM_MASK = 0x7F;
        private const Int32 FROM_SHIFT = 7;

        private const byte TO_MASK = 0x7F;
        private const Int32 TO_SHIFT = 0;

        //--------------------------------------------------------
        //--------------------------------------------------------

        public PacketHeader()
        {
            ResetHeader();
        }

        /// <summary>
        /// Takes an already packed word as is, with no randomising, so headers read back from a
        /// buffer keep their sequence bits.
        /// </summary>
        public PacketHeader(UInt32 commsid)
        {
            m_CommsID = commsid;
        }

        public void ResetHeader()
        {
            m_CommsID = 0x0;
            // Next(0, 15) has an exclusive upper bound, so this yields 0 to 14.
            Randomiser = (byte)random.Next(0, 15);
        }

        public UInt32 GetHeader()
        {
            return m_CommsID;
        }

        public byte Priority
        {
            get
            {
                return (byte)((m_CommsID >> PRIORITY_SHIFT) & PRIORITY_MASK);
            }
            set
            {
                // The shifted mask is an int, so it is inverted and then cast unchecked; for
                // example ~(3 << 27) gives 0xE7FFFFFF, which clears only bits 27-28.
                UInt32 mask = unchecked((UInt32)~(PRIORITY_MASK << PRIORITY_SHIFT));
                m_CommsID &= mask;
                // The value is masked before shifting, so out-of-range input wraps instead of
                // spilling into other fields: Priority = 5 stores 1.
                UInt32 temp = (UInt32)((value & PRIORITY_MASK) << PRIORITY_SHIFT);
                m_CommsID |= temp;
            }
        }

        public byte Randomiser
        {
            get
            {
                return (byte)((m_CommsID >> RANDOM_SHIFT) & RANDOM_MASK);
            }
            set
            {
                UInt32 mask = unchecked((UInt32)~(RANDOM_MASK << RANDOM_SHIFT));
                m_CommsID &= mask;
                UInt32 temp = (UInt32)((value & RANDOM_MASK) << RANDOM_SHIFT);
                m_CommsID |= temp;
            }
        }

        public byte Command
        {
            get
            {
                return (byte)((m_CommsID >> COMMAND_SHIFT) & COMMAND_MASK);
            }
            set
            {
                UInt32 mask = unchecked((UInt32)~(COMMAND_MASK << COMMAND_SHIFT));
                m_CommsID &= mask;
                // Command = 0x41 keeps only its low six bits and stores 0x01.
                UInt32 temp = (UInt32)((value & COMMAND_MASK) << COMMAND_SHIFT);
                m_CommsID |= temp;
            }
        }

        public byte MultiStatus
        {
            get
            {
                return (byte)((m_CommsID >> MSTATUS_SHIFT) & MSTATUS_MASK);
            }
            set
            {
                UInt32 mask = unchecked((UInt32)~(MSTATUS_MASK << MSTATUS_SHIFT));
                m_CommsID &= mask;
                UInt32 temp = (UInt32)((value & MSTATUS_MASK) << MSTATUS_SHIFT);
                m_CommsID |= temp;
            }
        }

        public byte Local
        {
            get
            {
                return (byte)((m_CommsID >> LOCAL_SHIFT) & LOCAL_MASK);
            }
            set
            {
                UInt32 mask = unchecked((UInt32)~(LOCAL_MASK << LOCAL_SHIFT));
                m_CommsID &= mask;
                UInt32 temp = (UInt32)((value & LOCAL_MASK) << LOCAL_SHIFT);
                m_CommsID |= temp;
            }
        }

        public byte From
        {
            get
            {
                return (byte)((m_CommsID >> FROM_SHIFT) & FROM_MASK);
            }
            set
            {
                UInt32 mask = unchecked((UInt32)~(FROM_MASK << FROM_SHIFT));
                m_CommsID &= mask;
                // From = 0x85 stores 0x05 at bits 7-13, that is 0x280 in the word.
                UInt32 temp = (UInt32)((value & FROM_MASK) << FROM_SHIFT);
                m_CommsID |= temp;
            }
        }

        public byte To
        {
            get
            {
                return (byte)((m_CommsID >> TO_SHIFT) & TO_MASK);
            }
            set
            {
                UInt32 mask = unchecked((UInt32)~(TO_MASK << TO_SHIFT));
                m_CommsID &= mask;
                UInt32 temp = (UInt32)((value & TO_MASK) << TO_SHIFT);
                m_CommsID |= temp;
            }
        }
    }

    /// <summary>
    /// Note to users to callers of Packet class
    ///
    /// * If sending a packet create the header first, passing the 
    ///   header reference to the contructor. This will cause the packet
    ///   to be given a preamble and header. 
    ///   Write the footer and send.
    /// </summary>

    internal class Packet : StandardPacket
    {
        /// <summary>
        /// Last header word read from the buffer; EncryptDecryptPacket uses it as its seed, and a
        /// zero value makes it reread the header.
        /// </summary>
        private UInt32 m_Header;
        /// <summary>
        /// Marks that framing and a header have been written, which makes
        /// GenerateTransmittablePacket return the packet unchanged.
        /// </summary>
        private bool m_headerWritten;
        /// <summary>
        /// Scratch buffer for turning the two 32-bit key words into one 64-bit value.
        /// </summary>
        byte[] converter = new byte[8];

        public Packet()
        {
            m_headerWritten = false;
        }

        /// <summary>
        /// Copies the written flag but not m_Header, so the copy reads its header again before it
        /// is encrypted.
        /// </summary>
        public Packet(Packet pkt)
            : base(pkt)
        {
            m_headerWritten = pkt.m_headerWritten;
        }

        public Packet(PacketHeader header)
        {
            m_headerWritten = false;
            WriteHeader(header);
        }

        ~Packet()
        {

        }

        /// <summary>
        /// Wraps a packet that has no header yet in ESC SOF ... ESC EOF, doubling each data ESC so
        /// a receiver can tell data from control pairs; data bytes ESC, 0x01 become ESC SOF ESC ESC
        /// 0x01 ESC EOF.
        /// </summary>
        public Packet GenerateTransmittablePacket()
        {
            Packet pkt;
            if (m_headerWritten)
                return this;

            pkt = new Packet();

            ResetReadPtr();
            byte[] buf = GetPacket();
            pkt.WriteRawByte(ESC);
            pkt.WriteRawByte(SOF);
            foreach (byte b in buf)
            {
                pkt.WriteRawByte(b);
                if (b == ESC)
                    pkt.WriteRawByte(ESC);
            }

            pkt.WriteRawByte(ESC);
            pkt.WriteRawByte(EOF);

            return pkt;
        }

        /// <summary>
        /// With writeSOF false only the header word is written, for buffers that already hold the
        /// preamble.
        /// </summary>
        public void WriteHeader(PacketHeader header, byte prodId = BlackfinConnectionPoint.PRODUCT_ID, bool writeSOF = true)
        {
            if (writeSOF)
            {
                WriteRawByte(ESC);
                WriteRawByte(SOF);
            }

            WriteLong(header.GetHeader());
            m_headerWritten = true;
        }

        /// <summary>
        /// Encryption runs before the CRC and the escape stuffing, and the ESC EOF terminator is
        /// appended after stuffing so its ESC is not doubled.
        /// </summary>
        public void WriteFooter()
        {
            //write crc etc
            EncryptDecryptPacket( true );
            GenerateCRC();
            StuffEscapeBytes();
            WriteRawByte(ESC);
            WriteRawByte(EOF);
        }

        /// <summary>
        /// Reads the header from offset 0, so it suits buffers with no ESC SOF preamble, and caches
        /// the word in m_Header.
        /// </summary>
        public PacketHeader GetHeaderIncoming()
        {
            ResetReadPtr();
            m_Header = ReadLong();
            return new PacketHeader(m_Header);
        }

        /// <summary>
        /// Accepts both layouts: if the first two bytes are 0xAA 0xBB the header follows them,
        /// otherwise the read pointer rewinds and the header is taken from byte 0.
        /// </summary>
        public PacketHeader GetAdjustedHeader()
        {
            byte pkt1, pkt2;
            ResetReadPtr();
            pkt1 = ReadByte();
            pkt2 = ReadByte();

            if( pkt1 == 0xAA && pkt2 == 0xBB )
            {
                m_Header = ReadLong();
            } // End of if( pkt1 == 0xAA && pkt2 == 0xBB )
            else
            {
                ResetReadPtr();
                m_Header = ReadLong();
            } // End of Else - if( pkt1 == 0xAA && pkt2 == 0xBB )

            return new PacketHeader(m_Header);
        }

        /// <summary>
        /// Skips the two preamble bytes to read the header, then reads forward from byte 6 until it
        /// reaches the read position saved on entry, which restores that position whenever it was
        /// at least 6.
        /// </summary>
        public PacketHeader GetHeaderOutgoing()
        {
            Int64 bytes;
            int pc;

            bytes = GetCurrentReadPosition();
            ResetReadPtr();
            ReadByte();
            ReadByte();
            m_Header = ReadLong();
            
            PacketHeader ph = new PacketHeader(m_Header);

            for (pc = 6; pc < bytes; )
            {
                ReadByte();
                pc++;
            }
            return ph;
        }

        /// <summary>
        /// Applies a symmetric XOR stream, so the same call undoes itself given the same header.
        /// Encryption starts after the 6-byte preamble and header; decryption starts at byte 4 and
        /// leaves the final byte untouched.
        /// </summary>
        public void EncryptDecryptPacket(bool encrypt)
        {
            UInt32 rand = 0x0;
            UInt32[] key = new UInt32[2];
            UInt32 seed = 0x0;
            byte[] pkt = GetPacket();
            int pos = 0;
            int length = 0;

            if (encrypt)
            {
                pos = 6;                              // packet starts at SOP/SOF (6th byte)
                length = pkt.Length - 6;

                if (length == 0)
                {
                    PacketHeader header = GetHeaderIncoming();
                    if (header.Command != 0)
                    {
                        WriteByte(header.Command);
                        header.Command = (byte)Commands.NESTED_COMMAND;
                    }
                }

                // The header is read after the two preamble bytes, and the read pointer is rewound
                // again afterwards.
                if (m_Header == 0)
                {
                    ResetReadPtr();
                    ReadByte();
                    ReadByte();
                    m_Header = ReadLong();
                    ResetReadPtr();
                }
            }
            else
            {
                pos = 4;
                length = pkt.Length - 5;

                if (m_Header == 0)
                {
                    GetHeaderIncoming();
                }
            }

            rand = m_Header;

            // Keeps bits 0-14 and 17-28 and drops MultiStatus and bits 29-31, so both parts of a
            // multipacket transfer get the same key.
            rand = rand & 0x1ffe7fff;
            // seed is a local zero, so the key is derived on every call unless the masked header
            // is zero.
            if (rand != seed)
            {
                // use INITIAL seed
                for (int i = 0; i < 2; i++)
                {
                    // Two steps of a linear congruential generator in wrapping 32-bit arithmetic
                    // give key[0] and key[1].
                    rand = 1664525 * rand + 1013904223;   // Warning this is ONLY pseudo-random and not secure
                    // add & mult are constants from Numerical Recipes (see www.nr.com)
                    key[i] = rand;
                }
                seed = m_Header;    // update the initial seed
            }


            // encrypt the packet
            Buffer.BlockCopy(key, 0, converter, 0, 8);
            // The 64-bit key is laid out as key[0]'s bytes followed by key[1]'s bytes, the same
            // order the tail loop below uses.
            UInt64 cypher_key = BitConverter.ToUInt64(converter, 0);


            // Every full 8-byte block is XORed with the same 64-bit key; a 13-byte span gives one
            // block here and leaves 5 bytes for the tail.
            while (length >= 8)                   // stream cipher
            {
                UInt64 t, tp;
                tp = BitConverter.ToUInt64(pkt, pos);
                t = tp ^ cypher_key;
                // encrypt current packet using cypher text
                byte[] toBytes = BitConverter.GetBytes(t);

                for (int i = 0; i < 8; i++)
                {
                    pkt[pos + i] = toBytes[i];
                }


                length -= 8;
                pos += 8;
            }

            //pre-crypt the packet
            if (length < 8)
            {
                // The remaining 0-7 bytes are XORed with the first bytes of that same key
                // sequence.
                byte[] t1 = BitConverter.GetBytes(key[0]);
                byte[] t2 = BitConverter.GetBytes(key[1]);

                byte[] t = new byte[8];
                int i;
                for (i = 0; i < 4; i++)
                    t[i] = t1[i];
                for (i = 0; i < 4; i++)
                    t[4 + i] = t2[i];
                for (i = 0; i < length; i++)
                    pkt[pos + i] ^= t[i];

            }
            // Stores the changed copy back into the packet, since only this local buffer was
            // modified.
            SetPacket(pkt);
            pkt = null;
        }
    }
}
