/*
 * Narrows a bound width by a fixed 65 units so a tree view item fits inside the tree view;
 * ConvertBack is not supported.
 */
using System;
using System.Text;
using System.Windows.Data;

namespace PeopleCounterSetupTool.Converters
{
    /// <summary>
    /// Converter to make treeviewitem in camera tab align properly 
    /// with the width of the treeview .
    /// </summary>
    public class TreeViewItemWidthConverter : IValueConverter
    {
        #region IValueConverter Members

        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is parsed from its string form, so any numeric type works. A width of 300
            // gives 235, while zero, negative or NaN widths are returned as they came in.
            double width = double.Parse(value.ToString());
            if (width > 0)
            {
                return width - 65;
            }
            else
            {
                return value;
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
