/*
 * Models one count line: its polyline points, enabled and relay flags, count mode, numeric key and
 * the build version of its device. The constructor requires a build version and leaves the line
 * disabled, with no points and an empty name. Index turns Number into a position using an offset
 * chosen by that build version, and CountersModel builds "L" operand text from it. Equality
 * compares points and settings plus Number, while the MoveData methods copy everything except
 * Number from another line.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using PeopleCounterSetupTool.Validators;
using System.Reflection;

namespace PeopleCounterModel
{
    internal class IndividualCountLineModel
    {

        /// <summary>
        /// Set to a List&lt;Point&gt; in the constructor and never replaced, which the casts to
        /// List&lt;Point&gt; below rely on.
        /// </summary>
        internal IList<Point> CountlinePoints            { get; private set; }
        internal bool Enabled                            { get; set; }
        internal bool RelayOutputEnabled                 { get; set; }
        internal CountMode CountMode                     { get; set; }
        internal ushort Number                           { get; private set; }
        internal string PhysicalParentBuildVersion       { get; private set; }

        internal ushort Index
        {
            get
            {
#region variables
                if (string.IsNullOrEmpty(PhysicalParentBuildVersion) || string.IsNullOrWhiteSpace(PhysicalParentBuildVersion))
                {
                    throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " PhysicalParentBuildVersion must be populated");
                }
#endregion variables   

                if (BuildVersionValidator.BuildRevisionGreaterThan(PhysicalParentBuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
                {
                    // Newer builds subtract 7184 and older ones 7168; e.g. Number 7190 gives Index
                    // 6 on a newer build and 22 on an older one.
                    return (ushort)(Number - 7184);
                }

                return (ushort)(Number - 7168);
            }
        }

        internal string Name            { get; set; }  

        internal IndividualCountLineModel(ushort lineNumber, string parentBuildVersion)
        {
#region variables
            if (string.IsNullOrEmpty(parentBuildVersion) || string.IsNullOrWhiteSpace(parentBuildVersion))
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " parentBuildVersion must be populated");
            }
#endregion variables

#region create and disable
            CountlinePoints = new List<Point>();
            Number = lineNumber;
            PhysicalParentBuildVersion = parentBuildVersion;
            // Starts disabled, and through Disable sets Name to empty so the Name.Equals and
            // Name.GetHashCode calls work on a fresh line.
            Disable();
#endregion create and disable
        }

        /// <summary>
        /// Keeps only the first and last points. Removing index 1 repeatedly shifts the next
        /// interior point into that slot: with 5 points, n is 3, and three removals leave the
        /// original points 0 and 4. Lines with two or fewer points are untouched.
        /// </summary>
        internal void Reset()
        {
            // new model over extended so delete all poinst but 2
            if (CountlinePoints != null && ((List<Point>)CountlinePoints).Count > 2)
            {
                int n = ((List<Point>)CountlinePoints).Count - 2;
                for (int i = 0; i < n; ++i)
                {
                    ((List<Point>)CountlinePoints).RemoveAt(1);
                }
            }
        }

        /// <summary>
        /// Reverses the point order, so the last point becomes the first.
        /// </summary>
        internal void Flip()
        {
            if (CountlinePoints != null)
            {
                ((List<Point>)CountlinePoints).Reverse();
            }
        }

        internal void Disable()
        {
#region variables
            DisableKeepName();
            Name = string.Empty;
#endregion variables
        }

        /// <summary>
        /// Clears the flags, mode and points but leaves Name as it is; Disable calls this and then
        /// also empties Name.
        /// </summary>
        internal void DisableKeepName()
        {
#region variables
            Enabled             = false;
            RelayOutputEnabled  = false;
            CountMode           = CountMode.NOT_SET;

            if (CountlinePoints != null)
            {
                ((List<Point>)CountlinePoints).Clear();
            }
#endregion variables
        }

        /// <summary>
        /// Compares the points in order by X and Y, then Name, flags, mode and build version.
        /// Number is not compared, so two different lines can have equal data sections.
        /// </summary>
        internal bool DataSectionEqual(IndividualCountLineModel countline)
        {
#region variables
            if(countline == null)
            {
                return false;
            }

            if((CountlinePoints == null && countline.CountlinePoints != null) || ( CountlinePoints != null && countline.CountlinePoints == null) )
            {
                return false;
            }

            if(CountlinePoints.Count != countline.CountlinePoints.Count)
            {
                return false;
            }

            for(int index = 0; index < CountlinePoints.Count; index++)
            {
                var first = CountlinePoints[index];
                var second = countline.CountlinePoints[index];
                if (first.X != second.X || first.Y != second.Y)
                {
                    return false;
                }
            }
#endregion variables

            return Name.Equals(countline.Name) && Enabled == countline.Enabled && RelayOutputEnabled == countline.RelayOutputEnabled
                && CountMode == countline.CountMode && PhysicalParentBuildVersion.Equals(countline.PhysicalParentBuildVersion);
        }

        public override bool Equals(object obj)
        {
            if(null == obj)
            {
                return false;
            }

            var model = obj as IndividualCountLineModel;

            // For any other object type the cast yields null, DataSectionEqual returns false, and
            // the && stops before model.Number is read.
            return DataSectionEqual(model) && Number == model.Number;
        }

        public override int GetHashCode()
        {
            // Leaves out Number and the points; objects equal under Equals still share every field
            // used here, so they get equal hashes.
            return 
                Name.GetHashCode() ^ 
                Enabled.GetHashCode() ^ 
                RelayOutputEnabled.GetHashCode() ^ 
                CountMode.GetHashCode() ^ 
                PhysicalParentBuildVersion.GetHashCode();
        }

        /// <summary>
        /// Copies the data of countline including its name; Number stays this line's own.
        /// </summary>
        internal void MoveDataToHere(IndividualCountLineModel countline)
        {
#region variables
            if (countline == null)
            {
                throw new ArgumentNullException("countline", MethodBase.GetCurrentMethod().Name + " countline can not be null");
            }

            this.MoveDataToHereWithoutName(countline);
            Name = countline.Name;
#endregion variables
       }

        internal void MoveDataToHereWithoutName(IndividualCountLineModel countline)
        {
#region variables
            if (countline == null)
            {
                throw new ArgumentNullException("countline", MethodBase.GetCurrentMethod().Name + " countline can not be null");
            }
            #endregion variables

#region simple bits
            Enabled                     = countline.Enabled;
            CountMode                   = countline.CountMode;
            RelayOutputEnabled          = countline.RelayOutputEnabled;
            PhysicalParentBuildVersion  = countline.PhysicalParentBuildVersion;
#endregion simple bits

#region point bits
            // The points are cleared and rebuilt as new Point values, so later edits to one line's
            // list do not affect the other's.
            this.CountlinePoints.Clear();
            foreach (var point in countline.CountlinePoints)
            {
                this.CountlinePoints.Add(new Point(point.X, point.Y));
            }
#endregion point bits
        }

        public override string ToString()
        {
#region variables
            // Builds a single debugging line with every field, listing the points as X/Y pairs.
            var sPoints = string.Empty;
            foreach (var point in CountlinePoints)
            {
                sPoints += " X " + point.X + " Y " + point.Y;
            }
#endregion variables

            return 
                "Name " + Name +
                " Enabled " + Enabled + 
                " RelayOutputEnabled " + RelayOutputEnabled + 
                " CountMode " + CountMode +
                " Number " + Number +
                " PhysicalParentBuildVersion " + PhysicalParentBuildVersion +
                " CountlinePoints " + sPoints;
        }
    }
}
