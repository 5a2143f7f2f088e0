using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;

using DorlaTia.BlackfinCore;


namespace JaldeRix.Utilities
{
    class GroundPlaneTransformFunctions
    {
        #region Closed Form Solution Methods

        // Constants defining keystone distortion calculation
        private const double k = 1.169900865777669;
        private const double a = 0.950069510119638;
        private const double E = 0.04;
        private const double LensOffset = 7.45;

        /// <summary>
        /// Convert from real world units into raw coordinate system
        /// </summary>
        public static Point NormalizeRawPixel(Point p)
        {
            // Scales a 1600 by 1200 pixel frame to 1.5 by 0.75. For example, (800, 600) becomes
            // (0.75, 0.375).
            double X = 1.5f * (p.X / 1600.0f);
            double Y = 0.75f * (p.Y / 1200.0f);

            return new Point(X, Y);
        }


        /// <summary>
        /// Converts from real-world (cm) to raw video (fov2)
        /// </summary>
        public static Point TransformGroundPlaneToVideo(Point p, double height)
        {
            double r_m = p.X/100.0f;
            // Input is in centimetres and is shifted along Y by LensOffset so the lens axis
            // becomes the origin, then converted to metres.
            double s_m = (p.Y - LensOffset)/100.0f;

            double distance = Math.Sqrt(Math.Pow(r_m, 2) + Math.Pow(s_m, 2));

            // The lens axis itself maps to the video origin. Returning early here avoids dividing
            // by zero below.
            if (distance == 0.0f) return new Point(0.0f, 0.0f);

            // v is the radial video distance. Multiplying the unit direction by v keeps the
            // bearing and changes only the length.
            double v = a * Math.Atan((k * distance) / (a * (height - E)));

            double X = r_m / distance * v;
            double Y = s_m / distance * v;

            return new Point(X, Y);

        }


        /// <summary>
        /// Converts from raw video (FOV^2) to real-world (cm)
        /// </summary>
        public static Point TransformVideoToGroundPlane(Point p, double height)
        {
            double r = p.X;
            double s = p.Y;

            double distance = Math.Sqrt(Math.Pow(r, 2) + Math.Pow(s, 2));
            if (distance == 0.0f) return new Point(0.0f, 0.0f);
            // tan(distance / a) has a pole at a*π/2, about 1.4924. Radii at or past 1.49 are
            // rejected before they reach it.
            if (distance >= 1.49) throw new ArgumentException();

            double d = a * (height - E) * Math.Tan(distance / a) / k;

            double X = r / distance * d;
            double Y = s / distance * d;

            // This converts back to centimetres and restores LensOffset, reversing
            // TransformGroundPlaneToVideo.
            return new Point(X*100.0f, Y*100.0f+LensOffset);
        }

        #endregion


        #region Collection manipulations


        /// <summary>
        /// Takes a list of xy points that defines a line, and splits it into equal sections
        /// as best as possible
        /// </summary>
        public static IEnumerable<Point> SplitLine(IEnumerable<Point> countline, double split_size)
        {
            // Fewer than two input points yield an empty list. ElementAt re-walks the sequence, so
            // a lazy source is enumerated many times.
            List<Point> new_line = new List<Point>();

            // Split all of the count lines
            for (int i = 0; i < countline.Count() - 1; i++)
            {
                Point p1 = countline.ElementAt(i);
                Point p2 = countline.ElementAt(i + 1);

                double distance_cm = Math.Sqrt(Math.Pow((p2.Y - p1.Y), 2) + Math.Pow((p2.X - p1.X), 2));
                double angle = 0;
                double dy = p2.Y - p1.Y;
                double dx = p2.X - p1.X;

                // If the x and y are not 0 then find angle
                if (dx != 0 && dy != 0)
                {
                    // Atan alone cannot tell opposite quadrants apart. The corrections below map
                    // the angle into 0 to 2π from the signs of dx and dy.
                    angle = Math.Atan(dy / dx); //Rise over run
                }

                // Handle a special case of counts tangent to the quadrant lines
                if (dx > 0 && dy < 0) angle += 2.0 * Math.PI;
                // This also covers a horizontal leftward segment (dy == 0), giving π.
                if (dx < 0) angle += Math.PI;
                if (dx == 0)
                {
                    if (dy > 0)
                        angle = Math.PI / 2.0;
                    else if (dy < 0)
                        angle = 3.0 * (Math.PI / 2.0);
                }

                // Calculate the split values (That amount to add to the count point the normalize each line)
                double split_x = (double)split_size * Math.Cos(angle);
                double split_y = (double)split_size * Math.Sin(angle);

                // Each segment emits p1, then floor(length / split_size) stepped points, then p2.
                // Interior vertices therefore appear twice. For example, a 25 cm segment with a
                // split of 10 gives p1, +10, +20 and p2.
                new_line.Add(new Point(p1.X, p1.Y));
                for (int j = (int)(distance_cm / split_size); j > 0; j--)
                {
                    // Each step builds on the last point added, so the steps accumulate from p1.
                    new_line.Add(new Point(new_line.Last().X + split_x, new_line.Last().Y + split_y));
                }
                new_line.Add(new Point(p2.X, p2.Y));
            }

            return new_line;
        }

        #endregion

        #region Auto Counting

        // Grid defined from a point in upper left corner..
        // Left to right then down a specified amount
        // 0 - 2 0 - 3 , not 0 - 1 0 - 2
        public static FlashCountline GenerateGrid(int x_m, int y_m, int size)
        {
            // Arguments are half-extents in metres; coordinates are in centimetres. The first pass
            // zigzags in horizontal rows, and the second zigzags in vertical columns over the same
            // area.
            FlashCountline grid = new FlashCountline();
            // Each iteration lays two rows, at y and y + size, so y advances by 2*size. For
            // example, x_m = 1, y_m = 1 and size = 50 give rows at -100, -50, 0 and 50.
            for (int y = -y_m * 100; y < y_m * 100; y += size * 2)
            {
                for (int x = -x_m * 100; x <= x_m * 100; x += size)
                {
                    BlackfinPoint p = new BlackfinPoint();
                    p.ThePoint = new Point(x, y);

                    grid.PointList.Add(p);
                }

                // This turn point links the end of the rightward row to the start of the leftward
                // one.
                BlackfinPoint o1 = new BlackfinPoint();
                o1.ThePoint = new Point((x_m * 100), (y + size));
                grid.PointList.Add(o1);

                for (int x = x_m * 100; x >= -x_m * 100; x -= size)
                {
                    BlackfinPoint p = new BlackfinPoint();
                    p.ThePoint = new Point(x, (y + size));

                    grid.PointList.Add(p);
                }

                // This turn point leads into the next row pair. On the last pair it can fall
                // beyond the grid edge.
                BlackfinPoint o2 = new BlackfinPoint();
                o2.ThePoint = new Point((-x_m * 100), (y+size * 2));
                grid.PointList.Add(o2);
            }

            // Same zigzag as above, using columns instead of rows: down at x, then up at x + size.
            for (int x = -x_m * 100; x < x_m * 100; x += size * 2)
            {
                for (int y = y_m * 100; y >= -y_m * 100; y -= size)
                {
                    BlackfinPoint p = new BlackfinPoint();
                    p.ThePoint = new Point(x, y);

                    grid.PointList.Add(p);
                }

                BlackfinPoint o1 = new BlackfinPoint();
                o1.ThePoint = new Point((x + size), (-y_m * 100));
                grid.PointList.Add(o1);

                for (int y = -y_m * 100; y <= y_m * 100; y += size)
                {
                    BlackfinPoint p = new BlackfinPoint();
                    p.ThePoint = new Point(x + size, y);

                    grid.PointList.Add(p);
                }

                BlackfinPoint o2 = new BlackfinPoint();
                o2.ThePoint = new Point((x + size * 2), (y_m * 100 ));
                grid.PointList.Add(o2);
            }

            return grid;
        }
       

        #endregion
    }
}
