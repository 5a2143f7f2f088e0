/*
 * Builds the view of the path maps: a tinted bitmap of the combined PathMap and a smoothed outline
 * geometry from the traced InitNMap regions. Update runs CombineMaps and ProcessMap, then
 * CreatePath and CreateBMP, using 10 units per cell to match CombineMaps. When no outlines come
 * back, Path and Bmp are cleared. Both outputs flip rows so that larger Y lies higher on screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DorlaTia.BlackfinCore;
using JaldeRix.Utilities;

namespace PeopleCounterModel
{
    public class PathMapModel
    {
        public WriteableBitmap Bmp { get; private set; }
        public PathGeometry Path { get; private set; }
        public Point Origin { get; private set; }

        internal void Update(List<PathMapData> list)
        {
            PathMapData data = PathMapFunctions.CombineMaps(list);
            var boundaries = PathMapFunctions.ProcessMap(data);
            if (boundaries == null)
            {
                Path = null;
                Bmp = null;
                return;
            }
            double ImageScale = 10;
            // data.Y is the top edge of the combined maps, so Origin is the top-left corner in a
            // frame with a negated vertical axis. CreatePath gets the corner Height × 10 lower,
            // from which cell rows are measured upward.
            Origin = new Point(data.X, -data.Y);
            Path = CreatePath(boundaries, new Point(Origin.X, Origin.Y + data.Height * 10), ImageScale);
            CreateBMP(data,10);
        }

        /// <summary>
        /// Fills Bmp with one scale × scale block per cell, reusing the bitmap when its size
        /// already matches. Pbgra32 stores premultiplied B, G, R, A bytes, so each colour channel
        /// is scaled by alpha/255; at full alpha the colour is (6, 19, 255), and zero cells are
        /// transparent. Alpha is 1.4 × value, rounded and capped at 255, so values from 182 up are
        /// fully opaque.
        /// </summary>
        private void CreateBMP(PathMapData map,int scale)
        {
            if (scale <= 0)
                throw new ArgumentOutOfRangeException();
            if (Bmp == null || Bmp.Width != map.Width*scale || Bmp.Height != map.Height*scale)
                Bmp = new WriteableBitmap(map.Width*scale, map.Height*scale, 96, 96, PixelFormats.Pbgra32, null);

            int stride = (map.Width * scale * 32 + 7) / 8;
            var pixels = new byte[stride * map.Height*scale];
            byte[] dataGet = map.PathMap;
            int height = map.Height;
            int xSize = map.Width;
            for (int t = 0; t < height; t++)
            {
                for (int q = 0; q < xSize; q++)
                {
                    byte _a = Convert.ToByte(Math.Min(255.0, 1.4 * dataGet[t * xSize + q]));
                    byte _r = (byte)((6.0) * (_a / 255.0));
                    byte _g = (byte)((19.0) * (_a / 255.0));
                    byte _b = (byte)((255.0) * (_a / 255.0));
                    for (int k = 0; k < scale; k++)
                        for (int m = 0; m < scale; m++)
                        {
                            // Map row t is written to bitmap rows starting at (height − t − 1) ×
                            // scale, so row 0 ends up at the bottom.
                            int tt = ((height - t - 1) * scale + k) * xSize*scale + q*scale + m;
                            pixels[tt * 4 + 3] = _a;
                            pixels[tt * 4 + 2] = _r;
                            pixels[tt * 4 + 1] = _g;
                            pixels[tt * 4] = _b;
                        }
                }
            }
            Bmp.WritePixels(new Int32Rect(0, 0, xSize * scale, height * scale), pixels, stride, 0);
        }

        /// <summary>
        /// Turns each traced border into a closed figure of quadratic B-spline samples, modifying
        /// the boundary lists. The second-to-last point, the last distinct cell before the start
        /// repeats, is inserted at the front so the spline windows wrap round the start. Each
        /// window of three consecutive points gives 5 samples at t = 0, 0.25, … 1, running from the
        /// midpoint of the first pair to the midpoint of the second, which rounds the corners.
        /// </summary>
        private static PathGeometry CreatePath(List<List<System.Windows.Point>> boundaries, System.Windows.Point origin, double ImageScale)
        {
            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.FillRule = FillRule.Nonzero;
            if (boundaries != null)
            {
                foreach (var points in boundaries)
                {
                    points.Insert(0, points[points.Count - 2]);
                    PathFigure pathFigure = new PathFigure();
                    PolyLineSegment polySeg = new PolyLineSegment();
                    for (int i = 0; i < points.Count - 2; i++)
                    {
                        // Cells become drawing coordinates at ImageScale units per cell, with y =
                        // origin.Y − row × ImageScale, so higher rows go up.
                        Point P0 = new Point(origin.X + points[i].X * ImageScale, -(-origin.Y + points[i].Y * ImageScale));
                        Point P1 = new Point(origin.X + points[i + 1].X * ImageScale, -(-origin.Y + points[i + 1].Y * ImageScale));
                        Point P2 = new Point(origin.X + points[i + 2].X * ImageScale, -(-origin.Y + points[i + 2].Y * ImageScale));
                        const int numPoints = 4;
                        for (int k = 0; k <= numPoints; k++)
                        {
                            double t = k / (double)numPoints;
                            double x = BSpline_Quad_Cal_num(P0.X, P1.X, P2.X, t);
                            double y = BSpline_Quad_Cal_num(P0.Y, P1.Y, P2.Y, t);
                            polySeg.Points.Add(new Point(x, y));
                        }
                    }
                    pathFigure.StartPoint = polySeg.Points[0];
                    // Repeating the first sample closes the figure.
                    polySeg.Points.Add(pathFigure.StartPoint);
                    pathFigure.Segments.Add(polySeg);
                    pathGeometry.Figures.Add(pathFigure);
                }
            }
            return pathGeometry;
        }

        /// <summary>
        /// Uniform quadratic B-spline: 0.5 × ((1 − t)² p0 + (1 + 2t − 2t²) p1 + t² p2). Example: p0
        /// = 0, p1 = 10, p2 = 20 at t = 0.5 gives 0.5 × (0 + 15 + 5) = 10.
        /// </summary>
        private static double BSpline_Quad_Cal_num(double p0, double p1, double p2, double t)
        {
            return 0.5 * ((t * t - 2 * t + 1) * p0 - (2 * t * t - 2 * t - 1) * p1 + t * t * p2);
        }
    }
}
