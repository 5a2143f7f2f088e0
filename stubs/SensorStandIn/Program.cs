// Stand-in for the sensor units (a device), not the product: mono SensorStandIn.exe [port] [units] [cameras] serves units until killed.
using System;
using System.Threading;

namespace SensorStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 4505, units = args.Length > 1 ? int.Parse(args[1]) : 1;
            var server = new SensorServer(units, args.Length > 2 ? int.Parse(args[2]) : 0);
            server.Start(port);
            Console.WriteLine("SensorStandIn (sensor unit stand-in) on 127.0.0.1:" + server.Port + ", " + units + " unit(s):");
            foreach (var u in server.Units)
                Console.WriteLine("  CAN id " + u.CanId + ", random id " + u.RandomId + ", device type " + u.DeviceType + ", build " + u.Build
                    + (u.Master ? ", master" : ""));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
