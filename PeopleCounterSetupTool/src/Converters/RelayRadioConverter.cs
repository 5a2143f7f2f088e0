/*
 * Maps a bool to the checked state of a radio button chosen by the string parameter, and back.
 * With the parameter "High" the value is inverted; with any other parameter, including null, it
 * passes through unchanged. ConvertBack applies the same mapping, so a true from the "High" button
 * is stored as false and a round trip returns the original value.
 */
using System;
using System.Text;

using System.Windows.Data;

namespace PeopleCounterSetupTool.Converters
{
	public class RelayRadioConverter : IValueConverter
	{
		#region IValueConverter Members

		object IValueConverter.Convert(object value, Type targetType, object parameter,	System.Globalization.CultureInfo culture)
		{
            // A null source shows the button unchecked under either parameter.
            if (value != null)
            {
                bool isChecked = (bool)value;
                String tagValue = parameter as String;

                // Example: a source of false with "High" gives true, so the "High" button is
                // checked exactly when the other button is not.
                if (tagValue == "High")
                {
                    if (!isChecked)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    if (isChecked)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }
        }

		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
            String tagValue = parameter as String;
            bool isChecked = (bool)value;

            if (tagValue == "High")
            {
                if (!isChecked)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (isChecked)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
		}

		#endregion
	}
}
