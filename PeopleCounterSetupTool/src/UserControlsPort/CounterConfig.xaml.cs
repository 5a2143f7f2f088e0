/*
 * Runs the dialog for reading, programming, making permanent and restoring defaults on a counting
 * unit, showing a progress overlay while each long operation runs. configDialogOpening starts the
 * flow: it asks the view model for the unit's settings and only reveals the configuration dialog
 * when GetFlashTableComplete reports success. The buttons start view-model operations, and the
 * view model reports back through the progress and completion events subscribed in the ViewModel
 * setter. Each completion handler ends the overlay with a message and a choice of the shared OK,
 * Retry and Close buttons. m_processState records the last operation started so Retry can start it
 * again. ViewModel must be assigned before configDialogOpening or any button click, since all of
 * them dereference m_viewModel.
 */
using JaldeRix;
using PeopleCounterSetupTool.ViewModels;
using PeopleCounterSetupTool.Validators;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PeopleCounterSetupTool.UserControlsPort
{
    public partial class CounterConfig : UserControl
    {
        /// <summary>
        /// Raised when the control closes itself: the two defaults completion handlers pass true
        /// when their step fails, while ProcessClose and FinishDownload pass false.
        /// </summary>
        public event DialogClosed DialogClosedEvent;
        public delegate void DialogClosed(bool runWizard);
        /// <summary>
        /// Which long operation was started last, so that ProcessRetry can restart the same one. It
        /// is set by configDialogOpening, OnProgram, Permanent_Click and the confirmed branch of
        /// Default_Click; the save and reset operations have no state of their own.
        /// </summary>
        private enum ProcessState
        {
            OPENING,
            PROGRAM,
            PERMANENT,
            DEFAULT
        }

        private ProcessState m_processState;

        private CounterConfigViewModel m_viewModel = null;
        /// <summary>
        /// Every assignment adds all the handlers below to the new model and removes none, so
        /// assigning the same model twice would deliver each event twice.
        /// </summary>
        internal CounterConfigViewModel ViewModel
        {
            get
            {
                return m_viewModel;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException();

                m_viewModel = value;

                // tell the binding system about the viewmodel
                this.DataContext = m_viewModel;

                // wire em up
                m_viewModel.GetFlashTableCompleteEvent += new CounterConfigViewModel.GetFlashTableCompleteDelegate(GetFlashTableComplete);
                m_viewModel.GetFlashTableProgressEvent += new CounterConfigViewModel.GetFlashTableProgressDelegate(GetFlashTableProgress);

                m_viewModel.ProgramWorkerCompleteEvent += new CounterConfigViewModel.ProgramWorkerCompleteDelegate(ProgramWorkerComplete);
                m_viewModel.ProgramWorkerProgressEvent += new CounterConfigViewModel.ProgramWorkerProgressDelegate(ProgramWorkerProgress);

                m_viewModel.PermanentWorkerCompleteEvent += new CounterConfigViewModel.PermanentWorkerCompleteDelegate(PermanentWorkerComplete);
                m_viewModel.PermanentWorkerProgressEvent += new CounterConfigViewModel.PermanentWorkerProgressDelegate(PermanentWorkerProgress);

                m_viewModel.SaveNodeListWorkerCompleteEvent += new CounterConfigViewModel.SaveNodeListWorkerCompleteDelegate(SaveNodeListWorkerComplete);
                m_viewModel.SaveNodeListWorkerProgressEvent += new CounterConfigViewModel.SaveNodeListWorkerProgressDelegate(SaveNodeListWorkerProgress);

                m_viewModel.ResetErrorsAndWarningsWorkerCompleteEvent += new CounterConfigViewModel.ResetErrorsAndWarningsWorkerCompleteDelegate(ResetErrorsAndWarningsWorkerComplete);
                m_viewModel.ResetErrorsAndWarningsWorkerProgressEvent += new CounterConfigViewModel.ResetErrorsAndWarningsWorkerProgressDelegate(ResetErrorsAndWarningsWorkerProgress);

                // Defaults arrive in two parts: part 1 only acts on failure, and part 2 ends the
                // operation.
                m_viewModel.DefaultsPart1WorkerCompleteEvent += new CounterConfigViewModel.DefaultsPart1WorkerCompleteDelegate(DefaultsPart1WorkerComplete);
                m_viewModel.DefaultsPart2WorkerCompleteEvent += new CounterConfigViewModel.DefaultsPart2WorkerCompleteDelegate(DefaultsPart2WorkerComplete);
                // Video ID saving shares the same progress bar as the other operations.
                m_viewModel.SaveVideoIDsWorkerProgressEvent += new CounterConfigViewModel.SaveVideoIDsWorkerProgressDelegate(SaveVideoIDsWorkerProgressEvent);
                m_viewModel.DefaultsWorkerProgressEvent += new CounterConfigViewModel.DefaultsWorkerProgressDelegate(DefaultsWorkerProgress);


            }
        }

        // process control buttons
        ProcessControlButton OKButton;
        /// <summary>
        /// Retry never sets CloseOnClick; its handler restarts the operation through ProcessRetry.
        /// </summary>
        ProcessControlButton RetryButton;
        ProcessControlButton CloseButton;


        /// <summary>
        /// Builds the three process buttons once; every completion handler passes them to
        /// ProcessControl.EndProcess, so their handlers run whichever operation produced the
        /// message.
        /// </summary>
        public CounterConfig()
        {
            InitializeComponent();

            OKButton = new ProcessControlButton();
            OKButton.ButtonText = "OK";
            // OK does nothing in its own handler; dismissing the message relies entirely on
            // CloseOnClick.
            OKButton.ProcessControlButtonEvent += delegate()
            {
                return;
            };
            OKButton.CloseOnClick = true;


            RetryButton = new ProcessControlButton();
            RetryButton.ButtonText = "Retry";
            RetryButton.ProcessControlButtonEvent += () => { ProcessRetry(); };

            CloseButton = new ProcessControlButton();
            CloseButton.ButtonText = "Close";
            CloseButton.CloseOnClick = true;
            CloseButton.ProcessControlButtonEvent += () => { ProcessClose(); };
        }

        /// <summary>
        /// Reached from the Close button after a failed operation: it hides the dialog and the
        /// overlay, clears the wired flag and reports the close with false.
        /// </summary>
        private void ProcessClose()
        {
            ConfigDialog.Visibility = Visibility.Collapsed;
            if (this.modal.Visibility != Visibility.Collapsed)
            {
                this.modal.Visibility = Visibility.Collapsed;
            }
            UnWireTextChanged();
            if (this.DialogClosedEvent != null)
                this.DialogClosedEvent(false);
        }

        /// <summary>
        /// Restarts the operation recorded in m_processState with its own start message. For
        /// example, after a failed permanent write the state is PERMANENT, so Retry calls
        /// PermanentUnit again.
        /// </summary>
        private void ProcessRetry()
        {
            switch (m_processState)
            {
                case ProcessState.OPENING:
                    ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_OPENING);
                    m_viewModel.GetUnitSettings();
                    break;
                case ProcessState.PROGRAM:
                    ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PROGRAM);
                    m_viewModel.ProgramUnit();
                    break;
                case ProcessState.PERMANENT:
                    ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PERMANENT);
                    m_viewModel.PermanentUnit();
                    break;
                case ProcessState.DEFAULT:
                    ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_DEFAULT);
                    m_viewModel.DefaultUnit();
                    break;

            }
            // Sets the wired flag after every retry, whatever the state.
            WireUpTextChanged();
        }


        /// <summary>
        /// Completion of the settings read started by configDialogOpening. On success the dialog
        /// becomes visible and the overlay ends with no message; on failure Retry re-reads, because
        /// the state is OPENING.
        /// </summary>
        private void GetFlashTableComplete(bool pass)
        {
            if (pass)
            {
                ConfigDialog.Visibility = System.Windows.Visibility.Visible;
                ProcessControl.EndProcess();
            }
            else
            {
                ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_OPENING_FAILED, RetryButton, CloseButton);
            }
        }

        private void GetFlashTableProgress(int percent)
        {
            ProcessControl.UpdateProgress(percent);
        }


        /// <summary>
        /// When pass is false the program attempt failed outright and Retry or Close is offered.
        /// When pass is true the validation result picks the message and decides whether Close is
        /// usable afterwards.
        /// </summary>
        private void ProgramWorkerComplete(bool pass, WorldValidator.VALIDATION_RESULT result)
        {
            if (pass)
            {
                switch (result)
                {
                    // For these results, and for any unlisted one, this handler leaves the overlay
                    // and the modal layer as they are.
                    case WorldValidator.VALIDATION_RESULT.FAIL_X:
                    case WorldValidator.VALIDATION_RESULT.FAIL_Y:
                    case WorldValidator.VALIDATION_RESULT.FAIL_HEIGHT:
                        break;
                    // A blocking rule failure shows only OK and keeps Close disabled, so the user
                    // must correct the values and program again.
                    case WorldValidator.VALIDATION_RESULT.FAIL_UNIQUE:
                        this.modal.Visibility = Visibility.Collapsed;
                        ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_RULE_FAIL_UNIQUE, OKButton, null);
                        Close.IsEnabled = false;
                        break;
                    case WorldValidator.VALIDATION_RESULT.FAIL_UNCONFIGURED:
                        this.modal.Visibility = Visibility.Collapsed;
                        ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_RULE_FAIL_127, OKButton, null);
                        Close.IsEnabled = false;
                        break;
                    // Warnings still show a message but re-enable Close, so the user may leave
                    // with the values as programmed.
                    case WorldValidator.VALIDATION_RESULT.WARNING_GAP:
                        this.modal.Visibility = Visibility.Collapsed;
                        ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_RULE_FAIL_FAR_APART, OKButton, null);
                        Close.IsEnabled = true;
                        break;
                    case WorldValidator.VALIDATION_RESULT.WARNING:
                        this.modal.Visibility = Visibility.Collapsed;
                        ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_WARNING, OKButton, null);
                        Close.IsEnabled = true;
                        break;
                    case WorldValidator.VALIDATION_RESULT.FAIL_MINOVERLAP:
                        this.modal.Visibility = Visibility.Collapsed;
                        ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_RULE_FAIL_TOO_CLOSE, OKButton, null);
                        Close.IsEnabled = false;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_PROGRAM_FAILED, RetryButton, CloseButton);
            }
        }

        private void ProgramWorkerProgress(int percent)
        {
            ProcessControl.UpdateProgress(percent);
        }

        /// <summary>
        /// Whether the write passes or fails, the modal layer is hidden and Close becomes usable
        /// again afterwards.
        /// </summary>
        private void PermanentWorkerComplete(bool pass)
        {
            if (pass)
            {
                ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_PERMANENT_PASSED, OKButton, null);
            }
            else
            {
                ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_PERMANENT_FAILED, RetryButton, CloseButton);
            }
            this.modal.Visibility = Visibility.Collapsed;
            Close.IsEnabled = true;

        }
        private void PermanentWorkerProgress(int percent)
        {
            ProcessControl.UpdateProgress(percent);
        }
        private void SaveVideoIDsWorkerProgressEvent(int percent)
        {
            ProcessControl.UpdateProgress(percent);
        }
        /// <summary>
        /// The modal layer is hidden on every outcome. On success the message depends on the
        /// warnings flag, Close is enabled, and the reset-errors button becomes usable. On failure
        /// Close keeps whatever state it had; OnProgram leaves it disabled.
        /// </summary>
        private void SaveNodeListWorkerComplete(bool pass, bool warnings)
        {
            this.modal.Visibility = Visibility.Collapsed;
            if (pass)
            {
                if (warnings)
                {
                    ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_WARNING, OKButton, null);
                    Close.IsEnabled = true;
                }
                else
                {
                    ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_PROGRAM_PASSED, OKButton, null);
                    Close.IsEnabled = true;
                }
                
                buttonResetErrors.IsEnabled = true; 
            }
            else
            {
                ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_PROGRAM_FAILED, RetryButton, CloseButton);
            }
        }
        private void SaveNodeListWorkerProgress(int percent)
        {
            ProcessControl.UpdateProgress(percent);
        }
        private void ResetErrorsAndWarningsWorkerComplete(bool pass)
        {
        }
        private void ResetErrorsAndWarningsWorkerProgress(int percent)
        {
        }
        /// <summary>
        /// Success does nothing here and waits for part 2. Failure ends the overlay without a
        /// message, hides the whole control and reports the close with true.
        /// </summary>
        private void DefaultsPart1WorkerComplete(bool pass)
        {
            if (!pass)
            {
                ProcessControl.EndProcess();
                Close.IsEnabled = false;
                this.modal.Visibility = Visibility.Collapsed;
                this.Visibility = Visibility.Collapsed;
                if (this.DialogClosedEvent != null)
                    this.DialogClosedEvent(true);

            }
        }
        /// <summary>
        /// On success Close is enabled only when the view model's Board equals the one name tested
        /// below, which also gets its own passed message. Failure ends the overlay silently, hides
        /// the control and reports true, like part 1.
        /// </summary>
        private void DefaultsPart2WorkerComplete(bool pass)
        {
            this.modal.Visibility = Visibility.Collapsed;
            if (pass)
            {
                if (ViewModel.Board == "ValCam")
                { 
                    ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_DEFAULT_PASSED_VALCAM, OKButton, null);
                    Close.IsEnabled = true;
                }
                else
                {
                    ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_DEFAULT_PASSED, OKButton, null);
                    Close.IsEnabled = false;
                }
            }
            else
            {
                ProcessControl.EndProcess();
                Close.IsEnabled = false;
                this.Visibility = Visibility.Collapsed;
                if (this.DialogClosedEvent != null)
                    this.DialogClosedEvent(true);
            }
        }
        private void DefaultsWorkerProgress(int percent)
        {
            ProcessControl.UpdateProgress(percent);
        }

        /// <summary>
        /// LEDs are turned off, the unit is reset, position warnings are cleared and the wired flag
        /// is dropped before any question is asked. So a Cancel answer leaves the dialog open with
        /// those steps already done. Three paths follow: not programmed, programmed but not
        /// permanent, or both, which closes without asking.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            string b_Program;
            string b_Permanent;
            string b_Close;

            m_viewModel.TurnOffLEDS();
            m_viewModel.ResetVirtualBlackfin();

            b_Program = Translations.Resources.Translations.CONFIG_DIALOG_MESSAGEBOX_PROGRAM;
            b_Permanent = Translations.Resources.Translations.CONFIG_DIALOG_MESSAGEBOX_PERMANENT;
            b_Close = Translations.Resources.Translations.CONFIG_DIALOG_MESSAGEBOX_CLOSE;

            // If there are stored active crossing points, and the user hasnt clicked
            // on the accept crossing points button, then there _may_ be issues.  
            m_viewModel.ClearPositionWarnings();

            // If the user clicks close before reading or writing to the unit, ask them to save.
            UnWireTextChanged();
            // The first check wins: an unprogrammed unit gets the program reminder even if it is
            // also not permanent.
            if (m_viewModel.Programmed == false)
                this.ViewModel.ShowMessageBox(b_Program + Environment.NewLine + Environment.NewLine + b_Close, System.Windows.MessageBoxButton.OKCancel, false,
                    delegate(object o, MessageBoxResult r)
                    {
                        // If the user has clicked ok, close and change the UI state to the Hardware page.
                        if (r == MessageBoxResult.OK)
                        {
                            // we're closing
                            ConfigDialog.Visibility = System.Windows.Visibility.Collapsed;
                            this.Visibility = Visibility.Collapsed;

                            // Only this path clears the programmed flag; the permanent path keeps
                            // it.
                            m_viewModel.ClearProgrammedFlag();

                            // Finish (should really be FinishCalibration)
                            FinishDownload();
                        }
                    });
            else if (m_viewModel.Permanent == false)
                this.ViewModel.ShowMessageBox(b_Permanent + Environment.NewLine + Environment.NewLine + b_Close, System.Windows.MessageBoxButton.OKCancel, false,
                    delegate(object o, MessageBoxResult r)
                    {
                        // If the user has clicked ok, close and change the UI state to the Hardware page.
                        if (r == MessageBoxResult.OK)
                        {
                            // we're closing
                            this.Visibility = Visibility.Collapsed;
                            // The order matches the other paths: the control is collapsed before
                            // FinishDownload, which checks that visibility.
                            ConfigDialog.Visibility = System.Windows.Visibility.Collapsed;

                            // Finish (should really be FinishCalibration)
                            FinishDownload();
                        }
                    });
            else
            {
                // we're closing
                this.Visibility = Visibility.Collapsed;
                ConfigDialog.Visibility = System.Windows.Visibility.Collapsed;
                // Closing directly needs no confirmation because the unit is both programmed and
                // permanent.
                FinishDownload();
            }

        }

        /// <summary>
        /// Clears the red validation marking from TextBoxes that are direct children of Configure;
        /// nested boxes are not visited. The cast assumes every such box has a SolidColorBrush
        /// background; any other brush yields null and the Color read throws. The close is reported
        /// only if the control is already collapsed, which every caller in this class does first.
        /// </summary>
        private void FinishDownload()
        {
            foreach (UIElement c in Configure.Children)
            {
                if (c is TextBox)
                {
                    TextBox t = c as TextBox;
                    Color color = (t.Background as System.Windows.Media.SolidColorBrush).Color;
                    if (color == Colors.Red)
                    {
                        t.Background = new SolidColorBrush(Colors.White);
                    }
                }
            }

            // The visibility check keeps the close from being reported while the control is still
            // shown.
            if (this.DialogClosedEvent != null && this.Visibility == System.Windows.Visibility.Collapsed)
                this.DialogClosedEvent(false);
        }

        /// <summary>
        /// Paints a control red when a binding validation error is added and white when it is
        /// removed; red is the exact colour FinishDownload later looks for. The source is assumed
        /// to be a Control; anything else gives null and throws.
        /// </summary>
        private void grid_BindingValidationError(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
            {
                Control control = e.OriginalSource as Control;
                control.Background = new SolidColorBrush(Colors.Red);
            }
            else
           if (e.Action == ValidationErrorEventAction.Removed)
            {
                Control control = e.OriginalSource as Control;
                control.Background = new SolidColorBrush(Colors.White);
            }
        }

        /// <summary>
        /// The modal layer blocks the dialog and Close is disabled until a completion handler
        /// re-enables them.
        /// </summary>
        private void OnProgram(object sender, RoutedEventArgs e)
        {
            this.modal.Visibility = Visibility.Visible;
            m_processState = ProcessState.PROGRAM;
            ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PROGRAM);
            Close.IsEnabled = false;
            m_viewModel.ProgramUnit();
        }
        /// <summary>
        /// Same pattern as OnProgram for the permanent write, plus setting the wired flag straight
        /// away.
        /// </summary>
        private void Permanent_Click(object sender, RoutedEventArgs e)
        {
            this.modal.Visibility = Visibility.Visible;
            m_processState = ProcessState.PERMANENT;
            ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PERMANENT);
            Close.IsEnabled = false;
            m_viewModel.PermanentUnit();
            WireUpTextChanged();
        }

        /// <summary>
        /// Asks for confirmation and resets errors and warnings on the unit only when OK is chosen.
        /// The button is enabled after a successful save in SaveNodeListWorkerComplete.
        /// </summary>
        private void buttonResetErrors_Click(object sender, RoutedEventArgs e)
        {
            string b = Translations.Resources.Translations.CONFIG_DIALOG_MESSAGEBOX_RESET_ERRORS;
            string caption = Translations.Resources.Translations.CONFIG_DIALOG_MESSAGEBOX_RESET_ERRORS_TITLE;
            m_viewModel.ShowMessageBox(b, System.Windows.MessageBoxButton.OKCancel, false, delegate(object o, MessageBoxResult r)
            {
                // If the user has clicked ok, reset the errors and warnings on the device.
                if (r == MessageBoxResult.OK)
                {
                    m_viewModel.ResetErrorsAndWarnings();
                }
            });
            // Runs whatever the user answers.
            WireUpTextChanged();
        }
        /// <summary>
        /// The modal layer is hidden while the question is shown and only shown again if the user
        /// confirms. Cancel leaves the state, overlay and Close untouched.
        /// </summary>
        private void Default_Click(object sender, RoutedEventArgs e)
        {
            string b = Translations.Resources.Translations.CONFIG_DIALOG_MESSAGEBOX_DEFAULT;
            string caption = Translations.Resources.Translations.CONFIG_DIALOG_MESSAGEBOX_DEFAULT_TITLE;
            this.modal.Visibility = Visibility.Collapsed;
            m_viewModel.ShowMessageBox(b, System.Windows.MessageBoxButton.OKCancel, false, delegate(object o, MessageBoxResult r)
            {
                // If the user has clicked ok, restore the unit's default settings.
                if (r == MessageBoxResult.OK)
                {
                    m_processState = ProcessState.DEFAULT;
                    this.modal.Visibility = Visibility.Visible;
                    ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_DEFAULT);
                    Close.IsEnabled = false;
                    m_viewModel.DefaultUnit();
                }
            });
            // Like the reset button, this runs regardless of the answer.
            WireUpTextChanged();
        }

        /// <summary>
        /// Entry point each time the dialog is shown. The configuration panel stays collapsed until
        /// the settings read succeeds, and Close is enabled so the user can leave even if the read
        /// fails.
        /// </summary>
        public void configDialogOpening()
        {
            Close.IsEnabled = true;
            this.Visibility = Visibility.Visible;
            ConfigDialog.Visibility = Visibility.Collapsed;
            m_processState = ProcessState.OPENING;
            ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_OPENING);

            //Set Units
            if (Global.GlobalData.CurrentUnitsOfMeasurement == JaldeRix.UnitOfMeasurement.METRE)
            {
                textboxHeightUnitsCM.Visibility = Visibility.Visible;
                textboxXYUnitsCM.Visibility = Visibility.Visible;
                textboxHeightUnitsINCH.Visibility = Visibility.Collapsed;
                textboxXYUnitsINCH.Visibility = Visibility.Collapsed;
            }
            else
            {
                textboxHeightUnitsCM.Visibility = Visibility.Collapsed;
                textboxXYUnitsCM.Visibility = Visibility.Collapsed;
                textboxHeightUnitsINCH.Visibility = Visibility.Visible;
                textboxXYUnitsINCH.Visibility = Visibility.Visible;
            }


            // LEDs are turned on here and turned off again in Close_Click.
            m_viewModel.TurnOnLEDS();
            m_viewModel.GetUnitSettings();
            UnWireTextChanged();

        }

        /// <summary>
        /// With a TextBox's default LostFocus update trigger, briefly moving focus to Close and
        /// back pushes the typed text into the bound property after each key. This only has an
        /// effect while Close can take focus.
        /// </summary>
        void textBox_KeyUp(object sender, KeyEventArgs e)
        {
            Close.Focus();
            (sender as TextBox).Focus();

        }

        /// <summary>
        /// Pushes a TextBox's text to its bound source on every change, so validation and the view
        /// model follow each keystroke. Controls that are not TextBoxes, or that have no Text
        /// binding, are ignored.
        /// </summary>
        void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox)
            {
                TextBox tb = sender as TextBox;
                System.Windows.Data.BindingExpression bindingExpr = tb.GetBindingExpression(TextBox.TextProperty);
                if (bindingExpr != null)
                {
                    bindingExpr.UpdateSource();
                }
            }
        }

        #region IsWired Management

        /// <summary>
        /// A flag only: WireUpTextChanged sets it and UnWireTextChanged clears it, and nothing else
        /// in this class reads it.
        /// </summary>
        bool _Wired;
        /// <summary>
        /// The guard makes repeated calls set the flag only once.
        /// </summary>
        void WireUpTextChanged()
        {
            if (!_Wired)
            {

                _Wired = true;
            }
        }
        /// <summary>
        /// Called on opening, on closing through ProcessClose and in Close_Click, so each new
        /// session starts with the flag cleared.
        /// </summary>
        void UnWireTextChanged()
        {
            _Wired = false;
        }
        #endregion
    }
}
