/*
 * Exposes lens, counting and video settings as typed properties over flash entries that the class
 * finds by numeric key with FindFlashEntry. Getters read a named field from the entry's Data
 * through helpers such as getByte, getShort, getFloat and getShortList. When the entry is missing,
 * its KeySize is zero or its Data is null, they fall back to zero, the default or null. Setters
 * write through the matching set helpers and set the entry's updated flag. Except for the
 * count-line setter, they also clear Programmed and set Permanent when the table is not Invalid,
 * recording that the table now differs from what was last programmed. Count lines are serialized
 * into their own entries as raw binary instead of through named fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Collections.ObjectModel;
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;

#region BlackfinCore - Flash Tables
namespace DorlaTia.BlackfinCore
{
    partial class BlackfinFlashTable : INotifyPropertyChanged
    {
        /// <summary>
        /// The lens is stored as one byte in the FL_Info field, and the getter maps codes 1 to 5
        /// onto LensType, so a stored 0x03 yields TRK_LENS_20.
        /// </summary>
        public LensType Lens
        {
            get
            {
                byte lens = 0;

                var fe = FindFlashEntry(0x1803);
                String field = "FL_Info";
                if (null != fe)
                {
                    // Getters require a nonzero KeySize as well as Data, but setters check only
                    // Data. A setter can therefore write into an entry whose getter still reports
                    // the fallback value.
                    if (fe.KeySize != 0)
                    {
                        if (null != fe.Data)
                        {
                            lens = getByte(fe, field);
                            // Any byte outside 1 to 5, including 0, throws ArgumentException. Only
                            // a missing entry, a zero KeySize or null Data reaches the default
                            // return below.
                            switch (lens)
                            {
                                case 0x01: return LensType.TRK_LENS_60;
                                case 0x02: return LensType.TRK_LENS_40;
                                case 0x03: return LensType.TRK_LENS_20;
                                case 0x04: return LensType.TRK_LENS_90;
                                case 0x05: return LensType.TRK_LENS_50;

                                default: throw new ArgumentException("Invalid Lens type");
                            }
                        }
                    }
                }
                return default(LensType);
            }
            set
            {
                var fe = FindFlashEntry(0x1803);
                String field = "FL_Info";
                if (null != fe)
                {
                    if (null != fe.Data)
                    {
                        // Writing only on change leaves updated, Programmed and Permanent
                        // untouched when the same lens is assigned again.
                        if ((byte)value != getByte(fe, field))
                        {
                            setByte(fe, field,(byte) value);
                            fe.updated = true;
                            // While the table is Invalid, only updated is set; otherwise the
                            // change also marks the table as not programmed and as permanent. The
                            // other scalar setters follow the same rule.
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

        /// <summary>
        /// The node list is the raw bytes of its entry with zero bytes treated as empty slots.
        /// </summary>
        public List<byte> NodeList
        {
            get
            {
                ushort i;
                List<byte> n = new List<byte>();

                var fe = FindFlashEntry(0x1805);
                if (null != fe)
                {
                    if (fe.KeySize != 0)
                    {
                        if (null != fe.Data)
                        {
                            // Only the first KeySize bytes are scanned and zeros are dropped, so
                            // Data {5,0,7} with KeySize 3 yields [5,7]; bytes past KeySize are
                            // ignored.
                            for (i = 0; i < fe.KeySize; i++)
                            {
                                if (0 != fe.Data[i])
                                {
                                    n.Add(fe.Data[i]);
                                }
                            }
                        }
                    }
                }
                return n;
            }
            set
            {
                int i;

                var fe = FindFlashEntry(0x1805);
                if (null != fe)
                {
                    if (null != fe.Data)
                    {
                        List<byte> l = value;
                        // A null list leaves the entry unchanged.
                        if (null != l)
                        {
                            if (l != NodeList)
                            {
                                // Data is replaced with an array exactly the list's length. Zeros
                                // in the list are stored here but skipped by the getter, so
                                // assigning [5,0,7] reads back as [5,7].
                                fe.Data = new byte[l.Count];

                                i = 0;
                                foreach (byte x in l)
                                {
                                    fe.Data[i++] = x;
                                }

                                // KeySize tracks the new length, so [5,7] gives a two-byte entry.
                                // The ushort cast wraps for lists longer than 65535 bytes.
                                fe.KeySize = (ushort)l.Count;
                                fe.updated = true;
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
        }

        /// <summary>
        /// Spread returns 0 both when the entry is unavailable and when the stored SpreadPercent is
        /// 0, so callers cannot tell the two apart.
        /// </summary>
        public float Spread
        {
            get
            {
                var fe = FindFlashEntry(0x1804);
                String field = "SpreadPercent";
                if (null != fe)
                {
                    if (fe.KeySize != 0)
                    {
                        if (null != fe.Data)
                        {
                            return this.getFloat(fe, field);
                        }
                    }
                }
                return 0;
            }
            set
            {
                var fe = FindFlashEntry(0x1804);
                String field = "SpreadPercent";
                if (null != fe)
                {
                    if (null != fe.Data)
                    {
                        // Exact float equality decides whether to write, so any difference,
                        // however small, marks the table as changed.
                        if (value != this.getFloat(fe, field))
                        {
                            this.setFloat(fe, field, value);
                            fe.updated = true;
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

        /// <summary>
        /// The counter mode is stored as a signed short and exposed unsigned.
        /// </summary>
        public UInt16 CountMode
        {
            get
            {
                var fe = FindFlashEntry(0x1C09);
                String field = "CounterMode";
                if (null != fe)
                {
                    if (fe.KeySize != 0)
                    {
                        if (null != fe.Data)
                        {
                            // The cast reinterprets the stored bits, so a stored -25536 reads back
                            // as 40000.
                            return (UInt16)this.getShort(fe, field);
                        }
                    }
                }
                return 0;
            }
            set
            {
                var fe = FindFlashEntry(0x1C09);
                String field = "CounterMode";
                if (null != fe)
                {
                    if (null != fe.Data)
                    {
                        if (value != this.getShort(fe, field))
                        {
                            // The Int16 cast stores values above 32767 as negative shorts, for
                            // example 40000 as -25536; the getter's cast restores them.
                            this.setShort(fe, field, (Int16)value);
                            fe.updated = true;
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

        /// <summary>
        /// The preset uses the same signed-storage, unsigned-exposure round trip as CountMode, here
        /// on the DiscPreset field.
        /// </summary>
        public UInt16 DiscPreset
        {
            get
            {
                var fe = FindFlashEntry(0x1809);
                String field = "DiscPreset";
                if (null != fe)
                {
                    if (fe.KeySize != 0)
                    {
                        if (null != fe.Data)
                        {
                            return (UInt16)this.getShort(fe, field);
                        }
                    }
                }
                return 0;
            }
            set
            {
                var fe = FindFlashEntry(0x1809);
                String field = "DiscPreset";
                if (null != fe)
                {
                    if (null != fe.Data)
                    {
                        if (value != this.getShort(fe, field))
                        {
                            this.setShort(fe, field, (Int16)value);
                            fe.updated = true;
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

        // Shown by JaldeRix's debug print; no flash entry holds results coding or analog inputs.
        public int NumberOfCountLines { get { return flashCountlines == null ? 0 : flashCountlines.Count; } }
        /// <summary>
        /// Both are get-only auto-properties, so they can be assigned only in a constructor of the
        /// class and read as 0 otherwise.
        /// </summary>
        public byte ResultsCoding { get; }
        public byte AnalogInputs { get; }

        /// <summary>
        /// The getter returns the backing collection itself, not a copy.
        /// </summary>
        public ObservableCollection<FlashCountline> FlashCountlines
        {
            get
            {
                return flashCountlines;
            }
            set
            {
                ObservableCollection<FlashCountline> fcl = value;
                // A null value throws NullReferenceException at the foreach.
                foreach (FlashCountline fl in fcl)
                {
                    // Each count line is located by its own lineNumber as a flash key. Lines with
                    // no matching entry are skipped silently.
                    BlackfinFlashEntry fe = FindFlashEntry(fl.lineNumber);
                    if (null != fe)
                    {
                        // The 512-byte buffer backs a non-resizable MemoryStream, so a line whose
                        // serialized form exceeds 512 bytes makes the writer throw
                        // NotSupportedException.
                        fe.Data = new byte[512];
                        MemoryStream m = new MemoryStream(fe.Data);
                        var writer = new BinaryWriter(m);
                        writer.Write(fl.Status);
                        writer.Write(fl.NumVertices);
                        foreach (BlackfinPoint p in fl.PointList)
                        {
                            // Each vertex adds four bytes, X then Y as little-endian Int16 values.
                            // A line with three points therefore adds 12 bytes after the status
                            // and vertex count.
                            writer.Write((Int16)p.ThePoint.X);
                            writer.Write((Int16)p.ThePoint.Y);
                        }
                        // KeySize becomes the number of bytes actually written, and the rest of
                        // the 512-byte Data stays zero.
                        fe.KeySize = (ushort)m.Position;
                        // Unlike the scalar setters, this rewrites every matching entry without
                        // comparing and leaves Programmed and Permanent unchanged.
                        fe.updated = true;
                    }
                }
            }
        }

        /// <summary>
        /// The capture mask is read and written as a single byte of the CameraCaptureMask field,
        /// falling back to 0 when the entry is unavailable.
        /// </summary>
        public byte VideoCaptureMask
        {
            get
            {
                var fe = FindFlashEntry(0x3003);
                String field = "CameraCaptureMask";
                if (null != fe)
                {
                    if (fe.KeySize != 0)
                    {
                        if (null != fe.Data)
                        {
                            return (byte)this.getByte(fe, field);
                        }
                    }
                }
                return 0;
            }
            set
            {
                var fe = FindFlashEntry(0x3003);
                String field = "CameraCaptureMask";
                if (null != fe)
                {
                    if (null != fe.Data)
                    {
                        if (value != this.getByte(fe, field))
                        {
                            this.setByte(fe, field, value);
                            fe.updated = true;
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

        /// <summary>
        /// Returns null rather than an empty collection when the entry is unavailable, so callers
        /// must check for null before indexing.
        /// </summary>
        public ObservableCollection<Int16> OutputSize
        {
            get
            {
                var fe = FindFlashEntry(0x3001);
                String field = "CameraFrameSize";
                if (null != fe)
                {
                    if (fe.KeySize != 0)
                    {
                        if (null != fe.Data)
                        {
                            return this.getShortList(fe, field);
                        }
                    }
                }
                // A missing entry, a zero KeySize or null Data all yield null.
                return null;
            }
            set
            {
                var fe = FindFlashEntry(0x3001);
                String field = "CameraFrameSize";
                if (null != fe)
                {
                    if (null != fe.Data)
                    {
                        if (value != this.getShortList(fe, field))
                        {
                            this.setShortList(fe, field, value);
                            fe.updated = true;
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

        /// <summary>
        /// The view area of interest is read as a list of shorts from CameraViewAoI, returning null
        /// when the entry is unavailable.
        /// </summary>
        public ObservableCollection<Int16> VideoAOI
        {
            get
            {
                var fe = FindFlashEntry(0x3002);
                String field = "CameraViewAoI";
                if (null != fe)
                {
                    if (fe.KeySize != 0)
                    {
                        if (null != fe.Data)
                        {
                            return this.getShortList(fe, field);
                        }
                    }
                }
                return null;
            }
            set
            {
                var fe = FindFlashEntry(0x3002);
                String field = "CameraViewAoI";
                if (null != fe)
                {
                    if (null != fe.Data)
                    {
                        // Unlike OutputSize, this setter writes without comparing first. Every
                        // assignment marks the entry updated and, when the table is not Invalid,
                        // clears Programmed.
                        this.setShortList(fe, field, value);
                        fe.updated = true;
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
}
#endregion
