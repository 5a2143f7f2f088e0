/*
 * Shows a list of device-log error-check entries in a tree view, fed through the DeviceLogErrors
 * dependency property.
 */
using System.Collections.Generic;
using System.Windows;
using PeopleCounterModel;
using System.Windows.Controls;
using System.Collections;

namespace PeopleCounterSetupTool.UserControlsPort
{
    public partial class DeviceLogTreeViewControl : UserControl
    {
        /// <summary>
        /// Its change callback is the only path by which the list reaches the tree.
        /// </summary>
        public static readonly DependencyProperty DeviceLogErrorsProperty =
            DependencyProperty.Register("DeviceLogErrors", typeof(IList<DeviceLogErrorCheckEntry>), typeof(DeviceLogTreeViewControl),
                new PropertyMetadata(DeviceLogErrorsChanged));

        public IList<DeviceLogErrorCheckEntry> DeviceLogErrors
        {
            get { return (IList<DeviceLogErrorCheckEntry>)this.GetValue(DeviceLogErrorsProperty); }
            set { this.SetValue(DeviceLogErrorsProperty, value); }
        }

        public DeviceLogTreeViewControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes each new list straight to the tree as its ItemsSource, so the tree shows whatever
        /// list was last assigned and a null value empties it.
        /// </summary>
        private static void DeviceLogErrorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {            
            (d as DeviceLogTreeViewControl).DeviceLogTree.ItemsSource = (IList<DeviceLogErrorCheckEntry>)e.NewValue;
        }
    }
}
