using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using BastionHost;
using ESProm.Bastion.IKDv2;
using Intellect.Common;
using Intellect.Messages;
using Intellect.Transport;
using IntellectModels;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Intellect.Tests
{
    /// <summary>
    /// The host stand-in with its device tree, the driver started in it, and what it printed.
    /// </summary>
    public class HostRun : IDisposable
    {
        static HostRun() => UseTestHome();

        /// <summary>
        /// The driver's window list and common data go to a folder of the tests.
        /// </summary>
        public static void UseTestHome()
        {
            var home = Path.Combine(Path.GetTempPath(), "Intellect.Tests");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
        }

        public readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();
        public readonly Bastion World;
        public readonly Host Server, Workstation;

        /// <summary>
        /// Each line the host prints, on the thread that prints it.
        /// </summary>
        public event Action<string> Printed;

        public HostRun(bool server, XDocument tree = null)
        {
            World = new Bastion(tree ?? XDocument.Load("DeviceTree.xml"), line => { Log.Enqueue(line); Printed?.Invoke(line); });
            if (server) Server = World.Start(typeof(DriverClass).Assembly, true);
            Workstation = World.Start(typeof(DriverClass).Assembly, false);
        }

        /// <summary>
        /// The workstation's driver core, where a camera directive goes once its licence holds.
        /// </summary>
        public IntDrvClass WorkstationDriver => (IntDrvClass)typeof(DriverClient)
            .GetField("_intDrvClass", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Workstation.Client);

        public IntDrvClass ServerDriver => (IntDrvClass)typeof(DriverInstance)
            .GetField("_intDrvClass", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Server.Instance);

        /// <summary>
        /// UniversalClient does not run under Mono: this process plays it, so the driver takes
        /// this process for the client's and connects to the pipe the test listens on. The
        /// driver's own look for the client, which finds none here, may still be running and
        /// may clear it once.
        /// </summary>
        public static void PlayClient(IntDrvClass driver)
        {
            var hostProcess = typeof(ClientHostProxy).GetField("_hostProcess", BindingFlags.NonPublic | BindingFlags.Instance);
            for (var waited = 0; !driver.Messenger.Sender.Connected && waited < 15000; waited += 100, Thread.Sleep(100))
                hostProcess.SetValue(driver.Messenger.Sender, Process.GetCurrentProcess());
        }

        public string[] Lines(string pattern) => Log.Where(x => Regex.IsMatch(x, pattern)).ToArray();

        public bool WaitFor(string pattern, int count = 1)
        {
            for (var waited = 0; waited < 15000; waited += 100, Thread.Sleep(100))
                if (Lines(pattern).Length >= count) return true;
            return false;
        }

        public uint LastList(uint licenceId) =>
            uint.Parse(Regex.Match(Lines($@"^licence: list \d+: licence {licenceId},").Last(), @"list (\d+)").Groups[1].Value);

        public void Dispose() => World.Stop();
    }

    public class ServerAndWorkstation : HostRun
    {
        public ServerAndWorkstation() : base(true) { }
    }

    public class HostTests : IClassFixture<ServerAndWorkstation>
    {
        private readonly HostRun _run;

        public HostTests(ServerAndWorkstation run)
        {
            _run = run;
        }

        [Fact]
        public void DeviceTreeIsLoadedAndItsLicenceListsAreRefused()
        {
            // Cameras go under the camera licence; only the analytics child of a camera with
            // analytics on goes under the analytics licence.
            Assert.Single(_run.Lines($@"^licence: list {_run.LastList(DriverConst.CamLicenseId)} \(3, 5\): refused"));
            Assert.Single(_run.Lines($@"^licence: list {_run.LastList(DriverConst.AnalyticLicenseId)} \(4\): refused"));
            Assert.False(_run.World.Find(3).IsLicensing);
            Assert.Equal((int)IBDeviceStates.fault, _run.World.Find(3).State);
            // Nothing listens at the recorder's address: the server reports the connection error.
            Assert.True(_run.WaitFor(@"^server: event 2 Intellect server: code 5,"));
        }

        [Fact]
        public void WaitRestoreAndReceiveLimitOnTheServerSide()
        {
            var oldList = _run.LastList(DriverConst.CamLicenseId);
            _run.World.Wait();
            Assert.True(_run.WaitFor(@"^server: event 2 Intellect server: code 1,"));

            var errors = _run.Lines(@"^server: event 2 Intellect server: code 5,").Length;
            _run.World.Restore();
            var camList = _run.LastList(DriverConst.CamLicenseId);
            // The recorder's message resets the icons of its cameras; wait for it to pass.
            Assert.True(_run.WaitFor(@"^server: event 2 Intellect server: code 5,", errors + 1));
            Assert.NotEqual(oldList, camList);
            Assert.Single(_run.Lines($@"^licence: list {camList} \(3, 5\): refused"));

            // Only a limit of the current camera licence list resets the icons.
            var camera = _run.World.Find(3);
            camera.State = DevIconState.Normal;
            _run.World.ReceiveLimit(oldList, 0);
            _run.World.ReceiveLimit(_run.LastList(DriverConst.AnalyticLicenseId), 0);
            Assert.Equal(DevIconState.Normal, camera.State);
            _run.World.ReceiveLimit(camList, 0);
            Assert.Equal((int)IBDeviceStates.fault, camera.State);
        }

        [Fact]
        public void ServerAndWorkstationExchangeNetMessages()
        {
            // The server answers a camera's state request with the camera's state, and a
            // recorder's with nothing.
            foreach (var sdn in new[] { 2, 3 })
                _run.Workstation.BroadcastMessage(JsonConvert.SerializeObject(new NetMessage
                    { MsgType = NetMsgType.Query, DataType = NetRequestType.GetDevStateRequest, Sdn = sdn, HostMsgId = 9000 + sdn }),
                    DriverConst.DriverId, _run.Workstation.SocketNo, false);
            Assert.True(_run.WaitFor($@"^server: net .*""HostMsgId"":9003,""Data"":""{(int)CameraState.Undefined}"""));
            Assert.Empty(_run.Lines(@"^server: net .*""HostMsgId"":9002"));

            // A camera state from the server reaches the workstation's driver; one for an SDN the
            // workstation does not know is dropped.
            var received = new BlockingCollection<string>();
            ((DriverClass)_run.Workstation.DriverClass).ChangeCamState += (sender, data) => received.Add(data);
            foreach (var sdn in new[] { 99, 3 })
                _run.Server.BroadcastMessage(JsonConvert.SerializeObject(new NetMessage
                    { MsgType = NetMsgType.Query, DataType = NetRequestType.SetDevState, Sdn = sdn, Data = "{\"Sdn\":" + sdn + "}" }),
                    DriverConst.DriverId, _run.Server.SocketNo, false);
            Assert.True(received.TryTake(out var state, 5000));
            Assert.Equal("{\"Sdn\":3}", state);
            Assert.False(received.TryTake(out _, 500));
        }

        [Fact]
        public void UnreachableServersShowTheirFault()
        {
            // Nothing listens at either server's address: each reports the connection error, and
            // its icon keeps the fault that the message gives.
            Assert.True(_run.WaitFor(@"^server: event 2 Intellect server: code 5,"));
            Assert.True(_run.WaitFor(@"^server: event 6 Recognition server: code 5,"));
            Thread.Sleep(200);
            Assert.Equal((int)IBDeviceStates.fault, _run.World.Find(2).State);
            Assert.Equal((int)IBDeviceStates.fault, _run.World.Find(6).State);
        }

        [Fact]
        public void ServerSideSendsToTheClientOfTheDriverHost()
        {
            using (var client = new ClientEnd(DriverConst.UniversalHostPipeName))
            {
                HostRun.PlayClient(_run.ServerDriver);
                Assert.True(client.Connected.Wait(15000));
                // On Restore the recorder's device stops and the driver's device starts again.
                _run.World.Restore();
                Assert.Equal("127.0.0.1", Assert.IsType<UniversalClient.Messages.Commands.InputCommands.DisconnectCommand>(client.Next().Command).RegistratorIP);
                Assert.Equal(DriverConst.SplSrcFilePath, Assert.IsType<UniversalClient.Messages.Commands.InputCommands.ApplyPolyscreenSettingsCommand>(client.Next().Command).SettingsFile);
            }
        }

        [Fact]
        public void DirectiveForAnUnlicensedCameraIsRefused()
        {
            var requests = _run.Lines(@"^workstation: net .*""DataType"":1,").Length;
            _run.World.Control(_run.Workstation, (int)DirectiveCodes.d401_DeviceStart, 3, null);
            _run.World.Control(_run.Workstation, (int)DirectiveCodes.d202_Play, 3, null);
            Thread.Sleep(1000);
            // Opening video would first ask the server for the camera's state.
            Assert.Equal(requests, _run.Lines(@"^workstation: net .*""DataType"":1,").Length);
        }
    }

    public class InactiveRecorderTests
    {
        [Fact]
        public void CamerasOfAnInactiveRecorderTakeNoDirective()
        {
            // The driver lists no camera of an inactive recorder for a licence; the licence
            // server refuses them all the same, and the video server gets no request.
            var tree = XDocument.Load("DeviceTree.xml");
            var recorder = tree.Descendants("device").First(x => (string)x.Attribute("InternalType") == "2");
            recorder.SetAttributeValue("active", false);
            var video = MonitoredRun.VideoServerOf(recorder);
            video.Start();
            using (var run = new HostRun(true, tree))
            {
                run.World.Control(run.Server, (int)DirectiveCodes.d501_VideoRecordStart, 3, null);
                run.World.Control(run.Server, (int)DirectiveCodes.d830_RecordVideoFragment, 3, null);
                Thread.Sleep(1000);
            }
            video.Stop();
            Assert.Empty(video.Received);
        }
    }

    public class WindowsListTests
    {
        static WindowsListTests() => HostRun.UseTestHome();

        [Fact]
        public void OpenWindowsAreRememberedAndRestoredOnTheWorkstation()
        {
            File.Delete(WindowsList.FilePath);
            using (var run = new HostRun(false))
            {
                // Behind the licence check: opening asks the server for the camera's state, waits
                // for no answer here, and remembers the window.
                run.WorkstationDriver.ShowVideo(3, false);
                Assert.Single(run.Lines(@"^workstation: net .*""DataType"":1,"));
                Assert.True(run.WorkstationDriver.OpenWindows.Contains("127.0.0.1", 1, StoredWindowType.Live));
            }
            using (var run = new HostRun(false))
            {
                var windows = run.WorkstationDriver.OpenWindows;
                Assert.True(windows.Contains("127.0.0.1", 1, StoredWindowType.Live));
                Assert.False(windows.Contains("127.0.0.1", 1, StoredWindowType.Archive));
            }
        }

        [Fact]
        public void AnAnswerBeforeTheSendReturnsDecidesTheWindow()
        {
            File.Delete(WindowsList.FilePath);
            using (var run = new HostRun(false))
            {
                // The server side answers the state request before the workstation's send returns:
                // the camera is inactive, and no window opens.
                run.Printed += line =>
                {
                    if (!Regex.IsMatch(line, @"^workstation: net .*""DataType"":1,")) return;
                    var query = JsonConvert.DeserializeObject<NetMessage>(line.Substring(17));
                    run.Workstation.DriverClass.ReceiveNetString(JsonConvert.SerializeObject(new NetMessage
                        { MsgType = NetMsgType.Answer, DataType = NetRequestType.GetDevStateResponse, HostMsgId = query.HostMsgId,
                          Data = ((int)CameraState.Inactive).ToString() }), 0);
                };
                run.WorkstationDriver.ShowVideo(3, false);
                Assert.False(run.WorkstationDriver.OpenWindows.Contains("127.0.0.1", 1, StoredWindowType.Live));
            }
        }

        [Fact]
        public void WindowsAreKeptOncePerCameraAndTypeAndDroppedWithTheirLastWindow()
        {
            var list = new WindowsList();
            list.Add("10.0.0.1", 2, new StoredWindow { CameraIndex = 2, Type = StoredWindowType.Live, Left = 1 });
            list.Add("10.0.0.1", 2, new StoredWindow { CameraIndex = 2, Type = StoredWindowType.Live, Left = 5 });
            list.Add("10.0.0.1", 2, new StoredWindow { CameraIndex = 2, Type = StoredWindowType.Archive });
            Assert.Equal(new[] { 5, 0 }, list.GetItems("10.0.0.1").Select(x => x.Left));

            Assert.False(list.Remove("10.0.0.1", 3, StoredWindowType.Live));
            Assert.True(list.Remove("10.0.0.1", 2, StoredWindowType.Live));
            Assert.True(list.Remove("10.0.0.1", 2, StoredWindowType.Archive));
            Assert.False(list.Remove("10.0.0.1"));
            Assert.Empty(list.GetItems("10.0.0.1"));
        }
    }
}
