namespace CRC
{
    /// <summary>
    /// CRC 8 implementation
    /// </summary>
    internal class CRC8
    {
        /// <summary>
        /// CRC 8 Polynomial.
        /// </summary>
        static ushort CRC8_POLY = 0x8D;

        /// <summary>
        /// CRC8 internal value
        /// </summary>
        byte m_crc;

        /// <summary>
        /// CRC8 static table
        /// </summary>
        static byte[] crcTable = new byte[256];

        /// <summary>
        /// Initialise CRC 8 static table
        /// </summary>
        public static void InitTable()
        {
            // InitTable must run before any PutByte call; until it does, every table entry is
            // zero, so the CRC stays zero.
            for (int i = 0; i < 256; ++i)
            {
                byte crc8 = 0;

                byte i8 = (byte)i;
                crc8 ^= i8;

                for (int j = 0; j < 8; j++)
                {
                    if ((crc8 & 0x80) == 0x80)
                        crc8 = (byte)(crc8 << 1 ^ CRC8_POLY);
                    else
                        crc8 <<= 1;
                }

                crcTable[i] = crc8;
            }
        }

        /// <summary>
        /// Add a byte to the current CRC
        /// </summary>
        ///
        public void PutByte(byte data)
        {
            // m_crc is a byte, so the shift by 8 contributes nothing after the cast, and the new
            // value is just the table entry for data XOR m_crc.
            m_crc = (byte)(m_crc << 8 ^ crcTable[(data ^ m_crc) & 0xFF]);
        }


        /// <summary>
        /// Get crc value
        /// </summary>
        public byte Done()
        {
            // Done returns the value and resets the state to 0, so one instance can be reused for
            // the next message.
            byte crc = m_crc;
            m_crc = 0;
            return crc;

        }

    }

    internal class CRC16
    {
    }
}
