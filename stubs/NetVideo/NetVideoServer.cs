// Stand-in for the NetVideo SDK (the Domination video server's client library): the connection to
// a server, with the members the Domination module (002) calls. It talks to the server stand-in
// (stubs/NetVideo.Server) over TCP: a login, the server's channels and clock, requests that wait
// for their reply, and the events and media the server pushes, raised in order on one thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using NetVideo.Archive;
using NetVideo.Messaging;

namespace NetVideo
{
    public class NetVideoServer
    {
        private readonly string _host;
        private readonly ushort _port;
        private string _login = string.Empty;
        private string _password = string.Empty;
        private Wire _wire;
        private BlockingCollection<Action> _events;
        private TimeSpan _clockDifference;
        private int _nextId;
        private readonly ConcurrentDictionary<int, TaskCompletionSource<object[]>> _calls = new ConcurrentDictionary<int, TaskCompletionSource<object[]>>();
        private readonly ConcurrentDictionary<int, IMediaSink> _sinks = new ConcurrentDictionary<int, IMediaSink>();

        public NetVideoServer(string host, ushort port)
        {
            _host = host;
            _port = port;
            Automation = new NetVideoAutomation(this);
            Archive = new NetVideoArchive(this);
        }

        public IList<NetVideoChannel> Channels { get; private set; } = new List<NetVideoChannel>();

        public bool IsConnected => _wire != null;

        /// <summary>The server's clock (UTC); TimeOffset is its zone.</summary>
        public DateTime Time => DateTime.UtcNow + _clockDifference;

        public TimeSpan TimeOffset { get; private set; }

        public NetVideoAutomation Automation { get; }

        public NetVideoArchive Archive { get; }

        public void SetCredentials(string login, string password)
        {
            _login = login ?? string.Empty;
            _password = password ?? string.Empty;
        }

        /// <summary>
        /// SocketException when nothing listens at the address, UnauthorizedAccessException when the
        /// server refuses the login, TaskCanceledException when the token fires first.
        /// </summary>
        public async Task ConnectAsync(CancellationToken token)
        {
            var tcp = new TcpClient();
            try
            {
                using (token.Register(tcp.Close))
                {
                    await tcp.ConnectAsync(_host, _port).ConfigureAwait(false);
                    var wire = new Wire(tcp);
                    var reply = await Task.Run(() =>
                    {
                        wire.Send("login", _login, _password);
                        return wire.Receive();
                    }).ConfigureAwait(false);
                    if ((string)reply[0] != "ok")
                        throw new UnauthorizedAccessException((string)reply[1]);

                    _clockDifference = (DateTime)reply[1] - DateTime.UtcNow;
                    TimeOffset = (TimeSpan)reply[2];
                    Channels = Enumerable.Range(0, (int)reply[3]).Select(i => new NetVideoChannel(this, i, reply.Skip(4 + i * 7).Take(7).ToArray())).ToList();
                    var events = new BlockingCollection<Action>();
                    new Thread(() => RaiseEvents(events)) { IsBackground = true, Name = "NetVideo events" }.Start();
                    _events = events;
                    _wire = wire;
                    new Thread(() => Read(wire, events)) { IsBackground = true, Name = "NetVideo reader" }.Start();
                }
            }
            catch (Exception) when (token.IsCancellationRequested)
            {
                tcp.Close();
                throw new TaskCanceledException();
            }
            catch (Exception)
            {
                tcp.Close();
                throw;
            }
        }

        public void Close()
        {
            var wire = _wire;
            _wire = null;
            wire?.Dispose();
        }

        private static void RaiseEvents(BlockingCollection<Action> events)
        {
            foreach (var raise in events.GetConsumingEnumerable())
            {
                try
                {
                    raise();
                }
                catch (Exception)
                {
                    // a subscriber's fault does not stop the other events
                }
            }
        }

        private void Read(Wire wire, BlockingCollection<Action> events)
        {
            try
            {
                while (true)
                {
                    var message = wire.Receive();
                    switch ((string)message[0])
                    {
                        case "reply":
                            if (_calls.TryRemove((int)message[1], out var call))
                                call.TrySetResult(message);
                            break;
                        case "channel":
                            var channel = Channels[(int)message[1]];
                            events.Add(() => channel.Update((bool)message[2], (bool)message[3]));
                            break;
                        case "detector":
                            events.Add(Channels[(int)message[1]].OnDetectorSignal);
                            break;
                        case "analytics":
                            var packet = new VideoAnalyticsPacket((DateTime)message[2], (int)message[3], (string)message[4]);
                            events.Add(() => Channels[(int)message[1]].OnVideoAnalytics(packet));
                            break;
                        case "media":
                            var image = new NetVideoImage((DateTime)message[2], (ImageCodecType)(int)message[3], (bool)message[4], (bool)message[5], (byte[])message[6]);
                            if (_sinks.TryGetValue((int)message[1], out var sink))
                                events.Add(() => sink.OnMedia(image, (int)message[7]));
                            break;
                    }
                }
            }
            catch (Exception)
            {
                // the connection is gone
            }
            finally
            {
                if (_wire == wire)
                    _wire = null;
                foreach (var id in _calls.Keys)
                    if (_calls.TryRemove(id, out var call))
                        call.TrySetException(new ServerDisconnectedException());
                foreach (var sink in _sinks.Values)
                    events.Add(sink.OnDisconnected);
                events.CompleteAdding();
            }
        }

        internal int NextId() => Interlocked.Increment(ref _nextId);

        internal void AddSink(int id, IMediaSink sink) => _sinks[id] = sink;

        internal void RemoveSink(int id) => _sinks.TryRemove(id, out _);

        internal object[] Call(string command, params object[] args)
        {
            return CallAsync(CancellationToken.None, command, args).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Sends a request and waits for its reply: the reply's values, InvalidOperationException
        /// when the server refuses, ServerDisconnectedException when there is no connection.
        /// </summary>
        internal async Task<object[]> CallAsync(CancellationToken token, string command, params object[] args)
        {
            var wire = _wire ?? throw new ServerDisconnectedException();
            var id = NextId();
            var reply = new TaskCompletionSource<object[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            _calls[id] = reply;
            try
            {
                wire.Send(new object[] { command, id }.Concat(args).ToArray());
            }
            catch (IOException)
            {
                _calls.TryRemove(id, out _);
                throw new ServerDisconnectedException();
            }
            using (token.Register(() => reply.TrySetCanceled()))
            {
                var message = await reply.Task.ConfigureAwait(false);
                if ((string)message[2] != "ok")
                    throw new InvalidOperationException((string)message[3]);
                return message.Skip(3).ToArray();
            }
        }
    }

    internal interface IMediaSink
    {
        /// <summary>generation: the number of the playback request that the packet answers.</summary>
        void OnMedia(MediaPacket packet, int generation);
        void OnDisconnected();
    }
}
