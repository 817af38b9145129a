using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using NetVideo;
using NetVideo.Server;
using Universal.BaseTypes.Enums;
using Universal.Common;

namespace Domination.Module.Tests
{
    /// <summary>
    /// The decoder adapter and logger that UniversalClient hands a driver module; they keep what
    /// they get. (UniversalClient's context itself cannot be doubled under Mono: a class that
    /// implements IClientContext does not load without WPF, for MesageBoxShow's signature.)
    /// </summary>
    internal class Decoder : IDecoderAdapter, ILogger
    {
        public BlockingCollection<string> Calls { get; } = new BlockingCollection<string>();
        public BlockingCollection<Frame> Frames { get; } = new BlockingCollection<Frame>();

        public bool OpenDecoderStream(int streamInx, CodecType codec, bool isInvertedColors)
        {
            Calls.Add($"open {streamInx} {codec} {isInvertedColors}");
            return true;
        }

        public int Writeframe(int streamInx, byte[] frame, int offset, int frameLength, bool isKey)
        {
            Frames.Add(new Frame(BitConverter.ToInt64(frame, offset + 4), isKey));
            return frameLength;
        }

        public void CloseDecoderStream(int streamInx) => Calls.Add($"close {streamInx}");

        public void WriteEntry(string msg) => Calls.Add(msg);

        public void WriteEntry(string msg, LoggerLevel level) => Calls.Add(msg);

        public void StopDecoder(int streamInx) => throw new NotSupportedException();

        public bool RunDecoder(ref int decoderInx, bool getVideo, bool getAudio, bool archiveView, string OSDLine0, bool OSDLine1Enable) => throw new NotSupportedException();

        /// <summary>The next frame written that matches, within five seconds.</summary>
        public Frame Next(Func<Frame, bool> match)
        {
            var end = DateTime.UtcNow.AddSeconds(5);
            while (Frames.TryTake(out var frame, Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds)))
                if (match(frame))
                    return frame;
            throw new TimeoutException("No such frame");
        }
    }

    /// <summary>A frame as the server stand-in numbers it: its recording time and whether it is a key frame.</summary>
    internal class Frame
    {
        public Frame(long number, bool isKey)
        {
            Time = new DateTime(number * TimeSpan.FromMilliseconds(40).Ticks);
            IsKey = isKey;
        }

        public DateTime Time { get; }
        public bool IsKey { get; }
    }

    /// <summary>A Domination server stand-in with three channels, and the SDK connection the module makes to it.</summary>
    internal static class Servers
    {
        public static StandInServer Start()
        {
            var settings = new ServerSettings { Login = "operator", Password = "secret" };
            settings.Channels.Add(new ChannelSettings { Name = "Gate", Substream = true });
            settings.Channels.Add(new ChannelSettings { Name = "Yard", PtzProtocol = 5 });
            settings.Channels.Add(new ChannelSettings { Name = "Store", Enabled = false });
            return new StandInServer(settings);
        }

        public static NetVideoServer Connect(StandInServer server)
        {
            var sdk = new NetVideoServer("127.0.0.1", (ushort)server.Port);
            sdk.SetCredentials("operator", "secret");
            sdk.ConnectAsync(CancellationToken.None).Wait();
            return sdk;
        }
    }
}
