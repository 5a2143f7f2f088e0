namespace JaldeRix
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;

    /// <summary>
    /// FOV Control.
    /// </summary>
    public class FOVControl : ContentControl
    {
        /// <summary>
        /// Raised with the sensor whose delete button was clicked. The control does not remove the
        /// sensor itself; the subscriber is expected to remove it from FOVS.
        /// </summary>
        public delegate void DeleteDelegete(IFOV fov);
        public event DeleteDelegete DeleteDelegeteEvent;

        /// <summary>
        /// Raised with the sensor whose settings button was clicked.
        /// </summary>
        public delegate void SettingsDelegete(IFOV fov);
        public event SettingsDelegete SettingsDelegeteEvent;

        /// <summary>
        /// Identifies the <see cref="FOVS"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FOVSProperty =
            DependencyProperty.Register("FOVS", typeof(IList<IFOV>), typeof(FOVControl), new PropertyMetadata(FOVSChanged));

        private const string _FOVCanvas = "FOVCanvas";
        private const string _FOVMouseOverCanvas = "FOVMouseOverCanvas";

        /// <summary>
        /// Gets or sets the FOVs.
        /// </summary>
        /// <value>The FOVs.</value>
        public IList<IFOV> FOVS
        {
            get { return (IList<IFOV>)GetValue(FOVSProperty); }
            set { SetValue(FOVSProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="FOVColour"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FOVColourProperty =
            DependencyProperty.Register("FOVColour", typeof(Brush), typeof(FOVControl));

        /// <summary>
        /// Gets or sets the FOV colour.
        /// </summary>
        /// <value>The FOV colour.</value>
        public Brush FOVColour
        {
            get { return (Brush)GetValue(FOVColourProperty); }
            set { SetValue(FOVColourProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="FOVMinStrokeColour"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FOVMinStrokeColourProperty =
            DependencyProperty.Register("FOVMinStrokeColour", typeof(Brush), typeof(FOVControl));

        /// <summary>
        /// Gets or sets the FOV minimum coverage stroke colour.
        /// </summary>
        /// <value>The FOV minimum coverage stroke colour.</value>
        public Brush FOVMinStrokeColour
        {
            get { return (Brush)GetValue(FOVMinStrokeColourProperty); }
            set { SetValue(FOVMinStrokeColourProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="FOVTypicalStrokeColour"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FOVTypicalStrokeColourProperty =
            DependencyProperty.Register("FOVTypicalStrokeColour", typeof(Brush), typeof(FOVControl));

        /// <summary>
        /// Gets or sets the FOV typical coverage stroke colour.
        /// </summary>
        /// <value>The FOV typical coverage stroke colour.</value>
        public Brush FOVTypicalStrokeColour
        {
            get { return (Brush)GetValue(FOVTypicalStrokeColourProperty); }
            set { SetValue(FOVTypicalStrokeColourProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="FOVStrokeColour"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FOVStrokeColourProperty =
            DependencyProperty.Register("FOVStrokeColour", typeof(Brush), typeof(FOVControl));

        /// <summary>
        /// Gets or sets the FOV stroke colour.
        /// </summary>
        /// <value>The FOV stroke colour.</value>
        public Brush FOVStrokeColour
        {
            get { return (Brush)GetValue(FOVStrokeColourProperty); }
            set { SetValue(FOVStrokeColourProperty, value); }
        }
        
        /// <summary>
        /// Identifies the <see cref="FOVCounterColour"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FOVCounterColourProperty =
            DependencyProperty.Register("FOVCounterColour", typeof(Brush), typeof(FOVControl));

        /// <summary>
        /// Identifies the <see cref="FOVCounterStrokeColour"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FOVCounterStrokeColourProperty =
            DependencyProperty.Register("FOVCounterStrokeColour", typeof(Brush), typeof(FOVControl));

        /// <summary>
        /// Gets or sets the FOV Counter colour.
        /// </summary>
        /// <value>The FOV colour.</value>
        public Brush FOVCounterColour
        {
            get { return (Brush)GetValue(FOVCounterColourProperty); }
            set { SetValue(FOVCounterColourProperty, value); }
        }
        /// <summary>
        /// Gets or sets the FOV Counter stroke colour.
        /// </summary>
        /// <value>The FOV colour.</value>
        public Brush FOVCounterStrokeColour
        {
            get { return (Brush)GetValue(FOVCounterStrokeColourProperty); }
            set { SetValue(FOVCounterStrokeColourProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="FOVMouseOverColour"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FOVMouseOverColourProperty =
            DependencyProperty.Register("FOVMouseOverColour", typeof(Brush), typeof(FOVControl));

        /// <summary>
        /// Gets or sets the FOV mouse over colour.
        /// </summary>
        /// <value>The FOV mouse over colour.</value>
        public Brush FOVMouseOverColour
        {
            get { return (Brush)GetValue(FOVMouseOverColourProperty); }
            set { SetValue(FOVMouseOverColourProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="FOVMouseOverDeleteButtonStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FOVMouseOverDeleteButtonStyleProperty =
            DependencyProperty.Register("FOVMouseOverDeleteButtonStyle", typeof(Style), typeof(FOVControl));

        /// <summary>
        /// Gets or sets the FOV mouse over button style.
        /// </summary>
        /// <value>The FOV mouse over button style.</value>
        public Style FOVMouseOverDeleteButtonStyle
        {
            get { return (Style)GetValue(FOVMouseOverDeleteButtonStyleProperty); }
            set { SetValue(FOVMouseOverDeleteButtonStyleProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="FOVMouseOverSettingsButtonStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FOVMouseOverSettingsButtonStyleProperty =
            DependencyProperty.Register("FOVMouseOverSettingsButtonStyle", typeof(Style), typeof(FOVControl));

        /// <summary>
        /// Gets or sets the FOV mouse over button style.
        /// </summary>
        /// <value>The FOV mouse over button style.</value>
        public Style FOVMouseOverSettingsButtonStyle
        {
            get { return (Style)GetValue(FOVMouseOverSettingsButtonStyleProperty); }
            set { SetValue(FOVMouseOverSettingsButtonStyleProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="FOVMouseOverIsVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FOVMouseOverIsVisibleProperty =
            DependencyProperty.Register("FOVMouseOverIsVisible", typeof(bool), typeof(FOVControl), new PropertyMetadata(true, FOVMouseOverIsVisibleChanged));

        /// <summary>
        /// Gets or sets a value indicating whether [FOV mouse over is visible].
        /// </summary>
        /// <value><c>true</c> if [FOV mouse over is visible]; otherwise, <c>false</c>.</value>
        public bool FOVMouseOverIsVisible
        {
            get { return (bool)GetValue(FOVMouseOverIsVisibleProperty); }
            set { SetValue(FOVMouseOverIsVisibleProperty, value); }
        }

        /// <summary>
        /// Each display flag rebuilds the whole canvas, because the flags are only read while the
        /// elements are being created.
        /// </summary>
        private static void FOVMouseOverIsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FOVControl).Draw();
        }

        /// <summary>
        /// Identifies the <see cref="FOVIsDraggable"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FOVIsDraggableProperty =
            DependencyProperty.Register("FOVIsDraggable", typeof(bool), typeof(FOVControl), new PropertyMetadata(true, FOVIsDraggableChanged));

        /// <summary>
        /// Gets or sets a value indicating whether [FOV is draggable].
        /// </summary>
        /// <value><c>true</c> if [FOV is draggable]; otherwise, <c>false</c>.</value>
        public bool FOVIsDraggable
        {
            get { return (bool)GetValue(FOVIsDraggableProperty); }
            set { SetValue(FOVIsDraggableProperty, value); }
        }

        private static void FOVIsDraggableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FOVControl).Draw();
        }

        /// <summary>
        /// Identifies the <see cref="FOVCanDragOutOfBounds"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FOVCanDragOutOfBoundsProperty =
            DependencyProperty.Register("FOVCanDragOutOfBounds", typeof(bool), typeof(FOVControl), new PropertyMetadata(true, FOVCanDragOutOfBoundsChanged));

        /// <summary>
        /// Gets or sets a value indicating whether [FOV can drag out of bounds].
        /// </summary>
        /// <value><c>true</c> if [FOV can drag out of bounds]; otherwise, <c>false</c>.</value>
        public bool FOVCanDragOutOfBounds
        {
            get { return (bool)GetValue(FOVCanDragOutOfBoundsProperty); }
            set { SetValue(FOVCanDragOutOfBoundsProperty, value); }
        }

        private static void FOVCanDragOutOfBoundsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FOVControl).Draw();
        }

        /// <summary>
        /// Identifies the <see cref="FOVShowDeleteButton"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FOVShowDeleteButtonProperty =
            DependencyProperty.Register("FOVShowDeleteButton", typeof(bool), typeof(FOVControl), new PropertyMetadata(true, FOVShowDeleteButtonChanged));

        /// <summary>
        /// Gets or sets a value indicating whether [FOV show delete button].
        /// </summary>
        /// <value><c>true</c> if [FOV show delete button]; otherwise, <c>false</c>.</value>
        public bool FOVShowDeleteButton
        {
            get { return (bool)GetValue(FOVShowDeleteButtonProperty); }
            set { SetValue(FOVShowDeleteButtonProperty, value); }
        }

        private static void FOVShowDeleteButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FOVControl).Draw();
        }

        /// <summary>
        /// Identifies the <see cref="FOVShowSettingsButton"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FOVShowSettingsButtonProperty =
            DependencyProperty.Register("FOVShowSettingsButton", typeof(bool), typeof(FOVControl), new PropertyMetadata(true, FOVShowSettingsButtonChanged));

        /// <summary>
        /// Gets or sets a value indicating whether [FOV show settings button].
        /// </summary>
        /// <value><c>true</c> if [FOV show settings button]; otherwise, <c>false</c>.</value>
        public bool FOVShowSettingsButton
        {
            get { return (bool)GetValue(FOVShowSettingsButtonProperty); }
            set { SetValue(FOVShowSettingsButtonProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="FOVShowSettingsToolTip"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FOVShowSettingsToolTipProperty =
            DependencyProperty.Register("FOVShowSettingsToolTip", typeof(bool), typeof(FOVControl), new PropertyMetadata(true));

        /// <summary>
        /// Gets or sets a value indicating whether [FOV show settings tool tip].
        /// </summary>
        /// <value><c>true</c> if [FOV show settings tool tip]; otherwise, <c>false</c>.</value>
        public bool FOVShowSettingsToolTip
        {
            get { return (bool)GetValue(FOVShowSettingsToolTipProperty); }
            set { SetValue(FOVShowSettingsToolTipProperty, value); }
        }

        private static void FOVShowSettingsButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FOVControl).Draw();
        }

        /// <summary>
        /// FOVShowToolTipProperty
        /// </summary>
        public static readonly DependencyProperty FOVShowToolTipProperty =
            DependencyProperty.Register("FOVShowToolTip", typeof(bool), typeof(FOVControl), new PropertyMetadata(true));

        /// <summary>
        /// Gets or sets a value indicating whether [FOV show tool tip].
        /// </summary>
        /// <value><c>true</c> if [FOV show tool tip]; otherwise, <c>false</c>.</value>
        public bool FOVShowToolTip
        {
            get { return (bool)GetValue(FOVShowToolTipProperty); }
            set { SetValue(FOVShowToolTipProperty, value); }
        }

        /// <summary>
        /// FOVMouseOverBorderChangeProperty
        /// </summary>
        public static readonly DependencyProperty FOVMouseOverBorderChangeProperty =
            DependencyProperty.Register("FOVMouseOverBorderChange", typeof(bool), typeof(FOVControl), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating whether [FOV Mouse Over Border Change].
        /// </summary>
        /// <value><c>true</c> if [FOV Mouse Over Border Change]; otherwise, <c>false</c>.</value>
        public bool FOVMouseOverBorderChange
        {
            get { return (bool)GetValue(FOVMouseOverBorderChangeProperty); }
            set { SetValue(FOVMouseOverBorderChangeProperty, value); }
        }

        /// <summary>
        /// FOVOpacityProperty
        /// </summary>
        public static readonly DependencyProperty FOVOpacityProperty =
            DependencyProperty.Register("FOVOpacity", typeof(double), typeof(FOVControl), new PropertyMetadata(0.65));

        /// <summary>
        /// Gets or sets a value indicating FOV Opacity.
        /// </summary>
        /// <value>The default opacity.</value>
        public double FOVOpacity
        {
            get { return (double)GetValue(FOVOpacityProperty); }
            set { SetValue(FOVOpacityProperty, value); }
        }

        /// <summary>
        /// FOVMouseOverOpacityProperty
        /// </summary>
        public static readonly DependencyProperty FOVMouseOverOpacityProperty =
            DependencyProperty.Register("FOVMouseOverOpacity", typeof(double), typeof(FOVControl), new PropertyMetadata(0.5));

        /// <summary>
        /// Gets or sets a value indicating FOV Mouse Over Opacity.
        /// </summary>
        /// <value>The default opacity.</value>
        public double FOVMouseOverOpacity
        {
            get { return (double)GetValue(FOVMouseOverOpacityProperty); }
            set { SetValue(FOVMouseOverOpacityProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="FOVWarmUpColour"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FOVWarmUpColourProperty =
            DependencyProperty.Register("FOVWarmUpColour", typeof(Brush), typeof(FOVControl));
        
        /// <summary>
        /// Gets or sets the FOV Warm Up colour.
        /// </summary>
        /// <value>The FOV colour.</value>
        public Brush FOVWarmUpColour
        {
            get { return (Brush)GetValue(FOVWarmUpColourProperty); }
            set { SetValue(FOVWarmUpColourProperty, value); }
        }

        /// <summary>
        /// GroundplaneGridHeightProperty
        /// </summary>
        public static readonly DependencyProperty GroundplaneGridHeightProperty =
            DependencyProperty.Register("GroundplaneGridHeight", typeof(int), typeof(FOVControl), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsArrange, GroundplaneGridChanged));

        /// <summary>
        /// Gets or sets the GroundplaneGridHeight
        /// </summary>
        /// <value>The Value.</value>
        public int GroundplaneGridHeight
        {
            get { return (int)GetValue(GroundplaneGridHeightProperty); }
            set { SetValue(GroundplaneGridHeightProperty, value); }
        }

        /// <summary>
        /// GroundplaneGridWidthProperty
        /// </summary>
        public static readonly DependencyProperty GroundplaneGridWidthProperty =
            DependencyProperty.Register("GroundplaneGridWidth", typeof(int), typeof(FOVControl), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsArrange, GroundplaneGridChanged));

        /// <summary>
        /// Gets or sets the GroundplaneGridWidth
        /// </summary>
        /// <value>The Value.</value>
        public int GroundplaneGridWidth
        {
            get { return (int)GetValue(GroundplaneGridWidthProperty); }
            set { SetValue(GroundplaneGridWidthProperty, value); }
        }

        private static void GroundplaneGridChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FOVControl).Draw();
        }

        // Fovcanvas that will display the Fovs
        private CanvasControl FOVCanvas = new CanvasControl();

        private bool DragStarted { get; set; }

        public FOVControl()
        {
            // Set the content to the canvas
            Content = FOVCanvas;
        }

        /// <summary>
        /// Handles a change of the FOVS property.
        /// </summary>
        /// <param name="d">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void FOVSChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FOVControl).CreateFOVs((IList<IFOV>)e.NewValue);
        }

        /// <summary>
        /// Called when the value of a property, or an item property, changed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void FOVControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on any FOV redraws the whole canvas, so a burst of changes means
            // one full rebuild per change.
            Draw();
        }

        /// <summary>
        /// Clears the canvas and creates the FOVs within it.
        /// </summary>
        /// <param name="fovs">The fovs.</param>
        private void CreateFOVs(IList<IFOV> fovs)
        {

            // Remove the collection changed handlers
            RemoveCollectionChangedHandler();

            // remove the property changed handlers
            RemovePropertyChangedHandler();

            // SEt the FOVs
            FOVS = fovs;

            // Add the collection changed handlers
            AddCollectionChangedHandler();

            // Add the property changed handlers
            AddPropertyChangedHandler();

            // Draw the FOVS
            Draw();
        }

        /// <summary>
        /// Draws this instance.
        /// </summary>
        private void Draw()
        {
            // If there is a canvas and some fovs defined
            if (FOVCanvas != null && FOVS != null)
            {
                // Clear the canvas
                FOVCanvas.Children.Clear();

                // SET the width and height of the fovCanvas
                FOVCanvas.Width = GroundplaneGridWidth * 100;
                // Each ground plane grid unit is drawn as 100 canvas units, so a grid of 0 gives a
                // canvas with zero size. Changing either grid size redraws the canvas.
                FOVCanvas.Height = GroundplaneGridHeight * 100;

                // Create a transformgroup
                TransformGroup transformGroup = new TransformGroup();

                // Create a translate transform
                TranslateTransform translateTransform = new TranslateTransform();
                // Integer division happens before the cast to double, so an odd total halves
                // downward: 7 units is 700, giving -350, while 7.5 is not possible because the
                // grid sizes are ints.
                translateTransform.X = -((GroundplaneGridWidth * 100) / 2);
                translateTransform.Y = -((GroundplaneGridHeight * 100) / 2);

                // Create a scale transform
                ScaleTransform scaleTransform = new ScaleTransform();
                // Flipping Y makes positive YPosition values point upward, like a floor plan,
                // instead of WPF's downward Y axis. Anything added to a grid with its own copy of
                // this flip, as the warm-up and mouse-over layers are, is flipped a second time
                // and so reads upright.
                scaleTransform.ScaleY = -1;

                transformGroup.Children.Add(translateTransform);
                // The translate is added before the scale, so it is applied first. With a 10 x 10
                // ground plane the canvas is 1000 x 1000: x maps to x - 500, and y maps to -(y -
                // 500) = 500 - y, so y = 600 lands at -100. The centre of the plane therefore sits
                // at the control's origin.
                transformGroup.Children.Add(scaleTransform);

                FOVCanvas.RenderTransform = transformGroup;

                // For each fov
                foreach (IFOV fov in FOVS)
                {
                    // Create a new grid to represent the fov
                    Grid fovGrid = new Grid();
                    // The "FOV" tag marks sensor grids, as distinct from their "MouseOver"
                    // overlays, which the hover handlers look for by tag.
                    fovGrid.Tag = "FOV";
                    fovGrid.DataContext = fov;
                    fovGrid.MouseEnter += FOV_MouseEnter;
                    fovGrid.MouseLeave += FOV_MouseLeave;
                    fovGrid.MouseLeftButtonDown += FOV_MouseLeftButtonDown;
                    fovGrid.MouseMove += FOV_MouseMove;
                    fovGrid.MouseLeftButtonUp += FOV_MouseLeftButtonUp;
                    
                    if (FOVShowSettingsToolTip)
                    {
                        fovGrid.Loaded += new RoutedEventHandler(FOV_Loaded);
                    }

                    // Get the coverage
                    // IFOV coverage is a radius. To get width and height, we need to double it
                    double coverage = fov.FOVMaxCoverage * 2;
                    double lowCoverage = fov.FOVMinCoverage * 2;
                    double typicalCoverage = fov.FOVTypicalCoverage * 2;

                    // Set the height and width of the grid so the control can be moved around properly
                    fovGrid.Height = coverage;
                    fovGrid.Width = coverage;

                    // Create the rectangle to represent the fov max coverage
                    Rectangle fovRectangle = null;
                    fovRectangle = new Rectangle();
                    // Only the outer rectangle takes hits. The inner outlines pass mouse input
                    // through, so hovering or dragging anywhere inside the coverage area acts on
                    // the whole sensor grid.
                    fovRectangle.IsHitTestVisible = true;

                    // Rotate Transform for rotating the device
                    fovRectangle.RenderTransformOrigin = new Point(0.5, 0.5);

                    fovRectangle.RadiusX = 5;
                    fovRectangle.RadiusY = 5;
                    fovRectangle.Width = coverage;
                    fovRectangle.Height = coverage;
                    fovRectangle.Stroke = FOVStrokeColour;
                    fovRectangle.StrokeThickness = 2;
                    fovRectangle.Fill = FOVColour;
                    fovRectangle.Opacity = FOVOpacity;
                    fovRectangle.HorizontalAlignment = HorizontalAlignment.Center;
                    fovRectangle.VerticalAlignment = VerticalAlignment.Center;

                    // Create the rectangle to represent the fov typical coverage

                    Rectangle fovTypicalRectangle = new Rectangle();
                    // If this outline took hits, it could interfere with the grid's enter, leave
                    // and drag handling over its area.
                    fovTypicalRectangle.IsHitTestVisible = false;
                    fovTypicalRectangle.RadiusX = 5;
                    fovTypicalRectangle.RadiusY = 5;

                    // Rotate Transform for rotating the device
                    fovTypicalRectangle.RenderTransformOrigin = new Point(0.5, 0.5);

                    fovTypicalRectangle.Width = typicalCoverage;
                    fovTypicalRectangle.Height = typicalCoverage;
                    fovTypicalRectangle.Stroke = FOVTypicalStrokeColour;
                    fovTypicalRectangle.StrokeThickness = 2;
                    fovTypicalRectangle.HorizontalAlignment = HorizontalAlignment.Center;
                    fovTypicalRectangle.VerticalAlignment = VerticalAlignment.Center;

                    // Create the rectangle to represent the low coverage

                    DoubleCollection doubleCollection = new DoubleCollection();
                    // A single value makes dashes and gaps equal. The value is in multiples of
                    // StrokeThickness, so with a thickness of 2 each dash and each gap is 10 units
                    // long.
                    doubleCollection.Add(5);

                    Rectangle lowRectangle = new Rectangle();
                    lowRectangle.IsHitTestVisible = false;
                    lowRectangle.RadiusX = 5;
                    lowRectangle.RadiusY = 5;

                    // Rotate Transform for rotating the device
                    lowRectangle.RenderTransformOrigin = new Point(0.5, 0.5);

                    lowRectangle.Width = lowCoverage;
                    lowRectangle.Height = lowCoverage;
                    lowRectangle.Stroke = FOVMinStrokeColour;
                    lowRectangle.StrokeDashArray = doubleCollection;
                    lowRectangle.StrokeThickness = 2;
                    lowRectangle.HorizontalAlignment = HorizontalAlignment.Center;
                    lowRectangle.VerticalAlignment = VerticalAlignment.Center;

                    Ellipse centerEllipse = new Ellipse();
                    // The centre marker scales with coverage. A 300 diameter gives a 30-unit dot,
                    // and a zero coverage gives a zero-size dot.
                    centerEllipse.Width = coverage / 10;
                    centerEllipse.Height = coverage / 10;
                    centerEllipse.Stroke = FOVCounterStrokeColour;
                    centerEllipse.StrokeThickness = 2;
                    centerEllipse.Fill = FOVCounterColour;
                    
                    // Rotate Transform for rotating the device
                    centerEllipse.RenderTransformOrigin = new Point(0.5, 0.5);
                    centerEllipse.HorizontalAlignment = HorizontalAlignment.Center;
                    centerEllipse.VerticalAlignment = VerticalAlignment.Center;


                    // Add the rectangle to the fovGrid
                    fovGrid.Children.Add(fovRectangle);

                    // Add the typical rectangle to the fovGrid
                    fovGrid.Children.Add(fovTypicalRectangle);

                    // Add the low rectangle to the fovGrid
                    fovGrid.Children.Add(lowRectangle);

                    fovGrid.Children.Add(centerEllipse);

                    // The warm-up layer is added after the shapes, so it draws above them but
                    // below the hover overlay.
                    if (fov.IsWarmingUp)
                    {
                        Grid warmUp = new Grid()
                        {
                            Height = coverage,
                            Width = coverage,
                            Opacity = 0.80
                        };

                        WarmUpProgressBar progressBar = new WarmUpProgressBar() { ProgressBarColour = FOVWarmUpColour };

                        TextBlock textBlock = new TextBlock()
                        {
                            Text = "Please Wait...",
                            FontSize = 18,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        };

                        warmUp.Children.Add(progressBar);
                        warmUp.Children.Add(textBlock);

                        warmUp.RenderTransformOrigin = new Point(0.5, 0.5);
                        // The warm-up layer reuses the flip instance from the canvas. Its text
                        // would otherwise be drawn upside down inside the flipped canvas. Because
                        // the instance is shared, changing its ScaleY would change the canvas and
                        // every overlay together.
                        warmUp.RenderTransform = scaleTransform;

                        fovGrid.Children.Add(warmUp);
                    }

                    // Create a canvas to hold all of the objects we want to have on top of the FOV.
                    // THis is used when the mouse is over the control, then. It is added at the end
                    // to make sure it's on top
                    if (FOVMouseOverIsVisible)
                    {
                        Grid fovMouseOverCanvas = new Grid();
                        fovMouseOverCanvas.Tag = "MouseOver";

                        // Create a duplicate rectangle to bring to the front
                        Rectangle fovRectangleOnMouseOver = new Rectangle();
                        fovRectangleOnMouseOver.RenderTransformOrigin = new Point(0.5, 0.5);
                        fovRectangleOnMouseOver.RadiusX = 5;
                        fovRectangleOnMouseOver.RadiusY = 5;
                        fovRectangleOnMouseOver.Width = coverage;
                        fovRectangleOnMouseOver.Height = coverage;
                        fovRectangleOnMouseOver.Stroke = FOVMouseOverColour;
                        fovRectangleOnMouseOver.StrokeThickness = 1;
                        fovRectangleOnMouseOver.Fill = FOVMouseOverColour;
                        fovRectangleOnMouseOver.Opacity = FOVMouseOverOpacity;
                        fovMouseOverCanvas.Height = fovRectangleOnMouseOver.Height;
                        fovMouseOverCanvas.Width = fovRectangleOnMouseOver.Width;
                        fovMouseOverCanvas.RenderTransformOrigin = new Point(0.5, 0.5);

                        fovMouseOverCanvas.Children.Add(fovRectangleOnMouseOver);

                        // This second outline has a transparent fill and full opacity. It gives a
                        // crisp border on hover even when FOVMouseOverOpacity fades the filled
                        // rectangle.
                        if (FOVMouseOverBorderChange)
                        {
                            // Create a duplicate rectangle to bring to the front
                            Rectangle fovRectangleOnMouseOver2 = new Rectangle();
                            fovRectangleOnMouseOver2.RenderTransformOrigin = new Point(0.5, 0.5);
                            fovRectangleOnMouseOver2.RadiusX = 5;
                            fovRectangleOnMouseOver2.RadiusY = 5;
                            fovRectangleOnMouseOver2.Width = coverage;
                            fovRectangleOnMouseOver2.Height = coverage;
                            fovRectangleOnMouseOver2.Stroke = FOVMouseOverColour;
                            fovRectangleOnMouseOver2.StrokeThickness = 2;
                            // A transparent brush rather than a null fill keeps the interior
                            // hit-testable, like the rest of the overlay.
                            fovRectangleOnMouseOver2.Fill = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
                            fovRectangleOnMouseOver2.Opacity = 1;

                            fovMouseOverCanvas.Children.Add(fovRectangleOnMouseOver2);
                        }

                        if (FOVShowDeleteButton)
                        {
                            // Create a new button
                            Button deleteButton = new Button();
                            // Buttons are a fifth of the coverage, so a 300 area gets 60 x 60
                            // buttons. Very small areas give buttons too small to click, and the
                            // 5-unit margins may then exceed the button itself.
                            deleteButton.Width = coverage / 5;
                            deleteButton.Height = coverage / 5;

                            deleteButton.HorizontalAlignment = HorizontalAlignment.Right;
                            deleteButton.VerticalAlignment = VerticalAlignment.Top;
                            deleteButton.Click += DeleteButton_Click;
                            deleteButton.Margin = new Thickness(0, 5, 5, 0);
                            deleteButton.Style = FOVMouseOverDeleteButtonStyle;
                            

                            // Add the Button
                            fovMouseOverCanvas.Children.Add(deleteButton);
                        }

                        if (FOVShowSettingsButton)
                        {
                            // Create a new button
                            Button settingsButton = new Button();
                            settingsButton.Width = coverage / 5;
                            settingsButton.Height = coverage / 5;

                            settingsButton.HorizontalAlignment = HorizontalAlignment.Right;
                            settingsButton.VerticalAlignment = VerticalAlignment.Bottom;
                            settingsButton.Click += SettingsButton_Click;
                            if (FOVShowSettingsToolTip)
                            {
                                settingsButton.Loaded += SettingsButton_Loaded;
                            }
                            settingsButton.Margin = new Thickness(0, 0, 5, 5);
                            settingsButton.Style = FOVMouseOverSettingsButtonStyle;

                            // Add the Button
                            fovMouseOverCanvas.Children.Add(settingsButton);
                        }

                        // Hidden keeps the overlay in layout. Showing it on hover then changes no
                        // sizes or positions, whereas Collapsed would trigger a re-layout.
                        fovMouseOverCanvas.Visibility = System.Windows.Visibility.Hidden;

                        // Add the canvas to the FOV
                        fovMouseOverCanvas.RenderTransform = scaleTransform;
                        fovGrid.Children.Add(fovMouseOverCanvas);
                    }

                    // Add the fov grid to the CanvasControl
                    FOVCanvas.Children.Add(fovGrid);

                    // Position the fov grid within the canvas control
                    CanvasControl.SetLeft(fovGrid, fov.XPosition - (fovGrid.Width / 2));
                    CanvasControl.SetTop(fovGrid, fov.YPosition - (fovGrid.Height / 2));
                    // Dragging and bounds checks are applied per grid through CanvasControl
                    // attached properties. Changing either flag redraws every grid so the new
                    // value takes effect.
                    CanvasControl.SetDraggable(fovGrid, FOVIsDraggable);
                    CanvasControl.SetCanDragOutOfBounds(fovGrid, FOVCanDragOutOfBounds);
                }
            }
        }

        /// <summary>
        /// Occurs when loaded
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void FOV_Loaded(object sender, RoutedEventArgs e)
        {
            // FOVShowSettingsToolTip has no change callback, so it is checked again at load time.
            // A value changed after Draw but before the grid loads is still honoured.
            if (FOVShowSettingsToolTip)
            {
                try
                {
                    // Get the grid
                    Grid fovGrid = (Grid)sender;

                    // Get the device
                    IFOV fov = (IFOV)fovGrid.DataContext;
                    // Any failure here, such as a DataContext that is not an IFOV, is swallowed,
                    // and the grid simply gets no tooltip.
                    ToolTipService.SetToolTip(fovGrid, string.Format("Device ID: {0}", fov.CommunicationsID));
                }
                catch
                {
                    // Do nothing
                }
            }
        }

        /// <summary>
        /// Occurs when loaded
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void SettingsButton_Loaded(object sender, RoutedEventArgs e)
        {
            if (FOVShowSettingsToolTip)
            {
                try
                {
                    // Get button
                    Button button = (Button)sender;

                    // Get the device
                    IFOV fov = (IFOV)button.DataContext;

                    ToolTipService.SetToolTip(button, string.Format("Configuration settings for device ID: {0}", fov.CommunicationsID));
                }
                catch
                {
                    // Do nothing
                }
            }
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the FOV control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void FOV_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragStarted only records the button state. Dragging itself is performed by
            // CanvasControl through the Draggable attached property.
            DragStarted = true;
        }

        /// <summary>
        /// Handles the MouseMove event of the FOV control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void FOV_MouseMove(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Handles the MouseLeftButtonUp event of the FOV control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void FOV_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DragStarted = false;
        }

        /// <summary>
        /// Return the points back to the app for it to save/use.
        /// </summary>
        /// <param name="fov">The fov.</param>
        /// <param name="points"></param>
        public void ReturnPointsToApp(IFOV fov, List<double> points)
        {
            // Remove the property changed eventhandler to prevent a feedback loop.
            RemovePropertyChangedHandler();

            // Get the points
            double left = points[0];
            double right = points[1];
            double top = points[2];
            double bottom = points[3];

            // Width = right - left, so to obtain middle, we must get the middle of the coords given
            double widthIndex = (left + right)/ 2;
            double heightIndex = (top + bottom)/ 2;

            // Output the new position to the fov
            fov.XPosition = (int)widthIndex;
            fov.YPosition = (int)heightIndex;

            // Add the property changed eventhandler back
            AddPropertyChangedHandler();
        }

        /// <summary>
        /// Handles the MouseEnter event of the FOV control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void FOV_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!FOVMouseOverIsVisible)
            {
                return;
            }
            
            // Find the top most FOV icon
            Grid grid = sender as UIElement as Grid;

            // Remove the Fov we just moused over
            FOVCanvas.Children.Remove(grid);

            // Each item is cast to Grid. This holds because Draw only ever adds Grid children to
            // FOVCanvas. Adding any other element type to the canvas would make this cast throw.
            foreach (Grid grdFov in FOVCanvas.Children)
            {
                foreach (FrameworkElement element in grdFov.Children)
                {
                    // If it's the mouse over canvas
                    if ((string)element.Tag == "MouseOver")
                    {
                        // SET the visibility to hidden
                        element.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
            }

            foreach (FrameworkElement element in grid.Children)
            {
                // If it's the mouse over canvas
                if ((string)element.Tag == "MouseOver")
                {
                    // SET the visibility to visible
                    element.Visibility = System.Windows.Visibility.Visible;
                }
            }

            // Add the fov back to the fovCanvas on top
            FOVCanvas.Children.Add(grid);
        }

        /// <summary>
        /// Handles the MouseLeave event of the FOV control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void FOV_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!FOVMouseOverIsVisible)
            {
                return;
            }
            Grid grid = sender as UIElement as Grid;

            foreach (FrameworkElement element in grid.Children)
            {
                // If it's the mouse over canvas
                if ((string)element.Tag == "MouseOver")
                {
                    // SET the visibility to hidden
                    element.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// SettingsButtonClick event
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Get the fov
            IFOV fov = (sender as Button).DataContext as IFOV;

            // The event is raised only when something has subscribed. With no subscribers,
            // clicking the button does nothing.
            if (SettingsDelegeteEvent != null)
            {
                SettingsDelegeteEvent(fov);
            }
        }

        /// <summary>
        /// Delete event
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Get the fov
            IFOV fov = (sender as Button).DataContext as IFOV;

            if (DeleteDelegeteEvent != null)
            {
                // Property handlers on every FOV are detached before the delete is announced. A
                // subscriber that changes FOVs during removal then causes no redraws in between.
                // Handlers come back only when CreateFOVs runs again, for example after a
                // collection change.
                RemovePropertyChangedHandler();

                DeleteDelegeteEvent(fov);
            }
        }

        /// <summary>
        /// Handles the CollectionChanged event of the FOVControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        void FOVControl_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove or reset rebuilds every sensor and re-wires every handler, rather
            // than patching the single item that changed.
            CreateFOVs(sender as IList<IFOV>);
        }

        // The collection the handlers were attached to, so they come off it even after the property changed.
        private IList<IFOV> Hooked;

        /// <summary>
        /// Adds the collection changed handler.
        /// </summary>
        private void AddCollectionChangedHandler()
        {
            Hooked = FOVS;
            // If it can be assigned to the INotifyCollectionChanged interface
            if (FOVS is System.Collections.Specialized.INotifyCollectionChanged)
            {
                // Assign the event handler to it
                (FOVS as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(FOVControl_CollectionChanged);
            }
        }

        /// <summary>
        /// Removes the collection changed handler.
        /// </summary>
        private void RemoveCollectionChangedHandler()
        {
            // If it can be assigned to the INotifyCollectionChanged interface
            if (Hooked is System.Collections.Specialized.INotifyCollectionChanged)
            {
                // Remove the event handler to it
                (Hooked as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(FOVControl_CollectionChanged);
            }
        }

        /// <summary>
        /// Adds the property changed handler.
        /// </summary>
        private void AddPropertyChangedHandler()
        {
            // If there are FOVs
            if (FOVS != null)
            {
                // For each one
                foreach (object fov in FOVS)
                {
                    // If it's a property changed item
                    if (fov is INotifyPropertyChanged)
                    {
                        (fov as INotifyPropertyChanged).PropertyChanged += new PropertyChangedEventHandler(FOVControl_PropertyChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the property changed handler.
        /// </summary>
        private void RemovePropertyChangedHandler()
        {
            // If there are FOVs
            if (Hooked != null)
            {
                // For each one
                foreach (object fov in Hooked)
                {
                    // If it's a property changed item
                    if (fov is INotifyPropertyChanged)
                    {
                        (fov as INotifyPropertyChanged).PropertyChanged -= new PropertyChangedEventHandler(FOVControl_PropertyChanged);
                    }
                }
            }
        }
    }
}
