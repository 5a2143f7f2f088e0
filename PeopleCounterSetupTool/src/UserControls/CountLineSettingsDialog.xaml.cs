/*
 * Shows a hidden WPF panel for editing one count line's settings and drives the upload of those
 * settings through a ProcessControl progress panel. OpenCountLineSettingsDialog shows the panel
 * and hands the line to the view model, so the ViewModel property must be assigned first or every
 * handler fails on a null m_viewModel. Checkbox and radio handlers copy choices into the view
 * model and clear its Programmed flag. Program and Permanent start a view-model operation whose
 * completion event picks the buttons shown next. Retry replays the operation recorded in
 * m_processState, and Close asks for confirmation while the settings are not yet programmed or not
 * yet permanent.
 */
using JaldeRix;
using PeopleCounterSetupTool.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PeopleCounterSetupTool.UserControls
{
    /// <summary>
    /// Interaction logic for CountLineSettingsDialog.xaml
    /// </summary>
    public partial class CountLineSettingsDialog : UserControl
    {
        public delegate void DialogClosed();

        /// <summary>
        /// Starts as null, so every raise below checks for subscribers first.
        /// </summary>
        public event DialogClosed DialogClosedEvent = null;
        /// <summary>
        /// Records which long operation was started last so Retry can start it again. Until Program
        /// or Permanent is clicked the field holds OPENING, the enum default, and Retry then only
        /// restarts the progress display.
        /// </summary>
        private enum ProcessState { OPENING, PROGRAM, PERMANENT }
        private ProcessState m_processState;

        public PeopleCounterSetupTool.ViewModels.CountLineSettingsViewModel ViewModel
        {
            get
            {
                return m_viewModel;
            }
            // Throws on null, makes the view model the DataContext so the bindings and the
            // handlers that read DataContext see the same object, then subscribes to its four
            // events. Each assignment adds these handlers again without removing earlier ones.
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }

                m_viewModel = value;

                this.DataContext = m_viewModel;

                m_viewModel.WriteFlashTableCompleteEvent += new PeopleCounterSetupTool.ViewModels.CountLineSettingsViewModel.WriteFlashTableCompleteDelegate(WriteFlashTableComplete);
                // Progress from both the program and the permanent operation goes straight to the
                // same ProcessControl.
                m_viewModel.WriteFlashTableProgressEvent += new PeopleCounterSetupTool.ViewModels.CountLineSettingsViewModel.WriteFlashTableProgressDelegate(this.ProcessControl.UpdateProgress);

                m_viewModel.MakePermanentCompleteEvent += new PeopleCounterSetupTool.ViewModels.CountLineSettingsViewModel.MakePermanentCompleteDelegate(MakePermanentComplete);
                m_viewModel.MakePermanentProgressEvent += new PeopleCounterSetupTool.ViewModels.CountLineSettingsViewModel.MakePermanentProgressDelegate(this.ProcessControl.UpdateProgress);
            }
        }

        /// <summary>
        /// Passed to ProcessControl.EndProcess: OK after a success, Retry and Close after a
        /// failure.
        /// </summary>
        private JaldeRix.ProcessControlButton OKButton;
        private JaldeRix.ProcessControlButton RetryButton;
        private JaldeRix.ProcessControlButton CloseButton;

        private PeopleCounterSetupTool.ViewModels.CountLineSettingsViewModel m_viewModel;

        public CountLineSettingsDialog()
        {
            this.InitializeComponent();
            // OK only dismisses the result panel, through CloseOnClick and an empty handler; Close
            // also runs ProcessClose to hide the whole dialog.
            this.OKButton = new ProcessControlButton();
            this.OKButton.ButtonText = "OK";
            this.OKButton.ProcessControlButtonEvent += delegate { };
            this.OKButton.CloseOnClick = true;

            this.RetryButton = new ProcessControlButton();
            this.RetryButton.ButtonText = "Retry";
            this.RetryButton.ProcessControlButtonEvent += delegate { this.ProcessRetry(); };

            this.CloseButton = new ProcessControlButton();
            this.CloseButton.ButtonText = "Close";
            this.CloseButton.CloseOnClick = true;
            this.CloseButton.ProcessControlButtonEvent += delegate { this.ProcessClose(); };

            // Stays collapsed until OpenCountLineSettingsDialog makes it visible.
            this.Visibility = Visibility.Collapsed;
            // A null error template stops WPF from drawing its default validation adorner around
            // CounterName.
            Validation.SetErrorTemplate(this.CounterName, null);
        }

        private void CheckAntiDither_Changed(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            CountLineSettingsViewModel vm = this.DataContext as CountLineSettingsViewModel;
            // IsChecked is nullable, so an indeterminate checkbox (null) stores false.
            if (chk.IsChecked == true)
            {
                vm.AntiDither = true;
            }
            else
            {
                vm.AntiDither = false;
            }

            // Clearing Programmed makes Close_Click ask whether to program before closing; this
            // happens only while the name is valid.
            if (vm.NameValid)
            {
                this.ViewModel.Programmed = false;
            }
        }

        private void RadioButton_Changed(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            bool isChecked = (rb.IsChecked == true);
            CountLineSettingsViewModel vm = this.DataContext as CountLineSettingsViewModel;
            // The button's Name picks the view-model property; an unmatched name changes nothing
            // but can still clear Programmed below.
            switch (rb.Name)
            {
                case "RadioImmediate":
                    vm.Immediate = isChecked;
                    break;

                case "RadioDeferred":
                    vm.Deferred = isChecked;
                    break;

                case "RadioDisableDeferredSubModes":
                    vm.SubModesDisabled = isChecked;
                    break;

                case "RadioCountUTurns":
                    vm.CountUTurns = isChecked;
                    break;

                case "RadioCountUTurnsOnly":
                    vm.CountUTurnsOnly = isChecked;
                    break;
            }

            // Every radio button except RadioImmediate marks the settings as unprogrammed when the
            // name is valid.
            if (rb.Name != "RadioImmediate")
            {
                if (vm.NameValid)
                {
                    this.ViewModel.Programmed = false;
                }
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            string saveOnImmediate = Translations.Resources.Translations.CONFIG_DIALOG_MESSAGEBOX_PROGRAM;
            string savePermanent = Translations.Resources.Translations.CONFIG_DIALOG_MESSAGEBOX_PERMANENT;
            string keepChanges = Translations.Resources.Translations.CONFIG_DIALOG_MESSAGEBOX_CLOSE;

            // Unprogrammed settings: on OK the dialog hides and Programmed is set to true, so a
            // later Close does not ask again; on Cancel the dialog stays open.
            if (!(this.m_viewModel.Programmed))
            {
                this.m_viewModel.ShowMessageBox(
                    saveOnImmediate + Environment.NewLine + Environment.NewLine + keepChanges,
                    MessageBoxButton.OKCancel,
                    false,
                    delegate(object o, MessageBoxResult r)
                    {
                        if (r == MessageBoxResult.OK)
                        {
                            this.CountMode.Visibility = Visibility.Collapsed;
                            this.Visibility = Visibility.Collapsed;

                            this.m_viewModel.Programmed = true;
                        }

                        if (this.DialogClosedEvent != null && this.Visibility == Visibility.Collapsed)
                        {                           
                            this.DialogClosedEvent();
                        }
                    });
            }
            else if (!(this.m_viewModel.Permanent))
            {
                this.m_viewModel.ShowMessageBox(
                    savePermanent + Environment.NewLine + Environment.NewLine + keepChanges,
                    MessageBoxButton.OKCancel,
                    false,
                    delegate(object o, MessageBoxResult r)
                    {
                        if (r == MessageBoxResult.OK)
                        {
                            this.Visibility = Visibility.Collapsed;
                            this.CountMode.Visibility = Visibility.Collapsed;
                        }

                        if (this.DialogClosedEvent != null && this.Visibility == Visibility.Collapsed)
                        {                        
                            this.DialogClosedEvent();
                        }
                    });
            }
            else
            {
                // Both programmed and permanent: hides with no prompt.
                this.Visibility = Visibility.Collapsed;
                this.CountMode.Visibility = Visibility.Collapsed;
            }

            // In the else branch this raises DialogClosedEvent at once; in the message-box
            // branches it fires only if the control is already collapsed when ShowMessageBox
            // returns.
            if (this.DialogClosedEvent != null && this.Visibility == Visibility.Collapsed)
            {
                this.DialogClosedEvent();
            }
        }

        private void Permanent_Click(object sender, RoutedEventArgs e)
        {
            // The modal overlay stays visible until MakePermanentComplete collapses it. The state
            // is set before the call so a failure report can be retried.
            modal.Visibility = Visibility.Visible;
            this.m_processState = ProcessState.PERMANENT;
            this.ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PERMANENT);
            this.m_viewModel.MakePermanent();
        }

        private void Program_Click(object sender, RoutedEventArgs e)
        {
            // Same sequence as Permanent_Click, ending in WriteFlashTableComplete.
            this.modal.Visibility = Visibility.Visible;
            this.ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PROGRAM);
            this.m_processState = ProcessState.PROGRAM;
            this.m_viewModel.WriteFlashSettings();
        }

        private void WriteFlashTableComplete(bool pass)
        {
            this.modal.Visibility = Visibility.Collapsed;
            // Success offers only OK; failure offers Retry, which replays via m_processState, and
            // Close.
            if (pass)
            {
                this.ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_PROGRAM_PASSED, OKButton, null);
            }
            else
            {
                this.ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_PROGRAM_FAILED, RetryButton, CloseButton);
            }
        }

        private void MakePermanentComplete(bool pass)
        {
            if (pass) 
            {
                this.ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_PERMANENT_PASSED, OKButton, null);
            }
            else
            {
                this.ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_PERMANENT_FAILED, RetryButton, CloseButton);
            }
            // Unlike WriteFlashTableComplete, the overlay is collapsed after the result is shown
            // rather than before.
            this.modal.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs from the failure panel's Close button. It hides the CountMode panel and the
        /// control itself, then raises DialogClosedEvent unconditionally.
        /// </summary>
        private void ProcessClose()
        {
            this.ProcessControl.EndProcess();
            this.CountMode.Visibility = Visibility.Collapsed;
            this.Visibility = Visibility.Collapsed;
            // Unlike Close_Click, this path never prompts about Programmed or Permanent.
            if (this.DialogClosedEvent != null)
            {
                this.DialogClosedEvent();              
            }
        }

        private void ProcessRetry()
        {
            // Restarts the progress display and the matching view-model call. The modal overlay is
            // not shown again during a retry.
            switch (this.m_processState)
            {
                case ProcessState.OPENING:
                    this.ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_OPENING);
                    break;
                case ProcessState.PROGRAM:
                    this.ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PROGRAM);
                    this.m_viewModel.WriteFlashSettings();
                    break;
                case ProcessState.PERMANENT:
                    this.ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PERMANENT);
                    this.m_viewModel.MakePermanent();
                    break;
            }
        }

        /// <summary>
        /// Display the dialog.
        /// </summary>
        /// <param name="l">The count line to edit.</param>
        internal void OpenCountLineSettingsDialog(ViewModels.IndividualCountLineViewModel l)
        {
            // Ends any earlier progress display before the panel becomes visible.
            this.ProcessControl.EndProcess();

            this.Visibility = Visibility.Visible;
            this.CountMode.Visibility = Visibility.Visible;

            // CountLine is set before UpdateButtonStates so the button states are worked out for
            // the new line.
            this.m_viewModel.CountLine = l;
            this.m_viewModel.UpdateButtonStates();
        }
    }
}
