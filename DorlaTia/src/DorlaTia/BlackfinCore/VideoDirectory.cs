/*
 * Models a storage directory of recorded video. VideoFile is an immutable record that is set only
 * through its constructor. VideoDir keeps an observable list of VideoFile plus total and free
 * storage, and Update replaces all three at once before announcing the change to bound views.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Net.Sockets;
namespace DorlaTia.BlackfinCore
{
    class VideoFile
    {
        public uint Start
        {
            get;
            private set;
        }

        public uint End
        {
            get;
            private set;
        }

        public uint Frames
        {
            get;
            private set;
        }

        public ulong BytesOnDisk
        {
            get;
            private set;
        }

        public byte ID
        {
            get;
            private set;
        }

        public TimeSpan UtcOffset
        {
            get;
            private set;
        }

        public VideoFile(uint start, uint end, uint frames, ulong bytes, byte id, TimeSpan offset)
        {
            Start = start;
            End = end;
            Frames = frames;
            BytesOnDisk = bytes;
            ID = id;
            UtcOffset = offset;
        }

        /// <summary>
        /// Compares ID, Start, End, Frames and BytesOnDisk but not UtcOffset, so two files that
        /// differ only in offset are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            VideoFile vfile = obj as VideoFile;
            if (vfile != null)
            {
                return (ID == (vfile.ID) && 
                    Start == (vfile.Start) &&
                    End == (vfile.End) &&
                    Frames == (vfile.Frames) &&
                    BytesOnDisk == (vfile.BytesOnDisk));
            }

            return false;
        }

        public override int GetHashCode()
        {
            // The product is taken in uint arithmetic before the cast, and only fields that Equals
            // compares are used, so equal files hash alike; for example, Start 2, End 3, Frames 4
            // and ID 1 give 24 + 1 + 43 = 68.
            return (int)(Start * End * Frames) + ID + 43;
        }
    }
    class VideoDir : INotifyPropertyChanged
    {
        public ObservableCollection<VideoFile> VideoFiles { get; private set; }
        public ulong TotalStorage { get; private set; }
        public ulong FreeSpace { get; private set; }

        public VideoDir()
        {
            VideoFiles = new ObservableCollection<VideoFile>();
        }

        public void Update(ulong total, ulong free, System.Collections.Generic.IEnumerable<VideoFile> list)
        {
            // Each Clear and Add raises its own CollectionChanged, so observers see the list
            // emptied and then refilled item by item.
            VideoFiles.Clear();
            foreach (VideoFile vf in list)
                VideoFiles.Add(vf);
            
            TotalStorage = total;
            FreeSpace = free;
            // The three notifications are raised only after the list and both figures are set, so
            // a handler that reads any of them sees the new state.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("TotalStorage"));
                PropertyChanged(this, new PropertyChangedEventArgs("FreeSpace"));
                PropertyChanged(this, new PropertyChangedEventArgs("VideoFiles"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
