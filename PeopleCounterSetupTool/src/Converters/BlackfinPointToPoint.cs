/*
 * Converts between an observable collection of BlackfinPoint items and a plain list of WPF Point
 * values, in both directions. Each direction builds a new collection and copies X and Y one point
 * at a time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using DorlaTia.BlackfinCore;
using System.Collections.ObjectModel;
using System.Windows;

namespace PeopleCounterSetupTool.Converters
{
    public class BlackfinPointToPoint : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            List<Point> newPointCollection = new List<Point>();

            // A null value, or a value of any other type, fails the as-cast and produces an empty
            // list rather than null.
            ObservableCollection<BlackfinPoint> bPts = (value as ObservableCollection<BlackfinPoint>);

            if (bPts != null)
            {
                foreach (BlackfinPoint pt in bPts)
                {
                    newPointCollection.Add(new Point { X = pt.ThePoint.X, Y = pt.ThePoint.Y });
                }
            }

            return newPointCollection;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            ObservableCollection<BlackfinPoint> blackfinPointCollection = new ObservableCollection<BlackfinPoint>();

            // Only a List<Point> is accepted here, so any other type, or null, produces an empty
            // ObservableCollection.
            List<Point> pointCollection = (value as List<Point>);

            if (pointCollection != null)
            {
                foreach (Point pt in pointCollection)
                {
                    // Only ThePoint is set on each new BlackfinPoint, and it gets a fresh Point
                    // built from the coordinates.
                    blackfinPointCollection.Add(new BlackfinPoint { ThePoint = new Point(pt.X, pt.Y) });
                }
            }

            return blackfinPointCollection;
        }
    }
}
