using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Data;
using DorlaTia.BlackfinCore;

namespace PeopleCounterSetupTool.Converters
{
    /// <summary>
    /// Converter that takes a List of VirtualBlackfins and returns the
    /// total Error count or Warning count as specified in the passed-in
    /// parameter.
    /// </summary>
    public class TotalErrorsAndWarnings : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Errors are counted before warnings, so an entry with both the 0x800000 and 0x400000 bits
        /// counts only as an error.
        /// </summary>
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // A non-null value that is not an IEnumerable of VirtualBlackfin makes vbs null,
                // and the foreach then throws.
                IEnumerable<VirtualBlackfin> vbs = value as IEnumerable<VirtualBlackfin>;
                String fieldParameter = (String)parameter;

                int errors = 0;
                int warnings = 0;

                // For each VirtualBlackfin in the list...
                foreach (VirtualBlackfin vbf in vbs) 
                {
                    // For each log entry in the VirtualBlackfin's device log...
                    Dictionary<uint, LogEntry> deviceLog = vbf.DeviceLog.Entries;
                    foreach (KeyValuePair<uint, LogEntry> item in deviceLog) 
                    {
                        LogEntry entry = item.Value;

                        // If it's an ERROR message, store it
                        if ((entry.Type & 0x800000) == 0x800000)
                        {
                            errors++;
                        }

                        // Else if it's a Warning message, store it
                        else if ((entry.Type & 0x400000) == 0x400000)
                        {
                            // Only these three warning codes are counted; any other entry with the
                            // 0x400000 bit is ignored.
                            if (entry.Type == 0x400003 ||
                                entry.Type == 0x400004 ||
                                entry.Type == 0x400009)
                            {
                                warnings++;
                            }
                        }
                    }
                }

                // The parameter must match exactly and is case-sensitive; any other parameter, or
                // a null value, returns 0.
                if (fieldParameter == "totalerrors")
                {
                    return errors;
                }
                else if (fieldParameter == "totalwarnings")
                {
                    return warnings;
                }
            }

            return 0;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
