namespace VelriBex.ConnectionRouterWCFService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ConnectionRouterWCFService.IPolicies")]
    public interface IPolicies
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPolicies/GetClientAccessPolicy", ReplyAction="http://tempuri.org/IPolicies/GetClientAccessPolicyResponse")]
        ConnectionRouterWCFService.GetClientAccessPolicyResponse GetClientAccessPolicy(ConnectionRouterWCFService.GetClientAccessPolicyRequest request);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IPolicies/GetClientAccessPolicy", ReplyAction="http://tempuri.org/IPolicies/GetClientAccessPolicyResponse")]
        System.IAsyncResult BeginGetClientAccessPolicy(ConnectionRouterWCFService.GetClientAccessPolicyRequest request, System.AsyncCallback callback, object asyncState);
        
        ConnectionRouterWCFService.GetClientAccessPolicyResponse EndGetClientAccessPolicy(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPolicies/GetCrossDomainPolicy", ReplyAction="http://tempuri.org/IPolicies/GetCrossDomainPolicyResponse")]
        ConnectionRouterWCFService.GetCrossDomainPolicyResponse GetCrossDomainPolicy(ConnectionRouterWCFService.GetCrossDomainPolicyRequest request);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IPolicies/GetCrossDomainPolicy", ReplyAction="http://tempuri.org/IPolicies/GetCrossDomainPolicyResponse")]
        System.IAsyncResult BeginGetCrossDomainPolicy(ConnectionRouterWCFService.GetCrossDomainPolicyRequest request, System.AsyncCallback callback, object asyncState);
        
        ConnectionRouterWCFService.GetCrossDomainPolicyResponse EndGetCrossDomainPolicy(System.IAsyncResult result);
    }
}
