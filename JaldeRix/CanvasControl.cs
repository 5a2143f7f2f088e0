using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace JaldeRix
{
    public class CanvasControl : System.Windows.Controls.Panel
    {
        public static readonly DependencyProperty BottomProperty;

        public static readonly DependencyProperty LeftProperty;

        public static readonly DependencyProperty RightProperty;

        public static readonly DependencyProperty TopProperty;

        XNamespace MyNamespace = "http://vendor.example/Toolkit.xsd";

        /// <summary>
        /// Getter and setter methods
        /// </summary>
        private double OriginalHorizontalOffset { get; set; }
        private double OriginalVerticalOffset { get; set; }
        private bool ModifyLeftOffset;
        private IList<CanvasElement> CanvasElements { get; set; }
        private System.Windows.Point StartDragPoint { get; set; }
        private bool ModifyTopOffset;
        private bool DragStarted { get; set; }

        #region - UIElement -
        private FrameworkElement ElementToDrag { get; set; }
        #region Draggable
        public static readonly DependencyProperty DraggableProperty =
            DependencyProperty.RegisterAttached("Draggable", typeof(bool), typeof(CanvasControl), new PropertyMetadata(false));
        public static bool GetDraggable(UIElement UIElement)
        {
            if (UIElement == null)
            { return false; }

            return (bool)UIElement.GetValue(CanvasControl.DraggableProperty);
        }

        public static void SetDraggable(UIElement UIElement, bool value)
        {
            if (UIElement != null)
            {
                UIElement.SetValue(CanvasControl.DraggableProperty, value);
            }
        }
        #endregion Draggable

        #region Can Drag Out Of Bounds
        public static readonly DependencyProperty CanDragOutOfBoundsProperty =
            DependencyProperty.RegisterAttached("CanDragOutOfBounds", typeof(bool), typeof(CanvasControl), new PropertyMetadata(false));
        public static bool GetCanDragOutOfBounds(UIElement UIElement)
        {
            if (UIElement == null)
            { return false; }

            return (bool)UIElement.GetValue(CanvasControl.CanDragOutOfBoundsProperty);
        }

        public static void SetCanDragOutOfBounds(UIElement UIElement, bool value)
        {
            if (UIElement != null)
            {
                UIElement.SetValue(CanvasControl.CanDragOutOfBoundsProperty, value);
            }
        }
        #endregion CanDragOutOfBounds

        #region HasDraggableArea
        public static readonly DependencyProperty HasDraggableAreaProperty =
            DependencyProperty.RegisterAttached("HasDraggableArea", typeof(bool), typeof(CanvasControl), new PropertyMetadata(false));
        public static bool GetHasDraggableArea(UIElement UIElement)
        {
            if (UIElement == null)
            { return false; }

            return (bool)UIElement.GetValue(CanvasControl.HasDraggableAreaProperty);
        }

        public static void SetHasDraggableArea(UIElement UIElement, bool value)
        {
            if (UIElement != null)
            {
                UIElement.SetValue(CanvasControl.HasDraggableAreaProperty, value);
            }
        }
        #endregion HasDraggableArea

        #endregion
        ///////////////////////////////////////////////////////////////////////////////////

        public bool OriginIsCentered
        {
            get { return (bool)this.GetValue(OriginIsCenteredProperty); }
            set { this.SetValue(OriginIsCenteredProperty, value); }
        }

        public static readonly DependencyProperty OriginIsCenteredProperty =
            DependencyProperty.Register("OriginIsCentered", typeof(bool), typeof(CanvasControl), new PropertyMetadata(true));

        protected Point m_middle;

        /// <summary>
        /// Accepts any double but the infinities; NaN must stay valid because it is the "not set"
        /// value for every edge property.
        /// </summary>
        internal static bool IsDoubleFiniteOrNaN(object o)
        {
            double d = (double)o;
            return !double.IsInfinity(d);
        }

        #region - Position -

        [AttachedPropertyBrowsableForChildren]
        [System.ComponentModel.TypeConverter(typeof(LengthConverter))]
        public static double GetBottom(UIElement element)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException("element");
            }
            return (double)element.GetValue(BottomProperty);
        }

        protected override Geometry GetLayoutClip(System.Windows.Size layoutSlotSize)
        {
            if (this.ClipToBounds)
            {
                return new RectangleGeometry(new Rect(this.RenderSize));
            }
            return null;
        }

        [System.ComponentModel.TypeConverter(typeof(LengthConverter)), AttachedPropertyBrowsableForChildren]
        public static double GetLeft(UIElement element)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException("element");
            }
            return (double)element.GetValue(LeftProperty);
        }

        [System.ComponentModel.TypeConverter(typeof(LengthConverter)), AttachedPropertyBrowsableForChildren]
        public static double GetRight(UIElement element)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException("element");
            }
            return (double)element.GetValue(RightProperty);
        }

        [System.ComponentModel.TypeConverter(typeof(LengthConverter)), AttachedPropertyBrowsableForChildren]
        public static double GetTop(UIElement element)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException("element");
            }
            return (double)element.GetValue(TopProperty);
        }

        private static void OnPositioningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement uie = d as UIElement;
            if (uie == null)
            {
                return;
            }
            CanvasControl panel = System.Windows.Media.VisualTreeHelper.GetParent(uie) as CanvasControl;
            if (panel == null)
            {
                return;
            }
            // Only a CanvasControl that is the direct visual parent is re-arranged; setting an
            // edge on an element elsewhere has no layout effect here.
            panel.InvalidateArrange();
        }

        public static void SetBottom(UIElement element, double length)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(BottomProperty, length);
        }

        public static void SetLeft(UIElement element, double length)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(LeftProperty, length);
        }

        public static void SetRight(UIElement element, double length)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(RightProperty, length);
        }

        public static void SetTop(UIElement element, double length)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(TopProperty, length);
        }
        #endregion

        #region - Slave -

        static CanvasControl()
        {
            // All four edges default to NaN, meaning unset, and any change re-arranges the parent
            // panel.
            BottomProperty = DependencyProperty.RegisterAttached("Bottom", typeof(double), typeof(CanvasControl), new
                FrameworkPropertyMetadata(double.NaN, new PropertyChangedCallback(CanvasControl.OnPositioningChanged)), new ValidateValueCallback(CanvasControl.IsDoubleFiniteOrNaN));
            LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(CanvasControl), new FrameworkPropertyMetadata(double.NaN, new PropertyChangedCallback(CanvasControl.OnPositioningChanged)), new ValidateValueCallback(CanvasControl.IsDoubleFiniteOrNaN));
            RightProperty = DependencyProperty.RegisterAttached("Right", typeof(double), typeof(CanvasControl), new FrameworkPropertyMetadata(double.NaN, new PropertyChangedCallback(CanvasControl.OnPositioningChanged)), new ValidateValueCallback(CanvasControl.IsDoubleFiniteOrNaN));
            TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(CanvasControl), new FrameworkPropertyMetadata(double.NaN, new PropertyChangedCallback(CanvasControl.OnPositioningChanged)), new ValidateValueCallback(CanvasControl.IsDoubleFiniteOrNaN));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CanvasControl), new FrameworkPropertyMetadata(typeof(CanvasControl)));
        }

        protected override System.Windows.Size ArrangeOverride(System.Windows.Size arrangeSize)
        {
            // m_middle is the origin every child offset is added to; with origin centred on a
            // 400x300 panel it is (200,150), otherwise (0,0).
            m_middle = new Point(OriginIsCentered ? arrangeSize.Width / 2 : 0, OriginIsCentered ? arrangeSize.Height / 2 : 0);
            foreach (UIElement child in InternalChildren)
            {
                if (child != null)
                {
                    double offsetX = 0;
                    double offsetY = 0;

                    // Left wins over Right when both are set; a child with neither set lands at
                    // the origin.
                    double left = GetLeft(child);
                    if (!Double.IsNaN(left))
                    {
                        offsetX = left;
                    }
                    else
                    {
                        double right = GetRight(child);
                        if (!Double.IsNaN(right))
                        {
                            if (OriginIsCentered)
                            {
                                // With a centred origin the right edge sits at m_middle.X, so
                                // Right is counted back from there; adding m_middle.X again at
                                // Arrange places the child m_middle.X - width - right to the right
                                // of the centre.
                                offsetX = (m_middle.X - child.DesiredSize.Width) - right;
                            }
                            else
                            {
                                offsetX = arrangeSize.Width - child.DesiredSize.Width - right;
                            }
                        }
                    }

                    double top = GetTop(child);
                    if (!Double.IsNaN(top))
                    {
                        offsetY = top;
                    }
                    else
                    {
                        double bottom = GetBottom(child);
                        if (!Double.IsNaN(bottom))
                        {
                            if (OriginIsCentered)
                            {
                                offsetY = (m_middle.Y - child.DesiredSize.Height) - bottom;
                            }
                            else
                            {
                                offsetY = arrangeSize.Height - child.DesiredSize.Height - bottom;
                            }
                        }
                    }
                    // Offsets are relative to m_middle, so Left = -200 on a 400-wide centred panel
                    // places the child at the panel's left edge.
                    child.Arrange(new Rect(new System.Windows.Point(m_middle.X + offsetX, m_middle.Y + offsetY), child.DesiredSize));
                }
            }
            return (arrangeSize);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Runs after the base handler so ActualWidth and ActualHeight already hold the new
            // size when elements are pulled back inside.
            AppSizeChanged();
        }

        protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
        {
            // Children are measured with unbounded space so DesiredSize is their natural size; the
            // panel itself asks for no space and relies on the size its parent gives it.
            System.Windows.Size constraint2 = new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity);
            foreach (UIElement child in InternalChildren)
            {
                if (child != null)
                {
                    child.Measure(constraint2);
                }
            }
            return (new System.Windows.Size());
        }

        private void AppSizeChanged()
        {
            // A zero-size panel would clamp every element to the origin, so nothing is moved until
            // the panel has real size.
            if (this.ActualHeight == 0 || this.ActualWidth == 0)
            { return; }
            if (Children.Count > 0)
            {
                // This basically does the OnMouseLeftButtonDown element to drag processs when the app is resized
                foreach (FrameworkElement control in Children)
                {
                    // If it is not visible then we do not want it
                    if (control.Visibility == Visibility.Visible)
                    {
                        // ElementToDrag is borrowed here because CalculateDragElementBounds and
                        // Points read it; it is cleared after the loop so a later mouse move does
                        // not treat the last element as being dragged.
                        ElementToDrag = control as FrameworkElement;
                        // We should only be able to drag the individaul controls and elements so we do not want the whole canvas or grid moving etc
                        if (control != null && GetDraggable(control) && GetCanDragOutOfBounds(control) == false)
                        {
                            // These are in seperate methods in the mouse left button down event so should also be in this event
                            var leftOffset = GetLeft(control);
                            var rightOffset = GetRight(control);
                            var topOffset = GetTop(control);
                            var bottomOffset = GetBottom(control);
                            OriginalHorizontalOffset = ResolveOffset(leftOffset, rightOffset, out ModifyLeftOffset);
                            OriginalVerticalOffset = ResolveOffset(topOffset, bottomOffset, out ModifyTopOffset);
                            // Get the offsets
                            var offsetX = OriginalHorizontalOffset;
                            var offsetY = OriginalVerticalOffset;
                            Rect bounds = CalculateDragElementBounds(OriginalHorizontalOffset, OriginalVerticalOffset);

                            // Init the left top offset from here
                            double left = !OriginIsCentered ? 0 : -(this.ActualWidth / 2);
                            double top = !OriginIsCentered ? 0 : -(this.ActualHeight / 2);

                            // Init the right bottom offset from here
                            double right = !OriginIsCentered ? this.ActualWidth : (this.ActualWidth / 2);
                            double bottom = !OriginIsCentered ? this.ActualHeight : (this.ActualHeight / 2);

                            // Check if its going off the screen
                            bool leftOutOfBounds = bounds.Left < left;
                            bool rightOutOfBounds = bounds.Right > right;
                            bool topOutOfBounds = bounds.Top < top;
                            bool bottomOutOfBounds = bounds.Bottom > bottom;

                            // Adjust the offsets accordingly - right and left - stops it going off the screen
                            if (leftOutOfBounds)
                            {
                                // An element wider than the panel cannot fit, so it is pinned to
                                // the left edge instead.
                                if (this.ActualWidth < control.ActualWidth)
                                {
                                    offsetX = left;
                                }
                                else
                                {
                                    // For a Right-anchored element the offset is a distance from
                                    // the right edge, so clamping it needs a different value than
                                    // for a Left-anchored one.
                                    offsetX = ModifyLeftOffset ? left : (left - bounds.Width);
                                    // sometimes on centred origins it leaves the lefthandside off screen
                                    if (offsetX < 0 && !ModifyLeftOffset)
                                    {
                                        if (!OriginIsCentered)
                                        { offsetX = (right - bounds.Width); }
                                        else { offsetX = (this.ActualWidth - bounds.Width); }
                                    }
                                }
                            }
                            else if (rightOutOfBounds)
                            {
                                if (this.ActualWidth < control.ActualWidth)
                                {
                                    offsetX = right;
                                }
                                else
                                {
                                    offsetX = ModifyLeftOffset ? (right - bounds.Width) : right;
                                    // if it is equal - 0 it is aligned perfectly
                                    if (offsetX == right)
                                    { offsetX = 0; }
                                }
                            }

                            // Top and bottom - stops it going off the screen
                            if (topOutOfBounds)
                            {
                                if (this.ActualHeight < control.ActualHeight)
                                {
                                    offsetY = top;
                                }
                                else
                                {
                                    offsetY = ModifyTopOffset ? top : (top - bounds.Height);
                                    if (offsetY < 0 && !ModifyTopOffset)
                                    {
                                        if (!OriginIsCentered)
                                        { offsetY = (bottom - bounds.Height); }
                                        else { offsetY = (this.ActualHeight - bounds.Height); }
                                    }
                                }
                            }
                            else if (bottomOutOfBounds)
                            {
                                if (this.ActualHeight < control.ActualHeight)
                                {
                                    offsetY = bottom;
                                }
                                else
                                {
                                    offsetY = ModifyTopOffset ? (bottom - bounds.Height) : bottom;
                                    // if it is equal - 0 it is aligned perfectly
                                    if (offsetY == bottom)
                                    { offsetY = 0; }
                                }
                            }

                            // Adjust the distance between the control and the sides - relative to the canvas I believe
                            if (ModifyLeftOffset)
                            {
                                SetLeft(control, offsetX);
                                SetRight(control, Double.NaN);
                            }
                            else
                            {
                                SetRight(control, offsetX);
                                SetLeft(control, Double.NaN);
                            }
                            if (ModifyTopOffset)
                            {
                                SetTop(control, offsetY);
                                SetBottom(control, Double.NaN);
                            }
                            else
                            {
                                SetBottom(control, offsetY);
                                SetTop(control, Double.NaN);
                            }
                            // Reports the corner coordinates of the adjusted element to its owner
                            // after every clamp.
                            Points();
                        }
                    }
                }
                ElementToDrag = null;
            }
        }

        #endregion

        #region - Drag -

        /// <summary>
        /// Event raised when the left mouse button is pressed down on the image.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Cache the starting drag point.
            DragStarted = true;
            // And the mouse position
            StartDragPoint = e.GetPosition(this);

            // Get the source depObj that sent this event
            ElementToDrag = FindElementToDrag(e.Source as DependencyObject);

            // if the control can be dragged we want to carry out the relevant actions
            if (!GetDraggable(ElementToDrag))
            { return; }

            // If the user has set the draggable property but not set a draggable area we should allow drags anywhere
            if (ElementToDrag != null && !GetHasDraggableArea(ElementToDrag))
            {
                // Get the control position - ie the top left / bottom right offsets
                double leftOffset = GetLeft(ElementToDrag);
                double rightOffset = GetRight(ElementToDrag);
                double topOffset = GetTop(ElementToDrag);
                double bottomOffset = GetBottom(ElementToDrag);
                // The drag remembers which edge anchors the element; OnMouseMove moves that same
                // edge so the element keeps its anchor for the whole drag.
                OriginalHorizontalOffset = ResolveOffset(leftOffset, rightOffset, out ModifyLeftOffset);
                OriginalVerticalOffset = ResolveOffset(topOffset, bottomOffset, out ModifyTopOffset);

                // Capture the mouse and handle the event
                (e.OriginalSource as FrameworkElement).CaptureMouse();
                e.Handled = true;
                return;
            }

            // else this must mean the user had a draggable area set so the element can still be dragged
            // Get the parent of the element that we are dragging - should be the draggable area
            var parent = System.Windows.Media.VisualTreeHelper.GetParent((e.OriginalSource as FrameworkElement));

            // cast the parent to a draggable area
            // This obvisously means that the control being dragged (myROI<Control> for example) is now a child of the DraggableArea (the title bar for example)
            if (parent != null && parent is DraggableArea)
            {
                // This is used in the OnMouseMove event
                // Get the offsets of where the element to drag is from the sides of the canvas - relative to the canvas?
                double leftOffset = GetLeft(ElementToDrag);
                double rightOffset = GetRight(ElementToDrag);
                double topOffset = GetTop(ElementToDrag);
                double bottomOffset = GetBottom(ElementToDrag);
                OriginalHorizontalOffset = ResolveOffset(leftOffset, rightOffset, out ModifyLeftOffset);
                OriginalVerticalOffset = ResolveOffset(topOffset, bottomOffset, out ModifyTopOffset);

                // Capture the mouse button - keep the control being dragged below the cursor
                (e.OriginalSource as FrameworkElement).CaptureMouse();

                // Set to handled - dont do anything else with this event - ie ALL EVENTS HAVE BEEN PROCESSED
                e.Handled = true;
                return;
            }

            // if it has a draggable area and the cursor source is NOT the titlebar then we dont want to drag
            ElementToDrag = null;
        }

        /// <summary>
        /// Event raised when the mouse cursor is moved.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Only do anything if we are dragging the element ie we clicked the mouse button and are moving cursor
            // If the control doesnt have the draggable == true property then return
            if (ElementToDrag == null || !DragStarted || !GetDraggable(ElementToDrag))
            { return; }

            // If the mouse cursor is being moved on the canvas and we have already clicked the mouse button - event handled - everything processed
            e.Handled = true;

            // The new mouse position
            System.Windows.Point newDragPoint = e.GetPosition(this);

            // calculate the new horizontal/vertical offset based on the new position - 
            // the direction we are moving in and how fast we are moving are taken into consideration
            double newHorizontalOffset = 0;
            double newVerticalOffset = 0;

            if (ModifyLeftOffset)
            {
                // The new offset is always computed from the offset and mouse point at button
                // down, not from the last move, so rounding does not build up.
                newHorizontalOffset = OriginalHorizontalOffset + (newDragPoint.X - StartDragPoint.X);
            }
            else
            {
                // A Right or Bottom offset grows toward the left or up, so the mouse delta is
                // subtracted: moving 30 right with Right = 100 gives Right = 70.
                newHorizontalOffset = OriginalHorizontalOffset - (newDragPoint.X - StartDragPoint.X);
            }

            if (ModifyTopOffset)
            {
                newVerticalOffset = OriginalVerticalOffset + (newDragPoint.Y - StartDragPoint.Y);
            }
            else
            {
                newVerticalOffset = OriginalVerticalOffset - (newDragPoint.Y - StartDragPoint.Y);
            }

            // Do we want to restrict where the user is dragging the control around inside the canvas
            if (GetCanDragOutOfBounds(ElementToDrag) == false)
            {
                // Just a rect in the middle of the screen as in the cases of the line its possible to drag it outside the canvas
                Rect bounds = CalculateDragElementBounds(newHorizontalOffset, newVerticalOffset);

                // Init the left top offset from here
                double left = !OriginIsCentered ? 0 : -(this.ActualWidth / 2);
                double top = !OriginIsCentered ? 0 : -(this.ActualHeight / 2);

                // Init the right bottom offset from here
                double right = !OriginIsCentered ? this.ActualWidth : (this.ActualWidth / 2);
                double bottom = !OriginIsCentered ? this.ActualHeight : (this.ActualHeight / 2);

                // Create bool methods to check if sides are out of screen bounds etc
                bool leftOutOfBounds = bounds.Left < left;
                bool rightOutOfBounds = bounds.Right > right;
                bool topOutOfBounds = bounds.Top < top;
                bool bottomOutOfBounds = bounds.Bottom > bottom;

                // Adjust our new offset accordingly
                if (leftOutOfBounds)
                {
                    if (this.ActualWidth < ElementToDrag.ActualWidth)
                    {
                        newHorizontalOffset = left;
                    }
                    else
                    {
                        newHorizontalOffset = ModifyLeftOffset ? left : (left - bounds.Width);
                        // sometimes on centred origins it leaves the lefthandside off screen
                        if (newHorizontalOffset < 0 && !ModifyLeftOffset)
                        {
                            if (!OriginIsCentered)
                            { newHorizontalOffset = (right - bounds.Width); }
                            else { newHorizontalOffset = (this.ActualWidth - bounds.Width); }
                        }
                    }
                }
                else if (rightOutOfBounds)
                {
                    if (this.ActualWidth < ElementToDrag.ActualWidth)
                    {
                        newHorizontalOffset = right;
                    }
                    else
                    {
                        // Right-anchored: the clamped offset becomes 0, flush with the right edge;
                        // Left-anchored: right - width, so a 100-wide element on a centred
                        // 400-wide panel gets Left = 100.
                        newHorizontalOffset = ModifyLeftOffset ? (right - bounds.Width) : right;
                        // if it is equal - 0 it is aligned perfectly
                        if (newHorizontalOffset == right)
                        { newHorizontalOffset = 0; }
                    }

                }

                if (topOutOfBounds)
                {
                    if (this.ActualHeight < ElementToDrag.ActualHeight)
                    {
                        newVerticalOffset = top;
                    }
                    else
                    {
                        newVerticalOffset = ModifyTopOffset ? top : (top - bounds.Height);
                        if (newVerticalOffset < 0 && !ModifyTopOffset)
                        {
                            if (!OriginIsCentered)
                            { newVerticalOffset = (bottom - bounds.Height); }
                            else { newVerticalOffset = (this.ActualHeight - bounds.Height); }
                        }
                    }
                }
                else if (bottomOutOfBounds)
                {
                    if (this.ActualHeight < ElementToDrag.ActualHeight)
                    {
                        newVerticalOffset = bottom;
                    }
                    else
                    {
                        newVerticalOffset = ModifyTopOffset ? (bottom - bounds.Height) : bottom;
                        // if it is equal - 0 it is aligned perfectly
                        if (newVerticalOffset == bottom)
                        { newVerticalOffset = 0; }
                    }
                }
            }
            // THIS IS WHERE IT ACTUALLY MOVES SOMETHING
            // I BELIEVE THIS IS CALCULATING THE DISTANCE AWAY FROM THE LEFTHAND / RIGHTHAND SIDE AND THEN MOVING IT IN THE DIRECTION SPECIFIED
            // ++ AND SETTING THOSE VALUES TO OTHER INVALID/NAN DIRECTION VALUES IS WHY WHEN A CONTROL GETS MOVED TO THE LEFT HANDSIDE 
            // IT BECOMES ANCHORED TO THE LEFT HAND SIDE, EVEN IF IT IS POSSIBLE TO MOVE IT ANYWHERE ELSE ON THE CANVAS
            if (ModifyLeftOffset)
            {
                SetLeft(ElementToDrag, newHorizontalOffset);
                SetRight(ElementToDrag, Double.NaN);
            }
            else
            {
                SetRight(ElementToDrag, newHorizontalOffset);
                SetLeft(ElementToDrag, Double.NaN);
            }
            if (ModifyTopOffset)
            {
                SetTop(ElementToDrag, newVerticalOffset);
                SetBottom(ElementToDrag, Double.NaN);
            }
            else
            {
                SetBottom(ElementToDrag, newVerticalOffset);
                SetTop(ElementToDrag, Double.NaN);
            }
        }

        /// <summary>
        /// Event raised when the left mouse button is released.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            // make sure we actually have a control/element being dragged
            if (ElementToDrag != null)
            {
                // The owner is told the final corner coordinates only when a drag actually had an
                // element.
                Points();
            }

            // Release the mouse capture
            if (e.OriginalSource != null)
                (e.OriginalSource as FrameworkElement).ReleaseMouseCapture();
            // Relealse the mouse - clean up
            DragStarted = false;
            ElementToDrag = null;
        }

        #endregion

        #region - Extras -

        /// <summary>
        /// Picks the first side when it is set, else the second, else 0 with the first side chosen;
        /// useSide1 tells the caller which edge the value belongs to.
        /// </summary>
        private static double ResolveOffset(double side1, double side2, out bool useSide1)
        {
            // Default to using side1 value
            useSide1 = true;
            double result;
            // If the first side has an invalid offset - not set - then we want to use the other sides offset
            if (Double.IsNaN(side1))
            {
                // if its also invalid then we want to default to 0
                if (Double.IsNaN(side2))
                {
                    result = 0;
                }
                else
                {
                    // otherwise use side2 - the offset has been calculated and is not nan
                    result = side2;
                    useSide1 = false;
                }
            }
            else
            {
                // use side1 - the offset of the control hasnt returned nan so we should be able to use it
                result = side1;
            }
            return result;
        }

        /// <summary>
        /// Walks up from the hit element until it reaches a direct child of this panel; that child
        /// is the one that moves.
        /// </summary>
        private FrameworkElement FindElementToDrag(DependencyObject depObj)
        {
            // Search up the visual tree to find the first parent thats draggable
            while (depObj != null)
            {
                var element = depObj as FrameworkElement;

                // First make sure we are not at the top of the visual tree - as in not hit the Canvas which is the top
                if (element != null && Children.Contains(element))
                {
                    break;
                }

                // Otherwise we need to check if the control is a groundplane which cant be dragged
                if (System.Windows.Media.VisualTreeHelper.GetChildrenCount(depObj) > 0)
                {
                    var childElement = System.Windows.Media.VisualTreeHelper.GetChild(depObj, 0) as DependencyObject;
                    // A GroundplaneControl found as the first visual child stops the search and is
                    // returned in place of a panel child.
                    if (childElement is GroundplaneControl)
                    {
                        depObj = childElement;
                        break;
                    }
                }

                // If cant go any further - return the DeviceApp Canvas
                if (depObj is Visual || depObj is System.Windows.Media.Media3D.Visual3D)
                {
                    depObj = System.Windows.Media.VisualTreeHelper.GetParent(depObj);
                }
                else
                {
                    depObj = LogicalTreeHelper.GetParent(depObj);
                }
            }

            // Return the parent of the visual tree - the canvas of the app
            return depObj as FrameworkElement;
        }

        // This is the rect in the middle of the app
        private System.Windows.Rect CalculateDragElementBounds(double newHorizOffset, double newVertOffset)
        {
            // Bounds always describe ElementToDrag, so it must be set before this is called.
            if (ElementToDrag == null)
            {
                throw new InvalidOperationException("ElementBeingDragged is null.");
            }

            // We need to know the size of the control being dragged before we can easily calulcate how close it is to the canvas edges
            Size size = ElementToDrag.RenderSize;

            double x = -1;
            double y = -1;

            // Calulcate the x position to see whether it is close to the edge of the canvas
            if (ModifyLeftOffset)
            {
                x = newHorizOffset;
            }
            else
            {
                // When anchored by Right, the bounds x is measured back from the right edge: with
                // origin centred and width 400, Right 50, element width 100, x = 200 - 50 - 100 =
                // 50.
                x = ((!OriginIsCentered) ? this.ActualWidth : (this.ActualWidth / 2)) - newHorizOffset - size.Width;
            }
            // Calulcate the y position to see whether it is close to the edge of the canvas
            if (ModifyTopOffset)
            {
                y = newVertOffset;
            }
            else
            {
                // Same as the horizontal case: with origin at the corner and height 300, Bottom
                // 20, element height 60, y = 300 - 20 - 60 = 220.
                y = ((!OriginIsCentered) ? this.ActualHeight : (this.ActualHeight / 2)) - newVertOffset - size.Height;
            }

            System.Windows.Point location = new System.Windows.Point(x, y);
            // Return a rectangle with the x/y coordinates and size of the control
            return new Rect(location, size);
        }

        public XElement SaveCanvasState()
        {
            CanvasElements = new List<CanvasElement>();
            CanvasElements = GetCurrentCanvasState();
            if (CanvasElements != null)
            {
                // Only a named panel saves its state.
                if (this.Name != null && this.Name != "")
                {
                    // Only the root element is in MyNamespace; the Element children have no
                    // namespace, which GetFileCanvasState relies on by looking up "Element"
                    // without one.
                    XElement CanvasState = new XElement(MyNamespace + "Controls",
                            new XAttribute("Canvas", this.Name),
                            CanvasElements.Select(
                                element =>
                                new XElement("Element",
                                        new XAttribute("Name", element.Name),
                                        new XAttribute("Height", element.Height),
                                        new XAttribute("Width", element.Width),
                                        new XAttribute("Top", element.Top),
                                        new XAttribute("Bottom", element.Bottom),
                                        new XAttribute("Right", element.Right),
                                        new XAttribute("Left", element.Left))));
                    return CanvasState;
                }
            }
            return null;
        }

        public IList<CanvasElement> GetFileCanvasState(XElement xe)
        {
            CanvasElements = new List<CanvasElement>();
            try
            {
                var CanvasState = xe;
                if (CanvasState != null)
                {
                    // Take into account multiple elements
                    var elements = CanvasState.Descendants("Element");
                    foreach (XElement element in elements)
                    {
                        CanvasElements.Add(new CanvasElement
                        {
                            Name = (string)element.Attribute("Name"),
                            Height = (double)element.Attribute("Height"),
                            Width = (double)element.Attribute("Width"),
                            Top = (double)element.Attribute("Top"),
                            Bottom = (double)element.Attribute("Bottom"),
                            Right = (double)element.Attribute("Right"),
                            Left = (double)element.Attribute("Left")
                        });
                    }
                }
                return CanvasElements;
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Sizes are ActualHeight and ActualWidth, the rendered sizes, not the Width and Height the
        /// element asked for.
        /// </summary>
        public IList<CanvasElement> GetCurrentCanvasState()
        {
            CanvasElements = new List<CanvasElement>();
            foreach (FrameworkElement element in Children)
            {
                var leftOffset = GetLeft(element);
                var rightOffset = GetRight(element);
                var topOffset = GetTop(element);
                var bottomOffset = GetBottom(element);
                CanvasElements.Add(new CanvasElement
                {
                    Name = element.Name,
                    Height = element.ActualHeight,
                    Width = element.ActualWidth,
                    Top = topOffset,
                    Bottom = bottomOffset,
                    Right = rightOffset,
                    Left = leftOffset
                });
            }
            return CanvasElements;
        }

        /// <summary>
        /// Elements are matched by Name; children missing from the file keep their state, and file
        /// entries with no matching child are ignored.
        /// </summary>
        public void SetCanvasState(IList<CanvasElement> FileState)
        {
            if (FileState != null)
            {
                CanvasElements = GetCurrentCanvasState();
                foreach (CanvasElement element in CanvasElements)
                {
                    foreach (CanvasElement fileElement in FileState)
                    {
                        if (element.Name == fileElement.Name)
                        {
                            // Position and size are applied separately, so a file that only
                            // changes one leaves the other untouched.
                            if (element.Left != fileElement.Left ||
                                element.Top != fileElement.Top ||
                                element.Bottom != fileElement.Bottom ||
                                element.Right != fileElement.Right)
                            {
                                MoveElement(element, fileElement);
                            }
                            if (element.Height != fileElement.Height ||
                                element.Width != fileElement.Width)
                            {
                                ResizeElement(element, fileElement);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Edges are taken from the file with the same Left-before-Right and Top-before-Bottom rule
        /// as the drag code, and the unused edge is cleared to NaN.
        /// </summary>
        private void MoveElement(CanvasElement element, CanvasElement fileElement)
        {
            foreach (FrameworkElement control in Children)
            {
                if (control.Name == element.Name)
                {
                    // Get the original offsets
                    OriginalHorizontalOffset = ResolveOffset(fileElement.Left, fileElement.Right, out ModifyLeftOffset);
                    OriginalVerticalOffset = ResolveOffset(fileElement.Top, fileElement.Bottom, out ModifyTopOffset);

                    // Adjust the distance between the control and the sides - relative to the canvas I believe
                    if (ModifyLeftOffset)
                    {
                        SetLeft(control, fileElement.Left);
                        SetRight(control, Double.NaN);
                    }
                    else
                    {
                        SetRight(control, fileElement.Right);
                        SetLeft(control, Double.NaN);
                    }
                    if (ModifyTopOffset)
                    {
                        SetTop(control, fileElement.Top);
                        SetBottom(control, Double.NaN);
                    }
                    else
                    {
                        SetBottom(control, fileElement.Bottom);
                        SetTop(control, Double.NaN);
                    }

                    // Adjust the distance between the control and the sides - relative to the canvas I believe
                    if (ModifyTopOffset)
                    {
                        SetTop(control, fileElement.Top);
                    }
                    else
                    {
                        SetBottom(control, fileElement.Bottom);
                    }
                }
            }
        }

        private void ResizeElement(CanvasElement element, CanvasElement fileElement)
        {
            foreach (FrameworkElement control in Children)
            {
                if (control.Name == element.Name)
                {
                    // Sets Width and Height explicitly, so the element keeps that fixed size after
                    // loading.
                    control.Width = fileElement.Width;
                    control.Height = fileElement.Height;
                }
            }
        }

        // This method will be used to update the afe.Co-Ordinates field thats in the application also
        // Remember the offset is theDistance from the datasource so we have to calculate it from the offset
        private void Points()
        {
            // The list holds four values in this order: left, right, top, bottom of the element.
            List<double> points = new List<double>();
            double left = GetDistanceFromEdge(HorizontalAlignment.Left, null);
            double top = GetDistanceFromEdge(null, VerticalAlignment.Top);
            var leftOffset = GetLeft(ElementToDrag);
            var rightOffset = GetRight(ElementToDrag);
            if (!Double.IsNaN(leftOffset))
            {
                left = leftOffset;
            }
            else
            {
                if (!Double.IsNaN(rightOffset))
                {
                    if (OriginIsCentered)
                    {
                        left = ((this.ActualWidth / 2) - rightOffset) - ElementToDrag.ActualWidth;
                    }
                    else
                    {
                        left = this.ActualWidth - rightOffset - ElementToDrag.ActualWidth;
                    }
                }
            }
            var topOffset = GetTop(ElementToDrag);
            var bottomOffset = GetBottom(ElementToDrag);
            if (!Double.IsNaN(topOffset))
            {
                if (OriginIsCentered)
                {
                    // With a centred origin the top value is the element's upper edge counted
                    // upward, so Top plus height gives it: Top 20 and height 60 give 80.
                    top = topOffset + ElementToDrag.ActualHeight;
                }
                else
                {
                    top = topOffset;
                }
            }
            else
            {
                if (!Double.IsNaN(bottomOffset))
                {
                    if (OriginIsCentered)
                    {
                        // With a centred origin and Bottom set, the upper edge is half the height
                        // minus Bottom: height 300, Bottom 50 gives 100.
                        top = (this.ActualHeight / 2) - bottomOffset;
                    }
                    else
                    {
                        top = this.ActualHeight - bottomOffset - ElementToDrag.ActualHeight;
                    }
                }
            }

            double right = !OriginIsCentered ? this.ActualWidth : (this.ActualWidth / 2);
            double bottom = !OriginIsCentered ? this.ActualHeight : (this.ActualHeight / 2);

            if (OriginIsCentered)
            {
                points.Add(left);
                // The right value is capped at the panel's right edge; on a 400-wide centred
                // panel, left 150 and width 100 report 200, not 250.
                points.Add(left + ElementToDrag.ActualWidth < right ? left + ElementToDrag.ActualWidth : right);
                points.Add(top);
                // With a centred origin the lower edge is top minus height, and the cap is taken
                // as the smaller of that and the panel bottom.
                points.Add(top - ElementToDrag.ActualHeight < bottom ? top - ElementToDrag.ActualHeight : bottom);
            }
            else
            {
                points.Add(left);
                points.Add(left + ElementToDrag.ActualWidth < right ? left + ElementToDrag.ActualWidth : right);
                points.Add(top);
                points.Add(top + ElementToDrag.ActualHeight < bottom ? top + ElementToDrag.ActualHeight : bottom);
            }
            ReturnPointsToApp(points);
        }

        /// <summary>
        /// Only one alignment is read: horizontal when given, else vertical; an alignment that is
        /// neither edge gives 0.
        /// </summary>
        private double GetDistanceFromEdge(HorizontalAlignment? horizontalAlignment, VerticalAlignment? verticalAlignment)
        {
            var leftOffset = GetLeft(ElementToDrag);
            var rightOffset = GetRight(ElementToDrag);
            var topOffset = GetTop(ElementToDrag);
            var bottomOffset = GetBottom(ElementToDrag);
            // This is for the starting positions of the controls so will effect first drag / actual getter of points
            if (horizontalAlignment.HasValue)
            {
                if (horizontalAlignment == System.Windows.HorizontalAlignment.Right && horizontalAlignment != null)
                {
                    var offset = ResolveOffset(leftOffset, rightOffset, out bool diffOff);
                    if (diffOff)
                    {
                        return (this.ActualWidth - (offset + ElementToDrag.ActualWidth));
                    }
                    else
                    {
                        return (offset);
                    }
                }
                else if (horizontalAlignment == System.Windows.HorizontalAlignment.Left && horizontalAlignment != null)
                {
                    var offset = ResolveOffset(leftOffset, rightOffset, out bool diffOff);
                    if (diffOff)
                    {
                        return (offset);
                    }
                    else
                    {
                        return ((this.ActualWidth) - (offset + ElementToDrag.ActualWidth));
                    }
                }

                return 0;
            }
            else if (verticalAlignment.HasValue)
            {
                if (verticalAlignment == System.Windows.VerticalAlignment.Bottom && verticalAlignment != null)
                {
                    var offset = ResolveOffset(topOffset, bottomOffset, out bool diffOffset);
                    if (diffOffset)
                    {
                        return (this.ActualHeight - (offset + ElementToDrag.ActualHeight));
                    }
                    else
                    {
                        return (offset);
                    }
                }
                else if (verticalAlignment == System.Windows.VerticalAlignment.Top && verticalAlignment != null)
                {
                    var offset = ResolveOffset(topOffset, bottomOffset, out bool diffOffset);
                    if (diffOffset)
                    {
                        return (offset);
                    }
                    else
                    {
                        return ((this.ActualHeight) - (offset + ElementToDrag.ActualHeight));
                    }
                }

                return 0;
            }
            return 0;
        }

        public void ReturnPointsToApp(List<double> points)
        {
            // A ResizeControl gets the points itself, and an FOV tagged element inside a panel
            // whose parent is an FOVControl also passes them on with its IFOV data.
            if (ElementToDrag is ResizeControl)
            {
                (ElementToDrag as ResizeControl).ReturnPointsToApp(points);
            }

            if ((string)ElementToDrag.Tag == "FOV" &&
                ElementToDrag.Parent is CanvasControl &&
                (ElementToDrag.Parent as CanvasControl).Parent is FOVControl)
            { ((ElementToDrag.Parent as CanvasControl).Parent as FOVControl).ReturnPointsToApp(ElementToDrag.DataContext as IFOV,points); }
        }
        #endregion
    }
}
