using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;

namespace JaldeRix
{
    /// <summary>
    /// A content control that sizes and places itself from a pair of corner points and lets
    /// ResizeThumb children in its template change that size by dragging. The default style key is
    /// overridden to this type, so its look comes from a theme style. That style's template must
    /// contain a Grid named by _DragGrid. After each resize step the new corner values are written
    /// back into the same point list the caller supplied.
    /// </summary>
    public class ResizeControl : ContentControl
    {
        /// <summary>
        /// OnApplyTemplate looks up a Grid with this name in the applied template, casts the result
        /// to Grid and subscribes to it directly, so every template must provide one.
        /// </summary>
        private const string _DragGrid = "DragGrid";
        /// <summary>
        /// Defaults to true. When set, y values change sign between the caller's corner points and
        /// the canvas Top offset, and Draw and Points measure offsets from the middle of the parent
        /// instead of its top-left.
        /// </summary>
        public static readonly DependencyProperty OriginIsCenteredProperty = DependencyProperty.Register("OriginIsCentered", typeof(bool), typeof(ResizeControl), new UIPropertyMetadata(true));
        public bool OriginIsCentered
        {
            get { return (bool)GetValue(OriginIsCenteredProperty); }
            set { SetValue(OriginIsCenteredProperty, value); }
        }
        /// <summary>
        /// Holds the same list instance that was assigned to AreaPoints. ReturnPointsToApp
        /// overwrites its entries in place, so a caller holding that list sees the new corners
        /// without any property-changed notification.
        /// </summary>
        private List<Point> RawPoints;
        /// <summary>
        /// Changes are routed to UpdateAreaPoints. The callback casts the new value to
        /// List&lt;Point&gt;, so only a List&lt;Point&gt; or null can be assigned without a cast
        /// failure.
        /// </summary>
        public static readonly DependencyProperty AreaPointsProperty = DependencyProperty.Register("AreaPoints", typeof(IList<Point>), typeof(ResizeControl), new PropertyMetadata(new PropertyChangedCallback(AreaPointsChanged)));
        public IList<Point> AreaPoints
        {
            get { return (IList<Point>)GetValue(AreaPointsProperty); }
            set { SetValue(AreaPointsProperty, value); }
        }
        private static void AreaPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ResizeControl rc = d as ResizeControl;
            // The 'as' cast yields this control itself because the property is registered with
            // ResizeControl as its owner.
            rc.UpdateAreaPoints((List<Point>)e.NewValue);
        }
        /// <summary>
        /// When false, OnApplyTemplate turns ShowResize on permanently. When true, ShowResize
        /// follows the mouse entering and leaving the control.
        /// </summary>
        public static readonly DependencyProperty ResizeOnMouseOverProperty = DependencyProperty.Register("ResizeOnMouseOver", typeof(bool), typeof(ResizeControl), new UIPropertyMetadata(false));
        public bool ResizeOnMouseOver
        {
            get { return (bool)GetValue(ResizeOnMouseOverProperty); }
            set { SetValue(ResizeOnMouseOverProperty, value); }
        }
        /// <summary>
        /// ResizeThumb reads this on every drag step to decide whether a change on one axis is
        /// carried over to the other axis by the current width-to-height ratio.
        /// </summary>
        public static readonly DependencyProperty LockAspectRatioProperty = DependencyProperty.Register("LockAspectRatio", typeof(bool), typeof(ResizeControl), new UIPropertyMetadata(false));
        public bool LockAspectRatio
        {
            get { return (bool)GetValue(LockAspectRatioProperty); }
            set { SetValue(LockAspectRatioProperty, value); }
        }
        /// <summary>
        /// Written only by this control, in OnApplyTemplate and the two mouse handlers, to record
        /// whether the resize handles should be visible.
        /// </summary>
        public static readonly DependencyProperty ShowResizeProperty = DependencyProperty.Register("ShowResize", typeof(bool), typeof(ResizeControl), new UIPropertyMetadata(false));
        public bool ShowResize
        {
            get { return (bool)GetValue(ShowResizeProperty); }
            set { SetValue(ShowResizeProperty, value); }
        }
        static ResizeControl()
        {
            // This makes WPF look up the implicit style keyed by ResizeControl, which supplies the
            // template that OnApplyTemplate searches for _DragGrid.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ResizeControl), new FrameworkPropertyMetadata(typeof(ResizeControl)));
        }
        /// <summary>
        /// Stores the list, then derives size from the first two points and ignores any further
        /// entries. Size is the absolute difference on each axis: corners (10,20) and (60,80) give
        /// Width 50 and Height 60 in either order. With fewer than two points, only RawPoints is
        /// replaced and size and position are left unchanged. Left is always taken from the first
        /// point's X, so the first point is expected to be the left-hand corner.
        /// </summary>
        void UpdateAreaPoints(List<Point> points)
        {
            RawPoints = points;
            if (points != null)
            {
                if (points.Count >= 2)
                {
                    Height = Math.Abs(RawPoints[1].Y - RawPoints[0].Y);
                    Width = Math.Abs(RawPoints[1].X - RawPoints[0].X);
                    // The control is placed only when its logical parent is a CanvasControl. Under
                    // any other parent, only Width and Height are set.
                    if (this.Parent is CanvasControl)
                    {
                        if (this.OriginIsCentered)
                        {
                            CanvasControl.SetLeft(this, RawPoints[0].X);
                            // In centered mode, Top is the second point's Y negated: corners
                            // (10,20) and (60,80) give Left 10 and Top -80. ReturnPointsToApp
                            // reverses this mapping.
                            CanvasControl.SetTop(this, RawPoints[1].Y * -1);
                        }
                        else
                        {
                            CanvasControl.SetLeft(this, RawPoints[0].X);
                            // Without a centered origin, the first point is used directly as the
                            // top-left corner: (10,20) gives Left 10 and Top 20.
                            CanvasControl.SetTop(this, RawPoints[0].Y);
                        }
                    }
                }
            }
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            MouseEnter += new MouseEventHandler(ResizeControl_MouseEnter);
            MouseLeave += new MouseEventHandler(ResizeControl_MouseLeave);
            // FindName resolves names inside this control's template, with this control as the
            // templated parent.
            Grid dragGrid = (Grid)this.Template.FindName(_DragGrid, this);
            // The tunnelling preview event reaches the grid before the pressed thumb handles the
            // button press and starts its drag, so the thumb's Element is already set when
            // DragStarted runs.
            dragGrid.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(DragGrid_PreviewMouseLeftButtonDown);
            // Taken together, the two branches set ShowResize to the opposite of
            // ResizeOnMouseOver. The handles therefore start hidden in hover mode and start
            // visible otherwise.
            if (!ResizeOnMouseOver)
            {
                ShowResize = true;
            }
            else
            {
                ShowResize = false;
            }
        }
        void ResizeControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (ResizeOnMouseOver)
            {
                ShowResize = true;
            }
        }
        /// <summary>
        /// ShowResize is only cleared in hover mode. Outside hover mode the handles stay on after
        /// the mouse leaves.
        /// </summary>
        void ResizeControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (ResizeOnMouseOver && ShowResize)
            {
                ShowResize = false;
            }
        }
        /// <summary>
        /// e.Source is the element that raised the press. When it is a ResizeThumb, the thumb is
        /// told to resize this control. Presses on other parts of the grid are ignored.
        /// </summary>
        private void DragGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is ResizeThumb)
            {
                (e.Source as ResizeThumb).Element = this;
            }
        }
        /// <summary>
        /// Expects points in the order [left x, right x, first y, second y], as built by
        /// ResizeThumb.Points. It does nothing unless RawPoints holds exactly two entries, and it
        /// reads at least four values from points. The results replace the existing entries rather
        /// than creating a new list.
        /// </summary>
        public void ReturnPointsToApp(List<double> points)
        {
            if (RawPoints != null && RawPoints.Count == 2)
            {
                if (this.OriginIsCentered)
                {
                    // Negating y reverses the mapping in UpdateAreaPoints. Points sends [10, 60,
                    // -20, -80] for Top -80 and height 60, which gives corners (10,20) and (60,80)
                    // again.
                    RawPoints[0] = new Point() { X = points[0], Y = points[2] * -1 };
                    RawPoints[1] = new Point() { X = points[1], Y = points[3] * -1 };
                }
                else
                {
                    // In this mode the y values are copied unchanged. Top 20 and height 60 arrive
                    // as 20 and 80, giving corners (10,20) and (60,80).
                    RawPoints[0] = new Point() { X = points[0], Y = points[2] };
                    RawPoints[1] = new Point() { X = points[1], Y = points[3] };
                }
            }
        }
    }
    /// <summary>
    /// A drag handle that resizes the control set in Element. Its own VerticalAlignment and
    /// HorizontalAlignment inside the template decide which edges move. Top and Bottom move the top
    /// and bottom edges, Left and Right move the side edges, and a thumb with both acts as a
    /// corner. Each drag step clamps the change against the parent's edges and the element's Min
    /// and Max sizes before applying it through Draw.
    /// </summary>
    public class ResizeThumb : Thumb
    {
        /// <summary>
        /// Set by ResizeControl's grid handler before a drag begins. DragDelta casts it to
        /// ResizeControl to read LockAspectRatio and OriginIsCentered, so in practice it must be a
        /// ResizeControl.
        /// </summary>
        public FrameworkElement Element { get; set; }
        /// <summary>
        /// Holds Element.RenderTransformOrigin as recorded when a drag starts.
        /// </summary>
        Point StartDragPoint;
        /// <summary>
        /// The element's logical parent, captured when a drag starts. Edge distances and element
        /// offsets are all measured in this parent's coordinate space.
        /// </summary>
        FrameworkElement ParentControl;
        /// <summary>
        /// Selects the axis that DetermineDelta and GetAspectRatio work on.
        /// </summary>
        enum Unit
        {
            Height,
            Width
        }
        private Unit unit { get; set; }
        public ResizeThumb()
        {
            this.DragStarted += new DragStartedEventHandler(ResizeThumb_DragStarted);
            this.DragDelta += new DragDeltaEventHandler(ResizeThumb_DragDelta);
        }
        /// <summary>
        /// If Element has not been set, no parent is captured. The following DragDelta events then
        /// change nothing and only mark themselves handled.
        /// </summary>
        void ResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            if (Element != null)
            {
                ParentControl = (Element.Parent as FrameworkElement);
            }
            if (Element != null)
            {
                StartDragPoint = Element.RenderTransformOrigin;
            }
        }
        /// <summary>
        /// Long side divided by short side, so always at least 1: a 200 by 100 element gives 2.
        /// With a zero-length side, the double division gives infinity or NaN.
        /// </summary>
        private double AspectRatioUpper
        {
            get
            {
                return (Math.Max(Element.ActualWidth, Element.ActualHeight) / Math.Min(Element.ActualWidth, Element.ActualHeight));
            }
        }
        /// <summary>
        /// Short side divided by long side, so at most 1: a 200 by 100 element gives 0.5.
        /// </summary>
        private double AspectRatioLower
        {
            get
            {
                return (Math.Min(Element.ActualWidth, Element.ActualHeight) / Math.Max(Element.ActualWidth, Element.ActualHeight));
            }
        }
        /// <summary>
        /// Runs a vertical pass for Top and Bottom thumbs, then a horizontal pass for Left and
        /// Right thumbs. A corner thumb can therefore call Draw twice per event. Deltas are
        /// normalised so that a positive value shrinks the element and a negative value grows it.
        /// With the ratio locked, the vertical pass resizes both axes for corner thumbs, and the
        /// horizontal pass then skips those thumbs so the corner is not applied twice.
        /// </summary>
        void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (Element != null && ParentControl != null)
            {
                double horizontalDelta, horizontalDistanceToEdge, verticalDelta, verticalDistanceToEdge;
                // Each DetermineDelta call overwrites this flag. In the locked branches, only the
                // clamp on the derived axis decides whether the whole step is dropped.
                bool edgeCase = false;
                switch (this.VerticalAlignment)
                {
                    case VerticalAlignment.Bottom:
                        verticalDistanceToEdge = this.GetDistanceFromEdge(default(HorizontalAlignment?), VerticalAlignment.Bottom);
                        // Dragging the bottom edge down 10 pixels gives a VerticalChange of +10.
                        // Negating it to -10 means grow by 10, matching the sign used by
                        // DetermineDelta and Draw.
                        verticalDelta = -e.VerticalChange;
                        verticalDelta = this.DetermineDelta(verticalDelta, verticalDistanceToEdge, Unit.Height, out edgeCase);
                        if ((Element as ResizeControl).LockAspectRatio)
                        {
                            switch (this.HorizontalAlignment)
                            {
                                case HorizontalAlignment.Left:
                                    double horizontalDistanceToLeftEdge = this.GetDistanceFromEdge(HorizontalAlignment.Left, default(VerticalAlignment?));
                                    // The derived width change is the height change times width
                                    // over height. For a 200 by 100 element, a verticalDelta of
                                    // -10 becomes -20, which is then clamped against the gap to
                                    // the parent's left edge.
                                    double horizontalDeltaLeft = this.DetermineDelta(this.GetAspectRatio(Unit.Height, verticalDelta), horizontalDistanceToLeftEdge, Unit.Width, out edgeCase);
                                    // If the derived axis hits an edge or a size limit, both
                                    // deltas are zeroed. The step is discarded rather than applied
                                    // with a distorted ratio.
                                    if (edgeCase)
                                    {
                                        verticalDelta = 0;
                                        horizontalDeltaLeft = 0;
                                    }
                                    this.Draw(horizontalDeltaLeft, horizontalDistanceToLeftEdge, HorizontalAlignment.Left, verticalDelta, verticalDistanceToEdge, VerticalAlignment.Bottom);
                                    break;
                                case HorizontalAlignment.Center:
                                // Center and any other value, such as Stretch, are treated like
                                // Right: the width change is applied at the right edge.
                                default:
                                    double horizontalDistanceToRightEdgeCenter = this.GetDistanceFromEdge(HorizontalAlignment.Right, default(VerticalAlignment?));
                                    double horizontalDeltaRightFromCenter = this.DetermineDelta(this.GetAspectRatio(Unit.Height, verticalDelta), horizontalDistanceToRightEdgeCenter, Unit.Width, out edgeCase);
                                    if (edgeCase)
                                    {
                                        verticalDelta = 0;
                                        horizontalDeltaRightFromCenter = 0;
                                    }
                                    this.Draw(horizontalDeltaRightFromCenter, horizontalDistanceToRightEdgeCenter, HorizontalAlignment.Right, verticalDelta, verticalDistanceToEdge, VerticalAlignment.Bottom);
                                    break;
                                case HorizontalAlignment.Right:
                                    double horizontalDistanceToRightEdge = this.GetDistanceFromEdge(HorizontalAlignment.Right, default(VerticalAlignment?));
                                    double horizontalDeltaRight = this.DetermineDelta(this.GetAspectRatio(Unit.Height, verticalDelta), horizontalDistanceToRightEdge, Unit.Width, out edgeCase);
                                    if (edgeCase)
                                    {
                                        verticalDelta = 0;
                                        horizontalDeltaRight = 0;
                                    }
                                    this.Draw(horizontalDeltaRight, horizontalDistanceToRightEdge, HorizontalAlignment.Right, verticalDelta, verticalDistanceToEdge, VerticalAlignment.Bottom);
                                    break;
                            }
                        }
                        else
                        {
                            // Without a locked ratio, only the height changes. The null horizontal
                            // alignment makes Draw leave width and the horizontal offsets alone.
                            this.Draw(0, 0, default(HorizontalAlignment?), verticalDelta, verticalDistanceToEdge, VerticalAlignment.Bottom);
                        }
                        break;
                    case VerticalAlignment.Top:
                        verticalDistanceToEdge = this.GetDistanceFromEdge(default(HorizontalAlignment?), VerticalAlignment.Top);
                        // For the top edge, a downward drag already means shrink, so the change is
                        // used with its sign unchanged.
                        verticalDelta = e.VerticalChange;
                        verticalDelta = this.DetermineDelta(verticalDelta, verticalDistanceToEdge, Unit.Height, out edgeCase);
                        if ((Element as ResizeControl).LockAspectRatio)
                        {
                            switch (this.HorizontalAlignment)
                            {
                                case HorizontalAlignment.Left:
                                    double horizontalDistanceToLeftEdge = this.GetDistanceFromEdge(HorizontalAlignment.Left, default(VerticalAlignment?));
                                    double horizontalDeltaLeft = this.DetermineDelta(this.GetAspectRatio(Unit.Height, verticalDelta), horizontalDistanceToLeftEdge, Unit.Width, out edgeCase);
                                    if (edgeCase)
                                    {
                                        verticalDelta = 0;
                                        horizontalDeltaLeft = 0;
                                    }
                                    this.Draw(horizontalDeltaLeft, horizontalDistanceToLeftEdge, HorizontalAlignment.Left, verticalDelta, verticalDistanceToEdge, VerticalAlignment.Top);
                                    break;
                                case HorizontalAlignment.Center:
                                default:
                                    double horizontalDistanceToRightEdgeCenter = this.GetDistanceFromEdge(HorizontalAlignment.Right, default(VerticalAlignment?));
                                    double horizontalDeltaRightFromCenter = this.DetermineDelta(this.GetAspectRatio(Unit.Height, verticalDelta), horizontalDistanceToRightEdgeCenter, Unit.Width, out edgeCase);
                                    if (edgeCase)
                                    {
                                        verticalDelta = 0;
                                        horizontalDeltaRightFromCenter = 0;
                                    }
                                    this.Draw(horizontalDeltaRightFromCenter, horizontalDistanceToRightEdgeCenter, HorizontalAlignment.Right, verticalDelta, verticalDistanceToEdge, VerticalAlignment.Top);
                                    break;
                                case HorizontalAlignment.Right:
                                    double horizontalDistanceToRightEdge = this.GetDistanceFromEdge(HorizontalAlignment.Right, default(VerticalAlignment?));
                                    double horizontalDeltaRight = this.DetermineDelta(this.GetAspectRatio(Unit.Height, verticalDelta), horizontalDistanceToRightEdge, Unit.Width, out edgeCase);
                                    if (edgeCase)
                                    {
                                        verticalDelta = 0;
                                        horizontalDeltaRight = 0;
                                    }
                                    this.Draw(horizontalDeltaRight, horizontalDistanceToRightEdge, HorizontalAlignment.Right, verticalDelta, verticalDistanceToEdge, VerticalAlignment.Top);
                                    break;
                            }
                        }
                        else
                        {
                            this.Draw(0, 0, default(HorizontalAlignment?), verticalDelta, verticalDistanceToEdge, VerticalAlignment.Top);
                        }
                        break;
                }
                // The horizontal pass runs after the vertical one. Its distances are therefore
                // measured after any Draw call the vertical pass made.
                switch (this.HorizontalAlignment)
                {
                    case HorizontalAlignment.Left:
                        horizontalDistanceToEdge = this.GetDistanceFromEdge(HorizontalAlignment.Left, default(VerticalAlignment?));
                        // Dragging the left edge to the right gives a positive change, which
                        // shrinks the element, so the sign is kept.
                        horizontalDelta = e.HorizontalChange;
                        horizontalDelta = this.DetermineDelta(horizontalDelta, horizontalDistanceToEdge, Unit.Width, out edgeCase);
                        if ((Element as ResizeControl).LockAspectRatio)
                        {
                            switch (this.VerticalAlignment)
                            {
                                // Corner thumbs were already resized on both axes by the vertical
                                // pass when the ratio is locked, so they stop here.
                                case VerticalAlignment.Top:
                                case VerticalAlignment.Bottom:
                                    break;
                                // A side-only thumb (vertical Center or Stretch) changes the
                                // height too, at the bottom edge. The change is the width delta
                                // times height over width: 20 on a 200 by 100 element gives 10.
                                default:
                                    double verticalDistanceToBottomEdge = this.GetDistanceFromEdge(default(HorizontalAlignment?), VerticalAlignment.Bottom);
                                    double verticalDeltaBottom = this.DetermineDelta(this.GetAspectRatio(Unit.Width, horizontalDelta), verticalDistanceToBottomEdge, Unit.Height, out edgeCase);
                                    if (edgeCase)
                                    {
                                        horizontalDelta = 0;
                                        verticalDeltaBottom = 0;
                                    }
                                    this.Draw(horizontalDelta, horizontalDistanceToEdge, HorizontalAlignment.Left, verticalDeltaBottom, verticalDistanceToBottomEdge, VerticalAlignment.Bottom);
                                    break;
                            }
                        }
                        else
                        {
                            // Without a locked ratio, only the width changes. The null vertical
                            // alignment leaves height and the vertical offsets untouched.
                            this.Draw(horizontalDelta, horizontalDistanceToEdge, HorizontalAlignment.Left, 0, 0, null);
                        }
                        break;
                    case HorizontalAlignment.Right:
                        horizontalDistanceToEdge = this.GetDistanceFromEdge(HorizontalAlignment.Right, default(VerticalAlignment?));
                        // Dragging the right edge to the right should grow the element, so the
                        // change is negated into a negative delta.
                        horizontalDelta = -e.HorizontalChange;
                        horizontalDelta = this.DetermineDelta(horizontalDelta, horizontalDistanceToEdge, Unit.Width, out edgeCase);
                        if ((Element as ResizeControl).LockAspectRatio)
                        {
                            switch (this.VerticalAlignment)
                            {
                                case VerticalAlignment.Top:
                                case VerticalAlignment.Bottom:
                                    break;
                                default:
                                    double verticalDistanceToBottomEdge = this.GetDistanceFromEdge(default(HorizontalAlignment?), VerticalAlignment.Bottom);
                                    double verticalDeltaBottom = this.DetermineDelta(this.GetAspectRatio(Unit.Width, horizontalDelta), verticalDistanceToBottomEdge, Unit.Height, out edgeCase);
                                    if (edgeCase)
                                    {
                                        horizontalDelta = 0;
                                        verticalDeltaBottom = 0;
                                    }
                                    this.Draw(horizontalDelta, horizontalDistanceToEdge, HorizontalAlignment.Right, verticalDeltaBottom, verticalDistanceToBottomEdge, VerticalAlignment.Bottom);
                                    break;
                            }
                        }
                        else
                        {
                            this.Draw(horizontalDelta, horizontalDistanceToEdge, HorizontalAlignment.Right, 0, 0, null);
                        }
                        break;
                }
            }
            // The drag event is marked handled even when nothing was resized because Element or
            // ParentControl was missing.
            e.Handled = true;
        }
        /// <summary>
        /// Scales delta from one axis to the other. For Unit.Height both branches give width
        /// divided by height, and for Unit.Width both give height divided by width. Example: a 200
        /// by 100 element with a width delta of 20 gives 20 times 0.5 = 10.
        /// </summary>
        private double GetAspectRatio(Unit unit, double delta)
        {
            double ret = 0;
            switch (unit)
            {
                case Unit.Height:
                    ret = ((Element.ActualHeight > Element.ActualWidth) ? this.AspectRatioLower : this.AspectRatioUpper);
                    break;
                case Unit.Width:
                    ret = ((Element.ActualWidth > Element.ActualHeight) ? this.AspectRatioLower : this.AspectRatioUpper);
                    break;
            }
            return (delta * ret);
        }
        /// <summary>
        /// Returns the gap between one edge of Element and the matching edge of ParentControl. Only
        /// the translation offsets of the transform are read, so the element's far edges are its
        /// offset plus ActualWidth or ActualHeight. The horizontal alignment wins when both
        /// alignments are given. Any other value or both null returns 0. Example: in a 500-wide
        /// parent, an element at offset 100 that is 200 wide has a left gap of 100 and a right gap
        /// of 200.
        /// </summary>
        private double GetDistanceFromEdge(HorizontalAlignment? horizontalAlignment, VerticalAlignment? verticalAlignment)
        {
            MatrixTransform childTransform = (Element.TransformToAncestor(ParentControl) as MatrixTransform);
            double left = childTransform.Matrix.OffsetX;
            double top = childTransform.Matrix.OffsetY;
            double right = left + Element.ActualWidth;
            double bottom = top + Element.ActualHeight;
            double parentRightEdge = ParentControl.ActualWidth;
            double parentLeftEdge = 0;
            double parentTopEdge = 0;
            double parentBottomEdge = ParentControl.ActualHeight;
            if (horizontalAlignment.HasValue)
            {
                if (horizontalAlignment == HorizontalAlignment.Right && (horizontalAlignment != null))
                {
                    // The absolute value keeps the gap positive even when the element already
                    // reaches past the parent's edge.
                    return Math.Abs(parentRightEdge - right);
                }
                if (horizontalAlignment == HorizontalAlignment.Left && (horizontalAlignment != null))
                {
                    return Math.Abs(parentLeftEdge - left);
                }
                return 0;
            }
            if (verticalAlignment.HasValue)
            {
                if (verticalAlignment == VerticalAlignment.Bottom && (verticalAlignment != null))
                {
                    return Math.Abs(parentBottomEdge - bottom);
                }
                if (verticalAlignment == VerticalAlignment.Top && (verticalAlignment != null))
                {
                    return Math.Abs(parentTopEdge - top);
                }
                return 0;
            }
            return 0;
        }
        /// <summary>
        /// Clamps a delta for one axis and reports through edgeCase whether it was changed. A
        /// negative (growing) delta is limited to the gap to the parent's edge, or to the room left
        /// under MaxHeight or MaxWidth. A positive (shrinking) delta stops at MinHeight or
        /// MinWidth, or is cancelled when the result would fall below 5. Example: a 100-high
        /// element with MinHeight 30 and a delta of 80 is cut to 70.
        /// </summary>
        private double DetermineDelta(double delta, double distanceToEdge, Unit unit, out bool edgeCase)
        {
            double edgeDelta = 0;
            double maxDelta = 0;
            bool flag = false;
            // Both candidates start at a value larger than any real delta. Math.Min then returns
            // whichever one the matching branch replaced.
            maxDelta = edgeDelta = 1000000000;
            edgeCase = false;
            switch (unit)
            {
                case Unit.Height:
                    if (delta < 0)
                    {
                        // Example: a gap of 15 below the edge and a delta of -20, with height 100
                        // and MaxHeight unset (infinite), clamps to -15. The element stops exactly
                        // at the parent's edge.
                        if ((Math.Abs(delta) >= Math.Abs(distanceToEdge)) && ((Element.ActualHeight + Math.Abs(delta)) < Element.MaxHeight))
                        {
                            edgeDelta = -Math.Abs(distanceToEdge);
                            flag = true;
                            edgeCase = true;
                        }
                        else if ((Element.ActualHeight + Math.Abs(delta)) > Element.MaxHeight)
                        {
                            // Growth is limited to the space left under MaxHeight: height 100,
                            // MaxHeight 120 and a delta of -30 give -20.
                            maxDelta = -(Element.MaxHeight - Element.ActualHeight);
                            flag = true;
                            edgeCase = true;
                        }
                        if (flag)
                        {
                            delta = Math.Min(edgeDelta, maxDelta);
                        }
                    }
                    else if (delta > 0 && (Element.ActualHeight - delta) < Element.MinHeight)
                    {
                        // The shrink is cut so the height lands exactly on MinHeight.
                        delta = Math.Abs(Element.ActualHeight - Element.MinHeight);
                        edgeCase = true;
                    }
                    else if (delta > 0 && (Element.ActualHeight - delta) < 5)
                    {
                        // With the default MinHeight of 0, this branch refuses any step that would
                        // leave less than 5 pixels. The whole delta is dropped rather than
                        // clamped.
                        delta = 0;
                        edgeCase = true;
                    }
                    break;
                case Unit.Width:
                    if (delta < 0)
                    {
                        if ((Math.Abs(delta) >= Math.Abs(distanceToEdge)) && ((Element.ActualWidth + Math.Abs(delta)) < Element.MaxWidth))
                        {
                            edgeDelta = -Math.Abs(distanceToEdge);
                            flag = true;
                            edgeCase = true;
                        }
                        else if ((Element.ActualWidth + Math.Abs(delta)) > Element.MaxWidth)
                        {
                            maxDelta = -(Element.MaxWidth - Element.ActualWidth);
                            flag = true;
                            edgeCase = true;
                        }
                        if (flag)
                        {
                            delta = Math.Min(edgeDelta, maxDelta);
                            edgeCase = true;
                        }
                    }
                    else if (delta > 0 && (Element.ActualWidth - delta) < Element.MinWidth)
                    {
                        delta = Math.Abs(Element.ActualWidth - Element.MinWidth);
                        edgeCase = true;
                    }
                    else if (delta > 0 && (Element.ActualWidth - delta) < 5)
                    {
                        delta = 0;
                        edgeCase = true;
                    }
                    break;
            }
            return delta;
        }
        /// <summary>
        /// Applies the deltas by moving one canvas offset per axis and shortening or lengthening
        /// Width and Height by the same amounts. The offset for the dragged edge is set and the
        /// opposite one is cleared to NaN, so exactly one anchor per axis remains for Points to
        /// read. A null alignment leaves that axis untouched. Layout is then forced so that
        /// ActualWidth, ActualHeight and the transforms already reflect the change when Points and
        /// the next drag step read them.
        /// </summary>
        private void Draw(double horizontalDelta, double horizontalDistanceToEdge, HorizontalAlignment? horizontalAlignment, double verticalDelta, double vertialDistanceToEdge, VerticalAlignment? verticalAlignment)
        {
            MatrixTransform childTransform = (Element.TransformToAncestor(ParentControl) as MatrixTransform);
            double left, top;
            if (!(Element as ResizeControl).OriginIsCentered)
            {
                left = childTransform.Matrix.OffsetX;
            }
            else
            {
                // In centered mode, offsets are measured from the middle of the parent: an element
                // at x 250 in a 400-wide parent has left 50.
                left = childTransform.Matrix.OffsetX - ParentControl.ActualWidth / 2;
            }
            if (!(Element as ResizeControl).OriginIsCentered)
            {
                top = childTransform.Matrix.OffsetY;
            }
            else
            {
                top = childTransform.Matrix.OffsetY - ParentControl.ActualHeight / 2;
            }
            if (horizontalAlignment == HorizontalAlignment.Left && (horizontalAlignment != null))
            {
                // The left edge moves by the delta and the right edge stays put: left 50 and delta
                // 10 give Left 60 with the width reduced by 10.
                CanvasControl.SetLeft(Element, left + horizontalDelta);
                CanvasControl.SetRight(Element, double.NaN);
                Element.Width = Element.ActualWidth - horizontalDelta;
            }
            else if (horizontalAlignment == HorizontalAlignment.Right && (horizontalAlignment != null))
            {
                // The right edge is positioned by its gap to the parent's right edge plus the
                // delta, so the left edge stays where it was.
                CanvasControl.SetRight(Element, horizontalDistanceToEdge + horizontalDelta);
                CanvasControl.SetLeft(Element, double.NaN);
                Element.Width = Element.ActualWidth - horizontalDelta;
            }
            if (verticalAlignment == VerticalAlignment.Bottom && (verticalAlignment != null))
            {
                // The bottom edge is positioned by its gap to the parent's bottom plus the delta,
                // so the top edge stays where it was.
                CanvasControl.SetBottom(Element, vertialDistanceToEdge + verticalDelta);
                CanvasControl.SetTop(Element, double.NaN);
                Element.Height = Element.ActualHeight - verticalDelta;
            }
            else if (verticalAlignment == VerticalAlignment.Top && (verticalAlignment != null))
            {
                CanvasControl.SetTop(Element, top + verticalDelta);
                CanvasControl.SetBottom(Element, double.NaN);
                Element.Height = Element.ActualHeight - verticalDelta;
            }
            // Measuring with infinite space and updating layout on both the element and its parent
            // makes the new size take effect immediately instead of on the next layout pass.
            Element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Element.UpdateLayout();
            (Element.Parent as FrameworkElement).Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            (Element.Parent as FrameworkElement).UpdateLayout();
            // Publishes the resized corners back to the ResizeControl after each applied step.
            Points();
        }
        /// <summary>
        /// Picks side1 unless it is NaN, in which case side2 is used and useSide1 is set to false.
        /// If both are NaN, it returns 0 and leaves useSide1 true.
        /// </summary>
        private static double ResolveOffset(double side1, double side2, out bool useSide1)
        {
            useSide1 = true;
            double ret;
            if (Double.IsNaN(side1))
            {
                if (Double.IsNaN(side2))
                {
                    ret = 0;
                }
                else
                {
                    ret = side2;
                    useSide1 = false;
                }
            }
            else
            {
                ret = side1;
            }
            return ret;
        }
        /// <summary>
        /// Rebuilds [left x, right x, y, y] from whichever canvas offset is set on each axis, then
        /// hands the list to ReturnPointsToApp. A Right or Bottom anchor is converted into a left
        /// or top coordinate using the parent's size. If neither offset on an axis is a number, an
        /// exception is thrown and nothing is returned.
        /// </summary>
        void Points()
        {
            List<double> points = new List<double>();
            double Xleft = CanvasControl.GetLeft(Element);
            double Xright = CanvasControl.GetRight(Element);
            if (!double.IsNaN(Xleft))
            {
                points.Add(Xleft);
                points.Add(Xleft + Element.ActualWidth);
            }
            else if (!double.IsNaN(Xright))
            {
                double parentRight = 0;
                if ((Element as ResizeControl).OriginIsCentered)
                {
                    parentRight = (Element.Parent as FrameworkElement).ActualWidth / 2;
                }
                else
                {
                    parentRight = (Element.Parent as FrameworkElement).ActualWidth;
                }
                // The left x is the parent's right reference minus the right gap and the width.
                // For a 400-wide parent in centered mode, Right 50 and width 100 give 200 - 150 =
                // 50, so the points are 50 and 150.
                double cctop = parentRight - (Xright + Element.ActualWidth);
                points.Add(cctop);
                points.Add(cctop + Element.ActualWidth);
            }
            else
            {
                // This will probably never get hit
                throw new Exception("Points X");
            }
            double Ytop = CanvasControl.GetTop(Element);
            double Ybottom = CanvasControl.GetBottom(Element);
            if (!double.IsNaN(Ytop))
            {
                if ((Element as ResizeControl).OriginIsCentered)
                {
                    // In centered mode, the lower edge is added first and the top second.
                    // ReturnPointsToApp negates both, so the corners come out in the same order
                    // that UpdateAreaPoints consumed them.
                    points.Add(Ytop + Element.ActualHeight);
                    points.Add(Ytop);
                }
                else
                {
                    points.Add(Ytop);
                    points.Add(Ytop + Element.ActualHeight);
                }
            }
            else if (!double.IsNaN(Ybottom))
            {
                double parentBottom = 0;
                if ((Element as ResizeControl).OriginIsCentered)
                {
                    parentBottom = (Element.Parent as FrameworkElement).ActualHeight / 2;
                }
                else
                {
                    parentBottom = (Element.Parent as FrameworkElement).ActualHeight;
                }
                // The top y is found the same way as the x above. For a centered 300-high parent,
                // Bottom 20 and height 60 give 150 - 80 = 70.
                double cctop = parentBottom - (Ybottom + Element.ActualHeight);
                if ((Element as ResizeControl).OriginIsCentered)
                {
                    // The same reversed order as the Top-anchored centered case is kept here, so
                    // negation in ReturnPointsToApp produces consistent corners whichever anchor
                    // Draw used.
                    points.Add(cctop + Element.ActualHeight);
                    points.Add(cctop);
                }
                else
                {
                    points.Add(cctop);
                    points.Add(cctop + Element.ActualHeight);
                }
            }
            else
            {
                // This will probably never get hit
                throw new Exception("Points Y");
            }
            (Element as ResizeControl).ReturnPointsToApp(points);
        }
    }
}
