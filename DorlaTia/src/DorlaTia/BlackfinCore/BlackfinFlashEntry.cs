/*
 * Holds one flash entry's key ID, size and data bytes for data binding. Each property setter
 * raises PropertyChanged with the property's name, and AreEntriesTheSame checks whether a
 * candidate entry matches this one.
 */
using System;
using System.ComponentModel;

namespace DorlaTia.BlackfinCore
{
    class BlackfinFlashEntry : INotifyPropertyChanged
    {
        ushort m_keyID;
        ushort m_keySize;
        byte[] m_data;

        /// <summary>
        /// A plain public field, so changing it raises no notification.
        /// </summary>
        public bool updated;

        public event PropertyChangedEventHandler PropertyChanged;

        public ushort KeyID
        {
            get { return m_keyID; }
            set
            {
                m_keyID = value;
                NotifyPropertyChanged("KeyID");
            }
        }


        public ushort KeySize
        {
            get { return m_keySize; }
            set
            {
                m_keySize = value;
                NotifyPropertyChanged("KeySize");
            }
        }

        public byte[] Data
        {
            get { return m_data; }
            set
            {
                m_data = value;
                NotifyPropertyChanged("Data");
            }
        }


        /// <summary>
        /// The ID and size are checked first, then the first keySize bytes of both arrays. A null
        /// array on either side counts as different. Both arrays need at least keySize bytes, or
        /// indexing throws. With keySize 0 and both arrays non-null, no bytes are compared and the
        /// result is true.
        /// </summary>
        public bool AreEntriesTheSame(ushort key, ushort keySize, byte[] data)
        {
            if (key != this.m_keyID)
                return false;

            if (keySize != this.m_keySize)
                return false;
            if (data == null || this.m_data == null)
                return false;

            for (ushort i = 0; i < keySize; i++)
            {
                if (data[i] != this.m_data[i])
                    return false;
            }
            return true;
        }

        void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }


    }
}
