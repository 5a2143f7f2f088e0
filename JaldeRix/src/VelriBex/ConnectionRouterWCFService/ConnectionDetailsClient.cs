namespace VelriBex.ConnectionRouterWCFService {
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ConnectionDetailsClient : System.ServiceModel.ClientBase<IConnectionDetails>, IConnectionDetails {
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate onBeginGetCountingNetworkDetailsDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate onEndGetCountingNetworkDetailsDelegate;
        
        private System.Threading.SendOrPostCallback onGetCountingNetworkDetailsCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate onBeginGetCountingNetworkDetailsWithIndexDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate onEndGetCountingNetworkDetailsWithIndexDelegate;
        
        private System.Threading.SendOrPostCallback onGetCountingNetworkDetailsWithIndexCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate onBeginGetCountingNetworkDetailsTotalDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate onEndGetCountingNetworkDetailsTotalDelegate;
        
        private System.Threading.SendOrPostCallback onGetCountingNetworkDetailsTotalCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate onBeginStartToolsSeverOnCountingNetworkDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate onEndStartToolsSeverOnCountingNetworkDelegate;
        
        private System.Threading.SendOrPostCallback onStartToolsSeverOnCountingNetworkCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate onBeginStopToolsServerOnCountingNetworkDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate onEndStopToolsServerOnCountingNetworkDelegate;
        
        private System.Threading.SendOrPostCallback onStopToolsServerOnCountingNetworkCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate onBeginRestartToolsServerOnCountingNetworkDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate onEndRestartToolsServerOnCountingNetworkDelegate;
        
        private System.Threading.SendOrPostCallback onRestartToolsServerOnCountingNetworkCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate onBeginGetCounterServerDetailsDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate onEndGetCounterServerDetailsDelegate;
        
        private System.Threading.SendOrPostCallback onGetCounterServerDetailsCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate onBeginStartCounterServerDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate onEndStartCounterServerDelegate;
        
        private System.Threading.SendOrPostCallback onStartCounterServerCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate onBeginRestartCounterServerDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate onEndRestartCounterServerDelegate;
        
        private System.Threading.SendOrPostCallback onRestartCounterServerCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate onBeginStopCounterServerDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate onEndStopCounterServerDelegate;
        
        private System.Threading.SendOrPostCallback onStopCounterServerCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate onBeginGetServiceLogListDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate onEndGetServiceLogListDelegate;
        
        private System.Threading.SendOrPostCallback onGetServiceLogListCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate onBeginGetLogTypeListDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate onEndGetLogTypeListDelegate;
        
        private System.Threading.SendOrPostCallback onGetLogTypeListCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate onBeginGetNumLogsDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate onEndGetNumLogsDelegate;
        
        private System.Threading.SendOrPostCallback onGetNumLogsCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate onBeginGetLogDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate onEndGetLogDelegate;
        
        private System.Threading.SendOrPostCallback onGetLogCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate onBeginGetErrorLogDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate onEndGetErrorLogDelegate;
        
        private System.Threading.SendOrPostCallback onGetErrorLogCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate onBeginGetListOfCountersOnNetworkDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate onEndGetListOfCountersOnNetworkDelegate;
        
        private System.Threading.SendOrPostCallback onGetListOfCountersOnNetworkCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate onBeginGetListOfActionsDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate onEndGetListOfActionsDelegate;
        
        private System.Threading.SendOrPostCallback onGetListOfActionsCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate onBeginGetStatusDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate onEndGetStatusDelegate;
        
        private System.Threading.SendOrPostCallback onGetStatusCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate onBeginGetVersionNumberDelegate;
        
        private System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate onEndGetVersionNumberDelegate;
        
        private System.Threading.SendOrPostCallback onGetVersionNumberCompletedDelegate;

        /// <remarks/>
        public event System.EventHandler<GetCountingNetworkDetailsCompletedEventArgs> GetCountingNetworkDetailsCompleted;
        
        /// <remarks/>
        public event System.EventHandler<GetCountingNetworkDetailsWithIndexCompletedEventArgs> GetCountingNetworkDetailsWithIndexCompleted;
        
        /// <remarks/>
        public event System.EventHandler<GetCountingNetworkDetailsTotalCompletedEventArgs> GetCountingNetworkDetailsTotalCompleted;
        
        /// <remarks/>
        public event System.EventHandler<StartToolsSeverOnCountingNetworkCompletedEventArgs> StartToolsSeverOnCountingNetworkCompleted;
        
        /// <remarks/>
        public event System.EventHandler<StopToolsServerOnCountingNetworkCompletedEventArgs> StopToolsServerOnCountingNetworkCompleted;
        
        /// <remarks/>
        public event System.EventHandler<RestartToolsServerOnCountingNetworkCompletedEventArgs> RestartToolsServerOnCountingNetworkCompleted;

        /// <remarks/>
        public event System.EventHandler<GetCounterServerDetailsCompletedEventArgs> GetCounterServerDetailsCompleted;
        
        /// <remarks/>
        public event System.EventHandler<StartCounterServerCompletedEventArgs> StartCounterServerCompleted;
        
        /// <remarks/>
        public event System.EventHandler<RestartCounterServerCompletedEventArgs> RestartCounterServerCompleted;
        
        /// <remarks/>
        public event System.EventHandler<StopCounterServerCompletedEventArgs> StopCounterServerCompleted;

        /// <remarks/>
        public event System.EventHandler<GetServiceLogListCompletedEventArgs> GetServiceLogListCompleted;
        
        /// <remarks/>
        public event System.EventHandler<GetLogTypeListCompletedEventArgs> GetLogTypeListCompleted;
        
        /// <remarks/>
        public event System.EventHandler<GetNumLogsCompletedEventArgs> GetNumLogsCompleted;
        
        /// <remarks/>
        public event System.EventHandler<GetLogCompletedEventArgs> GetLogCompleted;

        /// <remarks/>
        public event System.EventHandler<GetErrorLogCompletedEventArgs> GetErrorLogCompleted;

        /// <remarks/>
        public event System.EventHandler<GetListOfCountersOnNetworkCompletedEventArgs> GetListOfCountersOnNetworkCompleted;

        /// <remarks/>
        public event System.EventHandler<GetListOfActionsCompletedEventArgs> GetListOfActionsCompleted;

        /// <remarks/>
        public event System.EventHandler<GetStatusCompletedEventArgs> GetStatusCompleted;
        
        /// <remarks/>
        public event System.EventHandler<GetVersionNumberCompletedEventArgs> GetVersionNumberCompleted;

        public ConnectionDetailsClient() {
        }
        
        public ConnectionDetailsClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ConnectionDetailsClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ConnectionDetailsClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ConnectionDetailsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public GetCountingNetworkDetailsResponse GetCountingNetworkDetails(GetCountingNetworkDetailsRequest request) {
            return base.Channel.GetCountingNetworkDetails(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetCountingNetworkDetails(GetCountingNetworkDetailsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetCountingNetworkDetails(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetCountingNetworkDetailsResponse EndGetCountingNetworkDetails(System.IAsyncResult result) {
            return base.Channel.EndGetCountingNetworkDetails(result);
        }
        
        private System.IAsyncResult OnBeginGetCountingNetworkDetails(object[] inValues, System.AsyncCallback callback, object asyncState) {
            GetCountingNetworkDetailsRequest request = ((GetCountingNetworkDetailsRequest)(inValues[0]));
            return this.BeginGetCountingNetworkDetails(request, callback, asyncState);
        }
        
        private object[] OnEndGetCountingNetworkDetails(System.IAsyncResult result) {
            GetCountingNetworkDetailsResponse retVal = this.EndGetCountingNetworkDetails(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetCountingNetworkDetailsCompleted(object state) {
            if ((this.GetCountingNetworkDetailsCompleted != null)) {
                System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs)(state));
                this.GetCountingNetworkDetailsCompleted(this, new GetCountingNetworkDetailsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void GetCountingNetworkDetailsAsync(GetCountingNetworkDetailsRequest request) {
            this.GetCountingNetworkDetailsAsync(request, null);
        }
        
        /// <remarks/>
        public void GetCountingNetworkDetailsAsync(GetCountingNetworkDetailsRequest request, object userState) {
            if ((this.onBeginGetCountingNetworkDetailsDelegate == null)) {
                this.onBeginGetCountingNetworkDetailsDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate(this.OnBeginGetCountingNetworkDetails);
            }
            if ((this.onEndGetCountingNetworkDetailsDelegate == null)) {
                this.onEndGetCountingNetworkDetailsDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate(this.OnEndGetCountingNetworkDetails);
            }
            if ((this.onGetCountingNetworkDetailsCompletedDelegate == null)) {
                this.onGetCountingNetworkDetailsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetCountingNetworkDetailsCompleted);
            }
            base.InvokeAsync(this.onBeginGetCountingNetworkDetailsDelegate, new object[] {
                        request}, this.onEndGetCountingNetworkDetailsDelegate, this.onGetCountingNetworkDetailsCompletedDelegate, userState);
        }
        
        public GetCountingNetworkDetailsWithIndexResponse GetCountingNetworkDetailsWithIndex(GetCountingNetworkDetailsWithIndexRequest request) {
            return base.Channel.GetCountingNetworkDetailsWithIndex(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetCountingNetworkDetailsWithIndex(GetCountingNetworkDetailsWithIndexRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetCountingNetworkDetailsWithIndex(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetCountingNetworkDetailsWithIndexResponse EndGetCountingNetworkDetailsWithIndex(System.IAsyncResult result) {
            return base.Channel.EndGetCountingNetworkDetailsWithIndex(result);
        }
        
        private System.IAsyncResult OnBeginGetCountingNetworkDetailsWithIndex(object[] inValues, System.AsyncCallback callback, object asyncState) {
            GetCountingNetworkDetailsWithIndexRequest request = ((GetCountingNetworkDetailsWithIndexRequest)(inValues[0]));
            return this.BeginGetCountingNetworkDetailsWithIndex(request, callback, asyncState);
        }
        
        private object[] OnEndGetCountingNetworkDetailsWithIndex(System.IAsyncResult result) {
            GetCountingNetworkDetailsWithIndexResponse retVal = this.EndGetCountingNetworkDetailsWithIndex(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetCountingNetworkDetailsWithIndexCompleted(object state) {
            if ((this.GetCountingNetworkDetailsWithIndexCompleted != null)) {
                System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs)(state));
                this.GetCountingNetworkDetailsWithIndexCompleted(this, new GetCountingNetworkDetailsWithIndexCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void GetCountingNetworkDetailsWithIndexAsync(GetCountingNetworkDetailsWithIndexRequest request) {
            this.GetCountingNetworkDetailsWithIndexAsync(request, null);
        }
        
        /// <remarks/>
        public void GetCountingNetworkDetailsWithIndexAsync(GetCountingNetworkDetailsWithIndexRequest request, object userState) {
            if ((this.onBeginGetCountingNetworkDetailsWithIndexDelegate == null)) {
                this.onBeginGetCountingNetworkDetailsWithIndexDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate(this.OnBeginGetCountingNetworkDetailsWithIndex);
            }
            if ((this.onEndGetCountingNetworkDetailsWithIndexDelegate == null)) {
                this.onEndGetCountingNetworkDetailsWithIndexDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate(this.OnEndGetCountingNetworkDetailsWithIndex);
            }
            if ((this.onGetCountingNetworkDetailsWithIndexCompletedDelegate == null)) {
                this.onGetCountingNetworkDetailsWithIndexCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetCountingNetworkDetailsWithIndexCompleted);
            }
            base.InvokeAsync(this.onBeginGetCountingNetworkDetailsWithIndexDelegate, new object[] {
                        request}, this.onEndGetCountingNetworkDetailsWithIndexDelegate, this.onGetCountingNetworkDetailsWithIndexCompletedDelegate, userState);
        }
        
        public GetCountingNetworkDetailsTotalResponse GetCountingNetworkDetailsTotal(GetCountingNetworkDetailsTotalRequest request) {
            return base.Channel.GetCountingNetworkDetailsTotal(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetCountingNetworkDetailsTotal(GetCountingNetworkDetailsTotalRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetCountingNetworkDetailsTotal(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetCountingNetworkDetailsTotalResponse EndGetCountingNetworkDetailsTotal(System.IAsyncResult result) {
            return base.Channel.EndGetCountingNetworkDetailsTotal(result);
        }
        
        private System.IAsyncResult OnBeginGetCountingNetworkDetailsTotal(object[] inValues, System.AsyncCallback callback, object asyncState) {
            GetCountingNetworkDetailsTotalRequest request = ((GetCountingNetworkDetailsTotalRequest)(inValues[0]));
            return this.BeginGetCountingNetworkDetailsTotal(request, callback, asyncState);
        }
        
        private object[] OnEndGetCountingNetworkDetailsTotal(System.IAsyncResult result) {
            GetCountingNetworkDetailsTotalResponse retVal = this.EndGetCountingNetworkDetailsTotal(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetCountingNetworkDetailsTotalCompleted(object state) {
            if ((this.GetCountingNetworkDetailsTotalCompleted != null)) {
                System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs)(state));
                this.GetCountingNetworkDetailsTotalCompleted(this, new GetCountingNetworkDetailsTotalCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void GetCountingNetworkDetailsTotalAsync(GetCountingNetworkDetailsTotalRequest request) {
            this.GetCountingNetworkDetailsTotalAsync(request, null);
        }
        
        /// <remarks/>
        public void GetCountingNetworkDetailsTotalAsync(GetCountingNetworkDetailsTotalRequest request, object userState) {
            if ((this.onBeginGetCountingNetworkDetailsTotalDelegate == null)) {
                this.onBeginGetCountingNetworkDetailsTotalDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate(this.OnBeginGetCountingNetworkDetailsTotal);
            }
            if ((this.onEndGetCountingNetworkDetailsTotalDelegate == null)) {
                this.onEndGetCountingNetworkDetailsTotalDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate(this.OnEndGetCountingNetworkDetailsTotal);
            }
            if ((this.onGetCountingNetworkDetailsTotalCompletedDelegate == null)) {
                this.onGetCountingNetworkDetailsTotalCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetCountingNetworkDetailsTotalCompleted);
            }
            base.InvokeAsync(this.onBeginGetCountingNetworkDetailsTotalDelegate, new object[] {
                        request}, this.onEndGetCountingNetworkDetailsTotalDelegate, this.onGetCountingNetworkDetailsTotalCompletedDelegate, userState);
        }
        
        public StartToolsSeverOnCountingNetworkResponse StartToolsSeverOnCountingNetwork(StartToolsSeverOnCountingNetworkRequest request) {
            return base.Channel.StartToolsSeverOnCountingNetwork(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginStartToolsSeverOnCountingNetwork(StartToolsSeverOnCountingNetworkRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginStartToolsSeverOnCountingNetwork(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public StartToolsSeverOnCountingNetworkResponse EndStartToolsSeverOnCountingNetwork(System.IAsyncResult result) {
            return base.Channel.EndStartToolsSeverOnCountingNetwork(result);
        }
        
        private System.IAsyncResult OnBeginStartToolsSeverOnCountingNetwork(object[] inValues, System.AsyncCallback callback, object asyncState) {
            StartToolsSeverOnCountingNetworkRequest request = ((StartToolsSeverOnCountingNetworkRequest)(inValues[0]));
            return this.BeginStartToolsSeverOnCountingNetwork(request, callback, asyncState);
        }
        
        private object[] OnEndStartToolsSeverOnCountingNetwork(System.IAsyncResult result) {
            StartToolsSeverOnCountingNetworkResponse retVal = this.EndStartToolsSeverOnCountingNetwork(result);
            return new object[] {
                    retVal};
        }
        
        private void OnStartToolsSeverOnCountingNetworkCompleted(object state) {
            if ((this.StartToolsSeverOnCountingNetworkCompleted != null)) {
                System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs)(state));
                this.StartToolsSeverOnCountingNetworkCompleted(this, new StartToolsSeverOnCountingNetworkCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void StartToolsSeverOnCountingNetworkAsync(StartToolsSeverOnCountingNetworkRequest request) {
            this.StartToolsSeverOnCountingNetworkAsync(request, null);
        }
        
        /// <remarks/>
        public void StartToolsSeverOnCountingNetworkAsync(StartToolsSeverOnCountingNetworkRequest request, object userState) {
            if ((this.onBeginStartToolsSeverOnCountingNetworkDelegate == null)) {
                this.onBeginStartToolsSeverOnCountingNetworkDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate(this.OnBeginStartToolsSeverOnCountingNetwork);
            }
            if ((this.onEndStartToolsSeverOnCountingNetworkDelegate == null)) {
                this.onEndStartToolsSeverOnCountingNetworkDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate(this.OnEndStartToolsSeverOnCountingNetwork);
            }
            if ((this.onStartToolsSeverOnCountingNetworkCompletedDelegate == null)) {
                this.onStartToolsSeverOnCountingNetworkCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnStartToolsSeverOnCountingNetworkCompleted);
            }
            base.InvokeAsync(this.onBeginStartToolsSeverOnCountingNetworkDelegate, new object[] {
                        request}, this.onEndStartToolsSeverOnCountingNetworkDelegate, this.onStartToolsSeverOnCountingNetworkCompletedDelegate, userState);
        }
        
        public StopToolsServerOnCountingNetworkResponse StopToolsServerOnCountingNetwork(StopToolsServerOnCountingNetworkRequest request) {
            return base.Channel.StopToolsServerOnCountingNetwork(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginStopToolsServerOnCountingNetwork(StopToolsServerOnCountingNetworkRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginStopToolsServerOnCountingNetwork(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public StopToolsServerOnCountingNetworkResponse EndStopToolsServerOnCountingNetwork(System.IAsyncResult result) {
            return base.Channel.EndStopToolsServerOnCountingNetwork(result);
        }
        
        private System.IAsyncResult OnBeginStopToolsServerOnCountingNetwork(object[] inValues, System.AsyncCallback callback, object asyncState) {
            StopToolsServerOnCountingNetworkRequest request = ((StopToolsServerOnCountingNetworkRequest)(inValues[0]));
            return this.BeginStopToolsServerOnCountingNetwork(request, callback, asyncState);
        }
        
        private object[] OnEndStopToolsServerOnCountingNetwork(System.IAsyncResult result) {
            StopToolsServerOnCountingNetworkResponse retVal = this.EndStopToolsServerOnCountingNetwork(result);
            return new object[] {
                    retVal};
        }
        
        private void OnStopToolsServerOnCountingNetworkCompleted(object state) {
            if ((this.StopToolsServerOnCountingNetworkCompleted != null)) {
                System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs)(state));
                this.StopToolsServerOnCountingNetworkCompleted(this, new StopToolsServerOnCountingNetworkCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void StopToolsServerOnCountingNetworkAsync(StopToolsServerOnCountingNetworkRequest request) {
            this.StopToolsServerOnCountingNetworkAsync(request, null);
        }
        
        /// <remarks/>
        public void StopToolsServerOnCountingNetworkAsync(StopToolsServerOnCountingNetworkRequest request, object userState) {
            if ((this.onBeginStopToolsServerOnCountingNetworkDelegate == null)) {
                this.onBeginStopToolsServerOnCountingNetworkDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate(this.OnBeginStopToolsServerOnCountingNetwork);
            }
            if ((this.onEndStopToolsServerOnCountingNetworkDelegate == null)) {
                this.onEndStopToolsServerOnCountingNetworkDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate(this.OnEndStopToolsServerOnCountingNetwork);
            }
            if ((this.onStopToolsServerOnCountingNetworkCompletedDelegate == null)) {
                this.onStopToolsServerOnCountingNetworkCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnStopToolsServerOnCountingNetworkCompleted);
            }
            base.InvokeAsync(this.onBeginStopToolsServerOnCountingNetworkDelegate, new object[] {
                        request}, this.onEndStopToolsServerOnCountingNetworkDelegate, this.onStopToolsServerOnCountingNetworkCompletedDelegate, userState);
        }
        
        public RestartToolsServerOnCountingNetworkResponse RestartToolsServerOnCountingNetwork(RestartToolsServerOnCountingNetworkRequest request) {
            return base.Channel.RestartToolsServerOnCountingNetwork(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRestartToolsServerOnCountingNetwork(RestartToolsServerOnCountingNetworkRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRestartToolsServerOnCountingNetwork(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public RestartToolsServerOnCountingNetworkResponse EndRestartToolsServerOnCountingNetwork(System.IAsyncResult result) {
            return base.Channel.EndRestartToolsServerOnCountingNetwork(result);
        }
        
        private System.IAsyncResult OnBeginRestartToolsServerOnCountingNetwork(object[] inValues, System.AsyncCallback callback, object asyncState) {
            RestartToolsServerOnCountingNetworkRequest request = ((RestartToolsServerOnCountingNetworkRequest)(inValues[0]));
            return this.BeginRestartToolsServerOnCountingNetwork(request, callback, asyncState);
        }
        
        private object[] OnEndRestartToolsServerOnCountingNetwork(System.IAsyncResult result) {
            RestartToolsServerOnCountingNetworkResponse retVal = this.EndRestartToolsServerOnCountingNetwork(result);
            return new object[] {
                    retVal};
        }
        
        private void OnRestartToolsServerOnCountingNetworkCompleted(object state) {
            if ((this.RestartToolsServerOnCountingNetworkCompleted != null)) {
                System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs)(state));
                this.RestartToolsServerOnCountingNetworkCompleted(this, new RestartToolsServerOnCountingNetworkCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void RestartToolsServerOnCountingNetworkAsync(RestartToolsServerOnCountingNetworkRequest request) {
            this.RestartToolsServerOnCountingNetworkAsync(request, null);
        }
        
        /// <remarks/>
        public void RestartToolsServerOnCountingNetworkAsync(RestartToolsServerOnCountingNetworkRequest request, object userState) {
            if ((this.onBeginRestartToolsServerOnCountingNetworkDelegate == null)) {
                this.onBeginRestartToolsServerOnCountingNetworkDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate(this.OnBeginRestartToolsServerOnCountingNetwork);
            }
            if ((this.onEndRestartToolsServerOnCountingNetworkDelegate == null)) {
                this.onEndRestartToolsServerOnCountingNetworkDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate(this.OnEndRestartToolsServerOnCountingNetwork);
            }
            if ((this.onRestartToolsServerOnCountingNetworkCompletedDelegate == null)) {
                this.onRestartToolsServerOnCountingNetworkCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRestartToolsServerOnCountingNetworkCompleted);
            }
            base.InvokeAsync(this.onBeginRestartToolsServerOnCountingNetworkDelegate, new object[] {
                        request}, this.onEndRestartToolsServerOnCountingNetworkDelegate, this.onRestartToolsServerOnCountingNetworkCompletedDelegate, userState);
        }
        
        public GetCounterServerDetailsResponse GetCounterServerDetails(GetCounterServerDetailsRequest request) {
            return base.Channel.GetCounterServerDetails(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetCounterServerDetails(GetCounterServerDetailsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetCounterServerDetails(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetCounterServerDetailsResponse EndGetCounterServerDetails(System.IAsyncResult result) {
            return base.Channel.EndGetCounterServerDetails(result);
        }
        
        private System.IAsyncResult OnBeginGetCounterServerDetails(object[] inValues, System.AsyncCallback callback, object asyncState) {
            GetCounterServerDetailsRequest request = ((GetCounterServerDetailsRequest)(inValues[0]));
            return this.BeginGetCounterServerDetails(request, callback, asyncState);
        }
        
        private object[] OnEndGetCounterServerDetails(System.IAsyncResult result) {
            GetCounterServerDetailsResponse retVal = this.EndGetCounterServerDetails(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetCounterServerDetailsCompleted(object state) {
            if ((this.GetCounterServerDetailsCompleted != null)) {
                System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs)(state));
                this.GetCounterServerDetailsCompleted(this, new GetCounterServerDetailsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void GetCounterServerDetailsAsync(GetCounterServerDetailsRequest request) {
            this.GetCounterServerDetailsAsync(request, null);
        }
        
        /// <remarks/>
        public void GetCounterServerDetailsAsync(GetCounterServerDetailsRequest request, object userState) {
            if ((this.onBeginGetCounterServerDetailsDelegate == null)) {
                this.onBeginGetCounterServerDetailsDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate(this.OnBeginGetCounterServerDetails);
            }
            if ((this.onEndGetCounterServerDetailsDelegate == null)) {
                this.onEndGetCounterServerDetailsDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate(this.OnEndGetCounterServerDetails);
            }
            if ((this.onGetCounterServerDetailsCompletedDelegate == null)) {
                this.onGetCounterServerDetailsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetCounterServerDetailsCompleted);
            }
            base.InvokeAsync(this.onBeginGetCounterServerDetailsDelegate, new object[] {
                        request}, this.onEndGetCounterServerDetailsDelegate, this.onGetCounterServerDetailsCompletedDelegate, userState);
        }
        
        public StartCounterServerResponse StartCounterServer(StartCounterServerRequest request) {
            return base.Channel.StartCounterServer(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginStartCounterServer(StartCounterServerRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginStartCounterServer(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public StartCounterServerResponse EndStartCounterServer(System.IAsyncResult result) {
            return base.Channel.EndStartCounterServer(result);
        }
        
        private System.IAsyncResult OnBeginStartCounterServer(object[] inValues, System.AsyncCallback callback, object asyncState) {
            StartCounterServerRequest request = ((StartCounterServerRequest)(inValues[0]));
            return this.BeginStartCounterServer(request, callback, asyncState);
        }
        
        private object[] OnEndStartCounterServer(System.IAsyncResult result) {
            StartCounterServerResponse retVal = this.EndStartCounterServer(result);
            return new object[] {
                    retVal};
        }
        
        private void OnStartCounterServerCompleted(object state) {
            if ((this.StartCounterServerCompleted != null)) {
                System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs)(state));
                this.StartCounterServerCompleted(this, new StartCounterServerCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void StartCounterServerAsync(StartCounterServerRequest request) {
            this.StartCounterServerAsync(request, null);
        }
        
        /// <remarks/>
        public void StartCounterServerAsync(StartCounterServerRequest request, object userState) {
            if ((this.onBeginStartCounterServerDelegate == null)) {
                this.onBeginStartCounterServerDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate(this.OnBeginStartCounterServer);
            }
            if ((this.onEndStartCounterServerDelegate == null)) {
                this.onEndStartCounterServerDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate(this.OnEndStartCounterServer);
            }
            if ((this.onStartCounterServerCompletedDelegate == null)) {
                this.onStartCounterServerCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnStartCounterServerCompleted);
            }
            base.InvokeAsync(this.onBeginStartCounterServerDelegate, new object[] {
                        request}, this.onEndStartCounterServerDelegate, this.onStartCounterServerCompletedDelegate, userState);
        }
        
        public RestartCounterServerResponse RestartCounterServer(RestartCounterServerRequest request) {
            return base.Channel.RestartCounterServer(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRestartCounterServer(RestartCounterServerRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRestartCounterServer(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public RestartCounterServerResponse EndRestartCounterServer(System.IAsyncResult result) {
            return base.Channel.EndRestartCounterServer(result);
        }
        
        private System.IAsyncResult OnBeginRestartCounterServer(object[] inValues, System.AsyncCallback callback, object asyncState) {
            RestartCounterServerRequest request = ((RestartCounterServerRequest)(inValues[0]));
            return this.BeginRestartCounterServer(request, callback, asyncState);
        }
        
        private object[] OnEndRestartCounterServer(System.IAsyncResult result) {
            RestartCounterServerResponse retVal = this.EndRestartCounterServer(result);
            return new object[] {
                    retVal};
        }
        
        private void OnRestartCounterServerCompleted(object state) {
            if ((this.RestartCounterServerCompleted != null)) {
                System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs)(state));
                this.RestartCounterServerCompleted(this, new RestartCounterServerCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void RestartCounterServerAsync(RestartCounterServerRequest request) {
            this.RestartCounterServerAsync(request, null);
        }
        
        /// <remarks/>
        public void RestartCounterServerAsync(RestartCounterServerRequest request, object userState) {
            if ((this.onBeginRestartCounterServerDelegate == null)) {
                this.onBeginRestartCounterServerDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate(this.OnBeginRestartCounterServer);
            }
            if ((this.onEndRestartCounterServerDelegate == null)) {
                this.onEndRestartCounterServerDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate(this.OnEndRestartCounterServer);
            }
            if ((this.onRestartCounterServerCompletedDelegate == null)) {
                this.onRestartCounterServerCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRestartCounterServerCompleted);
            }
            base.InvokeAsync(this.onBeginRestartCounterServerDelegate, new object[] {
                        request}, this.onEndRestartCounterServerDelegate, this.onRestartCounterServerCompletedDelegate, userState);
        }
        
        public StopCounterServerResponse StopCounterServer(StopCounterServerRequest request) {
            return base.Channel.StopCounterServer(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginStopCounterServer(StopCounterServerRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginStopCounterServer(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public StopCounterServerResponse EndStopCounterServer(System.IAsyncResult result) {
            return base.Channel.EndStopCounterServer(result);
        }
        
        private System.IAsyncResult OnBeginStopCounterServer(object[] inValues, System.AsyncCallback callback, object asyncState) {
            StopCounterServerRequest request = ((StopCounterServerRequest)(inValues[0]));
            return this.BeginStopCounterServer(request, callback, asyncState);
        }
        
        private object[] OnEndStopCounterServer(System.IAsyncResult result) {
            StopCounterServerResponse retVal = this.EndStopCounterServer(result);
            return new object[] {
                    retVal};
        }
        
        private void OnStopCounterServerCompleted(object state) {
            if ((this.StopCounterServerCompleted != null)) {
                System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs)(state));
                this.StopCounterServerCompleted(this, new StopCounterServerCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void StopCounterServerAsync(StopCounterServerRequest request) {
            this.StopCounterServerAsync(request, null);
        }
        
        /// <remarks/>
        public void StopCounterServerAsync(StopCounterServerRequest request, object userState) {
            if ((this.onBeginStopCounterServerDelegate == null)) {
                this.onBeginStopCounterServerDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate(this.OnBeginStopCounterServer);
            }
            if ((this.onEndStopCounterServerDelegate == null)) {
                this.onEndStopCounterServerDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate(this.OnEndStopCounterServer);
            }
            if ((this.onStopCounterServerCompletedDelegate == null)) {
                this.onStopCounterServerCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnStopCounterServerCompleted);
            }
            base.InvokeAsync(this.onBeginStopCounterServerDelegate, new object[] {
                        request}, this.onEndStopCounterServerDelegate, this.onStopCounterServerCompletedDelegate, userState);
        }

        public GetServiceLogListResponse GetServiceLogList(GetServiceLogListRequest request) {
            return base.Channel.GetServiceLogList(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetServiceLogList(GetServiceLogListRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetServiceLogList(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetServiceLogListResponse EndGetServiceLogList(System.IAsyncResult result) {
            return base.Channel.EndGetServiceLogList(result);
        }
        
        private System.IAsyncResult OnBeginGetServiceLogList(object[] inValues, System.AsyncCallback callback, object asyncState) {
            GetServiceLogListRequest request = ((GetServiceLogListRequest)(inValues[0]));
            return this.BeginGetServiceLogList(request, callback, asyncState);
        }
        
        private object[] OnEndGetServiceLogList(System.IAsyncResult result) {
            GetServiceLogListResponse retVal = this.EndGetServiceLogList(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetServiceLogListCompleted(object state) {
            if ((this.GetServiceLogListCompleted != null)) {
                System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs)(state));
                this.GetServiceLogListCompleted(this, new GetServiceLogListCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void GetServiceLogListAsync(GetServiceLogListRequest request) {
            this.GetServiceLogListAsync(request, null);
        }
        
        /// <remarks/>
        public void GetServiceLogListAsync(GetServiceLogListRequest request, object userState) {
            if ((this.onBeginGetServiceLogListDelegate == null)) {
                this.onBeginGetServiceLogListDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate(this.OnBeginGetServiceLogList);
            }
            if ((this.onEndGetServiceLogListDelegate == null)) {
                this.onEndGetServiceLogListDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate(this.OnEndGetServiceLogList);
            }
            if ((this.onGetServiceLogListCompletedDelegate == null)) {
                this.onGetServiceLogListCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetServiceLogListCompleted);
            }
            base.InvokeAsync(this.onBeginGetServiceLogListDelegate, new object[] {
                        request}, this.onEndGetServiceLogListDelegate, this.onGetServiceLogListCompletedDelegate, userState);
        }
        
        public GetLogTypeListResponse GetLogTypeList(GetLogTypeListRequest request) {
            return base.Channel.GetLogTypeList(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetLogTypeList(GetLogTypeListRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetLogTypeList(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetLogTypeListResponse EndGetLogTypeList(System.IAsyncResult result) {
            return base.Channel.EndGetLogTypeList(result);
        }
        
        private System.IAsyncResult OnBeginGetLogTypeList(object[] inValues, System.AsyncCallback callback, object asyncState) {
            GetLogTypeListRequest request = ((GetLogTypeListRequest)(inValues[0]));
            return this.BeginGetLogTypeList(request, callback, asyncState);
        }
        
        private object[] OnEndGetLogTypeList(System.IAsyncResult result) {
            GetLogTypeListResponse retVal = this.EndGetLogTypeList(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetLogTypeListCompleted(object state) {
            if ((this.GetLogTypeListCompleted != null)) {
                System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs)(state));
                this.GetLogTypeListCompleted(this, new GetLogTypeListCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void GetLogTypeListAsync(GetLogTypeListRequest request) {
            this.GetLogTypeListAsync(request, null);
        }
        
        /// <remarks/>
        public void GetLogTypeListAsync(GetLogTypeListRequest request, object userState) {
            if ((this.onBeginGetLogTypeListDelegate == null)) {
                this.onBeginGetLogTypeListDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate(this.OnBeginGetLogTypeList);
            }
            if ((this.onEndGetLogTypeListDelegate == null)) {
                this.onEndGetLogTypeListDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate(this.OnEndGetLogTypeList);
            }
            if ((this.onGetLogTypeListCompletedDelegate == null)) {
                this.onGetLogTypeListCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetLogTypeListCompleted);
            }
            base.InvokeAsync(this.onBeginGetLogTypeListDelegate, new object[] {
                        request}, this.onEndGetLogTypeListDelegate, this.onGetLogTypeListCompletedDelegate, userState);
        }
        
        public GetNumLogsResponse GetNumLogs(GetNumLogsRequest request) {
            return base.Channel.GetNumLogs(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetNumLogs(GetNumLogsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetNumLogs(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetNumLogsResponse EndGetNumLogs(System.IAsyncResult result) {
            return base.Channel.EndGetNumLogs(result);
        }
        
        private System.IAsyncResult OnBeginGetNumLogs(object[] inValues, System.AsyncCallback callback, object asyncState) {
            GetNumLogsRequest request = ((GetNumLogsRequest)(inValues[0]));
            return this.BeginGetNumLogs(request, callback, asyncState);
        }
        
        private object[] OnEndGetNumLogs(System.IAsyncResult result) {
            GetNumLogsResponse retVal = this.EndGetNumLogs(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetNumLogsCompleted(object state) {
            if ((this.GetNumLogsCompleted != null)) {
                System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs)(state));
                this.GetNumLogsCompleted(this, new GetNumLogsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void GetNumLogsAsync(GetNumLogsRequest request) {
            this.GetNumLogsAsync(request, null);
        }
        
        /// <remarks/>
        public void GetNumLogsAsync(GetNumLogsRequest request, object userState) {
            if ((this.onBeginGetNumLogsDelegate == null)) {
                this.onBeginGetNumLogsDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate(this.OnBeginGetNumLogs);
            }
            if ((this.onEndGetNumLogsDelegate == null)) {
                this.onEndGetNumLogsDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate(this.OnEndGetNumLogs);
            }
            if ((this.onGetNumLogsCompletedDelegate == null)) {
                this.onGetNumLogsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetNumLogsCompleted);
            }
            base.InvokeAsync(this.onBeginGetNumLogsDelegate, new object[] {
                        request}, this.onEndGetNumLogsDelegate, this.onGetNumLogsCompletedDelegate, userState);
        }
        
        public GetLogResponse GetLog(GetLogRequest request) {
            return base.Channel.GetLog(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetLog(GetLogRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetLog(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetLogResponse EndGetLog(System.IAsyncResult result) {
            return base.Channel.EndGetLog(result);
        }
        
        private System.IAsyncResult OnBeginGetLog(object[] inValues, System.AsyncCallback callback, object asyncState) {
            GetLogRequest request = ((GetLogRequest)(inValues[0]));
            return this.BeginGetLog(request, callback, asyncState);
        }
        
        private object[] OnEndGetLog(System.IAsyncResult result) {
            GetLogResponse retVal = this.EndGetLog(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetLogCompleted(object state) {
            if ((this.GetLogCompleted != null)) {
                System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs)(state));
                this.GetLogCompleted(this, new GetLogCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void GetLogAsync(GetLogRequest request) {
            this.GetLogAsync(request, null);
        }
        
        /// <remarks/>
        public void GetLogAsync(GetLogRequest request, object userState) {
            if ((this.onBeginGetLogDelegate == null)) {
                this.onBeginGetLogDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate(this.OnBeginGetLog);
            }
            if ((this.onEndGetLogDelegate == null)) {
                this.onEndGetLogDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate(this.OnEndGetLog);
            }
            if ((this.onGetLogCompletedDelegate == null)) {
                this.onGetLogCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetLogCompleted);
            }
            base.InvokeAsync(this.onBeginGetLogDelegate, new object[] {
                        request}, this.onEndGetLogDelegate, this.onGetLogCompletedDelegate, userState);
        }

        public GetErrorLogResponse GetErrorLog(GetErrorLogRequest request) {
            return base.Channel.GetErrorLog(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetErrorLog(GetErrorLogRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetErrorLog(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetErrorLogResponse EndGetErrorLog(System.IAsyncResult result) {
            return base.Channel.EndGetErrorLog(result);
        }
        
        private System.IAsyncResult OnBeginGetErrorLog(object[] inValues, System.AsyncCallback callback, object asyncState) {
            GetErrorLogRequest request = ((GetErrorLogRequest)(inValues[0]));
            return this.BeginGetErrorLog(request, callback, asyncState);
        }
        
        private object[] OnEndGetErrorLog(System.IAsyncResult result) {
            GetErrorLogResponse retVal = this.EndGetErrorLog(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetErrorLogCompleted(object state) {
            if ((this.GetErrorLogCompleted != null)) {
                System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs)(state));
                this.GetErrorLogCompleted(this, new GetErrorLogCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void GetErrorLogAsync(GetErrorLogRequest request) {
            this.GetErrorLogAsync(request, null);
        }
        
        /// <remarks/>
        public void GetErrorLogAsync(GetErrorLogRequest request, object userState) {
            if ((this.onBeginGetErrorLogDelegate == null)) {
                this.onBeginGetErrorLogDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate(this.OnBeginGetErrorLog);
            }
            if ((this.onEndGetErrorLogDelegate == null)) {
                this.onEndGetErrorLogDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate(this.OnEndGetErrorLog);
            }
            if ((this.onGetErrorLogCompletedDelegate == null)) {
                this.onGetErrorLogCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetErrorLogCompleted);
            }
            base.InvokeAsync(this.onBeginGetErrorLogDelegate, new object[] {
                        request}, this.onEndGetErrorLogDelegate, this.onGetErrorLogCompletedDelegate, userState);
        }

        public GetListOfCountersOnNetworkResponse GetListOfCountersOnNetwork(GetListOfCountersOnNetworkRequest request) {
            return base.Channel.GetListOfCountersOnNetwork(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetListOfCountersOnNetwork(GetListOfCountersOnNetworkRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetListOfCountersOnNetwork(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetListOfCountersOnNetworkResponse EndGetListOfCountersOnNetwork(System.IAsyncResult result) {
            return base.Channel.EndGetListOfCountersOnNetwork(result);
        }
        
        private System.IAsyncResult OnBeginGetListOfCountersOnNetwork(object[] inValues, System.AsyncCallback callback, object asyncState) {
            GetListOfCountersOnNetworkRequest request = ((GetListOfCountersOnNetworkRequest)(inValues[0]));
            return this.BeginGetListOfCountersOnNetwork(request, callback, asyncState);
        }
        
        private object[] OnEndGetListOfCountersOnNetwork(System.IAsyncResult result) {
            GetListOfCountersOnNetworkResponse retVal = this.EndGetListOfCountersOnNetwork(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetListOfCountersOnNetworkCompleted(object state) {
            if ((this.GetListOfCountersOnNetworkCompleted != null)) {
                System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs)(state));
                this.GetListOfCountersOnNetworkCompleted(this, new GetListOfCountersOnNetworkCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void GetListOfCountersOnNetworkAsync(GetListOfCountersOnNetworkRequest request) {
            this.GetListOfCountersOnNetworkAsync(request, null);
        }
        
        /// <remarks/>
        public void GetListOfCountersOnNetworkAsync(GetListOfCountersOnNetworkRequest request, object userState) {
            if ((this.onBeginGetListOfCountersOnNetworkDelegate == null)) {
                this.onBeginGetListOfCountersOnNetworkDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate(this.OnBeginGetListOfCountersOnNetwork);
            }
            if ((this.onEndGetListOfCountersOnNetworkDelegate == null)) {
                this.onEndGetListOfCountersOnNetworkDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate(this.OnEndGetListOfCountersOnNetwork);
            }
            if ((this.onGetListOfCountersOnNetworkCompletedDelegate == null)) {
                this.onGetListOfCountersOnNetworkCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetListOfCountersOnNetworkCompleted);
            }
            base.InvokeAsync(this.onBeginGetListOfCountersOnNetworkDelegate, new object[] {
                        request}, this.onEndGetListOfCountersOnNetworkDelegate, this.onGetListOfCountersOnNetworkCompletedDelegate, userState);
        }

        public GetListOfActionsResponse GetListOfActions(GetListOfActionsRequest request) {
            return base.Channel.GetListOfActions(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetListOfActions(GetListOfActionsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetListOfActions(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetListOfActionsResponse EndGetListOfActions(System.IAsyncResult result) {
            return base.Channel.EndGetListOfActions(result);
        }
        
        private System.IAsyncResult OnBeginGetListOfActions(object[] inValues, System.AsyncCallback callback, object asyncState) {
            GetListOfActionsRequest request = ((GetListOfActionsRequest)(inValues[0]));
            return this.BeginGetListOfActions(request, callback, asyncState);
        }
        
        private object[] OnEndGetListOfActions(System.IAsyncResult result) {
            GetListOfActionsResponse retVal = this.EndGetListOfActions(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetListOfActionsCompleted(object state) {
            if ((this.GetListOfActionsCompleted != null)) {
                System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs)(state));
                this.GetListOfActionsCompleted(this, new GetListOfActionsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void GetListOfActionsAsync(GetListOfActionsRequest request) {
            this.GetListOfActionsAsync(request, null);
        }
        
        /// <remarks/>
        public void GetListOfActionsAsync(GetListOfActionsRequest request, object userState) {
            if ((this.onBeginGetListOfActionsDelegate == null)) {
                this.onBeginGetListOfActionsDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate(this.OnBeginGetListOfActions);
            }
            if ((this.onEndGetListOfActionsDelegate == null)) {
                this.onEndGetListOfActionsDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate(this.OnEndGetListOfActions);
            }
            if ((this.onGetListOfActionsCompletedDelegate == null)) {
                this.onGetListOfActionsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetListOfActionsCompleted);
            }
            base.InvokeAsync(this.onBeginGetListOfActionsDelegate, new object[] {
                        request}, this.onEndGetListOfActionsDelegate, this.onGetListOfActionsCompletedDelegate, userState);
        }
        
        public GetStatusResponse GetStatus(GetStatusRequest request) {
            return base.Channel.GetStatus(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetStatus(GetStatusRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetStatus(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetStatusResponse EndGetStatus(System.IAsyncResult result) {
            return base.Channel.EndGetStatus(result);
        }
        
        private System.IAsyncResult OnBeginGetStatus(object[] inValues, System.AsyncCallback callback, object asyncState) {
            GetStatusRequest request = ((GetStatusRequest)(inValues[0]));
            return this.BeginGetStatus(request, callback, asyncState);
        }
        
        private object[] OnEndGetStatus(System.IAsyncResult result) {
            GetStatusResponse retVal = this.EndGetStatus(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetStatusCompleted(object state) {
            if ((this.GetStatusCompleted != null)) {
                System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs)(state));
                this.GetStatusCompleted(this, new GetStatusCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void GetStatusAsync(GetStatusRequest request) {
            this.GetStatusAsync(request, null);
        }
        
        /// <remarks/>
        public void GetStatusAsync(GetStatusRequest request, object userState) {
            if ((this.onBeginGetStatusDelegate == null)) {
                this.onBeginGetStatusDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate(this.OnBeginGetStatus);
            }
            if ((this.onEndGetStatusDelegate == null)) {
                this.onEndGetStatusDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate(this.OnEndGetStatus);
            }
            if ((this.onGetStatusCompletedDelegate == null)) {
                this.onGetStatusCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetStatusCompleted);
            }
            base.InvokeAsync(this.onBeginGetStatusDelegate, new object[] {
                        request}, this.onEndGetStatusDelegate, this.onGetStatusCompletedDelegate, userState);
        }

        public GetVersionNumberResponse GetVersionNumber(GetVersionNumberRequest request) {
            return base.Channel.GetVersionNumber(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetVersionNumber(GetVersionNumberRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetVersionNumber(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetVersionNumberResponse EndGetVersionNumber(System.IAsyncResult result) {
            return base.Channel.EndGetVersionNumber(result);
        }
        
        private System.IAsyncResult OnBeginGetVersionNumber(object[] inValues, System.AsyncCallback callback, object asyncState) {
            GetVersionNumberRequest request = ((GetVersionNumberRequest)(inValues[0]));
            return this.BeginGetVersionNumber(request, callback, asyncState);
        }
        
        private object[] OnEndGetVersionNumber(System.IAsyncResult result) {
            GetVersionNumberResponse retVal = this.EndGetVersionNumber(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetVersionNumberCompleted(object state) {
            if ((this.GetVersionNumberCompleted != null)) {
                System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IConnectionDetails>.InvokeAsyncCompletedEventArgs)(state));
                this.GetVersionNumberCompleted(this, new GetVersionNumberCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void GetVersionNumberAsync(GetVersionNumberRequest request) {
            this.GetVersionNumberAsync(request, null);
        }
        
        /// <remarks/>
        public void GetVersionNumberAsync(GetVersionNumberRequest request, object userState) {
            if ((this.onBeginGetVersionNumberDelegate == null)) {
                this.onBeginGetVersionNumberDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.BeginOperationDelegate(this.OnBeginGetVersionNumber);
            }
            if ((this.onEndGetVersionNumberDelegate == null)) {
                this.onEndGetVersionNumberDelegate = new System.ServiceModel.ClientBase<IConnectionDetails>.EndOperationDelegate(this.OnEndGetVersionNumber);
            }
            if ((this.onGetVersionNumberCompletedDelegate == null)) {
                this.onGetVersionNumberCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetVersionNumberCompleted);
            }
            base.InvokeAsync(this.onBeginGetVersionNumberDelegate, new object[] {
                        request}, this.onEndGetVersionNumberDelegate, this.onGetVersionNumberCompletedDelegate, userState);
        }
    }
}
