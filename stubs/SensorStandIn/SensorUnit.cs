// Stand-in for the sensor units (a device), not the product: one emulated unit, its state in memory and its answers from that state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SensorStandIn
{
    public sealed class FlashValue
    {
        public ushort Type;   // 0x1000 short, 0x2000 long, 0x3000 float, 0x4000 string, 0x7000 byte; 0 = not known
        public byte[] Data;
        public FlashValue(ushort type, byte[] data) { Type = type; Data = data; }
        public FlashValue Copy() { return new FlashValue(Type, (byte[])Data.Clone()); }
    }

    public sealed class UnitLogEntry
    {
        public uint Type, Time;
        public byte[] Data;
    }

    /// <summary>Validation camera: a recording made from a finished schedule entry, or a schedule entry.</summary>
    public sealed class Recording { public byte Id, Type; public uint Start, End, Frames; public short UtcMinutes; }

    public sealed class SensorUnit
    {
        public const ushort SHORT = 0x1000, LONG = 0x2000, FLOAT = 0x3000, STRING = 0x4000, BYTE = 0x7000;
        static readonly DateTime epoch = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        static readonly Random rnd = new Random();

        public byte CanId;
        public readonly ushort RandomId;
        public ushort DeviceType, Major, Minor, ProtocolVersion = 1, HardwareAvailable = 1, DisableFlag;
        public byte BoardRevision = 1, BoardByte;
        public bool Master;
        public int WarmupSeconds;
        public readonly DateTime Started = DateTime.UtcNow;
        public long ClockOffset;                                         // seconds added to the host clock by a date/time set
        public readonly SortedDictionary<ushort, FlashValue> Flash = new SortedDictionary<ushort, FlashValue>();
        public SortedDictionary<ushort, FlashValue> Defaults, Written;    // reset target; copy last written to flash
        public int FlashWrites;
        public readonly List<KeyValuePair<string, string>> NetConfig = new List<KeyValuePair<string, string>>();
        public readonly List<UnitLogEntry> CountLog = new List<UnitLogEntry>(), DeviceLog = new List<UnitLogEntry>();
        public uint CountLogFirst, DeviceLogFirst, LastCountLogTime;
        public readonly List<ushort> ActiveDiagnostics = new List<ushort>();
        public DateTime CountsResetAt = DateTime.UtcNow;
        public readonly List<Recording> Recordings = new List<Recording>(), Schedule = new List<Recording>();
        public const int MaxSessions = 16, FramesPerSecond = 5, FrameBytes = 12000;
        public const uint VideoStorage = 1u << 30;
        public static readonly Dictionary<uint, string> Messages = new Dictionary<uint, string>
        {
            { 1, "Power up" }, { 2, "Flash table written" }, { 3, "Flash table reset to defaults" }, { 4, "Date and time set" },
            { 5, "Counts reset" }, { 6, "Network configuration changed" }, { 7, "Count log cleared" }, { 8, "Flash entry set" },
            { 9, "Frame with a bad CRC received" }
        };

        /// <summary>build: the firmware revision; before 453 the unit holds the old flash layout, from 453 the CAN I/O one.</summary>
        public SensorUnit(byte canId, int index, ushort deviceType = 42, int port = 0, ushort build = 460)
        {
            CanId = canId; DeviceType = deviceType; Master = index == 0;
            lock (rnd) RandomId = (ushort)rnd.Next(1, 0x7FFF);
            BoardByte = (byte)(index == 0 ? 5 : 3);
            Major = 2; Minor = build;
            uint serial = 4200000u + RandomId;
            Str(0, "Unit " + canId); Set(1, SHORT, S(canId)); Str(2, "DEV" + serial); Str(3, "Site"); Str(4, "S1"); Str(5, "en-GB");
            Set(6, LONG, BitConverter.GetBytes(serial)); Set(11, SHORT, S(0)); Set(12, SHORT, S(0)); Str(13, "PC" + deviceType);
            Set(14, SHORT, S(0)); Str(15, "");
            Set(5122, BYTE, new byte[] { 0 });
            Set(6144, SHORT, S(3000)); Set(6145, SHORT, S(index * 2000)); Set(6146, SHORT, S(0)); Set(6147, BYTE, new byte[] { 1 });
            Set(6148, FLOAT, BitConverter.GetBytes(1.0f)); Set(6149, BYTE, new byte[16]); Set(6150, BYTE, new byte[] { 1 }); Set(6151, BYTE, new byte[] { 0 }); Set(6153, SHORT, S(0));
            Set(7168, SHORT, new Pay(1, 2).S(-1000).S(0).S(1000).S(0).ToArray());
            for (ushort k = 7169; k < 7176; k++) Set(k, SHORT, new byte[] { 0, 0 });
            Set(7176, LONG, BitConverter.GetBytes(900u));
            for (ushort r = 11264; r < 11272; r += 4)
            {
                Set(r, BYTE, new byte[] { 0 });
                var widths = new Pay(); for (int i = 0; i < 8; i++) widths.S(200);
                Set((ushort)(r + 1), SHORT, widths.ToArray()); Set((ushort)(r + 2), SHORT, S(0)); Set((ushort)(r + 3), SHORT, S(0));
            }
            Set(12288, BYTE, new byte[] { 50 }); Set(12292, SHORT, S(0)); Set(12296, BYTE, new byte[] { 0 });
            if (Minor < 453) Set(7177, SHORT, S(0));   // operating mode: firmware before 453 only
            else
            {
                for (ushort k = 7184; k < 7200; k++) { Set(k, SHORT, new byte[] { 0, 0 }); Str((ushort)(k + 240), ""); }   // 16 count lines, unused: [enabled][mode]{x y}; names at 7424
                Set(14336, BYTE, new byte[] { 0 }); Set(14337, BYTE, new byte[10]); Set(14338, SHORT, S(0));   // CAN I/O: ID, channels, pulse-width gate
                for (ushort k = 7696; k < 7728; k++) Str(k, ""); Set(7680, BYTE, new byte[32]);   // counters: rules, flags
                for (ushort k = 11280; k < 11292; k++) Set(k, SHORT, new Pay().S(0).S(300).S(400).ToArray());   // relays: flags, heartbeat period, pulse width
            }
            Defaults = CopyTable(Flash); Written = CopyTable(Flash);
            foreach (var kv in new[] { "IPAddress=127.0.0.1", "SubnetMask=255.0.0.0", "Gateway=127.0.0.1", "DHCP=False", "DNS1=127.0.0.1",
                "CipAddress=127.0.0.1", "CHostname=localhost", "CPort=" + port, "CTimeout=30", "CEnable=0", "Password=",
                "SysVersion=" + Build, "SysMACAddressH=" + (0x00504200u | (uint)RandomId >> 8), "SysMACAddressL=" + ((uint)(RandomId & 0xFF) << 24) })
            {
                int eq = kv.IndexOf('='); NetConfig.Add(new KeyValuePair<string, string>(kv.Substring(0, eq), kv.Substring(eq + 1)));
            }
            LastCountLogTime = Now - 8 * LogInterval;
            Log(1, 0);
        }

        public string Build { get { return DeviceType + "." + BoardRevision + "." + Major + "." + Minor; } }
        public uint Now { get { return (uint)((long)(DateTime.UtcNow - epoch).TotalSeconds + ClockOffset); } }
        public uint Uptime { get { return (uint)(DateTime.UtcNow - Started).TotalSeconds; } }
        uint LogInterval { get { return Math.Max(60u, Long(7176)); } }
        public uint ErrorLevel { get { return (uint)DeviceLog.Count(e => (e.Type >> 16) >= 2); } }

        static byte[] S(int v) { return BitConverter.GetBytes((short)v); }
        void Set(ushort key, ushort type, byte[] data) { Flash[key] = new FlashValue(type, data); }
        void Str(ushort key, string s) { Set(key, STRING, Encoding.UTF8.GetBytes(s + "\0")); }
        static SortedDictionary<ushort, FlashValue> CopyTable(SortedDictionary<ushort, FlashValue> t)
        {
            var c = new SortedDictionary<ushort, FlashValue>();
            foreach (var kv in t) c[kv.Key] = kv.Value.Copy();
            return c;
        }
        public short Short(ushort key) { FlashValue v; return Flash.TryGetValue(key, out v) && v.Data.Length >= 2 ? BitConverter.ToInt16(v.Data, 0) : (short)0; }
        public uint Long(ushort key) { FlashValue v; return Flash.TryGetValue(key, out v) && v.Data.Length >= 4 ? BitConverter.ToUInt32(v.Data, 0) : 0; }
        public string String(ushort key) { FlashValue v; return Flash.TryGetValue(key, out v) ? Encoding.UTF8.GetString(v.Data).TrimEnd('\0') : null; }
        public string Setting(string key) { return NetConfig.Where(kv => kv.Key == key).Select(kv => kv.Value).FirstOrDefault(); }

        /// <summary>Device log record: type = severity (bits 16-23) | message id.</summary>
        public void Log(uint id, uint severity, byte[] data = null)
        {
            DeviceLog.Add(new UnitLogEntry { Type = severity << 16 | id, Time = Now, Data = data ?? new byte[0] });
        }

        // People passing: a target crosses the 4 m field every 5 s per lane, 2 lanes, alternating direction.
        public static int PeopleIn(double t) { return (int)(t / 5); }
        public static int PeopleOut(double t) { return (int)((t + 2.5) / 7.5); }
        double Seconds(DateTime d) { return (d - epoch).TotalSeconds; }
        /// <summary>Enabled count lines: keys 7168-7175 before build 453, 7184-7199 from it.</summary>
        int CountLines
        {
            get
            {
                int n = 0, first = Minor < 453 ? 7168 : 7184;
                for (int k = first; k < first + (Minor < 453 ? 8 : 16); k++) { FlashValue v; if (Flash.TryGetValue((ushort)k, out v) && v.Data.Length > 0 && v.Data[0] != 0) n++; }
                return Math.Max(1, n);
            }
        }

        public uint[] Counts()
        {
            double now = Seconds(DateTime.UtcNow), at = Seconds(CountsResetAt);
            var c = new List<uint>();
            for (int i = 0; i < CountLines; i++) { c.Add((uint)(PeopleIn(now) - PeopleIn(at))); c.Add((uint)(PeopleOut(now) - PeopleOut(at))); }
            return c.ToArray();
        }

        /// <summary>Targets in view now: (id, x, y) in mm.</summary>
        public List<int[]> Targets(double t)
        {
            var l = new List<int[]>();
            for (int lane = 0; lane < 2; lane++)
            {
                double p = (t + lane * 2.5) / 5;
                int id = (int)p * 2 + lane + 1, x = (int)((p - Math.Floor(p)) * 4000) - 2000;
                l.Add(new[] { id & 0xFFFF, lane == 0 ? x : -x, lane * 800 - 400 });
            }
            return l;
        }

        /// <summary>Adds a count-log record for every log interval completed since the last one.</summary>
        void CatchUpCountLog()
        {
            uint step = LogInterval;
            if (Now > LastCountLogTime + 1000 * step) LastCountLogTime = Now - 8 * step;
            while (LastCountLogTime + step <= Now)
            {
                double a = LastCountLogTime - ClockOffset, b = a + step;
                var d = new Pay();
                for (int i = 0; i < CountLines; i++) d.L((uint)(PeopleIn(b) - PeopleIn(a))).L((uint)(PeopleOut(b) - PeopleOut(a)));
                LastCountLogTime += step;
                CountLog.Add(new UnitLogEntry { Type = 0, Time = LastCountLogTime, Data = d.ToArray() });
            }
        }

        byte[] MapOf(int mapType, int w, out byte fmax)
        {
            var cells = new int[w * w];
            double end = mapType == 2 ? Seconds(Started) + 60 : Seconds(DateTime.UtcNow), t0 = end - 60;
            for (double t = t0; t < end; t += 0.25)
                foreach (var tg in Targets(t))
                {
                    int cx = Math.Min(w - 1, Math.Max(0, (tg[1] + 2000) * w / 4000)), cy = Math.Min(w - 1, Math.Max(0, (tg[2] + 2000) * w / 4000));
                    cells[cy * w + cx]++;
                }
            int max = Math.Max(1, cells.Max());
            fmax = (byte)Math.Min(255, max);
            return cells.Select(c => (byte)(c * 255 / max)).ToArray();
        }

        byte[] WorldInfo(bool extended, IList<SensorUnit> bus)
        {
            short h = Short(6144);
            var p = extended ? new Pay(2).S(RandomId) : new Pay(0);
            p.B(Master ? 1 : 0).S(Short(6145)).S(Short(6146)).S(h * 2).S(h * 115 / 100);
            if (Master) foreach (var u in bus) if (u != this) p.B(u.CanId);
            return p.B(0).ToArray();
        }

        /// <summary>The data packet of stream (cmd, sub), or null for a stream this unit does not have.</summary>
        public byte[] StreamData(int cmd, int sub)
        {
            if (cmd == 48 && sub == 0) { var p = new Pay(0); foreach (uint c in Counts()) p.L(c); return p.ToArray(); }
            if (cmd == 40 && sub == 1)
            {
                var t = Targets(Seconds(DateTime.UtcNow));
                var p = new Pay(1).S(t.Count);
                foreach (var tg in t) p.B(1).S(tg[0]).S(tg[1]).S(tg[2]);
                return p.ToArray();
            }
            if (cmd == 51 && sub == 0x14 && DeviceType == 47)   // live frame, session 0: [0x14 image][session][frame u24][time][size]{w h quality scan}: a flat 16x8 JPEG
            {
                uint frame = Uptime * FramesPerSecond;
                return new Pay(0x14).B(0).B((int)frame).B((int)(frame >> 8)).B((int)(frame >> 16)).L(Now).S(8).S(16).S(8).B(50).B(0x28).B(0xA0).B(0x0F).ToArray();
            }
            if (cmd == 16 && sub == 35)
            {
                var p = new Pay(35).B(ActiveDiagnostics.Count);
                foreach (ushort id in ActiveDiagnostics)
                {
                    byte[] d = id == 2 ? BitConverter.GetBytes(Uptime) : id == 0x120 ? BitConverter.GetBytes((ushort)(Uptime < WarmupSeconds ? 0x10 : 0)) : new byte[0];
                    p.S(id).S(d.Length);
                    if (d.Length > 0) p.B(0).Bytes(d);
                }
                return p.ToArray();
            }
            return null;
        }

        static uint U32(byte[] p, int o) { return o + 4 <= p.Length ? BitConverter.ToUInt32(p, o) : 0; }
        static ushort U16(byte[] p, int o) { return o + 2 <= p.Length ? BitConverter.ToUInt16(p, o) : (ushort)0; }

        /// <summary>Answers one request addressed to this unit: returns (command, payload) replies; the caller sends them.</summary>
        public List<KeyValuePair<int, byte[]>> Handle(int cmd, byte[] p, IList<SensorUnit> bus, Action<uint> delayedWrite)
        {
            var r = new List<KeyValuePair<int, byte[]>>();
            Action<byte[]> reply = b => r.Add(new KeyValuePair<int, byte[]>(cmd, b));
            int sub = p.Length > 0 ? p[0] : -1;
            switch (cmd)
            {
                case 4: // list devices on this bus
                    {
                        var l = new Pay();
                        foreach (var u in bus) l.B(u.CanId).B(u == this ? 0 : 1).L(0).S(u.RandomId);
                        reply(l.B(0).ToArray());
                        break;
                    }
                case 5: // debug: build version, protocol version; LEDs (1) ignored
                    if (sub == 2) reply(new Pay(2).S(DeviceType).B(BoardRevision).S(Major).S(Minor).B(BoardByte)
                        .S(HardwareAvailable).B(1).B(0).S(Minor).B(BoardByte).ToArray());
                    else if (sub == 6) reply(new Pay(6).S(ProtocolVersion).ToArray());
                    break;
                case 10: // date/time: 0 get, 1 set
                    if (sub == 1) { ClockOffset += (long)U32(p, 1) - Now; Log(4, 0); }
                    if (sub == 0 || sub == 1) reply(new Pay((byte)sub).L(Now).ToArray());
                    break;
                case 16: Diagnostics(sub, p, reply); break;
                case 27: FlashTable(p, reply, delayedWrite); break;
                case 28: // IP board network configuration (ini text)
                    if (sub == 4) reply(new Pay(4).Bytes(Encoding.UTF8.GetBytes(string.Concat(NetConfig.Select(kv =>
                        kv.Key.StartsWith("DNS") && kv.Key.Length == 4 ? "DNS=" + kv.Key.Substring(3) + " " + kv.Value + "\r\n" : kv.Key + "=" + kv.Value + "\r\n")))).ToArray());
                    else if (sub == 5) reply(new Pay(5).S(SetNetConfig(Encoding.UTF8.GetString(p, 1, p.Length - 1))).ToArray());
                    break;
                case 29: if (sub == 0) reply(new Pay(0).S(0).S(DisableFlag).L(Long(6)).ToArray()); break;
                case 36: CountLogRequest(sub, p, reply); break;
                case 37: // world info: 0 plain, 2 extended, 3 path map; 4 (reset) is not answered
                    if (sub == 0 || sub == 2) reply(WorldInfo(sub == 2, bus));
                    else if (sub == 3 && p.Length >= 3)
                    {
                        byte fmax; const int w = 8;
                        byte[] map = MapOf(p[1], w, out fmax);
                        SensorUnit at = bus.FirstOrDefault(u => u.CanId == p[2]) ?? this;   // the map of the unit asked for, at its position
                        reply(new Pay(3).B(p[1]).B(p[2]).S(at.Short(6145)).S(at.Short(6146)).B(w).B(fmax).Bytes(map).ToArray());
                    }
                    break;
                case 51: if (DeviceType == 47) Video(sub, p, r); break;
                case 40: case 48:
                    if (cmd == 48 && sub == 1) { CountsResetAt = DateTime.UtcNow; Log(5, 0); reply(new byte[] { 1 }); }
                    else { byte[] d = StreamData(cmd, sub); if (d != null) reply(d); }
                    break;
            }
            return r;
        }

        /// <summary>Schedule entries that have ended become recordings.</summary>
        void CatchUpRecordings()
        {
            foreach (var e in Schedule.Where(e => RecordingEnd(e) <= Now).ToList())
            {
                Schedule.Remove(e);
                if (Recordings.Count >= MaxSessions) continue;
                byte id = (byte)(Recordings.Count == 0 ? 1 : Recordings.Max(x => x.Id) % 254 + 1);
                Recordings.Add(new Recording { Id = id, Start = e.Start, End = RecordingEnd(e), Frames = (RecordingEnd(e) - e.Start) * FramesPerSecond, UtcMinutes = e.UtcMinutes });
            }
        }
        static uint RecordingEnd(Recording e) { return e.Type == 1 ? e.End : e.Start + e.End / FramesPerSecond; }   // type 1 ends at a time, else after a frame count

        void Video(int sub, byte[] p, List<KeyValuePair<int, byte[]>> r)
        {
            Action<byte[]> reply = b => r.Add(new KeyValuePair<int, byte[]>(51, b));
            CatchUpRecordings();
            var sched = new Pay(33);
            switch (sub)
            {
                case 0: // directory: [1][total][free]{[id][bytes][start][end][frames][utc minutes]}
                    {
                        var o = new Pay(1).L(VideoStorage).L(VideoStorage - (uint)Recordings.Sum(x => (long)x.Frames * FrameBytes));
                        foreach (var x in Recordings) o.B(x.Id).L(x.Frames * FrameBytes).L(x.Start).L(x.End).L(x.Frames).S(x.UtcMinutes);
                        reply(o.ToArray());
                        break;
                    }
                case 2: // delete one (0xFF: all)
                    if (p.Length > 1) { Recordings.RemoveAll(x => p[1] == 0xFF || x.Id == p[1]); reply(new byte[] { 3, p[1] }); }
                    break;
                case 4: // status: [recording][stored][progress % of the running entry]
                    {
                        var run = Schedule.FirstOrDefault(e => e.Start <= Now);
                        uint progress = run == null ? 0 : (Now - run.Start) * 100 / Math.Max(1, RecordingEnd(run) - run.Start);
                        reply(new Pay(4).B(run != null ? 1 : 0).B(Recordings.Count).B((int)progress).ToArray());
                        break;
                    }
                case 5: Recordings.Clear(); reply(new byte[] { 5 }); break;
                case 16: // stored frames: counts and targets at each frame's time
                    {
                        var rec = Recordings.FirstOrDefault(x => p.Length > 1 && x.Id == p[1]);
                        for (int o = 2; rec != null && o + 4 <= p.Length; o += 4)
                        {
                            uint frame = U32(p, o);
                            if (frame >= rec.Frames) continue;
                            double t = rec.Start - ClockOffset + frame / (double)FramesPerSecond;
                            var fr = new Pay(0x13).B(rec.Id).B((int)frame).B((int)(frame >> 8)).B((int)(frame >> 16)).L(rec.Start + frame / FramesPerSecond).B(2)
                                .L((uint)(PeopleIn(t) - PeopleIn(rec.Start - ClockOffset))).L((uint)(PeopleOut(t) - PeopleOut(rec.Start - ClockOffset)));
                            var tg = Targets(t);
                            fr.S(tg.Count);
                            foreach (var x in tg) fr.B(1).S(x[0]).S(x[1]).S(x[2]);
                            reply(fr.ToArray());
                        }
                        break;
                    }
                case 33: // set schedule: {[type][start][end][utc minutes]}
                    Schedule.Clear();
                    for (int o = 1; o + 11 <= p.Length; o += 11)
                        Schedule.Add(new Recording { Type = p[o], Start = U32(p, o + 1), End = U32(p, o + 5), UtcMinutes = (short)U16(p, o + 9) });
                    CatchUpRecordings();
                    goto case 32;
                case 32:
                    foreach (var e in Schedule) sched.B(e.Type).L(e.Start).L(e.End).S(e.UtcMinutes);
                    reply(sched.ToArray());
                    break;
                case 48: reply(new Pay(48).S(MaxSessions).S(MaxSessions - Recordings.Count).ToArray()); break;
            }
        }

        void Diagnostics(int sub, byte[] p, Action<byte[]> reply)
        {
            switch (sub)
            {
                case 16: // entries a..b: [len incl. 8-byte header][type 3 bytes BE][time 4 bytes BE][data]
                    {
                        uint a = Math.Max(U32(p, 1), DeviceLogFirst), b = U32(p, 5);
                        var o = new Pay(16).L(a);
                        for (uint i = a; i <= b && i - DeviceLogFirst < DeviceLog.Count; i++)
                        {
                            var e = DeviceLog[(int)(i - DeviceLogFirst)];
                            o.B(8 + e.Data.Length).B((int)(e.Type >> 16)).B((int)(e.Type >> 8)).B((int)e.Type)
                             .B((int)(e.Time >> 24)).B((int)(e.Time >> 16)).B((int)(e.Time >> 8)).B((int)e.Time).Bytes(e.Data);
                        }
                        reply(o.ToArray());
                        break;
                    }
                case 17: // message counts: [n]{[id u32][count u32]}
                    {
                        var g = DeviceLog.GroupBy(e => e.Type & 0xFFFF).ToList();
                        var o = new Pay(17).S(g.Count);
                        foreach (var x in g) o.L(x.Key).L((uint)x.Count());
                        reply(o.ToArray());
                        break;
                    }
                case 18: reply(new Pay(18).L(DeviceLogFirst).L(DeviceLogFirst).L(DeviceLogFirst + (uint)DeviceLog.Count).ToArray()); break;
                case 19: // message strings; no ids = all
                    {
                        var ids = new List<uint>();
                        for (int i = 0; i < U16(p, 1); i++) ids.Add(U32(p, 3 + 4 * i));
                        var known = Messages.Where(m => ids.Count == 0 || ids.Contains(m.Key)).ToList();
                        var o = new Pay(19).S(known.Count);
                        foreach (var m in known) o.L(m.Key).B(m.Value.Length).Bytes(Encoding.ASCII.GetBytes(m.Value));
                        reply(o.ToArray());
                        break;
                    }
                case 20: DeviceLogFirst += (uint)DeviceLog.Count; DeviceLog.Clear(); reply(new byte[] { 20 }); break;
                case 33:
                    ActiveDiagnostics.Clear();
                    for (int i = 0; i < (p.Length > 1 ? p[1] : 0); i++) ActiveDiagnostics.Add(U16(p, 2 + 3 * i));
                    reply(new byte[] { 33 });
                    break;
                case 64: reply(new Pay(64).L(ErrorLevel).ToArray()); break;
            }
        }

        void CountLogRequest(int sub, byte[] p, Action<byte[]> reply)
        {
            CatchUpCountLog();
            uint next = CountLogFirst + (uint)CountLog.Count;
            switch (sub)
            {
                case 0: // entries a..b: [len = 6 + n][type][time u32][data n]
                    {
                        uint a = Math.Max(U32(p, 1), CountLogFirst), b = U32(p, 5);
                        var o = new Pay(0).L(a);
                        for (uint i = a; i <= b && i < next; i++)
                        {
                            var e = CountLog[(int)(i - CountLogFirst)];
                            o.B(6 + e.Data.Length).B((int)e.Type).L(e.Time).Bytes(e.Data);
                        }
                        reply(o.ToArray());
                        break;
                    }
                case 1: reply(new Pay(1).L(CountLogFirst).L(CountLogFirst).L(next).ToArray()); break;
                case 2: CountLogFirst = next; CountLog.Clear(); Log(7, 0); reply(new byte[] { 2 }); break;
                case 3: // by time: first entry at or after t1, next after the last at or before t2
                    {
                        uint t1 = U32(p, 1), t2 = U32(p, 5);
                        int f = CountLog.FindIndex(e => e.Time >= t1), l = CountLog.FindLastIndex(e => e.Time <= t2);
                        uint first = f < 0 ? next : CountLogFirst + (uint)f, last = l < 0 ? first : CountLogFirst + (uint)l + 1;
                        reply(new Pay(3).L(CountLogFirst).L(first).L(Math.Max(first, last)).ToArray());
                        break;
                    }
            }
        }

        void FlashTable(byte[] p, Action<byte[]> reply, Action<uint> delayedWrite)
        {
            if (p.Length < 3 || U16(p, 0) != RandomId) return;
            int sub = p[2];
            var head = new Pay().S(RandomId).B(sub);
            switch (sub)
            {
                case 0: // keys
                    head.S(Flash.Count);
                    foreach (ushort k in Flash.Keys) head.S(k);
                    reply(head.ToArray());
                    break;
                case 1: // values of the keys asked for
                    for (int o = 3; o + 2 <= p.Length; o += 2)
                    {
                        FlashValue v;
                        if (Flash.TryGetValue(U16(p, o), out v)) head.S(U16(p, o)).S(v.Data.Length).Bytes(v.Data);
                    }
                    reply(head.S(0xFFFF).ToArray());
                    break;
                case 2: case 8: // set entries (8: then write to flash after a delay); a new ID (key 1) takes effect at once
                    SetEntries(p, sub == 8 ? 4 : 3);
                    if (sub == 8) { reply(head.ToArray()); delayedWrite(p.Length > 3 ? p[3] : 0u); }
                    else { TakeId(); reply(head.B(CanId).B(0).ToArray()); }
                    break;
                case 3: WriteFlash(); reply(head.ToArray()); break;
                case 4:
                    Flash.Clear();
                    foreach (var kv in CopyTable(Defaults)) Flash[kv.Key] = kv.Value;
                    Log(3, 1); TakeId();
                    reply(head.B(CanId).ToArray());
                    break;
            }
        }

        void SetEntries(byte[] p, int o)
        {
            while (o + 4 <= p.Length)
            {
                ushort key = U16(p, o), size = U16(p, o + 2);
                if (key == 0xFFFF) break;
                o += 4;
                byte[] d = new byte[Math.Min(size, p.Length - o)];
                Array.Copy(p, o, d, 0, d.Length);
                o += size;
                FlashValue old;
                if (size == 0) { if (Defaults.TryGetValue(key, out old)) Flash[key] = old.Copy(); }
                else Flash[key] = new FlashValue(Flash.TryGetValue(key, out old) ? old.Type : (ushort)0, d);
                Log(8, 0, BitConverter.GetBytes(key));
            }
        }

        public void TakeId() { short id = Short(1); if (id > 0 && id < 127) CanId = (byte)id; }

        /// <summary>Factory state: flash ID 127 (unconfigured); the unit keeps its bus ID until a new ID is written.</summary>
        public void Unconfigure() { Set(1, SHORT, S(127)); Defaults[1] = Flash[1].Copy(); Written[1] = Flash[1].Copy(); }

        public void WriteFlash() { Written = CopyTable(Flash); FlashWrites++; Log(2, 0); }

        ushort SetNetConfig(string ini)
        {
            var pairs = new List<KeyValuePair<string, string>>();
            foreach (string line in ini.Split('\r', '\n'))
            {
                string[] kv = line.Split('=');
                if (kv.Length != 2) continue;
                string k = kv[0].Trim(), v = kv[1].Trim();
                if (k == "DNS") { string[] s = v.Split(' '); if (s.Length != 2) continue; k = "DNS" + s[0]; v = s[1]; }
                if ((k == "IPAddress" || k == "SubnetMask" || k == "Gateway") && !System.Net.IPAddress.TryParse(v, out System.Net.IPAddress ip)) return 1;
                if (k == "SysVersion" || k.StartsWith("SysMAC")) continue;   // read-only
                pairs.Add(new KeyValuePair<string, string>(k, v));
            }
            foreach (var kv in pairs)
            {
                int i = NetConfig.FindIndex(x => x.Key == kv.Key);
                if (i >= 0) NetConfig[i] = kv; else NetConfig.Add(kv);
            }
            Log(6, 0);
            return 0;
        }
    }
}
