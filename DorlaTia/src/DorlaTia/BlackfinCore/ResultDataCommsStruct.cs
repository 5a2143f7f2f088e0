/*
 * Wraps a list of unsigned counts for data binding, raising PropertyChanged when the list is
 * replaced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DorlaTia.BlackfinCore
{
    class ResultDataCommsStruct:INotifyPropertyChanged    {
        List<uint> m_counts = new List<uint>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only replacing the whole list raises the notification. Adding to or changing the
        /// existing List&lt;uint&gt; raises no event.
        /// </summary>
        public List<uint> Counts
        {
            get { return m_counts; }
            set { m_counts = value; NotifyPropertyChanged("Counts"); }
        }

        void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }


        public ResultDataCommsStruct()
        {

        }
    }
}
