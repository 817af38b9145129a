/*
 * Runs the client side of one archive reader connection. It opens a TCP link to a server's reader
 * port, sends tagged requests and reads tagged replies under one lock, then decodes timelines,
 * events, markers, download data and statistics from those replies. Playback works on a separate
 * track: the public play, pause, speed and audio methods only enqueue a ReaderTag and signal
 * ArchClosing. The ServerInterview worker thread, started by StartPlay, turns each queued tag into
 * a request and polls the server's current position into NextFrameDateTime. The server version,
 * read through Version, picks the wire layout in several methods, and the static ServerConfig and
 * ServerUnits tables are shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Runtime.InteropServices;
using System.Net.Sockets;

using System.IO;

using GalvoRia.Realtime.BaseTypes.Enums;
using GalvoRia.Archive.ReaderBase;
using GalvoRia.Archive.ReaderBase.Structs;
using GalvoRia.Archive.ReaderBase.Enums;
using GalvoRia.Archive.ReaderClient.Enums;
using GalvoRia.Archive.ReaderClient.Interfaces;
using GalvoRia.Archive.ReaderClient.Structs;

using GalvoRia.Archive.BaseTypes;
using GalvoRia.Archive.BaseTypes.Structs;

using GalvoRia.BaseClient;
using GalvoRia.BaseClient.Enums;

using System.Threading;

namespace GalvoRia.Archive.ReaderClient
{
    /// <summary>
    /// Each instance serves one server address and one channel byte. Dispose stops the playback
    /// worker before it closes the socket.
    /// </summary>
    public class ReaderChannel : IDisposable
    {
        /// SERVER CONFIGURATION SHARED MEMBERS
        internal static ServerConfiguration ServerConfig = new ServerConfiguration();
        /// <summary>
        /// Keyed by the integer server address. Every access in this class locks the dictionary
        /// itself. All lookups check ContainsKey first, except in GetTimeLine, which indexes it
        /// directly.
        /// </summary>
        internal static Dictionary<int, ServerUnit> ServerUnits = new Dictionary<int, ServerUnit>();

        /// PRIVATE MEMBERS
        #region Private members

        /// Members
        private object m_syncObj = new object();

        /// Network
        internal TcpClient client = null;
        /// <summary>
        /// Requests are written to and replies read from this stream. Each request/reply pair in
        /// ConnectToServer and SimpleRequest holds m_syncObj, so the caller thread and the worker
        /// thread cannot interleave their replies.
        /// </summary>
        internal NetworkStream clientStream;
        
        /// <summary>
        /// Key into ServerConfig and ServerUnits, and the address passed back to the render in
        /// RestartArchChannels, RestartPlay and CloseArchStream.
        /// </summary>
        private int ipAddressInt;
        /// <summary>
        /// When set, the constructor neither connects nor looks up serverIndex. SimpleRequest also
        /// returns null instead of reconnecting when client is null or a send fails.
        /// </summary>
        private bool KeepConnection = false;

        /// Additional
        internal bool Retranslator = false;
        /// <summary>
        /// Filled by ClientService.ViaRetranslator in the constructor and passed to
        /// LookForReader.SetEvent after each successful socket open.
        /// </summary>
        internal int accessIpAddress;
        
        /// <summary>
        /// Sent as the one-byte body of the Connect request.
        /// </summary>
        private byte channel_num;
        /// <summary>
        /// Copied into every request header by SendRequest. It stays 0 when KeepConnection is set.
        /// </summary>
        private byte serverIndex;

        /// Decode Render helper
        public Dictionary<byte, byte> Streams = new Dictionary<byte, byte>();

        /// <summary>
        /// Set by StartPlay. The worker, Play, the speed methods, SetChannels and RestartPlay all
        /// call into it, so they rely on StartPlay having run at least once.
        /// </summary>
        private IArchiveControl m_Render;

        #region Record Streams

        /// Views structs and fields for switching between records date
        private int ViewDateKey = int.MinValue;
        /// <summary>
        /// Per-channel cache for the day held in ViewDateKey. GetTimeLine writes it only when sync
        /// is set. An entry may be null when that channel had no records.
        /// </summary>
        private Dictionary<int, TimelineRecord[]> m_LastEventLog = new Dictionary<int, TimelineRecord[]>();
        /// <summary>
        /// Span counterpart of m_LastEventLog. GetTimeLine always writes both maps for the same
        /// channel together.
        /// </summary>
        private Dictionary<int, TimelineRecord[]> m_LastSpan = new Dictionary<int, TimelineRecord[]>();

        /// <summary>
        /// Rebuilds GetTimeLine's outputs from the cache alone. It walks nChannels in order, joins
        /// each cached span and event log into the day totals, and picks out selectedChannel's own
        /// arrays. It returns false as soon as a channel has no cached event log, and the outputs
        /// then hold only what was joined before that channel.
        /// </summary>
        private bool allReady(byte[] nChannels, int selectedChannel,
            out TimelineRecord[] allSpanByDay, out TimelineRecord[] allEventLogByDay,
            out TimelineRecord[] SpanByDay, out TimelineRecord[] EventLogByDay)
        {
            bool ret = true;

            allSpanByDay = null;
            allEventLogByDay = null;
            SpanByDay = null;
            EventLogByDay = null;

            SummarySpan   span = new SummarySpan();
            SummaryEventLog log = new SummaryEventLog();

            TimelineRecord[] current = null;

            for (int i = 0; i < nChannels.Length; i++)
            {
                int channel = nChannels[i];

                // Presence is checked in the event-log map only, because GetTimeLine fills both
                // maps in the same step.
                if (!m_LastEventLog.ContainsKey(channel))
                {
                    ret = false;
                    break;
                }

                    current = m_LastSpan[channel];
                    allSpanByDay = span.JoinSpanFile(allSpanByDay, current);
                    if (selectedChannel == channel)
                        SpanByDay = current;

                    current = m_LastEventLog[channel];
                    allEventLogByDay = log.JoinEventLog(allEventLogByDay, current);
                    if (selectedChannel == channel)
                        EventLogByDay = current;
            }
            return ret;
        }
        #endregion

        /// Archive mode methods
        #region Archive mode

        /// <summary>
        /// Filled on the caller's thread and drained by the worker, so each use takes its lock.
        /// </summary>
        private Queue<ReaderTag> ArchQueue = new Queue<ReaderTag>();

        /// <summary>
        /// True from StartPlay until the worker exits or StopVideoThread clears it. State, Play and
        /// the speed methods branch on it.
        /// </summary>
        private bool m_ArchRun = false;
        /// <summary>
        /// Cleared by StartPlay. For servers of version 7 and above it is then set from each
        /// GetCurrentState reply.
        /// </summary>
        private bool m_InPause = false;

        /// <summary>
        /// The worker waits on this for at most one second per round. Every enqueue and
        /// StopVideoThread sets it, so the worker wakes at once instead of at the next second.
        /// </summary>
        private AutoResetEvent ArchClosing = new AutoResetEvent(false);

        /// <summary>
        /// Speed last sent to the server. SetSpeed(double) skips the request when the target equals
        /// it, and the StartPlay command resets it to playRequest_speed.
        /// </summary>
        double m_speed = 1;
        // public to update in the timer
        public long NextFrameDateTime = long.MaxValue;

        /// <summary>
        /// One shared byte for SetAudioIndex. If several SetAudioIndex commands are queued before
        /// the worker runs, each one sends the latest index.
        /// </summary>
        byte[] audioRequest = new byte[1];

        /// <summary>
        /// Channels whose render streams are open. SetChannels closes a stream only when its
        /// channel is still listed here.
        /// </summary>
        private List<byte> m_ArchChannels = new List<byte>();

        Thread m_ServerInterviewThread = null;

        /// <summary>
        /// Built by StartPlay and sent by the worker when it dequeues StartPlay. A later StartPlay
        /// call replaces both values before the worker reads them.
        /// </summary>
        double playRequest_speed = 0;
        byte[] playRequest = null;

        /// <summary>
        /// SpecifyKind relabels dt as UTC without shifting its clock value. ToBinary then packs
        /// ticks and kind into a long, which is copied through unmanaged memory into a len-byte
        /// array in machine byte order. With len 16, only the first 8 bytes come from the date, and
        /// TwoDatesToToByteArray overwrites the other 8.
        /// </summary>
        static byte[] DateTimeToByteArray(DateTime dt, int len)
        {
            long larr = DateTime.SpecifyKind(dt, DateTimeKind.Utc).ToBinary();

            byte[] arr = new byte[len];

            IntPtr ptr = Marshal.AllocHGlobal(len);
            Marshal.StructureToPtr(larr, ptr, true);
            Marshal.Copy(ptr, arr, 0, len);
            Marshal.FreeHGlobal(ptr);

            return arr;
        }
        static byte[] DateTimeToByteArray(DateTime dt)
        {
            return DateTimeToByteArray(dt, 8);
        }
        /// <summary>
        /// Reads the first 8 bytes as a long in machine byte order, so the array needs at least 8
        /// bytes. GetFileSize checks for exactly 8.
        /// </summary>
        static long ByteArrayLong(byte[] bytearray)
        {
            long longarr = 0;

            int size = Marshal.SizeOf(longarr);

            IntPtr ptr = Marshal.AllocHGlobal(size);

            Marshal.Copy(bytearray, 0, ptr, size);

            longarr = (long)Marshal.PtrToStructure(ptr, longarr.GetType());

            Marshal.FreeHGlobal(ptr);
            return longarr;
        }

        /// <summary>
        /// Channel list last set by GetStreamNumbers or SetChannels. GetCurrentState compares the
        /// server's channel list against it.
        /// </summary>
        private byte[] nChannels;

        #endregion

        #endregion

        #region Constructor, destructor

        /// <summary>
        /// Resolves the retranslator address. Without KeepConnection it also looks up the server
        /// index and connects now if ServerConfig reports the server connected. Otherwise
        /// SimpleRequest connects on first use. With KeepConnection nothing connects here.
        /// </summary>
        public ReaderChannel(int ipAddressInt, int channel_num, string Login, bool KeepConnection)
        {
            this.ipAddressInt = ipAddressInt;

            Retranslator = ClientService.ViaRetranslator(ipAddressInt, out accessIpAddress);
            this.channel_num = (byte)channel_num;
            
            this.KeepConnection = KeepConnection;
            // Init Server version
            if (KeepConnection)
                serverIndex = 0;
            else
            {
                serverIndex = ClientService.ServerIndexByAddress(ipAddressInt);
            // first connection info
                if (IsConnected)
                {
                    ConnectToServer();
                }
            }
        }

        /// <summary>
        /// Opens the socket and announces it through LookForReader. It then sends Connect with the
        /// channel byte and expects a Connect header of size 0 back. Any other answer, or a failed
        /// read, closes the connection, which leaves client null and returns false.
        /// </summary>
        private bool ConnectToServer()
        {
            client = ClientService.ConnectClient(ipAddressInt, (int)ControlPort.Reader);

            if (client == null)
                return false;

            LookForReader.SetEvent(accessIpAddress);

            clientStream = client.GetStream();

            byte[] cmd = new byte[1];
            cmd[0] = channel_num;

            ControlHeader h = ControlHeader.ClearHeader;

            bool ok;
            // The handshake pair takes the same lock as SimpleRequest, so another thread's reply
            // cannot be read as the Connect answer.
            lock (m_syncObj)
            {
                SendRequest(ReaderTag.Connect, cmd);
                ok = ClientService.ReadHeader(clientStream, ref h) && h.tag == (ushort)ReaderTag.Connect && h.size == 0;
            }

            cmd = null;
            if (!ok)
                Close();
            return ok;
        }
        /// <summary>
        /// Sends Close if it can. Any exception here is swallowed, including one from a null
        /// stream, and client is nulled in every case. The next SimpleRequest therefore reconnects,
        /// unless KeepConnection is set.
        /// </summary>
        internal void Close()
        {
            try
            {
                SendRequest(ReaderTag.Close, null);
                clientStream.Close();
                client.Close();
            }
            catch { }
            client = null;
        }

        /// <summary>
        /// Stops the playback worker first, so it no longer sends requests when the socket closes.
        /// Afterwards the cache dictionaries are null.
        /// </summary>
        public void Dispose()
        {
            StopVideoThread();

            if (client != null)
                Close();

            m_LastEventLog.Clear();
            m_LastSpan.Clear();

            m_LastEventLog = null;
            m_LastSpan = null;
        }
        #endregion

        #region Requests

        /// <summary>
        /// Builds the header from the tag, serverIndex and body length. A null body leaves the size
        /// as ClearHeader sets it. A failed send nulls client, so the next SimpleRequest
        /// reconnects.
        /// </summary>
        private bool SendRequest(ReaderTag ctag, byte[] request)
        {
            ControlHeader h = ControlHeader.ClearHeader;
            h.tag = (ushort)ctag;
            h.serverIndex = serverIndex;
            if (request != null)
                h.size = request.Length;

            if (ClientService.SendRequest(clientStream, h, request))
                return true;

            client = null;
            return false;
        }

        /// <summary>
        /// Sends one request and returns the body of the matching reply. It returns null on send
        /// failure, read failure, exception, an unexpected tag, or a matching reply with no body. A
        /// missing connection is opened first, and a failed send gets one retry on a fresh
        /// connection. Both happen only without KeepConnection.
        /// </summary>
        public byte[] SimpleRequest(ReaderTag ctag, byte[] request)
        {
            if (client == null)
            {
                if (KeepConnection)
                    return null;
                if (!ConnectToServer())
                    return null;
            }

            ControlHeader h = ControlHeader.ClearHeader;
            byte[] answer = null;
            bool failed = false;

            try
            {
                // The whole exchange, including the retry, runs under m_syncObj, so a reply is
                // always read by the thread that sent the request.
                lock (m_syncObj)
                {
                    if (!SendRequest(ctag, request))
                    {
                        // one more time with a new connection
                        if (KeepConnection)
                            return null;
                        if (!ConnectToServer())
                            return null;
                        if (!SendRequest(ctag, request))
                            return null;
                    }

                    // Reads headers until one carries a tag other than Working, or until a header
                    // read fails.
                    while (true)
                    {
                        if (!ClientService.ReadHeader(clientStream, ref h))
                        {
                            failed = true;
                            break;
                        }

                        // Working headers are skipped without reading a body, and the loop waits
                        // for the next header.
                        if (h.tag == (ushort)ReaderTag.Working)
                            continue;

                        // A matching reply of size 0 leaves answer null, so callers see it the
                        // same way as a failure. RequestOK, for example, returns false.
                        if (h.size > 0)
                        {
                            answer = ClientService.ReadData(clientStream, h.size);
                            failed = answer == null;
                        }

                        if (failed)
                            continue;

                        ReaderTag answerTag = (ReaderTag)h.tag;
                        // Timeline replies whose tag differs from the request are dropped and
                        // reading goes on. Any other foreign tag ends the exchange as a failure.
                        if (answerTag != ctag)
                        {
                            // skip late timeline answers
                            if (answerTag == ReaderTag.NewGetTimeLine || answerTag == ReaderTag.GetTimeLine)
                                continue;

                            failed = true;
                        }
                        break;
                    }
                }
            }
            catch
            {
                failed = true;
            }

            if (failed)
                answer = null;

            return answer;
        }

        /// <summary>
        /// True only for a one-byte reply equal to 1. A reply of {1} gives true, while {0}, {1,0}
        /// or null give false.
        /// </summary>
        private bool RequestOK(ReaderTag ctag, byte[] request)
        {
            byte[] answer = SimpleRequest(ctag, request);
            return answer != null && answer.Length == 1 && answer[0] == 1;
        }

        #endregion

        #region Server state

        /// <summary>
        /// Counts the entries that ServerConfig marks as connected. An address listed twice is
        /// counted twice.
        /// </summary>
        public static int ConnectedReaders(int[] IPs)
        {
            int count = 0;
            foreach (int ipAddress in IPs)
                if (ServerConfig[ipAddress].Connected)
                    count++;

            return count;
        }

        /// <summary>
        /// Returns the Filling of the server's unit, or null when the address has no unit.
        /// </summary>
        public static byte[] GetFilling(int ipAddressInt)
        {
            byte[] getfill = null;

            lock (ServerUnits)
            {
                if (ServerUnits.ContainsKey(ipAddressInt))
                {
                    getfill = ServerUnits[ipAddressInt].Filling;
                }
            }

            return getfill;
        }
        /// <summary>
        /// Converts the dotted address text with ClientService and returns false when that address
        /// has no unit.
        /// </summary>
        public static bool IsFilled(string ip, int Channel, DateTime dt)
        {
            int ipAddress = ClientService.ipAddressToInt32(ip);
            bool b = false;
            lock (ServerUnits)
            {
                if (ServerUnits.ContainsKey(ipAddress))
                {
                    b= ServerUnits[ipAddress].IsFilled(Channel, dt);
                }
            }
            return b;
        }
        /// <summary>
        /// Returns null when the address has no unit. Otherwise the unit builds the intervals for
        /// the given channels.
        /// </summary>
        public static FillInterval[] GetFilled(int ipAddressInt, byte[] Channels)
        {
            FillInterval[] getfillex = null;

            lock (ServerUnits)
            {
                if (ServerUnits.ContainsKey(ipAddressInt))
                {
                    getfillex = ServerUnits[ipAddressInt].GetFilled(Channels);
                }
            }

            return getfillex;
        }
        #endregion

        #region Control FUNCTIONS

        /// <summary>
        /// Sends a one-byte body of 1 or 0 and succeeds only on a one-byte reply of 1.
        /// </summary>
        public bool SetFreeArchiveAccess(bool FreeAccess)
        {
            byte[] Access = new byte[1];
            Access[0] = FreeAccess ? (byte)1 : (byte)0;
            return RequestOK(ReaderTag.SetFreeArchiveAccess, Access);
        }

        /// <summary>
        /// Returns a day's span and event timelines, joined over all nChannels and for
        /// selectedChannel alone. Servers below version 2 are refused. Version 6 and above answer
        /// with one event list split per channel by GetTimeLineByChannel. Older servers answer with
        /// length-prefixed span and log blocks per channel. Results are cached per channel for one
        /// day, except the server's first and last day.
        /// </summary>
        public bool GetTimeLine(byte[] nChannels, int selectedChannel, DateTime dt,
            out TimelineRecord[] allSpanByDay, out TimelineRecord[] allEventLogByDay,
            out TimelineRecord[] SpanByDay, out TimelineRecord[] EventLogByDay)
        {
            allSpanByDay = null;
            allEventLogByDay = null;
            SpanByDay = null;
            EventLogByDay = null;

            byte vers = Version(ipAddressInt);
            if (vers < 2)
                return false;

            bool sync = false;

            int firstDateKey, lastDateKey;
            // Converts the requested date to the server's day key, whose form depends on the
            // version.
            int newDateKey = ReaderBase.ReaderBase.DateTimeToDateKey(vers, dt);

            lock (ServerUnits)
            {
                // Indexes ServerUnits without a ContainsKey check, so the address must already
                // have a unit.
                firstDateKey = ServerUnits[ipAddressInt].FirstDateKey();
                lastDateKey = ServerUnits[ipAddressInt].LastDateKey();
            }

            // The cache is dropped whenever the viewed day has become the server's first or last
            // day, so those days are always fetched anew.
            if (ViewDateKey == firstDateKey || ViewDateKey == lastDateKey)
            {
                ViewDateKey = int.MinValue;
                m_LastEventLog.Clear();
                m_LastSpan.Clear();
            }

            // Same day as the cache: answer from it if every channel is cached. Otherwise refetch
            // and store the fresh results (sync).
            if (newDateKey == ViewDateKey)
            {
                if (allReady(nChannels, selectedChannel,
                    out allSpanByDay, out allEventLogByDay,
                    out SpanByDay, out EventLogByDay))
                    return true;
                sync = true;
            }
            else if (lastDateKey != int.MinValue && newDateKey != lastDateKey &&
                firstDateKey != int.MinValue && newDateKey != firstDateKey)
            {
                // A new day strictly inside the server's known range becomes the cached day. A
                // request for the first or last day, or with an unknown range, leaves sync false
                // and nothing is cached.
                sync = true;
                ViewDateKey = newDateKey;
                m_LastEventLog.Clear();
                m_LastSpan.Clear();
            }
            // Body: one count byte, the channel bytes, then the 8-byte ToBinary of dt shifted six
            // hours. Channels {3, 5}, for example, give 1 + 2 + 8 = 11 bytes.
            byte[] pb = null;
            byte count = (byte)nChannels.Length;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter bw = new BinaryWriter(ms);
                bw.Write(count);
                bw.Write(nChannels);
                bw.Write(dt.AddHours((double)6).ToBinary());
                pb = ms.ToArray();
            }

            // Newer servers answer with one combined list and need at least 4 bytes. Older ones
            // answer per channel, and a reply shorter than 4 bytes per channel is rejected.
            ReaderTag tag = ReaderTag.NewGetTimeLine;
            int len = 4;
            if (vers < 6)
            {
                tag = ReaderTag.GetTimeLine;
                len = 4 * count;
            }

            byte[] reply = SimpleRequest(tag, pb);

            if (reply == null || reply.Length < len)
                return false;


            SummarySpan spansum = new SummarySpan();
            SummaryEventLog logsum = new SummaryEventLog();

            TimelineRecord[] eventLogArch = null;

            // The combined list is decoded once and split per channel inside the loop. When
            // decoding gives null, every channel stays empty.
            if (vers >= 6)
            {
                eventLogArch = TimelineRecord.ByteArrayToArchiveEvents(reply);
            }

            using (MemoryStream ms = new MemoryStream(reply))
            {
                BinaryReader br = new BinaryReader(ms);

                for (int i = 0; i < count; i++)
                {
                    int channel = nChannels[i];
                    TimelineRecord[] spanByChannel = null;
                    TimelineRecord[] logByChannel = null;

                    if (vers >= 6)
                    {
                        if (eventLogArch != null)
                            GetTimeLineByChannel(dt, eventLogArch, channel, out spanByChannel, out logByChannel);
                    }
                    else
                    {
                        // Each channel's block is an int32 length and span bytes, then an int32
                        // length and log bytes. A read past the end stops that channel silently,
                        // and later channels fail the same way. The loop index i, not the channel
                        // number, goes into the records' ChannelNum.
                        try
                        {
                            // Decode Span
                            int spanLen = br.ReadInt32();
                            if (spanLen > 0)
                            {
                                byte[] spanInfo = br.ReadBytes(spanLen);
                                spanByChannel = BytesToSpan((ushort)i, dt, spanInfo);
                            }

                            // Decode EventLog
                            spanLen = br.ReadInt32();
                            if (spanLen > 0)
                            {
                                byte[] evtInfo = br.ReadBytes(spanLen);
                                logByChannel = BytesToLog(vers, (ushort)i, dt, evtInfo);
                            }
                        }
                        catch { }
                    }

                    if (spanByChannel != null)
                    {
                        allSpanByDay = spansum.JoinSpanFile(allSpanByDay, spanByChannel);
                        if (selectedChannel == channel)
                            SpanByDay = spanByChannel;
                    }

                    if (logByChannel != null)
                    {
                        allEventLogByDay = logsum.JoinEventLog(allEventLogByDay, logByChannel);
                        if (selectedChannel == channel)
                            EventLogByDay = logByChannel;
                    }

                    // Null results are stored too, so a channel with no data still counts as
                    // cached for allReady.
                    if (sync)
                    {
                        if (!m_LastSpan.ContainsKey(channel))
                            m_LastSpan.Add(channel, spanByChannel);
                        else
                            m_LastSpan[channel] = spanByChannel;

                        if (!m_LastEventLog.ContainsKey(channel))
                            m_LastEventLog.Add(channel, logByChannel);
                        else
                            m_LastEventLog[channel] = logByChannel;
                    }

                    logByChannel = null;
                    spanByChannel = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Splits a combined event list into one channel's log and span arrays. Records for
        /// nChannel, and records whose ChannelNum is 65535, are taken. Event kinds go to the log,
        /// with detector kinds rewritten as TamperingDetection. VideoStart and the final kinds form
        /// alternating start/final pairs in span. Kinds matched by no case are dropped.
        /// </summary>
        private void GetTimeLineByChannel(DateTime dt, TimelineRecord[] TL,
            int nChannel, out TimelineRecord[] span, out TimelineRecord[] log)
        {
            bool motion = false;

            int time = 0;

            int span_count = 0;
            int event_count = 0;

            // Both arrays are sized for the worst case of every record landing in them, and are
            // trimmed at the end.
            span = new TimelineRecord[TL.Length];
            log = new TimelineRecord[TL.Length];
            
            for (int i = 0; i < TL.Length; i++)
            {
                TimelineRecord evt = TL[i];

                // A ChannelNum of 65535 is kept for every channel.
                if (evt.ChannelNum != nChannel && evt.ChannelNum != 65535)
                    continue;

                switch ((EventTag) evt.State)
                {
                    case EventTag.VideoDetect:
                    case EventTag.VideoAlarm:
                    case EventTag.VideoOff:
                        {
                            log[event_count] = evt;
                            event_count++;
                        }
                        break;

                    // All these detector event kinds are shown as TamperingDetection.
                    case EventTag.TamperingDetection:
                    case EventTag.FaceDetection:
                    case EventTag.AudioDetection:
                    case EventTag.PassingDetection:
                    case EventTag.EnteringDetection:
                    case EventTag.ExitingDetection:
                    case EventTag.AppearingDetection:
                    case EventTag.DisappearingDetection:
                    case EventTag.PacketLostDetection:
                    case EventTag.HighDensityDetection:
                    case EventTag.Alarm1InputDetection:
                    case EventTag.Alarm2InputDetection:
                    case EventTag.Alarm3InputDetection:
                    case EventTag.Alarm4InputDetection:
                        {
                            evt.State = (byte)EventTag.TamperingDetection;
                            log[event_count] = evt;
                            event_count++;
                        }
                        break;

                    case EventTag.VideoStart:
                        {
                            // A start is only taken outside a span, so repeated starts are ignored
                            // until a final arrives. A start earlier than the last final is moved
                            // up to it. If the new start comes at most 1000 ms after the previous
                            // final, that final is removed and the earlier span continues. With a
                            // final at 5000 and a start at 5800, the span reopens at its old start
                            // and the next final closes it.
                            if (!motion)
                            {
                                // Set correct time if time in the past
                                if (evt.Time < time)
                                    evt.Time = time;

                                // Merge with the previous span if the gap is 1s or less
                                if (evt.Time - time <= 1000 && span_count > 0)
                                    span_count--;
                                else
                                {
                                    span[span_count] = evt;
                                    span_count++;
                                }

                                // Init new Motion start
                                time = evt.Time;
                                motion = true;
                            }
                        }
                        break;

                    // Any of these kinds closes an open span as VideoFinal. A final earlier than
                    // its start is moved to the start time. With no span open, the final is
                    // ignored.
                    case EventTag.VideoFinal:
                    case EventTag.AbnormalWriterFinal:
                    case EventTag.InvalidEvent:
                    case EventTag.WriterFinal:
                        {
                            if (motion)
                            {
                                // Close Motion
                                evt.State = (byte)EventTag.VideoFinal;

                                // Set correct duration
                                if (time > evt.Time)
                                    evt.Time = time;
                                time = evt.Time;

                                // End Motion Span added
                                span[span_count] = evt;
                                span_count++;
                                motion = false;
                            }
                        }
                        break;
                }
            }

            
            // Empty results become null rather than zero-length arrays. A span can end on an
            // unclosed start if no final followed it.
            if (event_count == 0)
                log = null;
            else if (event_count < TL.Length)
                Array.Resize(ref log, event_count);

            if (span_count == 0)
                span = null;
            else if (span_count < TL.Length)
                Array.Resize(ref span, span_count);
        }

        /// <summary>
        /// Reads an OLE date double at nPosition and returns milliseconds after Date. With Date at
        /// midnight and a stored time of 01:00 the same day, the result is 3600000. A value outside
        /// the OLE range throws, which callers catch.
        /// </summary>
        private int BytesToTime(DateTime Date, byte[] Bytes, int nPosition)
        {
            return (int)DateTime.FromOADate(BitConverter.ToDouble(Bytes, nPosition)).Subtract(Date).TotalMilliseconds;
        }

        /// <summary>
        /// Decodes an old-format span block. It is an int32 header length and the header, then
        /// 12-byte items of an int32 SpanType and an OLE date. Each EndSpan item emits a
        /// VideoStart/VideoFinal pair, from the running time nTime to the item's time. BeginSpan
        /// items only move nTime forward. Items Begin@1000 then End@5000, for example, give one
        /// pair from 1000 to 5000.
        /// </summary>
        private TimelineRecord[] BytesToSpan(ushort chNum, DateTime Date, byte[] pbSpanInfo)
        {
            // Exceptions
            if (pbSpanInfo == null || pbSpanInfo.Length == 0)
                return null;

            int nProcessed = 0;
            int nCurrentState = 0;

            int headerlen = BitConverter.ToInt32(pbSpanInfo, nProcessed);
            // Skips the length field and the header. A header claimed longer than the block
            // returns null.
            nProcessed += headerlen + 4;

            if (nProcessed > pbSpanInfo.Length)
                return null;

            List<TimelineRecord> spanlist = new List<TimelineRecord>();

            const int nRuleStructSize = 4 + 8;
            // Number of whole 12-byte items after the header. A trailing partial item is ignored.
            int nMax = (pbSpanInfo.Length - nProcessed) / nRuleStructSize;

            int nTime = 0;
            int nTimeValue = 0;

            int MaxValue = 86399999;

            try
            {
                // First
                nCurrentState = BitConverter.ToInt32(pbSpanInfo, nProcessed);
                nProcessed += sizeof(int);

                try
                {
                    nTimeValue = BytesToTime(Date, pbSpanInfo, nProcessed);
                    nProcessed += sizeof(Double);
                    // First
                    nMax--;
                }
                catch
                {
                    // Skip bad column in the middle, after fault column
                    while (nProcessed < pbSpanInfo.Length)
                    {
                        int nTestNextRule = BitConverter.ToInt32(pbSpanInfo, nProcessed);
                        if (nTestNextRule == (int)SpanType.BeginSpan || nTestNextRule == (int)SpanType.EndSpan)
                            break;

                        nProcessed += sizeof(int);
                        continue;
                    }
                }

                // Force the same state if first condition directly after bad colunm
                if (nTime < nTimeValue)
                {
                    nTime = nTimeValue;
                }

                // Any read past the end throws to the outer catch, and the spans built so far are
                // returned.
                for (int i = 0; i < nMax; i++)
                {
                    nCurrentState = BitConverter.ToInt32(pbSpanInfo, nProcessed);
                    nProcessed += sizeof(int);

                    // Skip bad condition column
                    try
                    {
                        // After a bad time, nTimeValue keeps the previous item's time and the scan
                        // realigns to the next state value.
                        nTimeValue = BytesToTime(Date, pbSpanInfo, nProcessed);
                        nProcessed += sizeof(Double);
                    }
                    catch
                    {
                        // Skip bad column in the middle, after fault column
                        while (nProcessed < pbSpanInfo.Length)
                        {
                            int nTestNextRule = BitConverter.ToInt32(pbSpanInfo, nProcessed);
                            if (nTestNextRule == (int)SpanType.BeginSpan || nTestNextRule == (int)SpanType.EndSpan)
                                break;

                            nProcessed += sizeof(int);
                            continue;
                        }
                    }

                    // Times past MaxValue are clamped to it.
                    if (nTimeValue > MaxValue)
                        nTimeValue = MaxValue;

                    switch (nCurrentState)
                    {
                        // end of motion
                        case (int)SpanType.EndSpan:
                            {
                                // An end earlier than the running start emits nothing and leaves
                                // nTime unchanged.
                                if (nTime <= nTimeValue)
                                {
                                    // Add span element
                                    TimelineRecord te = new TimelineRecord();

                                    te.ChannelNum = chNum;

                                    te.Flags = 0;
                                    te.State = (byte)EventTag.VideoStart;
                                    te.Time = nTime;

                                    spanlist.Add(te);

                                    te.State = (byte)EventTag.VideoFinal;
                                    te.Time = nTimeValue;

                                    spanlist.Add(te);

                                    nTime = nTimeValue;
                                }
                                break;
                            }

                        // end of previous motion
                        case (int)SpanType.BeginSpan:
                            {
                                // Begin only moves nTime forward. An older begin time is ignored.
                                if (nTime < nTimeValue)
                                    nTime = nTimeValue;
                                break;
                            }
                        default:
                            break;
                    }
                }
            }
            catch
            {
                // Do nothing
            }
            return spanlist.ToArray();
        }

        /// <summary>
        /// Decodes an old-format event-log block: an int32 header length and header, then 12-byte
        /// items of an int32 event code and an OLE date. Servers up to version 3 use other codes:
        /// 16 maps to VideoAlarm and everything else to VideoDetect. Decoding stops at the first
        /// error, and the events read so far are returned.
        /// </summary>
        private TimelineRecord[] BytesToLog(byte vers, ushort chNum, DateTime Date, byte[] pbEvtInfo)
        {
            // Exceptions
            if (pbEvtInfo == null || pbEvtInfo.Length == 0)
                return null;

            int offset = 0;
            // A block of 4 bytes or less can hold no more than the header length, so nothing is
            // decoded.
            if (pbEvtInfo.Length <= 4)
                return null;

            int headerlen = BitConverter.ToInt32(pbEvtInfo, offset);
            // Skips the length field and the header. With headerlen 8, for example, items start at
            // offset 12. A header claimed longer than the block returns null.
            offset += headerlen + 4;
            if (offset > pbEvtInfo.Length)
                return null;

            const int nEvtStructSize = 4 + 8;
            List<TimelineRecord> el = new List<TimelineRecord>();
            // Whole 12-byte items only. With 40 bytes left, 3 items are read and the last 4 bytes
            // are ignored.
            int nMax = (pbEvtInfo.Length - offset) / nEvtStructSize;
            try
            {
                for (int i = 0; i < nMax; i++)
                {
                    uint evt = BitConverter.ToUInt32(pbEvtInfo, offset);
                    offset += sizeof(UInt32);

                    int time = BytesToTime(Date, pbEvtInfo, offset);
                    offset += sizeof(UInt64);

                    if (vers <= 3)
                        evt = evt == 16 ? (byte)EventTag.VideoAlarm : (byte)EventTag.VideoDetect;

                    TimelineRecord te = new TimelineRecord();

                    te.ChannelNum = chNum;

                    te.Flags = 0;
                    te.State = (byte)evt;
                    te.Time = time;

                    el.Add(te);
                }
            }
            catch { }
            return el.ToArray();
        }

        #region public request methods
        /// <summary>
        /// Returns 16 bytes: dtFrom's 8-byte form, then dtTo's, each made by DateTimeToByteArray.
        /// </summary>
        private byte[] TwoDatesToToByteArray(DateTime dtFrom, DateTime dtTo)
        {
            byte[] pb = DateTimeToByteArray(dtFrom, 16);
            byte[] dto = DateTimeToByteArray(dtTo);

            for (int i = 0; i < 8; i++)
                pb[i + 8] = dto[i];

            dto = null;

            return pb;
        }
        /// <summary>
        /// Returns the size the server reports for the range, or -1 when the reply is missing or
        /// not exactly 8 bytes.
        /// </summary>
        public long GetFileSize(DateTime dtFrom, DateTime dtTo)
        {
            byte[] pb = TwoDatesToToByteArray(dtFrom, dtTo);

            byte[] reply = SimpleRequest(ReaderTag.GetFileSize, pb);

            pb = null;
            long ReqestedSize = -1;

            if (reply != null && reply.Length == 8)
                ReqestedSize = ByteArrayLong(reply);

            reply = null;

            return ReqestedSize;
        }

        /// <summary>
        /// Uses the same 16-byte range body as GetFileSize and succeeds only on a reply of 1.
        /// </summary>
        public bool PrepareForDownload(DateTime dtFrom, DateTime dtTo)
        {
            byte[] pb = TwoDatesToToByteArray(dtFrom, dtTo);

            return RequestOK(ReaderTag.PrepareForDownload, pb);
        }

        /// <summary>
        /// Returns the raw reply body. It is null on failure and also for an empty reply.
        /// </summary>
        public byte[] DownloadFrame()
        {
            return SimpleRequest(ReaderTag.DownloadFrame, null);
        }
        public bool StopDownload()
        {
            return RequestOK(ReaderTag.StopDownload, null);
        }

        #endregion

        #region Advanced Archive - marks

        /// <summary>
        /// Body layout: a tag count byte, one byte per tag, a channel count byte, the channel
        /// bytes, then the two dates as 8-byte longs from DateTimeToLong. Two tags and three
        /// channels give 1 + 2 + 1 + 3 + 8 + 8 = 23 bytes. The counts are cast to byte, so 256
        /// items would be written as 0.
        /// </summary>
        public ArchiveEvent[] GetEventList(EventTag[] tags, byte[] nChannels, DateTime dtFrom, DateTime dtTo)
        {
            byte[] pb;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter bw = new BinaryWriter(ms);

                byte byteSize = (byte)tags.Count();
                bw.Write(byteSize);

                foreach (EventTag tag in tags)
                    bw.Write((byte)tag);

                byteSize = (byte)nChannels.Count();
                bw.Write(byteSize);
                bw.Write(nChannels);

                bw.Write(ReaderBase.ReaderBase.DateTimeToLong(dtFrom));
                bw.Write(ReaderBase.ReaderBase.DateTimeToLong(dtTo));

                pb = ms.ToArray();
            }

            byte [] rc = SimpleRequest(ReaderTag.GetEventList, pb);
            pb = null;

            ArchiveEvent[] aes = ArchiveEvent.ByteArrayToArchiveEvents(rc);
            rc = null;

            return aes;
        }

        /// <summary>
        /// The marker is serialized in the layout of the server's version.
        /// </summary>
        public bool SetMarker(ArchiveMarker Marker)
        {
            byte[] pb = Marker.ToArray(Version(ipAddressInt));

            return RequestOK(ReaderTag.SetMarker, pb);
        }

        /// <summary>
        /// Body is the 8-byte id written by BinaryWriter.
        /// </summary>
        public bool DeleteMarker(long id)
        {
            byte[] pb;

            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter bw = new BinaryWriter(ms);
                bw.Write(id);

                pb = ms.ToArray();
            }

            return RequestOK(ReaderTag.DeleteMarker, pb);
        }

        /// <summary>
        /// Channels are sent as a bit mask of up to four longs. Channel i sets bit i % 64 of word i
        /// / 64, so channel 70 sets bit 6 of bits[1]. Only MaskSize(vers) words are written, then
        /// the two dates as 8-byte longs. The reply is decoded in the same version's layout.
        /// </summary>
        public ArchiveMarker[] SelectMarkers(byte[] nChannels, DateTime dtFrom, DateTime dtTo)
        {           
            byte vers = Version(ipAddressInt);
            long[] bits = new long[4];

            foreach (int i in nChannels)
                bits[i / 64] |= ((long)1 << (i % 64));

            byte[] nc;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter bw = new BinaryWriter(ms);

                int size = ArchiveMarker.MaskSize(vers);
                for (int i = 0; i < size; i++)
                    bw.Write(bits[i]);

                bw.Write(BitConverter.GetBytes(ReaderBase.ReaderBase.DateTimeToLong(dtFrom)));
                bw.Write(BitConverter.GetBytes(ReaderBase.ReaderBase.DateTimeToLong(dtTo)));

                nc = ms.ToArray();
            }

            byte[] rc = SimpleRequest(ReaderTag.SelectMarkers, nc);
            nc = null;

            ArchiveMarker[] arc = ArchiveMarker.ByteArrayToArchiveMarkers(rc, vers);
            rc = null;

            return arc;
        }

        #endregion
        #endregion

        #region  Archive mode api
        /// Server state
        public static bool ReaderConnected(int ipAddressInt)
        {
            // Reads the shared configuration only. It does not open or test a socket.
            return ServerConfig[ipAddressInt].Connected;
        }
        /// <summary>
        /// Taken from ServerConfig, not from the socket, so client can be null while this is true.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return ServerConfig[ipAddressInt].Connected;
            }
        }
        /// <summary>
        /// PlayError whenever no worker runs or no position has been polled yet. The worker sets
        /// NextFrameDateTime back to long.MaxValue when it exits.
        /// </summary>
        public CurrentState State
        {
            get
            {
                if (!m_ArchRun || NextFrameDateTime == long.MaxValue)
                    return CurrentState.PlayError;
                else if (m_InPause)
                    return CurrentState.Pause;
                
                return CurrentState.Play;
            }
        }

        // ENUM streams in channel
        public bool GetStreamNumbers(byte[] nChannels)
        {
            // When the server is offline, returns false with Streams and the channel lists
            // untouched. Otherwise Streams maps each requested channel to the reply byte at the
            // same index. A reply of another length leaves Streams empty, but nChannels and
            // m_ArchChannels still take the new list.
            if (!IsConnected)
                return false;

            this.nChannels = nChannels;

            Streams.Clear();
            byte[] rc = SimpleRequest(ReaderTag.GetStreamNumber, nChannels);
            bool ok = false;
            int count = nChannels.Length;
            if (rc != null && rc.Length == count)
            {
                // update stream numbers
                for (int i = 0; i < count; i++)
                    Streams.Add(nChannels[i], rc[i]);

                ok = true;
            }

            lock (m_ArchChannels)
            {
                // The list is replaced, not merged, so channels left out are no longer candidates
                // for SetChannels to close.
                m_ArchChannels = nChannels.ToList();
            }

            return ok;
        }
        /// <summary>
        /// Registers the render with the server's unit, builds the play body, queues StartPlay, and
        /// starts the worker if none runs. Body layout: count byte, channel bytes, 8-byte ToBinary
        /// of dt, audio byte, Backward, Sequal, speed as double, synchro flag.
        /// </summary>
        public void StartPlay(IArchiveControl Render, byte[] nChannels, DateTime dt,
            bool Backward, double speed, int audioChannel, bool Sequal)
        {
            // save render
            m_Render = Render;

            // The render is registered even when the server is offline and nothing is sent.
            lock (ServerUnits)
            {
                if (ServerUnits.ContainsKey(ipAddressInt))
                {
                    ServerUnits[ipAddressInt].AddRender(m_Render);
                }
            }


            if (!IsConnected)
                return;

            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter bw = new BinaryWriter(ms);

                byte channels = (byte)nChannels.Count();
                bw.Write(channels);
                bw.Write(nChannels);

                bw.Write(dt.ToBinary());
                bw.Write((byte)audioChannel);
                bw.Write(Backward);

                bw.Write(Sequal);

                // start speed
                bw.Write(speed);
                // synchro
                bw.Write(m_Render.CheckSynchro());

                playRequest = ms.ToArray();
            }

            playRequest_speed = speed;

            // The queue is emptied only when no worker runs. Commands queued for a running worker
            // are still handled before this StartPlay.
            if (!m_ArchRun)
            {
                lock (ArchQueue) ArchQueue.Clear();
            }

            lock (ArchQueue) ArchQueue.Enqueue(ReaderTag.StartPlay);

            ArchClosing.Set();

            m_InPause = false;

            // The flag is set before the thread starts, so the worker's loop condition holds from
            // its first check.
            if (!m_ArchRun)
            {
                m_ArchRun = true;
                m_ServerInterviewThread = new Thread(ServerInterview);
                m_ServerInterviewThread.Start();
            }
        }
        
        /// <summary>
        /// Tries ExtendLease first. If that fails, it reconnects twice, 1 s apart, before giving up.
        /// Then it refreshes the streams and restarts playback through StartPlay.
        /// </summary>
        public bool RestartPlay(byte[] nChannels, DateTime dt, bool Backward, double speed, int audioChannel)
        {
            // Returns false at once when ServerConfig marks the server offline.
            if (!IsConnected)
                return false;

            // First time try to rebind request
            if (!RequestOK(ReaderTag.ExtendLease, null))
            {
                // Second time try to reestablish connection
                if (!ConnectToServer())
                {
                    Thread.Sleep(1000);
                    // 3 time try to reestablish connection
                    if (!ConnectToServer())
                        return false;
                }
            }

            // The result is ignored. Streams may be empty if the server answered badly, and
            // playback still restarts.
            GetStreamNumbers(nChannels);

            m_Render.RestartArchChannels(ipAddressInt);

            StartPlay(m_Render, nChannels, dt, Backward, speed, audioChannel, false);
            return true;
        }

        /// <summary>
        /// Unregisters the render from the server unit even when no worker runs.
        /// </summary>
        public void StopVideoThread()
        {
            lock (ServerUnits)
            {
                if (ServerUnits.ContainsKey(ipAddressInt))
                {
                    ServerUnits[ipAddressInt].RemoveRender(m_Render);
                }
            }


            if (!m_ArchRun)
                return;

            // Clearing the flag and setting the event lets the worker leave its loop within one
            // round. It then sends Stop itself if its last request succeeded.
            m_ArchRun = false;

            ArchClosing.Set();

            // 2 sec to join
            if (m_ServerInterviewThread != null && !m_ServerInterviewThread.Join(2000))
            {
                // A worker still busy after 2 seconds, for example blocked in a socket read, is
                // aborted.
                m_ServerInterviewThread.Abort();
            }
        }
        /// <summary>
        /// With no worker running, playback is restarted through the render instead of queuing
        /// Play. The same applies to the speed methods below.
        /// </summary>
        public void Play()
        {
            // Does nothing when ServerConfig marks the server offline.
            if (!IsConnected)
                return;

            if (!m_ArchRun)
            {
                // Play issue when server stop Play and disconnect server, after server restart need call restar
                m_Render.RestartPlay(ipAddressInt);
            }
            else
            {
                lock (ArchQueue) ArchQueue.Enqueue(ReaderTag.Play);
                ArchClosing.Set();
            }
        }
        /// <summary>
        /// Dropped silently when no worker runs, because the queue is only read by the worker.
        /// </summary>
        public void ExternalPause()
        {
            if (!IsConnected)
                return;

            if (!m_ArchRun)
                return;

            lock (ArchQueue) ArchQueue.Enqueue(ReaderTag.Pause);
            
            ArchClosing.Set();
        }

        /// <summary>
        /// A stored version of 0xFF is reported as 0. Callers then take their oldest paths:
        /// GetTimeLine refuses and SetSpeed(double) steps by halves and doubles.
        /// </summary>
        public static byte Version(int ipAddressInt)
        {
            byte ver = ServerConfig[ipAddressInt].Version;
            return (ver == 0xFF? (byte)0 : ver);
        }
        /// <summary>
        /// No value is passed here. When the worker dequeues the tag it reads the target speed from
        /// m_Render.GetSpeed, so Faster, Slower and SetSpeed all end in the same SetSpeed(double)
        /// call.
        /// </summary>
        public void SetSpeed()
        {
            if (!IsConnected)
                return;

            if (!m_ArchRun)
            {
                m_Render.RestartPlay(ipAddressInt);
            }
            else
            {
                lock (ArchQueue) ArchQueue.Enqueue(ReaderTag.SetSpeed);
                ArchClosing.Set();
            }
        }

        public void SlowerData()
        {
            if (!IsConnected)
                return;

            if (!m_ArchRun)
            {
                m_Render.RestartPlay(ipAddressInt);
            }
            else
            {
                lock (ArchQueue) ArchQueue.Enqueue(ReaderTag.Slower);
                ArchClosing.Set();
            }
        }
        public void FasterData()
        {
            if (!IsConnected)
                return;

            if (!m_ArchRun)
            {
                m_Render.RestartPlay(ipAddressInt);
            }
            else
            {
                lock (ArchQueue) ArchQueue.Enqueue(ReaderTag.Faster);
                ArchClosing.Set();
            }
        }
        /// <summary>
        /// The tag is queued even when no worker runs. The next StartPlay then clears it from the
        /// queue before starting a new worker.
        /// </summary>
        public void SetAudioIndex(int audioChannel)
        {
            if (!IsConnected)
                return;

            audioRequest[0] = (byte)audioChannel;
            lock (ArchQueue) ArchQueue.Enqueue(ReaderTag.SetAudioIndex);
            ArchClosing.Set();

        }

        /// <summary>
        /// Reads the first 8 bytes as a long in machine byte order and decodes it with
        /// DateTime.FromBinary. Used for GetCurrentDateTime replies from servers below version 3.
        /// </summary>
        private static DateTime ByteArrayToDateTime(byte[] bytearray)
        {
            long longarr = 0;

            int size = Marshal.SizeOf(longarr);

            IntPtr ptr = Marshal.AllocHGlobal(size);

            Marshal.Copy(bytearray, 0, ptr, size);

            longarr = (long)Marshal.PtrToStructure(ptr, longarr.GetType());

            Marshal.FreeHGlobal(ptr);

            return DateTime.FromBinary(longarr);
        }
        /// <summary>
        /// Closes the render stream of every old channel missing from newChannels, but only if that
        /// channel is still in m_ArchChannels. A null newChannels closes them all. The new list is
        /// then stored even when nothing was closed.
        /// </summary>
        private void SetChannels(byte[] newChannels)
        {
            if (nChannels != null)
            {
                for (int i = 0; i < nChannels.Length; i++)
                {
                    byte channel = nChannels[i];

                    if (newChannels == null || !newChannels.Contains(channel))
                    {
                        lock (m_ArchChannels)
                        {
                            if (m_ArchChannels.Contains(channel))
                            {
                                // close stream->buffer and remove stream
                                m_Render.CloseArchStream(ipAddressInt, channel);
                                // remove from temp channel collection
                                m_ArchChannels.Remove(channel);
                            }
                        }
                    }
                }
            }

            nChannels = newChannels;
        }
        /// <summary>
        /// Polls the server's playback position into NextFrameDateTime. Version 8 and above send a
        /// one-byte synchro flag. Below version 3 the reply is one 8-byte DateTime. From version 3
        /// on, the reply is an int64 position, an int32 count with that many channel bytes, and
        /// from version 7 a pause flag. A false return ends the worker.
        /// </summary>
        private bool GetCurrentState()
        {
            byte serverVersion = Version(ipAddressInt);

            byte[] pb = null;
            if (serverVersion >= 8)
            {
                pb = new byte[1];
                pb[0] = m_Render.Synchro() ? (byte)1 : (byte)0;
            }

            byte[] reply = SimpleRequest(ReaderTag.GetCurrentDateTime, pb);

            if (reply == null)
                return false;

            if (serverVersion < 3)
            {
                NextFrameDateTime = ReaderBase.ReaderBase.DateTimeToLong(ByteArrayToDateTime(reply));

                // buffer to free
                reply = null;

                return true;
            }

            byte[] nc = null;
            bool inPause = true;

            try
            {
                using (MemoryStream ms = new MemoryStream(reply))
                {
                    BinaryReader br = new BinaryReader(ms);

                    long currstate = br.ReadInt64();

                    // From version 7 the server sends the position already as a long. Older
                    // servers send a ToBinary DateTime, which is converted here.
                    if (serverVersion >= 7)
                        NextFrameDateTime = currstate;
                    else
                        NextFrameDateTime = ReaderBase.ReaderBase.DateTimeToLong(DateTime.FromBinary(currstate));

                    int len = br.ReadInt32();
                    if (len > 0)
                        nc = br.ReadBytes(len);


                    if (serverVersion >= 7)
                    {
                        inPause = br.ReadBoolean();
                        // Only a change from playing to paused notifies the render through
                        // SetArbiterEvent.
                        if (!m_InPause && inPause)
                            m_Render.SetArbiterEvent();

                        m_InPause = inPause;
                    }
                }
            }
            catch
            {
                return false;
            }

            // A changed channel list closes the streams of channels the server dropped.
            if (!ServerUnit.TheSame(nChannels, nc))
                SetChannels(nc);

            reply = null;

            // For version 3 and above, a reply with no channels returns false, which stops the
            // worker.
            return nc != null;
        }

        /// <summary>
        /// Returns true at once when the target equals m_speed. Servers above version 0 take one
        /// SetSpeed request with the 8-byte double, and m_speed is updated before the reply.
        /// Version 0 is stepped instead: each Faster request halves m_speed and each Slower doubles
        /// it, until it reaches or passes the target. Going from 1 to 4, for example, sends two
        /// Slower requests. A failed step returns false with m_speed already changed.
        /// </summary>
        private bool SetSpeed(double speed)
        {
            if (m_speed == speed)
            {
                return true;
            }

            if (Version(ipAddressInt) > 0)
            {
                byte[] pb;
                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryWriter bw = new BinaryWriter(ms);

                    bw.Write(speed);

                    pb = ms.ToArray();
                }

                m_speed = speed;

                return RequestOK(ReaderTag.SetSpeed, pb);
            }
            else
            {
                while (m_speed > speed)
                {
                    m_speed /= 2;
                    if (!RequestOK(ReaderTag.Faster, null))
                        return false;
                }

                while (m_speed < speed)
                {
                    m_speed *= 2;
                    if (!RequestOK(ReaderTag.Slower, null))
                        return false;
                }

                return true;
            }
            
        }
        /// <summary>
        /// Runs until m_ArchRun is cleared or a request fails. Each round drains the queue, turning
        /// each tag into one request, and resets t after every command. When the render is in
        /// synchro it then polls GetCurrentState if more than 1 s has passed since t, otherwise
        /// after 10 s. Between rounds it waits up to 1 s on ArchClosing. On exit it marks the
        /// position unknown, empties the queue, sends Stop only if the last request succeeded, and
        /// clears both flags.
        /// </summary>
        private void ServerInterview()
        {
            bool work = true;
            int t = Environment.TickCount;

            while (work && m_ArchRun)
            {
                try
                {
                    int interval;

                    // The outer check saves a pass through the dequeue loop when nothing is
                    // waiting. Each dequeue takes the lock because callers enqueue from their own
                    // threads.
                    if (ArchQueue.Count > 0)
                    {
                        while (ArchQueue.Count > 0)
                        {
                            ReaderTag comand;
                            lock (ArchQueue) comand = ArchQueue.Dequeue();
                            switch (comand)
                            {
                                case ReaderTag.StartPlay:
                                    // playRequest and playRequest_speed are read when the command
                                    // is handled, so the latest StartPlay call's values are the
                                    // ones sent.
                                    work = RequestOK(comand, playRequest);
                                    m_speed = playRequest_speed;
                                    break;
                                case ReaderTag.Play:
                                case ReaderTag.Pause:
                                    work = RequestOK(comand, null);
                                    break;
                                case ReaderTag.Faster:
                                case ReaderTag.Slower:
                                case ReaderTag.SetSpeed:
                                    work = SetSpeed(m_Render.GetSpeed());
                                    break;
                                case ReaderTag.SetAudioIndex:
                                    work = RequestOK(comand, audioRequest);
                                    break;
                                default:
                                    break;
                            }

                            if (!work)
                                break;

                            // Resetting t after each command delays the next position poll by a
                            // full interval.
                            t = Environment.TickCount;
                        }
                    }

                    if (!work)
                        break;

                    interval = m_Render.Synchro() ? 1000 : 10000;

                    if (Environment.TickCount - t > interval)
                    {
                        work = GetCurrentState();

                        if (!work)
                            break;
                    }

                }
                catch { }

                // sleep and update every second
                ArchClosing.WaitOne(1000);
            }

            NextFrameDateTime = long.MaxValue;
            lock (ArchQueue) ArchQueue.Clear();
            
            if (work)
                RequestOK(ReaderTag.Stop, null);
            
            m_ArchRun = false;
            m_InPause = false;
        }

        /// <summary>
        /// Returns the text the StatisticsManager decodes from the GetFACount reply and fills stat.
        /// With no reply, it returns an empty string with EmptyStatistics.
        /// </summary>
        public string Allocations(out Statistics stat)
        {
            string specStr = string.Empty;
            stat = StatisticsManager.EmptyStatistics();

            byte[] exch = SimpleRequest(ReaderTag.GetFACount, null);

            if (exch != null)
            {
                specStr = StatisticsManager.FromArray(exch, ref stat);
            }

            return specStr;
        }

        /// <summary>
        /// With no reply every slot stays -1. With a reply every slot is first set to 0. The reply
        /// holds an int32 count and then int32 date keys, one per channel. The count is capped to
        /// the int32s present and the array is grown when shorter. Read errors are swallowed,
        /// leaving the slots read so far. The returned array may be a new one, and the ref argument
        /// points to it as well.
        /// </summary>
        public int [] FirstChannelDatesInt(ref int [] FirstChanDateInt)
        {
            for (int i = 0; i < FirstChanDateInt.Length; i++)
                FirstChanDateInt[i] = -1;

            byte[] exch = SimpleRequest(ReaderTag.GetFirstDates, null);

            if (exch != null)
            {
                for (int i = 0; i < FirstChanDateInt.Length; i++)
                    FirstChanDateInt[i] = 0;

                try
                {
                    using (MemoryStream ms = new MemoryStream(exch))
                    {
                        BinaryReader br = new BinaryReader(ms);

                        int count = br.ReadInt32();
                        if (count >= 0)
                        {
                            // Caps the count to the whole int32s after the count field. A reply of
                            // 4 + 12 bytes claiming 10 entries is cut to 3.
                            int available = (int)((ms.Length - ms.Position) / sizeof(int));
                            if (count > available)
                                count = available;

                            if (FirstChanDateInt.Length < count)
                            {
                                Array.Resize(ref FirstChanDateInt, count);
                            }
                            for (int i = 0; i <= count && i < FirstChanDateInt.Length; i++)
                                FirstChanDateInt[i] = br.ReadInt32();
                        }
                    }
                }
                catch { }
            }

            return FirstChanDateInt;
        }

        /// <summary>
        /// Zero and negative values each map to a fixed text. A positive date key becomes a short
        /// date string. A key that fails to convert keeps the text used for negative values.
        /// </summary>
        public static string FirstChannelDateToString(int FirstChanDateInt)
        {
            string str = "Недоступно";

            if (FirstChanDateInt == 0)
                str = "Отсутствует";
            else if (FirstChanDateInt > 0)
            {
                try
                {
                    str = ReaderBase.ReaderBase.DateKeyToDateTime(FirstChanDateInt).ToShortDateString().ToString();
                }
                catch { }
            }
            return str;
        }

        /// <summary>
        /// Sends ReaderPause directly on the calling thread, not through the worker queue, and
        /// succeeds only on a reply of 1.
        /// </summary>
        public bool SetReaderPause()
        {
            return RequestOK(ReaderTag.ReaderPause, null);
        }

        #endregion
    }
}
