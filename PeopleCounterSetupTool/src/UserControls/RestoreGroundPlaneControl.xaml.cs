/*
 * Shows a ground plane of restore units in two item lists, one for configured and one for
 * unconfigured units, and lets the user pan the plane by dragging its background. Assigning
 * ViewModel binds both lists and sets the DataContext. Clicks on a unit are passed up through
 * RestoreUnitClicked with the unit's view model. Panning works through one shared
 * TranslateTransform: mouse down records the start offset, mouse move updates it, and mouse up
 * ends the drag.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PeopleCounterSetupTool.ViewModels.Restore;

namespace PeopleCounterSetupTool.UserControls
{
    public partial class RestoreGroundPlaneControl : UserControl
    {
        internal delegate void RestoreUnitClickedHandler(RestoreGroundPlaneControl control, RestoreUnitViewModel unit);

        /// <summary>
        /// Raised only when there is a subscriber. It carries this control so a listener can read
        /// the plane type from its ViewModel.
        /// </summary>
        internal event RestoreUnitClickedHandler RestoreUnitClicked;

        private bool m_dragStarted;
        private RestoreGroundPlaneViewModel viewmodel;
        private Point m_startDragPoint = new Point();
        private Point m_startPos = new Point();
        private TransformGroup transforms = new TransformGroup();
        private TranslateTransform translate = new TranslateTransform();

        internal RestoreGroundPlaneViewModel ViewModel
        {
            get
            {
                return viewmodel;
            }
            set
            {
                viewmodel = value;
                // A null value leaves both lists bound to their earlier collections but still
                // clears the DataContext.
                if (viewmodel != null)
                {
                    SetupConfiguredUnits(value.ConfiguredUnits);
                    SetupUnConfiguredUnits(value.UnconfiguredUnits);
                }
                DataContext = value;
            }
        }

        public RestoreGroundPlaneControl()
        {
            InitializeComponent();
            transforms.Children.Add(translate);
            restoreGroundPlane.RenderTransform = transforms;
        }

        private void SetupConfiguredUnits(ObservableCollection<RestoreUnitViewModel> units)
        {
            RestoreConfiguredUnits.ItemsSource = units;
        }

        private void SetupUnConfiguredUnits(ObservableCollection<RestoreUnitViewModel> units)
        {
            RestoreUnConfiguredUnits.ItemsSource = units;
            // An empty collection hides the whole unconfigured section rather than showing an
            // empty list.
            if (units.Count == 0)
            {
                UnconfiguredUnitsSection.Visibility = Visibility.Collapsed;
                return;
            }
            UnconfiguredUnitsSection.Visibility = Visibility.Visible;
        }

        private void RestoreUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (RestoreUnitClicked != null)
            {
                RestoreUnit restoreUnit = sender as RestoreUnit;
                RestoreUnitClicked(this, restoreUnit.DataContext as RestoreUnitViewModel);
            }
        }

        private void ZoomAndPanContainer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string name = (e.OriginalSource as FrameworkElement).Name;
            // Only a press on the container itself starts a drag. Presses on units or other
            // children have a different original source name and fall through.
            if (name == "ZoomAndPanContainer")
            {
                m_startDragPoint = e.GetPosition(null);
                m_dragStarted = true;
                m_startPos.X = 0d;
                m_startPos.Y = 0d;
                // Passing the origin through the translation yields the current pan offset, so a
                // new drag continues from where the last one stopped.
                m_startPos = translate.Transform(m_startPos);
                // Capturing the mouse keeps move and up events arriving even if the pointer leaves
                // the container.
                ZoomAndPanContainer.CaptureMouse();
                e.Handled = true;
            }
        }

        private void ZoomAndPanContainer_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_dragStarted)
            {
                Point position = e.GetPosition(null);
                // The new offset is the start offset plus pointer travel. For example, start
                // offset (10, 5), pressed at (100, 100) and now at (130, 90) gives (40, -5).
                translate.X = m_startPos.X + (position.X - m_startDragPoint.X);
                translate.Y = m_startPos.Y + (position.Y - m_startDragPoint.Y);
                MoveableParent.RenderTransform = transforms;
            }
        }

        private void ZoomAndPanContainer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_dragStarted = false;
            ZoomAndPanContainer.ReleaseMouseCapture();
            e.Handled = true;
        }

        private void OnSizeChange(object sender, SizeChangedEventArgs e)
        {
            // Resizes ClipRect to the container's new width and height.
            ClipRect.Rect = new Rect(0d, 0d, e.NewSize.Width, e.NewSize.Height);
        }
    }
}
