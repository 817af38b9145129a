using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Domination.Module.Logics;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Xunit;

namespace Domination.Module.Tests
{
    public class DominationTests
    {
        /// <summary>
        /// The archive position the playback tests seek to; frame times derive from frame number ×
        /// 40 ms, so they can be compared with it.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2020, 3, 1, 10, 0, 0);

        [Fact]
        public void RegistrationGivesTheClientBothDriversOnceWithTheArchiveButtonsTheyPlay()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<Registration>();
            var container = builder.Build();

            // UniversalClient's DriversProvider keys the entities by driver: one each
            var drivers = container.Resolve<IEnumerable<IDriverEntity>>().ToDictionary(e => e.Driver);
            // ToDictionary above throws on a duplicate driver, so reaching this line already
            // proves one entity per driver; the sorted keys must then be exactly these two.
            Assert.Equal(new[] { DriverType.Domination, DriverType.GalvoRiaB }, drivers.Keys.OrderBy(d => d).ToArray());
            // Resolving again must give the same instance, not a new one.
            Assert.Same(drivers[DriverType.Domination], container.Resolve<IEnumerable<IDriverEntity>>().First(e => e.Driver == DriverType.Domination));
            Assert.All(drivers.Values, e => Assert.IsAssignableFrom<IDriverEntityServerType>(e));
            Assert.All(drivers.Values, e => Assert.Equal(TransportType.Msmq, e.Transport));
            // The two drivers must get different transport names for the same argument.
            Assert.NotEqual(drivers[DriverType.Domination].GetTransportName(false), drivers[DriverType.GalvoRiaB].GetTransportName(false));
            // the archive tab enables play, play back and the speed buttons for what the agent does
            Assert.Equal(new[] { ArchiveSupported.Play, ArchiveSupported.PlayBack, ArchiveSupported.PlayFrw },
                drivers[DriverType.Domination].GetArchiveViewSupported().OrderBy(a => a).ToArray());
            Assert.True(drivers[DriverType.Domination].ArchivePauseSupported());
        }

        [Fact]
        public async Task ArchivePlaysFromThePositionForwardBackFasterAndPauses()
        {
            using (var server = Servers.Start())
            {
                var decoder = new Decoder();
                var archive = new DominationArchiveStream(Servers.Connect(server), decoder);
                archive.StreamStart(0, 7);
                Assert.True(decoder.Calls.TryTake(out var open, 5000));
                // Format "open stream codec inverted": stream 7, channel 0 with the default codec
                // 4 (H.264) and colours not inverted; the five-second wait allows the open to
                // happen after StreamStart returns.
                Assert.Equal("open 7 H264 False", open);

                await archive.SetPositionAsync(Start);
                // Next discards frames until one matches, failing after five seconds.
                decoder.Next(f => f.Time >= Start && f.Time < Start.AddHours(1));
                Assert.InRange(archive.Position, Start, Start.AddSeconds(3));

                await archive.SetBackwardAsync(true, Start);
                // Playing back, the first matching frame lies before Start and the one after it
                // earlier still.
                var back = decoder.Next(f => f.Time < Start).Time;
                Assert.True(decoder.Next(f => true).Time < back);
                Assert.True(archive.Backward);

                // from speed 4 on, key frames only, paced eight times faster: five recorded seconds
                // pass within the five-second wait only then
                await archive.SetSpeedAsync(8, Start);
                decoder.Next(f => f.Time < Start.AddSeconds(-5));
                Assert.All(Enumerable.Range(0, 3).Select(_ => decoder.Next(f => true)), f => Assert.True(f.IsKey));
                // The play request ends with back = True, channel -1 and key frames only = True,
                // the values of AllChannelsOnlyKeyFrames.
                Assert.Contains(server.Log, e => e.StartsWith("play ") && e.EndsWith(" True -1 True"));

                archive.Pause();
                Thread.Sleep(300);
                var paused = archive.Position;
                Thread.Sleep(300);
                // Two readings 300 ms apart must match while paused.
                Assert.Equal(paused, archive.Position);
                archive.Play();
                // After Play, still backward, a frame earlier than the paused position must
                // arrive.
                decoder.Next(f => f.Time < paused);
                // a restart on another stream closes the decoder of the one it ends
                archive.StreamStart(0, 8);
                // No timeout here: the close of stream 7 must already be queued when StreamStart
                // returns.
                Assert.True(decoder.Calls.TryTake(out var closed));
                Assert.True(decoder.Calls.TryTake(out var reopened, 5000));
                Assert.Equal(new[] { "close 7", "open 8 H264 False" }, new[] { closed, reopened });
                archive.Dispose();
                Assert.Contains("close 8", decoder.Calls);
            }
        }

        [Fact]
        public void ArchiveQueuePausesTheServerWhenFullAndContinuesItWhenDrained()
        {
            using (var server = Servers.Start())
            {
                var decoder = new Decoder();
                var archive = new DominationArchiveStream(Servers.Connect(server), decoder);
                archive.StreamStart(1, 3);
                decoder.Next(f => true);
                // the server sends far faster than frames are decoded at speed 1
                var end = DateTime.UtcNow.AddSeconds(5);
                // SkipWhile drops entries before the first pause, so only a continue after a pause
                // ends the wait.
                while (!server.Log.SkipWhile(e => !e.StartsWith("archive-pause")).Any(e => e.StartsWith("archive-continue")) && DateTime.UtcNow < end)
                    Thread.Sleep(50);
                Assert.Contains(server.Log, e => e.StartsWith("archive-continue"));
                archive.Dispose();
            }
        }

        [Fact]
        public void PtzMovesGoesToPresetsAndClosesWithTheSpeedBounded()
        {
            using (var server = Servers.Start())
            {
                var ptz = new PtzSessionAdapter(new Decoder());
                var yard = Servers.Connect(server).Channels[1];

                Assert.True(ptz.TryOpenSession(yard));
                ptz.ExecutePtzCommand(PtzCommand.TurnLeft, 150);
                ptz.ExecutePtzCommand(PtzCommand.TurnLeft, 150);
                ptz.ExecutePtzCommand(PtzCommand.NarrowAngle, 0);
                ptz.GoToPosition(4);
                ptz.CloseSession();

                // Expected log: speed 150 goes out as 100 and 0 as 1; the second TurnLeft at the
                // same speed sends no speed request.
                Assert.Equal(new[] { "ptz-open 1", "ptz 1 speed 100 100", "ptz 1 left", "ptz 1 left", "ptz 1 speed 1 1", "ptz 1 zoom-in", "ptz 1 preset 4", "ptz-close 1" },
                    server.Log.Where(e => e.StartsWith("ptz")));
            }
        }

        [Fact]
        public void PtzIsRefusedWithoutASessionAndOnAChannelWithoutPtz()
        {
            using (var server = Servers.Start())
            {
                var log = new Decoder();
                var ptz = new PtzSessionAdapter(log);
                var sdk = Servers.Connect(server);

                Assert.Throws<InvalidOperationException>(() => ptz.ExecutePtzCommand(PtzCommand.TurnUp, 10));
                // Channel 0 (Gate) has PTZ protocol 0, so opening is refused and the refusal
                // logged.
                Assert.False(ptz.TryOpenSession(sdk.Channels[0]));
                Assert.StartsWith("No PTZ on channel 0", log.Calls.Take());

                // a session held by another viewer
                Assert.True(new PtzSessionAdapter(log).TryOpenSession(sdk.Channels[1]));
                // The first adapter still holds channel 1's session, so this one is refused.
                Assert.False(ptz.TryOpenSession(sdk.Channels[1]));
            }
        }

        [Fact]
        public void PtzSessionFailingOnAMoveIsDroppedAndReopenedWithItsSpeed()
        {
            using (var server = Servers.Start())
            {
                var ptz = new PtzSessionAdapter(new Decoder());
                var sdk = Servers.Connect(server);
                Assert.True(ptz.TryOpenSession(sdk.Channels[1]));
                ptz.ExecutePtzCommand(PtzCommand.TurnRight, 20);

                sdk.Close();
                // With the SDK closed the move fails; after that the session is gone, so the next
                // command throws as with no session at all.
                Assert.ThrowsAny<Exception>(() => ptz.ExecutePtzCommand(PtzCommand.Stop, 20));
                Assert.Throws<InvalidOperationException>(() => ptz.ExecutePtzCommand(PtzCommand.Stop, 20));

                sdk.ConnectAsync(CancellationToken.None).Wait();
                // Opening is retried for up to five seconds after the reconnect.
                Assert.True(SpinWait.SpinUntil(() => ptz.TryOpenSession(sdk.Channels[1]), 5000));
                ptz.ExecutePtzCommand(PtzCommand.Stop, 20);
                // Skip(2) passes the first session's speed and right entries; the reopened session
                // sends its speed of 20 again before stop.
                Assert.Equal(new[] { "ptz 1 speed 20 20", "ptz 1 stop" }, server.Log.Where(e => e.StartsWith("ptz 1 ")).Skip(2));
            }
        }
    }
}
