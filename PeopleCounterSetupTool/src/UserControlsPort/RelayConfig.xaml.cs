/*
 * Runs a relay setup dialog over a view model that reads, writes and makes permanent a relay flash
 * table on a group of devices. Opening reads the table first. A successful read shows the Config
 * panel. If the relay rules fail, a node-config sub-dialog opens instead, and it can pick a new
 * relay master. Buttons start view model operations and set m_processState so a Retry can repeat
 * the failed step. The view model's progress and complete events drive ProcessControl and the
 * modal overlay. ViewModel must be set before OpenRelayConfigDialog is called, because that setter
 * subscribes every handler and the methods dereference m_viewModel. DialogClosedEvent reports
 * whether the master was changed during the session.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using PeopleCounterSetupTool.Models;
using JaldeRix;
using PeopleCounterSetupTool.ViewModels;
using PeopleCounterSetupTool.Validators;
using WPFButton = System.Windows.Controls.Button;
using WPFPanel = System.Windows.Controls.Panel;

namespace PeopleCounterSetupTool.UserControlsPort
{
    /// <summary>
    /// Interaction logic for RelayConfig.xaml
    /// </summary>
    public partial class RelayConfig : UserControl
    {
        #region Private variables

        public bool modelOpen;
        private RelayViewModel m_viewModel;
        /// <summary>
        /// Holds the step now in progress so ProcessRetry can repeat it. It is set to OPENING on
        /// open and close, and to PROGRAM or PERMANENT by the matching button handler just before
        /// the view model call.
        /// </summary>
        private ProcessState m_processState;
        /// <summary>
        /// Becomes true only when the node-config dialog completes and a new relay master is
        /// written. It is reset on each open and passed out through DialogClosedEvent.
        /// </summary>
        private bool m_masterChanged;
        
        /// <summary>
        /// These three buttons are built once in the constructor and handed to
        /// ProcessControl.EndProcess as the choices offered after a step ends.
        /// </summary>
        private ProcessControlButton OKButton;
        private ProcessControlButton RetryButton;
        private ProcessControlButton CloseButton;

        /// <summary>
        /// When true, completing the node-config write closes this whole control, and a successful
        /// read does not reveal the Config panel.
        /// </summary>
        private bool CloseOnNodeConfig;

        private enum ProcessState
        {
            OPENING = 0,
            PROGRAM = 1,
            PERMANENT = 2,
        }

        #endregion

        #region Events

        /// <summary>
        /// The argument is the value of m_masterChanged when the dialog closes.
        /// </summary>
        public delegate void DialogClosed(bool masterChanged);
        public event DialogClosed DialogClosedEvent;
        #endregion

        #region Properties

        /// <summary>
        /// The virtual group model
        /// </summary>
        internal RelayViewModel ViewModel
        {
            get
            {
                return m_viewModel;
            }
            // Rejects null with ArgumentNullException, makes the view model the binding source,
            // then wires its events. All three progress events feed ProcessControl.UpdateProgress
            // directly.
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }

                m_viewModel = value;

                // databind
                DataContext = m_viewModel;

                // events
                m_viewModel.GetFlashTableCompleteEvent += GetFlashTableComplete;
                m_viewModel.GetFlashTableProgressEvent += ProcessControl.UpdateProgress;
                m_viewModel.WriteFlashTableCompleteEvent += WriteFlashTableComplete;
                m_viewModel.WriteFlashTableProgressEvent += ProcessControl.UpdateProgress;
                m_viewModel.MakePermanentCompleteEvent += MakePermanentComplete;
                m_viewModel.MakePermanentProgressEvent += ProcessControl.UpdateProgress;
                // A progress value of 0 marks the start of the node-config write, so it opens a
                // fresh progress display; any other value only advances it.
                m_viewModel.NodeConfigProgressEvent += delegate(int i)
                {
                    if (i == 0)
                    {
                        ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PROGRAM);
                    }
                    else
                    {
                        ProcessControl.UpdateProgress(i);
                    }
                };
                // A failed write is reported first. Completion is then handled the same way whether
                // the write passed or failed, as the units were read back either way.
                m_viewModel.NodeConfigCompleteEvent += delegate(bool pass)
                {
                    if (!pass)
                        m_viewModel.ShowMessageBox(Translations.Resources.Translations.UPLOAD_PROGRAM_FAILED);
                    // In close mode the control, its progress display and Config panel are all
                    // hidden and the close event fires. Otherwise only the progress display and
                    // overlay are cleared, leaving the Config panel in use.
                    if (CloseOnNodeConfig)
                    {
                        Visibility = Visibility.Collapsed;
                        ProcessControl.EndProcess();
                        Config.Visibility = Visibility.Collapsed;
                        if (DialogClosedEvent != null)
                        {
                            DialogClosedEvent(m_masterChanged);
                        }   
                    }
                    else
                    {
                        ProcessControl.EndProcess();
                        modal.Visibility = Visibility.Collapsed;
                    }
                };

            }
        }
        #endregion

        #region Functions

        /// <summary>
        /// this handles the call back from the view model
        /// </summary>
        /// <param name="pass"></param>
        private void GetFlashTableComplete(bool pass)
        {
            // On a successful read the progress display ends and the node-config dialog's own
            // overlay is hidden before any relay checks run.
            if (pass)
            {
                // configuration node init
                ProcessControl.EndProcess();
                relayNodeConfigDialog.modal.Visibility = Visibility.Collapsed;

                if (!CloseOnNodeConfig)
                {
                    Config.Visibility = Visibility.Visible;
                }

                // early exit if a newer device doesn't have a relay
                if (BuildVersionValidator.BuildRevisionGreaterThan(ViewModel.Model.CurrentVirtualBlackfinGroup.Master.Build, BuildVersionValidator.CANIOSupportMinBuildVersion) && !ViewModel.RelayPresent)
                {
                    // A master above the CAN I/O minimum build that reports no relay has nothing
                    // to check, so the overlay is cleared and the rule check is skipped.
                    modal.Visibility = Visibility.Collapsed;
                    return;
                }

                // check if we need to open a node config dialog
                if (RelayValidator.CheckRelayRulesHelper(ViewModel.Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins) != RelayValidator.RELAY_CHECK_RESULT.PASS)
                {
                    // Any result other than PASS from the rule check over all devices in the group
                    // keeps the overlay up and asks the user to choose a relay node. The choice
                    // returns through the handler wired in the constructor.
                    modal.Visibility = Visibility.Visible;
                    relayNodeConfigDialog.OpenRelayNodeConfigDialog(m_viewModel.Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins);
                }
                else
                {
                    modal.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // m_processState is still OPENING here, so Retry reissues GetFlashSettings.
                ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_OPENING_FAILED, RetryButton, CloseButton);
            }
        }

        /// <summary>
        /// this handles the call back from the view model
        /// </summary>
        /// <param name="pass"></param>
        private void WriteFlashTableComplete(bool pass)
        {
            // The overlay is removed before the outcome is shown, so it clears whether the write
            // passed or failed.
            modal.Visibility = Visibility.Collapsed;

            if (pass)
            {
                // On a pass only OK is offered. Its handler is empty and CloseOnClick dismisses
                // the display.
                ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_PROGRAM_PASSED, OKButton, null);
            }
            else
            {
                ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_PROGRAM_FAILED, RetryButton, CloseButton);
            }
        }

        /// <summary>
        /// Follows the same pattern as WriteFlashTableComplete, but here the overlay is cleared
        /// after the outcome is shown.
        /// </summary>
        private void MakePermanentComplete(bool pass)
        {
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

        #endregion

        /// <summary>
        /// constructor
        /// </summary>
        public RelayConfig()
        {
            InitializeComponent();

            // OK does nothing beyond closing the process display, which is done through
            // CloseOnClick.
            OKButton = new ProcessControlButton();
            OKButton.ButtonText = "OK";
            OKButton.ProcessControlButtonEvent += delegate
            {

            };
            OKButton.CloseOnClick = true;

            // Retry leaves CloseOnClick unset and reruns whichever step m_processState names.
            RetryButton = new ProcessControlButton();
            RetryButton.ButtonText = "Retry";
            RetryButton.ProcessControlButtonEvent += delegate
            {
                ProcessRetry();
            };

            // Close dismisses the process display and then hides the Config panel through
            // ProcessClose.
            CloseButton = new ProcessControlButton();
            CloseButton.ButtonText = "Close";

            CloseButton.CloseOnClick = true;
            CloseButton.ProcessControlButtonEvent += delegate
            {
                ProcessClose();
            };

            m_masterChanged = false;

            // The control starts hidden, and OpenRelayConfigDialog is what shows it.
            Visibility = Visibility.Collapsed;

             // If the node-config dialog completes, its selected device becomes the relay master
             // for the current group, with the overlay kept up. The view model's NodeConfig events
             // then report progress and completion. On cancel, only the overlay is cleared.
             relayNodeConfigDialog.DialogClosedEvent += delegate(bool completed)
             {
                 if (completed)
                 {
                     ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PROGRAM);
                     modal.Visibility = Visibility.Visible;
                     m_viewModel.SetRelayMasterCurrentGroup(relayNodeConfigDialog.ViewModel.SelectedDevice.VirtualBlackfin);
                     m_masterChanged = true;
                 }
                 else
                 {
                     modal.Visibility = Visibility.Collapsed;
                 }
             };
        }

        /// <summary>
        /// Ends the process and hides the Config panel, then raises the close event. Unlike
        /// CloseClicked, it leaves the control's own Visibility unchanged.
        /// </summary>
        private void ProcessClose()
        {
            ProcessControl.EndProcess();
            Config.Visibility = Visibility.Collapsed;
            // if DialogClosedEvent is assigned, trigger event
            if (DialogClosedEvent != null)
            {
                DialogClosedEvent(m_masterChanged);
            }
        }

        /// <summary>
        /// Each case restarts the progress display with that step's text and reissues the same view
        /// model call. That call's complete event leads back to the matching completion handler.
        /// </summary>
        private void ProcessRetry()
        {
            switch (m_processState)
            {
                case ProcessState.OPENING:
                    {
                        ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_OPENING);
                        m_viewModel.GetFlashSettings();
                        break;
                    }
                case ProcessState.PROGRAM:
                    {
                        ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PROGRAM);
                        m_viewModel.WriteFlashSettings();
                        break;
                    }
                case ProcessState.PERMANENT:
                    {
                        ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PERMANENT);
                        m_viewModel.MakePermanent();
                        break;
                    }
            }
        }

        /// <summary>
        /// the user clicked the program button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ProgramClicked(object sender, RoutedEventArgs e)
        {
            // Check validation
            if (!m_viewModel.ValidateValues())
            {
                m_viewModel.ShowMessageBox("You must correct the highlighted fields before continuing");
                return;
            }
            // If counter validation fails, this control returns without showing a message of its
            // own.
            if (!m_viewModel.ValidateCounters())
            {
                return;
            }

            // Start process state
            modal.Visibility = Visibility.Visible;
            ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PROGRAM);

            // The state is recorded before the write so a failed write's Retry calls
            // WriteFlashSettings again.
            m_processState = ProcessState.PROGRAM;
            m_viewModel.WriteFlashSettings();
        }

        /// <summary>
        /// user clicked the make permanent button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void PermanentClicked(object sender, RoutedEventArgs e)
        {
            // Check validation
            if (!m_viewModel.ValidateValues())
            {
                m_viewModel.ShowMessageBox("You must correct the highlighted fields before continuing");
                return;
            }

            // Start process state
            modal.Visibility = Visibility.Visible;
            // Only ValidateValues guards this step; ValidateCounters is not checked here.
            m_processState = ProcessState.PERMANENT;

            ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PERMANENT);
            m_viewModel.MakePermanent();
        }

        /// <summary>
        /// close the config dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void CloseClicked(object sender, RoutedEventArgs e)
        {
            string messageString1 = Translations.Resources.Translations.CONFIG_DIALOG_MESSAGEBOX_PROGRAM;           
            string messageString2 = Translations.Resources.Translations.CONFIG_DIALOG_MESSAGEBOX_PERMANENT;
            string messageStringClose = Translations.Resources.Translations.CONFIG_DIALOG_MESSAGEBOX_CLOSE;


            // There are three cases. If the table is not programmed, or programmed but not
            // permanent, the user must confirm the close. If it is permanent, the control hides at
            // once.
            if (!m_viewModel.Programmed)
            {
                // OK hides the control and marks the table as programmed. Cancel leaves it
                // visible, so the Visibility check inside the callback raises the close event only
                // after OK.
                m_viewModel.ShowMessageBox(messageString1 + Environment.NewLine + Environment.NewLine + messageStringClose, MessageBoxButton.OKCancel, false, delegate(object o, MessageBoxResult r)
                {
                    if (r == MessageBoxResult.OK)
                    {
                        Config.Visibility = Visibility.Collapsed;
                        Visibility = Visibility.Collapsed;
                        m_viewModel.Programmed = true;
                    }

                    if (DialogClosedEvent != null && Visibility == Visibility.Collapsed)
                    {
                        DialogClosedEvent(m_masterChanged);
                    }
                });
            }
            else if (!m_viewModel.Permanent)
            {
                m_viewModel.ShowMessageBox(messageString2 + Environment.NewLine + Environment.NewLine + messageStringClose, MessageBoxButton.OKCancel, false, delegate(object o, MessageBoxResult r)
                {
                    if (r == MessageBoxResult.OK)
                    {
                        Visibility = Visibility.Collapsed;
                        Config.Visibility = Visibility.Collapsed;
                    }

                    if (DialogClosedEvent != null && Visibility == Visibility.Collapsed)
                    {
                        DialogClosedEvent(m_masterChanged);
                    }
                });
            }
            else
            {
                Visibility = Visibility.Collapsed;
                Config.Visibility = Visibility.Collapsed;
            }

            // In the direct-close branch the control is already collapsed, so the event fires
            // here. In the message box branches it fires here only if Visibility is already
            // collapsed when ShowMessageBox returns.
            if (DialogClosedEvent != null && Visibility == Visibility.Collapsed)
            {
                DialogClosedEvent(m_masterChanged);
            }   

            // The state returns to OPENING so a later open or Retry starts from the read step.
            m_processState = ProcessState.OPENING;
        }

        /// <summary>
        /// This function opens up the relay configuration dialog
        /// </summary>
        /// <param name="closeOnNodeConfig"></param>
        /// <param name="cancelEnabled"></param>
        public void OpenRelayConfigDialog(bool closeOnNodeConfig, bool cancelEnabled)
        {
            // The control is shown with Config hidden until the read succeeds. The cancel flag is
            // passed to the node-config dialog's Cancel button, and the read result arrives in
            // GetFlashTableComplete.
            CloseOnNodeConfig = closeOnNodeConfig;
            Visibility = Visibility.Visible;
            Config.Visibility = Visibility.Collapsed;
            relayNodeConfigDialog.btnCancel.IsEnabled = cancelEnabled;
            
            ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_OPENING);

            m_masterChanged = false;
            m_processState = ProcessState.OPENING;
            m_viewModel.GetFlashSettings();
        }

        /// <summary>
        /// Returns true when any relay counter has FailedValidation set, so true means invalid. It
        /// stops at the first such counter and returns false for an empty list.
        /// </summary>
        private bool CheckIfPulseWidthsValidate()
        {
            bool isInValid = false;
            for (int i = 0; i < m_viewModel.RelayCounters.Count; i++)
            {
                    if (m_viewModel.RelayCounters[i].FailedValidation == true)
                    {
                        isInValid = true;
                        break;
                    }
                
            }

            return isInValid;
        }

        /// <summary>
        /// Once values validate, this raises the overlay and opens the node-config dialog on every
        /// device in the group. Its result is handled in the constructor's DialogClosedEvent
        /// handler.
        /// </summary>
        private void btnNodeConfigClicked(object sender, RoutedEventArgs e)
        {
            if (!m_viewModel.ValidateValues())
            {
                m_viewModel.ShowMessageBox("You must correct the highlighted fields before continuing");
                return;
            }   
            
             modal.Visibility = Visibility.Visible;
            relayNodeConfigDialog.OpenRelayNodeConfigDialog(m_viewModel.Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins);  
        }

        /// <summary>
        /// Bouncing focus to the Close button and back on each key release makes anything tied to
        /// LostFocus, such as a TextBox binding's default source update, run after every key.
        /// </summary>
        private void textBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // make focus be somewhere else so the lost foucs fires
            Close.Focus();
            (sender as TextBox).Focus();
        }   
    }
}
