/*
 * Turns a list of path maps into a picture on a templated canvas: a bitmap of the combined map's
 * cell values, with a smoothed outline of its boundaries drawn over it. Setting PathmapData, or
 * any change raised by that collection, runs CreatePathmap. CreatePathmap moves the change handler
 * to the current collection, merges the wrapped maps with PathMapFunctions.CombineMaps and gets
 * boundary point lists from ProcessMap. It then builds PathmapPathGeometry and PathmapImageBitmap
 * at 10 pixels per cell. The results are shown only once the template parts are found, so
 * OnApplyTemplate, forced at Loaded, runs the same work again. The bitmap and the outline both put
 * map row 0 at the bottom, so they line up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using JaldeRix.Utilities;
using DorlaTia.BlackfinCore;
using System.Windows.Shapes;

namespace JaldeRix
{
    public class PathmapControl : Control
    {
        #region Fields
        /// <summary>
        /// Names of the canvas, image and path parts looked up in the template.
        /// </summary>
        private const string _PathmapCanvas = "PathmapCanvas";
        private const string _PathmapImage = "PathmapImage";
        private const string _PathmapPath = "PathmapPath";
        #endregion

        #region Dependency Properties
        public static readonly DependencyProperty PathmapDataProperty = DependencyProperty.Register("PathmapData", typeof(IList<PathmapWrapper>), typeof(PathmapControl),
                                                                                            new PropertyMetadata(new PropertyChangedCallback(PathmapDataChanged)));
        #endregion

        #region Properties
        public IList<PathmapWrapper> PathmapData
        {
            get { return (IList<PathmapWrapper>)GetValue(PathmapDataProperty); }
            set { SetValue(PathmapDataProperty, value); }
        }

        private Canvas PathmapCanvas { get; set; }

        private Image PathmapImage { get; set; }

        private WriteableBitmap PathmapImageBitmap { get; set; }

        private Path PathmapPath { get; set; }

        private PathGeometry PathmapPathGeometry { get; set; }

        /// <summary>
        /// Top-left of the image on the canvas: the map's X and its negated Y, so a larger Y places
        /// the map higher.
        /// </summary>
        private Point Origin { get; set; } 
        #endregion

        #region constructor

        static PathmapControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PathmapControl), new FrameworkPropertyMetadata(typeof(PathmapControl)));
        }

        public PathmapControl()
        {
            this.Loaded += (o, e) => this.ApplyTemplate();
        } 
        #endregion

        #region public functions

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            PathmapCanvas = (Canvas)this.Template.FindName(_PathmapCanvas, this);
            PathmapImage = (Image)this.Template.FindName(_PathmapImage, this);
            PathmapPath = (Path)this.Template.FindName(_PathmapPath, this);
            // Data set before the template existed is drawn now that the parts are found.
            Draw();
        } 
        #endregion

        #region Dependency property broker

        private static void PathmapDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PathmapControl).CreatePathmap((IList<PathmapWrapper>)e.NewValue);
        } 
        #endregion

        #region Implementation

        private void CreatePathmap(IList<PathmapWrapper> pmd)
        {
            RemoveCollectionChangedHandler();
            List<PathMapData> list = new List<PathMapData>();
            // A null PathmapData combines no maps.
            foreach(PathmapWrapper wrapper in pmd ?? new List<PathmapWrapper>())
            {
                list.Add(wrapper.PathmapData);
            }
            AddCollectionChangedHandler();
            PathMapData pmdCombined = PathMapFunctions.CombineMaps(list);
            List<List<Point>> boundaries = PathMapFunctions.ProcessMap(pmdCombined);
            // A null result clears the stored geometry and bitmap and returns before the template
            // parts are touched.
            if(boundaries == null)
            {
                PathmapPathGeometry = null;
                PathmapImageBitmap = null;
                return;
            }

            double imageScale = 10;
            Origin = new Point(pmdCombined.X, -pmdCombined.Y);
            // The outline's origin is the image's bottom edge, Origin.Y plus the map height times
            // 10, because CreatePath subtracts each point's scaled Y from it. For example, a map
            // 20 high with Y = 5 has its image top at -5 and its path baseline at 195.
            PathmapPathGeometry = CreatePath(boundaries, new Point(Origin.X, Origin.Y + (pmdCombined.Height * 10)),imageScale);
            CreateBMP(pmdCombined, 10);
            // Before the template is applied there are no parts to show it in; OnApplyTemplate
            // draws it then.
            if (PathmapImage == null)
                return;
            PathmapImage.Source = PathmapImageBitmap;
            Canvas.SetLeft(PathmapImage, Origin.X);
            Canvas.SetTop(PathmapImage, Origin.Y);
            PathmapPath.Data = PathmapPathGeometry;
        }

        private void Draw()
        {
            CreatePathmap(PathmapData);
        }

        /// <summary>
        /// Writes the map cells into a premultiplied BGRA bitmap, each cell as a scale-by-scale
        /// block of pixels. A non-positive scale throws. The existing bitmap is reused when its
        /// size already matches.
        /// </summary>
        private void CreateBMP(PathMapData map, int scale)
        {
            if (scale <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            if(PathmapImageBitmap == null || PathmapImageBitmap.Width!= map.Width*scale || PathmapImageBitmap.Height != map.Height*scale)
            {
                PathmapImageBitmap = new WriteableBitmap(map.Width * scale, map.Height * scale, 96, 96, PixelFormats.Pbgra32, null);
            }
            // Four bytes per pixel, so a map 20 wide at scale 10 gives rows of 800 bytes.
            int stride = ((map.Width * scale * 32 + 7) / 8);
            byte[] pixels = new byte[stride * map.Height * scale];
            byte[] pathmap = map.PathMap;
            int height = map.Height;
            int width = map.Width;
            // Here x runs over map rows and y over columns; PathMap is read row by row, with width
            // values per row.
            for (int x = 0; x < height; x++)
            {
                for (int y = 0; y < width; y++)
                {
                    // Alpha is the cell value times 1.4, capped at 255: a value of 100 gives 140,
                    // and 200 gives 255. The colour channels are scaled by alpha as Pbgra32
                    // expects, so A = 140 gives R 3, G 10 and B 140.
                    Byte A = Convert.ToByte(Math.Min(255, 1.4 * pathmap[x * width + y]));
                    Byte R = (Byte)(6.0 * (A / 255.0));
                    Byte G = (Byte)(19.0 * (A / 255.0));
                    Byte B = (Byte)(255.0 * (A / 255.0));

                    for (int i = 0; i < scale; i++)
                    {
                        for (int j = 0; j < scale; j++)
                        {
                            // Map row x lands at bitmap row (height - x - 1) * scale onward,
                            // flipping the map so row 0 is at the bottom. The byte offset is the
                            // pixel index times 4, in B, G, R, A order.
                            int index = ((height - x - 1) * scale + i) * width * scale + (y * scale) + j;
                            pixels[index * 4 + 3] = A;
                            pixels[index * 4 + 2] = R;
                            pixels[index * 4 + 1] = G;
                            pixels[index * 4 + 0] = B;
                        }
                    }
                }
            }
            PathmapImageBitmap.WritePixels(new Int32Rect(0, 0, width * scale, height * scale), pixels, stride, 0);
        }

        /// <summary>
        /// Each boundary list becomes one closed figure of quadratic B-spline samples. A list needs
        /// at least two points, and it gets its second-to-last point inserted at the front, which
        /// changes the caller's list, so the first window wraps around from the end. A point maps
        /// to x = origin.X + X * scale and y = origin.Y - Y * scale, so Y grows upward.
        /// </summary>
        private static PathGeometry CreatePath(List<List<Point>> boundaries, Point origin, double ImageScale)
        {
            PathGeometry path = new PathGeometry();
            path.FillRule = FillRule.Nonzero;
            if(boundaries != null)
            {
                foreach (List<Point> points in boundaries)
                {
                    points.Insert(0, points[points.Count - 2]);
                    PathFigure figure = new PathFigure();
                    PolyLineSegment segment = new PolyLineSegment();
                    for (int i = 0; i < points.Count - 2; i++)
                    {
                        Point P1 = new Point(origin.X + points[i].X * ImageScale, -(-origin.Y + points[i].Y * ImageScale));
                        Point P2 = new Point(origin.X + points[i + 1].X * ImageScale, -(-origin.Y + points[i + 1].Y * ImageScale));
                        Point P3 = new Point(origin.X + points[i + 2].X * ImageScale, -(-origin.Y + points[i + 2].Y * ImageScale));
                        // Takes five samples, at t = 0 to 1 in steps of 0.25, for each window of
                        // three points. The t = 1 sample of one window equals the t = 0 sample of
                        // the next, since both are the midpoint of the points they share.
                        for (int j = 0; j <= 4; ++j)
                        {
                            double t = (double)j / 4.0;
                            double b_x = BSpline_Quad_Cal_num(P1.X, P2.X, P3.X, t);
                            double b_y = BSpline_Quad_Cal_num(P1.Y, P2.Y, P3.Y, t);
                            segment.Points.Add(new Point(b_x, b_y));
                        }
                    }
                    // Appending the first sample again closes the outline.
                    figure.StartPoint = segment.Points[0];
                    segment.Points.Add(figure.StartPoint);
                    figure.Segments.Add(segment);
                    path.Figures.Add(figure);
                }
            }
            return path;
        }

        /// <summary>
        /// Uniform quadratic B-spline: 0.5 * ((1-t)^2 p0 + (1 + 2t - 2t^2) p1 + t^2 p2). At t = 0
        /// it gives the midpoint of p0 and p1, and at t = 1 that of p1 and p2. For example, p = 0,
        /// 10, 20 with t = 0.5 gives 10.
        /// </summary>
        private static double BSpline_Quad_Cal_num(double p0, double p1, double p2, double t)
        {
            return (0.5 * (((t * t - 2 * t + 1) * p0) - ((2 * t * t - 2 * t - 1) * p1) + (t * t * p2)));
        } 
        #endregion

        #region collection changed handling

        // The collection the handlers were attached to, so they come off it even after the property changed.
        private IList<PathmapWrapper> Hooked;

        /// <summary>
        /// Records the hooked collection so the handler can come off it later, even after
        /// PathmapData has changed.
        /// </summary>
        private void AddCollectionChangedHandler()
        {
            Hooked = this.PathmapData;
            if (this.PathmapData is System.Collections.Specialized.INotifyCollectionChanged)
            {
                (this.PathmapData as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(PathmapControl_CollectionChanged);
            }
        }

        /// <summary>
        /// Removes the handler from the previously hooked collection before CreatePathmap hooks the
        /// current one.
        /// </summary>
        private void RemoveCollectionChangedHandler()
        {
            if (Hooked is System.Collections.Specialized.INotifyCollectionChanged)
            {
                (Hooked as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(PathmapControl_CollectionChanged);
            }
        }

        /// <summary>
        /// Any change redraws from the sending collection, not from the property.
        /// </summary>
        private void PathmapControl_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.CreatePathmap(sender as IList<PathmapWrapper>);
        } 
        #endregion
    }
}
