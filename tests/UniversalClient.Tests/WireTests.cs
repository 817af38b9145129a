/*
 * Exercises the client end of the Intellect driver's pipe. Pipe makes a connected server and
 * driver pair. Send frames a sender request with PipeConnection.Pack and writes it, and Receive
 * reads one frame and dispatches it through MessageHelper to the client's command classes. Tests
 * check parameters after dispatch and answers written back under the request's id and guid, read
 * by the sender's parser. They also check that each sender command maps to a handler of its own,
 * and that a bad header or a cut frame ends the read with IOException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages;
using Universal.Common.Messages.Commands;
using Universal.Common.Messages.Commands.Output;
using UniversalClient.Common;
using UniversalClient.Messages.Commands.Helpers;
using UniversalClient.Messages.Commands.InputCommands;
using UniversalClient.Messages.Helpers;
using UniversalClient.Messages.Pipes;
using Xunit;
using Sender = IntellectMessages.Messages;
using SenderHelper = IntellectMessages.CommandsHelper;
using SenderCommands = IntellectMessages.Messages.Commands;

namespace UniversalClient.Tests
{
    /// <summary>
    /// The client's side of the Intellect driver's pipe: what the driver writes, read with the
    /// client's framing and dispatched to its commands, and the answers written back.
    /// </summary>
    public class WireTests
    {
        /// <summary>
        /// A connected named pipe; the server end is made as PipeListner makes it, without the
        /// PipeSecurity that Mono refuses.
        /// </summary>
        static (NamedPipeServerStream server, NamedPipeClientStream driver) Pipe()
        {
            // A new GUID per call keeps concurrent tests on separate pipes.
            var name = "UniversalClient.Tests." + Guid.NewGuid().ToString("N");
            var server = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            var driver = new NamedPipeClientStream(".", name, PipeDirection.InOut, PipeOptions.Asynchronous);
            // The accept starts before Connect so that both ends can complete on one thread.
            // accepted.Wait limits the wait to five seconds, and its result is not checked.
            var accepted = server.WaitForConnectionAsync();
            driver.Connect(5000);
            accepted.Wait(5000);
            return (server, driver);
        }

        /// <summary>
        /// A request as the driver sends it (ClientHostProxy: the sender's envelope, then the frame).
        /// </summary>
        static void Send(Stream pipe, uint id, SenderCommands.InputCommandBase command)
        {
            // The message guid is Guid.Empty. Pack frames the sender's envelope text in the layout
            // ReadMessageAsync expects.
            var frame = PipeConnection.Pack(Sender.MessageHelper.GetMessageCore(new Sender.InputMessage(id, Guid.Empty, command)).ToString());
            pipe.Write(frame, 0, frame.Length);
        }

        static async Task<InputMessage> Receive(PipeConnection connection)
        {
            // null goes in as GetInputMessage's second argument. The commands here are only
            // inspected, never run.
            return MessageHelper.GetInputMessage(MessageHelper.GetMessageCore(await connection.ReadMessageAsync()), null);
        }

        [Fact]
        public async Task RequestsOnThePipeReachTheirCommandsWithTheirParameters()
        {
            var (server, driver) = Pipe();
            using (server)
            using (driver)
            {
                const SenderHelper.Drivers intellect = SenderHelper.Drivers.Intellect;
                // All four frames are written before the reader is created, and they are read back
                // in the order sent.
                Send(driver, 7, new SenderCommands.ConnectCommand { RegistratorIP = "127.0.0.1", Login = "admin", Password = "pw", Port = 8080, Driver = intellect });
                Send(driver, 8, new SenderCommands.CheckConnectionStateCommand { RegistratorIP = "127.0.0.1", Driver = intellect });
                Send(driver, 9, new SenderCommands.GetServerDateTimeCommand { RegistratorIP = "127.0.0.1", Driver = intellect });
                Send(driver, 10, new SenderCommands.CloseAllDriverWindowsCommand { RememberWindows = true, TypeAnswer = SenderHelper.MsgTypeAnswer.Sync, Driver = intellect });
                var connection = new PipeConnection(server, CancellationToken.None);

                var message = await Receive(connection);
                var connect = Assert.IsType<ConnectCommand>(message.Command);
                Assert.Equal(7u, message.ID);
                Assert.Equal(("127.0.0.1", "admin", "pw", 8080), (connect.RegistratorIP, connect.Login, connect.Password, connect.Port));
                // Drivers.Intellect arrives as DriverType.BASTION, the client's name for the same
                // number.
                Assert.Equal(DriverType.BASTION, connect.DriverType);
                // Connect was sent without a TypeAnswer and reads as NoAnswer. The Sync sent below
                // reads as TwoWay.
                Assert.Equal(MsgTypeAnswer.NoAnswer, connect.TypeAnswer);

                var state = Assert.IsType<CheckConnectionStateCommand>((await Receive(connection)).Command);
                Assert.Equal(("127.0.0.1", DriverType.BASTION), (state.RegistratorIP, state.DriverType));

                var time = Assert.IsType<GetServerDateTimeCommand>((await Receive(connection)).Command);
                Assert.Equal(("127.0.0.1", DriverType.BASTION), (time.RegistratorIP, time.Driver));

                message = await Receive(connection);
                var close = Assert.IsType<CloseAllDriverWindowsCommand>(message.Command);
                Assert.Equal(10u, message.ID);
                Assert.True(close.RememberWindows);
                Assert.Equal(MsgTypeAnswer.TwoWay, close.TypeAnswer);
                Assert.Equal(DriverType.BASTION, close.DriverType);
            }
        }

        [Fact]
        public async Task AnswersGoBackAsTheDriverAwaitsThem()
        {
            var (server, driver) = Pipe();
            using (server)
            using (driver)
            using (var container = new Builder().BuildIocContainer())
            {
                var messager = container.Resolve<IUCmessager>();
                var connection = new PipeConnection(server, CancellationToken.None);
                var request = Guid.NewGuid();
                // As the handlers answer: CloseAllDriverWindows to a Sync request, CheckConnectionState
                // and GetServerDateTime always, each under the request's guid and id.
                var answers = new OutputCommandBase[]
                {
                    new ResponseCommand { Result = true, CommandType = MessageCommandType.Self, TypeAnswer = MsgTypeAnswer.TwoWay },
                    new RegistratorStateCommand { RegistratorIP = "127.0.0.1", Connected = true, TimeStamp = DateTime.Now, TypeAnswer = MsgTypeAnswer.OneWay },
                    new ServerDateTimeCommand { RegistratorIP = "127.0.0.1", RegistratorDateTime = new DateTime(2026, 3, 1, 10, 0, 0), DateTimeStamp = DateTime.Now }
                };
                // Each answer gets a fresh NextMsgId but the same request id 10 and request guid.
                foreach (var answer in answers)
                    connection.WriteMessage(MessageHelper.GetMessageCore(new OutputMessage(messager.NextMsgId, request, 10, answer)).ToString());

                // The driver end reads with its own PipeConnection, and the sender's parser turns
                // each frame into its output command.
                var read = new PipeConnection(driver, CancellationToken.None);
                var messages = new List<Sender.OutputMessage>();
                for (var i = 0; i < answers.Length; i++)
                    messages.Add(Sender.MessageHelper.GetOutputMessage(Sender.MessageHelper.GetMessageCore(await read.ReadMessageAsync())));

                Assert.All(messages, m => Assert.Equal((10u, request), (m.RequestID, m.RequestGUID)));
                // Three distinct IDs show that NextMsgId moved on for each answer.
                Assert.Equal(3, messages.Select(m => m.ID).Distinct().Count());
                // ClientHostProxy completes a waiting SendCommandSync only on an Answer.
                Assert.True(SenderHelper.TryGetParamValue(messages[0].Command.CommandParams, "TypeAnswer", out SenderHelper.MsgTypeAnswer type));
                Assert.Equal(SenderHelper.MsgTypeAnswer.Answer, type);
                Assert.True(Assert.IsType<SenderCommands.ResponseCommand>(messages[0].Command).Result);
                Assert.True(Assert.IsType<SenderCommands.RegistratorStateCommand>(messages[1].Command).Connected);
                Assert.Equal(new DateTime(2026, 3, 1, 10, 0, 0), Assert.IsType<SenderCommands.ServerDateTimeCommand>(messages[2].Command).RegistratorDateTime);
            }
        }

        [Fact]
        public void EverySenderCommandReachesItsOwnHandler()
        {
            // Finds every concrete sender input command by reflection and creates each one with
            // its parameterless constructor to read its Commands name.
            var senderCommands = typeof(SenderCommands.InputCommandBase).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(SenderCommands.InputCommandBase)) && !t.IsAbstract)
                .Select(t => ((SenderCommands.InputCommandBase)Activator.CreateInstance(t)).Commands.ToString()).ToList();
            // Each name goes through the client's dispatcher with empty parameters and null as the
            // last argument.
            var handlers = senderCommands.Select(name => (InputCommandBase)CommandsHelperLocal.GetInputCommand(
                name, new CommandParamsDictionary<string, object>(), null)).ToList();

            // The number of distinct handler classes is fixed at 31. Adding a sender command or
            // merging two handlers changes it.
            Assert.Equal(31, handlers.Select(h => h.GetType()).Distinct().Count());
            // Each handler's Commands number, named through the sender's enum, must give back the
            // name it was created from, in the same order.
            Assert.Equal(senderCommands, handlers.Select(h => Enum.GetName(typeof(SenderHelper.Commands), (int)h.Commands)));
            // SetState has no client handler, so the dispatcher rejects it with ArgumentException.
            Assert.Throws<ArgumentException>(() => CommandsHelperLocal.GetInputCommand("SetState", new CommandParamsDictionary<string, object>(), null));
        }

        [Fact]
        public async Task FramesThatAreNoMessageEndTheConnection()
        {
            var (server, driver) = Pipe();
            using (server)
            using (driver)
            {
                // A valid frame whose first byte is overwritten with 1 gives a header the reader
                // rejects.
                var garbage = PipeConnection.Pack("<MessageCore/>");
                garbage[0] = 1;
                driver.Write(garbage, 0, garbage.Length);
                await Assert.ThrowsAsync<IOException>(() => new PipeConnection(server, CancellationToken.None).ReadMessageAsync());
            }

            (server, driver) = Pipe();
            using (server)
            {
                var cut = PipeConnection.Pack("<MessageCore/>");
                // Writing all but the last three bytes and then closing the driver end leaves a
                // cut frame, which must also raise IOException.
                driver.Write(cut, 0, cut.Length - 3);
                driver.Dispose();
                await Assert.ThrowsAsync<IOException>(() => new PipeConnection(server, CancellationToken.None).ReadMessageAsync());
            }
        }
    }
}
