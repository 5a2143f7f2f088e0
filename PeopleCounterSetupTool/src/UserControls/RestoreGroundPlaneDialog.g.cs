#pragma warning disable 1591

namespace PeopleCounterSetupTool.UserControls {
    using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Shapes;
    
    
    /// <summary>
    /// RestoreGroundPlaneDialog
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class RestoreGroundPlaneDialog : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 39 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
        internal System.Windows.Controls.Grid LayoutRoot;
        
        #line default
        #line hidden
        
        
        #line 40 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
        internal System.Windows.Controls.Grid MainDisplay;
        
        #line default
        #line hidden
        
        
        #line 45 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
        internal System.Windows.Shapes.Path MiniHeaderSolid_Copy;
        
        #line default
        #line hidden
        
        
        #line 46 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
        internal System.Windows.Shapes.Path MiniHeaderGlass_Copy;
        
        #line default
        #line hidden
        
        
        #line 47 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
        internal System.Windows.Controls.TextBlock MiniHeaderText_Copy;
        
        #line default
        #line hidden
        
        
        #line 48 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
        internal System.Windows.Shapes.Path MiniHeaderLine_Copy;
        
        #line default
        #line hidden
        
        
        #line 50 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
        internal PeopleCounterSetupTool.UserControls.RestoreGroundPlaneControl groundPlaneCeiling;
        
        #line default
        #line hidden
        
        
        #line 52 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
        internal System.Windows.Controls.Grid RestoreSelection;
        
        #line default
        #line hidden
        
        
        #line 53 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
        internal System.Windows.Controls.Button OpenFileButton;
        
        #line default
        #line hidden
        
        
        #line 55 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
        internal System.Windows.Controls.Grid ConfirmGrid;
        
        #line default
        #line hidden
        
        
        #line 58 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
        internal System.Windows.Controls.TextBlock ConfirmText;
        
        #line default
        #line hidden
        
        
        #line 59 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
        internal System.Windows.Controls.Button NextButton;
        
        #line default
        #line hidden
        
        
        #line 62 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
        internal System.Windows.Controls.TextBlock CountersOnCeilingLabel;
        
        #line default
        #line hidden
        
        
        #line 64 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
        internal System.Windows.Controls.TextBlock CountersInFileLabel;
        
        #line default
        #line hidden
        
        
        #line 66 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
        internal System.Windows.Controls.TextBlock PostCheckStatus;
        
        #line default
        #line hidden
        
        
        #line 70 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
        internal PeopleCounterSetupTool.UserControls.RestoreGroundPlaneControl groundPlaneFile;
        
        #line default
        #line hidden
        
        
        #line 74 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
        internal System.Windows.Controls.Button buttonClose;
        
        #line default
        #line hidden
        
        
        #line 75 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
        internal System.Windows.Controls.Button buttonRestore;
        
        #line default
        #line hidden
        
        
        #line 76 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
        internal System.Windows.Controls.Button PreviousButton;
        
        #line default
        #line hidden
        
        
        #line 79 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
        internal System.Windows.Controls.Canvas modal;
        
        #line default
        #line hidden
        
        
        #line 80 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
        internal JaldeRix.ProcessControl ProcessControl;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/PeopleCounterSetupTool;component/usercontrols/restoregroundplanedialog.xaml", System.UriKind.Relative);
            
            #line 1 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.LayoutRoot = ((System.Windows.Controls.Grid)(target));
            return;
            case 2:
            this.MainDisplay = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.MiniHeaderSolid_Copy = ((System.Windows.Shapes.Path)(target));
            return;
            case 4:
            this.MiniHeaderGlass_Copy = ((System.Windows.Shapes.Path)(target));
            return;
            case 5:
            this.MiniHeaderText_Copy = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 6:
            this.MiniHeaderLine_Copy = ((System.Windows.Shapes.Path)(target));
            return;
            case 7:
            this.groundPlaneCeiling = ((PeopleCounterSetupTool.UserControls.RestoreGroundPlaneControl)(target));
            return;
            case 8:
            this.RestoreSelection = ((System.Windows.Controls.Grid)(target));
            return;
            case 9:
            this.OpenFileButton = ((System.Windows.Controls.Button)(target));
            
            #line 53 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
            this.OpenFileButton.Click += new System.Windows.RoutedEventHandler(this.OpenFileButton_Click);
            
            #line default
            #line hidden
            return;
            case 10:
            this.ConfirmGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 11:
            this.ConfirmText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 12:
            this.NextButton = ((System.Windows.Controls.Button)(target));
            
            #line 59 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
            this.NextButton.Click += new System.Windows.RoutedEventHandler(this.NextButton_Click);
            
            #line default
            #line hidden
            return;
            case 13:
            this.CountersOnCeilingLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 14:
            this.CountersInFileLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 15:
            this.PostCheckStatus = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 16:
            this.groundPlaneFile = ((PeopleCounterSetupTool.UserControls.RestoreGroundPlaneControl)(target));
            return;
            case 17:
            this.buttonClose = ((System.Windows.Controls.Button)(target));
            
            #line 74 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
            this.buttonClose.Click += new System.Windows.RoutedEventHandler(this.buttonClose_Click);
            
            #line default
            #line hidden
            return;
            case 18:
            this.buttonRestore = ((System.Windows.Controls.Button)(target));
            
            #line 75 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
            this.buttonRestore.Click += new System.Windows.RoutedEventHandler(this.buttonRestore_Click);
            
            #line default
            #line hidden
            return;
            case 19:
            this.PreviousButton = ((System.Windows.Controls.Button)(target));
            
            #line 76 ".\..\..\..\..\UserControls\RestoreGroundPlaneDialog.xaml"
            this.PreviousButton.Click += new System.Windows.RoutedEventHandler(this.PreviousButton_Click);
            
            #line default
            #line hidden
            return;
            case 20:
            this.modal = ((System.Windows.Controls.Canvas)(target));
            return;
            case 21:
            this.ProcessControl = ((JaldeRix.ProcessControl)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
