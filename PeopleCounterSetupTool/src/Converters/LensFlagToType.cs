/*
 * Maps a lens flag byte to the lens angle shown as text, and passes values back unchanged.
 */
using System;
using System.Windows.Data;

namespace PeopleCounterSetupTool.Converters
{
    public class LensFlagToType : IValueConverter
    {
        /// <summary>
        /// The flag codes do not follow angle order; for example, 0x04 is the 90 lens and 0x05 is
        /// the 50 lens.
        /// </summary>
        private enum LENS_TYPE : byte
        {
            LENS_60 = 0x01,
            LENS_50 = 0x05,
            LENS_40 = 0x02,
            LENS_20 = 0x03,
            LENS_90 = 0x04,
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a boxed byte or a LENS_TYPE, otherwise unboxing throws. An
            // unlisted code gives the text "Invalid Lens type".
            LENS_TYPE val = (LENS_TYPE)(value);
            string retval = "";

            switch (val)
            {
                case LENS_TYPE.LENS_20: retval = "20"; break;
                case LENS_TYPE.LENS_40: retval = "40"; break;
                case LENS_TYPE.LENS_50: retval = "50"; break;
                case LENS_TYPE.LENS_60: retval = "60"; break;
                case LENS_TYPE.LENS_90: retval = "90"; break;
                default: retval = "Invalid Lens type"; break;
            }
            return retval;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The display text is not turned back into a flag, and whatever arrives is returned as
            // is.
            return value;
        }
        #endregion
    }
}
