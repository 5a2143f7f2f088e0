/*
 * Holds device flash parameters as a list of keyed entries and decodes their raw byte payloads
 * into typed values. Entries are added or refreshed through AddEntry and UpdateEntry, found by key
 * with FindFlashEntry, and read by the video properties and by GetValue, which picks a decoding
 * from the entry's data type. Eight count lines are made once in the constructor;
 * ExtractCountlines fills them from keys 7168 to 7175, and a property change on a count line
 * writes it back into its entry's bytes. Setters mark the touched entry as updated and, unless the
 * table is Invalid, set Programmed to false and Permanent to true.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DorlaTia;

namespace DorlaTia.BlackfinCore
{
    partial class BlackfinFlashTable : INotifyPropertyChanged
    {
        /// <summary>
        /// Every lookup scans this collection in insertion order, so if a key was added twice, only
        /// the first entry with it is ever found.
        /// </summary>
        private ObservableCollection<BlackfinFlashEntry> m_flashEntries = new ObservableCollection<BlackfinFlashEntry>();

        bool isProgrammed = true;

        bool isPermenent = true;

        /// <summary>
        /// Always holds exactly eight count lines, created by the constructor; ExtractCountlines
        /// indexes them by key minus 7168.
        /// </summary>
        ObservableCollection<FlashCountline> flashCountlines = new ObservableCollection<FlashCountline>();

        public byte VideoQuality
        {
            // Gives 0 when the entry is missing, has a zero KeySize or has no data, so callers
            // cannot tell a stored 0 from an absent entry.
            get
            {
                BlackfinFlashEntry entry = FindFlashEntry(12288);
                string parameter = BlackfinEngine.DecodeStringA(223549229);
                if (entry != null)
                {
                    if (entry.KeySize > 0)
                    {
                        if (entry.Data != null)
                        {
                            return getByte(entry, parameter);
                        }
                    }
                }
                return 0;
            }
            set
            {
                BlackfinFlashEntry entry = FindFlashEntry(12288);
                string parameter = BlackfinEngine.DecodeStringB(272501185);
                if (entry != null)
                {
                    if (entry.Data != null)
                    {
                        // Writing only on a real change keeps an unchanged assignment from
                        // flagging the entry as updated or clearing Programmed.
                        if(value != getByte(entry, parameter))
                        {
                            setByte(entry, parameter, value);
                            entry.updated = true;
                            // An Invalid table keeps its Programmed and Permanent flags as they
                            // are; otherwise the edit marks the table as needing programming.
                            if (!Invalid)
                            {
                                Programmed = false;
                                Permanent = true;
                            }
                        }
                    }
                }
            }
        }

        private ObservableCollection<short> CalibrationParameters
        {
            // Gives an empty collection instead of null on any missing piece, which lets
            // VideoOffsetX and VideoOffsetY test Count without a null check.
            get
            {
                BlackfinFlashEntry entry = FindFlashEntry(12298);

                string parameter = BlackfinEngine.DecodeStringC(1729055897);

                if (entry != null)
                {
                    if (entry.KeySize > 0)
                    {
                        if (entry.Data != null)
                        {
                            return getShortList(entry, parameter);
                        }
                    }
                }

                return new ObservableCollection<short>();
            }
        }

        public short VideoOffsetX
        {
            // Reads the whole calibration list on each call and takes element 0, falling back to 0
            // when the list is empty.
            get
            {
                ObservableCollection<short> calibrationParameters = CalibrationParameters;

                if (calibrationParameters.Count>0)
                {
                    return calibrationParameters[0];
                }

                return 0;
            }
        }

        public short VideoOffsetY
        {
            // Needs at least two calibration values; with only one stored, the result is 0 even
            // though VideoOffsetX has a value.
            get
            {
                ObservableCollection<short> calibrationParameters = CalibrationParameters;

                if (calibrationParameters.Count > 1)
                {
                    return calibrationParameters[1];
                }

                return 0;
            }
        }

        public ObservableCollection<short> VideoBlanking
        {
            // Unlike CalibrationParameters, this returns null when the entry, its size or its data
            // is missing, so callers must check for null.
            get
            {
                BlackfinFlashEntry entry = FindFlashEntry(12292);

                string parameter = BlackfinEngine.DecodeStringA(223549228);

                if (entry != null)
                {
                    if (entry.KeySize > 0)
                    {
                        if (entry.Data != null)
                        {
                            return getShortList(entry, parameter);
                        }
                    }
                }
                return null;
            }
            set
            {
                BlackfinFlashEntry entry = FindFlashEntry(12292);
                string parameter = BlackfinEngine.DecodeStringB(272501190);

                if (entry != null)
                {
                    if (entry.Data != null)
                    {
                        setShortList(entry, parameter, value);
                        entry.updated = true;
                        if (!Invalid)
                        {
                            Programmed = false;
                            Permanent = true;
                        }
                    }
                }
            }
        }

        public BlackfinFlashTable()
        {
            // Eight lines match the eight keys 7168 to 7175 read by ExtractCountlines; each one is
            // subscribed so that its edits flow back into flash data.
            for (int lineIndex = 0; lineIndex < 8; lineIndex++)
            {
                FlashCountline countline = new FlashCountline();
                countline.PropertyChanged += newCountLine_PropertyChanged;
                flashCountlines.Add(countline);
            }
        }


        Flash_Data_Types GetDataType(BlackfinFlashEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException(BlackfinEngine.DecodeStringD(325647780));
            }

            // Returns the type of the first id record whose identifier equals the entry key, or
            // NULL when no record matches.
            foreach(BlackfinIds id in blackfinIds)
            {
                if (id.identify == entry.KeyID)
                {
                    return id.dataType;
                }
            }
            return Flash_Data_Types.NULL;
        }


        /// <summary>
        /// Builds one list element per stored item; for example, a LONG entry with KeySize 10
        /// yields two Int32 values, because 10 / 4 truncates to 2 and the last two bytes are
        /// ignored.
        /// </summary>
        public IList<Object> GetValue(BlackfinFlashEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException(BlackfinEngine.DecodeStringA(223549231));
            }

            IList<Object> dataValue = new List<Object>();

            int index = 0;
            // A NULL type matches no case below, so the result is an empty list.
            Flash_Data_Types dataType = GetDataType(entry);

            try
            {

                // A null Data array makes the MemoryStream constructor throw, which the catch
                // below turns into an empty list.
                using (MemoryStream ms = new MemoryStream(entry.Data))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        switch (dataType)
                        {
                            case Flash_Data_Types.FLOAT:
                                for (index = 0; index < entry.KeySize / 4; index++)
                                {
                                    dataValue.Add(br.ReadSingle());
                                }
                                break;

                            case Flash_Data_Types.LONG:
                                for (index = 0; index < entry.KeySize / 4; index++)
                                {
                                    dataValue.Add(br.ReadInt32());
                                }
                                break;

                            case Flash_Data_Types.SHORT:
                                for (index = 0; index < entry.KeySize / 2; index++)
                                {
                                    dataValue.Add(br.ReadInt16());
                                }
                                break;

                            case Flash_Data_Types.BYTE:
                                for (index = 0; index < entry.KeySize; index++)
                                {
                                    dataValue.Add(br.ReadByte());
                                }
                                break;

                            case Flash_Data_Types.CHAR:
                                // CHAR items are read as raw bytes, the same as BYTE, not as
                                // characters.
                                for (index = 0; index < entry.KeySize; index++)
                                {
                                    dataValue.Add(br.ReadByte());
                                }
                                break;

                            case Flash_Data_Types.STRING:
                                // Decodes only the first KeySize bytes, so a buffer longer than
                                // KeySize, such as the 512-byte count-line buffer, is cut to its
                                // used length.
                                UTF8Encoding utf8 = new UTF8Encoding();
                                dataValue.Add(utf8.GetString(entry.Data, 0, entry.KeySize));
                                break;
                        }
                    }
                }
            }
            catch(Exception)
            {
                dataValue.Clear();
            }
            return dataValue;
        }

        /// <summary>
        /// Each count-line entry is laid out as a status byte, a vertex count byte, then that many
        /// pairs of Int16 X and Y; for example, 3 vertices take 2 + 3 * 4 = 14 bytes.
        /// </summary>
        void ExtractCountlines()
        {
            BlackfinFlashEntry entry;
            BinaryReader br;
            FlashCountline currentCountLine;
            byte countlineIndex;
            BlackfinPoint blackfinvertex;
            Point blackfinpoint;

            for (ushort lineNumber = 7168; lineNumber < 7176; lineNumber++)
            {
                entry = FindFlashEntry(lineNumber);
                // Keys with no entry or no data leave the matching count line as it was before.
                if (entry != null)
                {
                    if (entry.Data != null)
                    {
                        MemoryStream ms = new MemoryStream(entry.Data);
                        br = new BinaryReader(ms);
                        // Key 7168 maps to index 0 and key 7175 to index 7, and the line keeps its
                        // key so its change handler can find the entry again.
                        currentCountLine = flashCountlines[lineNumber - 7168];
                        currentCountLine.lineNumber = lineNumber;
                        {
                            currentCountLine.Status = br.ReadByte();
                            currentCountLine.NumVertices = br.ReadByte();

                            // The old vertices are cleared before reading, so the list reflects
                            // only what the entry holds now.
                            currentCountLine.PointList.Clear();

                            for (countlineIndex = 0; countlineIndex < currentCountLine.NumVertices; countlineIndex++)
                            {
                                blackfinvertex = new BlackfinPoint();
                                blackfinpoint = new Point(br.ReadInt16(), br.ReadInt16());
                                blackfinvertex.ThePoint = blackfinpoint;
                                currentCountLine.PointList.Add(blackfinvertex);
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Serializes a count line back into its flash entry when the named property changes, using
        /// the same layout ExtractCountlines reads.
        /// </summary>
        void newCountLine_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FlashCountline c1 = sender as FlashCountline;

            if (String.Equals(e.PropertyName, BlackfinEngine.DecodeStringC(1729055896), StringComparison.Ordinal))
            {
                if (c1 != null)
                {
                    BlackfinFlashEntry entry = FindFlashEntry(c1.lineNumber);
                    if (entry != null)
                    {
                        // Only entries that already hold data are rewritten; an entry with KeySize
                        // 0 is left alone.
                        if (entry.KeySize != 0)
                        {
                            // A fresh 512-byte buffer replaces the old data, and KeySize below
                            // records how much of it is in use.
                            entry.Data = new byte[512];
                            MemoryStream ms = new MemoryStream(entry.Data);
                            BinaryWriter bw1 = new BinaryWriter(ms);
                            {
                                bw1.Write(c1.Status);
                                bw1.Write(c1.NumVertices);
                                foreach (BlackfinPoint c2 in c1.PointList)
                                {
                                    // Point coordinates are doubles and are cast to Int16,
                                    // dropping any fractional part.
                                    bw1.Write((Int16)c2.ThePoint.X);
                                    bw1.Write((Int16)c2.ThePoint.Y);
                                }

                            }
                            // The stream position equals the bytes written: 2 plus 4 per vertex,
                            // so 3 vertices give a KeySize of 14.
                            entry.KeySize = (UInt16)ms.Position;
                            entry.updated = true;
                        }
                    }
                }
            }
        }

        public void ClearTable()
        {
            // ObservableCollection.Clear raises a reset notification even on an empty list, so the
            // guard skips that event when nothing is stored.
            if (m_flashEntries.Count > 0)
            {
                m_flashEntries.Clear();
            }
        }

        public BlackfinFlashEntry FindFlashEntry(ushort key)
        {
            foreach (BlackfinFlashEntry entry in m_flashEntries)
            {
                if (entry.KeyID == key)
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds an entry with no size or data and does not check for an existing entry with the
        /// same key.
        /// </summary>
        public BlackfinFlashEntry AddEntry(ushort key)
        {
            BlackfinFlashEntry entry = new BlackfinFlashEntry();
            entry.KeyID = key;
            m_flashEntries.Add(entry);
            return entry;
        }

        public BlackfinFlashEntry AddEntry(ushort key, ushort keySize, byte[] data)
        {
            BlackfinFlashEntry entry;
            entry = new BlackfinFlashEntry();
            entry.KeyID = key;
            entry.KeySize = keySize;
            AssignData(entry, data);
            m_flashEntries.Add(entry);
            return entry;
        }

        /// <summary>
        /// Copies the bytes into a new array, so later changes to the caller's array do not reach
        /// the entry.
        /// </summary>
        void AssignData(BlackfinFlashEntry entry, byte[] data)
        {
            if (entry != null)
            {
                entry.Data = new byte[data.Length];
                Array.Copy(data, entry.Data, data.Length);
            }
        }

        /// <summary>
        /// Adds the entry when the key is new, replaces size and data when they differ, and raises
        /// NotifySpecificUpdate only in those two cases, so an identical update sends no
        /// notification.
        /// </summary>
        public void UpdateEntry(ushort key, ushort keySize, byte[] data)
        {
            BlackfinFlashEntry entry = null;
            bool updated = false;
            entry = FindFlashEntry(key);

            if (entry == null)
            {
                AddEntry(key, keySize, data);
                updated = true;
            }
            else
            {
                if (entry.AreEntriesTheSame(key, keySize, data) == false)
                {
                    entry.KeyID = key;
                    entry.KeySize = keySize;
                    AssignData(entry, data);
                    updated = true;
                }
                else
                {
                    updated = false;
                }
            }

            if (updated)
            {
                NotifySpecificUpdate(key);
            }
        }

        /// <summary>
        /// Raises change notifications for three properties so that bound views re-read values that
        /// depend on the measurement unit.
        /// </summary>
        public void MeasurementUnitChanged()
        {
            NotifyPropertyChanged(BlackfinEngine.DecodeStringC(1729055975));
            NotifyPropertyChanged(BlackfinEngine.DecodeStringE(1203592327));
            NotifyPropertyChanged(BlackfinEngine.DecodeStringD(325647850));
        }
    }
}
