/*
 * Wraps a WPF Point in an object that raises PropertyChanged whenever the point is assigned, so
 * data bindings to ThePoint pick up the new value.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Media.Media3D;
namespace DorlaTia.BlackfinCore
{
    public class BlackfinPoint : INotifyPropertyChanged
    {
        private Point thePoint = new Point(0.0,0.0);
        public Point ThePoint
        {
            get
            {
                return thePoint;
            }

            set
            {
                thePoint = value;
                // Raised on every assignment, even when the new point equals the stored one.
                NotifyPropertyChanged("ThePoint");
            }

        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        

    }

}
