using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Domination.Module.Logics;
using NetVideo;
using NetVideo.Server;
using Universal.BaseTypes.Enums;
using UniversalClient.Implements;
using UniversalClient.Messages.Commands.InputCommands;
using UniversalClient.Messages.Helpers;
using Xunit;
using Sender = IntellectMessages.Messages;
using SenderHelper = IntellectMessages.CommandsHelper;
using SenderCommands = IntellectMessages.Messages.Commands;

namespace UniversalClient.Tests
{
    /// <summary>
    /// A recorder driver's PTZ, user action and recorder info requests, read by the client as they
    /// come. Their commands hand them to the driver module's camera or server (Domination's
    /// DominationCamera, DominationServer), which take the client's context and so do not load
    /// under Mono; the PTZ moves go on here from the module's PTZ session, as the camera drives it.
    /// </summary>
    public class RecorderControlTests
    {
        const SenderHelper.Drivers Domination = SenderHelper.Drivers.Domination;

        /// <summary>A request as the driver writes it, read by the client's envelope.</summary>
        static T Read<T>(SenderCommands.InputCommandBase command)
        {
            var xml = Sender.MessageHelper.GetMessageCore(new Sender.InputMessage(1, Guid.Empty, command)).ToString();
            return Assert.IsType<T>(MessageHelper.GetInputMessage(MessageHelper.GetMessageCore(xml), null).Command);
        }

        [Fact]
        public async Task PtzRequestsTurnTheCameraToItsPresetAndEndItsSession()
        {
            var move = Read<ExecutePtzCommand>(new SenderCommands.ExecutePtzCommand { RegistratorIP = "127.0.0.1", CameraIndex = 1, PtzControl = SenderHelper.PtzCommand.LeftUp, Speed = 150, Driver = Domination });
            var preset = Read<GoToPresetPTZControlCommand>(new SenderCommands.GoToPresetPtzControlCommand { RegistratorIP = "127.0.0.1", CameraIndex = 1, PresetNum = 4, Driver = Domination });
            var close = Read<ClosePtzSessionCommand>(new SenderCommands.ClosePtzSessionCommand { RegistratorIP = "127.0.0.1", CameraIndex = 1, Driver = Domination });
            Assert.Equal(("127.0.0.1", DriverType.Domination, false), (move.RegistratorIP, move.DriverType, move.UseStringId));
            Assert.Equal((1, 1, 1), (move.CameraIndex, preset.CameraIndex, close.CameraIndex));

            var settings = new ServerSettings();
            settings.Channels.Add(new ChannelSettings { Name = "Gate" });
            settings.Channels.Add(new ChannelSettings { Name = "Yard", PtzProtocol = 5 });
            using (var server = new StandInServer(settings))
            {
                var sdk = new NetVideoServer("127.0.0.1", (ushort)server.Port);
                await sdk.ConnectAsync(CancellationToken.None);
                var yard = sdk.Channels[move.CameraIndex];
                // DominationCamera: each move and preset opens the session if none is open
                var ptz = new PtzSessionAdapter(new Logger());
                Assert.True(ptz.TryOpenSession(yard));
                ptz.ExecutePtzCommand(move.PtzControl, move.Speed);
                Assert.True(ptz.TryOpenSession(yard));
                ptz.GoToPosition(preset.PresetNum.Value);
                ptz.CloseSession();
                sdk.Close();

                Assert.Equal(new[] { "ptz-open 1", "ptz 1 speed 100 100", "ptz 1 up-left", "ptz 1 preset 4", "ptz-close 1" },
                    server.Log.Where(e => e.StartsWith("ptz")));
            }
        }

        [Fact]
        public void UserActionAndRecorderInfoRequestsCarryWhatTheRecorderIsAskedFor()
        {
            var action = Read<ExecuteUserActionCommand>(new SenderCommands.ExecuteUserActionCommand { RegistratorIP = "127.0.0.1", Index = 12, Driver = Domination });
            Assert.Equal(("127.0.0.1", DriverType.Domination, 12), (action.RegistratorIP, action.DriverType, action.Index));

            var info = Read<GetRegistratorInfoCommand>(new SenderCommands.GetRegistratorInfoCommand { RegistratorIP = "127.0.0.1", Login = "operator", Password = "secret", Port = 8000, Driver = Domination });
            Assert.Equal(("127.0.0.1", "operator", "secret", 8000, DriverType.Domination), (info.RegistratorIP, info.Login, info.Password, info.Port, info.DriverType));
        }
    }
}
