// Stand-in for the sensor units (a device), not the product: several emulated units sharing one bus behind one TCP port.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SensorStandIn
{
    public sealed class SensorServer
    {
        public readonly List<SensorUnit> Units = new List<SensorUnit>();
        public int Port { get; private set; }
        readonly int cameras;
        readonly ushort build;
        TcpListener listener;
        readonly List<Session> sessions = new List<Session>();
        volatile bool running;

        /// <summary>units units with CAN IDs 1, 2, ...; the first is the master with the IP board; the last cameras are validation cameras (type 47);
        /// all on firmware build <paramref name="build"/>.</summary>
        public SensorServer(int units = 1, int cameras = 0, ushort build = 460)
        {
            this.cameras = cameras;
            this.build = build;
            for (int i = 0; i < units; i++) Units.Add(null);
        }

        public SensorUnit Unit(int canId) { lock (Units) return Units.FirstOrDefault(u => u.CanId == canId); }

        /// <summary>Streams the units are sending now, over all clients.</summary>
        public int Streams { get { lock (sessions) return sessions.Sum(s => { lock (s.streams) return s.streams.Count(x => x.Until >= DateTime.UtcNow); }); } }

        public void Start(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            for (int i = 0; i < Units.Count; i++) if (Units[i] == null) Units[i] = new SensorUnit((byte)(i + 1), i, (ushort)(i >= Units.Count - cameras ? 47 : 42), Port, build);
            running = true;
            new Thread(Accept) { IsBackground = true, Name = "SensorStandIn accept" }.Start();
        }

        public void Stop()
        {
            running = false;
            try { listener.Stop(); } catch (Exception) { }
            lock (sessions) foreach (var s in sessions.ToList()) s.Close();
        }

        void Accept()
        {
            while (running)
            {
                Socket c;
                try { c = listener.AcceptSocket(); } catch (Exception) { return; }
                var s = new Session(this, c);
                lock (sessions) sessions.Add(s);
                new Thread(s.Run) { IsBackground = true, Name = "SensorStandIn session" }.Start();
            }
        }

        sealed class Stream { public SensorUnit Unit; public int To, Cmd, Sub, PeriodMs; public DateTime Next, Until; }

        /// <summary>One TCP client: the bus the tool talks to.</summary>
        sealed class Session
        {
            readonly SensorServer server;
            readonly Socket sock;
            internal readonly List<Stream> streams = new List<Stream>();
            volatile bool open = true;

            public Session(SensorServer server, Socket sock) { this.server = server; this.sock = sock; }

            public void Close()
            {
                open = false;
                try { sock.Close(); } catch (Exception) { }
                lock (server.sessions) server.sessions.Remove(this);
            }

            void Send(int to, int from, int cmd, byte[] payload, int local = 0)
            {
                byte[] b = Wire.Encode(new Frame { Header = Frame.MakeHeader(to, from, cmd, local), Payload = payload });
                lock (sock) { try { sock.Send(b); } catch (Exception) { Close(); } }
            }

            public void Run()
            {
                new Thread(Clock) { IsBackground = true, Name = "SensorStandIn streams" }.Start();
                var reader = new FrameReader();
                var buf = new byte[4096];
                while (open)
                {
                    int n;
                    try { n = sock.Receive(buf); } catch (Exception) { n = 0; }
                    if (n <= 0) break;
                    foreach (byte[] body in reader.Feed(buf, n))
                    {
                        Frame f = Wire.Decode(body);
                        if (f == null) { var g = server.Units[0]; lock (g) g.Log(9, 2); continue; }   // an error the units' error level counts
                        try { Dispatch(f); } catch (Exception e) { Console.Error.WriteLine("SensorStandIn: " + e.Message); }
                    }
                }
                Close();
            }

            void Dispatch(Frame f)
            {
                int cmd = f.Command;
                byte[] p = f.Payload;
                if (cmd == 8 && p.Length > 0) { cmd = p[0]; p = p.Skip(1).ToArray(); }
                List<SensorUnit> bus;
                lock (server.Units) bus = server.Units.ToList();
                SensorUnit gate = bus[0];
                switch (cmd)
                {
                    case 0: // ping request (no payload): every unit addressed answers [random][level]; the unit on the link last
                        if (p.Length != 0) return;
                        foreach (var u in bus.Skip(1).Concat(new[] { gate }))
                            if (f.To == 0 || f.To == u.CanId) lock (u) Send(f.From, u.CanId, 0, new Pay().S(u.RandomId).B(0).ToArray(), 1);
                        return;
                    case 1: // discovery: the unit answers with a local discovery, its neighbours on the bus report themselves under it
                        if (f.Local == 1) return;
                        foreach (var u in bus.Where(x => f.To == 0 || f.To == x.CanId))
                        {
                            Send(0, u.CanId, 1, new Pay().S(u.RandomId).B(f.From).B(1).ToArray(), 1);
                            if (f.To != 0)
                                foreach (var n in bus.Where(x => x != u)) Send(f.From, n.CanId, 2, new Pay(3).S(n.RandomId).B(u.CanId).B(1).B(1).ToArray());
                        }
                        return;
                    case 2: case 3: case 6: case 11: return;   // existence reports of the tool, pong, reset, heartbeat: nothing to answer
                    case 7: // stream request: [period u16][timeout u16][sub][trigger][cmd << 2 | prio][mode 1 periodic, 2 single]
                        {
                            if (p.Length < 8) return;
                            SensorUnit u = bus.FirstOrDefault(x => x.CanId == f.To);
                            if (u == null) return;
                            int scmd = p[6] >> 2, sub = p[4];
                            if (p[7] == 2) { byte[] d; lock (u) d = u.StreamData(scmd, sub); if (d != null) Send(f.From, u.CanId, scmd, d); return; }
                            lock (streams)
                            {
                                Stream s = streams.FirstOrDefault(x => x.Unit == u && x.Cmd == scmd && x.Sub == sub);
                                if (s == null) streams.Add(s = new Stream { Unit = u, To = f.From, Cmd = scmd, Sub = sub, Next = DateTime.UtcNow });
                                s.PeriodMs = Math.Max(1, (int)BitConverter.ToUInt16(p, 0)) * 100;
                                s.Until = DateTime.UtcNow.AddMilliseconds(BitConverter.ToUInt16(p, 2));
                            }
                            return;
                        }
                }
                foreach (var u in bus.Where(x => f.To == 0 ? cmd == 37 : f.To == x.CanId))
                {
                    List<KeyValuePair<int, byte[]>> replies;
                    int from, tool = f.From;
                    lock (u)
                    {
                        from = u.CanId;
                        replies = u.Handle(cmd, p, bus, delay => DelayedWrite(u, tool, delay));
                    }
                    foreach (var r in replies) Send(f.From, from, r.Key, r.Value);
                }
            }

            void DelayedWrite(SensorUnit u, int tool, uint seconds)
            {
                new Thread(() =>
                {
                    Thread.Sleep((int)seconds * 1000);
                    lock (u) { u.WriteFlash(); u.TakeId(); }   // written, the unit restarts on the ID it holds
                    if (open) Send(tool, u.CanId, 2, new byte[] { 2 });   // report "flash changed"
                }) { IsBackground = true }.Start();
            }

            void Clock()
            {
                while (open)
                {
                    Thread.Sleep(20);
                    List<Stream> due;
                    DateTime now = DateTime.UtcNow;
                    lock (streams)
                    {
                        streams.RemoveAll(s => s.Until < now);
                        due = streams.Where(s => s.Next <= now).ToList();
                        foreach (var s in due) s.Next = now.AddMilliseconds(s.PeriodMs);
                    }
                    foreach (var s in due)
                    {
                        byte[] d; int from;
                        lock (s.Unit) { d = s.Unit.StreamData(s.Cmd, s.Sub); from = s.Unit.CanId; }
                        if (d != null) Send(s.To, from, s.Cmd, d);
                    }
                }
            }
        }
    }
}
