/*
 * Declares a user control with a bindable DialogTitle string and a default style keyed to its own
 * type, from which its appearance comes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace JaldeRix
{
    public class DialogControl : UserControl
    {
        public static readonly DependencyProperty DialogTitleProperty =
            DependencyProperty.Register("DialogTitle", typeof(string), typeof(DialogControl));
        private const string _TitleBar = "TitleBar";

        /// <summary>
        /// Makes WPF look up the default style keyed by DialogControl rather than the UserControl
        /// one.
        /// </summary>
        static DialogControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogControl), new FrameworkPropertyMetadata(typeof(DialogControl)));
        }

        public string DialogTitle
        {
            get
            {
                return (string)GetValue(DialogTitleProperty);
            }
            set
            {
                SetValue(DialogTitleProperty, value);
            }
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

    }
}
