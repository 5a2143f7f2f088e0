/*
 * Drives a CAN I/O configuration panel through three device operations on its view model. It reads
 * the flash settings when the dialog opens, writes them when Program is clicked, and makes them
 * permanent when Permanent is clicked. Each operation starts a progress display in ProcessControl.
 * The view model reports progress and a pass/fail completion through events wired in the ViewModel
 * setter, and the matching handler ends the progress display with an OK button or with Retry and
 * Close buttons. m_processState records the last operation started so Retry can repeat it.
 * ViewModel must be assigned before OpenCANIOConfigDialog or any button is used, because every
 * path dereferences m_viewModel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using JaldeRix;
using PeopleCounterSetupTool.ViewModels;
using Strings = Translations.Resources.Translations;


namespace PeopleCounterSetupTool.UserControls
{
    public partial class CanIODialog : UserControl
    {
        #region Events

        /// <summary>
        /// A public delegate field rather than an event, so outside code can also replace or invoke
        /// it directly; every call in this class is guarded by a check that the control is
        /// collapsed.
        /// </summary>
        public Action DialogClosedEvent;

        #endregion Events

        #region Fields

        /// <summary>
        /// Reusable buttons handed to ProcessControl.EndProcess by the completion handlers; OK and
        /// Close are set to CloseOnClick, Retry is not.
        /// </summary>
        private ProcessControlButton OKButton;
        private ProcessControlButton RetryButton;
        private ProcessControlButton CloseButton;

        /// <summary>
        /// Starts as OPENING, the enum default, and is reset to OPENING on close, so a Retry after
        /// a failed open reads the settings again.
        /// </summary>
        private ProcessState m_processState;

        #endregion Fields


        public CanIODialog()
        {
            InitializeComponent();

            OKButton = new ProcessControlButton();
            OKButton.ButtonText = "OK";
            // An empty handler: OK has no work of its own beyond CloseOnClick.
            OKButton.ProcessControlButtonEvent += delegate() { };
            OKButton.CloseOnClick = true;

            RetryButton = new ProcessControlButton();

            RetryButton.ButtonText = "Retry";
            RetryButton.ProcessControlButtonEvent += delegate() { ProcessRetry(); };

            CloseButton = new ProcessControlButton();

            CloseButton.ButtonText = "Close";
            CloseButton.CloseOnClick = true;
            CloseButton.ProcessControlButtonEvent += delegate() { ProcessClose(); };

            // Stays hidden until OpenCANIOConfigDialog shows it.
            this.Visibility = System.Windows.Visibility.Hidden;
            // Passing null removes WPF's default error template, so validation errors on
            // TextBoxCounterName draw no red border adorner.
            Validation.SetErrorTemplate(TextBoxCounterName, null);
        }

        #region Properties

        private CANIOViewModel m_viewModel;
        internal CANIOViewModel ViewModel
        {
            get
            {
                return m_viewModel;
            }
            // Sets the binding context and subscribes the completion handlers, while all three
            // progress events go straight to ProcessControl.UpdateProgress. Each assignment adds
            // subscriptions to the new object without removing any from a previous one.
            set
            {
                DataContext = value;
                m_viewModel = value;
                m_viewModel.GetFlashTableCompleteEvent += m_viewModel_GetFlashTableCompleteEvent;
                m_viewModel.GetFlashTableProgressEvent += ProcessControl.UpdateProgress;
                m_viewModel.WriteFlashTableCompleteEvent += m_viewModel_WriteFlashTableCompleteEvent;
                m_viewModel.WriteFlashTableProgressEvent += ProcessControl.UpdateProgress;
                m_viewModel.MakePermanentCompleteEvent += m_viewModel_MakePermanentCompleteEvent;
                m_viewModel.MakePermanentProgressEvent += ProcessControl.UpdateProgress;
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Collapses the CANIO panel so the settings can be edited only after the read succeeds in
        /// m_viewModel_GetFlashTableCompleteEvent. m_processState is not set here, so Retry relies
        /// on it still being OPENING.
        /// </summary>
        public void OpenCANIOConfigDialog()
        {
            Visibility = System.Windows.Visibility.Visible;
            CANIO.Visibility = System.Windows.Visibility.Collapsed;
            ProcessControl.StartProcess(Strings.UPLOAD_OPENING);
            m_viewModel.GetFlashSettings();
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// The operations ProcessRetry can repeat: read the flash settings, write them, and make
        /// them permanent.
        /// </summary>
        private enum ProcessState
        {
            OPENING,
            PROGRAM,
            PERMANENT,
        }

        /// <summary>
        /// Success offers only OK, and failure offers Retry (MakePermanent again, via
        /// m_processState) and Close. The modal flag is cleared in both cases, after EndProcess.
        /// </summary>
        private void m_viewModel_MakePermanentCompleteEvent(bool pass)
        {
            if (pass)
            {
                ProcessControl.EndProcess(Strings.UPLOAD_PERMANENT_PASSED, OKButton, null);
            }
            else
            {
                ProcessControl.EndProcess(Strings.UPLOAD_PERMANENT_FAILED, RetryButton, CloseButton);
            }

            ViewModel.ModalVisible = false;
        }

        /// <summary>
        /// Same pattern as the permanent handler, but clears ModalVisible before ending the
        /// progress display.
        /// </summary>
        private void m_viewModel_WriteFlashTableCompleteEvent(bool pass)
        {
            ViewModel.ModalVisible = false;
            if (pass)
            {
                ProcessControl.EndProcess(Strings.UPLOAD_PROGRAM_PASSED, OKButton, null);
            }
            else
            {
                ProcessControl.EndProcess(Strings.UPLOAD_PROGRAM_FAILED, RetryButton, CloseButton);
            }
        }

        /// <summary>
        /// On success the panel appears and the progress display ends with no message or buttons.
        /// On failure ModalVisible is left unchanged here, and Retry reads again because
        /// m_processState is still OPENING.
        /// </summary>
        private void m_viewModel_GetFlashTableCompleteEvent(bool pass)
        {
            if (pass)
            {
                CANIO.Visibility = System.Windows.Visibility.Visible;
                ProcessControl.EndProcess();
                ViewModel.ModalVisible = false;
            }
            else
            {
                ProcessControl.EndProcess(Strings.UPLOAD_OPENING_FAILED, RetryButton, CloseButton);
            }
        }

        /// <summary>
        /// Runs from the Close progress button after a failure: it hides the settings panel but
        /// leaves the control itself visible and raises no DialogClosedEvent.
        /// </summary>
        private void ProcessClose()
        {
            ProcessControl.EndProcess();
            CANIO.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Restarts the operation named by m_processState, with its matching progress text.
        /// </summary>
        private void ProcessRetry()
        {
            switch (m_processState)
            {
                case ProcessState.OPENING:
                    ProcessControl.StartProcess(Strings.UPLOAD_OPENING);
                    m_viewModel.GetFlashSettings();
                    break;
                case ProcessState.PROGRAM:
                    ProcessControl.StartProcess(Strings.UPLOAD_PROGRAM);
                    m_viewModel.WriteFlashSettings();
                    break;
                case ProcessState.PERMANENT:
                    ProcessControl.StartProcess(Strings.UPLOAD_PERMANENT);
                    m_viewModel.MakePermanent();
                    break;
            }
        }

        #endregion Private Methods

        #region EventMethods

        private void buttonProgram_Click(object sender, RoutedEventArgs e)
        {
            int NumberofCounters;
            // Nothing happens if the pre-checks fail; when they pass, NumberofCounters comes back
            // through the out parameter.
            if (m_viewModel.PerformProgrammingPreChecks(out NumberofCounters))
            {
                // With counters present (e.g. 3), the user must first confirm CANIO_RESET_COUNTERS
                // and WriteFlashSettings receives true; with 0 it writes at once with false.
                // Cancel leaves everything unchanged.
                if (NumberofCounters > 0)
                {
                    
                    ViewModel.ShowMessageBox(Strings.CANIO_RESET_COUNTERS, MessageBoxButton.OKCancel, false, (sender2, result) =>
                    {
                        if (result == MessageBoxResult.OK)
                        {
                            ViewModel.ModalVisible = true;
                            ProcessControl.StartProcess(Strings.UPLOAD_PROGRAM);
                            // Recorded before the write starts so Retry after a failure repeats
                            // the write.
                            m_processState = ProcessState.PROGRAM;
                            m_viewModel.WriteFlashSettings(true);
                        }
                    });
                }
                else
                {
                    ViewModel.ModalVisible = true;
                    ProcessControl.StartProcess(Strings.UPLOAD_PROGRAM);
                    m_processState = ProcessState.PROGRAM;
                    m_viewModel.WriteFlashSettings(false);
                }
            }
        }

        private void buttonPermanent_Click(object sender, RoutedEventArgs e)
        {
            // Marked PERMANENT before starting so a failure's Retry calls MakePermanent again.
            ViewModel.ModalVisible = true;
            m_processState = ProcessState.PERMANENT;
            ProcessControl.StartProcess(Strings.UPLOAD_PERMANENT);
            m_viewModel.MakePermanent();
        }

        /// <summary>
        /// Warns according to progress: not yet programmed, programmed but not permanent, or both
        /// done, in which case it closes without asking.
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            string MSGProgram = Strings.CONFIG_DIALOG_MESSAGEBOX_PROGRAM;
            string MSGPermanent = Strings.CONFIG_DIALOG_MESSAGEBOX_PERMANENT;
            string MSGClose = Strings.CONFIG_DIALOG_MESSAGEBOX_CLOSE;

            if (!m_viewModel.Programmed)
            {
                ViewModel.ShowMessageBox(MSGProgram + Environment.NewLine + Environment.NewLine + MSGClose, MessageBoxButton.OKCancel, false, (sender2, result) =>
                {
                    if (result == MessageBoxResult.OK)
                    {
                        this.CANIO.Visibility = System.Windows.Visibility.Collapsed;
                        this.Visibility = System.Windows.Visibility.Collapsed;
                        // Setting Programmed on confirm means a later close skips this warning and
                        // moves on to the permanent check.
                        m_viewModel.Programmed = true;
                        if (DialogClosedEvent != null)
                        {
                            if (this.Visibility == Visibility.Collapsed)
                                DialogClosedEvent();
                        }
                    }
                });
            }
            else if (!m_viewModel.Permanent)
            {
                ViewModel.ShowMessageBox(MSGPermanent + Environment.NewLine + Environment.NewLine + MSGClose, MessageBoxButton.OKCancel, false, (sender2, result) =>
                {
                    if (result == MessageBoxResult.OK)
                    {
                        this.Visibility = System.Windows.Visibility.Collapsed;
                        this.CANIO.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    // Sits outside the OK check, but the visibility test means Cancel, with the
                    // control still visible, raises nothing.
                    if (DialogClosedEvent != null)
                    {
                        if (this.Visibility == Visibility.Collapsed)
                            DialogClosedEvent();
                    }
                });
            }
            else
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
                this.CANIO.Visibility = System.Windows.Visibility.Collapsed;
            }
            // Raises DialogClosedEvent for the direct-close branch; in the prompting branches it
            // fires here only if the control is already collapsed when ShowMessageBox returns.
            if (DialogClosedEvent != null)
            {
                if (this.Visibility == Visibility.Collapsed)
                    DialogClosedEvent();
            }
            // Reset so the next open and any Retry start again from the read step.
            m_processState = ProcessState.OPENING;
        }

        private void CheckBox_PullUp(object sender, RoutedEventArgs e)
        {
            CheckBox temp = sender as CheckBox;
            // IsChecked == true treats an unchecked or indeterminate box as false; with no
            // selected channel the click changes nothing.
            if (temp.IsChecked == true)
            {
                if (m_viewModel.SelectedChannel != null)
                    m_viewModel.SelectedChannel.EnablePullUp = true;
            }
            else
            {
                if (m_viewModel.SelectedChannel != null)
                    m_viewModel.SelectedChannel.EnablePullUp = false;
            }
        }

        /// <summary>
        /// Mirrors the check box into the view model's Enabled flag, with indeterminate counting as
        /// false.
        /// </summary>
        private void CheckBox_Enabled(object sender, RoutedEventArgs e)
        {
            CheckBox temp = sender as CheckBox;
            if (temp.IsChecked == true)
            {
                m_viewModel.Enabled = true;
            }
            else
            {
                m_viewModel.Enabled = false;
            }
        }

        #endregion EventMethods
    }
}
