/*
 * Describes one scheduled recording slot with a start time, an end time, a UTC offset and a rule
 * for how the slot ends. Equals and GetHashCode give entries value equality, so they can be
 * compared or found in collections.
 */
using System;
using System.Windows;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Media.Media3D;

namespace DorlaTia.BlackfinCore
{
    class VideoScheduleEntry
    {
        public enum SCHEDULE_END_CONDITION:byte
        {
            END_AT_TIME = 1,
            END_AT_COUNT = 2
        }

        public SCHEDULE_END_CONDITION Type
        {
            get;
            private set;
        }

        public uint StartTime
        {
            get;
            private set;
        }

        public uint EndTime
        {
            get;
            private set;
        }

        public TimeSpan UtcOffset
        {
            get;
            private set;
        }

        public VideoScheduleEntry(uint start,uint end, SCHEDULE_END_CONDITION type, TimeSpan offset)
        {
            StartTime = start;
            EndTime = end;
            Type = type;
            UtcOffset = offset;
        }

        public override bool Equals(object obj)
        {
            VideoScheduleEntry vse = obj as VideoScheduleEntry;
            if (vse != null)
            {
                // UtcOffset is not compared, so entries that differ only in offset count as equal.
                return (StartTime == vse.StartTime && EndTime == vse.EndTime && Type == vse.Type);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // For example, StartTime 10, EndTime 20 and Type END_AT_COUNT give 200 + 233 + 2 =
            // 435.
            return (int)(StartTime * EndTime) + 233 + (byte)Type;
        }
    }
}
