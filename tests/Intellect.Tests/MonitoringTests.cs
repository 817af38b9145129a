/*
 * Runs the driver host with a server side and a workstation against test video and plate servers,
 * and checks both what the driver asks of them and what it reports. MonitoredRun starts both
 * servers at the addresses the device tree names and writes the settings file before the host
 * starts. It then puts a ClientDouble in place of the workstation's client sender, so commands to
 * the client are queued and client requests can be injected. All tests share one MonitoredRun, so
 * each counts log lines before acting and polls with Until rather than reading once.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using IntellectMessages;
using IntellectMessages.Messages;
using IntellectMessages.Messages.Commands;
using IntellectModels;
using Intellect.Client;
using Intellect.Messages;
using Intellect.Transport;
using IntellectServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RecognitionServer;
using Xunit;
using Camera = Intellect.Client.Camera;
using Record = IntellectServer.Record;

namespace Intellect.Tests
{
    /// <summary>
    /// UniversalClient's end of the workstation driver's pipe: keeps what the driver sends it and
    /// hands the driver what the client would ask. The client never runs here.
    /// </summary>
    public class ClientDouble : IClientSender
    {
        /// <summary>
        /// Every command the driver sends to the client lands here, and tests drain it or take from
        /// it with timeouts.
        /// </summary>
        public readonly BlockingCollection<InputCommandBase> Sent = new BlockingCollection<InputCommandBase>();

        public event InputMessageDelegate OnMsgEvent;

        /// <summary>
        /// The client is never reported connected. Waiting for it only blocks until the time runs
        /// out or the token is cancelled, then answers false.
        /// </summary>
        public bool Connected => false;

        public bool WaitForClientRun(int timeMs, CancellationToken token)
        {
            token.WaitHandle.WaitOne(timeMs);
            return false;
        }

        /// <summary>
        /// Records the command and always reports it sent.
        /// </summary>
        public bool SendCommandAsync(InputCommandBase command)
        {
            Sent.Add(command);
            return true;
        }

        /// <summary>
        /// Synchronous sends get no answer: both forms return null.
        /// </summary>
        public T SendCommandSync<T>(InputCommandBase sendCmd, CancellationToken token = default, int timeout = 20000) where T : OutputCommandBase => null;

        public OutputCommandBase SendCommandSync(InputCommandBase sendCmd, CancellationToken token = default, int timeout = 20000) => null;

        /// <summary>
        /// Raises the message event on the calling thread as if the client had sent the command.
        /// With no handler attached, nothing happens.
        /// </summary>
        public void Ask(OutputCommandBase command) => OnMsgEvent?.Invoke(new OutputMessage(1, Guid.Empty, 0, command));
    }

    /// <summary>
    /// The video server and recognition server stand-ins at the addresses of the host's device
    /// tree, then the host stand-in with the driver on the server side and on a workstation, the
    /// workstation's client pipe taken by a double. The driver writes its debug messages.
    /// </summary>
    public class MonitoredRun : IDisposable
    {
        /// <summary>
        /// Lies beside the driver's assembly. It is written with debug messages on before the host
        /// starts and deleted in Dispose.
        /// </summary>
        private static readonly string SettingsFile = Path.Combine(Path.GetDirectoryName(typeof(DriverClass).Assembly.Location), "IntellectSettings.json");

        public readonly VideoServer Video;
        public readonly PlateServer Plates;
        public readonly HostRun Run;
        public readonly ClientDouble Client = new ClientDouble();

        public MonitoredRun()
        {
            var devices = XDocument.Load("DeviceTree.xml").Descendants("device").ToList();
            var recorder = devices.First(x => (string)x.Attribute("InternalType") == "2");
            Video = VideoServerOf(recorder);
            // One object per configuration page makes the driver read the configuration page by
            // page; a test expects page 4 to be requested.
            Video.PageSize = 1;
            // Camera 1's telemetry "7" becomes its PTZ id in the driver. Camera 2 is disconnected,
            // which shows as signal loss for SDN 5. Only macro 1 is set here.
            Video.Cameras.Add(new IntellectServer.Camera { Id = 1, Name = "Gate", Telemetry = "7", Armed = true });
            Video.Cameras.Add(new IntellectServer.Camera { Id = 2, Name = "Yard", Connected = false });
            Video.Macros[1] = "Open the gate";
            // Camera 1's first record runs from 23:00 the day before to 01:30, so the day's
            // archive answer starts it at midnight. Camera 2's record stays out of camera 1's
            // answer.
            Video.Records.Add(new Record { Camera = 1, From = DateTime.Today.AddHours(-1), To = DateTime.Today.AddHours(1.5) });
            Video.Records.Add(new Record { Camera = 1, From = DateTime.Today.AddHours(8), To = DateTime.Today.AddHours(9) });
            Video.Records.Add(new Record { Camera = 2, From = DateTime.Today.AddHours(8), To = DateTime.Today.AddHours(9) });
            Video.Start();
            // The plate server listens on the port of the tree's device of internal type 3.
            Plates = new PlateServer((int)devices.First(x => (string)x.Attribute("InternalType") == "3").Attribute("Port"));
            Plates.Start();
            File.WriteAllText(SettingsFile, "{\"EnabledDebugMsg\":true}");

            Run = new HostRun(true);
            var messenger = Run.WorkstationDriver.Messenger;
            // Replaces the messenger's Sender with the double by writing its backing field through
            // reflection.
            typeof(BastionMessenger).GetField("<Sender>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(messenger, Client);
            ((DriverClass)Run.Workstation.DriverClass).ReloadConfig(1);
        }

        /// <summary>
        /// The video server at the ports and login that the tree's recorder names.
        /// </summary>
        public static VideoServer VideoServerOf(XElement recorder) =>
            new VideoServer((int)recorder.Attribute("Port"), (int)recorder.Attribute("HttpServerPort"), (int)recorder.Attribute("HttpScriptPort"),
                (string)recorder.Attribute("Login"), (string)recorder.Attribute("Password"));

        /// <summary>
        /// Reads the server-side driver core from a private field of the host's driver instance.
        /// </summary>
        public IntDrvClass ServerDriver => (IntDrvClass)typeof(DriverInstance)
            .GetField("_intDrvClass", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Run.Server.Instance);

        /// <summary>
        /// The recorder's messages to the host, by code: 3 connected, 4 connection lost, 5
        /// connection error, 8/9 event stream lost/open, 10/11 script server refused/answering.
        /// </summary>
        public int Recorder(int code) => Run.Lines($@"^server: event 2 Intellect server: code {code},").Length;

        /// <summary>
        /// Waits until the recorder is connected and its event stream open.
        /// </summary>
        public void WaitStreaming() =>
            Assert.True(Until(() => Run.World.Find(2).State == DevIconState.Normal && Video.Streams > 0));

        /// <summary>
        /// The camera states the server side sends the workstations, as (SDN, state).
        /// </summary>
        public (int, CameraState)[] CameraStates() => Run.Lines(@"^server: net .*""DataType"":0,")
            .Select(x => JObject.Parse(JsonConvert.DeserializeObject<NetMessage>(x.Substring(12)).Data))
            .Select(x => ((int)x["Sdn"], (CameraState)(int)x["State"])).ToArray();

        /// <summary>
        /// Counts the video server's received lines that contain the text. It returns true once at
        /// least count are seen, and false when the time runs out.
        /// </summary>
        public bool Received(string request, int count = 1, int milliseconds = 15000) =>
            Until(() => Video.Received.Count(x => x.Contains(request)) >= count, milliseconds);

        /// <summary>
        /// Checks the condition, then sleeps 100 ms, until the condition holds or the time has
        /// passed. With 0 milliseconds the condition is never checked and the result is false.
        /// </summary>
        public static bool Until(Func<bool> condition, int milliseconds = 15000)
        {
            for (var waited = 0; waited < milliseconds; waited += 100, Thread.Sleep(100))
                if (condition()) return true;
            return false;
        }

        /// <summary>
        /// Stops the host first, then the two servers, then removes the settings file.
        /// </summary>
        public void Dispose()
        {
            Run.Dispose();
            Video.Stop();
            Plates.Stop();
            File.Delete(SettingsFile);
        }
    }

    public class MonitoringTests : IClassFixture<MonitoredRun>
    {
        private readonly MonitoredRun _m;
        private readonly HostRun _run;

        public MonitoringTests(MonitoredRun run)
        {
            _m = run;
            _run = run.Run;
        }

        /// <summary>
        /// Draws a diagonal of coloured pixels on a 320×240 bitmap, with the row wrapping at 240,
        /// and encodes it as JPEG at quality 100 so plates carry a real image.
        /// </summary>
        private static byte[] Jpeg()
        {
            using (var bitmap = new Bitmap(320, 240))
            using (var stream = new MemoryStream())
            {
                for (var x = 0; x < 320; x++)
                    bitmap.SetPixel(x, x % 240, Color.FromArgb(x % 256, 255 - x % 256, 128));
                var quality = new EncoderParameters(1);
                quality.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                bitmap.Save(stream, ImageCodecInfo.GetImageEncoders().First(x => x.FormatID == ImageFormat.Jpeg.Guid), quality);
                return stream.ToArray();
            }
        }

        [Fact]
        public void TheServerIsWatchedAndItsEventsSentOn()
        {
            _m.WaitStreaming();

            // The tree's cameras take their states and PTZ from the server's configuration (one
            // object a page): the server side answers a workstation with them.
            foreach (var sdn in new[] { 3, 5 })
                _run.Workstation.BroadcastMessage(JsonConvert.SerializeObject(new NetMessage
                    { MsgType = NetMsgType.Query, DataType = NetRequestType.GetDevStateRequest, Sdn = sdn, HostMsgId = 9100 + sdn }),
                    Common.DriverConst.DriverId, _run.Workstation.SocketNo, false);
            // SDN 3 is camera 1, reported OK. SDN 5 is camera 2, whose disconnection on the video
            // server gives SignalLost.
            Assert.True(_run.WaitFor($@"^server: net .*""HostMsgId"":9103,""Data"":""{(int)CameraState.OK}"""));
            Assert.True(_run.WaitFor($@"^server: net .*""HostMsgId"":9105,""Data"":""{(int)CameraState.SignalLost}"""));
            // The workstation's own copy of camera 2 shows the loss too.
            Assert.True(_run.WaitFor(@"^debug: .* Camera 2 Отсутствие видеосигнала!$"));
            Assert.True(_m.Received("configuration?page=4"));

            // Motion on camera 1, camera 2's signal back after its loss; an event of a camera the
            // tree has not is dropped. The driver reads one event a read: they go one by one.
            var sent = _m.CameraStates().Length;
            // Camera 3 is not in the tree, so its motion adds no state. The pause lets that event
            // be read on its own before camera 1's.
            _m.Video.Post("CAM", "3", "MD_START");
            Thread.Sleep(300);
            _m.Video.Post("CAM", "1", "MD_START");
            Assert.True(MonitoredRun.Until(() => _m.CameraStates().Length > sent));
            _m.Video.Post("CAM", "2", "ATTACH");
            Assert.True(MonitoredRun.Until(() => _m.CameraStates().Length > sent + 1));
            // Exactly two states follow the earlier count: camera 1's motion gives (3, Alarm), and
            // camera 2's signal return gives (5, AlarmAndOK).
            Assert.Equal(new[] { (3, CameraState.Alarm), (5, CameraState.AlarmAndOK) }, _m.CameraStates().Skip(sent));
        }

        [Fact]
        public void TheServerStoppedAndStartedAgainIsLostThenReconnected()
        {
            _m.WaitStreaming();
            // Counts connected messages first, because earlier tests already connected. The server
            // is started again at the end, so later tests find it streaming.
            var connected = _m.Recorder(3);
            _m.Video.Stop();
            Assert.True(_run.WaitFor(@"^server: event 2 Intellect server: code 4,"));
            Assert.True(MonitoredRun.Until(() => _run.World.Find(2).State == DevIconState.Trouble));

            _m.Video.Start();
            Assert.True(MonitoredRun.Until(() => _m.Recorder(3) > connected));
            _m.WaitStreaming();
        }

        [Fact]
        public void PlatesBecomeVehicleEntryAndExitMessages()
        {
            // Waits for at least two connections to the plate server before sending plates.
            Assert.True(MonitoredRun.Until(() => _m.Plates.Clients >= 2));
            var image = Jpeg();
            _m.Plates.SendPlate(1, "in", "A123BC77", DateTime.Now, image);
            // The upper-case OUT still gives an exit message.
            _m.Plates.SendPlate(1, "OUT", "A123BC77", DateTime.Now, image);
            // Camera 2 keeps no analytics.
            _m.Plates.SendPlate(2, "in", "B456CD77", DateTime.Now);

            // The workstation shows them (with camera 1's image re-encoded); the server side's event
            // log keeps none, its analytics licence being refused.
            Assert.True(_run.WaitFor(@"^debug: .* Camera 1 Зафиксирован въезд транспортного средства № A123BC77$"));
            Assert.True(_run.WaitFor(@"^debug: .* Camera 1 Зафиксирован выезд транспортного средства № A123BC77$"));
            // Gives the camera 2 plate time to appear before asserting that it did not.
            Thread.Sleep(500);
            Assert.Empty(_run.Lines("B456CD77"));
            Assert.Empty(_run.Lines(@"^server: event 3 "));
            // The plate server has received at least one line ending in " ping".
            Assert.Contains(_m.Plates.Received, x => x.EndsWith(" ping"));
        }

        [Fact]
        public void RecordingAndUserActionsGoThroughReact()
        {
            var driver = _m.ServerDriver;
            Assert.True(MonitoredRun.Until(() => driver.GetDeviceBySdn(3) is Camera));
            // Start and stop each reach the video server as a React request, and the expected
            // lines end with the 200 it answered.
            driver.StartRecord(3);
            driver.StopRecord(3);
            Assert.True(_m.Received("React?command=CAM|1|REC|manual<1> 200"));
            Assert.True(_m.Received("React?command=CAM|1|REC_STOP|manual<1> 200"));

            // A fragment stops after the camera's 2 seconds.
            driver.RecordFragment(3);
            Assert.True(_m.Received("React?command=CAM|1|REC|manual<1> 200", 2));
            Assert.False(_m.Received("React?command=CAM|1|REC_STOP|manual<1> 200", 2, 1000));
            Assert.True(_m.Received("React?command=CAM|1|REC_STOP|manual<1> 200", 2));

            // Runs macro 1 of the recorder (SDN 2). The answered script request then reports code
            // 11.
            driver.UserActionExecute(2, 1);
            Assert.True(_m.Received("React?command=MACRO|1|RUN|manual<1> 200"));
            Assert.True(_run.WaitFor(@"^server: event 2 Intellect server: code 11,"));
        }

        [Fact]
        public void PtzMovesAndPresetsGoToTheServersPtz()
        {
            var driver = _m.ServerDriver;
            // Waits until camera 1's telemetry value has become the camera's PTZ id.
            Assert.True(MonitoredRun.Until(() => (driver.GetDeviceBySdn(3) as Camera)?.PtzControlId == "7"));
            driver.ExecutePtzCommand(3, PtzCommand.PTZ_LEFT, 55);
            driver.CallPtz(3, 4);
            // Camera 2 has no PTZ on the server.
            driver.ExecutePtzCommand(5, PtzCommand.PTZ_UP, 55);
            // The speed of 55 goes out as speed=5, and the preset call goes out as speed=3. Both
            // address PTZ 7 of camera 1.
            Assert.True(_m.Received("action.do?version=4.7.8.0&cam.id=1&target=PTZ&targetid=7&command=LEFT&login=admin&password=admin&speed=5 200"));
            Assert.True(_m.Received("action.do?version=4.7.8.0&cam.id=1&target=PTZ&targetid=7&command=GO_PRESET&preset=4&login=admin&password=admin&speed=3 200"));
            // Gives the move for SDN 5 time to be sent before asserting that none was.
            Thread.Sleep(500);
            Assert.DoesNotContain(_m.Video.Received, x => x.Contains("cam.id=2"));
        }

        [Fact]
        public void ArchiveIntervalsAreReadForACamera()
        {
            var sent = _m.Client.Sent;
            // Drains commands left by earlier tests, so only this answer is looked for.
            while (sent.TryTake(out _)) { }
            _m.Client.Ask(new GetArchiveIntervalsCommand(new CommandParamsDictionary<string, object>
                { { "RegistratorIP", "127.0.0.1" }, { "CameraIndex", 1 }, { "WindowIndex", 3 }, { "StartTime", DateTime.Today.AddHours(10) } }));
            SetArchiveIntervalsCommand answer = null;
            // Takes commands one at a time until a SetArchiveIntervalsCommand comes, discarding
            // the others.
            Assert.True(MonitoredRun.Until(() => sent.TryTake(out var command) && (answer = command as SetArchiveIntervalsCommand) != null));
            Assert.Equal(1, answer.CameraIndex);
            Assert.Equal(3, answer.WindowIndex);
            var intervals = XmlHelper.DeserializeObject<System.Collections.Generic.List<ArchiveInterval>>(answer.ArchiveIntervalsList);
            // Although the request names 10:00, both of today's camera 1 records come back. The
            // 23:00–01:30 record is clipped to midnight–01:30, and the 08:00–09:00 record comes
            // back whole.
            Assert.Equal(new[] { DateTime.Today, DateTime.Today.AddHours(8) }, intervals.Select(x => x.StartTime));
            Assert.Equal(new[] { DateTime.Today.AddHours(1.5), DateTime.Today.AddHours(9) }, intervals.Select(x => x.EndTime));
        }

        [Fact]
        public void MalformedEventsAndPlatesAreDroppedAndTheStreamsGoOn()
        {
            _m.WaitStreaming();
            var sent = _m.CameraStates().Length;
            // Sends a cut-off JSON event, and the pause lets it be read and dropped before the
            // valid one.
            _m.Video.PostRaw("{\"src_objtype\":\"CAM\",\"src_objid\":");
            Thread.Sleep(300);
            _m.Video.Post("CAM", "1", "PRINT");
            Assert.True(MonitoredRun.Until(() => _m.CameraStates().Length > sent));
            // The stream went on: PRINT on camera 1 gives (3, OK) as the newest state.
            Assert.Equal((3, CameraState.OK), _m.CameraStates().Last());

            Assert.True(MonitoredRun.Until(() => _m.Plates.Clients >= 2));
            // The camera id is not a number, so this plate must not be shown.
            _m.Plates.SendRaw("<?xml version=\"1.0\"?><CAR_PLATE direction=\"in\" cam-id=\"one\" plate=\"X000XX00\"></CAR_PLATE>");
            // An empty line ends a read; the next reader, a second later, reads the same connection.
            _m.Plates.SendRaw("");
            // Waits longer than the second before the next reader, so the valid plate is read by
            // it.
            Thread.Sleep(1500);
            _m.Plates.SendPlate(1, "in", "C789EF77", DateTime.Now);
            Assert.True(_run.WaitFor(@"Camera 1 Зафиксирован въезд транспортного средства № C789EF77$"));
            Assert.Empty(_run.Lines(@"№ X000XX00$"));
        }

        [Fact]
        public void ARefusedScriptRequestReportsTheScriptServerLost()
        {
            var driver = _m.ServerDriver;
            // Waits until the driver holds the recorder as a Registrator.
            Assert.True(MonitoredRun.Until(() => driver.GetDeviceBySdn(2) is Registrator));
            var refused = _m.Recorder(10);
            var answered = _m.Recorder(11);
            driver.UserActionExecute(2, 9);
            // No macro 9 is set, so the video server answers 404 and the recorder reports code 10.
            // A later macro 1 run, which is answered, reports code 11.
            Assert.True(_m.Received("React?command=MACRO|9|RUN|manual<1> 404"));
            Assert.True(MonitoredRun.Until(() => _m.Recorder(10) > refused));
            driver.UserActionExecute(2, 1);
            Assert.True(MonitoredRun.Until(() => _m.Recorder(11) > answered));
        }
    }
}
