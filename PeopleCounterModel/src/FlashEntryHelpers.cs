/*
 * Reads and writes typed values in the raw byte payloads of flash entries. Each getter and setter
 * first rejects a null entry or payload, then looks the entry's key up in the flash table to
 * confirm the expected data type, and only then decodes or encodes with BinaryReader or
 * BinaryWriter, which use little-endian order. Getters read from the start of Data. The numeric
 * setters overwrite Data in place through a MemoryStream over the existing array and then set
 * KeySize to the bytes written, while setString replaces Data with a new array. FindFlashEntry
 * locates an entry by key for callers such as CANIOModel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DorlaTia.BlackfinCore;

namespace PeopleCounterModel
{
    internal static class FlashEntryHelpers
    {
        /// <summary>
        /// A linear scan that returns the first entry whose KeyID equals key, or null when none
        /// does. A caller that passes a null result straight to a getter gets an
        /// ArgumentNullException from that getter.
        /// </summary>
        internal static BlackfinFlashEntry FindFlashEntry(this IList<BlackfinFlashEntry> entries, ushort key)
        {
            if (entries == null)
            {
                throw new ArgumentNullException("entries", "FlashEntryHelpers.FindFlashEntry entries can not be null");
            }

            BlackfinFlashEntry found = null;

            foreach (BlackfinFlashEntry entry in entries)
            {
                if (entry.KeyID == key)
                {
                    found = entry;
                    break;
                }
            }
            
            return found;
        }

        /// <summary>
        /// Finds the table row whose identify equals the entry's KeyID and returns whether that
        /// row's dataType matches. A key absent from the table throws instead of returning false,
        /// so every typed getter and setter fails with InvalidOperationException for an unknown
        /// key. The table is scanned on every call.
        /// </summary>
        private static bool isEntryCorrectType(BlackfinFlashEntry entry, Flash_Data_Types dataType)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry","FlashEntryHelpers.isEntryCorrectType entry can not be null");
            }

            bool correctType;
            // Only the first matching row counts, so a key listed twice is judged by its first
            // row.
            foreach (BlackfinIds blackfinID in BlackfinFlashTable.blackfinIds)
            {
                if (blackfinID.identify == entry.KeyID)
                {
                    if (blackfinID.dataType == dataType)
                    {
                        correctType = true;
                    }
                    else
                    {
                        correctType = false;
                    }
                    return correctType;
                }
            }

            //didn't find entry throw exception
            throw new InvalidOperationException("FlashEntryHelpers.isEntryCorrectType entry does not exist in table");
        }

        /// <summary>
        /// Decodes only the first KeySize bytes of Data as UTF-8, ignoring anything past KeySize,
        /// and then trims trailing NUL characters. For example, Data 41 42 00 00 with KeySize 4
        /// gives "AB". A KeySize larger than Data makes the decode throw.
        /// </summary>
        internal static string getString(BlackfinFlashEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry","FlashEntryHelpers.getString Entry can not be null");
            }
            if (entry.Data == null)
            {
                throw new NullReferenceException("FlashEntryHelpers.getString entry.Data can not be null");
            }

            if (!isEntryCorrectType(entry, Flash_Data_Types.STRING))
            {
                throw new InvalidOperationException("FlashEntryHelper.getString entry is not of type string");
            }

            try
            {
                string parsedString = Encoding.UTF8.GetString(entry.Data, 0, entry.KeySize);
                if (parsedString == null)
                {
                    throw new InvalidOperationException("FlashEntryHelpers.getString entry does not contain a string");
                }
                // TrimEnd removes every trailing NUL, so padding after the terminator is dropped
                // too, while NULs inside the text stay.
                return parsedString.TrimEnd('\0');
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Unlike the numeric setters, this replaces Data with a new array sized to the UTF-8 text
        /// plus one terminating zero byte, so Data may start out null and its old size does not
        /// matter. For example, "AB" becomes 41 42 00 with KeySize 3. Lengths above 65535 bytes
        /// wrap when cast to ushort.
        /// </summary>
        internal static void setString(this BlackfinFlashEntry entry, string value)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry", "FlashEntryHelpers.setString Entry can not be null");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value", "FlashEntryHelpers.setString value can not be null");
            }

            if (!isEntryCorrectType(entry, Flash_Data_Types.STRING))
            {
                throw new InvalidOperationException("FlashEntryHelper.setString entry is not of type string");
            }

            try
            {
                List<byte> bytes = new List<byte>();
                bytes.AddRange(Encoding.UTF8.GetBytes(value));
                bytes.Add(0);
                entry.Data = bytes.ToArray();
                // KeySize counts the terminator, so getString decodes it and then trims it away.
                entry.KeySize = (ushort)entry.Data.Length;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the first two bytes as a little-endian signed value, ignoring KeySize. For
        /// example, 34 12 gives 4660 and FF FF gives -1. Data with fewer than two bytes throws
        /// EndOfStreamException.
        /// </summary>
        internal static short getShort(BlackfinFlashEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry", "FlashEntryHelpers.getShort Entry can not be null");
            }
            if (entry.Data == null)
            {
                throw new NullReferenceException("FlashEntryHelpers.getShort entry.Data can not be null");
            }

            if (!isEntryCorrectType(entry, Flash_Data_Types.SHORT))
            {
                throw new InvalidOperationException("FlashEntryHelper.getShort entry is not of type short");
            }

            using (MemoryStream stream = new MemoryStream(entry.Data))
            {
                BinaryReader binReader = new BinaryReader(stream);

                try
                {
                    return binReader.ReadInt16();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads KeySize / 2 values from the start of Data, so an odd KeySize drops its last byte
        /// (KeySize 5 gives two values). A KeySize larger than Data throws EndOfStreamException
        /// partway through.
        /// </summary>
        internal static List<short> getShortList(BlackfinFlashEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry", "FlashEntryHelpers.getShortList Entry can not be null");
            }
            if (entry.Data == null)
            {
                throw new NullReferenceException("FlashEntryHelpers.getShortList entry.Data can not be null");
            }

            if (!isEntryCorrectType(entry, Flash_Data_Types.SHORT))
            {
                throw new InvalidOperationException("FlashEntryHelper.getShortList entry is not of type short");
            }

            using (MemoryStream stream = new MemoryStream(entry.Data))
            {
                BinaryReader binReader = new BinaryReader(stream);

                try
                {
                    List<short> values = new List<short>();
                    for (int i = 0; i < entry.KeySize / 2; i++)
                    {
                        values.Add(binReader.ReadInt16());
                    }

                    return values;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns one byte per unit of KeySize, starting at Data[0]. CANIOModel relies on this
        /// count to decide how many channels exist, and KeySize 0 gives an empty list.
        /// </summary>
        internal static List<byte> getByteList(BlackfinFlashEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry", "FlashEntryHelpers.getByteList Entry can not be null");
            }
            if (entry.Data == null)
            {
                throw new NullReferenceException("FlashEntryHelpers.getByteList entry.Data can not be null");
            }

            if (!isEntryCorrectType(entry, Flash_Data_Types.BYTE))
            {
                throw new InvalidOperationException("FlashEntryHelper.getByteList entry is not of type byte");
            }

            using (MemoryStream stream = new MemoryStream(entry.Data))
            {
                BinaryReader binReader = new BinaryReader(stream);

                try
                {
                    List<byte> values = new List<byte>();
                    for (int i = 0; i < entry.KeySize / 1; i++)
                    {
                        values.Add(binReader.ReadByte());
                    }

                    return values;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// A MemoryStream built over an existing array cannot grow, so Data must already hold at
        /// least two bytes or the write throws NotSupportedException. The first two bytes are
        /// overwritten, later bytes stay as they were, and KeySize becomes 2, so readers that
        /// honour KeySize see only the new value.
        /// </summary>
        internal static void setShort(BlackfinFlashEntry entry, short value)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry", "FlashEntryHelpers.setShort Entry can not be null");
            }
            if (entry.Data == null)
            {
                throw new NullReferenceException("FlashEntryHelpers.setShort entry.Data can not be null");
            }

            if (!isEntryCorrectType(entry, Flash_Data_Types.SHORT))
            {
                throw new InvalidOperationException("FlashEntryHelper.setShort entry is not of type short");
            }

            using (MemoryStream stream = new MemoryStream(entry.Data))
            {
                BinaryWriter binWriter = new BinaryWriter(stream);

                try
                {
                    binWriter.Write(value);
                    // KeySize is set only after the write succeeds, so a throwing write leaves the
                    // old KeySize in place.
                    entry.KeySize = 2;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Writes the values back to back from Data[0]. Data needs room for 2 * count bytes, and
        /// KeySize is set to that number, so three values give 6. An empty list writes nothing and
        /// sets KeySize to 0. A failure partway leaves the earlier values written and KeySize
        /// unchanged, and counts above 32767 wrap in the ushort cast.
        /// </summary>
        internal static void setShortList(BlackfinFlashEntry entry, IList<short> value)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry", "FlashEntryHelpers.setShortList Entry can not be null");
            }
            if (entry.Data == null)
            {
                throw new NullReferenceException("FlashEntryHelpers.setShortList entry.Data can not be null");
            }

            if (!isEntryCorrectType(entry, Flash_Data_Types.SHORT))
            {
                throw new InvalidOperationException("FlashEntryHelper.setShortList entry is not of type short");
            }

            using (MemoryStream stream = new MemoryStream(entry.Data))
            {
                BinaryWriter binWriter = new BinaryWriter(stream);

                try
                {
                    foreach (short shortValue in value)
                    {
                        binWriter.Write(shortValue);
                    }
                    entry.KeySize = (ushort)(2 * value.Count);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Shares the SHORT type check with getShort. The same two bytes are read as unsigned,
        /// so 0xFFFF reads as 65535 rather than -1.
        /// </summary>
        internal static ushort getUShort(BlackfinFlashEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry", "FlashEntryHelpers.getUShort Entry can not be null");
            }
            if (entry.Data == null)
            {
                throw new NullReferenceException("FlashEntryHelpers.getUShort entry.Data can not be null");
            }

            if (!isEntryCorrectType(entry, Flash_Data_Types.SHORT))
            {
                throw new InvalidOperationException("FlashEntryHelper.getUShort entry is not of type short");
            }

            using (MemoryStream stream = new MemoryStream(entry.Data))
            {
                BinaryReader binReader = new BinaryReader(stream);

                try
                {
                    // Only the first two bytes are read, and Data with fewer than two bytes throws
                    // EndOfStreamException.
                    return binReader.ReadUInt16();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Follows the same in-place rule as setShort: Data needs two bytes. 65535 is stored as FF
        /// FF, which getShort reads back as -1.
        /// </summary>
        internal static void setUShort(BlackfinFlashEntry entry, ushort value)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry", "FlashEntryHelpers.setUShort Entry can not be null");
            }
            if (entry.Data == null)
            {
                throw new NullReferenceException("FlashEntryHelpers.setUShort entry.Data can not be null");
            }

            if (!isEntryCorrectType(entry, Flash_Data_Types.SHORT))
            {
                throw new InvalidOperationException("FlashEntryHelper.setUShort entry is not of type short");
            }

            using (MemoryStream stream = new MemoryStream(entry.Data))
            {
                BinaryWriter binWriter = new BinaryWriter(stream);

                try
                {
                    binWriter.Write(value);
                    entry.KeySize = 2;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// LONG is 4 bytes here, read as a little-endian Int32 rather than a 64-bit value.
        /// </summary>
        internal static int getLong(BlackfinFlashEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry", "FlashEntryHelpers.getLong Entry can not be null");
            }
            if (entry.Data == null)
            {
                throw new NullReferenceException("FlashEntryHelpers.getLong entry.Data can not be null");
            }

            if (!isEntryCorrectType(entry, Flash_Data_Types.LONG))
            {
                throw new InvalidOperationException("FlashEntryHelper.getLong entry is not of type long");
            }

            using (MemoryStream stream = new MemoryStream(entry.Data))
            {
                BinaryReader binReader = new BinaryReader(stream);

                try
                {
                    // Only the first four bytes are read, and KeySize is not consulted.
                    return binReader.ReadInt32();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Shares the LONG check and the four-byte width with getLong but reads the bytes as
        /// unsigned, so FF FF FF FF gives 4294967295 instead of -1. Fewer than four bytes throws
        /// EndOfStreamException.
        /// </summary>
        internal static uint getULong(BlackfinFlashEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry", "FlashEntryHelpers.getULong Entry can not be null");
            }
            if (entry.Data == null)
            {
                throw new NullReferenceException("FlashEntryHelpers.getULong entry.Data can not be null");
            }

            if (!isEntryCorrectType(entry, Flash_Data_Types.LONG))
            {
                throw new InvalidOperationException("FlashEntryHelper.getULong entry is not of type long");
            }

            using (MemoryStream stream = new MemoryStream(entry.Data))
            {
                BinaryReader binReader = new BinaryReader(stream);

                try
                {
                    return binReader.ReadUInt32();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Overwrites the first four bytes in place and sets KeySize to 4. Data shorter than four
        /// bytes makes the write throw NotSupportedException and leaves KeySize unchanged.
        /// </summary>
        internal static void setULong(BlackfinFlashEntry entry, uint value)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry", "FlashEntryHelpers.setULong Entry can not be null");
            }
            if (entry.Data == null)
            {
                throw new NullReferenceException("FlashEntryHelpers.setULong entry.Data can not be null");
            }

            if (!isEntryCorrectType(entry, Flash_Data_Types.LONG))
            {
                throw new InvalidOperationException("FlashEntryHelper.setULong entry is not of type long");
            }

            using (MemoryStream stream = new MemoryStream(entry.Data))
            {
                BinaryWriter binWriter = new BinaryWriter(stream);

                try
                {
                    binWriter.Write(value);
                    entry.KeySize = 4;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Writes a 32-bit int to match getLong, so -2 is stored as FE FF FF FF. Data needs four
        /// bytes, and KeySize becomes 4.
        /// </summary>
        internal static void setLong(BlackfinFlashEntry entry, int value)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry", "FlashEntryHelpers.setLong Entry can not be null");
            }
            if (entry.Data == null)
            {
                throw new NullReferenceException("FlashEntryHelpers.setLong entry.Data can not be null");
            }

            if (!isEntryCorrectType(entry, Flash_Data_Types.LONG))
            {
                throw new InvalidOperationException("FlashEntryHelper.setLong entry is not of type long");
            }

            using (MemoryStream stream = new MemoryStream(entry.Data))
            {
                BinaryWriter binWriter = new BinaryWriter(stream);

                try
                {
                    binWriter.Write(value);
                    entry.KeySize = 4;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Data needs 4 * count bytes, and KeySize becomes that number, so five values give 20. A
        /// failure partway leaves the earlier values written and KeySize unchanged, and counts
        /// above 16383 wrap in the ushort cast.
        /// </summary>
        internal static void setLongList(BlackfinFlashEntry entry, IList<int> value)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry", "FlashEntryHelpers.setLongList Entry can not be null");
            }
            if (entry.Data == null)
            {
                throw new NullReferenceException("FlashEntryHelpers.setLongList entry.Data can not be null");
            }

            if (!isEntryCorrectType(entry, Flash_Data_Types.LONG))
            {
                throw new InvalidOperationException("FlashEntryHelper.setLongList entry is not of type long");
            }

            using (MemoryStream stream = new MemoryStream(entry.Data))
            {
                BinaryWriter binWriter = new BinaryWriter(stream);

                try
                {
                    foreach (int longValue in value)
                    {
                        binWriter.Write(longValue);
                    }
                    entry.KeySize = (ushort)(4 * value.Count);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Copies the bytes into the front of Data one at a time and sets KeySize to the count. If
        /// Data is longer than the list, its tail keeps the old bytes, which getByteList ignores
        /// because it reads only KeySize bytes.
        /// </summary>
        internal static void setByteList(BlackfinFlashEntry entry, IList<byte> value)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry", "FlashEntryHelpers.setByteList Entry can not be null");
            }
            if (entry.Data == null)
            {
                throw new NullReferenceException("FlashEntryHelpers.setByteList entry.Data can not be null");
            }

            if (!isEntryCorrectType(entry, Flash_Data_Types.BYTE))
            {
                throw new InvalidOperationException("FlashEntryHelper.setByteList entry is not of type byte");
            }

            using (MemoryStream stream = new MemoryStream(entry.Data))
            {
                BinaryWriter binWriter = new BinaryWriter(stream);

                try
                {
                    foreach (byte byteValue in value)
                    {
                        binWriter.Write(byteValue);
                    }
                    // The cast is to ushort, so a count above 65535 would wrap, though Data would
                    // already have to hold that many bytes.
                    entry.KeySize = (ushort)value.Count;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns Data[0] regardless of KeySize, and an empty Data throws EndOfStreamException.
        /// </summary>
        internal static byte getByte(BlackfinFlashEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry", "FlashEntryHelpers.getByte Entry can not be null");
            }
            if (entry.Data == null)
            {
                throw new NullReferenceException("FlashEntryHelpers.getByte entry.Data can not be null");
            }

            if (!isEntryCorrectType(entry, Flash_Data_Types.BYTE))
            {
                throw new InvalidOperationException("FlashEntryHelper.getByte entry is not of type byte");
            }

            using (MemoryStream stream = new MemoryStream(entry.Data))
            {
                BinaryReader binReader = new BinaryReader(stream);

                try
                {
                    return binReader.ReadByte();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Overwrites only Data[0] and sets KeySize to 1, so an entry that held a byte list reads
        /// back through getByteList as a single byte.
        /// </summary>
        internal static void setByte(BlackfinFlashEntry entry, byte value)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry", "FlashEntryHelpers.setByte Entry can not be null");
            }
            if (entry.Data == null)
            {
                throw new NullReferenceException("FlashEntryHelpers.setByte entry.Data can not be null");
            }

            if (!isEntryCorrectType(entry, Flash_Data_Types.BYTE))
            {
                throw new InvalidOperationException("FlashEntryHelper.setByte entry is not of type byte");
            }

            using (MemoryStream stream = new MemoryStream(entry.Data))
            {
                BinaryWriter binWriter = new BinaryWriter(stream);

                try
                {
                    binWriter.Write(value);
                    entry.KeySize = 1;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads the first four bytes as a little-endian IEEE 754 single, so 00 00 80 3F gives 1.0.
        /// Fewer than four bytes throws EndOfStreamException.
        /// </summary>
        internal static float getFloat(BlackfinFlashEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry", "FlashEntryHelpers.getFloat Entry can not be null");
            }
            if (entry.Data == null)
            {
                throw new NullReferenceException("FlashEntryHelpers.getFloat entry.Data can not be null");
            }

            if (!isEntryCorrectType(entry, Flash_Data_Types.FLOAT))
            {
                throw new InvalidOperationException("FlashEntryHelper.getFloat entry is not of type float");
            }

            using (MemoryStream stream = new MemoryStream(entry.Data))
            {
                BinaryReader binReader = new BinaryReader(stream);

                try
                {
                    return binReader.ReadSingle();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Follows the same in-place rule as the other numeric setters: Data needs four bytes, and
        /// KeySize becomes 4 only after the write succeeds.
        /// </summary>
        internal static void setFloat(BlackfinFlashEntry entry, float value)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry", "FlashEntryHelpers.setFloat Entry can not be null");
            }
            if (entry.Data == null)
            {
                throw new NullReferenceException("FlashEntryHelpers.setFloat entry.Data can not be null");
            }

            if (!isEntryCorrectType(entry, Flash_Data_Types.FLOAT))
            {
                throw new InvalidOperationException("FlashEntryHelper.setFloat entry is not of type float");
            }

            using (MemoryStream stream = new MemoryStream(entry.Data))
            {
                BinaryWriter binWriter = new BinaryWriter(stream);

                try
                {
                    binWriter.Write(value);
                    entry.KeySize = 4;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Data needs 4 * count bytes, so two values give KeySize 8. A failure partway leaves the
        /// earlier values written and KeySize unchanged.
        /// </summary>
        internal static void setFloatList(BlackfinFlashEntry entry, IList<float> value)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry", "FlashEntryHelpers.setFloatList Entry can not be null");
            }
            if (entry.Data == null)
            {
                throw new NullReferenceException("FlashEntryHelpers.setFloatList entry.Data can not be null");
            }

            if (!isEntryCorrectType(entry, Flash_Data_Types.FLOAT))
            {
                throw new InvalidOperationException("FlashEntryHelper.setFloatList entry is not of type float");
            }

            using (MemoryStream stream = new MemoryStream(entry.Data))
            {
                BinaryWriter binWriter = new BinaryWriter(stream);

                try
                {
                    foreach (float floatValue in value)
                    {
                        binWriter.Write(floatValue);
                    }
                    entry.KeySize = (ushort)(4 * value.Count);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }
    }
}
