// Stand-in for the NetVideo SDK's media: the packets a live or archive subscription receives (a
// picture of one codec, key frame or not, with its server timestamp) and the live subscription.
using System;
using System.Threading;
using System.Threading.Tasks;
using NetVideo.Messaging;

namespace NetVideo
{
    public abstract class MediaPacket
    {
        protected MediaPacket(DateTime timestamp)
        {
            Timestamp = timestamp;
        }

        public DateTime Timestamp { get; }
    }

    /// <summary>Codec numbers as the server sends them.</summary>
    public enum ImageCodecType : byte
    {
    }

    public class NetVideoImage : MediaPacket
    {
        internal NetVideoImage(DateTime timestamp, ImageCodecType codec, bool isInvertedColors, bool isKeyFrame, byte[] data)
            : base(timestamp)
        {
            ImageCodecType = codec;
            IsInvertedColors = isInvertedColors;
            IsKeyFrame = isKeyFrame;
            Data = new ArraySegment<byte>(data);
        }

        public ImageCodecType ImageCodecType { get; }

        public bool IsInvertedColors { get; }

        public bool IsKeyFrame { get; }

        public ArraySegment<byte> Data { get; }
    }

    /// <summary>
    /// The live video of one channel: NewMedia gets its frames between ConnectAsync and Close; it
    /// can be connected again after Close.
    /// </summary>
    public class RealtimeVideoSubscription : NotifyObject, IMediaSink
    {
        private readonly NetVideoServer _server;
        private readonly int _channelId;
        private readonly int _id;
        private bool _lowLatencyMode;
        private bool _isConnected;

        internal RealtimeVideoSubscription(NetVideoServer server, int channelId)
        {
            _server = server;
            _channelId = channelId;
            _id = server.NextId();
        }

        public bool UseSubstream { get; set; }

        public bool LowLatencyMode
        {
            get => _lowLatencyMode;
            set => Set(ref _lowLatencyMode, value);
        }

        public bool IsConnected
        {
            get => _isConnected;
            private set => Set(ref _isConnected, value);
        }

        public event EventHandler<MediaPacket> NewMedia;

        public async Task ConnectAsync(CancellationToken token)
        {
            _server.AddSink(_id, this);
            await _server.CallAsync(token, "live", _id, _channelId, UseSubstream).ConfigureAwait(false);
            IsConnected = true;
        }

        public void Close()
        {
            _server.RemoveSink(_id);
            try
            {
                if (_server.IsConnected)
                    _server.Call("live-close", _id);
            }
            catch (ServerDisconnectedException)
            {
                // nothing left to close
            }
            IsConnected = false;
        }

        void IMediaSink.OnMedia(MediaPacket packet, int generation) => NewMedia?.Invoke(this, packet);

        void IMediaSink.OnDisconnected() => IsConnected = false;
    }
}

namespace NetVideo.Messaging
{
    /// <summary>A request made while the connection to the server is gone.</summary>
    public class ServerDisconnectedException : Exception
    {
        internal ServerDisconnectedException() : base("The server is disconnected")
        {
        }
    }
}
