// Message contracts and completed-event classes of the IConnectionDetails operations (the generated parts the client lacked).
namespace VelriBex.ConnectionRouterWCFService {
    /// <summary>
    /// IsWrapped with this WrapperName and WrapperNamespace sets the XML element that holds the
    /// request body; the service matches on that element, while the class name never goes on the
    /// wire.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCountingNetworkDetails", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetCountingNetworkDetailsRequest {
        /// <summary>
        /// With no body members the request is sent as an empty wrapper element, so the operation
        /// takes no arguments.
        /// </summary>
        public GetCountingNetworkDetailsRequest() { }
    }

    /// <summary>
    /// A reply is read as this type only when its wrapper element has this name and namespace, so
    /// changing WrapperName breaks the exchange.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCountingNetworkDetailsResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetCountingNetworkDetailsResponse {
    }

    /// <summary>
    /// Gives the operation its own completed-args type; its Result casts results[0] to
    /// GetCountingNetworkDetailsResponse, so the response must be the first element of the results
    /// array.
    /// </summary>
    public class GetCountingNetworkDetailsCompletedEventArgs : ConnectionDetailsCompletedEventArgs<GetCountingNetworkDetailsResponse> {
        /// <summary>
        /// Forwards all four values unchanged: results is kept for Result, and the other three go
        /// to AsyncCompletedEventArgs.
        /// </summary>
        public GetCountingNetworkDetailsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    /// <summary>
    /// The ranged request sends three body members inside one wrapper, in the Order values 0, 1 and
    /// 2.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCountingNetworkDetailsWithIndex", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetCountingNetworkDetailsWithIndexRequest {
        /// <summary>
        /// Order fixes where the element sits in the wrapper, with endPoint first; swapping Order
        /// values changes the body the service receives.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public string endPoint;
        /// <summary>
        /// No Name is given, so the field name becomes the element name, and renaming startIndex
        /// renames the element on the wire as well.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public int startIndex;
        /// <summary>
        /// endIndex is sent as given, with no check here that it is at least startIndex or that
        /// either is non-negative.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public int endIndex;
        /// <summary>
        /// Leaves endPoint null and both indexes 0 until the fields are assigned one by one.
        /// </summary>
        public GetCountingNetworkDetailsWithIndexRequest() { }
        /// <summary>
        /// Copies the arguments in their Order sequence; for example, ("A", 0, 9) gives endPoint
        /// "A", startIndex 0 and endIndex 9.
        /// </summary>
        public GetCountingNetworkDetailsWithIndexRequest(string endPoint, int startIndex, int endIndex) { this.endPoint = endPoint; this.startIndex = startIndex; this.endIndex = endIndex; }
    }

    /// <summary>
    /// The reply's only body member is the details array, which is carried inside this wrapper
    /// element.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCountingNetworkDetailsWithIndexResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetCountingNetworkDetailsWithIndexResponse {
        /// <summary>
        /// The element name comes from this field name, so the field keeps the service's long name;
        /// renaming it stops the array from being read.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public CountingNetworkDetails[] GetCountingNetworkDetailsWithIndexResult;
        /// <summary>
        /// Leaves the array null until it is set.
        /// </summary>
        public GetCountingNetworkDetailsWithIndexResponse() { }
        /// <summary>
        /// Stores the given array itself rather than a copy, so later changes to the caller's array
        /// show through this response.
        /// </summary>
        public GetCountingNetworkDetailsWithIndexResponse(CountingNetworkDetails[] GetCountingNetworkDetailsWithIndexResult) { this.GetCountingNetworkDetailsWithIndexResult = GetCountingNetworkDetailsWithIndexResult; }
    }

    /// <summary>
    /// To get the details, read Result.GetCountingNetworkDetailsWithIndexResult; Result throws
    /// first if the call failed or was cancelled.
    /// </summary>
    public class GetCountingNetworkDetailsWithIndexCompletedEventArgs : ConnectionDetailsCompletedEventArgs<GetCountingNetworkDetailsWithIndexResponse> {
        public GetCountingNetworkDetailsWithIndexCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    /// <summary>
    /// Unlike the ranged request, this one carries only the endpoint and no index range.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCountingNetworkDetailsTotal", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetCountingNetworkDetailsTotalRequest {
        /// <summary>
        /// endPoint is the only body member and goes out as the endPoint element.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public string endPoint;
        public GetCountingNetworkDetailsTotalRequest() { }
        /// <summary>
        /// Sets endPoint exactly as passed; null is not rejected here.
        /// </summary>
        public GetCountingNetworkDetailsTotalRequest(string endPoint) { this.endPoint = endPoint; }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCountingNetworkDetailsTotalResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetCountingNetworkDetailsTotalResponse {
        /// <summary>
        /// A single int is the whole answer, read as Result.GetCountingNetworkDetailsTotalResult.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int GetCountingNetworkDetailsTotalResult;
        public GetCountingNetworkDetailsTotalResponse() { }
        public GetCountingNetworkDetailsTotalResponse(int GetCountingNetworkDetailsTotalResult) { this.GetCountingNetworkDetailsTotalResult = GetCountingNetworkDetailsTotalResult; }
    }

    /// <summary>
    /// Result casts results[0] to the total response, so a results array with another type first
    /// throws InvalidCastException.
    /// </summary>
    public class GetCountingNetworkDetailsTotalCompletedEventArgs : ConnectionDetailsCompletedEventArgs<GetCountingNetworkDetailsTotalResponse> {
        public GetCountingNetworkDetailsTotalCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    /// <summary>
    /// masterSerialNumber is this start request's only argument; the stop and restart requests
    /// below for the same server carry none.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="StartToolsSeverOnCountingNetwork", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class StartToolsSeverOnCountingNetworkRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public string masterSerialNumber;
        public StartToolsSeverOnCountingNetworkRequest() { }
        /// <summary>
        /// Stores the serial number as given, without checking its format.
        /// </summary>
        public StartToolsSeverOnCountingNetworkRequest(string masterSerialNumber) { this.masterSerialNumber = masterSerialNumber; }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="StartToolsSeverOnCountingNetworkResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class StartToolsSeverOnCountingNetworkResponse {
        /// <summary>
        /// The outcome arrives as one bool in this element, read through
        /// Result.StartToolsSeverOnCountingNetworkResult.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public bool StartToolsSeverOnCountingNetworkResult;
        public StartToolsSeverOnCountingNetworkResponse() { }
        public StartToolsSeverOnCountingNetworkResponse(bool StartToolsSeverOnCountingNetworkResult) { this.StartToolsSeverOnCountingNetworkResult = StartToolsSeverOnCountingNetworkResult; }
    }

    public class StartToolsSeverOnCountingNetworkCompletedEventArgs : ConnectionDetailsCompletedEventArgs<StartToolsSeverOnCountingNetworkResponse> {
        public StartToolsSeverOnCountingNetworkCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    /// <summary>
    /// Stop sends just the empty wrapper, so which server stops is left to the service.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="StopToolsServerOnCountingNetwork", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class StopToolsServerOnCountingNetworkRequest {
        public StopToolsServerOnCountingNetworkRequest() { }
    }

    /// <summary>
    /// The reply has no body members, so success shows only as Error being null and Cancelled being
    /// false on the completed args.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="StopToolsServerOnCountingNetworkResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class StopToolsServerOnCountingNetworkResponse {
    }

    /// <summary>
    /// Result here returns a response with no data; read Error and Cancelled instead of Result to
    /// learn the outcome.
    /// </summary>
    public class StopToolsServerOnCountingNetworkCompletedEventArgs : ConnectionDetailsCompletedEventArgs<StopToolsServerOnCountingNetworkResponse> {
        public StopToolsServerOnCountingNetworkCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    /// <summary>
    /// Restart, like stop, has no arguments and an empty reply.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="RestartToolsServerOnCountingNetwork", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class RestartToolsServerOnCountingNetworkRequest {
        public RestartToolsServerOnCountingNetworkRequest() { }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="RestartToolsServerOnCountingNetworkResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class RestartToolsServerOnCountingNetworkResponse {
    }

    public class RestartToolsServerOnCountingNetworkCompletedEventArgs : ConnectionDetailsCompletedEventArgs<RestartToolsServerOnCountingNetworkResponse> {
        public RestartToolsServerOnCountingNetworkCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    /// <summary>
    /// Asks for the counter server details with an empty request.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCounterServerDetails", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetCounterServerDetailsRequest {
        public GetCounterServerDetailsRequest() { }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCounterServerDetailsResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetCounterServerDetailsResponse {
        /// <summary>
        /// The reply is an array of CounterServerDetails data contracts, each read with that type's
        /// own data contract rules.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public CounterServerDetails[] GetCounterServerDetailsResult;
        public GetCounterServerDetailsResponse() { }
        /// <summary>
        /// Keeps the caller's array rather than copying it.
        /// </summary>
        public GetCounterServerDetailsResponse(CounterServerDetails[] GetCounterServerDetailsResult) { this.GetCounterServerDetailsResult = GetCounterServerDetailsResult; }
    }

    public class GetCounterServerDetailsCompletedEventArgs : ConnectionDetailsCompletedEventArgs<GetCounterServerDetailsResponse> {
        public GetCounterServerDetailsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    /// <summary>
    /// Start, restart and stop of the counter server take no arguments and return empty replies.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="StartCounterServer", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class StartCounterServerRequest {
        public StartCounterServerRequest() { }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="StartCounterServerResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class StartCounterServerResponse {
    }

    /// <summary>
    /// For this and the other empty replies, Error and Cancelled are all the completed args can
    /// tell.
    /// </summary>
    public class StartCounterServerCompletedEventArgs : ConnectionDetailsCompletedEventArgs<StartCounterServerResponse> {
        public StartCounterServerCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="RestartCounterServer", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class RestartCounterServerRequest {
        public RestartCounterServerRequest() { }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="RestartCounterServerResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class RestartCounterServerResponse {
    }

    public class RestartCounterServerCompletedEventArgs : ConnectionDetailsCompletedEventArgs<RestartCounterServerResponse> {
        public RestartCounterServerCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    /// <summary>
    /// Stop sends only the wrapper element, so its wrapper name alone tells the service which
    /// operation is meant.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="StopCounterServer", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class StopCounterServerRequest {
        public StopCounterServerRequest() { }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="StopCounterServerResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class StopCounterServerResponse {
    }

    public class StopCounterServerCompletedEventArgs : ConnectionDetailsCompletedEventArgs<StopCounterServerResponse> {
        public StopCounterServerCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    /// <summary>
    /// From here to GetVersionNumber, each request sends an empty wrapper, and each response
    /// declares no body members.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetServiceLogList", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetServiceLogListRequest {
        public GetServiceLogListRequest() { }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetServiceLogListResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetServiceLogListResponse {
    }

    /// <summary>
    /// Result returns a GetServiceLogListResponse that holds no fields, so there is no list to read
    /// from it.
    /// </summary>
    public class GetServiceLogListCompletedEventArgs : ConnectionDetailsCompletedEventArgs<GetServiceLogListResponse> {
        public GetServiceLogListCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLogTypeList", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetLogTypeListRequest {
        public GetLogTypeListRequest() { }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLogTypeListResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetLogTypeListResponse {
    }

    public class GetLogTypeListCompletedEventArgs : ConnectionDetailsCompletedEventArgs<GetLogTypeListResponse> {
        public GetLogTypeListCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    /// <summary>
    /// Asking for the number of logs takes no arguments, so no count range or filter is sent.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetNumLogs", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetNumLogsRequest {
        public GetNumLogsRequest() { }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetNumLogsResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetNumLogsResponse {
    }

    public class GetNumLogsCompletedEventArgs : ConnectionDetailsCompletedEventArgs<GetNumLogsResponse> {
        public GetNumLogsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    /// <summary>
    /// GetLog sends no argument that picks a log, because its request has no body members.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLog", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetLogRequest {
        public GetLogRequest() { }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLogResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetLogResponse {
    }

    public class GetLogCompletedEventArgs : ConnectionDetailsCompletedEventArgs<GetLogResponse> {
        public GetLogCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetErrorLog", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetErrorLogRequest {
        public GetErrorLogRequest() { }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetErrorLogResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetErrorLogResponse {
    }

    public class GetErrorLogCompletedEventArgs : ConnectionDetailsCompletedEventArgs<GetErrorLogResponse> {
        public GetErrorLogCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    /// <summary>
    /// Each wrapper name must stay exactly as written, because the service tells the operations
    /// apart by these element names.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetListOfCountersOnNetwork", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetListOfCountersOnNetworkRequest {
        public GetListOfCountersOnNetworkRequest() { }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetListOfCountersOnNetworkResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetListOfCountersOnNetworkResponse {
    }

    public class GetListOfCountersOnNetworkCompletedEventArgs : ConnectionDetailsCompletedEventArgs<GetListOfCountersOnNetworkResponse> {
        public GetListOfCountersOnNetworkCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetListOfActions", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetListOfActionsRequest {
        public GetListOfActionsRequest() { }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetListOfActionsResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetListOfActionsResponse {
    }

    public class GetListOfActionsCompletedEventArgs : ConnectionDetailsCompletedEventArgs<GetListOfActionsResponse> {
        public GetListOfActionsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    /// <summary>
    /// Status and version replies, like those above, give no value through Result, only success or
    /// failure.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetStatus", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetStatusRequest {
        public GetStatusRequest() { }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetStatusResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetStatusResponse {
    }

    public class GetStatusCompletedEventArgs : ConnectionDetailsCompletedEventArgs<GetStatusResponse> {
        public GetStatusCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetVersionNumber", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetVersionNumberRequest {
        public GetVersionNumberRequest() { }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetVersionNumberResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetVersionNumberResponse {
    }

    /// <summary>
    /// The last completed-args type follows the same pattern: four values passed to the generic
    /// base unchanged.
    /// </summary>
    public class GetVersionNumberCompletedEventArgs : ConnectionDetailsCompletedEventArgs<GetVersionNumberResponse> {
        public GetVersionNumberCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    /// <summary>
    /// One base class serves every operation; TResponse fixes the type that Result casts to, so
    /// each subclass differs only in its name and response type.
    /// </summary>
    public class ConnectionDetailsCompletedEventArgs<TResponse> : System.ComponentModel.AsyncCompletedEventArgs {
        /// <summary>
        /// Holds the values handed back by the asynchronous call; Result reads only index 0 and
        /// ignores the rest.
        /// </summary>
        private object[] results;
        /// <summary>
        /// Passes the error, cancelled flag and user state to AsyncCompletedEventArgs and keeps
        /// results for Result.
        /// </summary>
        public ConnectionDetailsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// RaiseExceptionIfNecessary throws TargetInvocationException wrapping Error when the call
        /// failed, or InvalidOperationException when it was cancelled; otherwise results[0] is
        /// cast, so a null results array throws NullReferenceException.
        /// </summary>
        public TResponse Result { get { this.RaiseExceptionIfNecessary(); return ((TResponse)(this.results[0])); } }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="CounterServerDetails", Namespace="http://schemas.datacontract.org/2004/07/ConnectionRouterWCF")]
    public partial class CounterServerDetails : object, System.Runtime.Serialization.IExtensibleDataObject {
        /// <summary>
        /// Elements the contract does not declare are kept here when read and written back when
        /// sent, so a received object round-trips without losing them.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
        /// <summary>
        /// No Name or Order is set, so the element name is EndPointDetails, and with one member the
        /// order cannot matter.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EndPointDetails { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="UnitSummaryEntry", Namespace="http://schemas.datacontract.org/2004/07/Interfaces")]
    public partial class UnitSummaryEntry : object, System.Runtime.Serialization.IExtensibleDataObject {
        /// <summary>
        /// No data members are declared, so every element of a received entry goes into
        /// ExtensionData and can only be passed back on, not read.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }
}
