/*
 * Converts a count of seconds since midnight on 1 January 2000 UTC into a DateTime, and converts
 * it back.
 */
using System;
using System.Text;
using System.Windows.Data;

namespace PeopleCounterSetupTool.Converters
{
    public class DateTimeConverter : IValueConverter
    {
        #region IValueConverter Members

        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // The value must fit in a uint, which covers roughly 136 years from the epoch. A
                // null value gives null.
                uint time = Convert.ToUInt32(value);
                DateTime retval = new DateTime(2000, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
                retval = retval.AddSeconds(time);
                return retval;
            }
            return null;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DateTime val = (DateTime)(value);
            DateTime retVal = new DateTime(2000, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
            TimeSpan ts = (val - retVal);
            // Because of Math.Abs, a date before 2000 maps to the same count as the date equally
            // far after it. The value must be a boxed DateTime.
            return Convert.ToUInt32(Math.Abs(ts.TotalSeconds));
        }

        #endregion
    }
}
