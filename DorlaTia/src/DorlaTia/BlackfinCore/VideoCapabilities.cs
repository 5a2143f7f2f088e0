/*
 * Builds video-related request packets for a camera connection and decodes the replies into
 * observable state for the GUI. Each Write method fills a packet with the video command and one
 * sub-command byte, plus any payload, then passes it to the SendAndWaitForPacket handler along
 * with the reply it expects. ReadVideo is the receiving side: it either wraps streamed frame data
 * in a VideoFrame or parses a reply into the video directory, the schedule collection, the
 * recording flag, the progress value or the session counts. Changes are reported through
 * PropertyChanged and the three public events.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DorlaTia.BlackfinCore
{
    class VideoCapabilities : INotifyPropertyChanged
    {
        /// <summary>
        /// Takes the finished packet, a timeout, and the command and sub-command of the reply to
        /// wait for; the bool result is what most Write methods return. Every Write method invokes
        /// this event directly, so a handler must be attached before any of them is called.
        /// </summary>
        internal delegate bool WriteCommandHandler(Packet p, int TimeOut, byte command, byte subcommand);
        internal event WriteCommandHandler SendAndWaitForPacket;

        // Video sub-command bytes used on the wire
        const byte VIDEO_LIST_REQUEST = 0x00;
        /// <summary>
        /// Reply sub-commands sit one above their request; the list and delete pairs are matched by
        /// these values in the Write methods and in ReadVideo's switch.
        /// </summary>
        const byte VIDEO_LIST_REPLY = 0x01;
        const byte VIDEO_DELETE_REQUEST = 0x02;
        const byte VIDEO_DELETE_REPLY = 0x03;
        /// <summary>
        /// Any sub-command from 0x10 through 0x1F inclusive is treated as frame data rather than a
        /// reply, which gives sixteen possible values.
        /// </summary>
        const byte VIDEO_FRAME_FIRST = 0x10;
        const byte VIDEO_FRAME_LAST = 0x1F;
        /// <summary>
        /// Applied only to frame read requests, in WriteGetStoredVideo.
        /// </summary>
        const int VIDEO_READ_PRIORITY = 3;

        // Visible objects to allow data binding to the GUI
        private bool m_IsRecording;

        /// <summary>
        /// Supplies the standard packet header and the default reply timeout used by the Write
        /// methods.
        /// </summary>
        VirtualBlackfin m_virtualBlackfin { get; set; }
        VideoDir m_videoDir;
        ushort m_maxSessions;
        ushort m_availableSessions;
        byte m_progress;
        ObservableCollection<VideoScheduleEntry> m_videoSchedule;


        public VideoDir VideoDirectory
        {
            get
            {
                return this.m_videoDir;
            }
        }

        public ushort MaxSessions
        {
            get
            {
                return this.m_maxSessions;
            }
            set
            {
                this.m_maxSessions = value;
            }
        }

        public ushort AvailableSessions
        {
            get
            {
                return this.m_availableSessions;
            }
            set
            {
                this.m_availableSessions = value;
            }
        }

        /// <summary>
        /// The private setter does not raise PropertyChanged, so ReadVideo raises it explicitly
        /// after assigning.
        /// </summary>
        public byte LastProgress
        {
            get
            {
                return this.m_progress;
            }
            private set
            {
                this.m_progress = value;
            }
        }

        public ObservableCollection<VideoScheduleEntry> VideoSchedule
        {
            get
            {
                return this.m_videoSchedule;
            }
        }

        public bool IsRecording
        {
            get
            {
                return this.m_IsRecording;
            }

            // Raises PropertyChanged only when the value actually changes, so repeated status
            // replies with the same state do not notify the GUI.
            private set
            {
                if (this.m_IsRecording != value)
                {
                    this.m_IsRecording = value;
                    this.NotifyPropertyChanged("IsRecording");
                }
            }
        }

        public delegate void VideoStatusChangedHandler();
        public event VideoStatusChangedHandler VideoStatusChanged;

        public delegate void VideoFrameReceivedHandler(VideoFrame f);
        public event VideoFrameReceivedHandler VideoFrameReceivedEvent;

        public delegate void VideoFrameErrorHandler();
        public event VideoFrameErrorHandler VideoFrameErrorEvent;

        public VideoCapabilities(VirtualBlackfin vbf)
        {
            this.m_virtualBlackfin = vbf;
            this.m_videoDir = new VideoDir();
            this.m_videoSchedule = new ObservableCollection<VideoScheduleEntry>();
        }

        public bool WriteGetStoredVideoList()
        {
            Packet p = new Packet();
            PacketHeader h = this.m_virtualBlackfin.CreateStandardHeader(0);
            h.Command = (byte)Commands.VIDEO;
            byte video_command = VIDEO_LIST_REQUEST;
            p.WriteHeader(h, BlackfinConnectionPoint.PRODUCT_ID, true);
            p.WriteByte(video_command);
            p.WriteFooter();

            return this.SendAndWaitForPacket(p, this.m_virtualBlackfin.TimeOut, h.Command, VIDEO_LIST_REPLY);
        }

        public bool WriteGetRecordingStatus()
        {
            Packet p = new Packet();
            PacketHeader h = this.m_virtualBlackfin.CreateStandardHeader(0);
            h.Command = (byte)Commands.VIDEO;
            byte video_command = (byte)VideoSubCommands.BF_PKT_VIDEO_STATUS;
            p.WriteHeader(h, BlackfinConnectionPoint.PRODUCT_ID, true);
            p.WriteByte(video_command);
            p.WriteFooter();

            // Uses a fixed timeout of 1000 rather than the connection's TimeOut that the other
            // requests use.
            return this.SendAndWaitForPacket(p, 1000, h.Command, (byte)VideoSubCommands.BF_PKT_VIDEO_STATUS);
        }

        public bool WriteDeleteStoredVideo(byte id)
        {
            Packet p = new Packet();
            PacketHeader h = this.m_virtualBlackfin.CreateStandardHeader(0);
            h.Command = (byte)Commands.VIDEO;
            byte video_command = VIDEO_DELETE_REQUEST;
            p.WriteHeader(h, BlackfinConnectionPoint.PRODUCT_ID, true);
            p.WriteByte(video_command);
            p.WriteByte(id);
            p.WriteFooter();

            // The result is simply that of the wait: true only if a delete reply with the matching
            // sub-command arrived.
            if (this.SendAndWaitForPacket(p, this.m_virtualBlackfin.TimeOut, h.Command, VIDEO_DELETE_REPLY))
                return true;
            else
                return false;
        }

        public bool WriteDeleteAllStoredVideo()
        {
            // Reuses the single-delete request with the id byte 0xFF instead of a real video id.
            return this.WriteDeleteStoredVideo(0xFF);
        }

        public void WriteGetStoredVideo(byte id, uint frameFrom, uint frameTo)
        {
            // The range is inclusive on both ends. For example, from 5 to 7 writes the three frame
            // numbers 5, 6 and 7 after the id byte, and equal bounds write a single number.
            if (frameTo < frameFrom)
                throw new ArgumentOutOfRangeException("Frame 'TO' must be equal to or greater than frame 'FROM'.");
            {
                Packet p = new Packet();
                PacketHeader h = this.m_virtualBlackfin.CreateStandardHeader(0);
                h.Command = (byte)Commands.VIDEO;
                h.Priority = VIDEO_READ_PRIORITY;
                byte video_command = (byte)VideoSubCommands.BF_PKT_VIDEO_REQUEST_FRAMES;
                p.WriteHeader(h, BlackfinConnectionPoint.PRODUCT_ID, true);
                p.WriteByte(video_command);
                p.WriteByte(id);
                for (uint x = 0; x <= (frameTo - frameFrom); x++)
                    p.WriteLong(frameFrom + x);
                p.WriteFooter();

                // A zero timeout, command and sub-command are passed, and the result is ignored.
                // Frame data is handled later by ReadVideo's 0x10–0x1F branch.
                this.SendAndWaitForPacket(p, 0, 0, 0);
            }
        }

        public bool WriteGetVideoSchedule()
        {
            Packet p = new Packet();
            PacketHeader h = this.m_virtualBlackfin.CreateStandardHeader(0);
            h.Command = (byte)Commands.VIDEO;
            byte video_command = (byte)VideoSubCommands.BF_PKT_VIDEO_REQUEST_SCHEDULE;
            p.WriteHeader(h, BlackfinConnectionPoint.PRODUCT_ID, true);
            p.WriteByte(video_command);
            p.WriteFooter();

            return SendAndWaitForPacket(p, this.m_virtualBlackfin.TimeOut, h.Command, (byte)VideoSubCommands.BF_PKT_VIDEO_SCHEDULE);
        }

        public bool WriteFormatCommand()
        {
            Packet p = new Packet();
            PacketHeader h = this.m_virtualBlackfin.CreateStandardHeader(0);
            h.Command = (byte)Commands.VIDEO;
            byte video_command = (byte)VideoSubCommands.BF_PKT_VIDEO_DIR_FORMAT;
            p.WriteHeader(h, BlackfinConnectionPoint.PRODUCT_ID, true);
            p.WriteByte(video_command);
            p.WriteFooter();

            return SendAndWaitForPacket(p, this.m_virtualBlackfin.TimeOut, h.Command, (byte)VideoSubCommands.BF_PKT_VIDEO_DIR_FORMAT);
        }

        public bool WriteVideoCapacity()
        {
            Packet p = new Packet();
            PacketHeader h = this.m_virtualBlackfin.CreateStandardHeader(0);
            h.Command = (byte)Commands.VIDEO;
            byte video_command = (byte)VideoSubCommands.BF_PKT_VIDEO_CAPACITY;
            p.WriteHeader(h, BlackfinConnectionPoint.PRODUCT_ID, true);
            p.WriteByte(video_command);
            p.WriteFooter();

            return SendAndWaitForPacket(p, this.m_virtualBlackfin.TimeOut, h.Command, (byte)VideoSubCommands.BF_PKT_VIDEO_CAPACITY);
        }

        /// <summary>
        /// Call this to update the VideoSchedule on the camera.  The VideoSchedule() collection will be used
        /// to update the camera's settings.  The user needs to fist GET the current info from the camera,
        /// modify it and then SET it back into the camera.
        /// </summary>
        public bool WriteSetVideoSchedule()
        {
            Packet p = new Packet();
            PacketHeader h = this.m_virtualBlackfin.CreateStandardHeader(0);
            h.Command = (byte)Commands.VIDEO;
            byte video_command = (byte)VideoSubCommands.BF_PKT_VIDEO_SCHEDULE;
            p.WriteHeader(h, BlackfinConnectionPoint.PRODUCT_ID, true);
            p.WriteByte(video_command);

            // Entries are sent sorted by StartTime, whatever order the collection is in. Each
            // entry is sent as type, start, end and UTC offset, which matches the field order
            // ReadVideo parses from a schedule reply.
            foreach (VideoScheduleEntry vse in from x in VideoSchedule orderby x.StartTime select x)
            {
                p.WriteByte((byte)vse.Type);
                p.WriteLong(vse.StartTime);
                p.WriteLong(vse.EndTime);
                // The offset is sent as whole minutes cast to short, so any fractional minutes are
                // dropped.
                p.WriteShort((short)vse.UtcOffset.TotalMinutes);
            }

            p.WriteFooter();

            return SendAndWaitForPacket(p, this.m_virtualBlackfin.TimeOut, h.Command, (byte)VideoSubCommands.BF_PKT_VIDEO_SCHEDULE);
        }
        /// <summary>
        /// Fills the array from the back, so the first byte read becomes the most significant once
        /// BitConverter decodes it on a little-endian machine. For example, seven zero bytes
        /// followed by 0x01 yield 1.
        /// </summary>
        private static ulong GetULong(Packet p)
        {
            byte[] l = new byte[8];
            for (int i = 7; i >= 0; i--)
                l[i] = p.ReadByte();
            return BitConverter.ToUInt64(l, 0);
        }

        internal void ReadVideo(Packet packet, byte subCommand)
        {
            // It is possible to "stream" video out in real-time as it is being recorded. A sub-command
            // in the range 0x10 to 0x1F indicates video frame data.
            int ptr;
            byte[] data;

            if (subCommand >= VIDEO_FRAME_FIRST
                && subCommand <= VIDEO_FRAME_LAST)
            {
                ptr = 0;
                // The array is sized to every byte left unread. Slot 0 takes the sub-command, and
                // the loop copies all but the packet's final byte, so the array is exactly filled.
                // For example, with size 20 and read position 8, the array has 12 slots: one for
                // the sub-command and 11 for bytes 8 to 18.
                data = new byte[packet.GetPacketSize() - packet.GetCurrentReadPosition()];
                data[ptr++] = subCommand;
                while (packet.GetCurrentReadPosition() < (packet.GetPacketSize() - 1))
                    data[ptr++] = packet.ReadByte();

                try
                {
                    // A VideoFrame constructor that throws is turned into VideoFrameErrorEvent,
                    // and the exception is swallowed, so a bad frame does not stop packet
                    // processing.
                    VideoFrame f = new VideoFrame(data);
                    if (VideoFrameReceivedEvent != null)
                        VideoFrameReceivedEvent(f);
                }
                catch (Exception)
                {
                    if (this.VideoFrameErrorEvent != null)
                        this.VideoFrameErrorEvent();
                }
            }
            else
            {
                switch (subCommand)
                {
                    case VIDEO_LIST_REPLY:
                        // After two size values, the remainder is a sequence of file records, each
                        // read as id, size, start, end, length and UTC offset in minutes.
                        uint total_size = packet.ReadLong();
                        uint free_size = packet.ReadLong();
                        List<VideoFile> fileList = new List<VideoFile>();
                        // The loop stops once fewer than 17 bytes remain before the packet's final
                        // byte, so any trailing partial record is left unread.
                        while (packet.GetCurrentReadPosition() + 17 <= (packet.GetPacketSize() - 1))
                        {
                            byte id = packet.ReadByte();
                            uint size = packet.ReadLong();
                            uint ts = packet.ReadLong();
                            uint te = packet.ReadLong();
                            uint time_length = packet.ReadLong();
                            TimeSpan utc_offset = new TimeSpan(0, (short)packet.ReadShort(), 0);
                            fileList.Add(new VideoFile(ts, te, time_length, size, id, utc_offset));
                        }
                        // The whole parsed list is handed to the directory in one call, along with
                        // the total and free sizes.
                        this.m_videoDir.Update(total_size, free_size, fileList);
                        break;

                    case VIDEO_DELETE_REPLY:
                        // The single byte in the delete reply is consumed and discarded; the
                        // caller learns only that a reply arrived.
                        packet.ReadByte();
                        break;

                    case (byte)VideoSubCommands.BF_PKT_VIDEO_SCHEDULE:
                        // Clearing first makes each schedule reply replace the collection rather
                        // than add to it. Because the collection is observable, every Clear and
                        // Add is visible to bound views.
                        this.m_videoSchedule.Clear();
                        while (packet.GetCurrentReadPosition() + 9 <= (packet.GetPacketSize() - 1))
                        {
                            byte type = packet.ReadByte();
                            uint start_time = packet.ReadLong();
                            uint stop_time = packet.ReadLong();
                            TimeSpan utc_offset = new TimeSpan(0, (short)packet.ReadShort(), 0);
        
                            // A type byte of 1 maps to END_AT_TIME; every other value maps to
                            // END_AT_COUNT.
                            this.m_videoSchedule.Add(new VideoScheduleEntry(start_time, stop_time,
                                    type == 1 ? VideoScheduleEntry.SCHEDULE_END_CONDITION.END_AT_TIME : VideoScheduleEntry.SCHEDULE_END_CONDITION.END_AT_COUNT,
                                    utc_offset));
                        }

                        NotifyPropertyChanged("VideoScheduleSource");
                        break;

                    case (byte)VideoSubCommands.BF_PKT_VIDEO_STATUS:
                        // This tells us the current state of the video from the camera
                        this.IsRecording = (packet.ReadByte() > 0);
                        // The camera's directory count is compared with the locally held file
                        // list. A mismatch raises VideoStatusChanged so a listener can request the
                        // list again.
                        byte video_dir_size = packet.ReadByte();
                        if (video_dir_size != this.m_videoDir.VideoFiles.Count)
                        {
                            if (VideoStatusChanged != null)
                                VideoStatusChanged();
                        }
                        // The progress byte is optional. It is read only if at least one byte
                        // remains before the packet's final byte.
                        if (packet.GetCurrentReadPosition() < (packet.GetPacketSize() - 1))
                        {
                            this.LastProgress = packet.ReadByte();
                            this.NotifyPropertyChanged("LastProgress");
                        }
                        break;

                    case (byte)VideoSubCommands.BF_PKT_VIDEO_DIR_FORMAT:
                        break;

                    case (byte)VideoSubCommands.BF_PKT_VIDEO_CAPACITY:
                        // Both values are stored through setters that raise no notification, so
                        // bound views do not see these updates automatically.
                        this.MaxSessions = packet.ReadShort();
                        this.AvailableSessions = packet.ReadShort();
                        break;

                    default:
                        // Unknown sub-commands first raise the frame error event and then throw,
                        // so the caller of ReadVideo must handle the exception.
                        if (VideoFrameErrorEvent != null)
                            VideoFrameErrorEvent();
                        throw new Exception(String.Format("\t [VC] Unable to handle Video command = {0}\n", subCommand));
                }
            }
        }

        private void NotifyPropertyChanged (String s)
        {
            // Checking for null avoids invoking the event when nothing is subscribed.
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(s));
        }
        public event PropertyChangedEventHandler PropertyChanged;

    }
}
