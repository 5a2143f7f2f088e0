/*
 * Builds the main menu from titled items that call page actions, and runs the make-permanent and
 * backup jobs through the view model, showing their progress and results on ProcessControl. The
 * ViewModel setter connects the view model's events to ProcessControl, so ProcessControl must be
 * set before any of them fires, and ParentPage must be set before CreateMenu runs. Backup runs in
 * three steps: a pre-check, then EndBackup, then a post-check, each started from the completion of
 * the step before.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JaldeRix;
using PeopleCounterModel;

namespace PeopleCounterSetupTool
{
    /// <summary>
    /// The main menu: builds MenuBarViewModel.MenuItems for the JaldeRix MenuControl and runs the
    /// menu's jobs on the page, showing worker progress on ProcessControl.
    /// </summary>
    public partial class MenuBar : UserControl
    {
        private MenuBarViewModel m_viewModel;
        private ProcessControlButton OKButton = new ProcessControlButton { ButtonText = "OK", CloseOnClick = true };
        /// <summary>
        /// A separate OK button is used for backup results, so its click can also close the backup
        /// dialog on the page; both buttons close the process view.
        /// </summary>
        private ProcessControlButton BackupOKButton = new ProcessControlButton { ButtonText = "OK", CloseOnClick = true };

        internal Page ParentPage { get; set; }
        internal ProcessControl ProcessControl { get; set; }

        internal MenuBarViewModel ViewModel
        {
            get { return m_viewModel; }
            // Handlers are added on every assignment and never removed, so assigning the same
            // model twice makes each event run twice.
            set
            {
                m_viewModel = value;
                DataContext = value;
                m_viewModel.MakeAllPermProgressEvent += p => ProcessControl.UpdateProgress(p);
                m_viewModel.PreCheckProgressEvent += p => ProcessControl.UpdateProgress(p);
                m_viewModel.PostBackupProgressedEvent += p => ProcessControl.UpdateProgress(p);
                m_viewModel.MakeAllPermCompleteEvent += pass => ProcessControl.EndProcess(pass ? Translations.Resources.Translations.UPLOAD_PERMANENT_PASSED : Translations.Resources.Translations.UPLOAD_PERMANENT_FAILED, OKButton, null);
                m_viewModel.PreCheckCompleteEvent += BackupPreCheckComplete;
                // A failed post-check shows the READ_FAILED text, and the backup OK button then
                // closes the backup dialog.
                m_viewModel.PostBackupCompletedEvent += pass => ProcessControl.EndProcess(pass ? Translations.Resources.Translations.UPLOAD_BACKUP_PASSED : Translations.Resources.Translations.READ_FAILED, BackupOKButton, null);
            }
        }

        public MenuBar()
        {
            InitializeComponent();
            OKButton.ProcessControlButtonEvent += () => { };
            // ParentPage is read only when the button is clicked, so it may be set after
            // construction.
            BackupOKButton.ProcessControlButtonEvent += () => ParentPage.dlgBackup_DialogClosedEvent();
        }

        /// <summary>
        /// Rebuilds the items for the current group: the network entry opens the IP or the relay
        /// settings, by the master's back board.
        /// </summary>
        internal void CreateMenu()
        {
            // Clearing first lets CreateMenu run again without doubling the top-level entries.
            ViewModel.MenuItems.Clear();
            ViewModel.MenuItems.Add(Item("Setup", Item("Wizard", ParentPage.OpenWizardDialog), Item("Add counter", ParentPage.OpenAddCounterDialog), Item("Make permanent", MakeAllPerm)));
            ViewModel.MenuItems.Add(Item("File", Item("Backup", Backup), Item("Restore", ParentPage.OpenRestoreDialog), Item("Compare", ParentPage.OpenCompareDialog)));
            MenuBarMenuItem settings = Item("Settings", Item("Global", ParentPage.OpenGlobalSettingsDialog), Item("CAN I/O", ParentPage.OpenCANIOConfigDialog), Item("Errors", ParentPage.OpenErrorsAndWarningsDialog));
            // Any other back board type adds no network entry, which leaves Settings with three
            // sub-items.
            switch (ViewModel.GetBackboardType())
            {
                case MenuBarViewModel.BACKBOARD_TYPE.IP: settings.SubItems.Add(Item("Network", ParentPage.OpenIPConfigDialog)); break;
                case MenuBarViewModel.BACKBOARD_TYPE.RELAY: settings.SubItems.Add(Item("Relays", ParentPage.OpenRelayConfigDialog)); break;
            }
            ViewModel.MenuItems.Add(settings);
        }

        /// <summary>
        /// Leaf form: the action runs on every click, and the title is shown exactly as passed.
        /// </summary>
        private static MenuBarMenuItem Item(string title, Action action)
        {
            MenuBarMenuItem item = new MenuBarMenuItem { Title = title };
            item.MenuBarMenuItemClickedEvent += () => action();
            return item;
        }

        /// <summary>
        /// Group form: the children appear in the order they are listed in the call.
        /// </summary>
        private static MenuBarMenuItem Item(string title, params MenuBarMenuItem[] subItems)
        {
            MenuBarMenuItem item = new MenuBarMenuItem { Title = title };
            item.SubItems.AddRange(subItems);
            return item;
        }

        private void MakeAllPerm()
        {
            // The process view is started before the job, so progress events find it already
            // showing.
            ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PERMANENT);
            ViewModel.MakeAllPerm();
        }

        private void Backup()
        {
            // The modal canvas stays up through all three backup steps; each failure path ends at
            // dlgBackup_DialogClosedEvent, either directly or through BackupOKButton.
            ParentPage.modalCanvas.Visibility = Visibility.Visible;
            ParentPage.advancedControl.WizardOpen = true;
            ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PRE_CHECK);
            ViewModel.StartBackup();
        }

        private void BackupPreCheckComplete(bool pass)
        {
            if (!pass)
            {
                ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_PRE_CHECK_FAILED, BackupOKButton, null);
                return;
            }
            // If EndBackup returns false, the process view is closed without a message or button
            // and the backup dialog is closed at once; only a true result goes on to the
            // post-check.
            if (!ViewModel.EndBackup())
            {
                ProcessControl.EndProcess();
                ParentPage.dlgBackup_DialogClosedEvent();
                return;
            }
            ViewModel.StartPostCheck();
        }

        private void menuButton_Click(object sender, RoutedEventArgs e)
        {
            // The button toggles the menu: open closes it, and any other state opens it.
            if (menuControl.MenuState == MenuState.OPEN) menuControl.CloseMenu();
            else menuControl.OpenMenu();
        }
    }
}
