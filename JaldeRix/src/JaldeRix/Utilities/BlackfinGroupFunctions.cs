using System;
using System.Collections.Generic;
using System.Linq;
using DorlaTia.BlackfinCore;
using System.Net;

namespace JaldeRix.Utilities
{
    static class BlackfinGroupFunctions
    {
        #region IP Validation

        /// <summary>
        /// Check the validitity of an IP Address
        /// </summary>
        /// <param name="ipAddress"> The IP address String </param>
        /// <returns> true if valid, false if invalid </returns>
        public static bool IsValidIPAddress(String ipAddress)
        {
            // IPAddress.TryParse returns false for null or empty input, so no exception reaches
            // the caller.
            IPAddress address;
            return IPAddress.TryParse(ipAddress, out address);
        }

        #endregion


        #region Check Version

        /// <summary>
        /// returns true if the version meets the minimum software version requirements
        /// </summary>
        /// <param name="versionNo"> The version number a.b.c.d </param>
        /// <returns> whether the version passes or fails </returns>
        public static bool VerifyVersion(String versionNo)
        {
            // Only fields 0, 2 and 3 are read; field 1 is never looked at. Fewer than four fields
            // throws IndexOutOfRangeException, and a non-numeric field throws FormatException.
            String[] versionArr = versionNo.Split('.');

            int serverMajor = int.Parse(versionArr[0]);
            int serverMinor = int.Parse(versionArr[2]);
            int serverRevision = int.Parse(versionArr[3]);

            // A version passes when its major is 42, its third field is 0 to 2 and its fourth is
            // at least 251. For example, 42.x.1.251 passes and 42.x.3.300 fails.
            if ((serverMajor != 42) ||
                (serverRevision < 251) ||
                (serverMinor < 0) ||
                (serverMinor > 2))
            {
                // Outside that range, the only version accepted is one with major 47 and fourth
                // field exactly 4.
                if ((serverMajor == 47) &&
                    (serverRevision == 4))
                {
                    return true;
                }

                return false;
            }

            return true;
        }

        #endregion


        #region Group Generation

        /// <summary>
        /// Get the number of all units from all groups
        /// </summary>
        public static int GetNumberOfUnitsFromGroups(IEnumerable<VirtualBlackfinGroup> AllVirtualBlackfinGroups)
        {
            // An empty sequence gives 0.
            int count = 0;
            foreach (VirtualBlackfinGroup group in AllVirtualBlackfinGroups)
            {
                count += group.AllVirtualBlackfins.Count;
            }

            return count;
        }

        #endregion

        public static VALIDATION_RESULT ValidateRawModel(BlackfinConnectionPoint conn)
        {
            // Duplicates are checked first, so they are reported ahead of unconfigured or tool
            // IDs. CheckDuplicateIDs throws when conn is null or has no units.
            if (CheckDuplicateIDs(conn) > 0)
            {
                return VALIDATION_RESULT.FAIL_UNIQUE;
            }

            foreach (VirtualBlackfin unit in conn.VirtualBlackfins)
            {
                // BarCounterPro units are exempt from every ID rule. The first offending unit
                // decides which failure is returned.
                if (unit.DeviceType == (uint)DEVICE_TYPE.Blackfin6500BarCounterPro)
                    continue;
                else if (unit.CanID == (byte)CAN_IDS.UNCONFIGURED)
                    return VALIDATION_RESULT.FAIL_UNCONFIGURED;
                else if (unit.CanID == (byte)CAN_IDS.COUNTERPRO)
                    return VALIDATION_RESULT.FAIL_MULTIPLE_TOOL;
            }

            return VALIDATION_RESULT.PASS;
        }

        #region Duplicate Validation

        /// <summary>
        /// Counts and checks for any devices with duplicate IDs (except BarCounterPro)
        /// </summary>
        public static int CheckDuplicateIDs(BlackfinConnectionPoint conn)
        {
            // Every unit sharing an ID is counted. Two units with ID 5 give 2, not 1, so only a
            // result above zero carries meaning.
            int duplicateCount = 0;
            if (conn == null) throw new ArgumentException("Counter can not be null");
            if (conn.VirtualBlackfins.Count == 0) throw new ArgumentException("ConnectionPoint VirtualBlackfins can not be empty");

            // A single unit can never be a duplicate, so it returns 0 without scanning.
            if (conn.VirtualBlackfins.Count > 1)
            {
                foreach (VirtualBlackfin unit in conn.VirtualBlackfins)
                {
                    if (unit.DeviceType != (uint)DEVICE_TYPE.Blackfin6500BarCounterPro && isDuplicateID(conn, unit.CanID))
                        duplicateCount++;
                }
            }

            return duplicateCount;
        }

        /// <summary>
        /// Checks for any devices with the same specified ID (except BarCounterPro)
        /// </summary>
        public static bool isDuplicateID(BlackfinConnectionPoint conn, byte id)
        {
            int matchCount = 0;
            foreach (VirtualBlackfin unit in conn.VirtualBlackfins)
            {
                if (unit.DeviceType != (uint)DEVICE_TYPE.Blackfin6500BarCounterPro && unit.CanID == id) matchCount++;
            }

            // The unit being checked is itself counted, so two or more matches are needed.
            if (matchCount > 1) return true;
            return false;
        }

        #endregion


        /// <summary>
        /// Sort virtual blackfin groups by ascending CanID
        /// </summary>
        public static void SortVirtualBlackfinGroups(List<VirtualBlackfinGroup> AllVirtualBlackfinGroups)
        {
            // Perform simple bubble sort since number of groups is likely to be small
            VirtualBlackfinGroup tmpGroup = null;

            // Comparing every i against every j and swapping when i is smaller leaves the list
            // ascending. Groups with equal CanIDs are never swapped. Every group's Master must be
            // non-null, or this throws.
            for (int i = 0; i < AllVirtualBlackfinGroups.Count; i++)
            {
                for (int j = 0; j < AllVirtualBlackfinGroups.Count; j++)
                {
                    // Swap unit i with j if the CanID is less than j
                    // This will make ascending order
                    if (AllVirtualBlackfinGroups[i].Master.CanID < AllVirtualBlackfinGroups[j].Master.CanID)
                    {
                        tmpGroup = AllVirtualBlackfinGroups[i];
                        AllVirtualBlackfinGroups[i] = AllVirtualBlackfinGroups[j];
                        AllVirtualBlackfinGroups[j] = tmpGroup;
                    }

                    tmpGroup = null;
                }
            }
        }


        /// <summary>
        /// Generates a list of groups in a valid Connection Point
        /// Returns true if valid, false if invalid
        /// </summary>
        public static bool CreateVirtualBlackfinGroups(BlackfinConnectionPoint conn, List<VirtualBlackfinGroup> AllVirtualBlackfinGroups)
        {
            if (conn == null) throw new ArgumentException("ConnectionPoint can not be null");
            if (conn.Topology.VBF == null) throw new ArgumentException("Topology information must have been requested");

            // Clear group list so that it is ready for another validation
            AllVirtualBlackfinGroups.Clear();

            // Create group info
            BlackfinTopologyNode topology = conn.Topology;
            VirtualBlackfinGroup testGroup = new VirtualBlackfinGroup();

            // Extract the group groupings
            ExtractGroups(topology, AllVirtualBlackfinGroups, testGroup);

            AllVirtualBlackfinGroups.Add(testGroup);

            // Check each group in the group list.. if the master is null then the group is invalid
            foreach (VirtualBlackfinGroup group in AllVirtualBlackfinGroups)
            {
                // This runs before the sort because the sort dereferences Master on every group.
                if (group.Master == null) return false;
            }

            // Sort virtual blackfin groups in ascending CanID order
            SortVirtualBlackfinGroups(AllVirtualBlackfinGroups);

            // loop through test for debug info
            foreach (var group in AllVirtualBlackfinGroups)
            {
                group.PrintDebugInfo();
            }

            // Validation stage
            if (AllVirtualBlackfinGroups.Count == 0)
            {
                // The model is bad
                return false;
            }

            // Validate that the sum of units in all groups is the same as actual number of units
            if (GetNumberOfUnitsFromGroups(AllVirtualBlackfinGroups) != conn.VirtualBlackfins.Count)
            {
                return false;
            }

            return true;
        }

        public static VALIDATION_RESULT ValidateGroupingModel(VirtualBlackfinGroup CurrentVirtualBlackfinGroup)
        {
            // The checks run in a fixed order, so only the first failure is reported.
            if (CurrentVirtualBlackfinGroup == null) throw new ArgumentException("Can not continue until VirtualBlackfinGroup selected");
            if (CurrentVirtualBlackfinGroup.CheckForUnconfiguredUnits() != 0) return VALIDATION_RESULT.FAIL_UNCONFIGURED;
            if (CurrentVirtualBlackfinGroup.CheckMinimumOverlap() != 0) return VALIDATION_RESULT.FAIL_MINOVERLAP;
            if (CurrentVirtualBlackfinGroup.CheckUnitPositions() == false) return VALIDATION_RESULT.FAIL_POSITION;

            return VALIDATION_RESULT.PASS;
        }


        /// <summary>
        /// Traverse blackfin topology to extract all the groups 
        /// </summary>
        public static void ExtractGroups(BlackfinTopologyNode topology, List<VirtualBlackfinGroup> AllVirtualBlackfinGroups, VirtualBlackfinGroup group)
        {
            // The node's own VBF is always added to the group passed in, even when it is a master.
            group.AddVirtualBlackfin(topology.VBF);

            foreach (List<BlackfinTopologyNode> bcgList in topology.Children)
            {
                foreach (BlackfinTopologyNode node in bcgList)
                {
                    // A child with a null VBF is skipped together with all of its descendants.
                    if (node.VBF != null)
                    {
                        if (node.VBF.WorldPosition.Master == true)
                        {
                            // A master joins the current group while that group has no master yet.
                            // Every later master starts a new group of its own.
                            if (group.Master == null)
                            {
                                ExtractGroups(node, AllVirtualBlackfinGroups, group);
                            }
                            else
                            {
                                VirtualBlackfinGroup newGroup = new VirtualBlackfinGroup();

                                ExtractGroups(node, AllVirtualBlackfinGroups, newGroup);
                                AllVirtualBlackfinGroups.Add(newGroup);
                            }
                        }
                        else
                        {
                            ExtractGroups(node, AllVirtualBlackfinGroups, group);
                        }
                    }
                }
            }
        }
    }
}
