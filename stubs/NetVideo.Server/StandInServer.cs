// Stand-in for the Domination video server that the NetVideo SDK stand-in (stubs/NetVideo) talks
// to: it listens on 127.0.0.1, checks the login, serves the channels of its settings with live
// frames and a recorded archive (generated frames with timestamps), sends detector and analytics
// events when told to raise them, runs user events, and holds one PTZ session per channel. It
// records each request it handles in Log.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace NetVideo.Server
{
    public sealed class StandInServer : IDisposable
    {
        private readonly ServerSettings _settings;
        private readonly TcpListener _listener;
        private readonly List<Client> _clients = new List<Client>();
        private readonly List<string> _log = new List<string>();
        private readonly ConcurrentDictionary<int, int> _ptzSessions = new ConcurrentDictionary<int, int>();
        private int _nextSession;

        public StandInServer(ServerSettings settings, int port = 0)
        {
            _settings = settings;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(Accept) { IsBackground = true, Name = "NetVideo server" }.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>The server's wall clock: its UTC clock in its zone.</summary>
        public DateTime LocalTime => DateTime.UtcNow + _settings.ClockDrift + _settings.TimeOffset;

        public IList<string> Log
        {
            get { lock (_log) return _log.ToList(); }
        }

        public void SetChannelState(int channel, bool enabled, bool signalLost)
        {
            _settings.Channels[channel].Enabled = enabled;
            _settings.Channels[channel].SignalLost = signalLost;
            Broadcast(c => true, "channel", channel, enabled, signalLost);
        }

        public void RaiseMotion(int channel)
        {
            Broadcast(c => c.Detectors.Contains(channel), "detector", channel);
        }

        public void RaiseAnalytics(int channel, int eventType, string description)
        {
            Broadcast(c => c.Detectors.Contains(channel), "analytics", channel, LocalTime, eventType, description);
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_clients)
                _clients.ForEach(c => c.Wire.Dispose());
        }

        private void Broadcast(Func<Client, bool> to, params object[] message)
        {
            lock (_clients)
                foreach (var client in _clients.Where(to))
                {
                    try
                    {
                        client.Wire.Send(message);
                    }
                    catch (Exception)
                    {
                        // the client is going
                    }
                }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var tcp = _listener.AcceptTcpClient();
                    new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // stopped
            }
        }

        private void Serve(TcpClient tcp)
        {
            var client = new Client { Wire = new Wire(tcp) };
            try
            {
                var login = client.Wire.Receive();
                if ((string)login[1] != _settings.Login || (string)login[2] != _settings.Password)
                {
                    client.Wire.Send("denied", "Wrong login or password");
                    return;
                }
                var welcome = new List<object> { "ok", DateTime.UtcNow + _settings.ClockDrift, _settings.TimeOffset, _settings.Channels.Count };
                foreach (var c in _settings.Channels)
                    welcome.AddRange(new object[] { c.Name, c.Enabled, c.SignalLost, c.Substream, c.Archive, c.Realtime, c.PtzProtocol });
                lock (_clients)
                {
                    client.Wire.Send(welcome.ToArray());
                    _clients.Add(client);
                }
                while (true)
                {
                    var request = client.Wire.Receive();
                    object[] reply;
                    try
                    {
                        reply = new object[] { "reply", request[1], "ok" }.Concat(Handle(client, request)).ToArray();
                    }
                    catch (InvalidOperationException e)
                    {
                        reply = new object[] { "reply", request[1], "error", e.Message };
                    }
                    client.Wire.Send(reply);
                }
            }
            catch (Exception)
            {
                // the client is gone
            }
            finally
            {
                lock (_clients)
                    _clients.Remove(client);
                foreach (var stream in client.Streams.Values)
                    stream.Dispose();
                foreach (var session in client.PtzSessions)
                    _ptzSessions.TryRemove(session, out _);
                client.Wire.Dispose();
            }
        }

        private object[] Handle(Client client, object[] request)
        {
            var args = request.Skip(2).ToArray();
            var entry = new List<object> { request[0] }.Concat(args).ToList();
            var result = new object[0];
            switch ((string)request[0])
            {
                case "detectors":
                    lock (_clients)
                    {
                        if ((int)args[1] == 1)
                            client.Detectors.Add((int)args[0]);
                        else
                            client.Detectors.Remove((int)args[0]);
                    }
                    break;
                case "events":
                    return new object[] { _settings.UserEvents.Count }.Concat(_settings.UserEvents.SelectMany(e => new object[] { e.Id, e.MacroId })).ToArray();
                case "macros":
                    return new object[] { _settings.Macros.Count }.Concat(_settings.Macros.SelectMany(m => new object[] { m.Id, m.Name })).ToArray();
                case "raise":
                    if (_settings.UserEvents.All(e => e.Id != (int)args[0]))
                        throw new InvalidOperationException("No user event " + args[0]);
                    break;
                case "live":
                    var channel = Channel((int)args[1]);
                    if (!channel.Realtime)
                        throw new InvalidOperationException("No live video on channel " + args[1]);
                    Open(client, (int)args[0], new LiveStream(this, client.Wire, (int)args[0], (int)args[1], (bool)args[2]));
                    break;
                case "archive":
                    Open(client, (int)args[0], new Playback(this, client.Wire, (int)args[0]));
                    break;
                case "play":
                    result = new object[] { ((Playback)client.Streams[(int)args[0]]).Play((byte[])args[1], (DateTime)args[2], (bool)args[3], (int)args[4], (bool)args[5]) };
                    entry[2] = string.Join(",", ((byte[])args[1]).Select((b, i) => b == 1 ? i : -1).Where(i => i >= 0));
                    break;
                case "archive-pause":
                case "archive-continue":
                    ((Playback)client.Streams[(int)args[0]]).Pause((string)request[0] == "archive-pause");
                    break;
                case "live-close":
                case "archive-close":
                    if (client.Streams.TryRemove((int)args[0], out var closed))
                        closed.Dispose();
                    break;
                case "ptz-open":
                    if (Channel((int)args[0]).PtzProtocol == 0)
                        throw new InvalidOperationException("No PTZ on channel " + args[0]);
                    if (_ptzSessions.Values.Contains((int)args[0]))
                        throw new InvalidOperationException("The PTZ of channel " + args[0] + " is held by another session");
                    var session = Interlocked.Increment(ref _nextSession);
                    _ptzSessions[session] = (int)args[0];
                    client.PtzSessions.Add(session);
                    result = new object[] { session };
                    break;
                case "ptz":
                    if (!_ptzSessions.TryGetValue((int)args[0], out var ptzChannel))
                        throw new InvalidOperationException("The PTZ session is closed");
                    if ((string)args[1] == "speed" && args.Skip(2).Any(s => (int)s < 1 || (int)s > 100))
                        throw new InvalidOperationException("PTZ speed out of 1..100");
                    entry[1] = ptzChannel;
                    break;
                case "ptz-close":
                    if (_ptzSessions.TryRemove((int)args[0], out var released))
                        entry[1] = released;
                    client.PtzSessions.Remove((int)args[0]);
                    break;
            }
            Write(entry);
            return result;
        }

        private ChannelSettings Channel(int channel)
        {
            if (channel < 0 || channel >= _settings.Channels.Count)
                throw new InvalidOperationException("No channel " + channel);
            return _settings.Channels[channel];
        }

        private static void Open(Client client, int id, IDisposable stream)
        {
            if (client.Streams.TryRemove(id, out var old))
                old.Dispose();
            client.Streams[id] = stream;
        }

        private void Write(IEnumerable<object> entry)
        {
            lock (_log)
                _log.Add(string.Join(" ", entry));
        }

        /// <summary>A frame's bytes: its channel and number.</summary>
        private static byte[] Frame(int channel, long number) => BitConverter.GetBytes(channel).Concat(BitConverter.GetBytes(number)).ToArray();

        private sealed class Client
        {
            public Wire Wire;
            public readonly HashSet<int> Detectors = new HashSet<int>();
            public readonly ConcurrentDictionary<int, IDisposable> Streams = new ConcurrentDictionary<int, IDisposable>();
            public readonly List<int> PtzSessions = new List<int>();
        }

        /// <summary>Live frames of one channel at the server's pace while it is enabled and has signal.</summary>
        private sealed class LiveStream : IDisposable
        {
            private readonly ManualResetEvent _closed = new ManualResetEvent(false);

            public LiveStream(StandInServer server, Wire wire, int id, int channel, bool substream)
            {
                new Thread(() =>
                {
                    var settings = server._settings;
                    var c = settings.Channels[channel];
                    try
                    {
                        for (long number = 0; !_closed.WaitOne(settings.FrameInterval); )
                        {
                            if (!c.Enabled || c.SignalLost)
                                continue;
                            var frame = Frame(channel, number).Concat(new[] { substream ? (byte)1 : (byte)0 }).ToArray();
                            wire.Send("media", id, server.LocalTime, c.Codec, c.InvertedColors, number++ % settings.KeyFrameEvery == 0, frame, 0);
                        }
                    }
                    catch (Exception)
                    {
                        // the client is gone
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() => _closed.Set();
        }

        /// <summary>
        /// Recorded frames from a position, one frame interval apart, forward or back, as fast as the
        /// client takes them: all frames of the channel named by the speed, key frames of the rest.
        /// </summary>
        private sealed class Playback : IDisposable
        {
            private readonly long _interval;
            private byte[] _channels;
            private long _number;
            private bool _back;
            private int _fullChannel;
            private bool _onlyKeyFrames;
            private bool _paused;
            private bool _closed;
            private int _generation;

            public Playback(StandInServer server, Wire wire, int id)
            {
                _interval = server._settings.FrameInterval.Ticks;
                new Thread(() => Run(server, wire, id)) { IsBackground = true }.Start();
            }

            /// <summary>Returns the number the frames of this request carry.</summary>
            public int Play(byte[] channels, DateTime position, bool back, int fullChannel, bool onlyKeyFrames)
            {
                lock (this)
                {
                    _channels = channels;
                    _number = position.Ticks / _interval + (!back && position.Ticks % _interval != 0 ? 1 : 0);
                    _back = back;
                    _fullChannel = fullChannel;
                    _onlyKeyFrames = onlyKeyFrames;
                    Monitor.PulseAll(this);
                    return ++_generation;
                }
            }

            public void Pause(bool paused)
            {
                lock (this)
                {
                    _paused = paused;
                    Monitor.PulseAll(this);
                }
            }

            public void Dispose()
            {
                lock (this)
                {
                    _closed = true;
                    Monitor.PulseAll(this);
                }
            }

            private void Run(StandInServer server, Wire wire, int id)
            {
                var settings = server._settings;
                try
                {
                    while (true)
                    {
                        long number;
                        byte[] channels;
                        bool full;
                        int generation;
                        lock (this)
                        {
                            while (!_closed && (_paused || _channels == null))
                                Monitor.Wait(this);
                            if (_closed)
                                return;
                            number = _back ? _number-- : _number++;
                            channels = _channels;
                            full = !_onlyKeyFrames;
                            generation = _generation;
                        }
                        var key = number % settings.KeyFrameEvery == 0;
                        var sent = false;
                        for (var c = 0; c < channels.Length && c < settings.Channels.Count; c++)
                        {
                            var channel = settings.Channels[c];
                            if (channels[c] != 1 || !channel.Archive || !(key || full && c == _fullChannel))
                                continue;
                            wire.Send("media", id, new DateTime(number * _interval), channel.Codec, channel.InvertedColors, key, Frame(c, number), generation);
                            sent = true;
                        }
                        if (sent)
                            Thread.Sleep(1);
                    }
                }
                catch (Exception)
                {
                    // the client is gone
                }
            }
        }
    }
}
