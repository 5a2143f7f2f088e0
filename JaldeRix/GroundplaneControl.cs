/*
 * Draws a measured ground grid inside a WPF panel and lets the mouse wheel zoom the whole control.
 * The grid lives on an inner Canvas that holds gridlines, two thicker axis lines and unit labels
 * over a fill colour. The first Loaded event takes a snapshot of the current render transform.
 * Zoom later rebuilds RenderTransform from that snapshot, so zoom levels replace each other
 * instead of compounding. DrawGrid clears and rebuilds every drawn element, and it runs on each
 * Loaded event and whenever the unit of measure changes. Measure and arrange size the control at
 * 100 pixels per grid cell, while drawn spacing follows the selected unit's pixel conversion.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;

namespace JaldeRix
{
    /// <summary>
    /// Pairs a unit's label text with how many pixels one unit spans on the drawn grid.
    /// </summary>
    public class SelectedUnitOfMeasurement
    {        
        public string Abv { get; set; }        
        /// <summary>
        /// Pixels per unit; DrawGrid and TranslateRenderPoint divide it by 100 to get the factor
        /// applied to the origin offset, e.g. 91.44 / 100 = 0.9144.
        /// </summary>
        public double PixelConv { get; set; }
    }

    public class GroundplaneControl : CanvasControl
    {
        /// <summary>
        /// Render transform captured on the first Loaded event and flattened into one matrix; while
        /// it is null, Zoom does nothing.
        /// </summary>
        private Transform OriginalTransform;

        /// <summary>
        /// Default is 0, which GroundplaneZoomChanged ignores; the constructor immediately sets
        /// 1.0.
        /// </summary>
        new public static readonly DependencyProperty GroundplaneZoomProperty = DependencyProperty.Register("GroundplaneZoom", typeof(double), typeof(GroundplaneControl),
                new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsArrange, new PropertyChangedCallback(GroundplaneZoomChanged)));


        public static readonly DependencyProperty GroundplaneGridlinesColourProperty = DependencyProperty.Register("GroundplaneGridlinesColour", typeof(Brush), typeof(GroundplaneControl),
                new FrameworkPropertyMetadata((Brush)Brushes.Gray, FrameworkPropertyMetadataOptions.AffectsArrange));
        
        public static readonly DependencyProperty GroundplaneAxisColourProperty = DependencyProperty.Register("GroundplaneAxisColour", typeof(Brush), typeof(GroundplaneControl),
                new FrameworkPropertyMetadata((Brush)Brushes.Black, FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty GroundplaneColourProperty = DependencyProperty.Register("GroundplaneColour", typeof(Brush), typeof(GroundplaneControl),
                new FrameworkPropertyMetadata((Brush)Brushes.Green, FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty GroundplaneTextColourProperty = DependencyProperty.Register("GroundplaneTextColour", typeof(Brush), typeof(GroundplaneControl),
                new FrameworkPropertyMetadata((Brush)Brushes.Black, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Grid height in whole cells; measure and arrange turn it into 100 pixels per cell, while
        /// DrawGrid multiplies it by the unit's pixel conversion.
        /// </summary>
        public static readonly DependencyProperty GroundplaneGridHeightProperty = DependencyProperty.Register("GroundplaneGridHeight", typeof(int), typeof(GroundplaneControl),
               new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Width counterpart of GroundplaneGridHeight; like the colour properties, a change only
        /// flags arrange and does not rebuild the drawn grid.
        /// </summary>
        public static readonly DependencyProperty GroundplaneGridWidthProperty = DependencyProperty.Register("GroundplaneGridWidth", typeof(int), typeof(GroundplaneControl),
               new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Unlike the size and colour properties, a unit change redraws the whole grid through
        /// GroundplaneUnitOfMeasureChanged.
        /// </summary>
        public static readonly DependencyProperty GroundplaneUnitOfMeasureProperty = DependencyProperty.Register("GroundplaneUnitOfMeasure", typeof(UnitOfMeasurement), typeof(GroundplaneControl), new PropertyMetadata(UnitOfMeasurement.METRE, new PropertyChangedCallback(GroundplaneUnitOfMeasureChanged)));

        /// <summary>
        /// Wraps a dependency property declared outside this class; when true, DrawGrid puts the
        /// origin at the centre of the 100-pixel-per-cell area, otherwise at its top-left.
        /// </summary>
        private bool OriginIsCentered
        {
            get { return (bool)GetValue(OriginIsCenteredProperty); }
            set { SetValue(OriginIsCenteredProperty, value); }
        }

        private Point StartDragPoint { get; set; }

        private bool DragStarted { get; set; }

        /// <summary>
        /// Builds a new descriptor on every read: a metre spans 100 pixels and a yard 91.44,
        /// matching 0.9144 metres per yard.
        /// </summary>
        private SelectedUnitOfMeasurement SelectedUnitOfMeasure
        {
            get
            {
                switch (this.GroundplaneUnitOfMeasure)
                {
                    case UnitOfMeasurement.METRE:
                        return new SelectedUnitOfMeasurement { Abv = "m", PixelConv = 100 };
                        
                    case UnitOfMeasurement.YARD:
                        return new SelectedUnitOfMeasurement { Abv = "yd", PixelConv = 91.44 };

                    default:
                        return null;
                }
            }
        }

        public double GroundplaneZoom
        {
            get { return (double)GetValue(GroundplaneZoomProperty); }
            set { SetValue(GroundplaneZoomProperty, value); }
        }
        
        /// <summary>
        /// Zero or negative values leave the render transform as it is; positive ones rebuild it,
        /// which only takes effect once OriginalTransform exists.
        /// </summary>
        private static void GroundplaneZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((double)e.NewValue > 0)
                (d as GroundplaneControl).Zoom();
        }

        public Brush GroundplaneGridlinesColour
        {
            get { return (Brush)GetValue(GroundplaneGridlinesColourProperty); }
            set { SetValue(GroundplaneGridlinesColourProperty, value); }
        }

        public Brush GroundplaneAxisColour
        {
            get { return (Brush)GetValue(GroundplaneAxisColourProperty); }
            set { SetValue(GroundplaneAxisColourProperty, value); }
        }

        public Brush GroundplaneColour
        {
            get { return (Brush)GetValue(GroundplaneColourProperty); }
            set { SetValue(GroundplaneColourProperty, value); }
        }

        public Brush GroundplaneTextColour
        {
            get { return (Brush)GetValue(GroundplaneTextColourProperty); }
            set { SetValue(GroundplaneTextColourProperty, value); }
        }

        public int GroundplaneGridHeight
        {
            get { return (int)GetValue(GroundplaneGridHeightProperty); }
            set { SetValue(GroundplaneGridHeightProperty, value); }
        }

        public int GroundplaneGridWidth
        {
            get { return (int)GetValue(GroundplaneGridWidthProperty); }
            set { SetValue(GroundplaneGridWidthProperty, value); }
        }

        /// <summary>
        /// Rebuilds spacing, labels and canvas size together so they always agree on the unit.
        /// </summary>
        private static void GroundplaneUnitOfMeasureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) 
        { 
            (d as GroundplaneControl).DrawGrid(); 
        }

        public UnitOfMeasurement GroundplaneUnitOfMeasure
        {
            get { return (UnitOfMeasurement)GetValue(GroundplaneUnitOfMeasureProperty); }
            set { SetValue(GroundplaneUnitOfMeasureProperty, value); }
        }

        /// <summary>
        /// Points the default style lookup at this type, so a theme style keyed by
        /// GroundplaneControl applies to it.
        /// </summary>
        static GroundplaneControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GroundplaneControl),
                        new FrameworkPropertyMetadata(typeof(GroundplaneControl)));

            
        }

        private Canvas drawingCanvas = new Canvas();

        public GroundplaneControl()
            : base()
        {
            // This runs GroundplaneZoomChanged, but Zoom returns early because OriginalTransform
            // is still null; the Loaded handler applies the zoom later.
            this.GroundplaneZoom = 1.0;

            this.MouseWheel += new MouseWheelEventHandler(Groundplane_MouseWheel);
            // Makes the scaling in Zoom happen about the control's centre rather than its top-left
            // corner.
            this.RenderTransformOrigin = new Point(0.5, 0.5);
            // Index 0 keeps the grid canvas as the first child, so it draws beneath children added
            // later at equal ZIndex.
            Children.Insert(0, drawingCanvas);
            OriginIsCentered = true;
            
            this.Loaded += new RoutedEventHandler(GroundplaneControl_Loaded);
        }

        private void GroundplaneControl_Loaded(object sender, RoutedEventArgs e)
        {

            // Loaded can fire again when the control re-enters the visual tree; keeping the first
            // snapshot stops an already zoomed transform from becoming the base.
            if (OriginalTransform == null)
            {
                // Wrapping the current RenderTransform in a group and reading its Value flattens
                // it into one fixed matrix.
                TransformGroup group = new TransformGroup();
                MatrixTransform transform = new MatrixTransform();
                group.Children.Add(this.RenderTransform);
                transform.Matrix = group.Value;
                OriginalTransform = transform;
                // Applies the zoom set before loading, which Zoom skipped while no snapshot
                // existed.
                if (GroundplaneZoom > 0)
                    Zoom();
            }
            
            // Runs on every load, so the grid reflects the property values current at that moment.
            this.DrawGrid();
        }

        /// <summary>
        /// WPF otherwise clips content that exceeds the layout slot even with ClipToBounds false;
        /// returning null lets the oversized grid draw past the slot.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            if (!ClipToBounds)
                return null;
            return base.GetLayoutClip(layoutSlotSize);
        }
        
        /// <summary>
        /// Steps zoom by 0.2 per wheel event in the wheel's direction, held within 0.2 to 2.0: from
        /// 1.8 a forward notch sets 2.0, from 2.0 it stays at 2.0, and from 0.4 a backward notch
        /// lands on 0.2 through the else branch.
        /// </summary>
        private void Groundplane_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            double newZoom = GroundplaneZoom;
            
            newZoom += 0.2 * Math.Sign(e.Delta);

            if (newZoom > 0.2)
            {
                if (newZoom < 2.0)
                    GroundplaneZoom += 0.2 * Math.Sign(e.Delta);
                else
                    GroundplaneZoom = 2.0;
            }
            else
                GroundplaneZoom = 0.2;
        }

        /// <summary>
        /// Builds scale, then the snapshot's linear part, then its offset, so the offset is not
        /// scaled: with offset (50, 0), identity linear part and zoom 2, the point (10, 0) becomes
        /// (20, 0) and ends at (70, 0).
        /// </summary>
        private void Zoom()
        {
            if (OriginalTransform != null)
            {
                TransformGroup group = new TransformGroup();

                Matrix matrix = OriginalTransform.Value;
                TranslateTransform translateTransform = new TranslateTransform(matrix.OffsetX, matrix.OffsetY);

                matrix.OffsetX = 0;
                matrix.OffsetY = 0;

                MatrixTransform newMatrixTransform = new MatrixTransform(matrix);

                ScaleTransform scaleTransform = new ScaleTransform(GroundplaneZoom, GroundplaneZoom);
                group.Children.Add(scaleTransform);
                group.Children.Add(newMatrixTransform);
                group.Children.Add(translateTransform);
                this.RenderTransform = group;
            }
        }        

        /// <summary>
        /// Pins Width and Height at 100 pixels per grid cell after the base arrange, e.g. GridWidth
        /// 12 gives Width 1200 whatever the unit; the base result is still returned.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            Size returnSize = base.ArrangeOverride(arrangeSize);            
            this.Height = GroundplaneGridHeight * 100;
            this.Width = GroundplaneGridWidth * 100;            

            return returnSize;
        }

        /// <summary>
        /// The desired size ignores the constraint and follows the same 100-pixel-per-cell rule as
        /// ArrangeOverride.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            // There is no effective limit to the child size
            Size mySize = new Size(Double.PositiveInfinity, Double.PositiveInfinity);
            foreach (UIElement element in InternalChildren)
            {
                if (element != null)
                    element.Measure(mySize);
            }
            
            return new Size(GroundplaneGridWidth * 100, GroundplaneGridHeight * 100);
        }

        /// <summary>
        /// Rebuilds every element from the current properties, clearing the canvas first so
        /// repeated calls do not stack copies.
        /// </summary>
        private void DrawGrid()
        {            

            GeometryGroup verticalheightGridlines = new GeometryGroup();
            GeometryGroup axisLines = new GeometryGroup();                                 

            // Logical origin in control pixels; when centred, GridWidth 4 and GridHeight 6 give
            // (200, 300), otherwise it is (0, 0).
            this.m_middle = new Point(OriginIsCentered ? (this.GroundplaneGridWidth * 100) / 2 : 0,
                                        OriginIsCentered ? (this.GroundplaneGridHeight * 100) / 2 : 0);

            this.drawingCanvas.Children.Clear();
            
            // The drawn extent follows the unit: 4 cells are 400 px in metres and 365.76 px in
            // yards.
            double gridlineHeight = GroundplaneGridHeight * SelectedUnitOfMeasure.PixelConv;
            double gridlineWidth = GroundplaneGridWidth * SelectedUnitOfMeasure.PixelConv;

            double halvedWidth = gridlineWidth / 2.0;
            double halvedHeight = gridlineHeight / 2.0;

            drawingCanvas.Width = gridlineWidth;
            drawingCanvas.Height = gridlineHeight;
                       
            // Lines run from one half-extent to the other in unit steps: a width of 400 gives x =
            // -200, -100, 0, 100, 200, which is five lines, while 300 gives -150, -50, 50, 150
            // with none at 0.
            for (double x = -halvedWidth; x <= halvedWidth; x += SelectedUnitOfMeasure.PixelConv)
            {
                LineGeometry LineVertical = new LineGeometry();
                LineVertical.StartPoint = TranslateRenderPoint(new Point(x, -halvedHeight));
                LineVertical.EndPoint = TranslateRenderPoint(new Point(x, halvedHeight));
                verticalheightGridlines.Children.Add(LineVertical);
            }

            for (double y = -halvedHeight; y <= halvedHeight; y += SelectedUnitOfMeasure.PixelConv)
            {
                LineGeometry LineHorizontal = new LineGeometry();
                LineHorizontal.StartPoint = TranslateRenderPoint(new Point(-halvedWidth, y));
                LineHorizontal.EndPoint = TranslateRenderPoint(new Point(halvedWidth, y));                
                verticalheightGridlines.Children.Add(LineHorizontal);
            }
            
            // The axes are drawn separately through 0, so they appear even where no gridline lies,
            // and they are added after the gridlines so they sit on top.
            LineGeometry axisLineX = new LineGeometry();
            axisLineX.StartPoint = TranslateRenderPoint(new Point(-halvedWidth, 0));
            axisLineX.EndPoint = TranslateRenderPoint(new Point(halvedWidth, 0));
            LineGeometry axisLineY = new LineGeometry();
            axisLineY.StartPoint = TranslateRenderPoint(new Point(0, halvedHeight));
            axisLineY.EndPoint = TranslateRenderPoint(new Point(0, -halvedHeight));
            axisLines.Children.Add(axisLineX);
            axisLines.Children.Add(axisLineY);
                        
            Path linesPath = new Path();
            linesPath.Data = verticalheightGridlines;
            linesPath.Fill = GroundplaneGridlinesColour;
            linesPath.Stroke = GroundplaneGridlinesColour;

            

            Path axis = new Path();
            axis.Data = axisLines;
            axis.Fill = GroundplaneAxisColour;
            axis.Stroke = GroundplaneAxisColour;
            axis.StrokeThickness = 2;           

            drawingCanvas.Children.Add(linesPath);            
            drawingCanvas.Children.Add(axis);

            // This shift cancels the offset TranslateRenderPoint adds. With a centred origin the
            // offset equals the half-extent (metre width 4: 200; yard: 200 × 0.9144 = 182.88), so
            // every point stays non-negative inside the canvas.
            TranslateTransform middleSpotTransform = new TranslateTransform();
            middleSpotTransform.X = -(this.m_middle.X * (SelectedUnitOfMeasure.PixelConv / 100));
            middleSpotTransform.Y = -(this.m_middle.Y * (SelectedUnitOfMeasure.PixelConv / 100));
            drawingCanvas.RenderTransform = middleSpotTransform;

            drawingCanvas.Background = GroundplaneColour;
            
            FontFamily fam = new FontFamily("Verdana");

            // One label per whole unit along the X axis, using integer halves, so GridWidth 5
            // gives -2 to 2 with labels like "-2m". Each label sits 5 pixels below the axis
            // through its RenderTransform.
            for (int x = -(GroundplaneGridWidth / 2); x <= GroundplaneGridWidth / 2; x++)
            {
                TextBlock block = new TextBlock();
                block.FontSize = 20;
                block.FontFamily = fam;
                block.Text = x.ToString() + SelectedUnitOfMeasure.Abv;
                block.Foreground = GroundplaneTextColour;
                Point textMagicPoint = TranslateRenderPoint(new Point(x * SelectedUnitOfMeasure.PixelConv, 5));
                TranslateTransform t = new TranslateTransform();
                t.X = textMagicPoint.X;
                t.Y = textMagicPoint.Y;
                block.RenderTransform = t;
                drawingCanvas.Children.Add(block);
            }

            // Skips 0, which the X loop already labelled, and negates y so positive values sit
            // above the axis: y = 2 in metres goes to (5, -200) before the origin offset.
            for (int y = -(GroundplaneGridHeight / 2); y <= GroundplaneGridHeight / 2; y++)
            {
                if (y != 0)
                {
                    TextBlock block = new TextBlock();
                    block.FontSize = 20;
                    block.FontFamily = fam;
                    block.Text = y.ToString() + SelectedUnitOfMeasure.Abv;
                    block.Foreground = GroundplaneTextColour;
                    Point textPoint = TranslateRenderPoint(new Point(5, -y * SelectedUnitOfMeasure.PixelConv));
                    TranslateTransform t = new TranslateTransform();
                    t.X = textPoint.X;
                    t.Y = textPoint.Y;
                    block.RenderTransform = t;
                    drawingCanvas.Children.Add(block);                                            
                } 
            }
        }

        /// <summary>
        /// Paired with the opposite canvas RenderTransform in DrawGrid, so it moves drawing into
        /// the canvas's positive range without changing the on-screen position.
        /// </summary>
        protected Point TranslateRenderPoint(Point p)
        {
            //translate the render point by the middle of the grid, scaled by the pixel conversion
            Point shouldBeReturned = new Point(p.X + (this.m_middle.X * (SelectedUnitOfMeasure.PixelConv / 100)),
                                                p.Y + (this.m_middle.Y * (SelectedUnitOfMeasure.PixelConv / 100)));
            return shouldBeReturned;
        }        
    }
}
