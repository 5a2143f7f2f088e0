/*
 * Provides the application's window types. The base window reads the entry assembly's version,
 * works with a Windows Forms message loop and offers a visual-tree search. The extended window
 * hosts in-window modal dialogs, a progress overlay and a crash report view, all found by name in
 * its template. Dialogs are children of the ModalGrid canvas, arranged around the
 * BackgroundCurtain element: covered dialogs sit before the curtain and the current one after it.
 * ShowDialog either returns at once or pumps messages until the dialog's close handler signals it.
 * Nested dialogs re-enter ShowDialog through each dialog's DisplayModalDialog event.
 */
using System;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Threading;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Controls;
using System.Threading;
using VelriBex;

namespace JaldeRix
{
    public class PritaraWindow : Window
    {
        static PritaraWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PritaraWindow), new FrameworkPropertyMetadata(typeof(PritaraWindow)));
        }

        public static readonly DependencyProperty FooterItemProperty = DependencyProperty.Register("FooterItem", typeof(UIElement), typeof(PritaraWindow));
        public static readonly DependencyProperty SubtitleProperty = DependencyProperty.Register("Subtitle", typeof(string), typeof(PritaraWindow));
        public static readonly DependencyProperty VersionProperty = DependencyProperty.Register("Version", typeof(string), typeof(PritaraWindow));

        public string Subtitle
        {
            get { return GetValue(SubtitleProperty) as string; }
            set { SetValue(SubtitleProperty, value); }
        }
        public string Version
        {
            get { return GetValue(VersionProperty) as string; }
            set { SetValue(VersionProperty, value); }
        }

        public UIElement FooterItem
        {
            get { return GetValue(FooterItemProperty) as UIElement; }
            set { SetValue(FooterItemProperty, value); }
        }

        public PritaraWindow()
            : base()
        {
            string version = string.Empty;
            Assembly assm = Assembly.GetEntryAssembly();
            string[] parsedversion = assm.FullName.Split(',');
            version = parsedversion[1].Remove(0, parsedversion[1].IndexOf("=") + 1);

            Version = version;
            // Lets this WPF window receive keyboard input correctly while a Windows Forms message
            // loop pumps its messages, as DoEvents does below.
            ElementHost.EnableModelessKeyboardInterop(this);
        }

        /// <summary>
        /// Processes the messages waiting in the queue, then returns. ShowDialog's wait loop calls
        /// it so the UI keeps responding while the call blocks.
        /// </summary>
        public static void DoEvents()
        {
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// Searches depth-first: each child is tested, then its whole subtree, before the next
        /// sibling. So a match deep under the first child wins over a direct match at the second.
        /// The parent itself is never tested, and the result is null when nothing matches.
        /// </summary>
        public static T FindChildByType<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                    return (T)child;
                DependencyObject foundChild = FindChildByType<T>(child);
                if (foundChild != null)
                    return (T)foundChild;
            }
            return default(T);
        }
    }

    public class ExtendedPritaraWindow : PritaraWindow {
        static ExtendedPritaraWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ExtendedPritaraWindow), new FrameworkPropertyMetadata(typeof(ExtendedPritaraWindow)));
        }
        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(int), typeof(ExtendedPritaraWindow));
        public static readonly DependencyProperty ProgressMessageProperty = DependencyProperty.Register("ProgressMessage", typeof(string), typeof(ExtendedPritaraWindow));
        
        /// <summary>
        /// The dialog on top that holds focus, or null when no modal dialog is shown.
        /// </summary>
        public PritaraDialog CurrentDialog { get; private set; }

        public int Progress
        {
            get { return (int)GetValue(ProgressProperty); }
            set 
            {
                // The write is queued to the dispatcher at DataBind priority, so the setter can be
                // called from a worker thread. The getter reads directly, so right after a set it
                // still returns the old value until the queued write runs.
                Dispatcher.BeginInvoke((ThreadStart)delegate()
                {
                    SetValue(ProgressProperty, value);
                }, DispatcherPriority.DataBind); 
            }
        }
        
        public string ProgressMessage
        {
            get { return (string)GetValue(ProgressMessageProperty); }
            // Unlike Progress, this writes directly, so it must be set on the window's thread.
            set { SetValue(ProgressMessageProperty, value); }
        }

        public ExtendedPritaraWindow()
            : base()
        {
        }

        public bool? ShowDialog(PritaraDialog c, bool async)
        {
            bool? results = null;
            // Both elements are looked up by name in the window's template, so the template must
            // be applied and must contain them.
            CanvasControl modalGrid = this.Template.FindName("ModalGrid", this) as CanvasControl;
            UIElement modalCurtain = this.Template.FindName("BackgroundCurtain", this) as UIElement;
            

            // If we're in the middle of a queued modal dialog display, pull that back before showing the next dialog
            if (CurrentDialog != null)
            {
                // Moves the current dialog to just before the curtain, marking it as covered; the
                // new dialog is appended after the curtain below. For example, [curtain, A]
                // becomes [A, curtain], then adding B gives [A, curtain, B].
                modalGrid.Children.Remove(CurrentDialog);
                int i = modalGrid.Children.IndexOf(modalCurtain);
                modalGrid.Children.Insert(i, CurrentDialog);
                CurrentDialog = null;
            }

            c.Focusable = true;
            c.Visibility = System.Windows.Visibility.Visible;
            CanvasControl.SetDraggable(c, true);
            CanvasControl.SetCanDragOutOfBounds(c, false);
            CanvasControl.SetHasDraggableArea(c, true);
            modalGrid.Children.Add(c);
            modalGrid.Visibility = System.Windows.Visibility.Visible;
            CurrentDialog = c;
            // Lets c open a nested dialog through its own ShowDialog. The nested call blocks
            // (async false), so it returns the nested dialog's result.
            c.DisplayModalDialog += new PritaraDialog.DisplayDialogHandler(delegate(PritaraDialog o)
            {
                return ShowDialog(o, false);
            });
            KeyboardNavigation.SetTabNavigation(c, KeyboardNavigationMode.Cycle);
            
            bool focus = CurrentDialog.Focus();

            // Refocus pulls keyboard focus back whenever it leaves the top dialog, keeping tabbing
            // and typing inside it.
            CurrentDialog.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Refocus);
            // Asks WPF to requery the CanExecute state of commands, since focus and the topmost
            // element have just changed.
            CommandManager.InvalidateRequerySuggested();
            bool hide = false;

            // Declared as null first so the anonymous method can refer to itself when it
            // re-subscribes below.
            PritaraDialog.DialogClosedHandler handler = null;
            handler = new PritaraDialog.DialogClosedHandler(delegate(bool? result)
            {
                // A new delegate for the same instance method compares equal to the old one, so
                // this removes the subscription added below.
                c.LostKeyboardFocus -= new KeyboardFocusChangedEventHandler(Refocus);
                c.IsCurrentDialog = false;

                // Queue the events from here on down...
                if (CurrentDialog != c)
                {
                    // If a dialog was opened on top of c, c's teardown is deferred: this handler
                    // attaches itself to the top dialog's closing event and runs again when that
                    // dialog closes.
                    CurrentDialog.DialogClosing += handler;
                    return;
                }
                
                modalGrid.Children.Remove(c);

                CurrentDialog = null;

                // c came after the curtain, so the element just before the curtain is the most
                // recently covered dialog.
                int index = modalGrid.Children.IndexOf(modalCurtain);

                // An index above zero means a covered dialog remains; it is moved back after the
                // curtain and given focus. For example, closing B in [A, curtain, B] leaves [A,
                // curtain], the index is 1, and A moves to give [curtain, A].
                if (index != 0)
                {
                    PritaraDialog d = modalGrid.Children[index - 1] as PritaraDialog;
                    modalGrid.Children.Remove(d);
                    CurrentDialog = d;
                    modalGrid.Children.Add(d);
                    d.Focus();
                    Keyboard.Focus(d);
                    FocusManager.SetFocusedElement(this, d);
                }
                else
                {
                    // With no dialog left, the modal layer is hidden and focus returns to the
                    // window.
                    modalGrid.Visibility = System.Windows.Visibility.Collapsed;
                    this.Focus();
                    Keyboard.Focus(this);
                    FocusManager.SetFocusedElement(this, this);
                }

                // Set the result and check to see if we're done...
                results = result;
                // hide only ends the blocking loop below. In async mode nothing waits, and the
                // caller gets the result through DialogClosed.
                if (!async)
                    hide = true;

                SetIsCurrent(modalGrid);
            });

            c.DialogClosing += handler;
            
            // Returns null at once and runs no wait loop.
            if (async)
                return null;

            SetIsCurrent(modalGrid);

            // Spins until the close handler sets hide. If the dispatcher starts shutting down
            // first, the loop exits and null is returned, because results was never set. Each
            // nested blocking dialog runs its own loop inside this loop's DoEvents calls.
            while (!hide)
            {
                if (Dispatcher.HasShutdownStarted || Dispatcher.HasShutdownFinished)
                    break;
                DoEvents();
                Thread.Sleep(0);
            }

            return results;
        }

        /// <summary>
        /// Marks only the last child as current. For [A, curtain, B], A gets false and B gets true.
        /// If the last child is the curtain or any other non-dialog, every dialog gets false.
        /// </summary>
        private static void SetIsCurrent(System.Windows.Controls.Panel p)
        {
            for (int i = 0; i < p.Children.Count; i++)
            {
                PritaraDialog d = p.Children[i] as PritaraDialog;
                if (d == null)
                    continue;

                d.IsCurrentDialog = (i == (p.Children.Count - 1));
            }
        }

        private void Refocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Checking the sender makes handlers left on covered dialogs do nothing. Focus fails
            // on a dialog that is not focusable, which DisplayProgress relies on.
            if (CurrentDialog == sender && !CurrentDialog.IsKeyboardFocusWithin)
            {
                CurrentDialog.Focus();
                Keyboard.Focus(CurrentDialog);
                FocusManager.SetFocusedElement(this, CurrentDialog);
            }
        }

        public void DisplayProgress(bool b, string message)
        {
            if (b)
            {
                ProgressControl control = this.Template.FindName("ProgressControl", this) as ProgressControl;
                if (control != null)
                    control.Visibility = System.Windows.Visibility.Visible;
                // Making the dialog non-focusable stops Refocus from pulling focus away from the
                // progress control while it is shown.
                if (CurrentDialog != null)
                    CurrentDialog.Focusable = false;
                if (control != null)
                    control.Focus();
            }
            else
            {
                ProgressControl control = this.Template.FindName("ProgressControl", this) as ProgressControl;
                if (control != null)
                    control.Visibility = System.Windows.Visibility.Collapsed;
                if (CurrentDialog != null)
                {
                    CurrentDialog.Focusable = true;
                    CurrentDialog.Focus();
                }
            }

            // The message is set in both branches, including when the overlay is being hidden.
            ProgressMessage = message;
        }

        public void ShowException(DispatcherUnhandledExceptionEventArgs e)
        {
            // Without an applied template, or when the template lacks ErrorGrid, there is nowhere
            // to show a report, so the application shuts down instead.
            if (Template == null) //we're not ready, shut down the app...
            {
                System.Windows.Application.Current.Shutdown();
                return;
            }

            System.Windows.Controls.Grid errorGrid = this.Template.FindName("ErrorGrid", this) as System.Windows.Controls.Grid;
            if (errorGrid == null) //we're not loading the main window, shut down the app...
            {
                System.Windows.Application.Current.Shutdown();
                return;
            }

            errorGrid.Visibility = System.Windows.Visibility.Visible;

            // The report dialog is added straight to ErrorGrid rather than through ShowDialog, so
            // it is outside the modal dialog stack.
            JaldeRix.Dialogs.ErrorReportDialog dlg = new JaldeRix.Dialogs.ErrorReportDialog();
            dlg.HandleCrash(e);
            errorGrid.Children.Add(dlg);
        }
    }
}
