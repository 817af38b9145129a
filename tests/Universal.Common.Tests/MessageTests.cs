/*
 * Checks that the common messaging layer and the sender's IntellectMessages agree on the wire.
 * Receive parses envelope XML with an XmlSerializer for MessageCore, and Send builds an answer
 * envelope from an OutputMessage. Sender commands pass through Receive into client commands, and
 * client answers pass through Send into the sender's parser. Enum numbers and command names are
 * then compared across the two sides. LiveCommand is a minimal InputCommandBase that keeps the
 * parameters it received and records which guid DoWork ran for.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;
using Universal.Common.Messages;
using Universal.Common.Messages.Commands;
using Universal.Common.Messages.Commands.Output;
using Xunit;
using Sender = IntellectMessages.Messages;
using SenderHelper = IntellectMessages.CommandsHelper;
using SenderCommands = IntellectMessages.Messages.Commands;

namespace Universal.Common.Tests
{
    public class MessageTests
    {
        /// <summary>
        /// An input command of the client, built over the parameters it arrived with.
        /// </summary>
        class LiveCommand : InputCommandBase
        {
            public LiveCommand(CommandParamsDictionary<string, object> commandParams) : base(MessageCommands.Workspace3DView)
            {
                // The parameters are kept exactly as received, so the test reads them with the
                // client's own helpers.
                CommandParams = commandParams;
            }

            public override CommandParamsDictionary<string, object> CommandParams { get; protected set; }
            public Guid DoneFor;
            /// <summary>
            /// Storing the guid lets the test see which GUID reached DoWork.
            /// </summary>
            public override void DoWork(Guid guid, uint id) => DoneFor = guid;
        }

        /// <summary>
        /// The envelope parsed as the client parses what arrives on a pipe or queue.
        /// </summary>
        static MessageCore Receive(string text)
        {
            // The text is turned into bytes and read from a stream, the way it arrives on a pipe
            // or queue, not from a string reader.
            using (var stream = new MemoryStream(Encoding.Default.GetBytes(text)))
                return (MessageCore)XmlSerializer.FromTypes(new[] { typeof(MessageCore) })[0].Deserialize(stream);
        }

        /// <summary>
        /// The envelope as the client writes an answer to the request (id, guid).
        /// </summary>
        static string Send(OutputCommandBase command, uint id, Guid guid)
        {
            // Nine is this message's own ID. The id and guid given here come back at the sender as
            // RequestID and RequestGUID, as the answer test checks.
            var message = new OutputMessage(9, guid, id, command);
            // The envelope fields are copied one by one, with the command's enum name as
            // CommandName.
            return new MessageCore
            {
                ID = message.ID, GUID = message.GUID, RequestID = message.RequestID, RequestGUID = message.RequestGUID,
                CommandName = message.Command.Commands.ToString(), CommandParams = message.Command.CommandParams
            }.ToString();
        }

        [Fact]
        public void CommandSentAsXmlArrivesAsItsInputCommand()
        {
            var guid = Guid.NewGuid();
            var sent = new SenderCommands.ViewWindowVideoCommand
            {
                RegistratorIP = "127.0.0.1", CameraIndex = 2, CameraName = "Вход", Height = 240, Driver = SenderHelper.Drivers.Intellect,
                Codec = SenderHelper.CodecType.H264, StreamVideoType = SenderHelper.StreamType.HTTP, LiveUrl = "rtsp://127.0.0.1/live"
            };
            // The sender writes the envelope, and Receive reads it with the client's MessageCore.
            var core = Receive(Sender.MessageHelper.GetMessageCore(new Sender.InputMessage(5, guid, sent)).ToString());

            var command = new LiveCommand(core.CommandParams);
            var message = new InputMessage(core.ID, core.GUID, command);
            message.Command.DoWork(message.GUID, message.ID);

            // The sender's command name must parse in the client's MessageCommands to the value
            // Viewvideo holds.
            Assert.Equal(MessageCommands.Viewvideo, (MessageCommands)Enum.Parse(typeof(MessageCommands), core.CommandName));
            Assert.Equal(guid, command.DoneFor);
            var p = command.CommandParams;
            // Parameters arrive as plain numbers and are read as client enums. So
            // Drivers.Intellect reads as BASTION, and StreamType.HTTP as Mjpeg.
            Assert.Equal(DriverType.BASTION, p["Driver"].GetParamValue<DriverType>());
            // Codec goes through byte before the enum cast. Auto would be used only if the key
            // were missing.
            Assert.Equal(CodecType.H264, (CodecType)(byte)p.ValueOrDefault("Codec", (int)CodecType.Auto));
            Assert.Equal(StreamType.Mjpeg, CommandsHelper.GetParamValue<StreamType>(p["StreamVideoType"]));
            // Height arrives as a number and reads as the nullable double 240.
            Assert.Equal(240, p["Height"].GetParamValue<double?>());
            Assert.Equal("Вход", p["CameraName"].GetParamValue<string>());
            Assert.Equal(2, p.ValueOrDefault("CameraIndex", -1));
            // Disposing the message clears its Command.
            message.Dispose();
            Assert.Null(message.Command);
        }

        [Fact]
        public void AnswerIsReadBackBySender()
        {
            var request = Guid.NewGuid();
            var cameras = new[] { new CamInfo("Вход", 0) { Connected = true, Enabled = true } };
            // On the way to the sender, Available must read as Connected and Answer as Sync, as
            // the assertions below require.
            var reply = new RegistratorInfoCommand
            {
                CameraCount = cameras.Length, CameraInfoList = XmlHelper.SerializeObject(cameras), RegistratorIP = "127.0.0.1",
                State = ConnectionState.Available, Connected = true, TimeStamp = DateTime.Now, TypeAnswer = MsgTypeAnswer.Answer
            };

            // The sender parses the client's envelope text and builds its own output command from
            // CommandName.
            var message = Sender.MessageHelper.GetOutputMessage(Sender.MessageHelper.GetMessageCore(Send(reply, 4, request)));
            var info = Assert.IsType<SenderCommands.RegistratorInfoCommand>(message.Command);

            Assert.Equal(4u, message.RequestID);
            Assert.Equal(request, message.RequestGUID);
            Assert.Equal(SenderHelper.ConnectionState.Connected, info.State);
            Assert.Equal(SenderHelper.MsgTypeAnswer.Sync, info.TypeAnswer);
            Assert.True(info.Connected);
            Assert.Equal(1, info.CameraCount);
            // No MsgId is written, so the sender's optional MsgId stays null.
            Assert.Null(info.MsgId);
            // CameraInfoList carries an XML string and decodes back to the single camera.
            Assert.Equal("Вход", XmlHelper.DeserializeObject<CamInfo[]>(info.CameraInfoList).Single().Name);
        }

        [Fact]
        public void EveryOutputCommandIsReadableBySender()
        {
            // Each client output command is sent with default values. The sender must give it the
            // same name, and every property of the command it builds must read without throwing.
            var outputs = new OutputCommandBase[]
            {
                new ResponseCommand(), new RegistratorInfoCommand(), new RegistratorStateCommand(), new ServerDateTimeCommand(),
                new LiveWindowCloseInfoCommand(), new ArchiveWindowCloseInfoCommand(), new QueryRestartVideoCommand(),
                new QueryRestartArchiveVideoCommand(), new GetArchiveIntervalsCommand(), new PlayArchiveCommand(),
                new CameraConnectionInfoCommand(), new MoutionDetectCommand(), new AnalyticDetectorCommand()
            };
            foreach (var command in outputs)
            {
                var read = Sender.MessageHelper.GetOutputMessage(Sender.MessageHelper.GetMessageCore(Send(command, 1, Guid.NewGuid()))).Command;
                Assert.Equal(command.Commands.ToString(), read.Commands.ToString());
                // Each getter is invoked only so that any exception it throws fails the test.
                foreach (var property in read.GetType().GetProperties())
                    property.GetValue(read);
            }
        }

        [Fact]
        public void ClientNamesOfOneCommandShareItsWireName()
        {
            // SetSignalLostMsg is another name for Setsignallostwindow, and ExitDriver equals
            // TerminateProgram, so one number can have several client names.
            Assert.Equal(MessageCommands.Setsignallostwindow, (MessageCommands)Enum.Parse(typeof(MessageCommands), "SetSignalLostMsg"));
            Assert.Equal(MessageCommands.ExitDriver, MessageCommands.TerminateProgram);
            // The live input constant COMMAND_LIVE_RESTART must equal RestartVideo's number.
            Assert.Equal((int)MessageCommands.RestartVideo, Universal.Common.Messages.Commands.Input.Live.LiveInput2Commands.COMMAND_LIVE_RESTART);
            // Every sender command name except SetState must also exist in MessageCommands with
            // the same number.
            foreach (var name in Enum.GetNames(typeof(SenderHelper.Commands)).Where(n => n != nameof(SenderHelper.Commands.SetState)))
                Assert.Equal((int)Enum.Parse(typeof(SenderHelper.Commands), name), (int)Enum.Parse(typeof(MessageCommands), name));
        }

        [Fact]
        public void WireNumbersAgreeWithSender()
        {
            // The two sides give different names to the same numbers: Intellect is BASTION, HTTP
            // is Mjpeg, and Async is NoAnswer. Only the numbers travel.
            Assert.Equal((int)SenderHelper.Drivers.Intellect, (int)DriverType.BASTION);
            Assert.Equal(DriverType.BASTION, DriverType.IntellectPultControl);
            Assert.Equal((int)SenderHelper.Drivers.Domination, (int)DriverType.Domination);
            Assert.Equal((int)SenderHelper.Drivers.GalvoRia, (int)DriverType.GalvoRia);
            Assert.Equal((int)SenderHelper.PtzCommand.LeftUp, (int)PtzCommand.TurnLeftUp);
            Assert.Equal((int)SenderHelper.PtzCommand.ZoomNear, (int)PtzCommand.NarrowAngle);
            Assert.Equal((int)SenderHelper.PtzCommand.Stop, (int)PtzCommand.Stop);
            Assert.Equal((int)SenderHelper.ConnectionState.ConnectionErrorLogin, (int)ConnectionState.LoginError);
            Assert.Equal((int)SenderHelper.ConnectionState.Disconnected, (int)ConnectionState.NotConnected);
            Assert.Equal((int)SenderHelper.CodecType.H265, (int)CodecType.H265);
            Assert.Equal((int)SenderHelper.StreamType.HTTP, (int)StreamType.Mjpeg);
            Assert.Equal((int)SenderHelper.MsgTypeAnswer.Async, (int)MsgTypeAnswer.NoAnswer);
        }

        [Fact]
        public void MissingOrMistypedParametersFallBack()
        {
            // A string "2" where an int is expected is not converted. Neither is null for an enum.
            // ValueOrDefault returns the given -1, the enum's default OneWay, and false for the
            // missing UseStringId.
            var p = new CommandParamsDictionary<string, object> { ["CameraIndex"] = "2", ["TypeAnswer"] = null };
            Assert.Equal(-1, p.ValueOrDefault("CameraIndex", -1));
            Assert.Equal(MsgTypeAnswer.OneWay, p.ValueOrDefault<MsgTypeAnswer>("TypeAnswer"));
            Assert.False(p.ValueOrDefault("UseStringId", false));
            // GetParamValue on the same mistyped string also gives 0.
            Assert.Equal(0, p["CameraIndex"].GetParamValue<int>());
        }
    }
}
