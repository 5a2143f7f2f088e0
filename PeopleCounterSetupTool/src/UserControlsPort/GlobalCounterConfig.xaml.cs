/*
 * Runs a global configuration dialog for counter units on top of a GlobalConfigViewModel. The
 * dialog reads unit settings, programs the units, makes them permanent and clears their count
 * logs. Each operation starts a progress display in ProcessControl and then calls the view model,
 * whose progress and completion events come back to the handlers here, which end the display with
 * an OK button or with Retry and Close buttons. m_processState remembers the last operation
 * started, so Retry repeats it. ViewModel must be set before globalCounterConfigOpening or any
 * button is used, since every operation calls m_viewModel. Closing asks for confirmation while
 * units are unprogrammed or not permanent, resets red validation backgrounds and raises
 * DialogClosedEvent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using JaldeRix;

using PeopleCounterSetupTool.ViewModels;

namespace PeopleCounterSetupTool.UserControlsPort
{
    public partial class GlobalCounterConfig : UserControl
    {
        /// <summary>
        /// Signature for the notification raised when the dialog is dismissed.
        /// </summary>
        public delegate void DialogClosed();

        /// <summary>
        /// Raised by ProcessClose, and by CloseDialog only once the control is collapsed.
        /// </summary>
        public event DialogClosed DialogClosedEvent;

        /// <summary>
        /// Which view-model operation is in progress or last ran, so ProcessRetry knows which one
        /// to repeat.
        /// </summary>
        private enum ProcessState
        {
            OPENING,
            PROGRAM,
            PERMANENT,
            CLEAR_LOGS
        }

        /// <summary>
        /// Set before each StartProcess call and read only by ProcessRetry.
        /// </summary>
        private ProcessState m_processState;

        /// <summary>
        /// Buttons handed to ProcessControl.EndProcess: OK after a success, and Retry plus a close
        /// button after a failure.
        /// </summary>
        private ProcessControlButton OKButton;
        private ProcessControlButton RetryButton;
        private ProcessControlButton CloseButton;
        /// <summary>
        /// Close button for a failed clear of the count logs; unlike CloseButton, its click does
        /// not raise DialogClosedEvent.
        /// </summary>
        private ProcessControlButton CountLogsCloseButton;

        private GlobalConfigViewModel m_viewModel;

        internal GlobalConfigViewModel ViewModel
        {
            get { return m_viewModel; }
            set
            {
                // A null view model is rejected, because every operation and close check calls
                // into it.
                if (value == null)
                {
                    throw new ArgumentNullException();
                }

                m_viewModel = value;

                // The view model becomes the binding source for the XAML, so field edits go
                // straight into it.
                DataContext = m_viewModel;

                // Each assignment adds all eight progress and completion handlers to the new view
                // model, which is how results get back into this control.
                m_viewModel.GetFlashTableCompleteEvent +=
                    GetFlashTableComplete;

                m_viewModel.GetFlashTableProgressEvent +=
                    GetFlashTableProgress;

                m_viewModel.ProgramWorkerCompleteEvent +=
                    ProgramWorkerComplete;

                m_viewModel.ProgramWorkerProgressEvent +=
                    ProgramWorkerProgress;

                m_viewModel.PermanentWorkerCompleteEvent +=
                    PermanentWorkerComplete;

                m_viewModel.PermanentWorkerProgressEvent +=
                    PermanentWorkerProgress;

                m_viewModel.ClearCountLogsCompleteEvent +=
                    ClearCountLogsWorkerComplete;

                m_viewModel.ClearCountLogsWorkerProgressEvent +=
                    ClearCountLogsWorkerProgress;
            }
        }

        public GlobalCounterConfig()
        {
            InitializeComponent();

            // Re-checks the text boxes whenever the date-time control reports a new time.
            dtControl.NewTimeCreatedEvent += dtControl_NewTimeCreatedEvent;

            OKButton = new ProcessControlButton
                           {
                               ButtonText = "OK",
                               CloseOnClick = true
                           };

            // OK only dismisses the result; its click handler does nothing.
            OKButton.ProcessControlButtonEvent += () => { };

            RetryButton = new ProcessControlButton
                              {
                                  ButtonText = "Retry"
                              };

            // Retry has no CloseOnClick set, and it restarts whichever operation m_processState
            // names.
            RetryButton.ProcessControlButtonEvent += ProcessRetry;

            CloseButton = new ProcessControlButton
                              {
                                  ButtonText = "Close",
                                  CloseOnClick = true
                              };

            // After a failure, Close raises DialogClosedEvent directly, without the unit checks in
            // Close_Click.
            CloseButton.ProcessControlButtonEvent += ProcessClose;

            CountLogsCloseButton = new ProcessControlButton
                                       {
                                           ButtonText = "Close",
                                           CloseOnClick = true
                                       };

            CountLogsCloseButton.ProcessControlButtonEvent += () => { };
        }

        /// <summary>
        /// Counts the text boxes in Configure whose background is red, the colour
        /// grid_BindingValidationError gives a field that fails validation.
        /// </summary>
        private void dtControl_NewTimeCreatedEvent()
        {
            //Count Invalid Times.
            int invalidTimeCounter = 0;

            foreach (UIElement element in Configure.Children)
            {
                if (element is TextBox)
                {
                    TextBox TB = element as TextBox;
                    Color backGround = (TB.Background as SolidColorBrush).Color;

                    if (backGround == Colors.Red)
                    {
                        invalidTimeCounter++;
                    }
                }
            }
        }

        /// <summary>
        /// Raises DialogClosedEvent whatever the control's visibility, unlike CloseDialog.
        /// </summary>
        private void ProcessClose()
        {
            if (DialogClosedEvent != null) DialogClosedEvent();
        }

        /// <summary>
        /// Restarts the failed operation with the same progress title and view-model call used the
        /// first time, so the completion handlers react as before.
        /// </summary>
        private void ProcessRetry()
        {
            switch (m_processState)
            {
                case ProcessState.OPENING:
                    {
                        ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_OPENING);
                        m_viewModel.GetUnitSettings();
                        break;
                    }
                case ProcessState.PROGRAM:
                    {
                        ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PROGRAM);
                        m_viewModel.ProgramUnits();
                        break;
                    }
                case ProcessState.PERMANENT:
                    {
                        ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PERMANENT);
                        m_viewModel.PermanentUnits();
                        break;
                    }
                case ProcessState.CLEAR_LOGS:
                    {
                        ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_CLEAR_COUNT_LOGS);
                        m_viewModel.ClearCountLogs();
                        break;
                    }
            }
        }

        /// <summary>
        /// On success the Global panel is shown and Close is enabled. On failure the panel stays
        /// hidden and Close is left as it was, so the user can only retry or dismiss.
        /// </summary>
        private void GetFlashTableComplete(Boolean pass)
        {
            if (pass)
            {
                Global.Visibility = Visibility.Visible;
                ProcessControl.EndProcess();
                Close.IsEnabled = true;
            }
            else
            {
                // Retry here repeats GetUnitSettings because m_processState is still OPENING.
                ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_OPENING_FAILED, RetryButton, CloseButton);
            }
        }

        private void GetFlashTableProgress(Int32 percent)
        {
            ProcessControl.UpdateProgress(percent);
        }

        /// <summary>
        /// Unlike the permanent and clear handlers, Close is enabled only on success. OnProgram
        /// never disables it.
        /// </summary>
        private void ProgramWorkerComplete(Boolean pass)
        {
            if (pass)
            {
                ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_PROGRAM_PASSED, OKButton, null);
                Close.IsEnabled = true;
            }
            else
            {
                ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_PROGRAM_FAILED, RetryButton, CloseButton);
            }

            // Hides the overlay that OnProgram showed to block input while programming ran.
            modal.Visibility = Visibility.Collapsed;
        }

        private void ProgramWorkerProgress(Int32 percent)
        {
            ProcessControl.UpdateProgress(percent);
        }

        private void PermanentWorkerComplete(Boolean pass)
        {
            // Close is re-enabled whether or not the operation passed, undoing the disable done in
            // Permanent_Click.
            Close.IsEnabled = true;

            if (pass)
            {
                ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_PERMANENT_PASSED, OKButton, null);
            }
            else
            {
                ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_PERMANENT_FAILED, RetryButton, CloseButton);
            }

            modal.Visibility = Visibility.Collapsed;
        }

        private void PermanentWorkerProgress(Int32 percent)
        {
            ProcessControl.UpdateProgress(percent);
        }

        /// <summary>
        /// Same flow as PermanentWorkerComplete, but a failure offers CountLogsCloseButton, whose
        /// click does not close the dialog.
        /// </summary>
        private void ClearCountLogsWorkerComplete(Boolean pass)
        {
            Close.IsEnabled = true;

            if (pass)
            {
                ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_CLEAR_COUNT_LOGS_PASSED, OKButton, null);
            }
            else
            {
                ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_CLEAR_COUNT_LOGS_FAILED, RetryButton, CountLogsCloseButton);
            }

            modal.Visibility = Visibility.Collapsed;
        }

        private void ClearCountLogsWorkerProgress(Int32 percent)
        {
            ProcessControl.UpdateProgress(percent);
        }

        /// <summary>
        /// Entry point that shows the control and starts reading unit settings; results arrive in
        /// GetFlashTableComplete and GetFlashTableProgress.
        /// </summary>
        public void globalCounterConfigOpening()
        {
            Visibility = Visibility.Visible;
            m_processState = ProcessState.OPENING;
            ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_OPENING);
            m_viewModel.GetUnitSettings();
        }

        /// <summary>
        /// The checks run in order, so the first positive count decides which warning appears. For
        /// example, with 2 units not programmed and 3 not permanent, only the programming warning
        /// is shown.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            string programMsg = Translations.Resources.Translations.CONFIG_DIALOG_MESSAGEBOX_PROGRAM;
            string permanentMsg = Translations.Resources.Translations.CONFIG_DIALOG_MESSAGEBOX_PERMANENT;
            string closeMsg = Translations.Resources.Translations.CONFIG_DIALOG_MESSAGEBOX_CLOSE;

            // Both counts are read before the checks, each from the view model's current state.
            int numb_not_programmed = m_viewModel.NumberOfUnitsNotProgrammed();
            int numb_not_permanented = m_viewModel.NumberOfUnitsNotPermanented();

            if (numb_not_programmed > 0)
            {
                ViewModel.ShowMessageBox(programMsg + Environment.NewLine + Environment.NewLine + closeMsg,
                    MessageBoxButton.OKCancel, false, (o, r) =>
                        {
                            if (r == MessageBoxResult.OK)
                            {
                                Visibility = Visibility.Collapsed;
                                Global.Visibility = Visibility.Collapsed;
                                // Only the unprogrammed-units path tells the view model to cancel
                                // before closing.
                                ViewModel.CancelDialog();
                                CloseDialog();
                            }
                        });
            }
            else if (numb_not_permanented > 0)
            {
                // Warns that units are programmed but not permanent; on OK the dialog closes
                // without calling CancelDialog.
                ViewModel.ShowMessageBox(permanentMsg + Environment.NewLine + Environment.NewLine + closeMsg,
                    MessageBoxButton.OKCancel, false, (o, r) =>
                        {
                            if (r == MessageBoxResult.OK)
                            {
                                Visibility = Visibility.Collapsed;
                                Global.Visibility = Visibility.Collapsed;
                                CloseDialog();
                            }
                        });
            }
            else
            {
                // Nothing pending, so the dialog closes without asking.
                Visibility = Visibility.Collapsed;
                Global.Visibility = Visibility.Collapsed;
                CloseDialog();
            }
        }

        /// <summary>
        /// Turns every red text box white and resets the date-time fields, so the next opening
        /// starts without error marks.
        /// </summary>
        private void CloseDialog()
        {
            foreach (UIElement element in Configure.Children)
            {
                if (element is TextBox)
                {
                    TextBox TB = element as TextBox;
                    Color backGround = (TB.Background as SolidColorBrush).Color;

                    if (backGround == Colors.Red)
                    {
                        TB.Background = new SolidColorBrush(Colors.White);
                    }
                }
            }

            // The date-time control's hour, minute and second fields are reset separately, since
            // they are not direct TextBox children of Configure.
            dtControl.ChangeHourMinSecBackground(new SolidColorBrush(Colors.White));

            // DialogClosedEvent fires only if the control has already been collapsed; each caller
            // in Close_Click collapses it first.
            if (DialogClosedEvent != null && Visibility == Visibility.Collapsed)
            {
                DialogClosedEvent();
            }
        }

        /// <summary>
        /// Marks a field red when a binding validation error is added and white when it is removed.
        /// Red is the colour CloseDialog and dtControl_NewTimeCreatedEvent look for.
        /// </summary>
        private void grid_BindingValidationError(object sender,
            ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
            {
                (e.OriginalSource as Control).Background =
                    new SolidColorBrush(Colors.Red);
            }
            else if (e.Action == ValidationErrorEventAction.Removed)
            {
                (e.OriginalSource as Control).Background =
                    new SolidColorBrush(Colors.White);
            }
        }

        /// <summary>
        /// Shows the modal overlay and starts programming; ProgramWorkerComplete hides the overlay
        /// again.
        /// </summary>
        private void OnProgram(object sender, RoutedEventArgs e)
        {
            modal.Visibility = Visibility.Visible;
            m_processState = ProcessState.PROGRAM;
            ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PROGRAM);
            m_viewModel.ProgramUnits();
        }

        private void Permanent_Click(object sender, RoutedEventArgs e)
        {
            modal.Visibility = Visibility.Visible;
            m_processState = ProcessState.PERMANENT;
            ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PERMANENT);
            // Close is disabled while the units are made permanent; PermanentWorkerComplete
            // re-enables it on either result.
            Close.IsEnabled = false;

            m_viewModel.PermanentUnits();
        }

        /// <summary>
        /// Clearing count logs asks for confirmation first; nothing happens on Cancel.
        /// </summary>
        private void ClearCountLogs(object sender, RoutedEventArgs e)
        {
            string programMsg = Translations.Resources.Translations.GLOBAL_CLEAR_COUNT_LOGS;

            // The operation starts inside the callback, so m_processState and the overlay change
            // only after the user confirms.
            m_viewModel.ShowMessageBox(programMsg, MessageBoxButton.OKCancel, false, (ox, r) =>
            {
                if (r == MessageBoxResult.OK)
                {
                    modal.Visibility = Visibility.Visible;
                    m_processState = ProcessState.CLEAR_LOGS;
                    ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_CLEAR_COUNT_LOGS);
                    Close.IsEnabled = false;

                    m_viewModel.ClearCountLogs();
                }
            });
        }

        /// <summary>
        /// Moving focus to Close and back to the text box after each key release makes a binding
        /// that updates on lost focus push the text to the view model, so validation runs while the
        /// user types.
        /// </summary>
        private void textBox_KeyUp(object sender, KeyEventArgs e)
        {
            Close.Focus();
            (sender as TextBox).Focus();
        }
    }
}
