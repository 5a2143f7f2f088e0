/*
 * Drives a WPF dialog that creates or edits a line-crossing counter through an
 * AddAlternativeViewModel. Open chooses new or edit mode from whether a counter object is passed.
 * OK starts the progress display and asks the view model to create or edit, and the view model's
 * events then update that display. On success the dialog collapses and raises CounterAddedEvent;
 * on failure Retry repeats the same call. Add and Remove change the line list, and Add is disabled
 * once eight lines are in use.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using PeopleCounterSetupTool.ViewModels;
using PeopleCounterModel;
using JaldeRix;

namespace PeopleCounterSetupTool.UserControls
{
    public partial class AddAlternativeLineCrossingCounterDialog : UserControl
    {
        /// <summary>
        /// Raised by CloseDialog with true when the dialog was in new mode and false in edit mode.
        /// </summary>
        public delegate void DialogClosed(bool showAdd);
        public delegate void CounterAdded();
        public event DialogClosed DialogClosedEvent;
        /// <summary>
        /// Raised only after the view model reports a successful upload; DialogClosedEvent is not
        /// raised on that path.
        /// </summary>
        public event CounterAdded CounterAddedEvent;

        private enum DialogStatus
        {
            NEW,
            EDIT
        }

        private ProcessControlButton RetryButton;
        private ProcessControlButton CloseButton;

        internal AddAlternativeViewModel ViewModel
        {
            get
            {
                return m_viewModel;
            }
            // Must be set before Open, which calls into the view model; each assignment adds
            // handlers without removing those on an earlier view model.
            set
            {
                m_viewModel = value;
                this.DataContext = m_viewModel;
                value.ProgramProgressEvent += progress =>
                {
                    ProcessControl.UpdateProgress(progress);
                };

                // On pass the progress display ends and the dialog collapses; on failure the
                // dialog stays visible and the display shows the failure text with Retry and
                // Close.
                value.ProgramCompleteEvent += pass =>
                {
                    if (pass)
                    {
                        ProcessControl.EndProcess();
                        this.Visibility = System.Windows.Visibility.Collapsed;

                        if (CounterAddedEvent != null)
                        {
                            CounterAddedEvent();
                            return;
                        }
                    }
                    else
                    {
                        ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_PROGRAM_FAILED, RetryButton, CloseButton);
                    }
                };

                value.HideProcessControl += () =>
                {
                    ProcessControl.EndProcess();
                };

            }
        }

        private AddAlternativeViewModel m_viewModel;

        private DialogStatus dialogStatus;

        public AddAlternativeLineCrossingCounterDialog()
        {
            InitializeComponent();
            dialogStatus = DialogStatus.NEW;

            RetryButton = new ProcessControlButton();
            RetryButton.ButtonText = "Retry";
            RetryButton.ProcessControlButtonEvent += () =>
            {
                ProcessRetry();
            };

            CloseButton = new ProcessControlButton();
            CloseButton.ButtonText = "Close";
            CloseButton.CloseOnClick = true;
            CloseButton.ProcessControlButtonEvent += () =>
            {
                ProcessClose();
            };
            // A null error template stops WPF from drawing its default validation adorner around
            // the name box.
            Validation.SetErrorTemplate(tbCounterName, null);
        }

        public void Open(Object counter)
        {
            // A null counter means a new counter; any other object must be an
            // IndividualCounterModel or the cast below throws InvalidCastException.
            dialogStatus = counter == null ? DialogStatus.NEW : DialogStatus.EDIT; 

            this.Visibility = System.Windows.Visibility.Visible;

            ViewModel.InitViewModel((IndividualCounterModel)counter);

            SetButtonStates();
            // Focus goes to the dialog first and then to the name box, so the name box ends as the
            // focused element of the dialog's focus scope.
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this),this);
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), tbCounterName);
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Started before the call, since the view model may report progress or completion
            // while the call runs.
            ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PROGRAM);
            if (dialogStatus == DialogStatus.NEW)
            {
                ViewModel.CreateNewCounter();
            }
            else//EDIT
            {
                ViewModel.EditCounter();
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseDialog();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.AddLine();
            SetButtonStates();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.RemoveLine();
            SetButtonStates();
        }


        /// <summary>
        /// Example: with 7 lines in use Add is enabled; after AddLine makes 8 it is disabled, and
        /// RemoveLine back to 7 enables it again. Remove is never changed here.
        /// </summary>
        private void SetButtonStates()
        {
            if (ViewModel.LinesInUse.Count >= 8)
            {
                btnAdd.IsEnabled = false;
            }
            if (ViewModel.LinesInUse.Count < 8)
            {
                btnAdd.IsEnabled = true;
            }
        }

        private void CloseDialog()
        {
            bool showDialog = dialogStatus == DialogStatus.NEW ? true : false;
            this.Visibility = System.Windows.Visibility.Collapsed;

            if (DialogClosedEvent != null)
            {
                DialogClosedEvent(showDialog);
            }
        }

        /// <summary>
        /// Uses the mode still set from Open, so a failed create is retried as a create and a
        /// failed edit as an edit.
        /// </summary>
        private void ProcessRetry()
        {
            ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PROGRAM);
            if (dialogStatus == DialogStatus.NEW)
            {
                ViewModel.CreateNewCounter();

            }
            else//EDIT
            {
                ViewModel.EditCounter();
            }
        }

        private void ProcessClose()
        {

            ProcessControl.EndProcess();
            CloseDialog();
        }



    }
}
