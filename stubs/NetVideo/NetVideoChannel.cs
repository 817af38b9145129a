// Stand-in for the NetVideo SDK's channel: one camera of the server, as the server's settings
// describe it, with its detector and analytics events, live subscription and PTZ session.
using System;
using NetVideo.IPCamsDesc;
using NetVideo.ptz;

namespace NetVideo
{
    public class NetVideoChannel : NotifyObject
    {
        private readonly NetVideoServer _server;
        private bool _isEnabled;
        private bool _isSignalLost;
        private DetectorSubscriptionMode _detectorNotifications;

        /// <summary>fields: name, enabled, signal lost, substream, archive, realtime, PTZ protocol</summary>
        internal NetVideoChannel(NetVideoServer server, int id, object[] fields)
        {
            _server = server;
            ChannelID = id;
            Name = (string)fields[0];
            _isEnabled = (bool)fields[1];
            _isSignalLost = (bool)fields[2];
            HasSubstream = (bool)fields[3];
            CanReadArchive = (bool)fields[4];
            CanRealtimeVideo = (bool)fields[5];
            Ptz = new PtzDescription((PTZProtocol.Values)(int)fields[6]);
        }

        public int ChannelID { get; }

        public string Name { get; }

        public bool IsEnabled
        {
            get => _isEnabled;
            private set => Set(ref _isEnabled, value);
        }

        public bool IsSignalLost
        {
            get => _isSignalLost;
            private set => Set(ref _isSignalLost, value);
        }

        public bool HasSubstream { get; }

        public bool CanReadArchive { get; }

        public bool CanRealtimeVideo { get; }

        public PtzDescription Ptz { get; }

        /// <summary>The server sends detector and analytics events only while this is Enable.</summary>
        public DetectorSubscriptionMode DetectorNotifications
        {
            get => _detectorNotifications;
            set
            {
                _server.Call("detectors", ChannelID, (int)value);
                _detectorNotifications = value;
            }
        }

        public event EventHandler DetectorSignal;

        public event EventHandler<VideoAnalyticsPacket> VideoAnalytics;

        public RealtimeVideoSubscription Subscribe()
        {
            return new RealtimeVideoSubscription(_server, ChannelID);
        }

        /// <summary>InvalidOperationException when the channel has no PTZ or another session holds it.</summary>
        public IPTZSession AcquirePTZSession()
        {
            return new PTZSession(_server, (int)_server.Call("ptz-open", ChannelID)[0]);
        }

        internal void Update(bool isEnabled, bool isSignalLost)
        {
            IsEnabled = isEnabled;
            IsSignalLost = isSignalLost;
        }

        internal void OnDetectorSignal() => DetectorSignal?.Invoke(this, EventArgs.Empty);

        internal void OnVideoAnalytics(VideoAnalyticsPacket packet) => VideoAnalytics?.Invoke(this, packet);
    }

    public enum DetectorSubscriptionMode
    {
        Enable = 1
    }

    public static class PTZProtocol
    {
        /// <summary>DOM_NONE: no PTZ; the server names other protocols by number.</summary>
        public enum Values
        {
            DOM_NONE = 0
        }
    }

    /// <summary>An analytics event of a channel: its time, kind and text.</summary>
    public class VideoAnalyticsPacket
    {
        internal VideoAnalyticsPacket(DateTime timestamp, int eventType, string description)
        {
            Timestamp = timestamp;
            EventType = eventType;
            Description = description;
        }

        public DateTime Timestamp { get; }

        public int EventType { get; }

        public string Description { get; }
    }
}

namespace NetVideo.IPCamsDesc
{
    /// <summary>The channel's PTZ: the protocol its camera speaks.</summary>
    public class PtzDescription
    {
        internal PtzDescription(NetVideo.PTZProtocol.Values protocol)
        {
            IPPtz = protocol;
        }

        public NetVideo.PTZProtocol.Values IPPtz { get; }
    }
}
