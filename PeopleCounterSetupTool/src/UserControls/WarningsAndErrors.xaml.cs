/*
 * Shows a diagnostics dialog for all units and drives it through the view model. Opening the
 * dialog clears any old results, starts the progress display and asks the view model for every
 * unit's diagnostics. The view model reports progress and completion through events that the
 * ViewModel setter wires up. Those handlers update progress, reveal the dialog, or offer Retry,
 * Close or Next buttons. Save runs the full diagnostics and ends with Next, which saves the log,
 * while Reset asks for confirmation first. ViewModel must be assigned before any of these run,
 * because they all call into m_viewModel.
 */
namespace PeopleCounterSetupTool.UserControls
{
    using System.Windows;
    using System.Windows.Controls;
    using JaldeRix;
    using PeopleCounterSetupTool.ViewModels;
    using Translations;
    public partial class WarningsAndErrors : UserControl
    {
        /// <summary>
        /// Raised with no arguments, both from the Close button offered after a failure and from
        /// Close_Click.
        /// </summary>
        public delegate void DialogClosed();
        public event DialogClosed DialogClosedEvent;
        /// <summary>
        /// Decides what Retry repeats, and only OpenErrorsAndWarnings sets it.
        /// </summary>
        private UploadAlertState m_currentUploadAlertState;
        private WarningsAndErrorsViewModel m_viewModel;
        /// <summary>
        /// All four buttons are built once in the constructor and passed to
        /// ProcessControl.EndProcess as the choices shown when an operation ends.
        /// </summary>
        private ProcessControlButton OKButton;
        private ProcessControlButton RetryButton;
        private ProcessControlButton CloseButton;
        private ProcessControlButton NextButton;

        /// <summary>
        /// There is a single member, so ProcessRetry always repeats the opening fetch.
        /// </summary>
        private enum UploadAlertState
        {
            OPENING,
        }

        public WarningsAndErrorsViewModel ViewModel
        {
            get
            {
                return this.m_viewModel;
            }

            // Each assignment adds another set of subscriptions to the assigned view model, and
            // none of the handlers are removed from an earlier one.
            set
            {
                this.m_viewModel = value;
                // Makes the view model the binding source for the XAML.
                this.DataContext = this.m_viewModel;

                this.m_viewModel.GetAllUnitsDiagnosticsCompletedEvent += new WarningsAndErrorsViewModel.GetAllUnitsDiagnosticsCompletedDelegate(this.GetAllUnitsDiagnosticsCompleted);
                this.m_viewModel.GetAllUnitsDiagnosticsProgressEvent += new WarningsAndErrorsViewModel.GetAllUnitsDiagnosticsProgressDelegate(this.GetAllUnitsDiagnosticsProgress);
                this.m_viewModel.GetAllUnitsFullDiagnosticsCompletedEvent += new WarningsAndErrorsViewModel.GetAllUnitsFullDiagnosticsCompletedDelegate(this.GetAllUnitsFullDiagnosticsCompleted);
                this.m_viewModel.GetAllUnitsFullDiagnosticsProgressEvent += new WarningsAndErrorsViewModel.GetAllUnitsFullDiagnosticsProgressDelegate(this.GetAllUnitsFullDiagnosticsProgress);
                this.m_viewModel.ResetAllUnitsDiagnosticsCompletedEvent += new WarningsAndErrorsViewModel.ResetAllUnitsDiagnosticsCompletedDelegate(this.ResetAllUnitsDiagnosticsCompleted);
            }
        }

        public WarningsAndErrors()
        {
            this.InitializeComponent();

            this.OKButton = new ProcessControlButton();
            this.OKButton.ButtonText = "OK";
            this.OKButton.ProcessControlButtonEvent += () => { };
            this.OKButton.CloseOnClick = true;

            this.RetryButton = new ProcessControlButton();
            this.RetryButton.ButtonText = "Retry";
            // The Retry button sets no CloseOnClick, unlike Close and Next.
            this.RetryButton.ProcessControlButtonEvent += () => { this.ProcessRetry(); };

            this.CloseButton = new ProcessControlButton();
            this.CloseButton.ButtonText = "Close";
            this.CloseButton.CloseOnClick = true;
            this.CloseButton.ProcessControlButtonEvent += () => { this.ProcessClose(); };

            this.NextButton = new ProcessControlButton();
            this.NextButton.ButtonText = "Next";
            this.NextButton.CloseOnClick = true;
            this.NextButton.ProcessControlButtonEvent += () => { this.ProcessNext(); };
        }

        private void ProcessClose()
        {
            if (this.DialogClosedEvent != null)
            {
                this.DialogClosedEvent();
            }
        }

        /// <summary>
        /// Restarts the progress display with the opening message, then fetches again, and the
        /// result comes back through GetAllUnitsDiagnosticsCompleted.
        /// </summary>
        private void ProcessRetry()
        {
            switch (this.m_currentUploadAlertState)
            {
                case UploadAlertState.OPENING:
                    this.ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_OPENING);
                    this.m_viewModel.GetAllUnitsDiagnostics();
                    break;
            }
        }

        /// <summary>
        /// Reached only from the Next button, which is offered after the full diagnostics succeed.
        /// </summary>
        private void ProcessNext()
        {
            this.m_viewModel.SaveErrorAndWarningLog();
        }

        /// <summary>
        /// Lets the host attach its own handler to ViewUnit, since this control gives that button
        /// no action of its own.
        /// </summary>
        public void AddViewUnitClick(RoutedEventHandler handler)
        {
            this.ViewUnit.Click += handler;
        }

        /// <summary>
        /// The state is set before the fetch starts, so a failure's Retry repeats this fetch. The
        /// list and ViewUnit are cleared so results from an earlier opening are not shown while
        /// loading.
        /// </summary>
        public void OpenErrorsAndWarnings()
        {
            this.EWDialog.Visibility = Visibility.Collapsed;
            this.Visibility = Visibility.Visible;
            this.m_currentUploadAlertState = UploadAlertState.OPENING;
            this.ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_OPENING);
            this.listBoxUnitErrorsandWarnings.DataContext = null;
            this.ViewUnit.DataContext = null;
            this.ViewUnit.IsEnabled = false;
            this.m_viewModel.GetAllUnitsDiagnostics();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.EWDialog.Visibility = Visibility.Collapsed;
            this.Visibility = Visibility.Collapsed;
            if (this.DialogClosedEvent != null)
            {
                this.DialogClosedEvent();
            }
        }

        /// <summary>
        /// The reset runs only if the user confirms with OK, and Cancel changes nothing. Its result
        /// arrives in ResetAllUnitsDiagnosticsCompleted.
        /// </summary>
        private void OnReset(object sender, RoutedEventArgs e)
        {
            this.ViewModel.ShowMessageBox(Translations.Resources.Translations.EW_MESSAGEBOX_RESET, MessageBoxButton.OKCancel, false, (o, r) =>
            {
                if (r == MessageBoxResult.OK)
                {
                    this.m_viewModel.ResetAllUnitsDiagnotics();
                }
            });
        }

        /// <summary>
        /// m_currentUploadAlertState is left unchanged here, so Retry after a failed save calls
        /// GetAllUnitsDiagnostics, not GetAllUnitsFullDiagnostics.
        /// </summary>
        private void OnSave(object sender, RoutedEventArgs e)
        {
            this.ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_OPENING);
            this.m_viewModel.GetAllUnitsFullDiagnostics();
        }

        private void GetAllUnitsDiagnosticsProgress(int percent)
        {
            this.ProcessControl.UpdateProgress(percent);
        }

        /// <summary>
        /// On success EndProcess gets no message and EWDialog becomes visible. On failure the
        /// dialog stays collapsed and Retry and Close are offered.
        /// </summary>
        private void GetAllUnitsDiagnosticsCompleted(bool pass)
        {
            if (pass)
            {
                this.EWDialog.Visibility = Visibility.Visible;
                this.ProcessControl.EndProcess();
            }
            else
            {
                this.ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_OPENING_FAILED, RetryButton, CloseButton);
            }
         }

        /// <summary>
        /// When reset is true the progress display restarts and percent is ignored. For example,
        /// (40, false) shows 40, then (0, true) starts it again.
        /// </summary>
        private void GetAllUnitsFullDiagnosticsProgress(int percent, bool reset)
        {
            if (reset == true)
            {
                this.ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_OPENING);
            }
            else
            {
                this.ProcessControl.UpdateProgress(percent);
            }
        }

        private void GetAllUnitsFullDiagnosticsCompleted(bool pass)
        {
            if (pass)
            {                
                // Joins the two translated messages with CRLF and offers only Next, so the second
                // button slot is null.
                this.ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_BACKUP_PASSED + "\r\n" + Translations.Resources.Translations.UPLOAD_NEXT, NextButton, null);
            }
            else
            {
                this.ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_OPENING_FAILED, RetryButton, CloseButton);
            }
        }

        private void ResetAllUnitsDiagnosticsCompleted(bool pass)
        {
            string passString = Translations.Resources.Translations.EW_MESSAGEBOX_DIAGNOSTICS_CLEARED;
            string failsString = Translations.Resources.Translations.EW_MESSAGEBOX_DIAGNOSTICS_FAILED;

            if (pass)
            {                
                // Clears the same bindings OpenErrorsAndWarnings clears, so entries that were just
                // reset no longer show.
                this.listBoxUnitErrorsandWarnings.DataContext = null;
                this.ViewUnit.DataContext = null;
                this.ViewUnit.IsEnabled = false;
                ViewModel.ShowMessageBox(passString);
            }
            else
            {
                ViewModel.ShowMessageBox(failsString);
            }
        }

        private void listBoxErrorsAndWarnings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An index of -1 means nothing is selected, which is also the case once the list's
            // data is cleared.
            if (this.listBoxErrorsAndWarnings.SelectedIndex != -1)
            {
                var item = this.listBoxErrorsAndWarnings.SelectedItem as WarningsAndErrorsUnitViewModel;
                if (item != null)
                {
                    this.ViewUnit.DataContext = item.AssociatedVbf;
                }

                // The == comparison is ordinal and case-sensitive, so only a Board value of
                // exactly "ValCam" disables ViewUnit.
                if (item.AssociatedVbf.Board == "ValCam")
                {
                    this.ViewUnit.IsEnabled = false;
                }
                else
                {
                    this.ViewUnit.IsEnabled = true;
                }
            }
        }
    }
}
