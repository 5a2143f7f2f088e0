/*
 * Checks code that needs no connected unit: packet framing and checking, the key=value network
 * configuration text, the time-zone flash value and the video frame parser. A packet goes out
 * through Packet(header), then WriteByte for each payload byte, then WriteFooter and GetPacket. It
 * comes back by stripping the two marker bytes at each end, then SetPacket, CheckCRC on the
 * still-ciphered body, and EncryptDecryptPacket(false) to decipher it before the header and
 * payload are read. The other classes each feed fixed input to one parser and compare its fields
 * and rebuilt output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using DorlaTia.BlackfinCore;
using IxtaRia;
using Xunit;

namespace PeopleCounterSetupTool.Tests.DorlaTia
{
    public class PacketTests
    {
        /// <summary>
        /// xUnit builds a new PacketTests for every test, so the engine exists before the first
        /// packet of each test.
        /// </summary>
        public PacketTests() { new BlackfinEngine(); } // the engine sets up the CRC table

        /// <summary>
        /// Priority and Randomiser stay constant, so calls with the same arguments can be compared
        /// with one fixed expected array.
        /// </summary>
        static byte[] Frame(byte to, byte from, byte command, params byte[] payload)
        {
            var p = new Packet(new PacketHeader { To = to, From = from, Command = command, Priority = 1, Randomiser = 0 });
            foreach (var b in payload) p.WriteByte(b);
            // The footer follows the last payload byte. GetPacket then returns the whole frame,
            // with the AA BB start and AA CC end markers seen in the expected array.
            p.WriteFooter();
            return p.GetPacket();
        }

        [Fact]
        public void FrameIsCipheredCheckedAndStuffed()
        {
            var frame = Frame(1, 126, 5, 2);
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0x01, 0x3F, 0x0A, 0x08, 0x6E, 0x53, 0xAA, 0xCC }, frame);

            var received = new Packet();
            // Dropping two bytes from each end leaves the body. That is enough here only because
            // this frame holds no doubled 0xAA inside, so nothing needs unstuffing.
            received.SetPacket(frame.Skip(2).Take(frame.Length - 4).ToArray());
            // The CRC is checked on the body while it is still ciphered. After
            // EncryptDecryptPacket(false), the command 5 and payload byte 2 given to Frame come
            // back.
            Assert.True(received.CheckCRC());
            received.EncryptDecryptPacket(false);
            Assert.Equal(5, received.GetHeaderIncoming().Command);
            Assert.Equal(2, received.ReadByte());

            // A header byte of 0xAA (To 42 from an odd address) goes out doubled.
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xAA, 0xAA }, Frame(42, 1, 5, 2).Take(4).ToArray());
        }

        [Fact]
        public void CorruptedFrameFailsTheCrc()
        {
            var frame = Frame(1, 126, 5, 2);
            var inner = frame.Skip(2).Take(frame.Length - 4).ToArray();
            // Flipping the lowest bit of a single body byte is enough to make CheckCRC return
            // false.
            inner[4] ^= 0x01;
            var received = new Packet();
            received.SetPacket(inner);
            Assert.False(received.CheckCRC());
        }
    }

    public class ColdfireDataTests
    {
        [Fact]
        public void NetworkConfigurationParsesAndBuilds()
        {
            var data = new ColdfireData();
            data.SetData(Encoding.UTF8.GetBytes("IPAddress=10.1.2.3\r\nDHCP=true\r\nDNS=2 10.0.0.9\r\nCPort=4505\r\nPassword=a=b\r\nbroken\r\nSysMACAddressH=1122867\r\nSysMACAddressL=1146421248\r\n"));
            Assert.Equal("10.1.2.3", data.IPAddress);
            Assert.True(data.DHCP);
            Assert.Equal("10.0.0.9", data.DNS2);
            Assert.Equal((ushort)4505, data.CPort);
            // MacAddress joins the two numbers. SysMACAddressH 1122867 = 0x00112233 gives
            // 00-11-22-33, and SysMACAddressL 1146421248 = 0x44550000 gives 44-55 from its top two
            // bytes.
            Assert.Equal("00-11-22-33-44-55", data.MacAddress);
            Assert.Equal("a=b", data.Password);   // only the first '=' ends the key

            // GetData keeps the input's key order and the raw text of untouched keys. It writes a
            // null CPort as an empty value, and writes the bool as .NET's "False" although "true"
            // was read.
            data.CPort = null;
            data.DHCP = false;
            Assert.Equal("IPAddress=10.1.2.3\r\nDHCP=False\r\nDNS=2 10.0.0.9\r\nCPort=\r\nPassword=a=b\r\nSysMACAddressH=1122867\r\nSysMACAddressL=1146421248\r\n",
                Encoding.UTF8.GetString(data.GetData()));
        }
    }

    public class TimeZoneTests
    {
        [Fact]
        public void EveryZoneRoundTripsThroughItsFlashValue()
        {
            var zones = IxtaRiaZoneInfo.TimeZones.ToList();
            // Every index from 0 to Count-1 is a valid flash value. The 0x7FFF mask drops the top
            // bit, which carries ApplyDST.
            for (ushort i = 0; i < zones.Count; i++)
            {
                var zone = IxtaRiaZone.FromFlashTable(i);
                Assert.Equal(i, (ushort)(zone.ToFlashTable() & 0x7FFF));
            }
            // 0x8001 is zone index 1 with the DST bit set, and ToFlashTable gives back exactly
            // that value.
            var dst = IxtaRiaZone.FromFlashTable(0x8001);
            Assert.True(dst.ApplyDST);
            Assert.Equal(0x8001, dst.ToFlashTable());
            // The first index past the table yields null rather than an exception.
            Assert.Null(IxtaRiaZone.FromFlashTable((ushort)zones.Count));
            // the selector's text: offsets east of Greenwich are positive, west negative
            Assert.Equal("GMT+09:00:00) Asia/Tokyo", zones.Single(z => z.TimeZoneID == "Asia/Tokyo").DisplayName);
            Assert.Equal("GMT-06:00:00) America/Chicago", zones.Single(z => z.TimeZoneID == "America/Chicago").DisplayName);
        }
    }

    public class VideoFrameTests
    {
        [Fact]
        public void FrameParsesAndItsImageDecodesAsJpeg()
        {
            // One 16x8 MCU of a flat image: every DC difference and AC coefficient is zero.
            var image = new List<byte> { 16, 0, 8, 0, 50, 0x28, 0xA0, 0x0F };
            var data = new List<byte> { 0x15, 7, 3, 0, 0, 0x10, 0, 0, 0 };
            data.AddRange(new byte[] { 1, 42, 0, 0, 0 });
            // The image length goes in as two bytes from BitConverter. It is taken from
            // image.Count, so it follows any change to the image list.
            data.AddRange(BitConverter.GetBytes((ushort)image.Count));
            data.AddRange(image);

            var frame = new VideoFrame(data.ToArray());
            Assert.Equal(7, frame.SessionID);
            Assert.Equal(3u, frame.Frame);
            Assert.Equal(16u, frame.Time);
            Assert.Equal(new uint[] { 42 }, frame.Counts);

            // JPGData must be a complete JPEG stream, because System.Drawing's Bitmap decodes it
            // straight from a MemoryStream.
            using (var bitmap = new Bitmap(new MemoryStream(frame.JPGData)))
            {
                Assert.Equal(16, bitmap.Width);
                Assert.Equal(8, bitmap.Height);
                // A range instead of a single value allows for rounding in the decoder.
                Assert.InRange(bitmap.GetPixel(5, 5).G, 120, 136);
            }
        }
    }
}
