#pragma warning disable 1591

namespace PeopleCounterSetupTool.UserControls {
    using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    
    
    /// <summary>
    /// RestoreGroundPlaneControl
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class RestoreGroundPlaneControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 14 ".\..\..\..\..\UserControls\RestoreGroundPlaneControl.xaml"
        internal System.Windows.Controls.Grid ZoomAndPanContainer;
        
        #line default
        #line hidden
        
        
        #line 15 ".\..\..\..\..\UserControls\RestoreGroundPlaneControl.xaml"
        internal System.Windows.Media.RectangleGeometry ClipRect;
        
        #line default
        #line hidden
        
        
        #line 16 ".\..\..\..\..\UserControls\RestoreGroundPlaneControl.xaml"
        internal System.Windows.Controls.Grid MoveableParent;
        
        #line default
        #line hidden
        
        
        #line 17 ".\..\..\..\..\UserControls\RestoreGroundPlaneControl.xaml"
        internal JaldeRix.CanvasControl ZoomAndPan;
        
        #line default
        #line hidden
        
        
        #line 18 ".\..\..\..\..\UserControls\RestoreGroundPlaneControl.xaml"
        internal JaldeRix.GroundplaneControl restoreGroundPlane;
        
        #line default
        #line hidden
        
        
        #line 19 ".\..\..\..\..\UserControls\RestoreGroundPlaneControl.xaml"
        internal System.Windows.Controls.ItemsControl RestoreConfiguredUnits;
        
        #line default
        #line hidden
        
        
        #line 20 ".\..\..\..\..\UserControls\RestoreGroundPlaneControl.xaml"
        internal System.Windows.Controls.Border UnconfiguredUnitsSection;
        
        #line default
        #line hidden
        
        
        #line 23 ".\..\..\..\..\UserControls\RestoreGroundPlaneControl.xaml"
        internal System.Windows.Controls.ItemsControl RestoreUnConfiguredUnits;
        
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
            System.Uri resourceLocater = new System.Uri("/PeopleCounterSetupTool;component/usercontrols/restoregroundplanecontrol.xaml", System.UriKind.Relative);
            
            #line 1 ".\..\..\..\..\UserControls\RestoreGroundPlaneControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.ZoomAndPanContainer = ((System.Windows.Controls.Grid)(target));
            
            #line 14 ".\..\..\..\..\UserControls\RestoreGroundPlaneControl.xaml"
            this.ZoomAndPanContainer.MouseMove += new System.Windows.Input.MouseEventHandler(this.ZoomAndPanContainer_MouseMove);
            
            #line default
            #line hidden
            
            #line 14 ".\..\..\..\..\UserControls\RestoreGroundPlaneControl.xaml"
            this.ZoomAndPanContainer.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.ZoomAndPanContainer_MouseLeftButtonUp);
            
            #line default
            #line hidden
            
            #line 14 ".\..\..\..\..\UserControls\RestoreGroundPlaneControl.xaml"
            this.ZoomAndPanContainer.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ZoomAndPanContainer_MouseLeftButtonDown);
            
            #line default
            #line hidden
            
            #line 14 ".\..\..\..\..\UserControls\RestoreGroundPlaneControl.xaml"
            this.ZoomAndPanContainer.SizeChanged += new System.Windows.SizeChangedEventHandler(this.OnSizeChange);
            
            #line default
            #line hidden
            return;
            case 2:
            this.ClipRect = ((System.Windows.Media.RectangleGeometry)(target));
            return;
            case 3:
            this.MoveableParent = ((System.Windows.Controls.Grid)(target));
            return;
            case 4:
            this.ZoomAndPan = ((JaldeRix.CanvasControl)(target));
            return;
            case 5:
            this.restoreGroundPlane = ((JaldeRix.GroundplaneControl)(target));
            return;
            case 6:
            this.RestoreConfiguredUnits = ((System.Windows.Controls.ItemsControl)(target));
            return;
            case 7:
            this.UnconfiguredUnitsSection = ((System.Windows.Controls.Border)(target));
            return;
            case 8:
            this.RestoreUnConfiguredUnits = ((System.Windows.Controls.ItemsControl)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
