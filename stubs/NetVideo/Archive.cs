// Stand-in for the NetVideo SDK's archive playback: a subscription that the server fills with
// recorded frames from a position, forward or back, all frames of one channel or only key frames,
// and that can be paused and continued.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace NetVideo.Archive
{
    public class NetVideoArchive
    {
        private readonly NetVideoServer _server;

        internal NetVideoArchive(NetVideoServer server)
        {
            _server = server;
        }

        public NetVideoArchiveSubscription Subscribe()
        {
            return new NetVideoArchiveSubscription(_server);
        }
    }

    public class NetVideoArchiveSubscription : IMediaSink
    {
        private readonly NetVideoServer _server;
        private readonly int _id;
        private int _generation;

        internal NetVideoArchiveSubscription(NetVideoServer server)
        {
            _server = server;
            _id = server.NextId();
        }

        public event EventHandler<MediaPacket> NewMedia;

        public async Task ConnectAsync(CancellationToken token)
        {
            _server.AddSink(_id, this);
            await _server.CallAsync(token, "archive", _id).ConfigureAwait(false);
        }

        public PlaybackSettings CreatePlaybackSettings()
        {
            return new PlaybackSettings(_server.Channels.Count);
        }

        /// <summary>
        /// Playback starts again at the settings' position; a pause stays. Frames of the earlier
        /// settings that are still on their way are dropped.
        /// </summary>
        public async Task ApplyPlaybackSettingsAsync(PlaybackSettings settings, CancellationToken token)
        {
            var speed = settings.Speed ?? PlaybackSettings.StreamSpeed.AllChannelsOnlyKeyFrames;
            var reply = await _server.CallAsync(token, "play", _id, settings.Channels.Select(c => c.IsPlayRecord ? (byte)1 : (byte)0).ToArray(),
                settings.Position, settings.Direction == ArchivePlayDirection.FrameBack, speed.Channel, speed.OnlyKeyFrames).ConfigureAwait(false);
            _generation = (int)reply[0];
        }

        public void Pause() => _server.Call("archive-pause", _id);

        public void Continue() => _server.Call("archive-continue", _id);

        public void Close()
        {
            _server.RemoveSink(_id);
            if (_server.IsConnected)
                _server.Call("archive-close", _id);
        }

        void IMediaSink.OnMedia(MediaPacket packet, int generation)
        {
            if (generation >= _generation)
                NewMedia?.Invoke(this, packet);
        }

        void IMediaSink.OnDisconnected()
        {
        }
    }

    public class PlaybackSettings
    {
        internal PlaybackSettings(int channelCount)
        {
            Channels = Enumerable.Range(0, channelCount).Select(_ => new ChannelPlayback()).ToList();
        }

        public IList<ChannelPlayback> Channels { get; }

        public DateTime Position { get; set; }

        public ArchivePlayDirection Direction { get; set; }

        public StreamSpeed Speed { get; set; }

        /// <summary>Which frames the server sends: all of one channel's, or key frames only.</summary>
        public class StreamSpeed
        {
            private StreamSpeed(int channel, bool onlyKeyFrames)
            {
                Channel = channel;
                OnlyKeyFrames = onlyKeyFrames;
            }

            internal int Channel { get; }

            internal bool OnlyKeyFrames { get; }

            public static StreamSpeed AllFramesForChannel(int channel) => new StreamSpeed(channel, false);

            public static StreamSpeed AllChannelsOnlyKeyFrames { get; } = new StreamSpeed(-1, true);
        }
    }

    public class ChannelPlayback
    {
        public bool IsPlayRecord { get; set; }
    }

    public enum ArchivePlayDirection
    {
        FrameForward,
        FrameBack
    }
}
