using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO.Ports;
using System.Threading;
using System.ComponentModel;
using System.Net.Sockets;


namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// Container for a log entry. Stores type and timestamp plus raw data.
    /// The object that you should work with is the stringMessage.
    /// </summary>
	public class LogEntry   
    {
        private uint m_timeStamp;
        private uint m_type;
        private uint m_size;
        private byte[] m_data;
        private string m_stringMessage;


        public uint TimeStamp
        {
            get { return m_timeStamp; }
            set { m_timeStamp = value; }
        }

        public uint Type
        {
            get { return m_type; }
            set { m_type = value; }
        }
        public uint Size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        /// <summary>
        /// The raw payload is internal. Outside this assembly, StringMessage is the readable form.
        /// </summary>
        internal byte[] Data
        {
            get { return m_data; }
            set { m_data = value; }
        }

        /// <summary>
        ///  You should use this, it is human readable.
        /// This string is auto fromatted based on the 
        /// type, and should be a unicode string (hopefully!)
        /// </summary>
        public string StringMessage
        {
            get { return m_stringMessage; }
            set { m_stringMessage = value; }
        }
    }

    /// <summary>
    /// LogData class houses all LogEntries and collects them into a single
    /// list ready for LogData.
    /// 
    /// Allows the use to query what types of log entry where available and display
    /// only the requested log data.
    /// </summary>
	internal class LogData : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members
        private PropertyChangedEventHandler m_PropertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // The subscription is added without a lock. If another thread swaps the delegate
                // between the read and the exchange, CompareExchange returns the newer value and
                // the loop retries on it.
                var handler1 = m_PropertyChanged;
                PropertyChangedEventHandler handler2;
                do
                {
                    handler2 = handler1;
                    var handler3 = (PropertyChangedEventHandler)Delegate.Combine(handler2, value);
                    handler1 = System.Threading.Interlocked.CompareExchange(ref m_PropertyChanged, handler3, handler2);
                }
                while (handler1 != handler2);
            }
            remove
            {
                // Uses the same lock-free retry as add, with Delegate.Remove in place of Combine.
                var handler1 = m_PropertyChanged;
                PropertyChangedEventHandler handler2;
                do
                {
                    handler2 = handler1;
                    var handler3 = (PropertyChangedEventHandler)Delegate.Remove(handler2, value);
                    handler1 = System.Threading.Interlocked.CompareExchange(ref m_PropertyChanged, handler3, handler2);
                }
                while (handler1 != handler2);
            }
        }
        /// <summary>
        /// Fire an event to indicate the Log data has been updated
        /// </summary>
        public void EntryUpdated()
        {
            // A single property name covers the whole log, so listeners reload all entries instead
            // of a single one.
            NotifyPropertyChanged("LogData");
        }
#pragma warning disable 169
        private void NotifyPropertyChanged(String info)
        {
            // Handlers run synchronously on the thread that changed the value.
            if (m_PropertyChanged != null)
            {
                m_PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
#pragma warning restore
        #endregion

        /// <summary>
        /// releases the resource for the log data class
        /// </summary>
        public void Cleanup()
        {
            //free all of the entries.
            if(m_entries != null)
            {
                // Drops each entry's raw bytes before the dictionary is cleared.
                foreach (KeyValuePair<uint, LogEntry> key in m_entries)
                {
                    if (key.Value != null)
                    {
                        if(key.Value.Data != null)
                        {
                            key.Value.Data = null;
                        }
                    }
                }
                m_entries.Clear();
                // After cleanup Entries returns null until a new dictionary is assigned, so
                // callers must check it.
                m_entries = null;
            }
        }

        /// <summary>
        /// Entries are keyed by their log entry number.
        /// </summary>
        private Dictionary<uint, LogEntry> m_entries = new Dictionary<uint, LogEntry>();

        public Dictionary<uint, LogEntry> Entries
        {
            get
            {
                return m_entries;
            }
            set
            {
                m_entries = value;
            }
        }

        private uint nextEntry;
        private uint firstEntry;
        private uint oldestEntry;

        /// <summary>
        /// The next entry number to be used. Set to 0 if the log buffer has no data.
        /// </summary>
        public uint NextEntry
        {
            get { return nextEntry; }
            set { nextEntry = value; }
        }
        /// <summary>
        /// The first entry available in the log buffer.
        /// </summary>
        public uint FirstEntry
        {
            get { return firstEntry; }
            set { firstEntry = value; }
        }
        /// <summary>
        /// The oldest entry in the log if the log buffer has wrapped, elswhere 0.
        /// </summary>
        public uint OldestEntry
        {
            get { return oldestEntry; }
            set { oldestEntry = value; }
        }
    }

    /// <summary>
    /// Container for PathMap data (which is the expensive part of the navigation map)
    /// Plus diagnostic data from the LD module.
    /// </summary>
	internal class PathMapData : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members
        private PropertyChangedEventHandler m_PropertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Same lock-free subscription loop as in LogData.
                var handler1 = m_PropertyChanged;
                PropertyChangedEventHandler handler2;
                do
                {
                    handler2 = handler1;
                    var handler3 = (PropertyChangedEventHandler)Delegate.Combine(handler2, value);
                    handler1 = System.Threading.Interlocked.CompareExchange(ref m_PropertyChanged, handler3, handler2);
                }
                while (handler1 != handler2);
            }
            remove
            {
                // Same lock-free removal loop as in LogData.
                var handler1 = m_PropertyChanged;
                PropertyChangedEventHandler handler2;
                do
                {
                    handler2 = handler1;
                    var handler3 = (PropertyChangedEventHandler)Delegate.Remove(handler2, value);
                    handler1 = System.Threading.Interlocked.CompareExchange(ref m_PropertyChanged, handler3, handler2);
                }
                while (handler1 != handler2);
            }
        }

        private void NotifyPropertyChanged(String info)
        {
            if (m_PropertyChanged != null)
            {
                m_PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion


        private byte id;

        /// <summary>
        /// Constructor to intialise the map with its own ID.
        /// </summary>
        /// <param name="id"></param>
        public PathMapData(byte id)
        {
            // The ID has no setter, so it stays fixed for the map's lifetime and is the key that
            // WorldData uses to merge updates.
            this.id = id;
        }

        /// <summary>
        /// The SSM node ID of this map.
        /// (Maps do not select overlap based on ID numbers,
        /// they select based on proximity to node position)
        /// </summary>
        public byte ID
        {
            get { return id; }
        }

        private short m_x;
        /// <summary>
        /// Width of the map
        /// </summary>
        public short Width
        {
            // Every setter raises its own property name, including when the value is unchanged.
            get { return m_w; }
            set {
                m_w = value;
                NotifyPropertyChanged("Width");
            }
        }

        private short m_h;
        /// <summary>
        /// Height of the map
        /// </summary>
        public short Height
        {
            get { return m_h; }
            set {
                m_h = value;
                NotifyPropertyChanged("Height");
            }
        }

        private short m_y;


        /// <summary>
        /// X position of the map
        /// </summary>
        public short X
        {
            get { return m_x;}
            set {
                m_x =value;
                NotifyPropertyChanged("X");
            }
        }

        /// <summary>
        /// Y position of the map
        /// </summary>
        public short Y
        {
            get { return m_y; }
            set {
                m_y = value;
                NotifyPropertyChanged("Y");
            }
        }

        private short m_w;
   
        private byte[] m_pathMap;
        private byte[] m_initNMap;
        private byte m_ifmax;
        private byte m_pfmax;

        /// <summary>
         ///  The path map, as seen by the LD module.
         /// </summary>
        public byte[] PathMap
        {
            get { return m_pathMap; }
            set {
                // The array reference is stored without a copy, so notifications fire only when
                // the array is replaced, not when its contents change.
                m_pathMap = value;
                NotifyPropertyChanged("PathMap");
            }
        }

        /// <summary>
        /// The InitN path map, as seen by the LD module
        /// </summary>
        public byte[] InitNMap
        {
            get { return m_initNMap; }
            set
            {
                // Also stored by reference; a new array must be assigned for listeners to be
                // notified.
                m_initNMap = value;
                NotifyPropertyChanged("InitNMap");
            }
        }

        /// <summary>
        /// The INITN feature rejection map threshold .
        /// </summary>
        public byte InitNFmax
        {
            get { return m_ifmax; }
            set
            {
                m_ifmax = value;
                NotifyPropertyChanged("InitNFmax");
            }
        }

        /// <summary>
        /// The path feature rejection map threshold .
        /// </summary>
        public byte PathFmax
        {
            get { return m_pfmax; }
            set
            {
                m_pfmax = value;
                NotifyPropertyChanged("PathFmax");
            }
        }
    }

    /// <summary>
    /// Container for world Data (PathMap's plus the position and coverage of the world).
    /// </summary>
    internal class WorldData : INotifyPropertyChanged
    {
        // True when a new string differs from the stored one, so that the setter writes it.
        internal static bool StringsDiffer(string value, string stored)
        {
            return !string.Equals(value, stored, StringComparison.Ordinal);
        }

        internal static bool ValidateZoneString(string value, string stored, int first, int second)
        {
            return StringsDiffer(value, stored);
        }

        #region INotifyPropertyChanged Members
        private PropertyChangedEventHandler m_PropertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Same lock-free subscription loop as in LogData.
                var handler1 = m_PropertyChanged;
                PropertyChangedEventHandler handler2;
                do
                {
                    handler2 = handler1;
                    var handler3 = (PropertyChangedEventHandler)Delegate.Combine(handler2, value);
                    handler1 = System.Threading.Interlocked.CompareExchange(ref m_PropertyChanged, handler3, handler2);
                }
                while (handler1 != handler2);
            }
            remove
            {
                // Same lock-free removal loop as in LogData.
                var handler1 = m_PropertyChanged;
                PropertyChangedEventHandler handler2;
                do
                {
                    handler2 = handler1;
                    var handler3 = (PropertyChangedEventHandler)Delegate.Remove(handler2, value);
                    handler1 = System.Threading.Interlocked.CompareExchange(ref m_PropertyChanged, handler3, handler2);
                }
                while (handler1 != handler2);
            }
        }

        private void NotifyPropertyChanged(String info)
        {
            if (m_PropertyChanged != null)
            {
                m_PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion



        /// <summary>
        /// Holds at most one map per ID when maps are added through AddPathMapData.
        /// </summary>
        private List<PathMapData> m_maps = new List<PathMapData>();
        /// <summary>
        /// Adds a pathmap to this world.
        /// </summary>
        /// <param name="p"></param>
        public void AddPathMapData(PathMapData p)
        {
            // Merges by ID so each node has at most one map in the world; the first map with a
            // matching ID is the one updated.
            bool valid = true;
            foreach (PathMapData w_map in m_maps)
            {
                if (w_map.ID == p.ID)
                {
                    // A null InitNMap leaves the stored map and its InitNFmax threshold unchanged,
                    // so an update can carry only one of the two maps.
                    if (p.InitNMap != null)
                    {
                        w_map.InitNMap = p.InitNMap;
                        w_map.InitNFmax = p.InitNFmax;
                    }

                    // The same rule applies to PathMap, which moves together with PathFmax.
                    if (p.PathMap != null)
                    {
                        w_map.PathMap = p.PathMap;
                        w_map.PathFmax = p.PathFmax;
                    }
                    // Geometry is always copied on a match, even when neither map is present.
                    w_map.Height = p.Height;
                    w_map.Width = p.Width;
                    w_map.X = p.X;
                    w_map.Y = p.Y;

                    // On a match the incoming object is not stored, so later changes to p do not
                    // reach this world.
                    valid = false;
                    break;
                }
            }
            if (valid == true)
            {
                m_maps.Add(p);
            }

            //always notify the world has changed
            NotifyPropertyChanged("PathMapData");
        }

        /// <summary>
        /// Container for the path maps for this world. Normally this is 0 or 1 but
        /// can be more. (Normally only 1 since 0 means no overlap and two or more means
        /// re-initilaliaton is required.
        /// </summary>
        public List<PathMapData> PathMaps
        {
            // Returns the live list, so items added here skip the ID merge and raise no
            // notification.
            get { return m_maps; }
        }

        private bool m_master;
        private short m_x;
        /// <summary>
        /// Whether this world is the master
        /// </summary>
        public bool Master
        {
            get { return m_master; }
            set {
                m_master =value;
                NotifyPropertyChanged("SSM");
            }
        }

        private short m_y;


        /// <summary>
        /// X position of the world
        /// </summary>
        public short X
        {
            get { return m_x;}
            set {
                m_x =value;
                NotifyPropertyChanged("X");
            }
        }

        /// <summary>
        /// Y position of the world
        /// </summary>
        public short Y
        {
            get { return m_y; }
            set {
                m_y = value;
                NotifyPropertyChanged("Y");
            }
        }

        // Shown by JaldeRix's debug print; the world info carries no start orientation.
        public short StartOrientation { get; }

        private short m_maxCoverage;
        /// <summary>
        /// Max Converage rating (by angle) 
        /// </summary>
        public short MaxCoverage
        {
            get { return m_maxCoverage; }
            set {
                m_maxCoverage = value;
                NotifyPropertyChanged("MaxCoverage"); 
            }
        }

        private short m_typicalCoverage;
        /// <summary>
        ///  Typical average coverage
        /// </summary>
        public short TypicalCoverage
        {
            get { return m_typicalCoverage; }
            set {
                m_typicalCoverage =value;
                NotifyPropertyChanged("TypicalCoverage");
            }
        }
    }
}
