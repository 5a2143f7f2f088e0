// Stand-in for the sensor units (a device), not the product: mono SensorStandIn.exe [port] [units] [cameras] [build] serves units until killed.
using System;
using System.Threading;

namespace SensorStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 4505, units = args.Length > 1 ? int.Parse(args[1]) : 1;
            var server = new SensorServer(units, args.Length > 2 ? int.Parse(args[2]) : 0, args.Length > 3 ? ushort.Parse(args[3]) : (ushort)460);
            server.Start(port);
            Console.WriteLine("SensorStandIn (sensor unit stand-in) on 127.0.0.1:" + server.Port + ", " + units + " unit(s):");
            foreach (var u in server.Units)
                Console.WriteLine("  CAN id " + u.CanId + ", random id " + u.RandomId + ", device type " + u.DeviceType + ", build " + u.Build
                    + (u.Master ? ", master" : ""));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
