/*
 * A content control that a host window places on a canvas as a modal dialog. When loaded it
 * centres itself within a CanvasControl parent. It exposes title, subtitle, buttons and footer as
 * dependency properties for its template. Writing DialogResult raises the internal DialogClosing
 * event, which the host uses to tear the dialog down, then the public DialogClosed event, and then
 * marks the dialog finished. ShowDialog lets a dialog open another one by handing it to whichever
 * host subscribed to DisplayModalDialog.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;
using System.Collections.ObjectModel;

namespace JaldeRix
{
    public class PritaraDialog : ContentControl
    {
        public delegate void DialogClosedHandler(bool? result);
        public delegate bool? DisplayDialogHandler(PritaraDialog c);

        private const string _TitleBar = "TitleBar";
        private const string _DialogSize = "DialogSize";
        /// <summary>
        /// IsCurrentDialog can be read by anyone but written only inside the assembly. The host
        /// sets it true for the topmost dialog and false for the rest.
        /// </summary>
        public static readonly DependencyProperty IsCurrentDialogProperty = DependencyProperty.Register("IsCurrentDialog", typeof(bool), typeof(PritaraDialog));
        public static readonly DependencyProperty DialogTitleProperty = DependencyProperty.Register("DialogTitle", typeof(string), typeof(PritaraDialog));
        public static readonly DependencyProperty DialogSubTitleProperty = DependencyProperty.Register("DialogSubTitle", typeof(string), typeof(PritaraDialog));
        public static readonly DependencyProperty DialogButtonsProperty = DependencyProperty.Register("DialogButtons", typeof(ObservableCollection<Button>), typeof(PritaraDialog));
        public static readonly DependencyProperty FooterAreaProperty = DependencyProperty.Register("FooterArea", typeof(UIElement), typeof(PritaraDialog));

        public UIElement FooterArea
        {
            get { return GetValue(FooterAreaProperty) as UIElement; }
            set { SetValue(FooterAreaProperty, value); }
        }

        public ObservableCollection<Button> DialogButtons
        {
            get { return GetValue(DialogButtonsProperty) as ObservableCollection<Button>; }
            set { SetValue(DialogButtonsProperty, value); }
        }

        public string DialogTitle
        {
            get { return (string)GetValue(DialogTitleProperty); }
            set { SetValue(DialogTitleProperty, value); }
        }

        public string DialogSubTitle
        {
            get { return (string)GetValue(DialogSubTitleProperty); }
            set { SetValue(DialogSubTitleProperty, value); }
        }

        public bool IsCurrentDialog
        {
            get { return (bool)GetValue(IsCurrentDialogProperty); }
            internal set { SetValue(IsCurrentDialogProperty, value); }
        }

        static PritaraDialog()
        {
            // Makes the theme style keyed by this type apply, so the dialog's look comes from its
            // default template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PritaraDialog), new FrameworkPropertyMetadata(typeof(PritaraDialog)));
        }

        public PritaraDialog()
        {
            // Creates a separate collection for each instance; a default value given in the
            // property metadata would be one collection shared by every dialog.
            DialogButtons = new ObservableCollection<Button>();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.Loaded += new RoutedEventHandler(PritaraDialog_Loaded);
        }

        /// <summary>
        /// Acts only when the parent is a CanvasControl. It centres the dialog and clamps each
        /// coordinate at zero. A 300-wide dialog in an 800-wide parent gets left 250; a 900-wide
        /// one gets -50, clamped to 0, so its top-left corner stays reachable.
        /// </summary>
        public void PritaraDialog_Loaded(object o, EventArgs e)
        {
            CanvasControl Parent = this.Parent as CanvasControl;
            if (Parent != null)
            {
                double leftCoord = (Parent.ActualWidth - this.ActualWidth) / 2;
                double topCoord = (Parent.ActualHeight - this.ActualHeight) / 2;

                CanvasControl.SetLeft(this, Math.Max(0, leftCoord));
                CanvasControl.SetTop(this, Math.Max(0, topCoord));
            }
        }

        internal event DialogClosedHandler DialogClosing;
        public event DialogClosedHandler DialogClosed;
        public event DisplayDialogHandler DisplayModalDialog;

        /// <summary>
        /// The property is write-only. Both closing events run before IsFinished turns true, so
        /// handlers of either event still see IsFinished as false.
        /// </summary>
        public bool? DialogResult
        {
            set
            {
                if (DialogClosing != null)
                    DialogClosing(value);
                if (DialogClosed != null)
                    DialogClosed(value);
                finished = true;
            }
        }

        bool finished = false;
        public bool IsFinished
        {
            get { return finished; }
        }

        /// <summary>
        /// Throws if no host has subscribed to DisplayModalDialog, which
        /// ExtendedPritaraWindow.ShowDialog does when it shows this dialog.
        /// </summary>
        public bool? ShowDialog(PritaraDialog d)
        {
            // If several handlers are subscribed, only the last one's return value comes back, as
            // with any multicast delegate.
            return DisplayModalDialog(d);
        }
    }
}
