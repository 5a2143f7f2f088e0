/*
 * Displays an editable polyline inside a templated control. The points from CountlinePoints are
 * kept in RawPoints and passed to Countline.CalculateNormalsArrowsAndMidPoints, which fills
 * MidPoints and NormalData. The results are then drawn onto three canvases and a path taken from
 * the template. Mouse handlers on those parts drag the whole line, drag single points, insert a
 * point by dragging a midpoint ellipse, and delete a point by releasing on it with Ctrl held. Each
 * edit clears the derived lists, recalculates and redraws, and finished edits are reported through
 * CountlineChangedEvent with the edited list.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NormalData = JaldeRix.CountLineControlHelper.NormalData;
using System.Collections.Specialized;

namespace JaldeRix
{
    /// <summary>
    /// The default style is looked up by this type, and the template is expected to contain
    /// elements with the names held in the constants below.
    /// </summary>
    public class CountlineControl : Control
    {
        /// <summary>
        /// Assigning a new list rebuilds all derived data and visuals through
        /// CountlinePointsChanged. Changes inside the same list are picked up instead through the
        /// CollectionChanged subscription when the list supports it.
        /// </summary>
        public static readonly DependencyProperty CountlinePointsProperty =
            DependencyProperty.Register("CountlinePoints",
                                        typeof(IList<Point>),
                                        typeof(CountlineControl),
                                        new PropertyMetadata(CountlinePointsChanged));

        public static readonly DependencyProperty CountlineColourProperty =
            DependencyProperty.Register("CountlineColour", typeof(Brush), typeof(CountlineControl));

        public static readonly DependencyProperty CountlineMidpointColourProperty =
            DependencyProperty.Register("CountlineMidpointColour", typeof(Brush), typeof(CountlineControl), null);

        public static readonly DependencyProperty CountlinePointColourProperty =
            DependencyProperty.Register("CountlinePointColour", typeof(Brush), typeof(CountlineControl), null);

        /// <summary>
        /// Zero, the default for int, means no limit. Otherwise, once the point count reaches this
        /// value, midpoints are hidden and midpoint insertion is refused. Example: with MaxPoints 4
        /// and four points, MaxPointsReached becomes true.
        /// </summary>
        public static readonly DependencyProperty MaxPointsProperty =
            DependencyProperty.Register("MaxPoints", typeof(int), typeof(CountlineControl), null);

        /// <summary>
        /// Defaults to true and is forwarded to the normal and arrow calculation on every
        /// recalculation.
        /// </summary>
        public static readonly DependencyProperty DrawArrowsProperty =
            DependencyProperty.Register("DrawArrows", typeof(bool), typeof(CountlineControl), new UIPropertyMetadata(true));

        /// <summary>
        /// Defaults to false and is likewise forwarded to the calculation on every recalculation.
        /// </summary>
        public static readonly DependencyProperty DrawLineDirectionIndicatorProperty =
            DependencyProperty.Register("DrawLineDirectionIndicator", typeof(bool), typeof(CountlineControl), null);

        /// <summary>
        /// Receives the edited list, which may differ from the CountlinePoints property value when
        /// that list is a Freezable and a copy was swapped in.
        /// </summary>
        public delegate void CountlineChanged(IList<Point> points);
        /// <summary>
        /// Raised on mouse release after a line drag, point drag, insertion or deletion, not during
        /// the drag itself.
        /// </summary>
        public event CountlineChanged CountlineChangedEvent;

        #region Private Members
        /// <summary>
        /// The list that is actually edited and drawn. It starts as the CountlinePoints value but
        /// is replaced by an unfrozen copy whenever a frozen Freezable list has to be changed.
        /// </summary>
        private IList<Point> RawPoints;
        /// <summary>
        /// MidPoints and NormalData are derived output: both are cleared and passed to the
        /// calculation before each redraw rather than edited directly.
        /// </summary>
        private ObservableCollection<Point> MidPoints;
        private List<NormalData> NormalData;
        private Countline Countline;

        /// <summary>
        /// True when MaxPoints is non-zero and the point count has reached it; DrawMidpoints then
        /// draws nothing.
        /// </summary>
        private bool MaxPointsReached { get; set; }
        private Canvas CountlineCanvas { get; set; }
        private Canvas PointsCanvas { get; set; }
        private Canvas MidpointsCanvas { get; set; }
        private Path CountLinePath { get; set; }
        private PathFigure CountLineStart { get; set; }
        private PolyLineSegment CountLinePoly { get; set; }
        /// <summary>
        /// A field rather than a property because Point is a struct, and its X and Y are reset in
        /// place before the ellipse's translation is read into it.
        /// </summary>
        private Point StartPosition;
        /// <summary>
        /// Pointer position at the previous line-drag step. It is moved forward after every step,
        /// so each move applies only the new delta.
        /// </summary>
        private Point StartDragLinePoint { get; set; }
        /// <summary>
        /// Press position, compared with the release position to decide whether
        /// CountlineChangedEvent should fire.
        /// </summary>
        private Point MouseDownLinePoint { get; set; }
        /// <summary>
        /// Set by midpoint insertion and point deletion so the change is reported even when the
        /// pointer did not move between press and release.
        /// </summary>
        private bool LineChanged { get; set; }
        private bool DragLineStarted { get; set; }
        private Point StartDragPoint { get; set; }
        private bool DragPointStarted { get; set; }
        private Ellipse SelectedPoint { get; set; }
        private Point ActualSelectedPoint { get; set; }
        /// <summary>
        /// Index of the dragged point in RawPoints, or -1 when nothing is selected;
        /// PointsCanvas_MouseMove does nothing while it is -1.
        /// </summary>
        private int ActualSelectedPointIndex { get; set; }
        #endregion

        /// <summary>
        /// Names of the template parts fetched in OnApplyTemplate. The template must use these
        /// exact names, because the casts and event hookups there depend on finding each part.
        /// </summary>
        private const string _CountlineCanvas = "CountlineCanvas";
        private const string _PointsCanvas = "PointsCanvas";
        private const string _MidpointsCanvas = "MidpointsCanvas";
        private const string _CountlineStart = "CountlineStart";
        private const string _CountlinePoly = "CountlinePoly";
        private const string _CountlinePath = "CountlinePath";

        public CountlineControl()
        {
            this.MidPoints = new ObservableCollection<Point>();
            this.NormalData = new List<NormalData>();
            this.Countline = new Countline();
            this.StartPosition = new Point();

            Loaded += delegate
            {
                // Re-apply template after everything has loaded from XAML
                ApplyTemplate();
            };
        }

        static CountlineControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CountlineControl), new FrameworkPropertyMetadata(typeof(CountlineControl)));
        }

        public IList<Point> CountlinePoints
        {
            get
            {
                return (IList<Point>)GetValue(CountlinePointsProperty);
            }
            set
            {
                SetValue(CountlinePointsProperty, value);
            }
        }

        /// <summary>
        /// Runs for every new assignment of CountlinePoints and rebuilds everything from the new
        /// list.
        /// </summary>
        private static void CountlinePointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CountlineControl).CreatePointsList((IList<Point>)e.NewValue);
        }

        /// <summary>
        /// Raised by a list changed from outside; rebuilding from the sender shows outside edits
        /// just as a new assignment would.
        /// </summary>
        private void CountlineControl_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CreatePointsList(sender as IList<Point>);
        }

        /// <summary>
        /// Order matters here. The handler is removed while RawPoints still refers to the old list,
        /// so the old list stops notifying and, if it is a Freezable, is frozen. Only then is the
        /// new list stored and subscribed.
        /// </summary>
        private void CreatePointsList(IList<Point> inputPoints)
        {
            RemoveCollectionChangedHandler();
            this.RawPoints = inputPoints;
            AddCollectionChangedHandler();

            // Example: MaxPoints 0 always gives false, while MaxPoints 3 with three points gives
            // true.
            if (MaxPoints == 0 ||
                this.RawPoints.Count < MaxPoints)
            {
                this.MaxPointsReached = false;
            }
            else
            {
                this.MaxPointsReached = true;
            }

            // The derived lists are emptied so the calculation starts from nothing; without the
            // clears, stale midpoints and arrows from the previous shape would remain.
            this.MidPoints.Clear();
            this.NormalData.Clear();
            Countline.CalculateNormalsArrowsAndMidPoints(this.RawPoints,
                                                         ref this.NormalData,
                                                         ref this.MidPoints,
                                                         this.MaxPointsReached,
                                                         this.DrawArrows,
                                                         this.DrawLineDirectionIndicator);
            // All three layers are redrawn because the new list may differ in length as well as in
            // positions.
            DrawLine();
            DrawPoints();
            DrawMidpoints();
        }

        public Brush CountlinePointColour
        {
            get
            {
                return (Brush)GetValue(CountlinePointColourProperty);
            }
            set
            {
                SetValue(CountlinePointColourProperty, value);
            }
        }

        public Brush CountlineMidpointColour
        {
            get
            {
                return (Brush)GetValue(CountlineMidpointColourProperty);
            }
            set
            {
                SetValue(CountlineMidpointColourProperty, value);
            }
        }

        public Brush CountlineColour
        {
            get
            {
                return (Brush)GetValue(CountlineColourProperty);
            }
            set
            {
                SetValue(CountlineColourProperty, value);
            }
        }

        public int MaxPoints
        {
            get
            {
                return (int)GetValue(MaxPointsProperty);
            }
            set
            {
                SetValue(MaxPointsProperty, value);
            }
        }

        public bool DrawArrows
        {
            get
            {
                return (bool)GetValue(DrawArrowsProperty);
            }
            set
            {
                SetValue(DrawArrowsProperty, value);
            }
        }

        public bool DrawLineDirectionIndicator
        {
            get
            {
                return (bool)GetValue(DrawLineDirectionIndicatorProperty);
            }
            set
            {
                SetValue(DrawLineDirectionIndicatorProperty, value);
            }
        }

        /// <summary>
        /// The drawing methods return early while their canvases are null, so points assigned
        /// before the template existed are only drawn by the CreatePointsList call at the end.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            CountLinePath = (Path)Template.FindName(CountlineControl._CountlinePath, this);
            CountlineCanvas = (Canvas)Template.FindName(CountlineControl._CountlineCanvas, this);
            PointsCanvas = (Canvas)Template.FindName(CountlineControl._PointsCanvas, this);
            MidpointsCanvas = (Canvas)Template.FindName(CountlineControl._MidpointsCanvas, this);
            CountLineStart = (PathFigure)Template.FindName(CountlineControl._CountlineStart, this);
            CountLinePoly = (PolyLineSegment)Template.FindName(CountlineControl._CountlinePoly, this);

            // The path handles whole-line dragging, the midpoint canvas handles insertion, and the
            // point canvas handles single-point dragging and deletion.
            CountLinePath.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(CountLinePath_MouseLeftButtonDown);
            CountLinePath.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(CountLinePath_MouseLeftButtonUp);
            CountLinePath.MouseMove += new System.Windows.Input.MouseEventHandler(CountLinePath_MouseMove);

            MidpointsCanvas.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(MidpointsCanvas_MouseDown);

            PointsCanvas.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(PointsCanvas_MouseLeftButtonDown);
            PointsCanvas.MouseMove += new System.Windows.Input.MouseEventHandler(PointsCanvas_MouseMove);
            PointsCanvas.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(PointsCanvas_MouseLeftButtonUp);

            LineChanged = false;

            if (this.CountlinePoints != null)
            {
                CreatePointsList(this.CountlinePoints);
            }
        }

        /// <summary>
        /// Pressing a midpoint ellipse without modifier keys inserts a copy of that midpoint into
        /// RawPoints after the point at the same index, for example midpoint index 1 goes to
        /// RawPoints index 2. It then adds a new point ellipse that captures the mouse, and the
        /// PointsCanvas handlers carry out the rest of the gesture.
        /// </summary>
        private void MidpointsCanvas_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrameworkElement element = e.OriginalSource as FrameworkElement;

            // DrawMidpoints sets this Tag, which separates midpoint ellipses from the canvas
            // itself.
            if (element.Tag.ToString() == "MidPoint")
            {
                if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
                {
                    // Insertion is refused once the limit is reached; in that case only the flag
                    // is updated.
                    if (MaxPoints == 0 ||
                        RawPoints.Count < MaxPoints)
                    {
                        this.LineChanged = true;
                        Ellipse actualElement = element as Ellipse;
                        SelectedPoint = actualElement;

                        bool actualPointFound = false;
                        // The clicked ellipse is matched through its DataContext, which
                        // DrawMidpoints sets to the midpoint it represents. IndexOf below then
                        // returns the first index holding that value.
                        foreach (Point temppoint in MidPoints)
                        {
                            if (element.DataContext is Point &&
                                temppoint == (Point)element.DataContext)
                            {
                                ActualSelectedPoint = temppoint;
                                actualPointFound = true;
                            }
                        }

                        if (actualPointFound &&
                            MidPoints.IndexOf(ActualSelectedPoint) != -1)
                        {
                            ActualSelectedPointIndex = MidPoints.IndexOf(ActualSelectedPoint);

                            Point newpoint = new Point(ActualSelectedPoint.X,
                                                       ActualSelectedPoint.Y);
                            // Removing and re-adding the handler keeps this insert from running
                            // CreatePointsList, which would rebuild the point canvas mid-gesture.
                            // Removal also freezes a Freezable list, which is why the insert goes
                            // into an unfrozen clone that then replaces RawPoints.
                            RemoveCollectionChangedHandler();
                            if (this.RawPoints is Freezable)
                            {
                                //change the points
                                IList<Point> TempCopy = (IList<Point>)(this.RawPoints as Freezable).CloneCurrentValue();
                                TempCopy.Insert(ActualSelectedPointIndex + 1, newpoint);
                                RawPoints = TempCopy;
                            }
                            else
                            {
                                RawPoints.Insert(ActualSelectedPointIndex + 1, newpoint);
                            }
                            AddCollectionChangedHandler();

                            // Finds the inserted copy by value, so the following drag moves the
                            // new point.
                            ActualSelectedPointIndex = RawPoints.IndexOf(ActualSelectedPoint);

                            // The new ellipse carries the Point tag and captures the mouse, so
                            // further moves and the release reach the PointsCanvas handlers, which
                            // drag it by ActualSelectedPointIndex.
                            Ellipse pointEllipse = new Ellipse();
                            pointEllipse.Tag = "Point";
                            pointEllipse.Fill = this.CountlinePointColour;
                            pointEllipse.Stroke = new SolidColorBrush(Colors.Black);
                            pointEllipse.StrokeThickness = 2;
                            pointEllipse.Height = 18;
                            pointEllipse.Width = 18;
                            pointEllipse.RenderTransformOrigin = new Point(0.5, 0.5);
                            PointsCanvas.Children.Add(pointEllipse);
                            pointEllipse.CaptureMouse();
                            SelectedPoint = pointEllipse;

                            StartDragPoint = e.GetPosition(PointsCanvas);
                            DragPointStarted = true;

                            // Transforming the origin through the midpoint ellipse's
                            // TranslateTransform of, say, (50,20) gives (50,20), so the drag
                            // starts from the midpoint's position.
                            StartPosition.X = 0;
                            StartPosition.Y = 0;
                            StartPosition = actualElement.RenderTransform.Transform(StartPosition);

                            // Places the new ellipse exactly on the midpoint before any movement.
                            TranslateTransform trans = new TranslateTransform();
                            trans.X = ActualSelectedPoint.X;
                            trans.Y = ActualSelectedPoint.Y;

                            SelectedPoint.RenderTransform = trans;

                            e.Handled = true;

                            // The flag is recomputed because this insertion may have reached the
                            // limit.
                            if (MaxPoints == 0 ||
                                RawPoints.Count < MaxPoints)
                            {
                                this.MaxPointsReached = false;
                            }
                            else
                            {
                                this.MaxPointsReached = true;
                            }
                            this.MidPoints.Clear();
                            this.NormalData.Clear();

                            Countline.CalculateNormalsArrowsAndMidPoints(RawPoints,
                                                                         ref this.NormalData,
                                                                         ref this.MidPoints,
                                                                         this.MaxPointsReached,
                                                                         this.DrawArrows,
                                                                         this.DrawLineDirectionIndicator);
                            // Only the line is redrawn here, because DrawPoints would clear the
                            // point canvas and drop the ellipse that has just captured the mouse.
                            DrawLine();
                        }
                        else
                        {
                            // The midpoint was not found, so every drag state is reset and no
                            // insertion happens.
                            e.Handled = true;
                            SelectedPoint = null;
                            ActualSelectedPointIndex = -1;
                            DragPointStarted = false;
                            this.LineChanged = false;
                        }
                    }
                    else
                    {
                        this.MaxPointsReached = true;
                    }
                }
            }
            else
            {
                // A press on anything other than a midpoint ellipse clears the selection.
                SelectedPoint = null;
                ActualSelectedPointIndex = -1;
                DragPointStarted = false;
                this.LineChanged = false;
            }
        }

        /// <summary>
        /// The press position serves both as the first delta reference for the drag and as the
        /// comparison point at release. Capturing the mouse keeps move and release events on the
        /// path even when the pointer leaves its stroke.
        /// </summary>
        private void CountLinePath_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            StartDragLinePoint = e.GetPosition(CountLinePath);
            MouseDownLinePoint = e.GetPosition(CountLinePath);
            DragLineStarted = true;

            e.Handled = true;
            (e.OriginalSource as FrameworkElement).CaptureMouse();
        }

        /// <summary>
        /// Moves every point by the pointer movement since the previous call, then makes the
        /// current position the new reference. Example: with reference (10,10) and the pointer at
        /// (13,15), each point shifts by (3,5).
        /// </summary>
        private void CountLinePath_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (DragLineStarted)
            {
                Point nextpos = new Point();
                nextpos = e.GetPosition(this);

                Point PositionsDifference = new Point();
                for (int i = 0; i < RawPoints.Count; i++)
                {
                    Point newPoint = new Point();

                    PositionsDifference.X = nextpos.X - StartDragLinePoint.X;
                    PositionsDifference.Y = nextpos.Y - StartDragLinePoint.Y;
                    newPoint.X = RawPoints[i].X + PositionsDifference.X;
                    newPoint.Y = RawPoints[i].Y + PositionsDifference.Y;
                    // For a Freezable list, each point is written into a fresh unfrozen clone,
                    // which then replaces RawPoints.
                    if (this.RawPoints is Freezable)
                    {
                        IList<Point> TempCopy = (IList<Point>)(this.RawPoints as Freezable).CloneCurrentValue();
                        TempCopy[i] = newPoint;
                        RawPoints = TempCopy;
                    }
                    else
                    {
                        RawPoints[i] = newPoint;
                    }
                }

                this.MidPoints.Clear();
                this.NormalData.Clear();

                Countline.CalculateNormalsArrowsAndMidPoints(RawPoints,
                                                             ref this.NormalData,
                                                             ref this.MidPoints,
                                                             this.MaxPointsReached,
                                                             this.DrawArrows,
                                                             this.DrawLineDirectionIndicator);
                DrawLine();
                DrawPoints();
                DrawMidpoints();

                StartDragLinePoint = nextpos;
            }
        }

        /// <summary>
        /// Ends a line drag and releases the capture. The event fires only if the release position
        /// differs from the press position, so a simple click on the line reports nothing.
        /// </summary>
        private void CountLinePath_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.OriginalSource != null)
            {
                DragLineStarted = false;
                (e.OriginalSource as FrameworkElement).ReleaseMouseCapture();

                if (e.GetPosition(this.CountLinePath) != MouseDownLinePoint &&
                    CountlineChangedEvent != null)
                {
                    CountlineChangedEvent(RawPoints);
                }
            }
        }

        /// <summary>
        /// Selects a point ellipse and, when no modifier key is held, records what the drag needs.
        /// With Ctrl held the point is still selected but no drag starts, so the release handler
        /// can delete it.
        /// </summary>
        private void PointsCanvas_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrameworkElement element = e.OriginalSource as FrameworkElement;

            // DrawPoints and midpoint insertion give point ellipses this Tag.
            if (((string)element.Tag) == "Point")
            {
                Ellipse actualElement = element as Ellipse;
                if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
                {
                    StartDragPoint = e.GetPosition(PointsCanvas);
                    DragPointStarted = true;

                    StartPosition.X = 0;
                    StartPosition.Y = 0;
                    // Reads the ellipse's current translation, which is the position of its point.
                    StartPosition = actualElement.RenderTransform.Transform(StartPosition);

                    this.MouseDownLinePoint = e.GetPosition(PointsCanvas);
                }

                e.Handled = true;
                SelectedPoint = actualElement;


                bool actualPointFound = false;
                // The ellipse is mapped back to its point through the DataContext set by
                // DrawPoints. IndexOf then gives the first index holding that value, so duplicate
                // points resolve to the first one.
                foreach (Point temppoint in RawPoints)
                {
                    if (element.DataContext is Point &&
                        temppoint == (Point)element.DataContext)
                    {
                        ActualSelectedPoint = temppoint;
                        actualPointFound = true;
                    }
                }

                if (actualPointFound)
                {
                    // Capturing keeps move and release events on this ellipse while the pointer is
                    // dragged off it.
                    this.ActualSelectedPointIndex = RawPoints.IndexOf(ActualSelectedPoint);
                    (e.OriginalSource as FrameworkElement).CaptureMouse();
                }
                else
                {
                    // An ellipse whose point is no longer in RawPoints cannot be dragged.
                    this.ActualSelectedPointIndex = -1;
                    this.DragPointStarted = false;
                    this.SelectedPoint = null;
                }
            }
            else
            {
                this.ActualSelectedPointIndex = -1;
                this.DragPointStarted = false;
                this.SelectedPoint = null;
            }
        }

        /// <summary>
        /// The new position equals the start position plus the pointer movement since the press.
        /// Example: StartPosition (100,50), press at (102,48) and pointer now at (110,60) give a
        /// movement of (8,12) and a position of (108,62). The ellipse is moved through its
        /// transform, and the same value is written into RawPoints at ActualSelectedPointIndex.
        /// </summary>
        private void PointsCanvas_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (DragPointStarted && SelectedPoint != null && ActualSelectedPointIndex != -1)
            {
                TranslateTransform translation = new TranslateTransform();

                Point currentPosition = new Point();
                Point nextPosition = new Point();
                currentPosition = e.GetPosition(PointsCanvas);

                Point PositionsDifference = new Point();
                PositionsDifference.X = currentPosition.X - StartDragPoint.X;
                PositionsDifference.Y = currentPosition.Y - StartDragPoint.Y;

                nextPosition.X = StartPosition.X + PositionsDifference.X;
                nextPosition.Y = StartPosition.Y + PositionsDifference.Y;

                translation.X = nextPosition.X;
                translation.Y = nextPosition.Y;

                SelectedPoint.RenderTransform = translation;

                Point newPoint = new Point(nextPosition.X,
                                           nextPosition.Y);
                // The handler is detached so the write does not run CreatePointsList mid-drag. A
                // frozen Freezable list is cloned, edited and swapped in rather than changed in
                // place.
                RemoveCollectionChangedHandler();
                if (this.RawPoints is Freezable)
                {
                    //change the points
                    IList<Point> TempCopy = (IList<Point>)(this.RawPoints as Freezable).CloneCurrentValue();
                    TempCopy[this.ActualSelectedPointIndex] = newPoint;
                    RawPoints = TempCopy;
                }
                else
                {
                    RawPoints[this.ActualSelectedPointIndex] = newPoint;
                }
                AddCollectionChangedHandler();

                this.MidPoints.Clear();
                this.NormalData.Clear();

                Countline.CalculateNormalsArrowsAndMidPoints(RawPoints,
                                                             ref this.NormalData,
                                                             ref this.MidPoints,
                                                             this.MaxPointsReached,
                                                             this.DrawArrows,
                                                             this.DrawLineDirectionIndicator);

                // The point canvas is not redrawn, so the dragged ellipse, which holds the mouse
                // capture, stays while the line and midpoints follow it.
                DrawLine();
                DrawMidpoints();
            }
        }

        /// <summary>
        /// Deletes the selected point when Ctrl is held and more than two points exist, so deletion
        /// here never leaves fewer than two. It then recalculates and fully redraws, releases the
        /// capture, and raises CountlineChangedEvent if the pointer moved or LineChanged is set.
        /// </summary>
        private void PointsCanvas_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.OriginalSource != null)
            {
                if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control &&
                    this.RawPoints.Count > 2)
                {
                    RemoveCollectionChangedHandler();
                    // Deletion is skipped when no point is selected or the stored index lies
                    // beyond the current list.
                    if (this.ActualSelectedPointIndex != -1 &&
                        this.ActualSelectedPointIndex < RawPoints.Count)
                    {
                        if (this.RawPoints is Freezable)
                        {
                            IList<Point> TempCopy = (IList<Point>)(this.RawPoints as Freezable).CloneCurrentValue();
                            TempCopy.RemoveAt(this.ActualSelectedPointIndex);
                            RawPoints = TempCopy;
                        }
                        else
                        {
                            RawPoints.RemoveAt(this.ActualSelectedPointIndex);
                        }
                    }
                    AddCollectionChangedHandler();

                    // Clearing the flag lets midpoints be drawn again, and LineChanged makes sure
                    // the release reports the deletion.
                    MaxPointsReached = false;
                    LineChanged = true;
                }

                DragPointStarted = false;

                this.MidPoints.Clear();
                this.NormalData.Clear();

                Countline.CalculateNormalsArrowsAndMidPoints(RawPoints,
                                                             ref this.NormalData,
                                                             ref this.MidPoints,
                                                             this.MaxPointsReached,
                                                             this.DrawArrows,
                                                             this.DrawLineDirectionIndicator);
                DrawLine();
                // DrawPoints runs here, replacing the dragged or inserted ellipse with fresh ones
                // tied to the updated points.
                DrawPoints();
                DrawMidpoints();

                (e.OriginalSource as FrameworkElement).ReleaseMouseCapture();

                if (e.GetPosition(this.PointsCanvas) != MouseDownLinePoint ||
                    LineChanged)
                {
                    // Reset so the next gesture starts without a pending change.
                    LineChanged = false;
                    if (CountlineChangedEvent != null)
                    {
                        CountlineChangedEvent(RawPoints);
                    }
                }
            }
        }

        /// <summary>
        /// Points the template's path figure at RawPoints and rebuilds the canvas of normal lines
        /// and arrow polygons from NormalData. With fewer than two points the canvas is emptied,
        /// but the path geometry keeps its previous shape. Normals and arrows take the path's
        /// Stroke, so they match the line's colour.
        /// </summary>
        private void DrawLine()
        {
            if (CountlineCanvas == null)
            {
                return;
            }

            // Cleared first so elements from the previous redraw do not remain next to the new
            // ones.
            CountlineCanvas.Children.Clear();

            // A PointCollection copy is built because PolyLineSegment.Points takes that type
            // rather than an IList.
            PointCollection pointCollection = new PointCollection();
            foreach (Point point in RawPoints)
            {
                pointCollection.Add(point);
            }

            if (RawPoints.Count >= 2)
            {
                CountLineStart.StartPoint = RawPoints[0];
                CountLinePoly.Points = pointCollection;

                foreach (NormalData normalData in this.NormalData)
                {
                    Polygon arrowPoly = new Polygon();
                    Line normalLine = normalData.normalLine;
                    PointCollection arrowPoints = new PointCollection();
                    foreach (Point arrowpoint in normalData.arrowPoints)
                    {
                        arrowPoints.Add(arrowpoint);
                    }

                    CountlineCanvas.Children.Add(normalLine);
                    CountlineCanvas.Children.Add(arrowPoly);

                    normalLine.StrokeThickness = 1;
                    normalLine.Stroke = CountLinePath.Stroke;
                    arrowPoly.Points = arrowPoints;
                    arrowPoly.Fill = CountLinePath.Stroke;
                }
            }
        }

        /// <summary>
        /// Rebuilds one 18 by 18 ellipse per point, positioned by a TranslateTransform at the
        /// point's coordinates. Each ellipse is tagged and given the point as DataContext, so the
        /// mouse handlers can find the point again.
        /// </summary>
        private void DrawPoints()
        {
            if (PointsCanvas == null)
            {
                return;
            }

            PointsCanvas.Children.Clear();

            foreach (Point point in this.RawPoints)
            {
                Ellipse controlpoint = new Ellipse();
                controlpoint.Fill = this.CountlinePointColour;
                controlpoint.Stroke = new SolidColorBrush(Colors.Black);
                controlpoint.StrokeThickness = 2;
                controlpoint.Height = 18;
                controlpoint.Width = 18;
                controlpoint.Tag = "Point";
                controlpoint.RenderTransformOrigin = new Point(0.5, 0.5);
                controlpoint.DataContext = point;

                TranslateTransform trans = new TranslateTransform();
                trans.X = point.X;
                trans.Y = point.Y;
                controlpoint.RenderTransform = trans;

                PointsCanvas.Children.Add(controlpoint);
            }
        }

        /// <summary>
        /// Works like DrawPoints with 14 by 14 ellipses tagged MidPoint, except that nothing is
        /// drawn once MaxPointsReached is set, so no midpoint can then be pressed for insertion.
        /// </summary>
        private void DrawMidpoints()
        {
            if (MidpointsCanvas == null)
            {
                return;
            }

            this.MidpointsCanvas.Children.Clear();

            if (!MaxPointsReached)
            {
                foreach (Point point in this.MidPoints)
                {
                    Ellipse controlpoint = new Ellipse();
                    controlpoint.Fill = this.CountlineMidpointColour;
                    controlpoint.Stroke = new SolidColorBrush(Colors.Black);
                    controlpoint.StrokeThickness = 2;
                    controlpoint.Height = 14;
                    controlpoint.Width = 14;
                    controlpoint.RenderTransformOrigin = new Point(0.5, 0.5);
                    controlpoint.Tag = "MidPoint";
                    controlpoint.DataContext = point;

                    TranslateTransform trans = new TranslateTransform();
                    trans.X = point.X;
                    trans.Y = point.Y;
                    controlpoint.RenderTransform = trans;

                    MidpointsCanvas.Children.Add(controlpoint);
                }
            }
        }

        /// <summary>
        /// Subscribes only when the list reports changes; it is paired with
        /// RemoveCollectionChangedHandler around every internal edit.
        /// </summary>
        private void AddCollectionChangedHandler()
        {
            if (this.RawPoints is INotifyCollectionChanged)
            {
                (this.RawPoints as INotifyCollectionChanged).CollectionChanged += new NotifyCollectionChangedEventHandler(CountlineControl_CollectionChanged);
            }
        }

        /// <summary>
        /// Unsubscribes and also freezes a freezable list, so after this call any edit to such a
        /// list must go to a clone. CreatePointsList therefore freezes the list it is replacing.
        /// </summary>
        private void RemoveCollectionChangedHandler()
        {
            if (this.RawPoints is INotifyCollectionChanged)
            {
                (this.RawPoints as INotifyCollectionChanged).CollectionChanged -= new NotifyCollectionChangedEventHandler(CountlineControl_CollectionChanged);
            }

            if (this.RawPoints is Freezable &&
                (this.RawPoints as Freezable).CanFreeze)
            {
                (this.RawPoints as Freezable).Freeze();
            }
        }
    }
}
