using System.Windows;
using System.Collections.ObjectModel;
using System.ServiceModel;
using VelriBex.ConnectionRouterWCFService;
using System.ServiceModel.Channels;
using DorlaTia.BlackfinCore;
using BlackfinDev;

namespace JaldeRix
{
    /// <summary>
    /// Holds one device end point and its master networks. NumberOfMasters is set on its own and is
    /// not computed from Masters.
    /// </summary>
    public class ConnectionRouterObject
    {
        public string DeviceEndPoint { get; set; }
        public ObservableCollection<CountingNetworkDetails> Masters { get; set; }
        public int NumberOfMasters { get; set; }
    }
}
