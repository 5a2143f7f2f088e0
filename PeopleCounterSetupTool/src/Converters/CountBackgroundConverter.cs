/*
 * Chooses a background brush for a count view model, a count line view model or a counter view
 * model, based on the line register it relates to. Each of the three kinds is reduced to a counter
 * model and a line model. A counter view model of type BASIC_LINE has no line of its own, so it
 * gets a line model built from the first L operand in its script. Only BASIC_LINE counters, or a
 * line whose counter model is null, receive a line colour. Everything else receives the "Pritara
 * White" resource brush.
 */
using System;
using System.Windows.Data;
using PeopleCounterSetupTool.ViewModels;
using System.Windows.Media;
using System.Windows;
using PeopleCounterModel;
using Global;

namespace PeopleCounterSetupTool.Converters
{
    /// <summary>
    /// This class takes a count and colour codes it to its respective line
    /// </summary>
    public class CountBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is tried as each of the three view model types, and the first non-null
            // result, in the order checked below, decides how the models are found.
            IndividualCountViewModel _ct = value as IndividualCountViewModel;
            IndividualCountLineViewModel _line = value as IndividualCountLineViewModel;
            IndividualCounterViewModel _counter = value as IndividualCounterViewModel;
            IndividualCounterModel _ctrModel = null;
            IndividualCountLineModel _lineModel = null;
            SolidColorBrush returnBrush = new SolidColorBrush();
            // This is the fallback brush. It is returned for unknown value types, for counters
            // that are not BASIC_LINE, and for register numbers missing from the switch below.
            returnBrush = Application.Current.Resources["Pritara White"] as SolidColorBrush; ;

            if (_ct != null)
            {
                _ctrModel = _ct.Counter;
                _lineModel = _ct.Line;
            }
            else if (_line != null)
            {
                _ctrModel = _line.CounterModel;
                _lineModel = _line.Model;
            }
            else if (_counter != null)
            {
                _ctrModel = _counter.Model;
                if (_ctrModel.CounterType == AvailableCounterTypes.BASIC_LINE)
                {
                    // The line is taken from the first operand of type L in the script's first
                    // stack, so the script is expected to hold at least one stack with an L
                    // operand.
                    ushort balancedPairNumber = (ushort)(
                        _ctrModel.CounterScript.GetAllStacks()[0].GetOperandsByType(CounterScriptOperand.OP.L)[0].OperandIndex);

                    // The operand index is used as an offset from REG_BAL_CT1, and the sum is cast
                    // back to ushort. The string "1" is passed to the constructor as given.
                    _lineModel = new IndividualCountLineModel((ushort)(GlobalData.REG_BAL_CT1 + balancedPairNumber),
                                                              "1");
                }
            }
            else
            {
                return returnBrush;
            }

            // white if counter is not balanced
            if (_ctrModel != null)
            {
                // A counter that is not BASIC_LINE gets white here even if a line model was found
                // for it.
                if (_ctrModel.CounterType != AvailableCounterTypes.BASIC_LINE)
                {
                    return returnBrush;
                }
            }
            
            // assign colour to counter based on the line register it is bound to
            if (_lineModel != null)
            {
                switch (_lineModel.Number)
                {
                    case GlobalData.REG_CT1:
                    case GlobalData.REG_BAL_CT1:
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
            }
            return returnBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A brush cannot be mapped back to a count, so ConvertBack throws.
            throw new NotSupportedException();
        }
    }
}
