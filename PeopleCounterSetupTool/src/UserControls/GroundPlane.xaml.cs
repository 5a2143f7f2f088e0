/*
 * Code-behind for a ground-plane view that binds to a GroundPlaneViewModel and routes mouse and
 * menu input on count lines and the validation camera to that view model. ViewModel must be set
 * first. Setting it assigns the DataContext, hooks the FOV control's settings event, and listens
 * for ValidationCamera changes to recompute a render translation from the master unit's world
 * position. A right click on a count line stores that line in currentCountLine and opens a context
 * menu, and mi_Click applies each menu choice to the stored line. An optional alert TextBox,
 * passed in through SetAlertBox, is cleared whenever a count line is left-clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using PeopleCounterSetupTool.ViewModels;
using DorlaTia.BlackfinCore;
using PeopleCounterSetupTool.Validators;

namespace PeopleCounterSetupTool.UserControls
{
    /// <summary>
    /// Interaction logic for GroundPlane.xaml
    /// </summary>
    public partial class GroundPlane : UserControl
    {
        // ---------------------------------------------------------------------------------------------
        internal event CameraClickedHandler ValidationCameraClicked;
        // ---------------------------------------------------------------------------------------------
        private TextBox alertBox;
        // ---------------------------------------------------------------------------------------------
        private const int VM_ORIGIN_OFFSET_X = 30;
        /// <summary>
        /// Subtracted from the master unit's world X and Y when the ValidationCamera translation is
        /// built.
        /// </summary>
        private const int VM_ORIGIN_OFFSET_Y = 32;
        /// <summary>
        /// Multiplies world Y so the translation uses the opposite Y direction; it is applied
        /// before VM_ORIGIN_OFFSET_Y is subtracted.
        /// </summary>
        private const int Y_MIRROR = -1;

        // ---------------------------------------------------------------------------------------------
        public GroundPlane()
        {
            InitializeComponent();
        }

        // ---------------------------------------------------------------------------------------------
        internal GroundPlaneViewModel ViewModel
        {
            get { return m_viewModel; }
            set
            {
                m_viewModel = value;
                // Makes the view model the binding source for this control and the elements under
                // it.
                this.DataContext = m_viewModel;

                // Settings requests from the FOV control are forwarded to the view model through
                // SettingsClickedHandler, which ignores them while no view model is set.
                FOVControl.SettingsDelegeteEvent +=
                    new JaldeRix.FOVControl.SettingsDelegete(SettingsClickedHandler);

                m_viewModel.PropertyChanged += (o, e) =>
                {
                    // Only a ValidationCamera change moves the validation camera; other property
                    // changes are ignored here.
                    if (e.PropertyName == "ValidationCamera")
                    {
                        m_viewModel.UpdateValcamVis();

                        System.Windows.Media.TranslateTransform trans = new System.Windows.Media.TranslateTransform();
                        // Example: a master at world (100, 50) gives X = 100 - 30 = 70 and Y = 50
                        // * -1 - 32 = -82.
                        trans.X = m_viewModel.Model.CurrentVirtualBlackfinGroup.Master.WorldPosition.X - VM_ORIGIN_OFFSET_X;
                        trans.Y = m_viewModel.Model.CurrentVirtualBlackfinGroup.Master.WorldPosition.Y * Y_MIRROR - VM_ORIGIN_OFFSET_Y;
                        // The transform is handed to the view model instead of being set on an
                        // element in this class, so whatever binds RenderTransForm picks it up.
                        m_viewModel.RenderTransForm = trans;
                    }
                };
            }
        }
        private void SettingsClickedHandler(JaldeRix.IFOV fov)
        {
            if (m_viewModel != null)
            {
                m_viewModel.SettingsClicked(fov);
            }
        }
        // ---------------------------------------------------------------------------------------------
        public void SetAlertBox(TextBox alert)
        {
            // Stored only so CountlineControl_MouseLeftButtonUp can clear it; while it is null
            // nothing is cleared.
            alertBox = alert;
        }
        // ---------------------------------------------------------------------------------------------
        private void ValidationCamera_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            // The event fires only when something has subscribed, a current group exists and that
            // group holds at least one video unit; the first unit in VideoUnits is the one passed.
            if (ValidationCameraClicked != null)
            {
                if (this.ViewModel.Model.CurrentVirtualBlackfinGroup != null)
                    if (this.ViewModel.Model.CurrentVirtualBlackfinGroup.VideoUnits.Count > 0)
                        this.ValidationCameraClicked(this.ViewModel.Model.CurrentVirtualBlackfinGroup.VideoUnits[0]);
            }
        }
        // ---------------------------------------------------------------------------------------------
        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // Reached when an Image in the view cannot load its source; the user is told through
            // the view model's message box.
            m_viewModel.ShowMessageBox("Failed to load executable resources, some functionality may be disabled");
        }
        // ---------------------------------------------------------------------------------------------
        private void CountlineControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender != null)
            {
                // After any left click on a count line, any alert text is cleared first and then
                // the view model refreshes its count lines.
                if (alertBox != null)
                {
                    alertBox.Text = "";
                }

                m_viewModel.UpdateCountLines();
            }
        }
        // ---------------------------------------------------------------------------------------------
        private void ItemsControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }
        // ---------------------------------------------------------------------------------------------
        private void CountlineControl_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pop the context menu on right click of a line

            JaldeRix.CountlineControl clControl = (JaldeRix.CountlineControl)sender;
            // Stored for mi_Click, because the menu is shared by every line in the same grid and
            // its items carry no reference to the line.
            currentCountLine = (IndividualCountLineViewModel)clControl.DataContext;

            Grid grid = (Grid)clControl.Parent;

            // The menu is built once per grid and then reused, so the item set, including whether
            // Settings exists, is fixed by the build version seen on the first right click.
            if (grid.ContextMenu == null)
            {
                // Create and configure context menu
                ContextMenu cm = new ContextMenu();

                Image trashIcon = new Image();
                trashIcon.Source = (BitmapImage)this.FindResource("DeleteButton");

                Image resetIcon = new Image();
                resetIcon.Source = (BitmapImage)this.FindResource("ResetButton");

                Image flipIcon = new Image();
                flipIcon.Source = (BitmapImage)this.FindResource("FlipButton");

                Image settingsIcon = new Image();
                settingsIcon.Source = (BitmapImage)this.FindResource("SettingsButton");
                
                MenuItem delMI = new MenuItem();
                delMI.Header = "Delete";
                delMI.Icon = trashIcon;
                delMI.Tag = "delete";
                delMI.Click += new RoutedEventHandler(mi_Click);

                MenuItem resMI = new MenuItem();
                resMI.Header = "Reset";
                resMI.Icon = resetIcon;
                resMI.Tag = "reset";
                resMI.Click += new RoutedEventHandler(mi_Click);

                MenuItem flpMI = new MenuItem();
                flpMI.Header = "Flip";
                flpMI.Icon = flipIcon;
                flpMI.Tag = "flip";
                flpMI.Click += new RoutedEventHandler(mi_Click);

                // Items appear in the order Flip, Reset, Delete, with Settings added last when
                // supported.
                cm.Items.Add(flpMI);
                cm.Items.Add(resMI);
                cm.Items.Add(delMI);

                // Settings is offered only when the master's build revision is greater than
                // CANIOSupportMinBuildVersion.
                if (BuildVersionValidator.BuildRevisionGreaterThan(m_viewModel.Model.CurrentVirtualBlackfinGroup.Master, BuildVersionValidator.CANIOSupportMinBuildVersion))
                {
                    MenuItem settingsMI = new MenuItem();
                    settingsMI.Header = "Settings";
                    settingsMI.Icon = settingsIcon;
                    settingsMI.Tag = "settings";
                    settingsMI.Click += new RoutedEventHandler(mi_Click);

                    cm.Items.Add(settingsMI);
                }

                grid.ContextMenu = cm;
            }
            // Checked again on every right click: for masters at or below that revision, Delete is
            // enabled only while ViewModel.EnabledLines() reports more than one line, so a single
            // enabled line greys it out; for newer masters its enabled state is left untouched.
            if (!BuildVersionValidator.BuildRevisionGreaterThan(m_viewModel.Model.CurrentVirtualBlackfinGroup.Master, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                foreach (MenuItem mi in grid.ContextMenu.Items)
                {
                    if ((mi.Tag as string) == "delete")
                    {
                        // Enable delete only if there are more then one countline
                        mi.IsEnabled = ViewModel.EnabledLines() > 1;
                    }
                }
            }

            grid.ContextMenu.IsOpen = true;
        }
        // ---------------------------------------------------------------------------------------------
        private void mi_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            // The items were added directly to the ContextMenu, so each item's Parent is that
            // menu, which is closed at the end.
            ContextMenu cm = (ContextMenu)mi.Parent;

            // Dispatches on the Tag strings set when the menu was built; every action works on
            // currentCountLine from the latest right click.
            switch (mi.Tag.ToString())
            {
                case "flip":
                    {
                        // Flip the line
                        currentCountLine.Flip();
                        m_viewModel.UpdateCountLines();
                        break;
                    }
                case "reset":
                    {
                        // Reset the line
                        currentCountLine.Reset();
                        m_viewModel.UpdateCountLines();
                        break;
                    }
                case "delete":
                    {
                        // Delete the line
                        if (ViewModel.DeleteCountLine(currentCountLine))
                        {
                            // The lines are refreshed only when the view model reports that the
                            // line was actually deleted.
                            m_viewModel.UpdateCountLines();
                        }
                        break;
                    }
                case "settings":
                    {
                        // Settings opens a dialog and does not refresh the count lines here.
                        m_viewModel.DisplayCountLineSettingsDialog(currentCountLine);
                        break;
                    }

                default:
                    break;
            }

            // Close the menu upon completing execution of relevant fucntionality
            cm.IsOpen = false;
        }
        
        // ---------------------------------------------------------------------------------------------
        private IndividualCountLineViewModel currentCountLine;
        /// <summary>
        /// Set through ViewModel; every handler except SettingsClickedHandler uses it without a
        /// null check, so ViewModel must be assigned before input arrives.
        /// </summary>
        private GroundPlaneViewModel m_viewModel;
        // ---------------------------------------------------------------------------------------------
        internal delegate void CameraClickedHandler(VirtualBlackfin vbf);
        // ---------------------------------------------------------------------------------------------
    }
}
