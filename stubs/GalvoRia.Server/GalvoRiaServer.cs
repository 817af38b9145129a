// Stand-in for the GalvoRia video server, which is not here: a plain server on 127.0.0.1 that
// answers what the client libraries 015, 017, 020, 022 and 026 send, on their fixed ports
// (4500 realtime and users, 4600 archive reader, 4700 PTZ, 4800 writer), and keeps what a client
// sets (users, channel and writer settings, markers, PTZ presets). It records no video: the
// archive holds the spans and events that its host adds, one 32-byte frame a second of a span.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GalvoRia.Archive.BaseTypes.Enums;
using GalvoRia.Archive.BaseTypes.Structs;
using GalvoRia.Archive.ReaderBase;
using GalvoRia.Archive.WriterBase.Enums;
using GalvoRia.Archive.ReaderBase.Structs;
using GalvoRia.BaseClient;
using GalvoRia.Realtime.BaseTypes.Enums;
using GalvoRia.Realtime.BaseTypes.Structs;
using GalvoRia.Users.BaseTypes;

namespace GalvoRia.Server
{
    public partial class GalvoRiaServer : IDisposable
    {
        /// <summary>
        /// Protocol version the stand-in speaks on every port: reader replies in the long time
        /// format with four mask words, realtime with online and detector states, and writer
        /// settings through the realtime port (hybrid, 20 and up).
        /// </summary>
        public const byte Version = 21;
        public static readonly int[] Ports = { 4500, 4600, 4700, 4800 };

        /// <summary>
        /// One camera input: its settings as the realtime requests read and write them, its writer
        /// settings, whether its video signal is present, whether an external event is on (the
        /// writer's SetExternalEventRecord), and its PTZ presets.
        /// </summary>
        public class Channel
        {
            public ChannelParameters Params;
            public WriterParameters Writer;
            public bool Signal = true;
            public bool ExternalEvent;
            public HashSet<byte> Presets = new HashSet<byte>();
        }

        public class Recording
        {
            public int Channel;
            public DateTime Start;
            public DateTime End;
        }

        public string Name;
        public readonly List<Channel> Channels = new List<Channel>();
        public readonly VNDataStore Users = new VNDataStore();
        public readonly List<Recording> Recordings = new List<Recording>();
        public readonly List<ArchiveEvent> Events = new List<ArchiveEvent>();
        public readonly List<ArchiveMarker> Markers = new List<ArchiveMarker>();
        public string[] PtzProtocols = { "Pelco-D", "Pelco-P" };
        public string[] PtzPorts = { "COM1", "COM2" };
        public PictureFormat[] PictureFormats = { new PictureFormat("1920X1080"), new PictureFormat("1280X720"), new PictureFormat("4CIF"), new PictureFormat("CIF") };

        private readonly object m_lock = new object();
        private readonly List<TcpListener> m_listeners = new List<TcpListener>();
        private readonly List<Connection> m_connections = new List<Connection>();
        private readonly ManualResetEvent m_stop = new ManualResetEvent(false);
        private long m_nextMarker = 1;
        private ushort m_nextUser = 1;

        public GalvoRiaServer(string name, int channelCount)
        {
            Name = name;
            for (int i = 0; i < channelCount; i++)
            {
                Channel ch = new Channel();
                ch.Params = new ChannelParameters
                {
                    Brightness = 128, Contrast = 128, Hue = 128, Saturation = 128,
                    Bitrate = 2048, FrameRate = 25, IQuant = 10, KeyFrameInterval = 50, PictureFormat = PictureFormats[0],
                    SubBitrate = 512, SubFrameRate = 12, SubIQuant = 12, SubKeyFrameInterval = 25, SubPictureFormat = PictureFormats[3],
                    EmergencyBitrate = 4096, EmergencyFrameRate = 25, EmergencyKeyFrameInterval = 25, EmergencyPictureFormat = PictureFormats[0],
                    ViewName = true, ViewTime = true, CameraName = "Камера " + (i + 1), PTZPortName = PtzPorts[0], PTZProtocol = "", PTZAddress = 0
                };
                ch.Writer = new WriterParameters { MainStreamInterval = 60, PreEventInterval = 10, PostEventInterval = 10, State = WorkState.On };
                Channels.Add(ch);
            }
        }

        /// <summary>
        /// Listens on 127.0.0.1 on all four ports; a port that is taken stops the start with an
        /// error that names it.
        /// </summary>
        public void Start()
        {
            foreach (int port in Ports)
            {
                TcpListener listener = new TcpListener(IPAddress.Loopback, port);
                try
                {
                    listener.Start();
                }
                catch (SocketException e)
                {
                    Dispose();
                    throw new InvalidOperationException("GalvoRia stand-in: port " + port + " on 127.0.0.1 is taken (" + e.Message + ")", e);
                }
                m_listeners.Add(listener);
                Run(() => Accept(listener, port));
            }
            Run(PushTime);
        }

        /// <summary>
        /// Tells the kept realtime and reader connections that the server goes away, then closes
        /// every connection and port.
        /// </summary>
        public void Dispose()
        {
            m_stop.Set();
            foreach (TcpListener listener in m_listeners)
                listener.Stop();
            m_listeners.Clear();
            Connection[] all;
            lock (m_connections)
                all = m_connections.ToArray();
            foreach (Connection c in all)
            {
                if (c.Watching || c.Reader)
                    c.Send((byte)Tag.ServerNotConnected, 0, 0xFF, 0xFF, null);
                c.Client.Close();
            }
        }

        private static void Run(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }

        internal class Connection
        {
            public TcpClient Client;
            public NetworkStream Stream;
            public bool Watching;
            public byte[] Cameras = new byte[0];
            public bool Reader;
            public byte ReaderChannel = 255;
            public IEnumerator<DateTime> Download;
            public byte[] SessionKey;

            public void Send(byte b0, byte b1, byte b2, byte b3, byte[] body)
            {
                byte[] pack = new byte[8 + (body == null ? 0 : body.Length)];
                pack[0] = b0; pack[1] = b1; pack[2] = b2; pack[3] = b3;
                BitConverter.GetBytes(pack.Length - 8).CopyTo(pack, 4);
                if (body != null)
                    body.CopyTo(pack, 8);
                lock (this)
                {
                    try
                    {
                        Stream.Write(pack, 0, pack.Length);
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void Accept(TcpListener listener, int port)
        {
            while (true)
            {
                Connection c = new Connection();
                try
                {
                    c.Client = listener.AcceptTcpClient();
                }
                catch
                {
                    return;
                }
                c.Stream = c.Client.GetStream();
                lock (m_connections)
                    m_connections.Add(c);
                Run(() => Serve(c, port));
            }
        }

        /// <summary>
        /// Every port frames a request as an 8-byte header (tag bytes, two index bytes, Int32
        /// size) and the payload. A reply echoes the header with the answer's tag and size; a
        /// request that gets no answer returns null here.
        /// </summary>
        private void Serve(Connection c, int port)
        {
            try
            {
                while (true)
                {
                    byte[] head = ClientService.ReadData(c.Stream, 8);
                    if (head == null)
                        break;
                    int size = BitConverter.ToInt32(head, 4);
                    byte[] body = size > 0 ? ClientService.ReadData(c.Stream, size) : null;
                    if (size > 0 && body == null)
                        break;
                    byte tag = head[0];
                    byte[] answer;
                    lock (m_lock)
                    {
                        switch (port)
                        {
                            case 4500: answer = Realtime(c, head, body, ref tag); break;
                            case 4600: answer = Archive(c, head, body, ref tag); break;
                            case 4700: answer = Ptz(c, head, body, ref tag); break;
                            default: answer = Writer(c, (WriterTag)head[0], head[2], body, ref tag); break;
                        }
                    }
                    if (tag == CloseTag)
                        break;
                    if (tag != NoAnswer)
                        c.Send(tag, port == 4700 ? head[1] : (byte)0, head[2], head[3], answer);
                }
            }
            catch
            {
            }
            c.Client.Close();
            lock (m_connections)
                m_connections.Remove(c);
        }

        /// <summary>
        /// Tags a handler sets when a request gets no answer, or ends the connection.
        /// </summary>
        private const byte NoAnswer = 0xEE;
        private const byte CloseTag = 0xED;
        private const byte Error = 0xFF;

        private void Push(Func<Connection, bool> to, Tag tag, byte channel, byte[] body)
        {
            Connection[] all;
            lock (m_connections)
                all = m_connections.Where(c => c.Watching && to(c)).ToArray();
            foreach (Connection c in all)
                c.Send((byte)tag, 0, channel, 0, body);
        }

        /// <summary>
        /// The server clock goes to every watching client once a second, with the channel count
        /// in the header.
        /// </summary>
        private void PushTime()
        {
            while (!m_stop.WaitOne(1000))
                Push(c => true, Tag.SendDateTime, (byte)Channels.Count, BitConverter.GetBytes(DateTime.Now.ToBinary()));
        }

        /// <summary>
        /// Cuts or restores a camera's video signal; watching clients are told at once.
        /// </summary>
        public void SetSignal(int channel, bool on)
        {
            lock (m_lock)
                Channels[channel].Signal = on;
            Push(c => true, on ? Tag.VideoSignalOn : Tag.VideoSignalOff, (byte)channel, new byte[] { 0 });
        }

        public void Record(int channel, DateTime start, DateTime end)
        {
            lock (m_lock)
                Recordings.Add(new Recording { Channel = channel, Start = start, End = end });
        }

        public void AddEvent(int channel, EventTag tag, DateTime time, string name = null, string description = null)
        {
            lock (m_lock)
                Events.Add(new ArchiveEvent { ChannelNum = (ushort)channel, State = tag, dtEvent = ReaderBase.DateTimeToLong(time), Name = name, Description = description });
        }

        private static byte[] Write(Action<BinaryWriter> write)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                write(new BinaryWriter(ms));
                return ms.ToArray();
            }
        }

        private static byte[] Strings(string[] list)
        {
            return Write(w =>
            {
                w.Write(list.Length);
                foreach (string s in list)
                    w.Write(s);
            });
        }
    }
}
