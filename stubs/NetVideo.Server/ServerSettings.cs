// Stand-in for the Domination video server's own settings: who may log in, its clock, its
// channels and what each can do, its user events and the macros they run.
using System;
using System.Collections.Generic;

namespace NetVideo.Server
{
    public class ServerSettings
    {
        public string Login { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        /// <summary>The server's time zone.</summary>
        public TimeSpan TimeOffset { get; set; }
        /// <summary>How far the server's clock is off true UTC.</summary>
        public TimeSpan ClockDrift { get; set; }
        /// <summary>Live frames come at this pace; recorded frames lie this far apart.</summary>
        public TimeSpan FrameInterval { get; set; } = TimeSpan.FromMilliseconds(40);
        public int KeyFrameEvery { get; set; } = 25;
        public List<ChannelSettings> Channels { get; } = new List<ChannelSettings>();
        public List<UserEventSettings> UserEvents { get; } = new List<UserEventSettings>();
        public List<MacroSettings> Macros { get; } = new List<MacroSettings>();
    }

    public class ChannelSettings
    {
        public string Name { get; set; } = string.Empty;
        public bool Enabled { get; set; } = true;
        public bool SignalLost { get; set; }
        public bool Substream { get; set; }
        public bool Archive { get; set; } = true;
        public bool Realtime { get; set; } = true;
        /// <summary>0: no PTZ.</summary>
        public int PtzProtocol { get; set; }
        /// <summary>The codec number the frames carry (4: H.264).</summary>
        public int Codec { get; set; } = 4;
        public bool InvertedColors { get; set; }
    }

    public class UserEventSettings
    {
        public int Id { get; set; }
        public int MacroId { get; set; }
    }

    public class MacroSettings
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
    }
}
