/*
 * Computes the enabled state of flash buttons, using either a unit list or a pending-flash flag
 * depending on the parameter. With "all", the value is a collection of VirtualBlackfin, and the
 * result is true when at least one unit's flash table is not permanent. With "program" or
 * "permanent", the value is a bool and the result is its negation. A null value, or a bool value
 * with any other parameter, returns null.
 */
using System;
using System.Text;
using System.Windows.Data;
using DorlaTia.BlackfinCore;
using System.Collections.ObjectModel;

namespace PeopleCounterSetupTool.Converters
{
    public class buttonStateConverter : IValueConverter
    {
        #region IValueConverter Members

        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                string param = (string)parameter;

                if (param == "all")
                {
                    bool TurnOn = true;
                    int numberNonPermanentFlashsBlocks = 0;
                    ObservableCollection<VirtualBlackfin> blackfinList = value as ObservableCollection<VirtualBlackfin>;
                    // An empty collection leaves the count at zero, so the result is false.
                    for (int i = 0; i < blackfinList.Count; i++)
                    {
                        if (blackfinList[i].FlashTable.Permanent == false)
                        {
                            numberNonPermanentFlashsBlocks++;
                        }
                    }
                    if (numberNonPermanentFlashsBlocks > 0)
                        TurnOn = false;
                    else
                        TurnOn = true;

                    return !TurnOn;
                }

                // Outside "all", the value is unboxed as bool before the parameter is checked, so
                // a value that is not a bool throws here.
                bool isFlashBlockPending = (bool)value;

                if ((param == "program") || (param == "permanent"))
                {
                    // Only enable the buttons when no flash blocks are pending
                    return !isFlashBlockPending;
                }

            }
            return null;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The button state is never written back to the source, and whatever arrives is
            // returned as is.
            return value;
        }

        #endregion

    }
}
