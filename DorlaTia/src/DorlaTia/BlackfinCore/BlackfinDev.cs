/*
 * Holds bindable data for the UI: a count line with its status, vertex count and points; a
 * target's id, mode, status, offsets and position; and a wrapper that compares targets by id. Each
 * class raises PropertyChanged so bound views refresh, but the count line only does so when
 * DataUpdated is called. A static helper converts between DateTime and whole seconds counted from
 * 2000-01-01 00:00 UTC. A plain descriptor records the settings of one event stream request.
 */
using CRC;
using System;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Runtime;
using System.ComponentModel;
using System.Windows;
using System.Collections.ObjectModel;
using IxtaRia;


namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// Its setters store values silently, so a caller fills Status, NumVertices or PointList and
    /// then calls DataUpdated once to refresh all bindings together.
    /// </summary>
    public class FlashCountline : INotifyPropertyChanged
    {
        private Byte status;
        private Byte nVertices;
        public UInt16 lineNumber;
        /// <summary>
        /// Replacing the whole collection through PointList raises nothing until DataUpdated, while
        /// adding or removing items raises the collection's own change events.
        /// </summary>
        private ObservableCollection<BlackfinPoint> m_pointList = new ObservableCollection<BlackfinPoint>();
        public Byte Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }

        public Byte NumVertices
        {
            get
            {
                return nVertices;
            }
            set
            {
                nVertices = value;
            }
        }

        public ObservableCollection<BlackfinPoint> PointList
        {
           get
           {
               return m_pointList;
           }

           set
           {
               m_pointList = value;
           }
        }

        /// <summary>
        /// Raises all three notifications even if only one value changed; lineNumber is a public
        /// field and is not announced.
        /// </summary>
        public void DataUpdated()
        {
            // notify
            NotifyPropertyChanged("Status");
            NotifyPropertyChanged("NumVertices");
            NotifyPropertyChanged("PointList");
           
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(String info)
        {
            // With no subscribers the event is null, and this check lets notifications be raised
            // without throwing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
    

    public class SimpleTargetData : INotifyPropertyChanged
    {
        private UInt16 m_ID;
        private UInt16 m_Mode;
        private Byte m_Status;
        private float m_Dx;
        private float m_Dy;
        private float m_x;
        private float m_y;
        private bool m_updated;
        /// <summary>
        /// The only property here that raises no notification, so bindings to it do not refresh
        /// when it changes.
        /// </summary>
        public bool TargetUpdated
        {
            get { return m_updated; }
            set { m_updated = value;}
        }

        public UInt16 TargetId
        {
            get { return m_ID; }
            set { m_ID = value;
            NotifyPropertyChanged("TargetId");
            }
        }

        public UInt16 TargetMode
        {
            get { return m_Mode; }
            set { m_Mode = value; 
            NotifyPropertyChanged("TargetMode");
            }
        }

        public Byte TargetStatus
        {
            get { return m_Status; }
            set { m_Status = value;
            NotifyPropertyChanged("TargetStatus");
            }
        }

        public float TargetDx
        {
            get { return m_Dx; }
            set { m_Dx = value;
            NotifyPropertyChanged("TargetDx");
            }
        }

        public float TargetDy
        {
            get { return m_Dy; }
            set { m_Dy = value;
            NotifyPropertyChanged("TargetDy");
            }
        }

        public float TargetX
        {
            get { return m_x; }
            set { m_x = value;
            NotifyPropertyChanged("TargetX");
            }
        }

        public float TargetY
        {
            get { return m_y; }
            set { m_y = value;
            NotifyPropertyChanged("TargetY");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }

    public class SimpleTarget : INotifyPropertyChanged
    {
        private SimpleTargetData m_data = new SimpleTargetData();

        /// <summary>
        /// Setting the event to null drops every subscriber at once, so views bound to this target
        /// stop getting its changes.
        /// </summary>
        public void Cleanup() {
            PropertyChanged = null;
        }
        public SimpleTargetData Data
        {
            get
            {
                return m_data;
            }
            set
            {
                m_data = value;
                // Only replacing the whole Data object raises this; changes to fields inside Data
                // raise on SimpleTargetData's own event.
                NotifyPropertyChanged("Data");
            }
        }
        public override bool Equals(object obj)
        {
            if (obj is SimpleTarget) {
                // Two targets are equal when their TargetIds match, even if mode, status or
                // position differ.
                return (this.Data.TargetId == (obj as SimpleTarget).Data.TargetId);
            }
            // For any object that is not a SimpleTarget this falls back to reference equality.
            return base.Equals(obj);
        }
        public override int GetHashCode()
        {
            // Returning the id keeps the hash consistent with Equals; the UInt16 id widens to int
            // without loss.
            return this.Data.TargetId;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    } // End Simple Target
}

namespace IxtaRia
{
    static class IxtaRiaConversion
    {
        private const int IXTARIA_OFFSET = 946684800;


        /// <summary>
        /// Subtract ignores DateTimeKind, so a local time is measured as if it were UTC.
        /// </summary>
        internal static UInt32 DateTimeToIxtaRia(DateTime tm)
        {

            DateTime j2000 = new DateTime(2000, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
            TimeSpan diff = tm.Subtract(j2000);
            // Math.Abs folds dates before 2000 onto later ones: 1999-12-31 23:59:00 and 2000-01-01
            // 00:01:00 both give 60. Convert.ToUInt32 rounds fractional seconds and throws
            // OverflowException past the UInt32 range.
            return (Convert.ToUInt32(Math.Abs(diff.TotalSeconds)));
        }

        internal static DateTime IxtaRiaToDateTime(UInt32 tm)
        {

            DateTime j2000 = new DateTime(2000, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
            // The result has DateTimeKind.Utc; for example 86400 gives 2000-01-02 00:00 UTC.
            return (j2000.AddSeconds(tm));
            

        }
    }
}

namespace DorlaTia.BlackfinCore
{
    /*! \class StreamData
     * \brief private descriptor for Event stream requests
     */
    class StreamData
    {
        public Boolean stream;
        public string desc;
        public Byte commandcode;
        public Byte subcommand;
        public Byte trigger;
        public Byte priority;
        public Byte period;
        public UInt16 timeout;
        public long lastreq;

        /// <summary>
        /// Copies each argument into its field; lastreq starts at 0.
        /// </summary>
        public StreamData(bool _stream, string _desc, Byte _commandcode, Byte _subcommand, Byte _trigger, Byte _priority, byte _period, UInt16 _timeout)
        {
            stream = _stream;
            desc = _desc;
            commandcode = _commandcode;
            subcommand = _subcommand;
            trigger = _trigger;
            priority = _priority;
            period = _period;
            timeout = _timeout;
            lastreq = 0;
        }
    } //StreamData
}
