/*
 * Shows the dialog for adding or editing a counter whose view model keeps a list of counters in
 * use, and runs the upload through a progress display. Open records whether a counter was passed,
 * which decides whether OK and Retry call CreateNewCounter or EditCounter. The view model's
 * progress, completion and hide events, subscribed in the ViewModel setter, move the progress
 * display and close or keep the dialog. Cancel and the failure prompt's Close both end in
 * CloseDialog, which raises DialogClosedEvent. ViewModel has to be set before Open is called.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Translations.Resources;
using PeopleCounterSetupTool.ViewModels;
using PeopleCounterModel;
using JaldeRix;

namespace PeopleCounterSetupTool.UserControls
{
    public partial class AddSummationCounterDialog : UserControl
    {
        public delegate void DialogClosed(bool showAdd);
        public delegate void CounterAdded();
        public event DialogClosed DialogClosedEvent;
        public event CounterAdded CounterAddedEvent;

        /// <summary>
        /// These are shown by the progress display only after a failed upload, as the Retry and
        /// Close choices.
        /// </summary>
        private ProcessControlButton RetryButton;
        private ProcessControlButton CloseButton;

        private AddSummationViewModel m_viewModel;
        internal AddSummationViewModel ViewModel
        {
            get
            {
                return m_viewModel;
            }

            // Each assignment binds the view and adds handlers. A passed upload collapses the
            // dialog and raises only CounterAddedEvent, while a failed one keeps it open with the
            // Retry and Close buttons.
            set
            {
                m_viewModel = value;
                this.DataContext = this.m_viewModel;            

                value.ProgramProgressEvent += new AddCounterViewModelBase.ProgramProgress((progress) => 
                {
                    this.ProcessControl.UpdateProgress(progress);
                });

                value.ProgramCompleteEvent += new AddCounterViewModelBase.ProgramComplete((pass) =>
                {
                    if (pass)
                    {
                        this.ProcessControl.EndProcess();
                        this.Visibility = Visibility.Collapsed;
                        if (CounterAddedEvent != null)
                        {
                            CounterAddedEvent();
                        }
                    }
                    else
                    {
                        this.ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_PROGRAM_FAILED, RetryButton, CloseButton);
                    }
                });

                value.HideProcessControl += new Action(() => 
                {
                    this.ProcessControl.EndProcess();
                });
            }
        }

        private enum DialogStatus
        {
            NEW,
            EDIT
        }
        private DialogStatus dialogStatus;

        public AddSummationCounterDialog()
        {
            this.InitializeComponent();

            dialogStatus = DialogStatus.NEW;

            RetryButton = new ProcessControlButton();
            RetryButton.ButtonText = "Retry";
            RetryButton.ProcessControlButtonEvent += new ProcessControlButton.ProcessControlButtonClicked(() => {
                this.ProcessRetry();
            });

            CloseButton = new ProcessControlButton();
            CloseButton.ButtonText = "Close";
            CloseButton.CloseOnClick = true;
            CloseButton.ProcessControlButtonEvent += new ProcessControlButton.ProcessControlButtonClicked(() =>
            {
                this.ProcessClose();
            });

            // With no error template, WPF draws no validation adorner on the name box.
            Validation.SetErrorTemplate(tbCounterName, null);
        }

        public void Open(Object counter)
        {            
            // A null counter means a new one; a non-null object that is not an
            // IndividualCounterModel makes the cast below throw.
            dialogStatus = (counter == null) ? DialogStatus.NEW : DialogStatus.EDIT;

            this.Visibility = Visibility.Visible;
            this.ViewModel.InitViewModel((IndividualCounterModel)counter);
            SetButtonStates();

            // Focus is set on this control and then on the name box in the same focus scope, so
            // the name box is the one that keeps it.
            DependencyObject scope = FocusManager.GetFocusScope(this);
            FocusManager.SetFocusedElement(scope, this);
            DependencyObject scope2 = FocusManager.GetFocusScope(this);
            FocusManager.SetFocusedElement(scope2, tbCounterName);
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // The display is started first, so any progress or result raised by the view model
            // call lands in a running display.
            this.ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PROGRAM);

            if (dialogStatus == DialogStatus.NEW)
            {
                ViewModel.CreateNewCounter();
            }
            else if (dialogStatus == DialogStatus.EDIT)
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
            ViewModel.AddCounter();
            SetButtonStates();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.RemoveCounter();
            SetButtonStates();
        }

        private void SetButtonStates()
        {
            // At most eight counters may be added: 8 in use disables Add, and removing one (7)
            // enables it again.
            if (ViewModel.CountersInUse.Count >= 8)
            {
                btnAdd.IsEnabled = false;
            }
            if (ViewModel.CountersInUse.Count < 8)
            {
                btnAdd.IsEnabled = true;
            }
        }

        private void CloseDialog()
        {
            // True only when the dialog was opened without a counter, that is, for adding a new
            // one.
            bool showAdd = (dialogStatus == DialogStatus.NEW) ? true : false;

            this.Visibility = Visibility.Collapsed;

            if (DialogClosedEvent != null)
            {
                DialogClosedEvent(showAdd);
            }
        }

        /// <summary>
        /// Repeats the upload after a failure, choosing create or edit from the status set by Open.
        /// </summary>
        private void ProcessRetry()
        {
            this.ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PROGRAM);

            if (dialogStatus == DialogStatus.NEW)
            {
                ViewModel.CreateNewCounter();
            }
            else if (dialogStatus == DialogStatus.EDIT)
            {
                ViewModel.EditCounter();
            }
        }

        private void ProcessClose()
        {
            this.ProcessControl.EndProcess();

            CloseDialog();
        }
    }
}
