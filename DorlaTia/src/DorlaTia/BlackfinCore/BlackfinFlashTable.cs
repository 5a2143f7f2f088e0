/*
 * Exposes entries of a flash table as typed properties that the UI can bind to. Each property
 * looks up an entry by a numeric key, reads or writes its Data bytes through the get/set helpers,
 * and raises change notifications. The helpers wrap entry.Data in a MemoryStream with BinaryReader
 * or BinaryWriter, so numbers are little-endian and start at byte 0. A read that runs past the
 * data returns 0 or an empty result instead of throwing. Numeric and list setters overwrite bytes
 * inside the existing array, while setString replaces the array and KeySize. After a relay value
 * is written, the entry is flagged updated and, unless the table is Invalid, Programmed is cleared
 * and Permanent is set.
 */
namespace DorlaTia.BlackfinCore {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Collections.ObjectModel;

    internal partial class BlackfinFlashTable: INotifyPropertyChanged {
		static public List<BlackfinIds> blackfinIds;
		/// <summary>
        /// Has anything been edited on the table
        /// </summary>
        bool isInvalid;
        /// <summary>
        /// is the table incorrectly set with respect to height /> SpeedMeter
        /// </summary>
        bool heightWarning = false;
        /// <summary>
        /// Returns the table's own collection, so callers that add or remove items change the table
        /// itself and raise collection-change events.
        /// </summary>
        public ObservableCollection<BlackfinFlashEntry> FlashEntries {
            get {
                return m_flashEntries;
            }
        }
		#region string setter and getter functionality
		/// <summary>
		/// Decodes the first KeySize bytes of Data as UTF-8 and strips trailing NULs. A value
		/// stored by setString as "abc" plus a 0 byte (KeySize 4) reads back as "abc". An empty
		/// decode falls back to one engine string. A KeySize larger than Data throws inside the try
		/// and returns a different engine string. The name argument is not used here.
		/// </summary>
		public string getString(BlackfinFlashEntry entry, string name) {
			string s2;
			using (MemoryStream memoryStream = new MemoryStream(entry.Data)) {
				UTF8Encoding encoding = new UTF8Encoding(); try {
					s2 = encoding.GetString(entry.Data, 0, entry.KeySize);
					if (s2 != null && !s2.Equals(string.Empty)) {
						// new Char[1] holds a single '\0', so only terminator characters at the
						// end are removed.
						s2 = s2.TrimEnd(new Char[1]);
					} else {
						s2 = BlackfinEngine.Ⴜ(1729055880);
					}
				} catch (Exception) {
					s2 = BlackfinEngine.ႷႠ(223549217);
				}
			}
			return s2;
		}
		/// <summary>
		/// Unlike the numeric setters, this builds a new array rather than writing into the old
		/// one, so the stored length follows the string's length.
		/// </summary>
		void setString(BlackfinFlashEntry entry, string name, string value) {
			using (MemoryStream memoryStream = new MemoryStream(entry.Data)) {
				UTF8Encoding encoding = new UTF8Encoding(); try {
					List<byte> list = new List<byte>();
					list.AddRange(encoding.GetBytes(value));
					// Appends the terminator and counts it in KeySize, so "abc" becomes 4 bytes
					// with KeySize 4, matching what getString expects.
					list.Add(0);
					entry.Data = list.ToArray();
					entry.KeySize = (ushort)entry.Data.Length;
					NotifyPropertyChanged(name);
				} catch (Exception) {
				}
			}
		}
		#endregion
		#region short setter and getter functionality
		/// <summary>
		/// Reads a little-endian Int16 from bytes 0 and 1. With fewer than two bytes the read
		/// throws and 0 is returned, so a short buffer looks the same as a stored zero.
		/// </summary>
		public short getShort(BlackfinFlashEntry entry, string name) {
			using (MemoryStream memoryStream = new MemoryStream(entry.Data)) {
				BinaryReader binaryReader = new BinaryReader(memoryStream);
				short result;
				try {
					result = binaryReader.ReadInt16();
				} catch (Exception) {
					result = 0;
				}
				return result;
			}
		}
		/// <summary>
		/// Reads KeySize / 2 values using integer division, so KeySize 6 gives three shorts and
		/// KeySize 5 gives two, ignoring the last byte. If Data holds fewer bytes than KeySize, the
		/// read throws and an empty list is returned instead of a partial one.
		/// </summary>
		public ObservableCollection<short> getShortList(BlackfinFlashEntry entry, string name) {
			ObservableCollection<short> result;
			using (MemoryStream memoryStream = new MemoryStream(entry.Data)) {
				BinaryReader binaryReader = new BinaryReader(memoryStream); try {
					ObservableCollection<short> observableCollection = new ObservableCollection<short>();
					int num = 0;
					while (num < entry.KeySize / 2) {
						observableCollection.Add(binaryReader.ReadInt16());
						num++;
					}
					result = observableCollection;
				} catch (Exception) {
					result = new ObservableCollection<short>();
				}
			}
			return result;
		}
		/// <summary>
		/// The stream wraps the existing array, so the write overwrites bytes 0 and 1 of entry.Data
		/// in place. The stream cannot grow, so if Data is under two bytes the write throws, the
		/// exception is swallowed, and no notification is raised.
		/// </summary>
		void setShort(BlackfinFlashEntry entry, string name, short value) {
			using (MemoryStream memoryStream = new MemoryStream(entry.Data)) {
				try {
					new BinaryWriter(memoryStream).Write(value);
					NotifyPropertyChanged(name);
				}
#pragma warning disable CS0168
				catch (Exception e) { }
#pragma warning restore CS0168
			}
		}
		/// <summary>
		/// Writes the values one after another from byte 0 without changing KeySize or the array
		/// length. With fewer values than before, the old trailing bytes remain. With more than
		/// fit, writing stops at the first value that does not fit, the earlier values stay
		/// written, and no notification is raised.
		/// </summary>
		void setShortList(BlackfinFlashEntry entry, string name, ObservableCollection<short> value) {
			using (MemoryStream memoryStream = new MemoryStream(entry.Data)) {
				BinaryWriter binaryWriter = new BinaryWriter(memoryStream); try {
					foreach (short num in value) {
						binaryWriter.Write(num);
					}
					NotifyPropertyChanged(name);
				}
#pragma warning disable CS0168
				catch (Exception e) { }
#pragma warning restore CS0168
			}
		}
		#endregion
		#region ushort setter and getter functionality
		/// <summary>
		/// Works like getShort but unsigned, so the bytes 0x34, 0x12 read as 4660.
		/// </summary>
		public ushort getUShort(BlackfinFlashEntry entry, string name) {
			using (MemoryStream memoryStream = new MemoryStream(entry.Data)) {
				BinaryReader binaryReader = new BinaryReader(memoryStream);
				ushort result; try {
					result = binaryReader.ReadUInt16();
				} catch (Exception) {
					result = 0;
				}
				return result;
			}
		}
		void setUShort(BlackfinFlashEntry entry, string name, ushort value) {
			using (MemoryStream memoryStream = new MemoryStream(entry.Data)) {
				try {
					new BinaryWriter(memoryStream).Write(value);
					NotifyPropertyChanged(name);
				}
#pragma warning disable CS0168
				catch (Exception e) { }
#pragma warning restore CS0168
			}
		}
		#endregion
		#region int setter and getter functionality
		/// <summary>
		/// Reads a 4-byte Int32 from byte 0 and returns 0 if Data has fewer than four bytes.
		/// </summary>
		public int getLong(BlackfinFlashEntry entry, string name) {
			using (MemoryStream memoryStream = new MemoryStream(entry.Data)) {
				BinaryReader binaryReader = new BinaryReader(memoryStream);
				int result;
				try {
					result = binaryReader.ReadInt32();
				} catch (Exception) {
					result = 0;
				}
				return result;
			}
		}
		#endregion
		#region uint setter and getter functionality
		/// <summary>
		/// Reads a 4-byte UInt32 from byte 0 and returns 0 if Data is shorter than that.
		/// </summary>
		public uint getULong(BlackfinFlashEntry entry, string name) {
			using (MemoryStream memoryStream = new MemoryStream(entry.Data)) {
				BinaryReader binaryReader = new BinaryReader(memoryStream); uint result;
				try {
					result = binaryReader.ReadUInt32();
				} catch (Exception) {
					result = 0;
				}
				return result;
			}
		}
		/// <summary>
		/// Overwrites the first four bytes of Data in place; a shorter array makes the write fail
		/// without any notification.
		/// </summary>
		void setULong(BlackfinFlashEntry entry, string name, uint value) {
			using (MemoryStream memoryStream = new MemoryStream(entry.Data)) {
				BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
				try {
					binaryWriter.Write(value);
					NotifyPropertyChanged(name);
				}
#pragma warning disable CS0168
				catch (Exception e) { }
#pragma warning restore CS0168
			}
		}
		void setLong(BlackfinFlashEntry entry, string name, int value) {
			using (MemoryStream memoryStream = new MemoryStream(entry.Data)) {
				BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
				try {
					binaryWriter.Write(value);
					NotifyPropertyChanged(name);
				} catch (Exception) {
				}
			}
		}
		#endregion
		#region byte setter and getter functionality
		/// <summary>
		/// Reads only byte 0; an empty Data gives 0.
		/// </summary>
		public byte getByte(BlackfinFlashEntry entry, string name) {
			using (MemoryStream memoryStream = new MemoryStream(entry.Data)) {
				BinaryReader binaryReader = new BinaryReader(memoryStream);
				byte result;
				try {
					result = binaryReader.ReadByte();
				} catch (Exception) {
					result = 0;
				}
				return result;
			}
		}
		/// <summary>
		/// Overwrites only byte 0 of the existing array; an empty array makes the write fail
		/// without notification.
		/// </summary>
		void setByte(BlackfinFlashEntry entry, string name, byte value) {
			using (MemoryStream memoryStream = new MemoryStream(entry.Data)) {
				BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
				try {
					binaryWriter.Write(value);
					NotifyPropertyChanged(name);
				}
#pragma warning disable CS0168
				catch (Exception e) { }
#pragma warning restore CS0168
			}
		}
		#endregion
		#region float setter and getter functionality
		/// <summary>
		/// Reads a 4-byte single-precision float from byte 0 and returns 0f if Data is shorter.
		/// </summary>
		public float getFloat(BlackfinFlashEntry entry, string name) {
			using (MemoryStream memoryStream = new MemoryStream(entry.Data)) {
				BinaryReader binaryReader = new BinaryReader(memoryStream);
				float result;
				try {
					result = binaryReader.ReadSingle();
				} catch (Exception) {
					result = 0f;
				}
				return result;
			}
		}
		void setFloat(BlackfinFlashEntry entry, string name, float value) {
			using (MemoryStream memoryStream = new MemoryStream(entry.Data)) {
				BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
				try {
					binaryWriter.Write(value);
					NotifyPropertyChanged(name);
				}
#pragma warning disable CS0168
				catch (Exception e) { }
#pragma warning restore CS0168
			}
		}
		#endregion
		/// <summary>
		/// will incicate to the UI that this ID has something wrong with it
		/// </summary>
		public bool Invalid {
            get {
                return isInvalid;
            }
            // Raises the notification on every assignment, even when the value does not change.
            set {
				isInvalid = value;
                // indicate to the parent that the entry has been edited
                NotifyPropertyChanged(BlackfinEngine.Ⴐ(1203592435));
            }
        }
        /// <summary>
        /// Has this table been programmed
        /// </summary>
        public bool Programmed {
            get {
                return isProgrammed;
            }

            // Also notifies on every assignment, so the relay setters below trigger it each time
            // they clear this flag.
            set {
                // set the Programmed field
                isProgrammed = value;
                // indicate to the parent that the entry has been edited
                NotifyPropertyChanged(BlackfinEngine.ႷႠ(223549216));
            }
        }

        /// <summary>
        /// Permanent means that the device has been programmed alread
        /// so don't allow it again
        /// </summary>
        public bool Permanent {
            get {
                return isPermenent;
            }
            set {
                isPermenent = value;
                NotifyPropertyChanged(BlackfinEngine.Ⴜ(1729055895));
            }
        }
        /// <summary>
        /// Mean that the device won't meet specifications
        /// </summary>
        public bool HeightWarning {
            get {
                return heightWarning;
            }
            set {
                heightWarning = value;
                NotifyPropertyChanged(BlackfinEngine.Ⴄ(325647819));
            }
        }
        /// <summary>
        /// Stored as one byte under key 11264. Any nonzero byte reads as true, and a missing entry,
        /// zero KeySize or null Data reads as false.
        /// </summary>
        public bool Relay1Polarity {
            get {
                BlackfinFlashEntry blackfinFlashEntry = FindFlashEntry(11264);
                string text = BlackfinEngine.Ⴄ(325647828);
                bool result;
                if (blackfinFlashEntry != null && blackfinFlashEntry.KeySize != 0 && blackfinFlashEntry.Data != null) {
                    result = (getByte(blackfinFlashEntry, text) > 0);
                } else {
                    result = false;
                }
                return result;
            }
            set {
                BlackfinFlashEntry blackfinFlashEntry = FindFlashEntry(11264);
                string name = BlackfinEngine.ႷႠ(223549219);
                // Compares against the current byte first, so assigning the same value neither
                // rewrites Data nor changes Programmed or Permanent. This condition does not test
                // KeySize, so an entry with KeySize 0 but non-null Data is still written.
                if (blackfinFlashEntry != null && blackfinFlashEntry.Data != null && value != getByte(blackfinFlashEntry, name) > 0) {
                    setByte(blackfinFlashEntry, name, value ? ((byte)1) : ((byte)0));
                    blackfinFlashEntry.updated = true;
                    // While the table is Invalid, only the data and the updated flag change.
                    // Otherwise Programmed is cleared before Permanent is set, and each raises its
                    // own notification.
                    if (!Invalid) {
                        Programmed = false;
                        Permanent = true;
                    }
                }
            }
        }
        public ObservableCollection<short> Relay1CountlinePulseWidths {
            get {
                BlackfinFlashEntry blackfinFlashEntry = FindFlashEntry(11265);
                string name = BlackfinEngine.Ⴍ(272501171);
                ObservableCollection<short> result;
                // The getter needs a nonzero KeySize because that value sets how many shorts
                // getShortList reads.
                if (blackfinFlashEntry != null && blackfinFlashEntry.KeySize != 0 && blackfinFlashEntry.Data != null) {
                    result = getShortList(blackfinFlashEntry, name);
                } else {
                    result = new ObservableCollection<short>();
                }
                return result;
            }
            set {
                BlackfinFlashEntry blackfinFlashEntry = FindFlashEntry(11265);
                string name = BlackfinEngine.Ⴜ(1729055894);
                // There is no equality check here, so every assignment rewrites the list and flags
                // the entry, even when the values are identical.
                if (blackfinFlashEntry != null && blackfinFlashEntry.Data != null) {
                    setShortList(blackfinFlashEntry, name, value);
                    blackfinFlashEntry.updated = true;
                    if (!Invalid) {
                        Programmed = false;
                        Permanent = true;
                    }
                }
            }
        }
        /// <summary>
        /// Key 11266 is read as a signed 16-bit value, so the bytes 0xFF, 0xFF give -1.
        /// </summary>
        public short Relay1HeartbeatPeriod {
            get {
                BlackfinFlashEntry blackfinFlashEntry = FindFlashEntry(11266);
                string name = BlackfinEngine.Ⴐ(1203592434);
                short result;
                if (blackfinFlashEntry != null && blackfinFlashEntry.KeySize != 0 && blackfinFlashEntry.Data != null) {
                    result = getShort(blackfinFlashEntry, name);
                } else {
                    result = 0;
                }
                return result;
            }
            set {
                BlackfinFlashEntry blackfinFlashEntry = FindFlashEntry(11266);
                string name = BlackfinEngine.Ⴄ(325647829);
                // The same no-change check as Relay1Polarity, so writing an unchanged period
                // leaves Programmed as it is.
                if (blackfinFlashEntry != null && blackfinFlashEntry.Data != null && value != getShort(blackfinFlashEntry, name)) {
                    setShort(blackfinFlashEntry, name, value);
                    blackfinFlashEntry.updated = true;
                    if (!Invalid) {
                        Programmed = false;
                        Permanent = true;
                    }
                }
            }
        }
        /// <summary>
        /// Key 11267 is read as unsigned 16-bit, so the bytes 0xFF, 0xFF give 65535, unlike the
        /// signed period.
        /// </summary>
        public ushort Relay1HeartbeatPulsewidth {
            get {
                BlackfinFlashEntry blackfinFlashEntry = FindFlashEntry(11267);
                string name = BlackfinEngine.ႷႠ(223549218);
                ushort result;
                if (blackfinFlashEntry != null && blackfinFlashEntry.KeySize != 0 && blackfinFlashEntry.Data != null) {
                    result = getUShort(blackfinFlashEntry, name);
                } else {
                    result = 0;
                }
                return result;
            }
            set {
                BlackfinFlashEntry blackfinFlashEntry = FindFlashEntry(11267);
                string name = BlackfinEngine.Ⴍ(272501168);
                // Writing the same pulse width again skips the write and leaves the entry's
                // updated flag and the table flags untouched.
                if (blackfinFlashEntry != null && blackfinFlashEntry.Data != null && value != getUShort(blackfinFlashEntry, name)) {
                    setUShort(blackfinFlashEntry, name, value);
                    blackfinFlashEntry.updated = true;
                    if (!Invalid) {
                        Programmed = false;
                        Permanent = true;
                    }
                }
            }
        }
    }
}
