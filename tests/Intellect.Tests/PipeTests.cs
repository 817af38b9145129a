using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ESProm.Bastion.IKDv2;
using Intellect.Common;
using Intellect.Gui;
using IntellectModels;
using IntellectModels.ConfigModels;
using Newtonsoft.Json;
using Universal.BaseTypes.Enums;
using Universal.Common.Messages;
using Universal.Common.Messages.Commands;
using Universal.Common.Messages.Commands.Output;
using UniversalClient.Messages.Commands.InputCommands;
using UniversalClient.Messages.Helpers;
using Xunit;
using ClientConnection = UniversalClient.Messages.Pipes.PipeConnection;
using GuiConnection = IntellectGuiHost.Transport.PipeConnection;
using Sent = IntellectMessages.Messages.Commands;
using SentHelper = IntellectMessages.CommandsHelper;

namespace Intellect.Tests
{
    /// <summary>
    /// The server end of one of the driver's pipes, listening as the programs' listeners do
    /// (without the PipeSecurity that Mono refuses); what arrives is read by a given reader.
    /// </summary>
    public abstract class PipeEnd<T> : IDisposable
    {
        private readonly string _name;
        protected NamedPipeServerStream Pipe;
        private BlockingCollection<T> _received;

        protected PipeEnd(string name)
        {
            _name = name;
            Listen();
        }

        public Task Connected { get; private set; }

        public void Listen()
        {
            var pipe = Pipe = new NamedPipeServerStream(_name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            var received = _received = new BlockingCollection<T>();
            Connected = pipe.WaitForConnectionAsync();
            Connected.ContinueWith(_ =>
            {
                try
                {
                    while (true) received.Add(Read(pipe));
                }
                catch (Exception)
                {
                    received.CompleteAdding();
                }
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        protected abstract T Read(PipeStream pipe);

        public T Next()
        {
            Assert.True(_received.TryTake(out var item, 15000), "nothing came on " + _name);
            return item;
        }

        public void Dispose() => Pipe.Dispose();
    }

    /// <summary>
    /// UniversalClient's end: frames read with its PipeConnection and made into the commands it
    /// dispatches, as its PipeHost does; answers written as its handlers give them.
    /// </summary>
    public class ClientEnd : PipeEnd<InputMessage>
    {
        public ClientEnd(string name) : base(name) { }

        protected override InputMessage Read(PipeStream pipe) => MessageHelper.GetInputMessage(
            MessageHelper.GetMessageCore(new ClientConnection(pipe, CancellationToken.None).ReadMessageAsync().Result), null);

        public void Answer(InputMessage request, OutputCommandBase answer) => new ClientConnection(Pipe, CancellationToken.None)
            .WriteMessage(MessageHelper.GetMessageCore(new OutputMessage(1, request.GUID, request.ID, answer)).ToString());
    }

    /// <summary>
    /// IntellectGuiHost's end: packages in its PipeConnection's framing; the windows' requests
    /// sent and matched to their answers as its Host and ClientProxySdk do.
    /// </summary>
    public class GuiEnd : PipeEnd<DataPackage>
    {
        private long _nextMsgId;

        public GuiEnd() : base(CommonConst.IntellectGuiPipeName) { }

        protected override DataPackage Read(PipeStream pipe) => new GuiConnection(pipe, CancellationToken.None).ReadMessageAsync().Result;

        /// <summary>
        /// The driver's next command, which must be of the given type.
        /// </summary>
        public string Command(GuiMessageType type)
        {
            var pack = Next();
            Assert.Equal((PackageType.Command, type), (pack.Type, pack.Msg.Type));
            return pack.Msg.Data;
        }

        public long Send(GuiMessageType type, object data = null, bool result = true)
        {
            var id = Interlocked.Increment(ref _nextMsgId);
            new GuiConnection(Pipe, CancellationToken.None).WriteMessage(
                new Message { Type = type, Data = data == null ? null : JsonConvert.SerializeObject(data), Result = result }, 0, id, PackageType.Command);
            return id;
        }

        /// <summary>
        /// The answer must carry the request's id and type, as ClientProxySdk requires.
        /// </summary>
        public TData Ask<TData>(GuiMessageType type, object data = null, bool result = true)
        {
            var id = Send(type, data, result);
            var pack = Next();
            Assert.Equal((PackageType.Answer, id, type), (pack.Type, pack.HostMsgId, pack.Msg.Type));
            return JsonConvert.DeserializeObject<TData>(pack.Msg.Data);
        }
    }

    /// <summary>
    /// A workstation whose driver finds both its peers: the client's end, played in this process,
    /// and the settings and PTZ windows' end.
    /// </summary>
    public class WorkstationWithPeers : IDisposable
    {
        public readonly GuiEnd Gui = new GuiEnd();
        public readonly ClientEnd Client = new ClientEnd(DriverConst.UniversalClientPipeName);
        public readonly HostRun Run;

        static WorkstationWithPeers() => HostRun.UseTestHome();

        public WorkstationWithPeers()
        {
            File.Delete(WindowsList.FilePath);
            Run = new HostRun(false);
            HostRun.PlayClient(Run.WorkstationDriver);
        }

        public void Dispose()
        {
            Run.Dispose();
            Client.Dispose();
            Gui.Dispose();
        }
    }

    public class PipeTests : IClassFixture<WorkstationWithPeers>
    {
        private readonly WorkstationWithPeers _peers;

        public PipeTests(WorkstationWithPeers peers)
        {
            _peers = peers;
            Assert.True(_peers.Client.Connected.Wait(15000));
        }

        private IntDrvClass Driver => _peers.Run.WorkstationDriver;

        private void Control(DirectiveCodes code, int sdn, string param = null) =>
            _peers.Run.World.Control(_peers.Run.Workstation, (int)code, sdn, param);

        private static bool Within(int ms, Func<bool> condition)
        {
            for (var waited = 0; waited < ms; waited += 50, Thread.Sleep(50))
                if (condition()) return true;
            return false;
        }

        [Fact]
        public void LiveAndArchiveWindowsReachTheClientAsItsCommands()
        {
            // Behind the licence check, the camera's calls go to the driver core; the list of
            // devices is the host's directive to the driver. Each asks the server for the camera's
            // state and, with no server here, opens after the wait.
            Task.WaitAll(
                Task.Run(() => Driver.ShowVideo(3, false)),
                Task.Run(() => Driver.PlayArchive(5, new DateTime(2026, 3, 1, 10, 0, 0))),
                Task.Run(() => Control(DirectiveCodes.d202_Play, 1, "<play time=\"1.03.2026 11:30:00\"><devices><device sdn=\"3\" /></devices></play>")));
            var commands = new[] { _peers.Client.Next(), _peers.Client.Next(), _peers.Client.Next() }.Select(x => x.Command).ToList();

            var live = Assert.Single(commands.OfType<ViewWindowVideoCommand>());
            Assert.Equal(("127.0.0.1", 1, "Camera 1", DriverType.BASTION), (live.RegistratorIP, live.CameraIndex, live.CameraName, live.DriverType));
            Assert.Equal(("rtsp://admin:admin@127.0.0.1:18554/1", StreamType.Rtsp), (live.LiveUrl, live.StreamVideoType));
            var archives = commands.OfType<ViewWindowArhiveVideoCommand>().OrderBy(x => x.CameraIndex).ToList();
            Assert.Equal(new[] { 1, 2 }, archives.Select(x => x.CameraIndex));
            Assert.Equal(new DateTime(2026, 3, 1, 11, 30, 0), archives[0].StartDate);
            Assert.Equal("rtsp://admin:admin@127.0.0.1:18554/archive?id=2&time_begin=2026.03.01-10:00:00", archives[1].ArchiveUrl);
            // The driver looked for the client beside itself, where it is not installed here.
            Assert.NotEmpty(_peers.Run.Lines(@"^debug: .*UniversalClient\.exe"));
        }

        [Fact]
        public void ShowAndCloseAllReachTheClientAndThePtzWindow()
        {
            ((DriverClass)_peers.Run.Workstation.DriverClass).DrvWindows(0);
            Assert.False(Assert.IsType<ShowDriverWindowsCommand>(_peers.Client.Next().Command).Visible);
            Assert.False(JsonConvert.DeserializeObject<ShowAllCommandInfo>(_peers.Gui.Command(GuiMessageType.ShowAllPTZView)).Visible);

            // Closing waits for the client's answer.
            var closing = Task.Run(() => Control(DirectiveCodes.d103_CloseAll, 1));
            var request = _peers.Client.Next();
            var close = Assert.IsType<CloseAllDriverWindowsCommand>(request.Command);
            Assert.Equal((false, MsgTypeAnswer.TwoWay), (close.RememberWindows, close.TypeAnswer));
            Assert.False(closing.Wait(500));
            _peers.Client.Answer(request, new ResponseCommand { Result = true, CommandType = MessageCommandType.Self, TypeAnswer = MsgTypeAnswer.TwoWay });
            Assert.True(closing.Wait(5000));
            _peers.Gui.Command(GuiMessageType.ClosePTZView);
            Assert.Empty(Driver.OpenWindows.GetItems("127.0.0.1"));
        }

        [Fact]
        public void SettingsWindowGetsChecksAndSavesTheConfiguration()
        {
            // The window is open (the driver's ShowConfig, which may show a WPF message box, does
            // not run under Mono).
            // Result false asks for the configuration read again from the host.
            var config = _peers.Gui.Ask<ConfigInfoModel>(GuiMessageType.GetConfigInfo, result: false);
            var driver = Assert.Single(config.DriverInfoModels);
            var recorder = driver.Nested.Single(x => !x.IsRecognizeServer);
            Assert.Equal(new[] { 3, 5 }, recorder.Nested.Select(x => x.Sdn));
            Assert.Equal(6, driver.Nested.Single(x => x.IsRecognizeServer).Sdn);

            // The window's checks; nothing listens at either server here.
            var check = _peers.Gui.Ask<RegistratorInfo>(GuiMessageType.GetRegistratorInfo,
                new RegistratorInfo { HostName = "127.0.0.1", Port = 18085, Login = "admin", Password = "admin", Sdn = 2 });
            Assert.Equal(("127.0.0.1", 2, false, RegistratorState.Critical), (check.HostName, check.Sdn, check.Connected, check.State));
            var recognition = _peers.Gui.Ask<RecognizeServerInfo>(GuiMessageType.GetRecognizeServerInfo, new RecognizeServerInfo { HostName = "127.0.0.1", Port = 18555 });
            Assert.Equal(("127.0.0.1", false), (recognition.HostName, recognition.Connected));

            recorder.Nested[0].Name = "Gate";
            driver.ScreenSettings.AutoCloseTime = 9;
            var saved = _peers.Gui.Ask<ConfigInfoModel>(GuiMessageType.SetConfigInfo, config);
            Assert.Equal("Gate", saved.DriverInfoModels[0].Nested.Single(x => !x.IsRecognizeServer).Nested[0].Name);
            Assert.Equal("Gate", _peers.Run.World.Find(3).Name);
            var settingsFile = Path.Combine(Path.GetDirectoryName(typeof(DriverConst).Assembly.Location), "IntellectSettings.json");
            Assert.Contains("\"AlertMonitorCloseTimeout\":9", File.ReadAllText(settingsFile));
            Assert.Contains("<AutoCloseTime>9</AutoCloseTime>", File.ReadAllText(DriverConst.SplSrcFilePath));
        }

        [Fact]
        public void PtzWindowShowsTheCameraAndItsMovesAndPresetsAreAnswered()
        {
            Driver.ShowPtz(3);
            var view = JsonConvert.DeserializeObject<PtzViewInfo>(_peers.Gui.Command(GuiMessageType.PtzViewInfo));
            Assert.Equal((3, 1, "Camera 1", false), (view.Camera.Sdn, view.Camera.Input, view.Camera.Name, view.Camera.IsPtz));

            var move = _peers.Gui.Ask<PtzCommandInfo>(GuiMessageType.PtzCommand, new PtzCommandInfo { Cmd = IntellectModels.PtzCommand.LeftUp, Sdn = 3, Speed = 50 });
            Assert.Equal((IntellectModels.PtzCommand.LeftUp, 3, 50), (move.Cmd, move.Sdn, move.Speed));
            var preset = _peers.Gui.Ask<PtzPresetCommandInfo>(GuiMessageType.PtzPresetCommand, new PtzPresetCommandInfo { Preset = 4, Sdn = 3 });
            Assert.Equal((4, 3), (preset.Preset, preset.Sdn));
        }

        [Fact]
        public void ClientThatDoesNotAnswerInTimeOrGoesAway()
        {
            var sender = Driver.Messenger.Sender;
            Assert.Throws<TimeoutException>(() => sender.SendCommandSync(new Sent.CloseAllDriverWindowsCommand
                { TypeAnswer = SentHelper.MsgTypeAnswer.Sync, Driver = SentHelper.Drivers.Intellect }, default, 300));
            Assert.IsType<CloseAllDriverWindowsCommand>(_peers.Client.Next().Command);

            // Commands to a client that is gone are dropped; the driver connects again once a
            // client listens.
            _peers.Client.Dispose();
            Assert.True(Within(5000, () => !sender.Connected));
            Assert.False(sender.SendCommandAsync(new Sent.ShowWindowsDriverCommand { Visible = true, Driver = SentHelper.Drivers.Intellect }));
            _peers.Client.Listen();
            Assert.True(_peers.Client.Connected.Wait(15000));
            Assert.True(Within(5000, () => sender.Connected));
        }

        [Fact]
        public void WindowsThatGoAwayMissTheCommandsUntilTheyListenAgain()
        {
            var gone = new ManualResetEventSlim();
            ((DrvGui)typeof(IntDrvClass).GetField("_gui", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Driver))
                .HostProxy.OnHostClosed += (sender, e) => gone.Set();
            _peers.Gui.Dispose();
            Assert.True(gone.Wait(5000));
            Driver.ShowPtz(3);
            _peers.Gui.Listen();
            Driver.ShowPtz(5);
            Assert.Equal(5, JsonConvert.DeserializeObject<PtzViewInfo>(_peers.Gui.Command(GuiMessageType.PtzViewInfo)).Camera.Sdn);
        }
    }
}
