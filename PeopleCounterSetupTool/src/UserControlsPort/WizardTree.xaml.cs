/*
 * A user control shows error and warning messages in three trees: one for errors, one for warnings
 * and one that combines both. Assigning either message list through its dependency property
 * refills all three trees at once. The State property then chooses which single tree, if any, is
 * visible. The two count properties read the assigned lists directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PeopleCounterSetupTool.UserControlsPort
{
    /// <summary>
    /// Interaction logic for WizardTree.xaml
    /// </summary>
    public partial class WizardTree : UserControl
    {
        public WizardTree()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the assigned list directly, so Errors must be set before this is read. Unlike
        /// ShowErrorsAndWarnings, this getter does not treat an unset list as empty.
        /// </summary>
        public int ErrorCount
        {
            get { return Errors.Count; }
        }

        /// <summary>
        /// Has the same precondition as ErrorCount, applied to Warnings.
        /// </summary>
        public int WarningCount
        {
            get { return Warnings.Count; }
        }

        /// <summary>
        /// Registered with no default list, so Errors reads as null until it is assigned. WPF runs
        /// the change callback only when a different value is set, so adding items to the current
        /// list in place does not refresh the trees; assign a new list instead.
        /// </summary>
        public static readonly DependencyProperty ErrorsProperty =
            DependencyProperty.Register("Errors", typeof(List<String>), typeof(WizardTree),
                new PropertyMetadata(OnErrorsPropertyChanged));

        public List<String> Errors
        {
            get { return (List<String>)GetValue(ErrorsProperty); }
            set { SetValue(ErrorsProperty, value); }
        }

        private static void OnErrorsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as WizardTree).ShowErrorsAndWarnings();
        }

        /// <summary>
        /// Behaves like ErrorsProperty: the trees refresh only when a different list is assigned.
        /// </summary>
        public static readonly DependencyProperty WarningsProperty =
            DependencyProperty.Register("Warnings", typeof(List<String>), typeof(WizardTree),
                new PropertyMetadata(OnWarningsPropertyChanged));

        public List<String> Warnings
        {
            get { return (List<String>)GetValue(WarningsProperty); }
            set { SetValue(WarningsProperty, value); }
        }

        private static void OnWarningsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            (d as WizardTree).ShowErrorsAndWarnings();
        }

        /// <summary>
        /// Each tree lists its messages; the combined tree puts the errors before the warnings. A
        /// list not yet bound counts as empty.
        /// </summary>
        private void ShowErrorsAndWarnings()
        {
            treeError.ItemsSource = Errors;
            treeWarning.ItemsSource = Warnings;
            // For example, errors [a] and warnings [b, c] give the combined items a, b, c.
            treeWarningAndError.ItemsSource = (Errors ?? new List<String>()).Concat(Warnings ?? new List<String>());
        }

        /// <summary>
        /// WPF does not run the change callback for a default value. Until State is first set, the
        /// trees keep whatever visibility they start with, even though the default 3 stands for
        /// none.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(int), typeof(WizardTree),
            new PropertyMetadata(3, OnStatePropertyChanged));

        public int State
        {
            get { return (int)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        private static void OnStatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WizardTree me = d as WizardTree;
            if (me != null)
            {
                int newValue = (int) e.NewValue;
                // Each case makes one tree visible, or none for 3. A value outside 0 to 3 matches
                // no case and leaves every tree's visibility as it was.
                switch (newValue)
                {
                    case 0: // warnings and errors
                        me.treeWarningAndError.Visibility = Visibility.Visible;
                        me.treeError.Visibility = Visibility.Collapsed;
                        me.treeWarning.Visibility = Visibility.Collapsed;
                        break;
                    case 1: // errors
                        me.treeError.Visibility = Visibility.Visible;
                        me.treeWarning.Visibility = Visibility.Collapsed;
                        me.treeWarningAndError.Visibility = Visibility.Collapsed;
                        break;
                    case 2: // warnings
                        me.treeWarning.Visibility = Visibility.Visible;
                        me.treeWarningAndError.Visibility = Visibility.Collapsed;
                        me.treeError.Visibility = Visibility.Collapsed;
                        break;
                    case 3: // none
                        me.treeWarning.Visibility = Visibility.Collapsed;
                        me.treeWarningAndError.Visibility = Visibility.Collapsed;
                        me.treeError.Visibility = Visibility.Collapsed;
                        break;
                }
            }

        }

    }
}
