/*
 * Converts whole-number lengths held in centimetres into the unit selected in
 * GlobalData.CurrentUnitsOfMeasurement for display, and converts them back again. Convert rounds
 * centimetres up to whole inches, and ConvertBack rounds inches down to whole centimetres. Both
 * round the magnitude first and then put the sign back, so negative values mirror positive ones. A
 * parameter of "listbox" makes Convert return text with a unit suffix instead of a number. Any
 * value that is not an optional minus followed by digits is returned unchanged.
 */
using System;
using System.Text;
using System.Windows.Data;
using System.Text.RegularExpressions;
using Global;
using JaldeRix;

namespace PeopleCounterSetupTool.Converters
{
    public class CmToInchConverter : IValueConverter
    {
        #region IValueConverter Members

        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unit is read on every call, so a binding only shows a changed unit once it is
            // evaluated again.
            UnitOfMeasurement _measurement = GlobalData.CurrentUnitsOfMeasurement;
            string identify = (parameter as string);

            // Text such as "12.5" or "abc" fails this pattern and is handed back unchanged,
            // without any conversion.
            if (Regex.IsMatch(Convert.ToString(value), @"^-?\d+$"))
            {
                if (value != null)
                {
                    if (_measurement == UnitOfMeasurement.METRE)
                    {
                        int cm = Convert.ToInt32(value);
                        if (identify == "listbox")
                        {
                            return cm.ToString() + "  cm";
                        }
                        else
                        {
                            return cm;
                        }
                    }
                    else
                    {
                        double cm = Convert.ToDouble(value);
                        bool isNeg = false;
                        if (cm < 0)
                        {
                            isNeg = true;
                            cm = Math.Abs(cm);
                        }
                        // The absolute value is rounded up. For example, 10 cm gives 3.937, which
                        // becomes 4 inches, and -10 cm becomes 4 and then -4. Negative values
                        // therefore round away from zero just as positive ones do.
                        int inches = Convert.ToInt32(Math.Ceiling(cm * 0.39370078740157477));
                        if (isNeg)
                        {
                            inches *= -1;
                        }

                        if (identify == "listbox")
                        {
                            return inches.ToString() + "  inches";
                        }
                        else
                        {
                            return inches;
                        }
                    }
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return value;
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            UnitOfMeasurement _measurement = GlobalData.CurrentUnitsOfMeasurement;

            if (Regex.IsMatch(Convert.ToString(value), @"^-?\d+$"))
            {
                if (value != null)
                {
                    if (_measurement == UnitOfMeasurement.METRE)
                    {
                        // In metric mode the text is only parsed as an integer, not scaled.
                        return Convert.ToInt32(value);
                    }
                    else
                    {
                        double inches = Convert.ToDouble(value);
                        bool isNeg = false;
                        if (inches < 0)
                        {
                            inches = Math.Abs(inches);
                            isNeg = true;
                        }
                        // For example, 4 inches gives 10.16, which floors to 10 cm. A round trip
                        // need not return the start value: 11 cm shows as 5 inches, and 5 inches
                        // comes back as 12 cm.
                        int cm = Convert.ToInt32(Math.Floor(inches * 2.54));
                        if (isNeg)
                        {
                            cm *= -1;
                        }
                        return cm;
                    }
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return value;
            }
        }
        #endregion
    }
}
