using System;
using Universal.BaseTypes.Enums;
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
    /// under Mono; 002's PTZ session is tested in Domination.Module.Tests.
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
        public void RecorderRequestsCarryWhatTheRecorderIsAskedFor()
        {
            var move = Read<ExecutePtzCommand>(new SenderCommands.ExecutePtzCommand { RegistratorIP = "127.0.0.1", CameraIndex = 1, PtzControl = SenderHelper.PtzCommand.LeftUp, Speed = 150, Driver = Domination });
            var preset = Read<GoToPresetPTZControlCommand>(new SenderCommands.GoToPresetPtzControlCommand { RegistratorIP = "127.0.0.1", CameraIndex = 1, PresetNum = 4, Driver = Domination });
            var close = Read<ClosePtzSessionCommand>(new SenderCommands.ClosePtzSessionCommand { RegistratorIP = "127.0.0.1", CameraIndex = 1, Driver = Domination });
            Assert.Equal(("127.0.0.1", DriverType.Domination, false), (move.RegistratorIP, move.DriverType, move.UseStringId));
            Assert.Equal((1, 1, 1), (move.CameraIndex, preset.CameraIndex, close.CameraIndex));
            Assert.Equal((PtzCommand.TurnLeftUp, 150, 4), (move.PtzControl, move.Speed, preset.PresetNum.Value));

            var action = Read<ExecuteUserActionCommand>(new SenderCommands.ExecuteUserActionCommand { RegistratorIP = "127.0.0.1", Index = 12, Driver = Domination });
            Assert.Equal(("127.0.0.1", DriverType.Domination, 12), (action.RegistratorIP, action.DriverType, action.Index));

            var info = Read<GetRegistratorInfoCommand>(new SenderCommands.GetRegistratorInfoCommand { RegistratorIP = "127.0.0.1", Login = "operator", Password = "secret", Port = 8000, Driver = Domination });
            Assert.Equal(("127.0.0.1", "operator", "secret", 8000, DriverType.Domination), (info.RegistratorIP, info.Login, info.Password, info.Port, info.DriverType));
        }
    }
}
