/*
 * Summarises a device log dictionary for the UI in one of three forms chosen by the converter
 * parameter: the number of fatal errors, the number of reported state entries, or the list of
 * formatted text lines for both kinds. Each timestamp counts seconds from the start of 2000 UTC
 * and is printed with the current culture's short date and time. Fatal entries are checked first
 * and skip the state handling. Only three state types produce lines, and all other entries are
 * ignored. A null value or an unknown parameter returns 0.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Data;
using DorlaTia;
using DorlaTia.BlackfinCore;
using System.IO;

namespace PeopleCounterSetupTool.Converters
{
    public class DeviceLogConverter : IValueConverter
    {
        #region IValueConverter Members

        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                Dictionary<uint, LogEntry> logDictionary = (value as Dictionary<uint, LogEntry>);
                List<string> retval = new List<string>();
                string param = (string)parameter;
                int errors = 0;
                int warnings = 0;
                // The texts are read from the translation resources on each call, so the output
                // follows the current UI language.
                string FATAL_ERROR = Translations.Resources.Translations.FATAL_ERROR;
                string SET = Translations.Resources.Translations.SET;
                string CLEAR = Translations.Resources.Translations.CLEAR;
                string STILL_AT = Translations.Resources.Translations.STILL_AT;

                string ID_NOT_CONFIGURED = Translations.Resources.Translations.ID_NOT_CONFIGURED; // 1
                string NODE_NOT_RESPONDING = Translations.Resources.Translations.NODE_NOT_RESPONDING; // 2
                string NODE_NOT_POLLED = Translations.Resources.Translations.NODE_NOT_POLLED; // 3
                string ID_CLASH = Translations.Resources.Translations.ID_CLASH; // 4
                string OVERLAPPING_UNITS = Translations.Resources.Translations.OVERLAPPING_UNITS; // 5
                string EXCESS_VOLTAGE = Translations.Resources.Translations.EXCESS_VOLTAGE; // 6

                string WARNING_LEVEL = Translations.Resources.Translations.WARNING_LEVEL;

                foreach (KeyValuePair<uint, LogEntry> log in logDictionary)
                {
                    LogEntry lg = log.Value;
                    DateTime dt = IxtaRiaToDateTime(lg.TimeStamp);
                    // The 0x00800000 bit marks a fatal error whatever the other bits are. The full
                    // type is shown in hex; for example, 0x00800012 appears as [0x800012].
                    if ((lg.Type & 0x00800000) == 0x00800000) // Fatal error
                    {
                        errors++;
                        retval.Add("[" + dt.ToShortDateString() + " " + dt.ToShortTimeString() + "]" + FATAL_ERROR + " [0x" + lg.Type.ToString("X") + "]");
                        continue;
                    }

                    if ((lg.Type & 0x00400000) == 0x00400000) // States
                    {
                        // Within the state range only 0x00400003, 0x00400004 and 0x00400009 are
                        // reported, as set, clear and still-at lines respectively. Other state
                        // types are neither listed nor counted.
                        if ((lg.Type == 0x00400003) || (lg.Type == 0x00400004) || (lg.Type == 0x00400009))
                        {
                            string output = "[" + dt.ToShortDateString() + " " + dt.ToShortTimeString() + "] ";
                            if (lg.Type == 0x00400003)
                            {
                                output += SET + ": ";
                            }

                            if (lg.Type == 0x00400004)
                            {
                                output += CLEAR + ": ";
                            }

                            if (lg.Type == 0x00400009)
                            {
                                output += STILL_AT + ": ";
                            }

                            int num = 0;
                            MemoryStream ms = new MemoryStream(lg.Data);
                            BinaryReader br = new BinaryReader(ms);
                            // The first four bytes of the entry data hold the condition code, read
                            // little-endian as BinaryReader does. Codes 1 to 6 have fixed texts. A
                            // code of 7 or more shows the warning level text followed by the
                            // number, so 9 gives "[9]". Zero or a negative code adds nothing after
                            // the prefix.
                            num = br.ReadInt32();
                            switch (num)
                            {
                                case 1: output += ID_NOT_CONFIGURED; break;
                                case 2: output += NODE_NOT_RESPONDING; break;
                                case 3: output += NODE_NOT_POLLED; break;
                                case 4: output += ID_CLASH; break;
                                case 5: output += OVERLAPPING_UNITS; break;
                                case 6: output += EXCESS_VOLTAGE; break;
                                default:
                                    {
                                        if (num >= 7)
                                        {
                                            output += WARNING_LEVEL + "[" + num.ToString() + "]";
                                        }
                                        break;
                                    }
                            }

                            // Every reported state line counts as one warning, whatever its
                            // condition code.
                            warnings++;
                            retval.Add(output);
                        }
                    }
                }

                if (param == "errors")
                {
                    return errors;
                }
                else if (param == "warnings")
                {
                    return warnings;
                }
                else if (param == "list")
                {
                    return retval;
                }
            }
            return 0;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// Uses the same epoch as DateTimeConverter: the seconds are added to midnight on 1 January
        /// 2000 UTC.
        /// </summary>
        private DateTime IxtaRiaToDateTime(uint tm)
        {
            DateTime retval = new DateTime(2000, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
            retval = retval.AddSeconds(tm);
            return retval;
        }
    }
}
