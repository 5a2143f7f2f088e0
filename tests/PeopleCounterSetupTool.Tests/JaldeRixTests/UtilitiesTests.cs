/*
 * Tests the pure helpers without any network: range and FOV functions, ground-plane and video
 * transforms, version and IP checks, ID validation, topology grouping and group placement checks.
 * Units are built locally by Unit, with their X and Y written into flash entries 6145 and 6146,
 * and Group adds them to a VirtualBlackfinGroup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DorlaTia.BlackfinCore;
using JaldeRix.Utilities;
using Xunit;
using static JaldeRix.Utilities.FOVTransformFunctions;

namespace PeopleCounterSetupTool.Tests.JaldeRixTests
{
    // 004's pure logic: FOV and ground-plane transforms, version/ID checks, unit groups.
    public class UtilitiesTests
    {
        /// <summary>
        /// X and Y are stored as two-byte values in entries 6145 and 6146; the defaults are
        /// coverage 100 and device type 42.
        /// </summary>
        internal static VirtualBlackfin Unit(byte id, short x = 0, short y = 0, bool master = false, short cover = 100, uint type = 42)
        {
            var v = new VirtualBlackfin(id, 0, 0) { DeviceType = type };
            v.FlashTable.UpdateEntry(6145, 2, BitConverter.GetBytes(x));
            v.FlashTable.UpdateEntry(6146, 2, BitConverter.GetBytes(y));
            v.WorldPosition.Master = master;
            v.WorldPosition.MaxCoverage = cover;
            return v;
        }

        static VirtualBlackfinGroup Group(params VirtualBlackfin[] units)
        {
            var g = new VirtualBlackfinGroup();
            foreach (var u in units) g.AddVirtualBlackfin(u);
            return g;
        }

        [Theory]
        [InlineData(300, 60, 0, 276)]
        [InlineData(300, 50, 1, 201)]
        [InlineData(250, 40, 0, 139)]
        [InlineData(400, 60, 2, 418)]
        [InlineData(300, 90, 0, 0)]
        public void RangePerCounterFollowsHeightAndLens(int cm, int lens, int type, int range) =>
            Assert.Equal(range, RangePerCounter(cm, (LensAngle)lens, (CoverageType)type));

        [Fact]
        public void MaxFovOnlyForKnownLenses()
        {
            // The last argument is the number of decimal places compared; an unknown lens such as
            // 90 throws NotSupportedException.
            Assert.Equal(3.13587952f, CalculateMaxFOV(3.0f, LensAngle.Degrees60), 5);
            Assert.Throws<NotSupportedException>(() => CalculateMaxFOV(3f, (LensAngle)90));
        }

        [Fact]
        public void GroundPlaneAndVideoTransformsRoundTrip()
        {
            Assert.Equal(new Point(0.75, 0.375), GroundPlaneTransformFunctions.NormalizeRawPixel(new Point(800, 600)));
            // The video point is turned back into the ground point with 9 decimal places of
            // agreement; an x of 1.49 at height 3 throws ArgumentException.
            var v = GroundPlaneTransformFunctions.TransformGroundPlaneToVideo(new Point(100, 107.45), 3.0);
            Assert.Equal(0.357257087775381, v.X, 12);
            var g = GroundPlaneTransformFunctions.TransformVideoToGroundPlane(v, 3.0);
            Assert.Equal(100, g.X, 9);
            Assert.Equal(107.45, g.Y, 9);
            Assert.Throws<ArgumentException>(() => GroundPlaneTransformFunctions.TransformVideoToGroundPlane(new Point(1.49, 0), 3));
        }

        [Fact]
        public void SplitLineAndTestGrid()
        {
            var split = GroundPlaneTransformFunctions.SplitLine(new[] { new Point(0, 0), new Point(25, 0) }, 10);
            Assert.Equal(new[] { new Point(0, 0), new Point(10, 0), new Point(20, 0), new Point(25, 0) }, split);
            // The grid has 48 points, running from (-100,-100) first to (100,100) last.
            var grid = GroundPlaneTransformFunctions.GenerateGrid(1, 1, 50).PointList.Select(p => p.ThePoint).ToList();
            Assert.Equal(48, grid.Count);
            Assert.Equal(new Point(-100, -100), grid[0]);
            Assert.Equal(new Point(100, 100), grid[47]);
        }

        [Theory]
        [InlineData("42.0.1.251", true)]
        [InlineData("42.9.2.251", true)]
        [InlineData("42.0.3.300", false)]
        [InlineData("42.0.0.250", false)]
        [InlineData("47.1.1.4", true)]
        [InlineData("47.0.0.5", false)]
        public void VerifyVersionChecksMinimumBuilds(string version, bool ok) =>
            Assert.Equal(ok, BlackfinGroupFunctions.VerifyVersion(version));

        [Fact]
        public void IpAddressCheck()
        {
            Assert.True(BlackfinGroupFunctions.IsValidIPAddress("127.0.0.1"));
            Assert.False(BlackfinGroupFunctions.IsValidIPAddress("256.1.1.1"));
            Assert.False(BlackfinGroupFunctions.IsValidIPAddress("abc"));
            Assert.False(BlackfinGroupFunctions.IsValidIPAddress(null));
        }

        [Fact]
        public void IdChecksOfAConnectionPoint()
        {
            var bcp = new BlackfinConnectionPoint(new CommsEndpoint(), null);
            // An empty unit list throws; two units with ID 5 and one with ID 7 give 2, so both
            // units sharing the ID are counted.
            Assert.Throws<ArgumentException>(() => BlackfinGroupFunctions.CheckDuplicateIDs(bcp));
            bcp.VirtualBlackfins.Add(Unit(5));
            Assert.Equal(0, BlackfinGroupFunctions.CheckDuplicateIDs(bcp));
            bcp.VirtualBlackfins.Add(Unit(5));
            bcp.VirtualBlackfins.Add(Unit(7));
            Assert.Equal(2, BlackfinGroupFunctions.CheckDuplicateIDs(bcp));
            Assert.Equal(VALIDATION_RESULT.FAIL_UNIQUE, BlackfinGroupFunctions.ValidateRawModel(bcp));

            bcp.VirtualBlackfins.Clear();
            // A type-2 unit at 123 with unit 1 passes; adding an ID-127 counter gives
            // FAIL_UNCONFIGURED, and turning it into a second ID-123 unit gives
            // FAIL_MULTIPLE_TOOL.
            bcp.VirtualBlackfins.Add(Unit(123, type: 2));
            bcp.VirtualBlackfins.Add(Unit(1));
            Assert.Equal(VALIDATION_RESULT.PASS, BlackfinGroupFunctions.ValidateRawModel(bcp));
            bcp.VirtualBlackfins.Add(Unit(127));
            Assert.Equal(VALIDATION_RESULT.FAIL_UNCONFIGURED, BlackfinGroupFunctions.ValidateRawModel(bcp));
            bcp.VirtualBlackfins[2] = Unit(123);
            Assert.Equal(VALIDATION_RESULT.FAIL_MULTIPLE_TOOL, BlackfinGroupFunctions.ValidateRawModel(bcp));
        }

        [Fact]
        public void TopologySplitsIntoGroupsPerMasterSortedById()
        {
            // Root master 3 holds unit 2 in Children[0] and master 1 in Children[1], and master 1
            // holds unit 4.
            var root = new BlackfinTopologyNode(Unit(3, master: true), 0);
            var m1 = new BlackfinTopologyNode(Unit(1, master: true), 0);
            m1.Children[0].Add(new BlackfinTopologyNode(Unit(4), 0));
            root.Children[0].Add(new BlackfinTopologyNode(Unit(2), 0));
            root.Children[1].Add(m1);
            var groups = new List<VirtualBlackfinGroup>();
            var first = new VirtualBlackfinGroup();
            // ExtractGroups puts the nested master's group into groups and the root's units into
            // first, so first is added by hand before sorting by master ID gives masters 1 and 3.
            BlackfinGroupFunctions.ExtractGroups(root, groups, first);
            groups.Add(first);
            BlackfinGroupFunctions.SortVirtualBlackfinGroups(groups);
            Assert.Equal(new[] { 1, 3 }, groups.Select(g => (int)g.Master.CanID));
            Assert.Equal(new[] { 4 }, groups[0].Nodes.Select(n => (int)n.CanID));
            Assert.Equal(new[] { 2 }, groups[1].Nodes.Select(n => (int)n.CanID));
            Assert.Equal(4, BlackfinGroupFunctions.GetNumberOfUnitsFromGroups(groups));
        }

        [Fact]
        public void GroupSortsUnitsAndChecksPlacement()
        {
            // Units added out of order come back sorted by CanID; 150 apart passes the position
            // check, and a third unit at 400 makes it FAIL_POSITION.
            var g = Group(Unit(2, 150, 0), Unit(1, 0, 0, master: true));
            Assert.Equal(new[] { 1, 2 }, g.AllVirtualBlackfins.Select(u => (int)u.CanID));
            Assert.True(g.CheckUnitPositions());
            Assert.Equal(VALIDATION_RESULT.PASS, BlackfinGroupFunctions.ValidateGroupingModel(g));
            g.AddVirtualBlackfin(Unit(3, 400, 0));
            Assert.False(g.CheckUnitPositions());
            Assert.Equal(VALIDATION_RESULT.FAIL_POSITION, BlackfinGroupFunctions.ValidateGroupingModel(g));
        }

        [Fact]
        public void GroupFindsCloseAndUnconfiguredUnits()
        {
            var g = Group(Unit(1, 0, 0, master: true), Unit(2, 10, 10));
            // Units only 10 apart on each axis give 2 from CheckMinimumOverlap and
            // FAIL_MINOVERLAP.
            Assert.Equal(2, g.CheckMinimumOverlap());
            Assert.Equal(VALIDATION_RESULT.FAIL_MINOVERLAP, BlackfinGroupFunctions.ValidateGroupingModel(g));
            // An ID-127 unit of type 2 is not counted as unconfigured, while one of type 42 is
            // counted.
            g.AddVirtualBlackfin(Unit(127, 300, 300, type: 2));
            Assert.Equal(0, g.CheckForUnconfiguredUnits());
            g.AddVirtualBlackfin(Unit(127, 600, 600));
            Assert.Equal(1, g.CheckForUnconfiguredUnits());
            Assert.Equal(VALIDATION_RESULT.FAIL_UNCONFIGURED, BlackfinGroupFunctions.ValidateGroupingModel(g));
            Assert.Throws<VirtualBlackfinGroup.NoDevicesException>(() => new VirtualBlackfinGroup().CheckMinimumOverlap());
        }
    }
}
