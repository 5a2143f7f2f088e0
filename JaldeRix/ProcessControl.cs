/*
 * Drives a progress overlay whose parts are looked up by name from the control template.
 * OnApplyTemplate finds the parts and hides the overlay. StartProcess shows it with an empty
 * completion area, UpdateProgress moves the bar, and EndProcess either shows a completion message
 * with buttons or just hides the overlay. The ProcessControlButton objects passed to EndProcess
 * are kept so the click handlers can run their Clicked actions later. OnApplyTemplate must have
 * run before the other methods, because they use the parts without null checks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JaldeRix
{
    /// <summary>
    /// Progress overlay. StartProcess shows a message with the progress reset, and EndProcess shows
    /// a completion message with one or two buttons.
    /// </summary>
    public class ProcessControl : Control
    {
        

        #region Fields

        /// <summary>
        /// These names must match x:Name values in the control template. A name that does not match
        /// leaves its part null, and the first method that uses that part throws.
        /// </summary>
        private const string _ProcessMessageTextBlock = "ProcessMessageTextBlock";
        private const string _ProcessProgressBar = "ProcessProgressBar";
        private const string _ProcessCompleteMessageTextBlock = "ProcessCompleteMessageTextBlock";
        private const string _ButtonsGrid = "ButtonsGrid";
        private const string _SingleButtonStackPanel = "SingleButtonStackPanel";
        private const string _SingleButton = "btnSingle";
        private const string _DoubleButtonsStackPanel = "DoubleButtonsStackPanel";
        private const string _DoubleButton1 = "btnDouble1";
        private const string _DoubleButton2 = "btnDouble2";

        #endregion

        #region Properties

        private TextBlock ProcessMessageTextBlock { get; set; }

        private TextBlock ProcessCompleteMessageTextBlock { get; set; }

        private ProgressBar ProcessProgressBar { get; set; }

        private Grid ButtonsGrid { get; set; }

        private StackPanel SingleButtonStackPanel { get; set; }

        private Button SingleButton { get; set; }

        private StackPanel DoubleButtonsStackPanel { get; set; }

        private Button DoubleButton1 { get; set; }

        private Button DoubleButton2 { get; set; }

        /// <summary>
        /// These hold the button descriptors from the last EndProcess call. The click handlers read
        /// them only when a button is pressed.
        /// </summary>
        private ProcessControlButton Button1 { get; set; }

        private ProcessControlButton Button2 { get; set; }

        #endregion

        #region constructor

        public ProcessControl()
        {
            // Applying the template on Loaded makes sure the parts are found and the overlay is
            // collapsed before it is first used.
            this.Loaded += (o, e) => this.ApplyTemplate();
        }

        static ProcessControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProcessControl), new FrameworkPropertyMetadata(typeof(ProcessControl)));
        }

        #endregion

        #region Public functions

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ProcessMessageTextBlock = (TextBlock)this.Template.FindName(_ProcessMessageTextBlock, this);
            ProcessCompleteMessageTextBlock = (TextBlock)this.Template.FindName(_ProcessCompleteMessageTextBlock, this);
            ProcessProgressBar = (ProgressBar)this.Template.FindName(_ProcessProgressBar, this);
            ButtonsGrid = (Grid)this.Template.FindName(_ButtonsGrid, this);
            SingleButtonStackPanel = (StackPanel)this.Template.FindName(_SingleButtonStackPanel, this);
            SingleButton = (Button)this.Template.FindName(_SingleButton, this);
            DoubleButtonsStackPanel = (StackPanel)this.Template.FindName(_DoubleButtonsStackPanel, this);
            DoubleButton1 = (Button)this.Template.FindName(_DoubleButton1, this);
            DoubleButton2 = (Button)this.Template.FindName(_DoubleButton2, this);
            // The overlay starts hidden once the template is applied.
            this.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Called before the template is applied, this throws because the template parts are still
        /// null.
        /// </summary>
        public void StartProcess(string message)
        {
            ProcessMessageTextBlock.Text = message;
            ProcessProgressBar.Value = 0;
            // Clears what a previous EndProcess left, so an old completion message and its buttons
            // do not show while the new process runs.
            ProcessCompleteMessageTextBlock.Text = "";
            ButtonsGrid.Visibility = Visibility.Collapsed;
            this.Visibility = Visibility.Visible;
        }

        public void UpdateProgress(int progress)
        {
            // Callers report the percentage reached.
            ProcessProgressBar.Value = progress;
        }

        public void EndProcess(string message, ProcessControlButton button1, ProcessControlButton button2)
        {
            ProcessCompleteMessageTextBlock.Text = message;
            // Sets the bar to 100, which is full at the ProgressBar's default maximum, whatever
            // UpdateProgress last reported.
            ProcessProgressBar.Value = 100;
            ProcessMessageTextBlock.Text = "";
            ButtonsGrid.Visibility = Visibility.Visible;
			// A non-null second button selects the two-button layout. button1 must never be null.
			if (button2 != null)
            {
                SingleButtonStackPanel.Visibility = Visibility.Collapsed;
                DoubleButtonsStackPanel.Visibility = Visibility.Visible;
                DoubleButton1.Content = button1.ButtonText;
                DoubleButton2.Content = button2.ButtonText;
                // Unsubscribing first keeps handlers from stacking when EndProcess is called more
                // than once.
                DoubleButton1.Click -= new RoutedEventHandler(DoubleButton1_Click);
                DoubleButton2.Click -= new RoutedEventHandler(DoubleButton2_Click);
                DoubleButton1.Click += new RoutedEventHandler(DoubleButton1_Click);
                DoubleButton2.Click += new RoutedEventHandler(DoubleButton2_Click);
                // These are stored after the handlers are subscribed. That is fine because the
                // handlers read them only on a click, so each EndProcess call replaces the actions
                // that the buttons run.
                Button1 = button1;
                Button2 = button2;
                DependencyObject focusScope = FocusManager.GetFocusScope(this);
                // Focus is moved to the control itself before the button, so the button receives
                // focus even if it was already marked as focused.
                FocusManager.SetFocusedElement(focusScope, this);
                focusScope = FocusManager.GetFocusScope(this);
                // Initial focus ends on the first button of the pair.
                FocusManager.SetFocusedElement(focusScope, DoubleButton1);
            }
            else
            {
                SingleButtonStackPanel.Visibility = Visibility.Visible;
                DoubleButtonsStackPanel.Visibility = Visibility.Collapsed;
                SingleButton.Content = button1.ButtonText;
                SingleButton.Click -= new RoutedEventHandler(SingleButton_Click);
                SingleButton.Click += new RoutedEventHandler(SingleButton_Click);
                Button1 = button1;

                DependencyObject focusScope = FocusManager.GetFocusScope(this);
                FocusManager.SetFocusedElement(focusScope, this);
                focusScope = FocusManager.GetFocusScope(this);
                // The same two-step focus move as the two-button layout, ending on the single
                // button.
                FocusManager.SetFocusedElement(focusScope, SingleButton);
            }
        }

        /// <summary>
        /// Hides the overlay without showing any buttons.
        /// </summary>
        public void EndProcess()
        {
            // Only visibility changes here. The texts, the progress value and the stored buttons
            // stay as they were until the next StartProcess or EndProcess.
            this.Visibility = Visibility.Collapsed;
        }

        private void SingleButton_Click(object sender, RoutedEventArgs e)
        {
            // The handler removes itself so that a second click does nothing until EndProcess
            // subscribes it again.
            SingleButton.Click -= new RoutedEventHandler(SingleButton_Click);
            // When Clicked returns false, the overlay keeps its current visibility. The handler is
            // still removed, so the button does nothing until EndProcess subscribes it again.
            if (Button1.Clicked())
            {
                // CloseOnClick decides whether the overlay hides after the action has run.
                this.Visibility = (Button1.CloseOnClick) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private void DoubleButton1_Click(object sender, RoutedEventArgs e)
        {
            // The same one-shot pattern as SingleButton_Click. Only this button's handler comes
            // off, so the other button of the pair still responds.
            DoubleButton1.Click -= new RoutedEventHandler(DoubleButton1_Click);
            if (Button1.Clicked())
            {
                this.Visibility = (Button1.CloseOnClick) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private void DoubleButton2_Click(object sender, RoutedEventArgs e)
        {
            DoubleButton2.Click -= new RoutedEventHandler(DoubleButton2_Click);
            // Runs the second descriptor's action. Its CloseOnClick is checked on its own,
            // separately from the first button's setting.
            if (Button2.Clicked())
            {
                this.Visibility = (Button2.CloseOnClick) ? Visibility.Collapsed : Visibility.Visible;
            }
        } 
        #endregion
    }
}
