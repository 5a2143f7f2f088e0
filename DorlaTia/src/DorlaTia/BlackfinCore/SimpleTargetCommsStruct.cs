/*
 * Groups a target list, target type, count and tracker value for data binding. PropertyChanged is
 * raised only through the TargetType and TargetList setters.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DorlaTia.BlackfinCore
{
    class SimpleTargetCommsStruct:INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// ObservableCollection raises its own collection events on add and remove. PropertyChanged
        /// fires only when TargetList is assigned a new collection. Writing these public fields
        /// directly, including m_TargetCount and m_TrackerData, which have no properties, raises
        /// nothing.
        /// </summary>
        public ObservableCollection<SimpleTarget> m_SimpleTargetList =new ObservableCollection<SimpleTarget>();
        public byte m_TargetType;
        public int m_TargetCount;
        public ushort m_TrackerData;

        public byte TargetType
        {
            get{return m_TargetType;}
            set { m_TargetType = value; NotifyPropertyChanged("TargetType"); }
        }
        public ObservableCollection<SimpleTarget> TargetList
        {
           get { return m_SimpleTargetList; }
            set { m_SimpleTargetList = value; NotifyPropertyChanged("TargetList"); }
        }

              

        void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }


        public SimpleTargetCommsStruct()
        {

        }

    }
}
