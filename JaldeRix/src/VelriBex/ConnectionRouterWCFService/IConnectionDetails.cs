namespace VelriBex.ConnectionRouterWCFService {
    using System;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ConnectionRouterWCFService.IConnectionDetails")]
    public interface IConnectionDetails {
        
        // CODEGEN: Generating message contract since the operation GetCountingNetworkDetails is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetCountingNetworkDetails", ReplyAction="http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsResponse")]
        GetCountingNetworkDetailsResponse GetCountingNetworkDetails(GetCountingNetworkDetailsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetCountingNetworkDetails", ReplyAction="http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsResponse")]
        System.IAsyncResult BeginGetCountingNetworkDetails(GetCountingNetworkDetailsRequest request, System.AsyncCallback callback, object asyncState);
        
        GetCountingNetworkDetailsResponse EndGetCountingNetworkDetails(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the operation GetCountingNetworkDetailsWithIndex is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsWithIndex", ReplyAction="http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsWithIndexResponse")]
        GetCountingNetworkDetailsWithIndexResponse GetCountingNetworkDetailsWithIndex(GetCountingNetworkDetailsWithIndexRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsWithIndex", ReplyAction="http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsWithIndexResponse")]
        System.IAsyncResult BeginGetCountingNetworkDetailsWithIndex(GetCountingNetworkDetailsWithIndexRequest request, System.AsyncCallback callback, object asyncState);
        
        GetCountingNetworkDetailsWithIndexResponse EndGetCountingNetworkDetailsWithIndex(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the operation GetCountingNetworkDetailsTotal is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsTotal", ReplyAction="http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsTotalResponse")]
        GetCountingNetworkDetailsTotalResponse GetCountingNetworkDetailsTotal(GetCountingNetworkDetailsTotalRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsTotal", ReplyAction="http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsTotalResponse")]
        System.IAsyncResult BeginGetCountingNetworkDetailsTotal(GetCountingNetworkDetailsTotalRequest request, System.AsyncCallback callback, object asyncState);
        
        GetCountingNetworkDetailsTotalResponse EndGetCountingNetworkDetailsTotal(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the operation StartToolsSeverOnCountingNetwork is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/StartToolsSeverOnCountingNetwork", ReplyAction="http://tempuri.org/IConnectionDetails/StartToolsSeverOnCountingNetworkResponse")]
        StartToolsSeverOnCountingNetworkResponse StartToolsSeverOnCountingNetwork(StartToolsSeverOnCountingNetworkRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/StartToolsSeverOnCountingNetwork", ReplyAction="http://tempuri.org/IConnectionDetails/StartToolsSeverOnCountingNetworkResponse")]
        System.IAsyncResult BeginStartToolsSeverOnCountingNetwork(StartToolsSeverOnCountingNetworkRequest request, System.AsyncCallback callback, object asyncState);
        
        StartToolsSeverOnCountingNetworkResponse EndStartToolsSeverOnCountingNetwork(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the operation StopToolsServerOnCountingNetwork is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/StopToolsServerOnCountingNetwork", ReplyAction="http://tempuri.org/IConnectionDetails/StopToolsServerOnCountingNetworkResponse")]
        StopToolsServerOnCountingNetworkResponse StopToolsServerOnCountingNetwork(StopToolsServerOnCountingNetworkRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/StopToolsServerOnCountingNetwork", ReplyAction="http://tempuri.org/IConnectionDetails/StopToolsServerOnCountingNetworkResponse")]
        System.IAsyncResult BeginStopToolsServerOnCountingNetwork(StopToolsServerOnCountingNetworkRequest request, System.AsyncCallback callback, object asyncState);
        
        StopToolsServerOnCountingNetworkResponse EndStopToolsServerOnCountingNetwork(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the operation RestartToolsServerOnCountingNetwork is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/RestartToolsServerOnCountingNetwork", ReplyAction="http://tempuri.org/IConnectionDetails/RestartToolsServerOnCountingNetworkResponse")]
        RestartToolsServerOnCountingNetworkResponse RestartToolsServerOnCountingNetwork(RestartToolsServerOnCountingNetworkRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/RestartToolsServerOnCountingNetwork", ReplyAction="http://tempuri.org/IConnectionDetails/RestartToolsServerOnCountingNetworkResponse")]
        System.IAsyncResult BeginRestartToolsServerOnCountingNetwork(RestartToolsServerOnCountingNetworkRequest request, System.AsyncCallback callback, object asyncState);
        
        RestartToolsServerOnCountingNetworkResponse EndRestartToolsServerOnCountingNetwork(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the operation GetCounterServerDetails is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetCounterServerDetails", ReplyAction="http://tempuri.org/IConnectionDetails/GetCounterServerDetailsResponse")]
        GetCounterServerDetailsResponse GetCounterServerDetails(GetCounterServerDetailsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetCounterServerDetails", ReplyAction="http://tempuri.org/IConnectionDetails/GetCounterServerDetailsResponse")]
        System.IAsyncResult BeginGetCounterServerDetails(GetCounterServerDetailsRequest request, System.AsyncCallback callback, object asyncState);
        
        GetCounterServerDetailsResponse EndGetCounterServerDetails(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the operation StartCounterServer is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/StartCounterServer", ReplyAction="http://tempuri.org/IConnectionDetails/StartCounterServerResponse")]
        StartCounterServerResponse StartCounterServer(StartCounterServerRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/StartCounterServer", ReplyAction="http://tempuri.org/IConnectionDetails/StartCounterServerResponse")]
        System.IAsyncResult BeginStartCounterServer(StartCounterServerRequest request, System.AsyncCallback callback, object asyncState);
        
        StartCounterServerResponse EndStartCounterServer(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the operation RestartCounterServer is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/RestartCounterServer", ReplyAction="http://tempuri.org/IConnectionDetails/RestartCounterServerResponse")]
        RestartCounterServerResponse RestartCounterServer(RestartCounterServerRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/RestartCounterServer", ReplyAction="http://tempuri.org/IConnectionDetails/RestartCounterServerResponse")]
        System.IAsyncResult BeginRestartCounterServer(RestartCounterServerRequest request, System.AsyncCallback callback, object asyncState);
        
        RestartCounterServerResponse EndRestartCounterServer(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the operation StopCounterServer is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/StopCounterServer", ReplyAction="http://tempuri.org/IConnectionDetails/StopCounterServerResponse")]
        StopCounterServerResponse StopCounterServer(StopCounterServerRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/StopCounterServer", ReplyAction="http://tempuri.org/IConnectionDetails/StopCounterServerResponse")]
        System.IAsyncResult BeginStopCounterServer(StopCounterServerRequest request, System.AsyncCallback callback, object asyncState);
        
        StopCounterServerResponse EndStopCounterServer(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the operation GetServiceLogList is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetServiceLogList", ReplyAction="http://tempuri.org/IConnectionDetails/GetServiceLogListResponse")]
        GetServiceLogListResponse GetServiceLogList(GetServiceLogListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetServiceLogList", ReplyAction="http://tempuri.org/IConnectionDetails/GetServiceLogListResponse")]
        System.IAsyncResult BeginGetServiceLogList(GetServiceLogListRequest request, System.AsyncCallback callback, object asyncState);
        
        GetServiceLogListResponse EndGetServiceLogList(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the operation GetLogTypeList is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetLogTypeList", ReplyAction="http://tempuri.org/IConnectionDetails/GetLogTypeListResponse")]
        GetLogTypeListResponse GetLogTypeList(GetLogTypeListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetLogTypeList", ReplyAction="http://tempuri.org/IConnectionDetails/GetLogTypeListResponse")]
        System.IAsyncResult BeginGetLogTypeList(GetLogTypeListRequest request, System.AsyncCallback callback, object asyncState);
        
        GetLogTypeListResponse EndGetLogTypeList(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the operation GetNumLogs is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetNumLogs", ReplyAction="http://tempuri.org/IConnectionDetails/GetNumLogsResponse")]
        GetNumLogsResponse GetNumLogs(GetNumLogsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetNumLogs", ReplyAction="http://tempuri.org/IConnectionDetails/GetNumLogsResponse")]
        System.IAsyncResult BeginGetNumLogs(GetNumLogsRequest request, System.AsyncCallback callback, object asyncState);
        
        GetNumLogsResponse EndGetNumLogs(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the operation GetLog is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetLog", ReplyAction="http://tempuri.org/IConnectionDetails/GetLogResponse")]
        GetLogResponse GetLog(GetLogRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetLog", ReplyAction="http://tempuri.org/IConnectionDetails/GetLogResponse")]
        System.IAsyncResult BeginGetLog(GetLogRequest request, System.AsyncCallback callback, object asyncState);
        
        GetLogResponse EndGetLog(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the operation GetErrorLog is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetErrorLog", ReplyAction="http://tempuri.org/IConnectionDetails/GetErrorLogResponse")]
        GetErrorLogResponse GetErrorLog(GetErrorLogRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetErrorLog", ReplyAction="http://tempuri.org/IConnectionDetails/GetErrorLogResponse")]
        System.IAsyncResult BeginGetErrorLog(GetErrorLogRequest request, System.AsyncCallback callback, object asyncState);
        
        GetErrorLogResponse EndGetErrorLog(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the operation GetListOfCountersOnNetwork is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetListOfCountersOnNetwork", ReplyAction="http://tempuri.org/IConnectionDetails/GetListOfCountersOnNetworkResponse")]
        GetListOfCountersOnNetworkResponse GetListOfCountersOnNetwork(GetListOfCountersOnNetworkRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetListOfCountersOnNetwork", ReplyAction="http://tempuri.org/IConnectionDetails/GetListOfCountersOnNetworkResponse")]
        System.IAsyncResult BeginGetListOfCountersOnNetwork(GetListOfCountersOnNetworkRequest request, System.AsyncCallback callback, object asyncState);
        
        GetListOfCountersOnNetworkResponse EndGetListOfCountersOnNetwork(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the operation GetListOfActions is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetListOfActions", ReplyAction="http://tempuri.org/IConnectionDetails/GetListOfActionsResponse")]
        GetListOfActionsResponse GetListOfActions(GetListOfActionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetListOfActions", ReplyAction="http://tempuri.org/IConnectionDetails/GetListOfActionsResponse")]
        System.IAsyncResult BeginGetListOfActions(GetListOfActionsRequest request, System.AsyncCallback callback, object asyncState);
        
        GetListOfActionsResponse EndGetListOfActions(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the operation GetStatus is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetStatus", ReplyAction="http://tempuri.org/IConnectionDetails/GetStatusResponse")]
        GetStatusResponse GetStatus(GetStatusRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetStatus", ReplyAction="http://tempuri.org/IConnectionDetails/GetStatusResponse")]
        System.IAsyncResult BeginGetStatus(GetStatusRequest request, System.AsyncCallback callback, object asyncState);
        
        GetStatusResponse EndGetStatus(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the operation GetVersionNumber is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetVersionNumber", ReplyAction="http://tempuri.org/IConnectionDetails/GetVersionNumberResponse")]
        GetVersionNumberResponse GetVersionNumber(GetVersionNumberRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetVersionNumber", ReplyAction="http://tempuri.org/IConnectionDetails/GetVersionNumberResponse")]
        System.IAsyncResult BeginGetVersionNumber(GetVersionNumberRequest request, System.AsyncCallback callback, object asyncState);
        
        GetVersionNumberResponse EndGetVersionNumber(System.IAsyncResult result);
    }
}
