/*
 * Turns a flash table entry into display text. It looks up the entry's key in
 * BlackfinFlashTable.blackfinIds and decodes the entry's bytes according to the data type listed
 * for that key. Numbers are read from the start of the data and printed with System.Convert, while
 * strings are decoded as UTF-8. A null value, missing data, a zero key size, an unknown key or an
 * unhandled data type all give an empty string.
 */
using System;
using System.Text;
using System.Windows.Data;
using DorlaTia.BlackfinCore;

namespace PeopleCounterSetupTool.Converters
{
    public class FlashEntryToStringConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                BlackfinFlashEntry flashEntry = (value as BlackfinFlashEntry);

                if (flashEntry.Data != null)
                {
                    // in this case we need to parse the text
                    if (flashEntry.KeySize > 0)
                    {
                        // The first id whose identify equals the entry's KeyID decides the data
                        // type, and any later match is never looked at.
                        foreach (BlackfinIds fId in BlackfinFlashTable.blackfinIds)
                        {
                            if (fId.identify == flashEntry.KeyID)
                            {
                                UTF8Encoding encoding = new UTF8Encoding();

                                System.IO.MemoryStream ms = new System.IO.MemoryStream(flashEntry.Data);
                                System.IO.BinaryReader br = new System.IO.BinaryReader(ms);

                                string retval = "";

                                switch (fId.dataType)
                                {
                                    case Flash_Data_Types.SHORT:
                                        {
                                            // Values longer than one byte are read little-endian,
                                            // as BinaryReader does.
                                            ushort idlval = br.ReadUInt16();
                                            retval = System.Convert.ToString(idlval);
                                            break;
                                        }
                                    case Flash_Data_Types.LONG:
                                        {
                                            uint idlval = br.ReadUInt32();
                                            retval = System.Convert.ToString(idlval);
                                            break;
                                        }
                                    case Flash_Data_Types.FLOAT:
                                        {
                                            // A FLOAT entry is read as eight bytes and narrowed to
                                            // float before it is printed.
                                            float idlval = (float)br.ReadDouble();
                                            retval = System.Convert.ToString(idlval);
                                            break;
                                        }
                                    case Flash_Data_Types.STRING:
                                        {
                                            // KeySize minus one bytes are decoded, starting at
                                            // offset 0, so a KeySize of 6 decodes five bytes.
                                            return encoding.GetString(flashEntry.Data, 0, flashEntry.KeySize - 1);
                                        }
                                    case Flash_Data_Types.CHAR:
                                        {
                                            // The signed byte is read as a number, not as a
                                            // character.
                                            sbyte idlval = br.ReadSByte();
                                            retval = System.Convert.ToString(idlval);
                                            break;
                                        }
                                    case Flash_Data_Types.BYTE:
                                        {
                                            byte idlval = br.ReadByte();
                                            retval = System.Convert.ToString(idlval);
                                            break;
                                        }
                                }

                                // Reached for every numeric type. A data type with no case leaves
                                // the text empty.
                                return retval;
                            }
                        }
                    }
                }
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The displayed text is not parsed back, so ConvertBack throws.
            throw new NotImplementedException();
        }
    }
}
