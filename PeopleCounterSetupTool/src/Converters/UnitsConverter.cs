/*
 * Translates a UnitOfMeasurement to a list index and back: METRE is 0 and YARD is 1, and every
 * other value, or null, falls back to 0 or METRE.
 */
using System;
using System.Windows.Data;
using JaldeRix;

namespace PeopleCounterSetupTool.Converters
{
    public class UnitsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Index 0 is the default, so a null value or a unit other than METRE or YARD shows the
            // first entry.
            int index = 0;
            if (value != null)
            {
                UnitOfMeasurement unit = (UnitOfMeasurement)value;
                switch (unit)
                {
                    case UnitOfMeasurement.METRE:
                        index = 0;
                        break;
                    case UnitOfMeasurement.YARD:
                        index = 1;
                        break;
                    default:
                        break;
                }
            }
            return index;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // METRE is both the start value and the default case, so null, -1 or an index past 1
            // all yield METRE.
            UnitOfMeasurement selectedUnits = UnitOfMeasurement.METRE;
            if (value != null)
            {
                int index = (int)value;
                switch (index)
                {
                    case 0:
                        selectedUnits = UnitOfMeasurement.METRE;
                        break;
                    case 1:
                        selectedUnits = UnitOfMeasurement.YARD;
                        break;
                    default:
                        selectedUnits = UnitOfMeasurement.METRE;
                        break;
                }
            }
            return selectedUnits;
        }
    }
}
