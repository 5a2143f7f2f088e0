namespace VelriBex.ConnectionRouterWCFService {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CountingNetworkDetails", Namespace="http://schemas.datacontract.org/2004/07/ConnectionRouterWCF")]
    public partial class CountingNetworkDetails : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ConnectionIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ErrorOnCounterField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string IpAddressField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string[] ListOfToolsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ToolServerReachMaxConnectionsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ToolsServerIPField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ToolsServerPortField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ToolsServerRunningField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private CountingNetworkUnitSummary UnitSummaryField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ConnectionID {
            get {
                return this.ConnectionIDField;
            }
            set {
                if ((object.ReferenceEquals(this.ConnectionIDField, value) != true)) {
                    this.ConnectionIDField = value;
                    this.RaisePropertyChanged("ConnectionID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ErrorOnCounter {
            get {
                return this.ErrorOnCounterField;
            }
            set {
                if ((this.ErrorOnCounterField.Equals(value) != true)) {
                    this.ErrorOnCounterField = value;
                    this.RaisePropertyChanged("ErrorOnCounter");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string IpAddress {
            get {
                return this.IpAddressField;
            }
            set {
                if ((object.ReferenceEquals(this.IpAddressField, value) != true)) {
                    this.IpAddressField = value;
                    this.RaisePropertyChanged("IpAddress");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] ListOfTools {
            get {
                return this.ListOfToolsField;
            }
            set {
                if ((object.ReferenceEquals(this.ListOfToolsField, value) != true)) {
                    this.ListOfToolsField = value;
                    this.RaisePropertyChanged("ListOfTools");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ToolServerReachMaxConnections {
            get {
                return this.ToolServerReachMaxConnectionsField;
            }
            set {
                if ((this.ToolServerReachMaxConnectionsField.Equals(value) != true)) {
                    this.ToolServerReachMaxConnectionsField = value;
                    this.RaisePropertyChanged("ToolServerReachMaxConnections");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ToolsServerIP {
            get {
                return this.ToolsServerIPField;
            }
            set {
                if ((object.ReferenceEquals(this.ToolsServerIPField, value) != true)) {
                    this.ToolsServerIPField = value;
                    this.RaisePropertyChanged("ToolsServerIP");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ToolsServerPort {
            get {
                return this.ToolsServerPortField;
            }
            set {
                if ((this.ToolsServerPortField.Equals(value) != true)) {
                    this.ToolsServerPortField = value;
                    this.RaisePropertyChanged("ToolsServerPort");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ToolsServerRunning {
            get {
                return this.ToolsServerRunningField;
            }
            set {
                if ((this.ToolsServerRunningField.Equals(value) != true)) {
                    this.ToolsServerRunningField = value;
                    this.RaisePropertyChanged("ToolsServerRunning");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public CountingNetworkUnitSummary UnitSummary {
            get {
                return this.UnitSummaryField;
            }
            set {
                if ((object.ReferenceEquals(this.UnitSummaryField, value) != true)) {
                    this.UnitSummaryField = value;
                    this.RaisePropertyChanged("UnitSummary");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CountingNetworkUnitSummary", Namespace="http://schemas.datacontract.org/2004/07/Interfaces")]
    [System.SerializableAttribute()]
    public partial class CountingNetworkUnitSummary : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string MasterSerialNumberField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private UnitSummaryEntry[] UnitsField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MasterSerialNumber {
            get {
                return this.MasterSerialNumberField;
            }
            set {
                if ((object.ReferenceEquals(this.MasterSerialNumberField, value) != true)) {
                    this.MasterSerialNumberField = value;
                    this.RaisePropertyChanged("MasterSerialNumber");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public UnitSummaryEntry[] Units {
            get {
                return this.UnitsField;
            }
            set {
                if ((object.ReferenceEquals(this.UnitsField, value) != true)) {
                    this.UnitsField = value;
                    this.RaisePropertyChanged("Units");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
