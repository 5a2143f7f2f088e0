// Stand-in for the sensor units (a device), not the product: the unit side of the wire format (framing, CRC-8, cipher).
using System;
using System.Collections.Generic;
using System.IO;

namespace SensorStandIn
{
    /// <summary>One decoded packet: 32-bit header and plain payload.</summary>
    public sealed class Frame
    {
        public uint Header;
        public byte[] Payload;
        public int To { get { return (int)(Header & 0x7F); } }
        public int From { get { return (int)((Header >> 7) & 0x7F); } }
        public int Local { get { return (int)((Header >> 14) & 1); } }
        public int Multi { get { return (int)((Header >> 15) & 3); } }
        public int Command { get { return (int)((Header >> 17) & 0x3F); } }
        public int Priority { get { return (int)((Header >> 27) & 3); } }

        static readonly Random rnd = new Random();
        public static uint MakeHeader(int to, int from, int cmd, int local = 0, int prio = 1)
        {
            int r; lock (rnd) r = rnd.Next(0, 15);
            return (uint)((to & 0x7F) | (from & 0x7F) << 7 | (local & 1) << 14 | (cmd & 0x3F) << 17 | r << 23 | (prio & 3) << 27);
        }
    }

    public static class Wire
    {
        const byte ESC = 0xAA, SOF = 0xBB, EOF = 0xCC;
        static readonly byte[] table = new byte[256];

        static Wire()
        {
            for (int i = 0; i < 256; i++)
            {
                byte c = (byte)i;
                for (int j = 0; j < 8; j++) c = (byte)((c & 0x80) != 0 ? (c << 1) ^ 0x8D : c << 1);
                table[i] = c;
            }
        }

        public static byte Crc(byte[] b, int off, int len)
        {
            byte c = 0;
            for (int i = off; i < off + len; i++) c = table[b[i] ^ c];
            return c;
        }

        /// <summary>XORs data in place with the key the header gives (none when the masked header is 0).</summary>
        public static void Cipher(uint header, byte[] b, int off, int len)
        {
            uint r = header & 0x1FFE7FFF;
            if (r == 0) return;
            uint k0 = unchecked(1664525 * r + 1013904223), k1 = unchecked(1664525 * k0 + 1013904223);
            byte[] key = new byte[8];
            Array.Copy(BitConverter.GetBytes(k0), 0, key, 0, 4);
            Array.Copy(BitConverter.GetBytes(k1), 0, key, 4, 4);
            for (int i = 0; i < len; i++) b[off + i] ^= key[i % 8];
        }

        /// <summary>AA BB | header, ciphertext, CRC with every AA doubled | AA CC.</summary>
        public static byte[] Encode(Frame f)
        {
            byte[] body = new byte[5 + f.Payload.Length];
            Array.Copy(BitConverter.GetBytes(f.Header), body, 4);
            Array.Copy(f.Payload, 0, body, 4, f.Payload.Length);
            Cipher(f.Header, body, 4, f.Payload.Length);
            body[body.Length - 1] = Crc(body, 0, body.Length - 1);
            var o = new List<byte> { ESC, SOF };
            foreach (byte b in body) { o.Add(b); if (b == ESC) o.Add(ESC); }
            o.Add(ESC); o.Add(EOF);
            return o.ToArray();
        }

        /// <summary>Checks the CRC and deciphers a frame body (header, ciphertext, CRC); null when it is bad.</summary>
        public static Frame Decode(byte[] body)
        {
            if (body.Length < 5 || Crc(body, 0, body.Length - 1) != body[body.Length - 1]) return null;
            var f = new Frame { Header = BitConverter.ToUInt32(body, 0), Payload = new byte[body.Length - 5] };
            Array.Copy(body, 4, f.Payload, 0, f.Payload.Length);
            Cipher(f.Header, f.Payload, 0, f.Payload.Length);
            return f;
        }
    }

    /// <summary>Receive state machine: AA BB opens (or reopens) a frame, AA AA is a literal AA, AA CC closes, AA + other drops.</summary>
    public sealed class FrameReader
    {
        bool inFrame, esc;
        readonly List<byte> buf = new List<byte>();

        public IEnumerable<byte[]> Feed(byte[] data, int n)
        {
            var done = new List<byte[]>();
            for (int i = 0; i < n; i++)
            {
                byte b = data[i];
                if (!esc && b == 0xAA) { esc = true; continue; }
                if (esc)
                {
                    esc = false;
                    if (b == 0xBB) { inFrame = true; buf.Clear(); }
                    else if (!inFrame) { if (b == 0xAA) esc = true; }
                    else if (b == 0xAA) buf.Add(b);
                    else if (b == 0xCC) { done.Add(buf.ToArray()); inFrame = false; }
                    else inFrame = false;
                }
                else if (inFrame) buf.Add(b);
            }
            return done;
        }
    }

    /// <summary>Little-endian payload builder.</summary>
    public sealed class Pay
    {
        readonly MemoryStream ms = new MemoryStream();
        readonly BinaryWriter w;
        public Pay(params byte[] start) { w = new BinaryWriter(ms); w.Write(start); }
        public Pay B(int v) { w.Write((byte)v); return this; }
        public Pay S(int v) { w.Write((ushort)v); return this; }
        public Pay L(uint v) { w.Write(v); return this; }
        public Pay Bytes(byte[] b) { w.Write(b); return this; }
        public byte[] ToArray() { w.Flush(); return ms.ToArray(); }
    }
}
