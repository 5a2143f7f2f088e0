/*
 * Wraps a XAML button for a menu bar, forwarding its click, mouse-enter and mouse-leave as
 * parameterless events and fading it in or out on request. Each forwarded event is raised only
 * when it has a subscriber.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace JaldeRix
{
    /// <summary>
    /// Interaction logic for MenuButton.xaml
    /// </summary>
    public partial class MenuBarMenuButton : UserControl
    {        
        public delegate void MenuBarButtonClicked();
        public event MenuBarButtonClicked MenuBarButtonClickedEvent;
        public delegate void MenuBarMouseLeave();
        public event MenuBarMouseLeave MenuBarMouseLeaveEvent;
        public delegate void MenuBarMouseEnter();
        public event MenuBarMouseEnter MenuBarMouseEnterEvent;


        /// <summary>
        /// canClick sets IsEnabled, and Focusable is false so clicking does not pull keyboard focus
        /// to the button.
        /// </summary>
        public MenuBarMenuButton(String content, bool canClick)
        {
            InitializeComponent();
            this.btn.Focusable = false;
            this.btn.Content = content;
            this.btn.IsEnabled = canClick;

            this.btn.Click += (o, e) =>
            {
                if (MenuBarButtonClickedEvent != null) { MenuBarButtonClickedEvent(); }
            };

            this.btn.MouseEnter += (o, e) =>
            {
                if (MenuBarMouseEnterEvent != null) { MenuBarMouseEnterEvent(); }                
            };

            this.btn.MouseLeave += (o, e) =>
            {
                if (MenuBarMouseLeaveEvent != null) { MenuBarMouseLeaveEvent(); }                
            };
        }

        /// <summary>
        /// Hit testing comes back before the 200 ms fade starts, and the fade begins from the
        /// current opacity, so an interrupted fade carries on smoothly.
        /// </summary>
        public void MakeVisible()
        {
            btn.IsHitTestVisible = true;

            Storyboard sb = new Storyboard();
            DoubleAnimation a = new DoubleAnimation();

            a.From = btn.Opacity;
            a.To = 1.0;
            a.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            Storyboard.SetTargetName(a, btn.Name);
            Storyboard.SetTarget(a, btn);
            Storyboard.SetTargetProperty(a, new PropertyPath(OpacityProperty));

            sb.Children.Add(a);
            sb.Begin();
        }

        /// <summary>
        /// Hit testing turns off at once rather than after the fade, so a fading button cannot be
        /// clicked; moving to Normal without transitions clears any hover or pressed look.
        /// </summary>
        public void Hide()
        {

            Storyboard sb = new Storyboard();
            DoubleAnimation a = new DoubleAnimation();

            a.From = btn.Opacity;
            a.To = 0.0;
            a.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            Storyboard.SetTargetName(a, btn.Name);
            Storyboard.SetTarget(a, btn);
            Storyboard.SetTargetProperty(a, new PropertyPath(OpacityProperty));

            sb.Children.Add(a);
            sb.Begin();
            btn.IsHitTestVisible = false;

            VisualStateManager.GoToState(btn, "Normal", false);
        }

    }
}
