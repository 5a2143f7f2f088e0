/*
 * Shows a progress display while the view model runs a pre-check before a comparison, then lets
 * the user go on to the comparison view or retry. CompareDialogOpening starts the pre-check, and
 * the view model reports progress and a pass/fail result through events wired in the ViewModel
 * setter. Success offers a Next button whose handler runs Compare and then shows the Compare panel
 * or closes the dialog; failure offers Retry and Close. Every path that hides the control also
 * raises DialogClosedEvent when a handler is attached.
 */
using System.Windows;
using System.Windows.Controls;
using JaldeRix;
using PeopleCounterSetupTool.ViewModels;
using Strings = Translations.Resources.Translations;


namespace PeopleCounterSetupTool.UserControls
{
    public partial class CompareDialog : UserControl
    {
        #region Fields

        private ProcessControlButton OKButton;
        private ProcessControlButton RetryButton;
        private ProcessControlButton CloseButton;
        /// <summary>
        /// Offered only after a successful pre-check; clicking it runs ProcessNext.
        /// </summary>
        private ProcessControlButton NextButton;

        /// <summary>
        /// The enum has one member, so Retry always restarts the pre-check.
        /// </summary>
        private UploadAlertState m_currentUploadAlertState;

        #endregion Fields

        #region Constructor

        public CompareDialog()
        {
            InitializeComponent();

            OKButton = new ProcessControlButton();
            OKButton.ButtonText = "OK";
            OKButton.ProcessControlButtonEvent += delegate() { };
            OKButton.CloseOnClick = true;

            RetryButton = new ProcessControlButton();

            RetryButton.ButtonText = "Retry";
            RetryButton.ProcessControlButtonEvent += delegate() { ProcessRetry(); };

            CloseButton = new ProcessControlButton();

            CloseButton.ButtonText = "Close";
            CloseButton.CloseOnClick = true;
            CloseButton.ProcessControlButtonEvent += delegate() { ProcessClose(); };

            NextButton = new ProcessControlButton();

            NextButton.ButtonText = "Next";
            NextButton.CloseOnClick = true;
            NextButton.ProcessControlButtonEvent += delegate() { ProcessNext(); };
        }
        #endregion Constructor

        #region Properties/Events

        private CompareViewModel m_viewModel;
        internal CompareViewModel ViewModel
        {
            get
            {
                return m_viewModel;
            }
            // Sets the binding context and subscribes to the pre-check events; subscriptions
            // accumulate if this is assigned more than once.
            set
            {
                m_viewModel = value;
                this.DataContext = m_viewModel;
                value.PreCheckCompleteEvent += ViewModel_PreCheckCompleteEvent;
                value.PreCheckProgressEvent += ViewModel_PreCheckProgressEvent;
            }
        }

        #region Events
        public delegate void DialogClosed();

        public event DialogClosed DialogClosedEvent;

        #endregion Events

        #endregion Properties/Events

        #region Methods

        private enum UploadAlertState
        {
            OPENING,
        }

        /// <summary>
        /// Runs from the Close progress button after a failed pre-check: hides the panel and the
        /// control and notifies the listener.
        /// </summary>
        private void ProcessClose()
        {

            Compare.Visibility = Visibility.Collapsed;
            this.Visibility = System.Windows.Visibility.Collapsed;

            if (DialogClosedEvent != null)
            {
                DialogClosedEvent();
            }
        }

        private void ProcessRetry()
        {
            UploadAlertState state = m_currentUploadAlertState;

            switch (state)
            {
                case UploadAlertState.OPENING:
                    ProcessControl.StartProcess(Strings.UPLOAD_OPENING);
                    ViewModel.StartCompare();
                    break;
            }
        }

        /// <summary>
        /// Compare returning true shows the comparison panel; false closes the whole dialog and
        /// raises DialogClosedEvent.
        /// </summary>
        private void ProcessNext()
        {
            if (ViewModel.Compare())
            {
                Compare.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                Compare.Visibility = Visibility.Collapsed;
                this.Visibility = System.Windows.Visibility.Collapsed;

                if (DialogClosedEvent != null)
                {
                    DialogClosedEvent();
                }
            }
        }

        private void ViewModel_PreCheckProgressEvent(int percent)
        {   
            // Skips the update while the ProcessControl element is null.
            if (ProcessControl != null)
            ProcessControl.UpdateProgress(percent); 
        }

        private void ViewModel_PreCheckCompleteEvent(bool pass)
        {
            if (pass)
            {
                if (ProcessControl != null)
                {
                    // The pass message joins two strings with CR LF and offers only Next.
                    ProcessControl.EndProcess(Strings.UPLOAD_BACKUP_PASSED + "\r\n" + Strings.UPLOAD_NEXT, NextButton, null);
                }
            }
            else
            {
                if (ProcessControl != null)
                {
                    ProcessControl.EndProcess(Strings.UPLOAD_OPENING_FAILED, RetryButton, CloseButton);
                }
            }
        }

        /// <summary>
        /// Call only after ViewModel is set; collapses the Compare panel so results appear only
        /// after Next.
        /// </summary>
        public void CompareDialogOpening()
        {
            Compare.Visibility = Visibility.Collapsed;
            this.Visibility = System.Windows.Visibility.Visible;

            m_currentUploadAlertState = UploadAlertState.OPENING;
            ProcessControl.StartProcess(Strings.UPLOAD_OPENING);
            ViewModel.StartCompare();
        }
        #endregion Methods

        #region EventMethods

        /// <summary>
        /// Hides the control but leaves the Compare panel's visibility as it is;
        /// CompareDialogOpening collapses it again on the next open.
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Collapsed;

            if (DialogClosedEvent != null)
            {
                DialogClosedEvent();
            }
        }

        #endregion EventMethods
    }
}
