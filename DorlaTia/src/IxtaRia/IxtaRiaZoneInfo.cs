using System;
using System.Collections.Generic;
using System.Linq;
using DorlaTia.BlackfinCore;

namespace IxtaRia
{
    /// <summary>
    /// Representation of the time zone a device is in.
    /// Corellates to the .NET System.TimeZoneInfo but used to serialise from the raw C compliant structs which
    /// allows for differences to be overcome.
    /// </summary>
    public class IxtaRiaZoneInfo
    {
        /// <summary>
        /// Local timestamp offset from UTC.
        /// </summary>
        public TimeSpan BaseUtcOffset { get; private set; }
      
        /// <summary>
        /// TimeZone supports DST.
        /// </summary>
        public bool SupportsDST { get; private set; }
     
        /// <summary>
        /// Return the unique ID for a given time zone. - note this is a standard field name not specific to Pritara.
        /// </summary>
        public string TimeZoneID { get; private set; }
     
        /// <summary>
        /// Display name for GUI presentation of the time zone.
        /// </summary>
        public string DisplayName
        {
            get
            {
                // The text has a closing bracket but no opening one. A positive offset gets a "+",
                // zero gets none, and a negative offset keeps its own "-" from TimeSpan
                // formatting. For example, 01:00:00 with "Europe/Paris" gives "GMT+01:00:00)
                // Europe/Paris".
                return "GMT" + (BaseUtcOffset > TimeSpan.Zero ? "+" : "") + BaseUtcOffset + ") " + TimeZoneID;
            }
        }

        // Utility to deserialise from a string representation of the implemented ToString() method.
        private IxtaRiaZoneInfo(string s)
        {
            // Split on the ',' char
            string[] fields = s.Split(new char[] { ',' });
            // A string with fewer than three comma-separated fields is rejected; extra fields are
            // ignored, and an ID containing a comma is cut at that comma.
            if (fields.Length < 3) throw new ArgumentException("Time zone specification records need to be in the default to string format including the directly string ID of the time zone specification");

            TimeSpan tzBias;
            bool tzSupportsDst;

            // If either the offset or the flag fails to parse, both keep their defaults (zero
            // offset, no DST) and only the ID is set, with no error.
            if (TimeSpan.TryParse(fields[0], out tzBias) && Boolean.TryParse(fields[1], out tzSupportsDst))
            {
                BaseUtcOffset = tzBias;
                SupportsDST = tzSupportsDst;
            }

            TimeZoneID = fields[2];
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="t">Time zone</param>
        /// <param name="b">DST support flag</param>
        /// <param name="id">ID of the time zone (needs to be unique within the system)</param>
        protected IxtaRiaZoneInfo(TimeSpan t, Boolean b, String id)
        {
            BaseUtcOffset = t;
            SupportsDST = b;
            TimeZoneID = id;
        }


        /// <summary>
        /// Internal list of known time zones corellated to the time zones supported on a device.
        /// </summary>
        private static readonly IxtaRiaZoneInfo[] timeZones =
            {
                // Utc
                new IxtaRiaZoneInfo("00:00:00.0000000,False,UTC"),
                new IxtaRiaZoneInfo("00:00:00.0000000,True,Europe/London"),
                new IxtaRiaZoneInfo("-11:00:00.0000000,True,Pacific/Midway"),
                new IxtaRiaZoneInfo("-12:00:00.0000000,True,Etc/GMT+12"),
                new IxtaRiaZoneInfo("-06:00:00.0000000,False,Pacific/Galapagos"),
                new IxtaRiaZoneInfo("-09:00:00.0000000,True,America/Anchorage"),
                new IxtaRiaZoneInfo("-07:00:00.0000000,False,America/Mazatlan"),
                new IxtaRiaZoneInfo("-07:00:00.0000000,False,America/Boise"),
                new IxtaRiaZoneInfo("-06:00:00.0000000,True,America/Chicago"),
                new IxtaRiaZoneInfo("-05:00:00.0000000,False,America/Bogota"),
                new IxtaRiaZoneInfo("-05:00:00.0000000,False,America/New_York"),
                new IxtaRiaZoneInfo("-04:00:00.0000000,False,America/Caracas"),
                new IxtaRiaZoneInfo("-04:00:00.0000000,True,America/Santiago"),
                new IxtaRiaZoneInfo("-03:30:00.0000000,True,America/St_Johns"),
                new IxtaRiaZoneInfo("-03:00:00.0000000,True,America/Sao_Paulo"),
                new IxtaRiaZoneInfo("-03:00:00.0000000,False,America/Argentina/Buenos_Aires"),
                new IxtaRiaZoneInfo("-03:00:00.0000000,False,America/Godthab"),
                new IxtaRiaZoneInfo("-02:00:00.0000000,False,Atlantic/South_Georgia"),
                new IxtaRiaZoneInfo("-01:00:00.0000000,True,Atlantic/Azores"),
                new IxtaRiaZoneInfo("-01:00:00.0000000,False,Atlantic/Cape_Verde"),
                new IxtaRiaZoneInfo("00:00:00.0000000,True,Atlantic/Canary"),
                new IxtaRiaZoneInfo("00:00:00.0000000,False,Atlantic/Reykjavik"),
                new IxtaRiaZoneInfo("01:00:00.0000000,True,Europe/Paris"),
                new IxtaRiaZoneInfo("01:00:00.0000000,True,Europe/Prague"),
                new IxtaRiaZoneInfo("02:00:00.0000000,True,Europe/Athens"),
                new IxtaRiaZoneInfo("02:00:00.0000000,True,Africa/Windhoek"),
                new IxtaRiaZoneInfo("02:00:00.0000000,True,Europe/Istanbul"),
                new IxtaRiaZoneInfo("02:00:00.0000000,False,Asia/Beirut"),
                new IxtaRiaZoneInfo("03:00:00.0000000,False,Europe/Moscow"),
                new IxtaRiaZoneInfo("03:00:00.0000000,False,Africa/Nairobi"),
                new IxtaRiaZoneInfo("03:00:00.0000000,False,Asia/Baghdad"),
                new IxtaRiaZoneInfo("02:00:00.0000000,False,Europe/Tallinn"),
                new IxtaRiaZoneInfo("03:00:00.0000000,False,Asia/Riyadh"),
                new IxtaRiaZoneInfo("04:00:00.0000000,True,Asia/Yerevan"),
                new IxtaRiaZoneInfo("04:00:00.0000000,False,Asia/Dubai"),
                new IxtaRiaZoneInfo("04:00:00.0000000,False,Asia/Tbilisi"),
                new IxtaRiaZoneInfo("04:00:00.0000000,False,Indian/Reunion"),
                new IxtaRiaZoneInfo("04:30:00.0000000,False,Asia/Kabul"),
                new IxtaRiaZoneInfo("05:00:00.0000000,False,Asia/Yekaterinburg"),
                new IxtaRiaZoneInfo("05:30:00.0000000,False,Asia/Colombo"),
                new IxtaRiaZoneInfo("07:00:00.0000000,False,Asia/Krasnoyarsk"),
                new IxtaRiaZoneInfo("05:45:00.0000000,False,Asia/Katmandu"),
                new IxtaRiaZoneInfo("08:00:00.0000000,False,Asia/Singapore"),
                new IxtaRiaZoneInfo("08:00:00.0000000,False,Asia/Irkutsk"),
                new IxtaRiaZoneInfo("09:00:00.0000000,False,Asia/Tokyo"),
                new IxtaRiaZoneInfo("09:00:00.0000000,False,Asia/Seoul"),
                new IxtaRiaZoneInfo("09:00:00.0000000,False,Asia/Yakutsk"),
                new IxtaRiaZoneInfo("09:30:00.0000000,False,Australia/Adelaide"),
                new IxtaRiaZoneInfo("09:30:00.0000000,False,Australia/Darwin"),
                new IxtaRiaZoneInfo("10:00:00.0000000,False,Australia/Brisbane"),
                new IxtaRiaZoneInfo("10:00:00.0000000,True,Australia/Sydney"),
                new IxtaRiaZoneInfo("10:00:00.0000000,False,Pacific/Port_Moresby"),
                new IxtaRiaZoneInfo("10:00:00.0000000,True,Australia/Hobart"),
                new IxtaRiaZoneInfo("10:00:00.0000000,False,Asia/Vladivostok"),
                new IxtaRiaZoneInfo("10:30:00.0000000,True,Australia/Lord_Howe"),
                new IxtaRiaZoneInfo("11:00:00.0000000,False,Pacific/Ponape"),
                new IxtaRiaZoneInfo("12:00:00.0000000,True,Pacific/Majuro"),
                new IxtaRiaZoneInfo("13:00:00.0000000,False,Pacific/Tongatapu"),
            };

        /// <summary>
        /// Return the list of time zones available.
        /// </summary>
        public static IEnumerable<IxtaRiaZoneInfo> TimeZones
        {
            // The array itself is returned, so a caller that casts it back can change the shared
            // entries.
            get { return timeZones; }
        }

        /// <summary>
        /// Shared instance of UTC TimeZoneInfo.
        /// </summary>
        /// <remarks>This is the same field name as per the .NET Framework TimeZoneInfo.</remarks>
        public readonly static IxtaRiaZoneInfo UtcTimeZone = timeZones[0];

        #region Equality
        /// <summary>
        /// Check if instance is the same as another time zone specification
        /// </summary>
        public override bool Equals(object obj)
        {
            // Equality and hashing use only TimeZoneID, so two zones with different offsets but
            // the same ID count as equal.
            if (obj is IxtaRiaZoneInfo)
                return (obj as IxtaRiaZoneInfo).TimeZoneID == TimeZoneID;
            else 
                return base.Equals(obj);
        }



        /// <summary>
        /// Unique ID.
        /// </summary>
        public override int GetHashCode()
        {
            // This throws if TimeZoneID is null. The string constructor never leaves it null, but
            // the protected constructor accepts any id.
            return TimeZoneID.GetHashCode();
        }
        #endregion

        #region Reflection to string methods
        /// <summary>
        /// to string method
        /// </summary>
        public override string ToString()
        {
            // This produces the same comma format that the private string constructor reads back.
            // The offset is in TimeSpan's default form, so "-03:00:00.1000000" round-trips with
            // its tenth of a second.
            return BaseUtcOffset.ToString() + ","+SupportsDST+","+TimeZoneID;
        }


        #endregion

    }
}
