/*
 * Runs a multi-step restore of counter configuration from a file onto units on the ceiling.
 * Opening starts a pre-check in ProcessControl, and the view model reports progress and completion
 * through events wired in the ViewModel setter. The result decides which pre-built buttons
 * ProcessControl offers. After Next, the user opens a file, compares counter counts, moves to the
 * ceiling plane, toggles units on both planes and confirms through one or two message boxes before
 * the view model restores the units. m_currentProcessState decides what Retry and Close do, and
 * ViewModel must be set before restoreGroundPlaneDialogOpening is called.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JaldeRix;
using PeopleCounterSetupTool.ViewModels.Restore;

namespace PeopleCounterSetupTool.UserControls
{
    public partial class RestoreGroundPlaneDialog : UserControl
    {
        /// <summary>
        /// Selects what ProcessRetry and ProcessClose act on: PRE_CHECK from each opening until a
        /// restore starts, and RESTORE from then on.
        /// </summary>
        private enum ProcessState
        {
            PRE_CHECK = 0,
            RESTORE = 1,
        }

        private ProcessState m_currentProcessState;
        private RestoreGroundPlaneDialogViewModel m_viewModel;
        /// <summary>
        /// Built once in the constructor and handed to ProcessControl.EndProcess as the choices
        /// shown when a step ends.
        /// </summary>
        private ProcessControlButton OKButton;
        private ProcessControlButton RetryButton;
        private ProcessControlButton CloseButton;
        private ProcessControlButton ProcessNextButton;

        /// <summary>
        /// False after each opening and set true as soon as a restore starts, whether or not that
        /// restore then passes.
        /// </summary>
        public bool ModelEdited { get; private set; }

        internal RestoreGroundPlaneDialogViewModel ViewModel
        {
            get
            {
                return m_viewModel;
            }
            set
            {
                m_viewModel = value;
                DataContext = m_viewModel;
                // Each assignment adds these handlers again and none are detached here, so
                // assigning the same view model twice would run each handler twice.
                if (value != null)
                {
                    m_viewModel.PreCheckCompleteEvent += PreCheckComplete;
                    m_viewModel.PreCheckProgressEvent += ProcessControl.UpdateProgress;
                    m_viewModel.RestoreUnitCompleteEvent += RestoreUnitComplete;
                    m_viewModel.RestoreUnitProgressEvent += ProcessControl.UpdateProgress;
                    groundPlaneCeiling.ViewModel = value.CeilingGroundPlane;
                    groundPlaneFile.ViewModel = value.FileGroundPlane;
                    // EndRestore closes the progress view and the overlay, separately from
                    // RestoreUnitComplete.
                    m_viewModel.EndRestore += () =>
                    {
                        ProcessControl.EndProcess();
                        modal.Visibility = Visibility.Collapsed;
                    };
                }
            }
        }

        public RestoreGroundPlaneDialog()
        {
            InitializeComponent();

            OKButton = new ProcessControlButton();
            OKButton.ButtonText = "OK";
            // OK only closes the progress view; its handler does nothing.
            OKButton.ProcessControlButtonEvent += () => { };
            OKButton.CloseOnClick = true;

            RetryButton = new ProcessControlButton();
            RetryButton.ButtonText = "Retry";
            RetryButton.ProcessControlButtonEvent += () => ProcessRetry();

            CloseButton = new ProcessControlButton();
            CloseButton.ButtonText = "Close";
            CloseButton.CloseOnClick = true;
            CloseButton.ProcessControlButtonEvent += () => ProcessClose();

            ProcessNextButton = new ProcessControlButton();
            ProcessNextButton.ButtonText = "Next";
            ProcessNextButton.CloseOnClick = true;
            ProcessNextButton.ProcessControlButtonEvent += () => ProcessNext();

            // Both planes share one handler; the control argument tells which plane's type
            // applies.
            groundPlaneCeiling.RestoreUnitClicked += RestoreUnit_Clicked;
            groundPlaneFile.RestoreUnitClicked += RestoreUnit_Clicked;
        }

        private void ProcessClose()
        {
            // After a failed pre-check, Close also closes the view model. After a restore, it only
            // dismisses the progress view and the overlay, leaving the dialog open.
            switch (m_currentProcessState)
            {
                case ProcessState.PRE_CHECK:
                    modal.Visibility = Visibility.Collapsed;
                    ProcessControl.EndProcess();
                    ViewModel.Close();
                    break;
                case ProcessState.RESTORE:
                    modal.Visibility = Visibility.Collapsed;
                    ProcessControl.EndProcess();
                    break;
            }
        }

        private void ProcessRetry()
        {
            switch (m_currentProcessState)
            {
                case ProcessState.PRE_CHECK:
                    // The progress view is restarted before the check so the new run's progress
                    // and result have a view to land in.
                    ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PRE_CHECK);
                    m_viewModel.StartPreCheck();
                    break;
                case ProcessState.RESTORE:
                    // RestoreData sets the state and the overlay again before restarting.
                    RestoreData();
                    break;
            }
        }

        private void ProcessNext()
        {
            // Reached from the Next button offered after a passed pre-check. It reveals the file
            // selection step and keeps the ceiling plane hidden until NextButton is pressed.
            modal.Visibility = Visibility.Collapsed;
            MainDisplay.Visibility = Visibility.Visible;
            RestoreSelection.Visibility = Visibility.Visible;
            groundPlaneCeiling.Visibility = Visibility.Collapsed;
        }

        private void RestoreUnit_Clicked(RestoreGroundPlaneControl control, RestoreUnitViewModel unit)
        {
            // Clicking a selected unit always deselects it. An unselected unit is selected only
            // when CanSelect allows it; otherwise the click does nothing.
            if (unit.IsSelected)
            {
                unit.IsSelected = false;
                // LED commands are skipped for units on the FILE plane and sent through
                // VirtualBlackfin for any other plane type.
                if (control.ViewModel.PlaneType != RestoreGroundPlaneViewModel.RestorePlaneType.FILE)
                {
                    unit.VirtualBlackfin.WriteTurnOffLEDs();
                }
                ViewModel.UnSelect(control.ViewModel.PlaneType, unit);
                return;
            }

            if (ViewModel.CanSelect(control.ViewModel.PlaneType, unit))
            {
                unit.IsSelected = true;
                if (control.ViewModel.PlaneType != RestoreGroundPlaneViewModel.RestorePlaneType.FILE)
                {
                    unit.VirtualBlackfin.WriteFlashLEDs();
                }
                ViewModel.Select(control.ViewModel.PlaneType, unit);
            }
        }

        private void PreCheckComplete(bool pass, int total, int unconfigured)
        {
            if (pass)
            {
                string message;
                // With total 4 and unconfigured 1, the message is 4, the found text, 1, the
                // unconfigured text, then the next text on a new line. With no unconfigured units,
                // the configured text takes the place of the count.
                if (unconfigured == 0)
                {
                    message = total.ToString() + " " + Translations.Resources.Translations.UPLOAD_DEVICES_FOUND + " " + Translations.Resources.Translations.UPLOAD_DEVICES_CONFIGURED + Environment.NewLine + Translations.Resources.Translations.UPLOAD_NEXT;
                }
                else
                {
                    message = total.ToString() + " " + Translations.Resources.Translations.UPLOAD_DEVICES_FOUND + " " + unconfigured.ToString() + " " + Translations.Resources.Translations.UPLOAD_DEVICES_UNCONFIGURED + Environment.NewLine + Translations.Resources.Translations.UPLOAD_NEXT;
                }
                // A pass offers only Next, and a failure offers Retry and Close.
                ProcessControl.EndProcess(message, ProcessNextButton, null);
                return;
            }
            ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_PRE_CHECK_FAILED, RetryButton, CloseButton);
        }

        private void RestoreUnitComplete(bool pass)
        {
            modal.Visibility = Visibility.Collapsed;
            if (pass)
            {
                // A failed restore offers only Close, which in RESTORE state dismisses the
                // progress view without closing the dialog.
                ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_RESTORE_PASSED, OKButton, null);
                return;
            }
            ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_RESTORE_FAILED, CloseButton, null);
        }

        public void restoreGroundPlaneDialogOpening()
        {
            // State is set and ProcessControl started before StartPreCheck, so progress and
            // completion events from the check find the process view already open.
            ModelEdited = false;
            groundPlaneCeiling.ViewModel.UpdateUOM();
            groundPlaneFile.ViewModel.UpdateUOM();
            // The main display stays hidden until the pre-check passes and Next is pressed.
            MainDisplay.Visibility = Visibility.Collapsed;
            m_currentProcessState = ProcessState.PRE_CHECK;
            ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PRE_CHECK);
            PreviousButton.IsEnabled = false;
            ConfirmGrid.Visibility = Visibility.Collapsed;
            m_viewModel.StartPreCheck();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // Hides the whole dialog, not just one step, then closes the view model.
            Visibility = Visibility.Collapsed;
            ViewModel.Close();
        }

        private void buttonRestore_Click(object sender, RoutedEventArgs e)
        {
            string messageboxProgram = Translations.Resources.Translations.RESTORE_MESSAGEBOX_PROGRAM;
            string messageboxClash = Translations.Resources.Translations.RESTORE_MESSAGEBOX_CLASH;
            string messageboxError = Translations.Resources.Translations.RESTORE_MESSAGEBOX_ERROR;

            // Without selected counters, only the error message is shown.
            if (m_viewModel.AreCountersSelected)
            {
                // The message box answers through a callback, so this method returns at once. The
                // rest of the decision runs when the user responds.
                ViewModel.ShowMessageBox(messageboxProgram, MessageBoxButton.OKCancel, false, (o, result) =>
                {
                    if (result != MessageBoxResult.OK)
                    {
                        return;
                    }

                    // Matching IDs go straight to restore. Otherwise a counter that both already
                    // exists and clashes blocks the restore, and any other case asks for a second
                    // confirmation.
                    if (m_viewModel.AreCountersTheSameID)
                    {
                        RestoreData();
                        return;
                    }

                    bool alreadyExists = false;
                    bool clash = false;
                    m_viewModel.DoesCounterAlreadyExits(out alreadyExists, out clash);
                    if (alreadyExists && clash)
                    {
                        ViewModel.ShowMessageBox(messageboxClash);
                        return;
                    }
                    RestoreWithNotice();
                });
                return;
            }

            ViewModel.ShowMessageBox(messageboxError);
        }

        private void RestoreWithNotice()
        {
            // Only OK restores; Cancel leaves the selection as it is.
            ViewModel.ShowMessageBox(Translations.Resources.Translations.RESTORE_MESSAGEBOX_ID_ERROR, MessageBoxButton.OKCancel, false, (o, result) =>
            {
                if (result == MessageBoxResult.OK)
                {
                    RestoreData();
                }
            });
        }

        private void RestoreData()
        {
            // Set before the restore can fail, so it reports that a restore was attempted, not
            // that it passed.
            ModelEdited = true;
            // In RESTORE state, Retry reruns this method and Close leaves the dialog open. The
            // modal overlay stays up until the restore ends.
            m_currentProcessState = ProcessState.RESTORE;
            modal.Visibility = Visibility.Visible;
            ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_RESTORE);
            m_viewModel.StartUnitRestore();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Moves from file selection to the ceiling plane and allows going back.
            RestoreSelection.Visibility = Visibility.Collapsed;
            groundPlaneCeiling.Visibility = Visibility.Visible;
            PreviousButton.IsEnabled = true;
        }

        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            PreviousButton.IsEnabled = false;
            ConfirmGrid.Visibility = Visibility.Collapsed;
            RestoreSelection.Visibility = Visibility.Visible;
            groundPlaneCeiling.Visibility = Visibility.Collapsed;
            // Going back hides the confirm area and calls Clear on the view model before the file
            // step is shown again.
            m_viewModel.Clear();
        }

        private void OpenFileButton_Click(object sender, RoutedEventArgs e)
        {
            string messageboxTotal = Translations.Resources.Translations.RESTORE_MESSAGEBOX_TOTAL;
            string messageboxFile = Translations.Resources.Translations.RESTORE_MESSAGEBOX_FILE;
            string messageboxNext = Translations.Resources.Translations.RESTORE_MESSAGEBOX_NEXT;
            string messageboxNextContinue = Translations.Resources.Translations.RESTORE_MESSAGEBOX_NEXT_CONTINUE;
            int countersInFile = 0;
            int countersOnCeiling = 0;

            try
            {
                // OpenRestoreFile reports the file and ceiling counter counts through out
                // parameters; they are used only on PASS.
                global::Helpers.FileOperations.RestoreResult result = m_viewModel.OpenRestoreFile(out countersInFile, out countersOnCeiling);
                if (result != global::Helpers.FileOperations.RestoreResult.PASS)
                {
                    ConfirmGrid.Visibility = Visibility.Collapsed;
                    // Results other than FAIL and FIRMWARE_FAIL hide the confirm area without
                    // showing any message.
                    if (result == global::Helpers.FileOperations.RestoreResult.FAIL)
                    {
                        ViewModel.ShowMessageBox(Translations.Resources.Translations.RESTORE_FILE_READ_FAIL);
                    }
                    else if (result == global::Helpers.FileOperations.RestoreResult.FIRMWARE_FAIL)
                    {
                        ViewModel.ShowMessageBox("Unable to perform restore. File was created using newer firmware.");
                    }
                    return;
                }

                ConfirmGrid.Visibility = Visibility.Visible;
                CountersInFileLabel.Text = countersInFile.ToString();
                CountersOnCeilingLabel.Text = countersOnCeiling.ToString();
                // With 3 on the ceiling and 5 in the file, the status is the total text, 3, a
                // comma, the file text, 5, then the next text. Equal counts show only the continue
                // text.
                if (countersInFile != countersOnCeiling)
                {
                    PostCheckStatus.Text = messageboxTotal + " " + countersOnCeiling.ToString() + ", " + messageboxFile + " " + countersInFile.ToString() + " " + messageboxNext;
                }
                else
                {
                    PostCheckStatus.Text = messageboxNextContinue;
                }
            }
            catch (RestoreGroundPlaneDialogViewModel.InvalidNetworkException)
            {
                // This catch must come before the general one, which would otherwise take the
                // network exception. Both catches hide the confirm area.
                ConfirmGrid.Visibility = Visibility.Collapsed;
                ViewModel.ShowMessageBox(Translations.Resources.Translations.RESTORE_MIXED_NETWORK_ERROR_MSG);
            }
            catch (Exception ex)
            {
                ConfirmGrid.Visibility = Visibility.Collapsed;
                // Any other failure shows the read-failed text followed by the exception message.
                ViewModel.ShowMessageBox(Translations.Resources.Translations.READ_FAILED + " " + ex.Message);
            }
        }
    }
}
