/*
 * Shows the dialog for adding or editing a counter whose view model holds an ordered list of lines
 * in use, and drives the upload through a progress display. Open shows the control, loads the
 * given counter (or none) into the view model and records whether it is new or edited. OK starts
 * the progress display and calls the view model's create or edit method. The handlers wired in the
 * ViewModel setter report the result back: success hides the dialog, failure offers Retry or
 * Close. ViewModel must be assigned before Open is called.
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
    public partial class AddSeqLineCrossingCounterDialog : UserControl
    {
        public delegate void DialogClosed(bool showAdd);
        public delegate void CounterAdded();
        public event DialogClosed DialogClosedEvent;
        public event CounterAdded CounterAddedEvent;

        /// <summary>
        /// Both buttons are made once in the constructor and handed to the progress display only
        /// when an upload fails, so the same two instances serve every failure prompt.
        /// </summary>
        private ProcessControlButton RetryButton;
        private ProcessControlButton CloseButton;

        private PeopleCounterSetupTool.ViewModels.AddSeqLineViewModel m_viewModel;
        internal PeopleCounterSetupTool.ViewModels.AddSeqLineViewModel ViewModel
        {
            get
            {
                return m_viewModel;
            }

            // Each assignment makes the view model the binding source and subscribes the three
            // handlers below. On success the dialog collapses and raises CounterAddedEvent but not
            // DialogClosedEvent; on failure it stays visible.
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
        /// <summary>
        /// Set by Open and read by OK, Retry and CloseDialog; it is NEW until Open says otherwise.
        /// </summary>
        private DialogStatus dialogStatus;

        public AddSeqLineCrossingCounterDialog()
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

            // A null error template stops WPF from drawing its default validation adorner around
            // the name box.
            Validation.SetErrorTemplate(tbCounterName, null);
        }

        public void Open(Object counter)
        {            
            // A null counter means a new one; any other object must be an IndividualCounterModel,
            // or the cast below throws.
            dialogStatus = (counter == null) ? DialogStatus.NEW : DialogStatus.EDIT;

            this.Visibility = Visibility.Visible;
            this.ViewModel.InitViewModel((IndividualCounterModel)counter);
            SetButtonStates();

            // Logical focus goes first to this control and then to the name box in the same scope,
            // so the name box ends up focused.
            DependencyObject scope = FocusManager.GetFocusScope(this);
            FocusManager.SetFocusedElement(scope, this);
            DependencyObject scope2 = FocusManager.GetFocusScope(this);
            FocusManager.SetFocusedElement(scope2, tbCounterName);
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // The display is started before the view model call, so progress or completion raised
            // by that call reports into a running display.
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
            ViewModel.AddLine();
            SetButtonStates();
        }
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.RemoveLine();
            SetButtonStates();
        }
        private void SetButtonStates()
        {
            // Eight is the cap: with 8 lines in use Add is disabled, and with 7 it is enabled
            // again. The Remove button is left unchanged.
            if (ViewModel.LinesInUse.Count >= 8)
            {
                btnAdd.IsEnabled = false;
            }
            if (ViewModel.LinesInUse.Count < 8)
            {
                btnAdd.IsEnabled = true;
            }
        }
        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            // Reordering needs a selected line; the up button passes true and the down button
            // passes false.
            if (ViewModel.SelectedLineInUse != null)
            {
                ViewModel.ReorderLinesInUse(false);
            }
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedLineInUse != null)
            {
                ViewModel.ReorderLinesInUse(true);
            }
        }
        private void CloseDialog()
        {
            // Tells the listener whether the dialog was opened to add a counter (true) or to edit
            // one (false).
            bool showAdd = (dialogStatus == DialogStatus.NEW) ? true : false;

            this.Visibility = Visibility.Collapsed;

            if (DialogClosedEvent != null)
            {
                DialogClosedEvent(showAdd);
            }
        }

        /// <summary>
        /// Called from the Retry button after a failed upload; it repeats the create or edit that
        /// was chosen when the dialog was opened.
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
