// Stand-in for the connection router server, not the product: devices and their counting networks (masters) served over IConnectionDetails.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using SensorStandIn;
using VelriBex.ConnectionRouterWCFService;

namespace ConnectionRouter
{
    /// <summary>Server side of the operations the program calls, with the client contract's names and actions.</summary>
    [ServiceContract(Name = "IConnectionDetails", Namespace = "http://tempuri.org/")]
    public interface IRouterControl
    {
        [OperationContract(Action = "http://tempuri.org/IConnectionDetails/GetCounterServerDetails", ReplyAction = "http://tempuri.org/IConnectionDetails/GetCounterServerDetailsResponse")]
        GetCounterServerDetailsResponse GetCounterServerDetails(GetCounterServerDetailsRequest request);

        [OperationContract(Action = "http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsTotal", ReplyAction = "http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsTotalResponse")]
        GetCountingNetworkDetailsTotalResponse GetCountingNetworkDetailsTotal(GetCountingNetworkDetailsTotalRequest request);

        [OperationContract(Action = "http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsWithIndex", ReplyAction = "http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsWithIndexResponse")]
        GetCountingNetworkDetailsWithIndexResponse GetCountingNetworkDetailsWithIndex(GetCountingNetworkDetailsWithIndexRequest request);

        [OperationContract(Action = "http://tempuri.org/IConnectionDetails/StartToolsSeverOnCountingNetwork", ReplyAction = "http://tempuri.org/IConnectionDetails/StartToolsSeverOnCountingNetworkResponse")]
        StartToolsSeverOnCountingNetworkResponse StartToolsSeverOnCountingNetwork(StartToolsSeverOnCountingNetworkRequest request);
    }

    public sealed class Master { public string Device, Serial, Host; public int Port; public bool Running; }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class RouterServer : IRouterControl
    {
        public readonly List<string> Devices = new List<string>();
        public readonly List<Master> Masters = new List<Master>();
        /// <summary>The sensor stand-in serving as tools server of every master given without an address.</summary>
        public SensorServer Sensor;
        public int Port { get; private set; }
        ServiceHost host;

        /// <summary>One line "device [serial [host port] [running]]", spaces or commas; '#' lines are comments.</summary>
        public void Add(string line)
        {
            var t = line.Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (t.Length == 0 || t[0].StartsWith("#")) return;
            lock (Masters)
            {
                if (!Devices.Contains(t[0])) Devices.Add(t[0]);
                var at = t.Skip(2).Where(s => s != "running").ToArray();
                if (t.Length > 1)
                    Masters.Add(new Master { Device = t[0], Serial = t[1], Host = at.Length > 1 ? at[0] : null, Port = at.Length > 1 ? int.Parse(at[1]) : 0, Running = t.Contains("running") });
            }
        }

        /// <summary>Serves http://127.0.0.1:port/ConnectionRouterControl, loopback only (port 0: a free one); starts the sensor stand-in with sensorUnits units if a master needs it.</summary>
        public void Start(int port = 0, int sensorUnits = 1)
        {
            lock (Masters)
                foreach (var m in Masters.Where(m => m.Host == null))
                {
                    if (Sensor == null) { Sensor = new SensorServer(sensorUnits); Sensor.Start(0); }
                    m.Host = "127.0.0.1";
                    m.Port = Sensor.Port;
                }
            if (port == 0) { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); }
            Port = port;
            host = new ServiceHost(this);
            host.AddServiceEndpoint(typeof(IRouterControl), new BasicHttpBinding { HostNameComparisonMode = HostNameComparisonMode.Exact }, "http://127.0.0.1:" + port + "/ConnectionRouterControl");
            host.Open();
        }

        public void Stop()
        {
            try { host.Close(); } catch (Exception) { host.Abort(); }
            if (Sensor != null) Sensor.Stop();
        }

        public GetCounterServerDetailsResponse GetCounterServerDetails(GetCounterServerDetailsRequest request)
        {
            lock (Masters) return new GetCounterServerDetailsResponse(Devices.Select(d => new CounterServerDetails { EndPointDetails = d }).ToArray());
        }

        public GetCountingNetworkDetailsTotalResponse GetCountingNetworkDetailsTotal(GetCountingNetworkDetailsTotalRequest request)
        {
            lock (Masters) return new GetCountingNetworkDetailsTotalResponse(Of(request.endPoint).Count());
        }

        /// <summary>Masters startIndex..endIndex (inclusive) of the device; (0,-1) gives an empty array.</summary>
        public GetCountingNetworkDetailsWithIndexResponse GetCountingNetworkDetailsWithIndex(GetCountingNetworkDetailsWithIndexRequest request)
        {
            lock (Masters)
                return new GetCountingNetworkDetailsWithIndexResponse(Of(request.endPoint).Skip(request.startIndex)
                    .Take(request.endIndex - request.startIndex + 1).Select(m => new CountingNetworkDetails
                    {
                        ToolsServerIP = m.Host, ToolsServerPort = m.Port, ToolsServerRunning = m.Running,
                        UnitSummary = new CountingNetworkUnitSummary { MasterSerialNumber = m.Serial, Units = new UnitSummaryEntry[0] }
                    }).ToArray());
        }

        /// <summary>Marks the master's tools server running; false for an unknown serial.</summary>
        public StartToolsSeverOnCountingNetworkResponse StartToolsSeverOnCountingNetwork(StartToolsSeverOnCountingNetworkRequest request)
        {
            lock (Masters)
            {
                var m = Masters.FirstOrDefault(x => x.Serial == request.masterSerialNumber);
                if (m != null) m.Running = true;
                return new StartToolsSeverOnCountingNetworkResponse(m != null);
            }
        }

        IEnumerable<Master> Of(string device) { return Masters.Where(m => m.Device == device); }
    }
}
