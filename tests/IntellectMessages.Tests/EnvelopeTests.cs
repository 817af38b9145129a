/*
 * Checks the IntellectMessages envelope. MessageHelper wraps an input command in a MessageCore,
 * turns it into XML text and parses it back, and the parameters come out with their types. A
 * notification envelope is turned by GetOutputMessage into the matching output command class.
 * CommandsHelper is also tested on unknown command names, on names that have no output command,
 * and on parameters of the wrong type.
 */
using System;
using IntellectMessages;
using IntellectMessages.Messages;
using IntellectMessages.Messages.Commands;
using Xunit;

namespace IntellectMessages.Tests
{
    public class EnvelopeTests
    {
        [Fact]
        public void CommandTravelsInEnvelopeWithTypedParameters()
        {
            var command = new ConnectCommand
            {
                RegistratorIP = "127.0.0.1", Login = "admin", Password = "пароль",
                Port = 4500, RtspPort = null, Driver = CommandsHelper.Drivers.Intellect
            };
            var guid = Guid.NewGuid();
            // ToString gives the XML text. Parsing that text again tests the full round trip
            // instead of looking at the same object twice.
            string xml = MessageHelper.GetMessageCore(new InputMessage(7, guid, command)).ToString();

            var core = MessageHelper.GetMessageCore(xml);

            Assert.Equal("Connect", core.CommandName);
            Assert.Equal(7u, core.ID);
            Assert.Equal(guid, core.GUID);
            // An input message answers no request, so RequestID comes back as uint.MaxValue.
            Assert.Equal(uint.MaxValue, core.RequestID);
            Assert.Equal("пароль", core.CommandParams["Password"]);
            // Port stays an int, and the null RtspPort stays null. The Driver enum travels as its
            // int value, and GetParamValue turns it back into the enum.
            Assert.Equal(4500, core.CommandParams["Port"]);
            Assert.Null(core.CommandParams["RtspPort"]);
            Assert.Equal((int)CommandsHelper.Drivers.Intellect, core.CommandParams["Driver"]);
            Assert.Equal(CommandsHelper.Drivers.Intellect, CommandsHelper.GetParamValue<CommandsHelper.Drivers>(core.CommandParams["Driver"]));
        }

        [Fact]
        public void NotificationIsReadBackIntoItsOutputCommand()
        {
            var time = new DateTime(2026, 12, 14, 10, 30, 15, DateTimeKind.Local);
            var sent = new MessageCore
            {
                ID = 3, GUID = Guid.NewGuid(), RequestID = 9, RequestGUID = Guid.NewGuid(),
                CommandName = CommandsHelper.Commands.RegistratorInfo.ToString(),
                CommandParams = new CommandParamsDictionary<string, object>
                {
                    ["CameraCount"] = 16, ["State"] = (int)CommandsHelper.ConnectionState.Connected,
                    ["RegistratorIP"] = "127.0.0.1", ["ServerTime"] = time, ["Driver"] = 4,
                    ["TimeStamp"] = null, ["CameraInfoList"] = "", ["MsgId"] = 5L,
                    ["TypeAnswer"] = 1, ["Connected"] = true
                }
            };

            // The envelope goes through its XML text first. GetOutputMessage then picks the
            // command class from CommandName.
            var message = MessageHelper.GetOutputMessage(MessageHelper.GetMessageCore(sent.ToString()));
            var info = Assert.IsType<RegistratorInfoCommand>(message.Command);

            Assert.Equal(9u, message.RequestID);
            Assert.Equal(sent.RequestGUID, message.RequestGUID);
            Assert.Equal(16, info.CameraCount);
            Assert.Equal(CommandsHelper.ConnectionState.Connected, info.State);
            Assert.Equal(time, info.ServerTime);
            // Driver was sent as the plain int 4 and reads back as Drivers.Intellect.
            Assert.Equal(CommandsHelper.Drivers.Intellect, info.Driver);
            Assert.Null(info.TimeStamp);
            Assert.Equal("", info.CameraInfoList);
            Assert.Equal(5L, info.MsgId);
            Assert.True(info.Connected);
        }

        [Fact]
        public void UnknownOrUnhandledCommandNamesThrow()
        {
            var none = new CommandParamsDictionary<string, object>();
            // An unknown name gives ArgumentException. Connect is a known name but has no output
            // command, so it gives NotImplementedException.
            Assert.Throws<ArgumentException>(() => CommandsHelper.GetOutputCommand("NoSuchCommand", none));
            Assert.Throws<NotImplementedException>(() => CommandsHelper.GetOutputCommand("Connect", none));
        }

        [Fact]
        public void ParamValueFallsBackToDefaultOnWrongType()
        {
            var values = new CommandParamsDictionary<string, object> { ["Port"] = "4500" };
            // The string "4500" is not an int. GetParamValue falls back to 0 and TryGetParamValue
            // returns false, just as it does for a missing key. Asked for a string,
            // TryGetParamValue succeeds.
            Assert.Equal(0, CommandsHelper.GetParamValue<int>(values["Port"]));
            Assert.False(CommandsHelper.TryGetParamValue<int>(values, "Port", out _));
            Assert.False(CommandsHelper.TryGetParamValue<int>(values, "Missing", out _));
            Assert.True(CommandsHelper.TryGetParamValue<string>(values, "Port", out var port) && port == "4500");
        }
    }
}
