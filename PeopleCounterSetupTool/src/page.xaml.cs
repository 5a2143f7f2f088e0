/*
 * Hosts the ground-plane view of connected units and a stack of modal dialogs, and decides which
 * of them is visible at any moment. The constructor takes one PageViewModel, hands each child
 * control its matching sub-view-model, and subscribes to the dialogs' close events and the
 * connection view model's events. Most open/close pairs toggle modalCanvas and GroundPlane
 * together. The flags restoreFromApp, openWizard and m_RestorePathMapping carry decisions from an
 * open call to its later close handler. The Visibility fields snapshot the dialogs at a connection
 * pause so a resume can put them back, and zoom and pan drive a scale-plus-translate group applied
 * to GroundPlane.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DorlaTia.BlackfinCore;
using JaldeRix;
using PeopleCounterSetupTool.ViewModels;

namespace PeopleCounterSetupTool
{
    internal partial class Page : UserControl
    {
        /// <summary>
        /// Static, so every Page instance shares one zoom scale; OnZoomChange writes it and
        /// Page_Loaded places it first in the ground plane's transform group.
        /// </summary>
        public static ScaleTransform scale = new ScaleTransform();

        /// <summary>
        /// Set to true only by OpenRestoreDialog and cleared by OpenWizardDialog and a completed
        /// wizard; when false, closing the restore dialog starts the wizard.
        /// </summary>
        private bool restoreFromApp;
        /// <summary>
        /// True from DisplayWizard until WizardFinished; ProcessRetry does nothing unless it is
        /// set.
        /// </summary>
        public bool openWizard;
        /// <summary>
        /// PathMapping value saved before a dialog forces path mapping off. ProcessClose, the
        /// relay-dialog close and the config-dialog close write it back, so the save must happen
        /// before the forced false.
        /// </summary>
        private bool m_RestorePathMapping;

        private ProcessControlButton OKButton;
        /// <summary>
        /// Retry and Close are the choices passed to ProcessControl.EndProcess when the wizard's
        /// ping fails; Retry reruns the ping and Close restores path mapping.
        /// </summary>
        private ProcessControlButton RetryButton;
        private ProcessControlButton CloseButton;

        /// <summary>
        /// Snapshot written by ShowConnectionPause and read back by ConnectionResume; one field per
        /// dialog that the pause hides.
        /// </summary>
        private Visibility modelCanvasVisable;
        private Visibility connectionVisable;
        private Visibility warningsAndErrorsDlgVisable;
        private Visibility globalCounterConfigVisable;
        private Visibility restoreGroundPlaneDialogVisable;
        private Visibility configDialogVisavle;
        private Visibility relayConfigDialogVisable;
        private Visibility wizardVisable;
        private Visibility countLineCountModeDialogVisible;
        private Visibility canIODialogVisible;
        private Visibility addCounterDialogVisible;

        /// <summary>
        /// True only between a left press on the pan background and the matching release; gates
        /// ZoomAndPan_MouseMove.
        /// </summary>
        private bool m_dragStarted;
        /// <summary>
        /// Press position in window coordinates, from GetPosition(null).
        /// </summary>
        private Point m_startDragPoint = default(Point);
        /// <summary>
        /// Pan offset at the moment the drag started; each move adds the mouse delta to this, not
        /// to the current offset.
        /// </summary>
        private Point m_startPos = default(Point);
        /// <summary>
        /// Built in Page_Loaded as scale then translate, so the pan offset is applied after zooming
        /// and stays in unscaled screen pixels.
        /// </summary>
        private TransformGroup transforms = new TransformGroup();
        private TranslateTransform translate = new TranslateTransform();
        /// <summary>
        /// Separate from the lower-case pan translate; used only to reposition VideoPanel in
        /// OnSizeChange.
        /// </summary>
        private TranslateTransform Translate = new TranslateTransform();

        public PageViewModel ViewModel { get; private set; }

        public Page()
        {
            InitializeComponent();

            // Created first because every assignment below reads a sub-view-model from it.
            ViewModel = new PageViewModel();
            ViewModel.connectionViewModel.ConnectionPausedEvent += ShowConnectionPause;
            ViewModel.connectionViewModel.ConnectionResumeEvent += ConnectionResume;

            // Each control gets the same instance the page view model holds, so state changed in a
            // dialog is visible to the page and to the other view models.
            WarningsAndErrorsDialog.ViewModel = ViewModel.warningsAndErrorsViewModel;
            GlobalCounterConfig.ViewModel = ViewModel.globalConfigViewModel;
            ConfigDialog.ViewModel = ViewModel.counterConfigViewModel;
            Counts.ViewModel = ViewModel.countsViewModel;
            wizard.ViewModel = ViewModel.wizardViewModel;
            advancedControl.ViewModel = ViewModel.advancedViewModel;
            GroundPlane.ViewModel = ViewModel.groundPlaneViewModel;
            restoreGroundPlaneDialog.ViewModel = ViewModel.restoreGroundPlaneDialogViewModel;
            CompareDialog.ViewModel = ViewModel.compareViewModel;
            connectionControl.ViewModel = ViewModel.connectionViewModel;
            CountLineSettingsDialog.ViewModel = ViewModel.countLineCountModeViewModel;
            CountLineSettingsDialog.DialogClosedEvent += CountLineCountModeDialog_DialogClosedEvent;
            // Unit changes made in the global settings are forwarded straight to the ground
            // plane's handler.
            GlobalCounterConfig.ViewModel.UnitChanged += GroundPlane.ViewModel.UnitChanged;

            AddCounterDialog.ViewModel = ViewModel.addCounterDialogViewModel;
            // Passing null makes CounterSelected read the type from the add dialog's
            // SelectedCounter, which opens the per-type dialog for a new counter.
            AddCounterDialog.CounterSelectedEvent += () => CounterSelected(null);

            AddBasicLineCounterDialog.ViewModel = ViewModel.addBasicLineViewModel;
            // The four per-type dialogs share one close handler and one added handler; showAdd
            // true sends the user back to the type picker.
            AddBasicLineCounterDialog.DialogClosedEvent += (bool showAdd) => AddCounterTypeDialogClosed(showAdd);
            AddBasicLineCounterDialog.CounterAddedEvent += () => CounterAdded();

            AddSummationCounterDialog.ViewModel = ViewModel.addSummationViewModel;
            AddSummationCounterDialog.DialogClosedEvent += (bool showAdd) => AddCounterTypeDialogClosed(showAdd);
            AddSummationCounterDialog.CounterAddedEvent += () => CounterAdded();

            AddSeqLineCrossingCounterDialog.ViewModel = ViewModel.addSeqLineViewModel;
            AddSeqLineCrossingCounterDialog.DialogClosedEvent += (bool showAdd) => AddCounterTypeDialogClosed(showAdd);
            AddSeqLineCrossingCounterDialog.CounterAddedEvent += () => CounterAdded();

            AddAlternativeLineCrossingCounterDialog.ViewModel = ViewModel.addAlternativeViewModel;
            AddAlternativeLineCrossingCounterDialog.DialogClosedEvent += (bool showAdd) => AddCounterTypeDialogClosed(showAdd);
            AddAlternativeLineCrossingCounterDialog.CounterAddedEvent += () => CounterAdded();

            // A null counter opens the add dialog; any other value is opened for editing through
            // CounterSelected.
            Counts.ViewModel.CounterClickedEvent += (object counter) =>
            {
                if (counter == null)
                {
                    OpenAddCounterDialog();
                    return;
                }
                CounterSelected(counter);
            };

            CANIODialog.ViewModel = ViewModel.canIOViewModel;
            CANIODialog.DialogClosedEvent += CANIODialog_DialogClosedEvent;
            RelayConfigDialog.ViewModel = ViewModel.relayViewModel;
            RelayConfigDialog.DialogClosedEvent += RelayConfigDialog_DialogClosedEvent;
            IPConfig.ViewModel = ViewModel.configConfigViewModel;
            IPConfig.DialogClosedEvent += IPConfigDialog_DialogClosedEvent;

            AppLogoLineRight.Margin = new Thickness(0, 5, -55, 2);

            // Starts the 100 ms tick that drives ViewModel.Clock.
            StartClocking();

            MainMenu.ParentPage = this;
            MainMenu.ViewModel = ViewModel.menuBarViewModel;
            MainMenu.ProcessControl = ProcessControl;

            AddCounterDialog.DialogClosedEvent += AddCounterDialog_DialogClosedEvent;
            restoreGroundPlaneDialog.ViewModel.DialogClosedEvent += restoreGroundPlaneDialog_DialogClosedEvent;
            CompareDialog.DialogClosedEvent += CompareDialog_DialogClosedEvent;
            WarningsAndErrorsDialog.DialogClosedEvent += WarningsAndErrorsDialog_DialogClosedEvent;
            // Buttons in the warnings list open the config dialog for the unit bound to that
            // button.
            WarningsAndErrorsDialog.AddViewUnitClick(new RoutedEventHandler(ViewUnit_Click));
            // The zoom and pan transforms are attached in Page_Loaded, and the auto-connect starts
            // there.
            this.Loaded += Page_Loaded;

            // FullName has the form "Name, Version=a.b.c.d, Culture=..., PublicKeyToken=...", so
            // element 1 after splitting on commas is " Version=a.b.c.d", leading space included,
            // and it is shown as is.
            Assembly assembly = Assembly.GetExecutingAssembly();
            string[] nameParts = assembly.FullName.Split(new char[] { ',' });
            textboxVersion.Text = nameParts[1];

            ConfigDialog.DialogClosedEvent += ConfigDialog_DialogClosedEvent;
            GlobalCounterConfig.DialogClosedEvent += GlobalCounterConfig_DialogClosedEvent;
            wizard.ViewModel.WizardFinishedEvent += WizardFinished;
            LogoPritara.Visibility = Visibility.Collapsed;
            GroundPlane.ValidationCameraClicked += ShowVideoPanel;
            VideoPanel.DialogClosed += HideVideoPanel;
            // Ping success opens the wizard view; failure ends the progress display with Retry and
            // Close.
            ViewModel.wizardViewModel.PingCompleteEvent += PingComplete;
            ViewModel.DisplayMessageBoxEvent += DisplayMessageBoxHandler;
            GroundPlane.ViewModel.FOVClickedEvent += FOVSettingsHandler;
            // The ground plane and the CAN IO view model reset counts through the same counts
            // method.
            ViewModel.groundPlaneViewModel.ResetCounts += ViewModel.countsViewModel.ResetCountsFromGroundPlane;
            ViewModel.canIOViewModel.ResetCounts += ViewModel.countsViewModel.ResetCountsFromGroundPlane;
            // A completed connection shows the wizard; a failed one only brings the connection
            // control back.
            ViewModel.connectionViewModel.ConnectionCompleteEvent += DisplayWizard;
            ViewModel.connectionViewModel.ConnectionFailedEvent += () =>
            {
                connectionControl.Visibility = Visibility.Visible;
            };
            ViewModel.connectionViewModel.ConnectionResetEvent += ConnectionProtocolRestart;
            ViewModel.connectionViewModel.ConnectionErrorEvent += conPoint_ConnectionErrorEvent;
            // The ground plane refreshes its units only after a successful program run; a failure
            // leaves it as it was.
            ViewModel.counterConfigViewModel.ProgramWorkerCompleteEvent += (bool success, PeopleCounterSetupTool.Validators.WorldValidator.VALIDATION_RESULT result) =>
            {
                if (success)
                {
                    ViewModel.groundPlaneViewModel.UpdateVirtualBlackfins();
                }
            };
            ViewModel.countsViewModel.ProcessControl = ProcessControl;
            ViewModel.groundPlaneViewModel.ProcessControl = ProcessControl;
            ViewModel.groundPlaneViewModel.ShowCountLineSettingsDialog += ShowCountLineSettingsDialog;

            // The OK button is built with an empty handler and closes the process display on
            // click.
            OKButton = new ProcessControlButton();
            OKButton.ButtonText = "OK";
            OKButton.ProcessControlButtonEvent += () => { };
            OKButton.CloseOnClick = true;

            // Retry is built without CloseOnClick, so it calls ProcessRetry without asking the
            // process display to close.
            RetryButton = new ProcessControlButton();
            RetryButton.ButtonText = "Retry";
            RetryButton.ProcessControlButtonEvent += () => ProcessRetry();

            // Close runs ProcessClose and also asks the process display to close.
            CloseButton = new ProcessControlButton();
            CloseButton.ButtonText = "Close";
            CloseButton.CloseOnClick = true;
            CloseButton.ProcessControlButtonEvent += () => ProcessClose();
        }

        /// <summary>
        /// Writes back the last saved PathMapping; reached through CloseButton after a failed
        /// wizard ping.
        /// </summary>
        private void ProcessClose()
        {
            ViewModel.advancedViewModel.PathMapping = m_RestorePathMapping;
        }

        /// <summary>
        /// Restarts the progress display and reruns the wizard's retry, but only while the wizard
        /// flow is active.
        /// </summary>
        private void ProcessRetry()
        {
            if (openWizard)
            {
                ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_STARTING_WIZARD);
                ViewModel.wizardViewModel.Retry(null);
            }
        }

        /// <summary>
        /// A field-of-view click on the ground plane opens the config dialog for that unit.
        /// </summary>
        private void FOVSettingsHandler(VirtualBlackfinViewModel vbf)
        {
            FieldOfViews_UpdateSelectedItem(vbf.VirtualBlackfin);
        }

        /// <summary>
        /// Each message box is a child of messageBoxCanvas. When it closes, it is removed and the
        /// canvas hidden before the caller's handler, if any, receives the sender and result.
        /// </summary>
        private void DisplayMessageBoxHandler(string message, MessageBoxButton buttons, bool error, PeopleCounterViewModelBase.DialogClosedHandler handler)
        {
            PeopleCounterSetupTool.Controls.PritaraMessageBox messageBox = new PeopleCounterSetupTool.Controls.PritaraMessageBox(message, error, buttons, "People Counter Setup Tool");
            messageBoxCanvas.Visibility = Visibility.Visible;
            messageBoxCanvas.Children.Add(messageBox);
            messageBox.DialogClosed += (object sender, MessageBoxResult result) =>
            {
                messageBoxCanvas.Visibility = Visibility.Collapsed;
                messageBoxCanvas.Children.Remove(messageBox);
                if (handler != null)
                {
                    handler(sender, result);
                }
            };
        }

        /// <summary>
        /// The DispatcherTimer ticks on the UI thread, so ViewModel.Clock runs there about ten
        /// times a second. The timer is not stored, so nothing here stops it.
        /// </summary>
        private void StartClocking()
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(100);
            timer.Tick += (object sender, EventArgs e) => ViewModel.Clock();
            timer.Start();
        }

        /// <summary>
        /// The unit is assigned before VideoPanelOpened is called, and hit testing is switched on
        /// together with visibility.
        /// </summary>
        private void ShowVideoPanel(VirtualBlackfin vbf)
        {
            VideoPanel.VirtualBlackfin = vbf;
            VideoPanel.VideoPanelOpened();
            VideoPanel.Visibility = Visibility.Visible;
            VideoPanel.IsHitTestVisible = true;
        }

        /// <summary>Shows the crash report for an exception nothing else handled.</summary>
        internal void ShowCrashReport(DispatcherUnhandledExceptionEventArgs e)
        {
            errorReportDialog.Visibility = Visibility.Visible;
            errorReportDialog.HandleCrash(e);
        }

        /// <summary>
        /// Uses Hidden, not Collapsed, so the panel keeps its layout slot; the Visible checks
        /// elsewhere treat both as closed.
        /// </summary>
        private void HideVideoPanel()
        {
            VideoPanel.VirtualBlackfin = null;
            VideoPanel.Visibility = Visibility.Hidden;
            VideoPanel.IsHitTestVisible = false;
        }

        /// <summary>
        /// On success the ground plane is hidden and the wizard is marked open; on failure the
        /// process display ends with a failure message and the Retry and Close choices.
        /// </summary>
        private void PingComplete(bool success)
        {
            if (success)
            {
                GroundPlane.Visibility = Visibility.Collapsed;
                advancedControl.WizardOpen = true;
                return;
            }
            ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_STARTING_WIZARD_FAILED, RetryButton, CloseButton);
        }

        /// <summary>
        /// Hides the ground plane behind the modal canvas before opening the type picker;
        /// AddCounterDialog_DialogClosedEvent reverses both.
        /// </summary>
        public void OpenAddCounterDialog()
        {
            GroundPlane.Visibility = Visibility.Collapsed;
            modalCanvas.Visibility = Visibility.Visible;
            AddCounterDialog.Open();
        }

        private void AddCounterDialog_DialogClosedEvent()
        {
            modalCanvas.Visibility = Visibility.Collapsed;
            GroundPlane.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// A null counter means a new counter of the type picked in AddCounterDialog. Otherwise the
        /// counter must be an IndividualCounterModel, because the as-cast yields null for any other
        /// type and reading CounterType on it throws. The same counter, null or not, is passed to
        /// Open.
        /// </summary>
        private void CounterSelected(object counter)
        {
            GroundPlane.Visibility = Visibility.Collapsed;
            modalCanvas.Visibility = Visibility.Visible;

            PeopleCounterModel.AvailableCounterTypes counterType = counter == null
                ? AddCounterDialog.ViewModel.SelectedCounter.CounterType
                : (counter as PeopleCounterModel.IndividualCounterModel).CounterType;

            switch (counterType)
            {
                case PeopleCounterModel.AvailableCounterTypes.BASIC_LINE:
                    AddBasicLineCounterDialog.Open(counter);
                    break;
                case PeopleCounterModel.AvailableCounterTypes.SEQUENTIAL:
                    AddSeqLineCrossingCounterDialog.Open(counter);
                    break;
                case PeopleCounterModel.AvailableCounterTypes.ALTERNATIVE:
                    AddAlternativeLineCrossingCounterDialog.Open(counter);
                    break;
                case PeopleCounterModel.AvailableCounterTypes.SUMMATION:
                    AddSummationCounterDialog.Open(counter);
                    break;
            }
        }

        /// <summary>
        /// showAdd true returns to the type picker and leaves the modal canvas up; false goes back
        /// to the ground plane.
        /// </summary>
        private void AddCounterTypeDialogClosed(bool showAdd)
        {
            if (showAdd)
            {
                OpenAddCounterDialog();
                return;
            }
            modalCanvas.Visibility = Visibility.Collapsed;
            GroundPlane.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Leaves the modal view once a per-type dialog reports an added counter.
        /// </summary>
        private void CounterAdded()
        {
            modalCanvas.Visibility = Visibility.Collapsed;
            GroundPlane.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Marks the restore as user-started so that closing it without edits returns to the ground
        /// plane. Path mapping is forced off here without saving the previous value, and an open
        /// video panel is hidden first.
        /// </summary>
        public void OpenRestoreDialog()
        {
            restoreFromApp = true;
            ViewModel.advancedViewModel.PathMapping = false;
            if (VideoPanel.Visibility == Visibility.Visible)
            {
                VideoPanel.Hide(this, null);
            }
            GroundPlane.Visibility = Visibility.Collapsed;
            modalCanvas.Visibility = Visibility.Visible;
            advancedControl.WizardOpen = true;
            restoreGroundPlaneDialog.restoreGroundPlaneDialogOpening();
            restoreGroundPlaneDialog.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// This and the next two openers leave the ground plane visible; they only raise the modal
        /// canvas and flag the wizard as open, and their close handlers clear the flag.
        /// </summary>
        public void OpenCompareDialog()
        {
            modalCanvas.Visibility = Visibility.Visible;
            advancedControl.WizardOpen = true;
            CompareDialog.CompareDialogOpening();
        }

        public void OpenErrorsAndWarningsDialog()
        {
            modalCanvas.Visibility = Visibility.Visible;
            advancedControl.WizardOpen = true;
            WarningsAndErrorsDialog.OpenErrorsAndWarnings();
        }

        public void OpenGlobalSettingsDialog()
        {
            modalCanvas.Visibility = Visibility.Visible;
            advancedControl.WizardOpen = true;
            GlobalCounterConfig.globalCounterConfigOpening();
        }

        /// <summary>
        /// Hides every dialog and shows only the wizard. The imperial radio is checked for any unit
        /// setting other than METRE, and path mapping is forced off without saving it. Called on
        /// ConnectionCompleteEvent and from ConnectionProtocolRestart.
        /// </summary>
        internal void DisplayWizard()
        {
            modalCanvas.Visibility = Visibility.Visible;
            connectionControl.Visibility = Visibility.Collapsed;
            ProcessControl.EndProcess();
            WarningsAndErrorsDialog.Visibility = Visibility.Collapsed;
            GlobalCounterConfig.Visibility = Visibility.Collapsed;
            restoreGroundPlaneDialog.Visibility = Visibility.Collapsed;
            ConfigDialog.Visibility = Visibility.Collapsed;
            RelayConfigDialog.Visibility = Visibility.Collapsed;
            CompareDialog.Visibility = Visibility.Collapsed;
            CountLineSettingsDialog.Visibility = Visibility.Collapsed;
            AddCounterDialog.Visibility = Visibility.Collapsed;
            AddAlternativeLineCrossingCounterDialog.Visibility = Visibility.Collapsed;
            AddBasicLineCounterDialog.Visibility = Visibility.Collapsed;
            AddSeqLineCrossingCounterDialog.Visibility = Visibility.Collapsed;
            AddSummationCounterDialog.Visibility = Visibility.Collapsed;
            CANIODialog.Visibility = Visibility.Collapsed;
            wizard.Visibility = Visibility.Visible;
            wizard.radioMetric.IsChecked = Global.GlobalData.CurrentUnitsOfMeasurement == UnitOfMeasurement.METRE;
            wizard.radioImperial.IsChecked = !(Global.GlobalData.CurrentUnitsOfMeasurement == UnitOfMeasurement.METRE);
            if (VideoPanel.Visibility == Visibility.Visible)
            {
                VideoPanel.Hide(this, null);
            }
            advancedControl.Visibility = Visibility.Collapsed;
            Counts.Visibility = Visibility.Collapsed;
            ViewModel.advancedViewModel.PathMapping = false;
            openWizard = true;
            advancedControl.WizardOpen = true;
        }

        /// <summary>
        /// Raised by the ground-plane view model for a chosen count line; the close handler below
        /// hides the dialog and clears its DialogOpen flag.
        /// </summary>
        private void ShowCountLineSettingsDialog(IndividualCountLineViewModel countLine)
        {
            GroundPlane.Visibility = Visibility.Collapsed;
            modalCanvas.Visibility = Visibility.Visible;
            CountLineSettingsDialog.OpenCountLineSettingsDialog(countLine);
        }

        public void OpenCANIOConfigDialog()
        {
            GroundPlane.Visibility = Visibility.Collapsed;
            modalCanvas.Visibility = Visibility.Visible;
            CANIODialog.OpenCANIOConfigDialog();
        }

        /// <summary>
        /// modelOpen is set after the dialog opens and cleared in IPConfigDialog_DialogClosedEvent.
        /// </summary>
        public void OpenIPConfigDialog()
        {
            GroundPlane.Visibility = Visibility.Collapsed;
            modalCanvas.Visibility = Visibility.Visible;
            IPConfig.OpenColdfireConfigDialog();
            IPConfig.modelOpen = true;
        }

        private void CANIODialog_DialogClosedEvent()
        {
            modalCanvas.Visibility = Visibility.Collapsed;
            GroundPlane.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Besides restoring the ground plane, clears the view model's DialogOpen flag so the
        /// dialog counts as closed.
        /// </summary>
        private void CountLineCountModeDialog_DialogClosedEvent()
        {
            modalCanvas.Visibility = Visibility.Collapsed;
            GroundPlane.Visibility = Visibility.Visible;
            CountLineSettingsDialog.Visibility = Visibility.Collapsed;
            ViewModel.countLineCountModeViewModel.DialogOpen = false;
        }

        private void IPConfigDialog_DialogClosedEvent()
        {
            modalCanvas.Visibility = Visibility.Collapsed;
            IPConfig.modelOpen = false;
            GroundPlane.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The current PathMapping is saved before being forced off, and
        /// RelayConfigDialog_DialogClosedEvent restores it.
        /// </summary>
        public void OpenRelayConfigDialog()
        {
            m_RestorePathMapping = ViewModel.advancedViewModel.PathMapping;
            ViewModel.advancedViewModel.PathMapping = false;
            GroundPlane.Visibility = Visibility.Collapsed;
            modalCanvas.Visibility = Visibility.Visible;
            RelayConfigDialog.OpenRelayConfigDialog(false, true);
            RelayConfigDialog.modelOpen = true;
        }

        /// <summary>
        /// When the master changed, group assignments are recomputed and the menu rebuilt; count
        /// lines are always re-notified and path mapping restored.
        /// </summary>
        private void RelayConfigDialog_DialogClosedEvent(bool masterChanged)
        {
            modalCanvas.Visibility = Visibility.Collapsed;
            RelayConfigDialog.modelOpen = false;
            GroundPlane.Visibility = Visibility.Visible;
            if (masterChanged)
            {
                ViewModel.countsViewModel.GroupAssignmentMade();
                MainMenu.CreateMenu();
            }
            ViewModel.advancedViewModel.PathMapping = m_RestorePathMapping;
            ViewModel.groundPlaneViewModel.NotifyCountlines();
        }

        /// <summary>
        /// Close handler for a backup dialog; internal so the code that opens it can subscribe it.
        /// </summary>
        internal void dlgBackup_DialogClosedEvent()
        {
            modalCanvas.Visibility = Visibility.Collapsed;
            advancedControl.WizardOpen = false;
            GroundPlane.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Reruns the wizard when the model was edited or the dialog was not user-started. For
        /// example, after WizardFinished(false) with restoreFromApp false, closing the dialog
        /// always goes to OpenWizardDialog, even without edits. Only a user-started restore closed
        /// without edits returns to the main view and turns group streams back on.
        /// </summary>
        private void restoreGroundPlaneDialog_DialogClosedEvent()
        {
            modalCanvas.Visibility = Visibility.Collapsed;
            advancedControl.WizardOpen = false;
            if (restoreGroundPlaneDialog.ModelEdited || !restoreFromApp)
            {
                OpenWizardDialog();
                return;
            }
            advancedControl.Visibility = Visibility.Visible;
            GroundPlane.Visibility = Visibility.Visible;
            Counts.Visibility = Visibility.Visible;
            ViewModel.Model.CurrentVirtualBlackfinGroup.TurnOnGroupStreams();
        }

        private void CompareDialog_DialogClosedEvent()
        {
            modalCanvas.Visibility = Visibility.Collapsed;
            advancedControl.WizardOpen = false;
        }

        private void GlobalCounterConfig_DialogClosedEvent()
        {
            modalCanvas.Visibility = Visibility.Collapsed;
            advancedControl.WizardOpen = false;
        }

        /// <summary>
        /// runWizard returns early and skips the counter reload and the path-mapping restore. For a
        /// unit whose Board is "Relay" and whose group breaks the relay rules (a nonzero helper
        /// result), both master streams and the group streams are turned off and the relay dialog
        /// is reopened with the modal canvas still up. Otherwise the modal canvas is hidden. In
        /// both cases counters reload and PathMapping returns to the value
        /// FieldOfViews_UpdateSelectedItem saved.
        /// </summary>
        private void ConfigDialog_DialogClosedEvent(bool runWizard)
        {
            advancedControl.WizardOpen = false;
            advancedControl.checkDiscriminationSlider();
            if (runWizard)
            {
                OpenWizardDialog();
                return;
            }
            if (ViewModel.Model.CurrentVirtualBlackfin.Board == "Relay"
                && PeopleCounterSetupTool.Validators.RelayValidator.CheckRelayRulesHelper(ViewModel.Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins) != 0)
            {
                ViewModel.Model.CurrentVirtualBlackfinGroup.Master.ToggleStream(Commands.RETRACKER_TGT, false);
                ViewModel.Model.CurrentVirtualBlackfinGroup.Master.ToggleStream(Commands.PEOPLE_COUNTER, false);
                ViewModel.Model.CurrentVirtualBlackfinGroup.TurnOffGroupStreams();
                RelayConfigDialog.OpenRelayConfigDialog(true, false);
            }
            else
            {
                modalCanvas.Visibility = Visibility.Collapsed;
            }
            ViewModel.countsViewModel.LoadCounters();
            ViewModel.advancedViewModel.PathMapping = m_RestorePathMapping;
        }

        private void WarningsAndErrorsDialog_DialogClosedEvent()
        {
            modalCanvas.Visibility = Visibility.Collapsed;
            advancedControl.WizardOpen = false;
        }

        /// <summary>
        /// The sender's DataContext must be a VirtualBlackfin; otherwise nothing happens. The
        /// warnings dialog is hidden while the modal canvas stays up for the config dialog.
        /// </summary>
        private void ViewUnit_Click(object sender, RoutedEventArgs e)
        {
            VirtualBlackfin vbf = (sender as Button).DataContext as VirtualBlackfin;
            if (vbf != null)
            {
                FieldOfViews_UpdateSelectedItem(vbf);
                WarningsAndErrorsDialog.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The group gets scale then translate and is assigned to GroundPlane. AutoConnect on the
        /// App starts a connection as soon as the page loads.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            transforms.Children.Add(scale);
            transforms.Children.Add(translate);
            GroundPlane.RenderTransform = transforms;
            if ((Application.Current as App).AutoConnect)
            {
                connectionControl.MakeConnection();
            }
        }

        /// <summary>
        /// The chosen unit becomes CurrentVirtualBlackfin before the config dialog opens.
        /// PathMapping is saved before being forced off, for ConfigDialog_DialogClosedEvent to
        /// restore.
        /// </summary>
        private void FieldOfViews_UpdateSelectedItem(VirtualBlackfin vbf)
        {
            modalCanvas.Visibility = Visibility.Visible;
            advancedControl.WizardOpen = true;
            ViewModel.Model.CurrentVirtualBlackfin = vbf;
            m_RestorePathMapping = ViewModel.advancedViewModel.PathMapping;
            ViewModel.advancedViewModel.PathMapping = false;
            ConfigDialog.configDialogOpening();
            vbf.DeviceLog.EntryUpdated();
        }

        /// <summary>
        /// Non-fatal errors are ignored. A fatal one is queued to the connection control's
        /// dispatcher, hides the working views, closes the wizard and shows the connection control
        /// over the modal canvas.
        /// </summary>
        private void conPoint_ConnectionErrorEvent(bool fatal, BlackfinConnectionPoint bcp)
        {
            if (fatal)
            {
                connectionControl.Dispatcher.BeginInvoke(new Action(() =>
                {
                    advancedControl.ViewModel.PathMapping = false;
                    GroundPlane.Visibility = Visibility.Collapsed;
                    WarningsAndErrorsDialog.Visibility = Visibility.Collapsed;
                    GlobalCounterConfig.Visibility = Visibility.Collapsed;
                    IPConfig.Visibility = Visibility.Collapsed;
                    ConfigDialog.Visibility = Visibility.Collapsed;
                    restoreGroundPlaneDialog.Visibility = Visibility.Collapsed;
                    modalCanvas.Visibility = Visibility.Visible;
                    advancedControl.WizardOpen = true;
                    connectionControl.Visibility = Visibility.Visible;
                    wizard.ViewModel.CloseWizard(false, false);
                    wizard.Visibility = Visibility.Collapsed;
                }), new object[0]);
            }
        }

        /// <summary>
        /// A restart is needed when any added or removed device has a DeviceType other than
        /// DEVICE_TYPE_TOOL, and the removed list is only scanned if the added list had none. For
        /// example, one tool added and nothing removed leads to ConnectionResume. One non-tool
        /// device removed turns streams off, resets the count base, restarts the wizard and shows
        /// it.
        /// </summary>
        private void ConnectionProtocolRestart(List<VirtualBlackfin> DevicesAdded, List<VirtualBlackfin> DevicesRemoved)
        {
            connectionControl.Dispatcher.BeginInvoke(new Action(() =>
            {
                bool restartRequired = false;
                for (int index = 0; index < DevicesAdded.Count; index++)
                {
                    if (DevicesAdded[index].DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL)
                    {
                        restartRequired = true;
                        break;
                    }
                }
                if (!restartRequired)
                {
                    for (int index = 0; index < DevicesRemoved.Count; index++)
                    {
                        if (DevicesRemoved[index].DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL)
                        {
                            restartRequired = true;
                            break;
                        }
                    }
                }
                if (!restartRequired)
                {
                    // ConnectionResume queues its own dispatcher operation, so the snapshot is
                    // restored after this callback returns.
                    ConnectionResume();
                    return;
                }

                advancedControl.ViewModel.PathMapping = false;
                GroundPlane.Visibility = Visibility.Collapsed;
                modalCanvas.Visibility = Visibility.Visible;
                WarningsAndErrorsDialog.Visibility = Visibility.Collapsed;
                GlobalCounterConfig.Visibility = Visibility.Collapsed;
                IPConfig.Visibility = Visibility.Collapsed;
                ConfigDialog.Visibility = Visibility.Collapsed;
                restoreGroundPlaneDialog.Visibility = Visibility.Collapsed;
                PauseDialog.Visibility = Visibility.Collapsed;
                CountLineSettingsDialog.Visibility = Visibility.Collapsed;
                // The group can be null here, so it is checked before streams are turned off and
                // counts re-based.
                if (ViewModel.Model.CurrentVirtualBlackfinGroup != null)
                {
                    ViewModel.Model.CurrentVirtualBlackfinGroup.TurnOffGroupStreams();
                    ViewModel.countsViewModel.ResetCountBase(true);
                }
                ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_STARTING_WIZARD);
                wizard.ViewModel.RunWizard();
                DisplayWizard();
            }), new object[0]);
        }

        /// <summary>
        /// An incomplete wizard hands over to the restore dialog, whose close handler decides
        /// whether to rerun it. A complete one pushes the current units to the ground plane,
        /// refreshes units, turns streams on, shows the main view and rebuilds the menu.
        /// </summary>
        private void WizardFinished(bool complete)
        {
            wizard.Visibility = Visibility.Collapsed;
            if (!complete)
            {
                restoreGroundPlaneDialog.restoreGroundPlaneDialogOpening();
                restoreGroundPlaneDialog.Visibility = Visibility.Visible;
                advancedControl.WizardOpen = true;
            }
            else
            {
                restoreFromApp = false;
                GroundPlane.ViewModel.UnitChanged(Global.GlobalData.CurrentUnitsOfMeasurement);
                ViewModel.groundPlaneViewModel.UpdateVirtualBlackfins();
                GroundPlane.Visibility = Visibility.Visible;
                ViewModel.Model.CurrentVirtualBlackfinGroup.TurnOnGroupStreams();
                modalCanvas.Visibility = Visibility.Collapsed;
                advancedControl.Visibility = Visibility.Visible;
                Counts.Visibility = Visibility.Visible;
                advancedControl.WizardOpen = false;
                advancedControl.checkDiscriminationSlider();
                ViewModel.countsViewModel.finishedWizard = true;
                MainMenu.CreateMenu();
            }
            openWizard = false;
            // Path maps of the master are cleared whether or not the wizard completed; a wizard
            // closed before the topology step has no group yet.
            ViewModel.Model.CurrentVirtualBlackfinGroup?.Master.WorldPosition.PathMaps.Clear();
        }

        private void CountlineUpdated()
        {
            ViewModel.groundPlaneViewModel.UpdateVirtualBlackfins();
        }

        /// <summary>
        /// Keeps ClipRect equal to the page size. An open VideoPanel is pulled back inside: its
        /// offset is treated as measured from the page centre, so its edges are compared with plus
        /// or minus half the new size. Example: with a page height of 600 (half 300), a panel
        /// height of 200 and a centre Y of 350, the edges fall at 250 and 450. The overflow is 450
        /// - 300 = 150, so the new Y is 200 and the bottom edge lands at 300.
        /// </summary>
        private void OnSizeChange(object sender, SizeChangedEventArgs e)
        {
            ClipRect.Rect = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height);

            if (VideoPanel.Visibility == Visibility.Visible)
            {
                Point origin = new Point(0, 0);
                Point center = VideoPanel.RenderTransform.Transform(origin);
                Point topLeft = new Point(center.X - VideoPanel.Width / 2, center.Y - VideoPanel.Height / 2);
                Point bottomLeft = new Point(topLeft.X, topLeft.Y + VideoPanel.Height);
                Point topRight = new Point(topLeft.X + VideoPanel.Width, topLeft.Y);
                double halfHeight = e.NewSize.Height / 2;
                double halfWidth = e.NewSize.Width / 2;
                double maxY, maxX, overflowY, overflowX;

                Translate.X = center.X;
                Translate.Y = center.Y;

                if (topLeft.Y < -halfHeight || bottomLeft.Y < -halfHeight)
                {
                    maxY = Math.Max(Math.Abs(topLeft.Y), Math.Abs(bottomLeft.Y));
                    overflowY = maxY - halfHeight;
                    Translate.Y = center.Y + overflowY;
                }
                if (topLeft.Y > halfHeight || bottomLeft.Y > halfHeight)
                {
                    maxY = Math.Max(Math.Abs(topLeft.Y), Math.Abs(bottomLeft.Y));
                    overflowY = maxY - halfHeight;
                    Translate.Y = center.Y - overflowY;
                }
                if (topLeft.X < -halfWidth || topRight.X < -halfWidth)
                {
                    maxX = Math.Max(Math.Abs(topLeft.X), Math.Abs(topRight.X));
                    overflowX = maxX - halfWidth;
                    Translate.X = center.X + overflowX;
                }
                if (topLeft.X > halfWidth || topRight.X > halfWidth)
                {
                    maxX = Math.Max(Math.Abs(topLeft.X), Math.Abs(topRight.X));
                    overflowX = maxX - halfWidth;
                    Translate.X = center.X - overflowX;
                }
                // A zero offset leaves the existing RenderTransform in place.
                if (Translate.X != 0 || Translate.Y != 0)
                {
                    VideoPanel.RenderTransform = Translate;
                }
            }
        }

        /// <summary>
        /// Both guards cover calls made before the slider or the ground-plane view model exist.
        /// Zoom is uniform, with the same value on both axes.
        /// </summary>
        private void OnZoomChange(object sender, RoutedEventArgs e)
        {
            if (ZoomSlider != null && GroundPlane.ViewModel != null)
            {
                GroundPlane.ViewModel.GroundplaneZoom = ZoomSlider.Value;
                scale.ScaleX = scale.ScaleY = ZoomSlider.Value;
            }
        }

        /// <summary>
        /// If the view model's zoom was changed elsewhere, the first wheel event only syncs the
        /// slider. Otherwise each event steps by 0.2 in the wheel's direction whatever its size, so
        /// deltas of 120 and 240 both add 0.2. The slider keeps the value within its range.
        /// </summary>
        private void GroundPlane_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (GroundPlane.ViewModel != null)
            {
                if (GroundPlane.ViewModel.GroundplaneZoom != ZoomSlider.Value)
                {
                    ZoomSlider.Value = GroundPlane.ViewModel.GroundplaneZoom;
                    return;
                }
                ZoomSlider.Value += 0.2 * Math.Sign(e.Delta);
            }
        }

        /// <summary>
        /// A drag starts only when the press lands on the pan container itself, not on a child.
        /// Transforming the origin through translate reads its current offset, and capturing the
        /// mouse keeps move events arriving outside the container.
        /// </summary>
        private void ZoomAndPan_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string sourceName = (e.OriginalSource as FrameworkElement).Name;
            if (sourceName == "ZoomAndPanContainer" || sourceName == "ZoomAndPan")
            {
                m_startDragPoint = e.GetPosition(null);
                m_dragStarted = true;
                m_startPos.X = 0;
                m_startPos.Y = 0;
                m_startPos = translate.Transform(m_startPos);
                ZoomAndPanContainer.CaptureMouse();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Example: with a start offset of (10, 0), a press at (100, 100) and the mouse now at
        /// (130, 90), the new offset is (40, -10).
        /// </summary>
        private void ZoomAndPan_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_dragStarted)
            {
                Point position = e.GetPosition(null);
                translate.X = m_startPos.X + (position.X - m_startDragPoint.X);
                translate.Y = m_startPos.Y + (position.Y - m_startDragPoint.Y);
                GroundPlane.RenderTransform = transforms;
            }
        }

        /// <summary>
        /// Runs on every left release over the container, whether or not a drag was in progress.
        /// </summary>
        private void ZoomAndPan_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_dragStarted = false;
            ZoomAndPanContainer.ReleaseMouseCapture();
            e.Handled = true;
        }

        /// <summary>
        /// Toggles the zoom panel; a Hidden panel is treated as visible and goes to Collapsed.
        /// </summary>
        private void zoomButton_Click(object sender, RoutedEventArgs e)
        {
            if (Zoom.Visibility == Visibility.Collapsed)
            {
                Zoom.Visibility = Visibility.Visible;
                return;
            }
            Zoom.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Needs a current group, which is not null-checked here. The wizard is not shown directly:
        /// the reconnect raises ConnectionCompleteEvent, which leads to DisplayWizard, or
        /// ConnectionFailedEvent, which shows the connection control.
        /// </summary>
        internal void OpenWizardDialog()
        {
            wizard.ViewModel.MenuWizard = true;
            restoreFromApp = false;
            ViewModel.Model.CurrentVirtualBlackfinGroup.TurnOffGroupStreams();
            ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_STARTING_WIZARD);
            ViewModel.connectionViewModel.Reconnect();
        }

        /// <summary>
        /// The snapshot must be taken before anything is hidden, or ConnectionResume would restore
        /// the hidden state. PauseDialog itself is not in the snapshot, and path mapping is forced
        /// off without being saved.
        /// </summary>
        private void ShowConnectionPause()
        {
            connectionControl.Dispatcher.BeginInvoke(new Action(() =>
            {
                advancedControl.ViewModel.PathMapping = false;

                modelCanvasVisable = modalCanvas.Visibility;
                connectionVisable = connectionControl.Visibility;
                warningsAndErrorsDlgVisable = WarningsAndErrorsDialog.Visibility;
                globalCounterConfigVisable = GlobalCounterConfig.Visibility;
                restoreGroundPlaneDialogVisable = restoreGroundPlaneDialog.Visibility;
                configDialogVisavle = ConfigDialog.Visibility;
                relayConfigDialogVisable = RelayConfigDialog.Visibility;
                wizardVisable = wizard.Visibility;
                countLineCountModeDialogVisible = CountLineSettingsDialog.Visibility;
                canIODialogVisible = CANIODialog.Visibility;
                addCounterDialogVisible = AddCounterDialog.Visibility;

                modalCanvas.Visibility = Visibility.Visible;
                connectionControl.Visibility = Visibility.Collapsed;
                ProcessControl.EndProcess();
                WarningsAndErrorsDialog.Visibility = Visibility.Collapsed;
                GlobalCounterConfig.Visibility = Visibility.Collapsed;
                restoreGroundPlaneDialog.Visibility = Visibility.Collapsed;
                ConfigDialog.Visibility = Visibility.Collapsed;
                RelayConfigDialog.Visibility = Visibility.Collapsed;
                wizard.Visibility = Visibility.Collapsed;
                CountLineSettingsDialog.Visibility = Visibility.Collapsed;
                CANIODialog.Visibility = Visibility.Collapsed;
                AddCounterDialog.Visibility = Visibility.Collapsed;

                if (ViewModel.Model.CurrentVirtualBlackfinGroup != null)
                {
                    ViewModel.Model.CurrentVirtualBlackfinGroup.TurnOffGroupStreams();
                    ViewModel.countsViewModel.ResetCountBase(true);
                }
                PauseDialog.Visibility = Visibility.Visible;
            }), new object[0]);
        }

        /// <summary>
        /// Writes the snapshot back and hides the pause dialog. Snapshot fields never written by
        /// ShowConnectionPause hold default(Visibility), which is Visible.
        /// </summary>
        private void ConnectionResume()
        {
            connectionControl.Dispatcher.BeginInvoke(new Action(() =>
            {
                modalCanvas.Visibility = modelCanvasVisable;
                connectionControl.Visibility = connectionVisable;
                WarningsAndErrorsDialog.Visibility = warningsAndErrorsDlgVisable;
                GlobalCounterConfig.Visibility = globalCounterConfigVisable;
                restoreGroundPlaneDialog.Visibility = restoreGroundPlaneDialogVisable;
                ConfigDialog.Visibility = configDialogVisavle;
                RelayConfigDialog.Visibility = relayConfigDialogVisable;
                wizard.Visibility = wizardVisable;
                CountLineSettingsDialog.Visibility = countLineCountModeDialogVisible;
                CANIODialog.Visibility = canIODialogVisible;
                AddCounterDialog.Visibility = addCounterDialogVisible;

                // The group is null-checked because a resume can arrive before any group exists.
                if (ViewModel.Model.CurrentVirtualBlackfinGroup != null)
                {
                    ViewModel.Model.CurrentVirtualBlackfinGroup.TurnOnGroupStreams();
                }
                PauseDialog.Visibility = Visibility.Collapsed;
            }), new object[0]);
        }
    }
}
