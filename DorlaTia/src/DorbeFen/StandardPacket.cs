/*
 * Builds and parses byte packets held in one in-memory stream that a reader and a writer share, so
 * reads and writes move the same stream position. Multi-byte values are written byte by byte in
 * BitConverter's machine byte order and read back through BinaryReader, which reads little-endian.
 * To send, fields are appended, GenerateCRC appends a checksum byte, and StuffEscapeBytes then
 * doubles escape bytes. To receive, SetPacket loads the bytes, CheckCRC tests the last byte and
 * rewinds, and the read methods take fields in order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;

using CRC;

namespace DorbeFen
{
    class StandardPacket
    {
        private System.IO.MemoryStream m_PacketData;
        private System.IO.BinaryReader m_PacketReader;
        private System.IO.BinaryWriter m_PacketWriter;

        public const byte ESC = 0xAA;
        public const byte SOF = 0xBB;
        public const byte EOF = 0xCC;


        /// <summary>
        /// The same CRC8 instance is fed by both GenerateCRC and CheckCRC.
        /// </summary>
        private CRC8 crc = new CRC8();

        public StandardPacket()
        {
            m_PacketData = new System.IO.MemoryStream(100);
            m_PacketReader = new System.IO.BinaryReader(m_PacketData);
            m_PacketWriter = new System.IO.BinaryWriter(m_PacketData);


        }

        /// <summary>
        /// Rewinding the source first makes CopyTo take every byte. The copy's position ends at its
        /// end, so new writes append and reads need ResetReadPtr first. The source is left
        /// positioned at its end.
        /// </summary>
        public StandardPacket(StandardPacket pkt)
        {
            m_PacketData = new System.IO.MemoryStream();
            pkt.ResetReadPtr();

            pkt.m_PacketData.CopyTo(m_PacketData);

            m_PacketReader = new System.IO.BinaryReader(m_PacketData);
            m_PacketWriter = new System.IO.BinaryWriter(m_PacketData);
        }


#region Writers
        public void WriteRawByte(byte b)
        {
            this.m_PacketWriter.Write(b);
        }

        public void WriteByte(byte b)
        {
            WriteRawByte(b);
        }

        /// <summary>
        /// On a little-endian machine 0x1234 is written as 0x34 then 0x12, which is the order
        /// ReadShort expects.
        /// </summary>
        public void WriteShort(ushort s)
        {
            byte[] data = BitConverter.GetBytes(s);

            for (int i = 0; i < data.Length; i++)
            {
                WriteByte(data[i]);
            }
        }

        public void WriteShort(short s)
        {

            byte[] data = BitConverter.GetBytes(s);

            for (int i = 0; i < data.Length; i++)
            {
                WriteByte(data[i]);
            }
        }

        public void WriteLong(uint l)
        {
            byte[] data = BitConverter.GetBytes(l);

            for (int i = 0; i < data.Length; i++)
            {
                WriteByte(data[i]);
            }
        }
#endregion Writers





#region Readers
        public byte ReadByte()
        {
            return m_PacketReader.ReadByte();
        }

        public ushort ReadShort()
        {
            return m_PacketReader.ReadUInt16();
        }

        public uint ReadLong()
        {
            return m_PacketReader.ReadUInt32();
        }

        public ulong ReadLongLong()
        {
            return m_PacketReader.ReadUInt64();
        }

        /// <summary>
        /// Four bytes are taken through ReadByte and converted in machine byte order, so the read
        /// position advances by four.
        /// </summary>
        public float ReadSingleFloat()
        {
            byte[] data = new byte[4];

            for (int i = 0; i < 4; i++)
            {
                data[i] = ReadByte();
            }

            return BitConverter.ToSingle(data, 0);

        }

#endregion Readers

        /// <summary>
        /// Writing starts at offset 0 and overwrites. A longer earlier packet keeps its trailing
        /// bytes and its Length. The position ends after the new bytes, so call ResetReadPtr before
        /// reading.
        /// </summary>
        public void SetPacket(byte[] packetData)
        {
            m_PacketData.Seek(0, System.IO.SeekOrigin.Begin);
            m_PacketData.Write(packetData, 0, packetData.Length);
        }
        /// <summary>
        /// The first byte is copied unchanged, and every later ESC is written twice. For example,
        /// BB 01 AA 05 becomes BB 01 AA AA 05. The result is never shorter than the snapshot, so
        /// overwriting from offset 0 replaces all old bytes. An empty packet throws at
        /// packetdata[0].
        /// </summary>
        public void StuffEscapeBytes()
        {
            byte[] packetdata = GetPacket();
            m_PacketData.Seek(0, System.IO.SeekOrigin.Begin);

            m_PacketData.WriteByte(packetdata[0]);

            for(int i = 1; i < packetdata.Length; i++)
            {
                byte value = packetdata[i];

                if (ESC == value)
                    m_PacketData.WriteByte(ESC);

                m_PacketData.WriteByte(value);
            }
        }

        public byte[] GetPacket()
        {
            return m_PacketData.ToArray();
        }

        public long GetPacketSize()
        {
            return m_PacketData.Length;
        }


        public long GetCurrentReadPosition()
        {
            return m_PacketData.Position;
        }

        /// <summary>
        /// Every byte except the last goes through the CRC, and the result is compared with the
        /// last byte. The read pointer is rewound afterwards. An empty packet throws when indexing
        /// data.Length-1.
        /// </summary>
        public bool CheckCRC()
        {
            byte[] data = m_PacketData.ToArray();
            byte CRC_PCK = 0, calc_CRC = 0;
            bool crcValid = false;
            for (int i =0; i < data.Length-1; i++)
            {
                crc.PutByte(data[i]);
            }

            CRC_PCK = data[data.Length-1];
            calc_CRC = crc.Done();
            ResetReadPtr();
            crcValid = (calc_CRC == CRC_PCK);
            return crcValid;    
        }

        public void ResetReadPtr()
        {
            this.m_PacketReader.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
        }

        /// <summary>
        /// After this call all three fields are null, so every other member throws until
        /// ResetPacket runs. A second call does nothing.
        /// </summary>
        public void CleanupPacket()
        {
            if (this.m_PacketData != null)
            {
                this.m_PacketReader.Close();
                this.m_PacketWriter.Close();
                this.m_PacketData.Close();
                this.m_PacketData.Dispose();
                this.m_PacketReader = null;
                this.m_PacketWriter = null;
                this.m_PacketData = null;
            }
            
        }

        /// <summary>
        /// Leaves an empty stream with fresh reader and writer at position 0.
        /// </summary>
        public void ResetPacket()
        {
            CleanupPacket();
            m_PacketData = new System.IO.MemoryStream();
            m_PacketReader = new System.IO.BinaryReader(m_PacketData);
            m_PacketWriter = new System.IO.BinaryWriter(m_PacketData);
        }

        /// <summary>
        /// The checksum covers the bytes from index 2 to the end and is written at the current
        /// position. For a 5-byte packet, bytes 2–4 are summed and the CRC becomes byte 5 if the
        /// position is at the end.
        /// </summary>
        public void GenerateCRC()
        {
            byte[] arr = this.m_PacketData.ToArray();

            for (int i = 2; i < arr.Length; i++)
            {
                crc.PutByte(arr[i]);
            }
            this.WriteByte(crc.Done());
        }
    }
}
