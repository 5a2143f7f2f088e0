using System;
using System.Linq;
using System.IO.Ports;
using System.IO;

namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// SerialPort growers.
    /// </summary>
    public static class SerialPortExtenders
    {

        /// <summary>
        /// Read extender. Reads a stream in small buffers
        /// </summary>
        public static int Read(this SerialPort port, byte[] buffer, int offset, int count)
        {
            // Some versions of serial port read can't read all data from
            // port. Use this method instead.
            int read = 0;
            // Reads one byte per call and stops as soon as nothing is buffered, so the result can
            // be less than count, including zero on an idle port.
            while (read < count && port.BytesToRead > 0)
            {
                int len = port.Read(buffer, offset, 1);
                if (len <= 0) break;
                offset += len;
                read += len;
            }
            return read;
        }



    }

    /// <summary>
    /// Stream extenders...
    /// </summary>
    public static class StreamGrowers
    {
        /// <summary>
        /// Write all method seems to not always write the whole thing, do a copy which does!
        /// </summary>

        // Memory stream write all
        public static void WriteAll(this MemoryStream source, Stream destination)
        {
            // Byte copy everything manually...
            int PAGE = 8192;
            byte[] buffer = new byte[PAGE];
            int recieved = -1;
            source.Position = 0;

            // The loop ends only when Read returns 0, so the source is copied from position 0 to
            // its end; the copy leaves the source positioned at its end.
            while (recieved != 0)
            {
                recieved = source.Read(buffer, 0, PAGE);
                if (recieved != 0)
                    destination.Write(buffer, 0, recieved);
            }

        }
    }


}
