// Stand-in for the connection router server, not the product: mono ConnectionRouter.exe <port> [units=N] [networks.txt | "device,serial[,host,port][,running]" ...]
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace ConnectionRouter
{
    static class Program
    {
        static void Main(string[] args)
        {
            var router = new RouterServer();
            int units = 1;
            foreach (var a in args.Skip(1))
                if (a.StartsWith("units=")) units = int.Parse(a.Substring(6));
                else foreach (var line in File.Exists(a) ? File.ReadAllLines(a) : new[] { a }) router.Add(line);
            router.Start(args.Length > 0 ? int.Parse(args[0]) : 0, units);
            Console.WriteLine("ConnectionRouter (connection router stand-in) on http://127.0.0.1:" + router.Port + "/ConnectionRouterControl");
            foreach (var d in router.Devices)
                Console.WriteLine("  device " + d + ": " + string.Join(", ", router.Masters.Where(m => m.Device == d)
                    .Select(m => m.Serial + " tools server " + m.Host + ":" + m.Port + (m.Running ? " running" : ""))));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
