/*
 * Drives a WPF dialog that creates or edits a basic line counter through an AddBasicLineViewModel.
 * Open sets new or edit mode from whether a counter is passed and loads it into the view model. OK
 * starts the progress display and asks the view model to create or edit. The view model's events
 * then update that display. They collapse the dialog and raise CounterAddedEvent on success, or
 * offer Retry and Close on failure.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using PeopleCounterSetupTool.ViewModels;
using PeopleCounterModel;
using JaldeRix;

namespace PeopleCounterSetupTool.UserControls
{
    public partial class AddBasicLineCounterDialog : UserControl
    {
        public delegate void DialogClosed(bool showAdd);
        public delegate void CounterAdded();
        /// <summary>
        /// Its argument is true when the dialog was opened for a new counter and false when
        /// editing.
        /// </summary>
        public event DialogClosed DialogClosedEvent;
        /// <summary>
        /// Raised only on a successful upload, and CloseDialog is not called on that path.
        /// </summary>
        public event CounterAdded CounterAddedEvent;

        private enum DialogStatus
        {
            NEW,
            EDIT
        }

        private ProcessControlButton RetryButton;
        private ProcessControlButton CloseButton;

        /// <summary>
        /// Must be set before Open; each assignment adds fresh handlers without removing those on
        /// an earlier view model.
        /// </summary>
        internal AddBasicLineViewModel ViewModel
        {
            get
            {
                return m_viewModel;
            }
            set
            {
                m_viewModel = value;
                this.DataContext = m_viewModel;
                value.ProgramProgressEvent += progress =>
                {
                    ProcessControl.UpdateProgress(progress);
                };

                // A failed upload leaves the dialog open with Retry, which reruns the same create
                // or edit, and Close.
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

        private AddBasicLineViewModel m_viewModel;

        private DialogStatus dialogStatus;

        public AddBasicLineCounterDialog()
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
            // Clearing the error template hides WPF's default validation border on the name box.
            Validation.SetErrorTemplate(tbCounterName, null);
        }

        public void Open(Object counter)
        {
            // Any non-null object that is not an IndividualCounterModel makes the cast below throw
            // InvalidCastException.
            dialogStatus = counter == null ? DialogStatus.NEW : DialogStatus.EDIT; 

            this.Visibility = System.Windows.Visibility.Visible;

            ViewModel.InitViewModel((IndividualCounterModel)counter);

            // Focusing the dialog and then the name box leaves the name box as the focused element
            // of the scope.
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this),this);
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), tbCounterName);
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Started first because the view model may report progress or completion during the
            // call.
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

        private void CloseDialog()
        {
            // True in new mode and false in edit mode; passed on as the showAdd argument.
            bool showDialog = dialogStatus == DialogStatus.NEW ? true : false;
            this.Visibility = System.Windows.Visibility.Collapsed;

            if (DialogClosedEvent != null)
            {
                DialogClosedEvent(showDialog);
            }
        }

        /// <summary>
        /// Uses the mode set in Open, so a retry repeats the operation that failed.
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

            // Clears the failure display, then hides the dialog and notifies DialogClosedEvent
            // subscribers.
            ProcessControl.EndProcess();
            CloseDialog();
        }



    }
}
