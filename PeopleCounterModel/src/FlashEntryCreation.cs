/*
 * Builds BlackfinFlashEntry records that pair a 16-bit key with a payload of shorts, 32-bit
 * integers, bytes, floats or a string. Each typed builder checks its input, sets KeyID, computes
 * KeySize in bytes from the element width, allocates Data to that size and passes a trimmed copy
 * of the values to the matching FlashEntryHelpers setter. The single-value and whole-array
 * overloads all lead into the builder that takes a count. The FromString variants parse
 * comma-separated text into an array before calling the whole-array overload.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using DorlaTia.BlackfinCore;

namespace PeopleCounterModel
{
    internal static class FlashEntryCreation
    {
        internal static BlackfinFlashEntry CreateShortArrayFlashEntry(UInt16 key, short[] data)
        {
            // Uses the full array length as the count; data.Length is read here, before the null
            // check in the overload this calls.
            return CreateShortArrayFlashEntry(key, data, data.Length);
        }
        /// <summary>
        /// Only the first numValues elements are stored; a count above data.Length throws
        /// InvalidOperationException, and a smaller count drops the tail.
        /// </summary>
        internal static BlackfinFlashEntry CreateShortArrayFlashEntry(UInt16 key, short[] data, int numValues)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data", "FlashEntryCreation.CreateShortArrayFlashEntry data can not be null");
            }
            if (numValues > data.Length)
            {
                throw new InvalidOperationException("FlashEntryCreation.CreateShortArrayFlashEntry numValues greater than data available");
            }
            BlackfinFlashEntry res = new BlackfinFlashEntry();
            res.KeyID = key;
            // KeySize is the payload size in bytes, two per short, so 3 values give a KeySize of
            // 6.
            res.KeySize = (UInt16)(numValues * 2);
            // Data is allocated to KeySize before the setter is called, so the buffer length
            // matches the byte count.
            res.Data = new Byte[res.KeySize];
            short[] newShorts = new short[numValues];
            // Buffer.BlockCopy counts bytes, not elements, hence numValues * sizeof(short); for 3
            // values it copies 6 bytes into the trimmed array.
            Buffer.BlockCopy(data, 0, newShorts, 0, numValues * sizeof(short));
            // The setter gets a new array holding only the counted values, never the caller's
            // array itself.
            FlashEntryHelpers.setShortList(res, newShorts);

            return res;
        }
        /// <summary>
        /// Wraps one value in a one-element array, giving a 2-byte entry.
        /// </summary>
        internal static BlackfinFlashEntry CreateShortFlashEntry(UInt16 key, short data)
        {
            return CreateShortArrayFlashEntry(key, new short[] { data }, 1);
        }

        internal static BlackfinFlashEntry CreateLongArrayFlashEntry(UInt16 key, Int32[] data)
        {
            return CreateLongArrayFlashEntry(key, data, data.Length);
        }
        internal static BlackfinFlashEntry CreateLongArrayFlashEntry(UInt16 key, Int32[] data, int numValues)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data", "FlashEntryCreation.CreateLongArrayFlashEntry data can not be null");
            }
            if (numValues > data.Length)
            {
                throw new InvalidOperationException("FlashEntryCreation.CreateLongArrayFlashEntry numValues can not be greater than data length");
            }
            BlackfinFlashEntry res = new BlackfinFlashEntry();
            res.KeyID = key;
            // Four bytes per Int32, so 5 values give a KeySize of 20.
            res.KeySize = (UInt16)(numValues * 4);
            res.Data = new Byte[res.KeySize];

            Int32[] newInts = new Int32[numValues];
            // The byte count again scales by element width: 5 values copy 20 bytes.
            Buffer.BlockCopy(data, 0, newInts, 0, numValues * sizeof(Int32));

            FlashEntryHelpers.setLongList(res, newInts);

            return res;
        }
        internal static BlackfinFlashEntry CreateLongFlashEntry(UInt16 key, Int32 data)
        {
            return CreateLongArrayFlashEntry(key, new Int32[] { data }, 1);
        }

        internal static BlackfinFlashEntry CreateByteArrayFlashEntry(UInt16 key, Byte[] data)
        {
            return CreateByteArrayFlashEntry(key, data, data.Length);
        }
        internal static BlackfinFlashEntry CreateByteArrayFlashEntry(UInt16 key, Byte[] data, int numValues)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data", "FlashEntryCreation.CreateByteArrayFlashEntry data can not be null");
            }
            if (numValues > data.Length)
            {
                throw new InvalidOperationException("FlashEntryCreation.CreateByteArrayFlashEntry numValues can not be greater than data length");
            }
            BlackfinFlashEntry res = new BlackfinFlashEntry();
            res.KeyID = key;
            // One byte per value, so KeySize equals numValues.
            res.KeySize = (UInt16)numValues;
            res.Data = new Byte[res.KeySize];

            Byte[] newBytes = new Byte[numValues];
            Buffer.BlockCopy(data, 0, newBytes, 0, numValues);

            FlashEntryHelpers.setByteList(res, newBytes);

            return res;
        }
        internal static BlackfinFlashEntry CreateByteFlashEntry(UInt16 key, Byte data)
        {
            return CreateByteArrayFlashEntry(key, new Byte[] { data }, 1);
        }

        internal static BlackfinFlashEntry CreateFloatArrayFlashEntry(UInt16 key, float[] data)
        {
            return CreateFloatArrayFlashEntry(key, data, data.Length);
        }
        internal static BlackfinFlashEntry CreateFloatArrayFlashEntry(UInt16 key, float[] data, int numValues)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data", "FlashEntryCreation.CreateFloatArrayFlashEntry data can not be null");
            }
            if (numValues > data.Length)
            {
                throw new InvalidOperationException("FlashEntryCreation.CreateFloatArrayFlashEntry numValues can not be greater than data.Length");
            }
            BlackfinFlashEntry res = new BlackfinFlashEntry();
            res.KeyID = key;
            // Floats are four bytes each, sized the same way as the Int32 builder.
            res.KeySize = (UInt16)(numValues * 4);
            res.Data = new Byte[res.KeySize];

            float[] newFloats = new float[numValues];
            Buffer.BlockCopy(data, 0, newFloats, 0, numValues * sizeof(float));

            FlashEntryHelpers.setFloatList(res, newFloats);

            return res;
        }
        internal static BlackfinFlashEntry CreateFloatFlashEntry(UInt16 key, float data)
        {
            return CreateFloatArrayFlashEntry(key, new float[] { data }, 1);
        }

        /// <summary>
        /// Unlike the numeric builders, this does not set KeySize or Data itself; only KeyID is
        /// assigned before FlashEntryHelpers.setString receives the entry.
        /// </summary>
        internal static BlackfinFlashEntry CreateStringFlashEntry(UInt16 key, string data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data", "FlashEntryCreation.CreateStringFlashEntry data can not be null");
            }
            BlackfinFlashEntry res = new BlackfinFlashEntry();
            res.KeyID = key;
            FlashEntryHelpers.setString(res, data);
            return res;
        }

        internal static BlackfinFlashEntry CreateShortFlashEntryFromString(UInt16 key, string data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data", "FlashEntryCreation.CreateShortFlashEntryFromString data can not be null");
            }
            // Accepts only runs of unsigned decimal digits separated by single commas, with no
            // spaces, signs or trailing comma: "1,20,300" passes, while "1, 2" and "-5" are
            // rejected.
            if (!Regex.IsMatch(data, @"^(?:\d+,)*\d+$"))
            {
                throw new InvalidOperationException("FlashEntryCreation.CreateShortFlashEntryFromString data does not match correct format");
            }
            // After the regex check every token is a non-empty digit string, so Split yields no
            // empty entries.
            string[] token = data.Split(',');
            short[] shorts = new short[token.Length];
            for (int i = 0; i < token.Length; ++i)
            {
                // Digits alone can still exceed the short range: "40000" passes the regex, but
                // short.Parse throws OverflowException.
                shorts[i] = short.Parse(token[i]);
            }
            return CreateShortArrayFlashEntry(key, shorts);
        }
        internal static BlackfinFlashEntry CreateByteFlashEntryFromString(UInt16 key, string data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data", "FlashEntryCreation.CreateByteFlashEntryFromString data can not be null");
            }
            if (!Regex.IsMatch(data, @"^(?:\d+,)*\d+$"))
            {
                throw new InvalidOperationException("FlashEntryCreation.CreateByteFlashEntryFromString data does not match correct format");
            }
            string[] token = data.Split(',');
            byte[] bytes = new byte[token.Length];
            for (int i = 0; i < token.Length; ++i)
            {
                // "256" matches the pattern, but byte.Parse throws OverflowException because a
                // byte holds only 0 to 255.
                bytes[i] = byte.Parse(token[i]);
            }
            return CreateByteArrayFlashEntry(key, bytes);
        }

        internal static BlackfinFlashEntry CreateFloatFlashEntryFromString(UInt16 key, string data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data", "FlashEntryCreation.CreateFloatFlashEntryFromString data can not be null");
            }
            // Same layout as the integer pattern, but each number may carry a '.' (\x2E) followed
            // by digits; "1.5,2" passes while ".5" and "1." fail because the dot must sit between
            // digits.
            if (!Regex.IsMatch(data, @"^(?:\d+(?:\x2E?\d+)?,)*\d+(?:\x2E?\d+)?$"))
            {
                throw new InvalidOperationException("FlashEntryCreation.CreateFloatFlashEntryFromString data does not match correct format");
            }
            string[] token = data.Split(',');
            float[] floats = new float[token.Length];
            for (int i = 0; i < token.Length; ++i)
            {
                // InvariantCulture makes '.' the decimal separator whatever the current culture,
                // which matches what the regex allows.
                floats[i] = float.Parse(token[i], CultureInfo.InvariantCulture);
            }
            return CreateFloatArrayFlashEntry(key, floats);
        }
    }
}
