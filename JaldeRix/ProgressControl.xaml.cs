/*
 * A templated control whose look comes from the theme style keyed by its type; it exposes a
 * numeric Value and a Message for that template.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace JaldeRix
{
    public class ProgressControl : Control
    {
        static ProgressControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressControl), new FrameworkPropertyMetadata(typeof(ProgressControl)));
        }

        /// <summary>
        /// Registered without metadata, so Value defaults to 0 and Message to null, and Value is
        /// neither coerced nor range-checked.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(ProgressControl));
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(ProgressControl));

        public string Message
        {
            get { return GetValue(MessageProperty) as string; }
            set { SetValue(MessageProperty, value); }
        }

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
