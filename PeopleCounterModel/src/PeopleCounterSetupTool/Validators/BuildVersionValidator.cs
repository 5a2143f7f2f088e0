using System;
using DorlaTia.BlackfinCore;

namespace PeopleCounterSetupTool.Validators
{
    /// <summary>
    /// Builds are dotted strings of at least four numeric parts; fewer parts or non-numbers make
    /// int.Parse or indexing throw.
    /// </summary>
    static class BuildVersionValidator
    {
        public static ushort MinBuildVersion = 237;
        public static ushort MinCANIOBuildVersion = 4;
        public static ushort MajorBuildVersion = 42;
        public static ushort CANIOSupportMinBuildVersion = 453;

        public static bool BuildRevisionGreaterThan(this VirtualBlackfin vbf, ushort revision)
        {
            return BuildRevisionGreaterThan(vbf.Build, revision);
        }

        /// <summary>
        /// Despite the name, equal revisions return true: this is a greater-than-or-equal test.
        /// </summary>
        public static bool BuildRevisionGreaterThan(string buildVersion, ushort revision)
        {
            string[] split = buildVersion.Split('.');
            int rev = int.Parse(split[3]);
            // Only the low 14 bits count as the revision, e.g. 16837 masks to 453.
            rev = rev & 0x3FFF;
            if (rev < revision)
            {
                return false;
            }
            return true;
        }

        public static bool VerifyNetworkUnitVersion(this VirtualBlackfin vbf, ushort revision)
        {
            return VerifyNetworkUnitVersion(vbf.Build, revision);
        }

        /// <summary>
        /// Confirms that the given FW version string is a valid FW build for TCP/IP modules with the
        /// given build revision.
        /// </summary>
        /// <param name="build"></param>
        /// <param name="revision"></param>
        /// <returns></returns>
        public static bool VerifyNetworkUnitVersion(string build, ushort revision)
        {
            string[] split = build.Split('.');
            int major = int.Parse(split[0]);
            int minor = int.Parse(split[1]);
            int beta = int.Parse(split[2]);
            int rev = int.Parse(split[3]);
            rev = rev & 0x3FFF;
            if (rev < revision)
            {
                return false;
            }
            // Major 42 builds pass only with a beta part from 0 to 2; 47 needs a beta of at least
            // 0; 49 needs only the revision.
            if (major == MajorBuildVersion)
            {
                if (beta < 0 || beta > 2)
                {
                    return false;
                }
                return true;
            }
            else if (major == 47) //TCP module
            {
                if (beta < 0)
                {
                    return false;
                }
                return true;
            }
            else if (major == 49) //CANIO module Firmware
            {
                return true;
            }
            return false;
        }

        public static bool VerifyNetworkPlatformVersion(this VirtualBlackfin vbf) 
        {
            return VerifyNetworkPlatformVersion(vbf.Build);
        }

        /// <summary>
        /// Confirms that the given build version compliance with the build revision numbers required for TCP enabled platform software.
        /// </summary>
        /// <param name="build"></param>
        /// <returns></returns>
        public static bool VerifyNetworkPlatformVersion(string build)
        {
            string[] split = build.Split('.');
            int major = int.Parse(split[0]);
            int minor = int.Parse(split[1]);
            int beta = int.Parse(split[2]);
            int rev = int.Parse(split[3]);
            rev = rev & 0x3FFF;
            // Major 2 passes whatever its revision.
            if (major == 2) //C++ platform version of the tool
            {
                return true;
            }
            // CANIO firmware (major 49) has its own, lower minimum revision of 4 instead of 237.
            if (IsCANIOModule(build))
            {
                if (rev < MinCANIOBuildVersion)
                {
                    return false;
                }

            } else if (rev < MinBuildVersion)
            {
                return false;
            }
            return true;
        }

        public static bool IsCANIOModule(this VirtualBlackfin vbf)
        {
            return IsCANIOModule(vbf.Build);
        }

        /// <summary>
        /// Confirms whether the device is a CANIO module given the build version.
        /// </summary>
        /// <param name="build"></param>
        /// <returns></returns>
        public static bool IsCANIOModule(string build)
        {
            string[] split = build.Split('.');
            int major = int.Parse(split[0]);
            if (major == 49)
            {
                return true;
            }
            return false;
        }

    

    }
}
