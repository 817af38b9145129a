/*
 * Tests the GUI host's PTZ view model and its pipe transport. The PTZ tests drive a PtzViewModel
 * against a FakeDriver and compare the driver's Ptz list with expected strings. Commands reach the
 * driver asynchronously, so each step polls FakeDriver.Until before going on. The transport tests
 * get a connected pair of named pipe ends from PipePair, write a message through one
 * PipeConnection and read it with another. A malformed header and a closed peer must each end the
 * read with IOException.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using IntellectGuiHost.Ptz;
using IntellectGuiHost.Transport;
using IntellectModels;
using IntellectModels.ConfigModels;
using Xunit;

namespace IntellectGuiHost.Tests
{
    public class PtzAndTransportTests
    {
        [Fact]
        public async Task PtzMovesAndPresetsGoToTheShownCamera()
        {
            var driver = new FakeDriver();
            var vm = new PtzViewModel(new GuiCamInfo("Камера 1", 0) { Sdn = 42, IsPtz = true }, driver) { Speed = 55, Preset = 7 };

            vm.RunPtzCommand(PtzCommand.PelcocMoveUp);
            await FakeDriver.Until(() => driver.Ptz.Count == 1);
            vm.PresetCallCommand.Execute(null);
            await FakeDriver.Until(() => driver.Ptz.Count == 2);
            // The new model has no IsPtz, so IsPtzEnabled turns off, as the final assertion
            // checks. The stop sent after the switch is still forwarded and carries the new
            // camera's Sdn 43.
            vm.UpdateModel(new GuiCamInfo("Камера 2", 1) { Sdn = 43 });
            vm.RunPtzCommand(PtzCommand.PelcocStopMove);
            await FakeDriver.Until(() => driver.Ptz.Count == 3);

            // Each move entry reads command, speed, Sdn, so a move at speed 55 on Sdn 42 gives
            // "PelcocMoveUp 55 42". A preset call reads "preset", preset number, Sdn.
            Assert.Equal(new[] { $"{PtzCommand.PelcocMoveUp} 55 42", "preset 7 42", $"{PtzCommand.PelcocStopMove} 55 43" }, driver.Ptz);
            Assert.False(vm.IsPtzEnabled);
        }

        [Fact]
        public async Task AStopRightAfterAMoveReachesTheDriverAfterIt()
        {
            // The stop is issued without waiting for the move. Even with MoveTime set on the fake
            // driver, the move must still be recorded first.
            var driver = new FakeDriver { MoveTime = 300 };
            var vm = new PtzViewModel(new GuiCamInfo("Камера 1", 0) { Sdn = 42, IsPtz = true }, driver) { Speed = 55 };

            vm.RunPtzCommand(PtzCommand.PelcocMoveLeft);
            vm.RunPtzCommand(PtzCommand.PelcocStopMove);
            await FakeDriver.Until(() => driver.Ptz.Count == 2);

            Assert.Equal(new[] { $"{PtzCommand.PelcocMoveLeft} 55 42", $"{PtzCommand.PelcocStopMove} 55 42" }, driver.Ptz);
        }

        private static async Task<Tuple<NamedPipeServerStream, NamedPipeClientStream>> PipePair()
        {
            // A new GUID per call gives every test its own pipe name, so concurrent tests never
            // share a pipe.
            var name = "IntellectGuiHost.Tests." + Guid.NewGuid().ToString("N");
            var server = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            var client = new NamedPipeClientStream(".", name, PipeDirection.InOut, PipeOptions.Asynchronous);
            // The wait for a connection starts before Connect. If it were awaited first, the test
            // would never reach Connect and would hang. Connect gives up after 5000 ms.
            var accepted = server.WaitForConnectionAsync();
            client.Connect(5000);
            await accepted;
            return Tuple.Create(server, client);
        }

        [Fact]
        public async Task PackageCrossesThePipeWhole()
        {
            var pipes = await PipePair();
            using (pipes.Item1)
            using (pipes.Item2)
            {
                // A long non-ASCII payload checks that the reader returns the whole body, not just
                // the first chunk that arrives.
                var data = new string('я', 10000);
                // The 3 and 7 passed here come back on the read side as Ack and HostMsgId, and
                // PackageType.Answer as the package Type.
                new PipeConnection(pipes.Item2, CancellationToken.None)
                    .WriteMessage(new Message { Type = GuiMessageType.GetConfigInfo, Data = data, Result = false }, 3, 7, PackageType.Answer);

                var pack = await new PipeConnection(pipes.Item1, CancellationToken.None).ReadMessageAsync();

                Assert.Equal("3 7 False", $"{pack.Ack} {pack.HostMsgId} {pack.Msg.Result}");
                Assert.Equal(PackageType.Answer, pack.Type);
                Assert.Equal(GuiMessageType.GetConfigInfo, pack.Msg.Type);
                Assert.Equal(data, pack.Msg.Data);
            }
        }

        [Fact]
        public async Task BadHeaderAndClosedPeerEndTheConnection()
        {
            var pipes = await PipePair();
            using (pipes.Item1)
            {
                var connection = new PipeConnection(pipes.Item1, CancellationToken.None);
                // Eight bytes that do not form a valid header must end the read with IOException.
                pipes.Item2.Write(new byte[] { 1, 0, 0, 0, 0, 0, 0, 0 }, 0, 8);
                await Assert.ThrowsAsync<IOException>(() => connection.ReadMessageAsync());

                // Once the client end is disposed, the next read hits the end of the stream, and
                // that must also surface as IOException.
                pipes.Item2.Dispose();
                await Assert.ThrowsAsync<IOException>(() => connection.ReadMessageAsync());
            }
        }
    }
}
