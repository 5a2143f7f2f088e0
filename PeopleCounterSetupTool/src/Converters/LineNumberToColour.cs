using System;
using System.Windows.Data;
using System.Windows.Media;
using Global;
using System.Windows;

namespace PeopleCounterSetupTool.Converters
{
    public class LineNumberToColour : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed ushort. Unboxing any other numeric type, such as an int,
            // throws here.
            ushort lineNumber = (ushort)value;
            // A SolidColorBrush created without a colour has a fully transparent Color, so an
            // unknown register draws nothing visible.
            SolidColorBrush returnBrush = new SolidColorBrush();

            // Every case label is a constant from GlobalData, so the register values must stay
            // distinct for this switch to compile.
            switch (lineNumber)
            {
                case GlobalData.REG_CT1:
                case GlobalData.REG_BAL_CT1:
                    // If the key is missing, or the resource is not a SolidColorBrush, the as-cast
                    // returns null and the binding gets no brush.
                    returnBrush = Application.Current.Resources["Line1"] as SolidColorBrush; ;
                    break;

                case GlobalData.REG_CT2:
                case GlobalData.REG_BAL_CT2:
                    returnBrush = Application.Current.Resources["Line2"] as SolidColorBrush; ;
                    break;

                case GlobalData.REG_CT3:
                case GlobalData.REG_BAL_CT3:
                    returnBrush = Application.Current.Resources["Line3"] as SolidColorBrush; ;
                    break;

                case GlobalData.REG_CT4:
                case GlobalData.REG_BAL_CT4:
                    returnBrush = Application.Current.Resources["Line4"] as SolidColorBrush; ;
                    break;

                case GlobalData.REG_CT5:
                case GlobalData.REG_BAL_CT5:
                    returnBrush = Application.Current.Resources["Line5"] as SolidColorBrush; ;
                    break;

                case GlobalData.REG_CT6:
                case GlobalData.REG_BAL_CT6:
                    returnBrush = Application.Current.Resources["Line6"] as SolidColorBrush; ;
                    break;

                case GlobalData.REG_CT7:
                case GlobalData.REG_BAL_CT7:
                    returnBrush = Application.Current.Resources["Line7"] as SolidColorBrush; ;
                    break;

                case GlobalData.REG_CT8:
                case GlobalData.REG_BAL_CT8:
                    returnBrush = Application.Current.Resources["Line8"] as SolidColorBrush; ;
                    break;

                case GlobalData.REG_BAL_CT9:
                    returnBrush = Application.Current.Resources["Line9"] as SolidColorBrush; ;
                    break;

                case GlobalData.REG_BAL_CT10:
                    returnBrush = Application.Current.Resources["Line10"] as SolidColorBrush; ;
                    break;

                case GlobalData.REG_BAL_CT11:
                    returnBrush = Application.Current.Resources["Line11"] as SolidColorBrush; ;
                    break;

                case GlobalData.REG_BAL_CT12:
                    returnBrush = Application.Current.Resources["Line12"] as SolidColorBrush; ;
                    break;

                case GlobalData.REG_BAL_CT13:
                    returnBrush = Application.Current.Resources["Line13"] as SolidColorBrush; ;
                    break;

                case GlobalData.REG_BAL_CT14:
                    returnBrush = Application.Current.Resources["Line14"] as SolidColorBrush; ;
                    break;

                case GlobalData.REG_BAL_CT15:
                    returnBrush = Application.Current.Resources["Line15"] as SolidColorBrush; ;
                    break;

                case GlobalData.REG_BAL_CT16:
                    returnBrush = Application.Current.Resources["Line16"] as SolidColorBrush; ;
                    break;
            }
            return returnBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A colour cannot be turned back into a register number, so ConvertBack throws.
            throw new NotSupportedException();
        }

        #endregion
    }
}
