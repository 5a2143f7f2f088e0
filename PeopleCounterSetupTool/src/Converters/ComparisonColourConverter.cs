/*
 * Maps a file comparison match status to a partly transparent background brush: green for a match,
 * red for a mismatch and orange for an entry present only in the file. Any other status, and null,
 * produce no brush. The brushes are created again on every call.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using static Helpers.FileOperations;

namespace PeopleCounterSetupTool.Converters
{
    public class ComparisonColourConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // An alpha of 100 out of 255 makes each brush partly transparent.
                Brush greenBrush = new SolidColorBrush(Color.FromArgb(100, 60, 179, 113));
                Brush redBrush = new SolidColorBrush(Color.FromArgb(100, 255, 92, 92));
                Brush orangeBrush = new SolidColorBrush(Color.FromArgb(100, 255, 165, 000));
                Brush whiteBrush = new SolidColorBrush(Color.FromArgb(100, 255, 165, 000));

                // Unboxing requires the bound value to be a MatchStatus, so a value of another
                // type throws here.
                FileCompareResultEntry.MatchStatus m = (FileCompareResultEntry.MatchStatus)value;

                switch (m)
                {
                    case FileCompareResultEntry.MatchStatus.MATCH:
                        {
                            return greenBrush;
                        }
                    case FileCompareResultEntry.MatchStatus.NO_MATCH:
                        {
                            return redBrush;
                        }
                    case FileCompareResultEntry.MatchStatus.FILE_ONLY:
                        {
                            return orangeBrush;
                        }
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The colouring works one way only, and any reverse conversion throws.
            throw new NotImplementedException();
        }
    }
}
