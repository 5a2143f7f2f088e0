/*
 * Exposes device settings stored in the flash table as typed properties: relay 2 polarity, pulse
 * widths and heartbeat, device name and IDs, time zone, log interval, serial number and site
 * fields. Each getter finds an entry by its numeric ID with FindFlashEntry and reads one keyed
 * value through a getX helper. If the entry is missing, has a zero KeySize or has null Data, the
 * getter returns zero, an empty list or a default string. Each setter that writes goes through the
 * same three steps: call the matching setX helper, set the entry's updated flag, and, if the table
 * is not Invalid, clear Programmed and set Permanent.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace DorlaTia.BlackfinCore
{
    internal partial class BlackfinFlashTable : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Reads as true for any stored byte above zero, and writes the value as 1 or 0.
        /// </summary>
        public bool Relay2Polarity
        {
            get
            {
                BlackfinFlashEntry f;
                string Key;

                f = FindFlashEntry(11268);
                Key = BlackfinEngine.ParameterKeys.KEY_POLARITY;
                // Missing data reads as false rather than throwing, so a table that has not loaded
                // cannot be told apart from polarity off.
                return f != null && f.KeySize != 0 && f.Data != null && getByte(f, Key) > 0;
            }
            set
            {
                BlackfinFlashEntry f;
                string Key;

                f = FindFlashEntry(11268);
                Key = BlackfinEngine.ParameterKeys.KEY_POLARITY;
                // Compares against the same "greater than zero" reading the getter uses, so
                // setting true when the stored byte is already nonzero (say 5) writes nothing and
                // leaves the flags alone.
                if (f != null && f.Data != null && value != (getByte(f, Key) > 0))
                {
                    setByte(f, Key, (byte)(value ? 1 : 0));
                    // The updated flag is set even when Invalid is true, so the entry is still
                    // marked as changed; only the Programmed and Permanent flags depend on
                    // Invalid.
                    f.updated = true;
                    // Programmed false with Permanent true marks the table as holding edits that
                    // the device does not yet have.
                    if (Invalid == false)
                    {
                        Programmed = false;
                        Permanent = true;
                    }
                }
            }
        }

        /// <summary>
        /// The list comes from getShortList on entry 11269.
        /// </summary>
        public ObservableCollection<short> Relay2CountlinePulseWidths
        {
            get
            {
                BlackfinFlashEntry f;
                string Key;

                f = FindFlashEntry(11269);
                Key = BlackfinEngine.ParameterKeys.KEY_ACTIVEPULSE;
                // The fallback is a new, unattached collection, so items added to it are not
                // stored anywhere.
                if (f != null && f.KeySize != 0 && f.Data != null)
                    return getShortList(f, Key);
                else
                    return new ObservableCollection<short>();
            }

            set
            {
                BlackfinFlashEntry f;
                string Key;

                f = FindFlashEntry(11269);
                Key = BlackfinEngine.ParameterKeys.KEY_ACTIVEPULSE;
                // Unlike the scalar setters, this one does not compare with the stored list, so
                // every assignment rewrites the entry and resets the flags.
                if (f != null && f.Data != null)
                {
                    // setShortList receives the caller's collection directly.
                    setShortList(f, Key, value);
                    f.updated = true;
                    if (Invalid == false)
                    {
                        Programmed = false;
                        Permanent = true;
                    }
                }
            }
        }

        /// <summary>
        /// A missing entry reads as 0 here, so a stored 0 and an absent entry look the same to
        /// callers.
        /// </summary>
        public short Relay2HeartbeatPeriod
        {
            get
            {
                BlackfinFlashEntry f;
                string Key;

                f = FindFlashEntry(11270);
                Key = BlackfinEngine.ParameterKeys.KEY_PERIOD;
                if (f != null && f.KeySize != 0 && f.Data != null)
                    return getShort(f, Key);
                else
                    return 0;
            }

            set
            {
                BlackfinFlashEntry f;
                string Key;

                f = FindFlashEntry(11270);
                Key = BlackfinEngine.ParameterKeys.KEY_PERIOD;
                // Setting the value already stored does nothing, so the entry's updated flag and
                // the table's Programmed and Permanent flags stay as they were.
                if (f != null && f.Data != null && value != getShort(f,Key))
                {
                    setShort(f, Key, value);
                    f.updated = true;
                    if (Invalid == false)
                    {
                        Programmed = false;
                        Permanent = true;
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as the heartbeat period, but the value is read and written as an unsigned
        /// 16-bit value on entry 11271.
        /// </summary>
        public UInt16 Relay2HeartbeatPulsewidth
        {
            get
            {
                BlackfinFlashEntry f;
                string Key;

                f = FindFlashEntry(11271);
                Key = BlackfinEngine.ParameterKeys.KEY_PULSEWIDTH;
                if (f != null && f.KeySize != 0 && f.Data != null)
                    return getUShort(f, Key);
                else
                    return 0;
            }

            set
            {
                BlackfinFlashEntry f;
                string Key;

                f = FindFlashEntry(11271);
                Key = BlackfinEngine.ParameterKeys.KEY_PULSEWIDTH;
                // Only a changed value is written, as in the other scalar setters.
                if (f != null && f.Data != null && value != getUShort(f,Key))
                {
                    setUShort(f, Key, value);
                    f.updated = true;
                    if (Invalid == false)
                    {
                        Programmed = false;
                        Permanent = true;
                    }
                }
            }
        }

        /// <summary>
        /// Reads entry 0 and falls back to DefaultStrings.DEV_NAME when the entry cannot be read.
        /// </summary>
        public string Name
        {
            get
            {
                BlackfinFlashEntry f;
                string Key;

                f = FindFlashEntry(0);
                Key = BlackfinEngine.ParameterKeys.KEY_DEVNAME;
                // Of all the setters in this file, only the Name setter also requires a nonzero
                // KeySize, matching the getter's guard.
                if (f != null && f.KeySize != 0 && f.Data != null)
                    return getString(f, Key);
                else
                    return BlackfinEngine.DefaultStrings.DEV_NAME;
            }

            set
            {
                BlackfinFlashEntry f;
                string Key;

                f = FindFlashEntry(0);
                Key = BlackfinEngine.ParameterKeys.KEY_DEVNAME;
                // The write happens only when WorldData.ValidateZoneString accepts the new value
                // against the current stored string with the two numeric arguments shown; if it
                // rejects the value, nothing changes and no flag is touched.
                if (f != null && f.KeySize != 0 && f.Data != null && WorldData.ValidateZoneString(value, getString(f, Key), 543, 559))
                {
                    setString(f, Key, value);
                    f.updated = true;
                    if (Invalid == false)
                    {
                        Programmed = false;
                        Permanent = true;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the KEY_DEVICEID key of entry 1 as a signed 16-bit number.
        /// </summary>
        public Int16 ID
        {
            get
            {
                BlackfinFlashEntry f;
                string Key;

                f = FindFlashEntry(1);
                Key = BlackfinEngine.ParameterKeys.KEY_DEVICEID;
                if (f != null && f.KeySize != 0 && f.Data != null)
                    return getShort(f, Key);
                else
                    return 0;
            }

            set
            {
                BlackfinFlashEntry f;
                string Key;

                f = FindFlashEntry(1);
                Key = BlackfinEngine.ParameterKeys.KEY_DEVICEID;
                if (f != null && f.Data != null && value != getShort(f, Key))
                {
                    setShort(f, Key, value);
                    f.updated = true;
                    if (Invalid == false)
                    {
                        Programmed = false;
                        Permanent = true;
                    }
                }
            }
        }

        /// <summary>
        /// The value is kept in the entry as a signed short and reinterpreted as unsigned in both
        /// directions.
        /// </summary>
        public UInt16 TimeZone
        {
            get
            {
                BlackfinFlashEntry f;
                string Key;

                f = FindFlashEntry(14);
                Key = BlackfinEngine.ParameterKeys.KEY_TIMEZONE;
                // The cast back to UInt16 restores what the setter stored; for example 40000 is
                // written as -25536 and read back as 40000.
                if (f != null && f.KeySize != 0 && f.Data != null)
                    return (UInt16)getShort(f, Key);
                else
                    return 0;               
            }

            set
            {
                BlackfinFlashEntry f;
                string Key;

                f = FindFlashEntry(14);
                Key = BlackfinEngine.ParameterKeys.KEY_TIMEZONE;
                if (f != null && f.Data != null && value != getShort(f, Key))
                {
                    // The cast keeps the bit pattern, so the full 0 to 65535 range fits into the
                    // 16-bit slot.
                    setShort(f, Key, (Int16)value);
                    f.updated = true;
                    if (Invalid == false)
                    {
                        Programmed = false;
                        Permanent = true;
                    }
                }
            }
        }

        /// <summary>
        /// Entry 7176 holds a 32-bit unsigned interval read through getULong.
        /// </summary>
        public UInt32 LogInterval
        {
            get
            {
                BlackfinFlashEntry f;
                string Key;

                f = FindFlashEntry(7176);
                Key = BlackfinEngine.ParameterKeys.KEY_INTERVAL;
                // A missing or empty entry reads as 0.
                if (f != null && f.KeySize != 0 && f.Data != null)
                    return getULong(f, Key);
                else
                    return 0;
            }
            set
            {
                BlackfinFlashEntry f;
                string Key;

                f = FindFlashEntry(7176);
                Key = BlackfinEngine.ParameterKeys.KEY_INTERVAL;
                if (f != null && f.Data != null && value != getLong(f, Key))
                {
                    setULong(f, Key, value);
                    f.updated = true;
                    if (Invalid == false)
                    {
                        Programmed = false;
                        Permanent = true;
                    }
                }
            }
        }

        /// <summary>
        /// Read-only: no setter exists here, so the serial number can only come from the loaded
        /// flash data.
        /// </summary>
        public UInt32 SerialNumber
        {
            get
            {
                BlackfinFlashEntry f;
                string Key;

                f = FindFlashEntry(6);
                Key = BlackfinEngine.ParameterKeys.KEY_SERIALNUMBER;
                if (f != null && f.KeySize != 0 && f.Data != null)
                    return getULong(f, Key);
                else
                    return 0;
            }
        }

        /// <summary>
        /// Uses the same parameter key as ID but reads entry 2, and returns the value as a string;
        /// it falls back to DefaultStrings.DEVICE_ID.
        /// </summary>
        public string DeviceID
        {
            get
            {
                BlackfinFlashEntry f;
                string Key;

                f = FindFlashEntry(2);
                Key = BlackfinEngine.ParameterKeys.KEY_DEVICEID;
                if (f != null && f.KeySize != 0 && f.Data != null)
                    return getString(f, Key);
                else
                    return BlackfinEngine.DefaultStrings.DEVICE_ID;
            }

            set
            {
                BlackfinFlashEntry f;
                string Key;

                f = FindFlashEntry(2);
                Key = BlackfinEngine.ParameterKeys.KEY_DEVICEID;
                // Guarded by ValidateZoneString, as Name is, so a rejected string leaves the entry
                // and the flags unchanged.
                if (f != null && f.Data != null && WorldData.ValidateZoneString(value, getString(f, Key), 191, 143))
                {
                    setString(f, Key, value);
                    f.updated = true;
                    if (Invalid == false)
                    {
                        Programmed = false;
                        Permanent = true;
                    }
                }
            }
        }

        /// <summary>
        /// Reads entry 3; when it cannot be read, the fallback is DefaultStrings.DEV_TIMEZONE.
        /// </summary>
        public string SiteName
        {
            get
            {
                BlackfinFlashEntry f;
                string Key;

                f = FindFlashEntry(3);
                Key = BlackfinEngine.ParameterKeys.KEY_SITENAME;
                if (f != null && f.KeySize != 0 && f.Data != null)
                    return getString(f, Key);
                else
                    return BlackfinEngine.DefaultStrings.DEV_TIMEZONE;
            }

            set
            {
                BlackfinFlashEntry f;
                string Key;

                f = FindFlashEntry(3);
                Key = BlackfinEngine.ParameterKeys.KEY_SITENAME;
                if (f != null && f.Data != null && WorldData.ValidateZoneString(value, getString(f, Key), 667, 683))
                {
                    setString(f, Key, value);
                    f.updated = true;
                    if (Invalid == false)
                    {
                        Programmed = false;
                        Permanent = true;
                    }
                }
            }
        }

        /// <summary>
        /// Reads entry 4 and falls back to DefaultStrings.DEV_SITEID.
        /// </summary>
        public string SiteID
        {
            get
            {
                BlackfinFlashEntry f;
                string Key;

                f = FindFlashEntry(4);
                Key = BlackfinEngine.ParameterKeys.KEY_SITEID;
                if (f != null && f.KeySize != 0 && f.Data != null)
                    return getString(f, Key);
                else
                    return BlackfinEngine.DefaultStrings.DEV_SITEID;
            }

            set
            {
                BlackfinFlashEntry f;
                string Key;

                f = FindFlashEntry(4);
                Key = BlackfinEngine.ParameterKeys.KEY_SITEID;
                // Like the other string setters, this one writes only when ValidateZoneString
                // accepts the new value against the current stored one.
                if (f != null && f.Data != null && WorldData.ValidateZoneString(value, getString(f, Key), 772, 820))
                {
                    setString(f, Key, value);
                    f.updated = true;
                    if (Invalid == false)
                    {
                        Programmed = false;
                        Permanent = true;
                    }
                }
            }
        }
    }

}
