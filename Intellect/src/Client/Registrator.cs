/*
 * Keeps one video server connection current, along with the states of the cameras nested under it.
 * Initialize indexes the nested cameras by input and starts ConnectionThreadRoutine on a pool
 * task. That loop probes the server every five seconds and sets State; on success it calls
 * StartServerCheck, which blocks on a thread running LoadServerRoutine and then starts
 * CheckEventsRoutine. The event routine reads the server's HTTP event stream, and
 * ProcessEventsData maps each camera event onto a camera state. Three token sources tie this
 * together: the communication source ends the loop, the server-check source is linked to it, and
 * the event source is separate.
 */
using ESProm.Addons.NDebug.Common;
using Intellect.Common;
using Intellect.Messages;
using IntellectMessages.Messages.Commands;
using IntellectModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Intellect.Models;
using Camera = Intellect.Client.Camera;

namespace Intellect.Client
{
    /// <summary>
    /// Nested devices are treated as Camera instances: Initialize casts them with Cast and SetState
    /// casts them with as.
    /// </summary>
    public class Registrator : Device, IServer
    {
        /// <summary>
        /// Raised only by TakeWeb1State; the constructor subscribes ChangeWebState, so each raised
        /// state becomes a state message until DoDone or Done unsubscribes it.
        /// </summary>
        public delegate void WebStateHandler( RegistratorState state);
        public event WebStateHandler Notify;

        /// <summary>
        /// Cancels ConnectionThreadRoutine. A null value means communication is not running, which
        /// is the guard used by both StartCommunication and StopCommunication.
        /// </summary>
        private CancellationTokenSource _communicationTcs;
        /// <summary>
        /// Linked to the communication token, so stopping communication also cancels a running
        /// LoadServerRoutine. A non-null value means the server check for the current connection
        /// has already started.
        /// </summary>
        private CancellationTokenSource _serverCheckTcs;
        /// <summary>
        /// Not linked to any other source; only StopServerCheck cancels the event-stream task.
        /// </summary>
        private CancellationTokenSource _evntCheckTcs;

        /// <summary>
        /// The running CheckEventsRoutine task, awaited by StopServerCheck after its token is
        /// cancelled.
        /// </summary>
        private Task _eventCheck;

        /// <summary>
        /// Kept after the load ends so that OnClientStarted can see whether a load is still in
        /// progress.
        /// </summary>
        private Thread _loadServerInfoThread;
        /// <summary>
        /// Camera info reported by the server, keyed by input number and rebuilt under a lock on
        /// each LoadServerInfo call.
        /// </summary>
        private readonly Dictionary<int, CamInfo> _availableCamsInfo;
        /// <summary>
        /// Nested cameras keyed by input number; events and stored windows reach their camera only
        /// through this map.
        /// </summary>
        private readonly Dictionary<int, Camera> _usedCams;
        
        /// <summary>
        /// Each of these two flags changes only on a transition, so a granted or denied message is
        /// sent once per change rather than once per request.
        /// </summary>
        public HttpServerConnection HttpCon { get; set; } = HttpServerConnection.NotConfigured;
        public ScriptServerConnection WebCon { get; set; } = ScriptServerConnection.NotMemory;

        public string HostName { get; set; }
        public string Login { get; private set; }
        public string Password { get; private set; }
        public int Port { get; private set; }

        public int RtspPort { get; private set; }

        public int HttpServerPort { get; private set; }   // порт для HTTP
        public int HttpScriptPort { get; private set; }   // порт для скриптов в случае отсутстия SDK
        public string RegistratorVersion { get; set; }

        private string _productVersion;

        /// <summary>
        /// Starts as Undefined; SetState compares against it so that messages and camera resets
        /// happen only when the value changes.
        /// </summary>
        private RegistratorState _state = RegistratorState.Undefined;

        /// <summary>
        /// Only copies the settings from the model; no connection is attempted until Initialize
        /// starts communication.
        /// </summary>
        public Registrator(RegistratorModel model, Device parent, IntDrvClass root, bool createNestedDevice) : base(model, parent, root, createNestedDevice)
        {
            HostName = model.Host;
            Login = model.Login;
            Password = model.Password;
            Port = model.Port;
            RtspPort = model.RtspPort;
            HttpServerPort = model.HttpServerPort;
            HttpScriptPort = model.HttpScriptPort;
            _availableCamsInfo = new Dictionary<int, CamInfo>();
            _usedCams = new Dictionary<int, Camera>();
            _productVersion = "";
            Notify += ChangeWebState;
        }

        /// <summary>
        /// Any exception, including one from base.Initialize, is logged and swallowed. In that case
        /// communication does not start.
        /// </summary>
        public override void Initialize()
        {
            try
            {
                base.Initialize();

                if (IsActive)
                {
                    // Cleared first so that a repeated Initialize rebuilds the map from the
                    // current nested list.
                    _usedCams.Clear();

                    // Cast fails while enumerating if a nested device is not a Camera; that
                    // exception reaches the outer handler, and StartCommunication is then skipped.
                    foreach (var item in NestedDeviceList.Cast<Camera>())
                    {
                        try
                        {
                            // Dictionary.Add throws on a duplicate input. The first camera with
                            // that input is kept and the later one is only logged.
                            _usedCams.Add(item.Input, item);
                        }
                        catch (Exception ex)
                        {
                            if (Messenger.EnabledDebugConsole)
                            {
                                Utils.SendDebugMessage(ex.Message, NDebugColor.Red);
                            }
                        }
                    }

                    StartCommunication();
                }
            }
            catch (Exception exception)
            {
                if (Messenger.EnabledDebugConsole)
                {
                    Utils.SendDebugMessage(exception.Message + exception.StackTrace + exception.InnerException, NDebugColor.Red);
                }
            }
        }

        /// <summary>
        /// The order matters here: the loop is stopped before disconnecting so it cannot reconnect.
        /// Disconnect(true) then stops the server check and sets State to Undefined.
        /// </summary>
        public override void DoDone()
        {
            Notify -= ChangeWebState;
            base.DoDone();

            StopCommunication();

            if (IsActive)
            {
                var sender = Messenger.Sender;
                var disCmd = new DisconnectCommand();
                disCmd.CommandType = IntellectMessages.CommandsHelper.CommandType.ToDriver;
                disCmd.RegistratorIP = HostName;
                disCmd.Driver = DriverConst.DriverType;
                // The send is not awaited, so DoDone does not wait for the command to be
                // delivered.
                sender.SendCommandAsync(disCmd);
                Disconnect(true);
            }
        }

        /// <summary>
        /// Unlike DoDone, this neither stops communication nor sends a disconnect; it only clears
        /// both camera maps.
        /// </summary>
        public override void Done()
        {
            Notify -= ChangeWebState;
            _usedCams?.Clear();
            _availableCamsInfo?.Clear();
            base.Done();
        }

        #region HTTP 

        /// <summary>
        /// WebCon works as a latch here. The first failure reports denied and sets Memory; the
        /// first success after that reports granted and sets Configured. Starting from NotMemory: a
        /// false result sends Denied; a second false sends nothing; a later true sends Granted.
        /// </summary>
        public void UserActionExecute(int action)
        {
            var result = ServerSdk.ExecuteUserAction(HostName, HttpScriptPort, Login, Password, action);
            if ((WebCon != ScriptServerConnection.Memory) && (result == false))
            {
                var webState = RegistratorState.ScriptServerAccessDenyed;
                SendBastionStateMsg(webState, DateTime.Now);
                WebCon = ScriptServerConnection.Memory;
            }
            else if ((WebCon != ScriptServerConnection.Configured) && (result == true))
            {
                var webState = RegistratorState.ScriptServerAccessGranted;
                SendBastionStateMsg(webState, DateTime.Now);
                WebCon = ScriptServerConnection.Configured;
            }
        }

        /// <summary>
        /// Handler for Notify; it forwards the state with the current local time.
        /// </summary>
        public void ChangeWebState(RegistratorState state)
        {
            SendBastionStateMsg(state, DateTime.Now);
            
        }

        /// <summary>
        /// Raises Notify; with only the constructor's subscription, this ends up in ChangeWebState.
        /// </summary>
        public void TakeWeb1State(RegistratorState state)
        {
            Notify?.Invoke(state);
        }

        #endregion

        public RegistratorState State
        {
            get { return _state; }
            set { SetState(value); }
        }

        /// <summary>
        /// SetDeviceState runs before the equality check, so the device sees every assignment,
        /// including repeated ones. Camera resets and the state message happen only on a real
        /// change and only while the device is active.
        /// </summary>
        private void SetState(RegistratorState state)
        {
            SetDeviceState(state);

            if (_state == state)
            {
                return;
            }

            _state = state;

            if (IsActive)
            {
                // Any state other than OK marks every camera Undefined, because camera states
                // cannot be known without the server. InitCamerasState fills them in again after
                // the next successful load.
                if (state != RegistratorState.OK)
                {
                    // Устанавливаем для всех камер состояние неизвестно
                    try
                    {
                        // A nested device that is not a Camera yields null from as; the resulting
                        // exception stops the loop and is logged here.
                        NestedDeviceList?.ForEach(x =>
                        {
                            (x as Camera).State = CameraState.Undefined;
                        });
                    }
                    catch (Exception exception)
                    {
                        Utils.SendDebugMessage(exception.Message + "\n" + exception.StackTrace + "\n", NDebugColor.Red);
                    }
                }

                // The message is sent only while the device is active, but _state is updated
                // either way.
                SendBastionStateMsg(_state, DateTime.Now);
            }
        }

        /// <summary>
        /// A direct cast, so it throws if Parent is not a DriverDevice.
        /// </summary>
        public DriverDevice DriverDev => (DriverDevice)Parent;

        /// <summary>
        /// Runs once per connection. LoadServerRoutine runs on its own thread, which the caller
        /// waits for until the cameras are loaded or the token is cancelled. Only after that does
        /// the event-stream task start.
        /// </summary>
        private void StartServerCheck(CancellationToken token)
        {
            // Skipped while a check is already running; StopServerCheck sets the field back to
            // null so the next connection can start one.
            if (_serverCheckTcs != null)
            {
                return;
            }

            _serverCheckTcs = CancellationTokenSource.CreateLinkedTokenSource(token);
            // A fresh, unlinked source is created for each start, because StopServerCheck disposes
            // the previous one.
            _evntCheckTcs = new CancellationTokenSource();
            // The thread takes the token, not its source, which StopServerCheck may already have
            // disposed when the thread starts.
            var serverCheckToken = _serverCheckTcs.Token;
            _loadServerInfoThread = new Thread(() => LoadServerRoutine(serverCheckToken));
            _loadServerInfoThread.Start();
            // Join blocks ConnectionThreadRoutine until LoadServerRoutine returns, so no
            // connection probes run during the load.
            _loadServerInfoThread.Join();
            
            // The event task receives the event token, which StopServerCheck cancels separately
            // from the load token.
            _eventCheck = Task.Run(async () => await CheckEventsRoutine(_evntCheckTcs.Token), _evntCheckTcs.Token);
        }

        /// <summary>
        /// Everything before the first await runs synchronously inside the caller. The load token
        /// is already cancelled and the field set to null by the time Disconnect returns.
        /// </summary>
        private async Task StopServerCheck()
        {
            if (_serverCheckTcs != null)
            {
                // to sync with loadserver task
                lock (_serverCheckTcs)
                {
                    _serverCheckTcs?.Cancel();
                    }

                _serverCheckTcs?.Dispose();
                _serverCheckTcs = null;

                if (_evntCheckTcs != null)
                {
                    lock (_evntCheckTcs)
                    {
                        _evntCheckTcs.Cancel();
                    }

                    try
                    {
                        // WhenAny over one task completes when that task finishes and does not
                        // rethrow its exception; the event source is then disposed and cleared.
                        await Task.WhenAny(_eventCheck);
                    }
                    catch (AggregateException)
                    {
                        _evntCheckTcs?.Dispose();
                        _eventCheck = null;
                        _evntCheckTcs = null;
                    }
                    _evntCheckTcs?.Dispose();
                    _evntCheckTcs = null;
                }
            }
        }

        /// <summary>
        /// Does anything only on the driver host. Each pass builds a new HttpClient with basic
        /// authentication, asks for the last event id, waits 500 ms, and opens the event stream
        /// from that id. After the stream ends or fails, it waits 5 s and starts again until the
        /// token is cancelled.
        /// </summary>
        private async Task CheckEventsRoutine(CancellationToken token)
        {
            if (Messenger.IsDriverHost)
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        token.ThrowIfCancellationRequested();

                        {
                            // Used as the starting id whenever the GetLastID request does not
                            // succeed.
                            var lastEventId = "1";

                            using (HttpClient client = new HttpClient())
                            {
                                client.Timeout = TimeSpan.FromSeconds(25);
                                string mediaType = "application/json";

                                client.DefaultRequestHeaders.Accept.Add(
                                    new MediaTypeWithQualityHeaderValue(mediaType));

                                // Basic authentication: the Base64 of the ASCII bytes of login,
                                // colon and password.
                                var authByteArray = System.Text.Encoding.ASCII.GetBytes(Login + ":" + Password);

                                client.DefaultRequestHeaders.Authorization =
                                    new AuthenticationHeaderValue("Basic", Convert.ToBase64String(authByteArray));

                                try
                                {
                                    /*
                             *
                             * http://host:port/core/GetLastID                          
                             */

                                    var getLastEventsUri = $@"http://{HostName}:{HttpServerPort}/core/GetLastID";

                                    var answer = await client.GetAsync(getLastEventsUri, token)
                                        .ConfigureAwait(continueOnCapturedContext: false);

                                    if (answer.IsSuccessStatusCode)
                                    {
                                        byte[] byteContent = await answer.Content.ReadAsByteArrayAsync();
                                        // Keeps the text after the first 11 characters and trims
                                        // quote and closing-brace characters. A shorter body
                                        // throws; the general handler below catches it and reports
                                        // web access denied.
                                        lastEventId = Encoding.UTF8.GetString(byteContent)?.Substring(11)
                                            .Trim(new char[] { '"', '}' }).ToUpper();
                                    }

                                    // A cancellable 500 ms pause between reading the id and
                                    // opening the stream.
                                    await Task.Delay(TimeSpan.FromMilliseconds(500), token).ConfigureAwait(false);

                                    /*
                             *
                             * http://host:port/core/Events?keepAliveTime=1&startingID=<id>                          
                             */

                                    var requestUri =
                                        $@"http://{HostName}:{HttpServerPort}/core/Events?keepAliveTime=1&startingID={
                                            lastEventId
                                        }";

                                    // No token is passed here, so cancellation is noticed only by
                                    // the check after each chunk.
                                    var file = await client.GetStreamAsync(requestUri)
                                        .ConfigureAwait(continueOnCapturedContext: false);

                                    while (file.CanRead)
                                    {
                                        // Reads at most 1024 bytes at a time. Each chunk is
                                        // decoded, trimmed and handed on as one event line.
                                        var data = new byte[1024];
                                        var readCount = await file.ReadAsync(data, 0, 1024);
                                        // Zero bytes means the server closed the stream; the outer
                                        // loop then waits 5 s and reconnects.
                                        if (readCount == 0)
                                        {
                                            break;
                                        }
                                        var line = Encoding.UTF8.GetString(data, 0, readCount).Trim();

                                        // The first chunk received after a failure reports web
                                        // access granted.
                                        if (HttpCon != HttpServerConnection.Configured)
                                        {
                                            var webState = RegistratorState.WebServerAccessGranted;
                                            SendBastionStateMsg(webState, DateTime.Now);
                                            HttpCon = HttpServerConnection.Configured;
                                        }

                                        ProcessEventsData(line, token);

                                        data = null;
                                        line = null;

                                        // Throws OperationCanceledException, which the handler
                                        // below treats like a lost connection.
                                        if (token.IsCancellationRequested)
                                        {
                                            token.ThrowIfCancellationRequested();
                                        }
                                    }
                                }
                                catch (HttpRequestException httpRequestException)
                                {
                                    if (HttpCon != HttpServerConnection.NotConfigured)
                                    {
                                        var webState = RegistratorState.WebServerAccessDenyed;
                                        SendBastionStateMsg(webState, DateTime.Now);
                                        HttpCon = HttpServerConnection.NotConfigured;
                                    }
                                    Utils.SendDebugMessage("Ошибка HTTP-запроса " + httpRequestException.Message, NDebugColor.Red);
                                    client.Dispose();
                                }
                                catch (OperationCanceledException)
                                {
                                    if (HttpCon != HttpServerConnection.NotConfigured)
                                    {
                                        var webState = RegistratorState.WebServerAccessDenyed;
                                        SendBastionStateMsg(webState, DateTime.Now);
                                        HttpCon = HttpServerConnection.NotConfigured;
                                    }
                                    client.Dispose();
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine("Error: " + ex.Message);
                                    if (HttpCon != HttpServerConnection.NotConfigured)
                                    {
                                        var webState = RegistratorState.WebServerAccessDenyed;
                                        SendBastionStateMsg(webState, DateTime.Now);
                                        HttpCon = HttpServerConnection.NotConfigured;
                                    }
                                    client.Dispose();
                                }
                            } // using
                        }

                        // Five seconds between reconnection attempts. When the token is cancelled
                        // this throws, and the handler below catches it.
                        await Task.Delay(TimeSpan.FromSeconds(5), token);
                    }
                    catch (OperationCanceledException)
                    {
                        // Даже если задача была прервана, продолжаем попытки
                    }
                    catch (Exception exception)
                    {
                        if(Parent.Messenger.EnabledDebugConsole)
                        {
                            Utils.SendDebugMessage(
                                exception.Message + "\n" + exception.StackTrace + "\n" + exception.InnerException,
                                NDebugColor.Red);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Skips a 22-character prefix, deserializes the rest as a Webvent, and keeps only CAM
        /// events whose numeric id is in _usedCams. It then maps the action through
        /// ParseCamStateFromEvents, sets the camera state, and on the driver host broadcasts a
        /// CamObjState. Every exception is only logged, so a bad line is dropped.
        /// </summary>
        private void ProcessEventsData(string dataLine, CancellationToken token)
        {
            try
            {
                if (string.IsNullOrEmpty(dataLine))
                {
                    return;
                }

                // A line shorter than 22 characters, or one whose remainder deserializes to null,
                // throws and is only logged.
                var eventData = JsonConvert.DeserializeObject<Webvent>(dataLine.Substring(22));

                if (eventData.src_objtype == null)
                {
                    return;
                }

                if (eventData.src_objtype != @"CAM")
                {
                    return;
                }

                // Events whose object id is not an integer are ignored.
                if (!int.TryParse(eventData.src_objid, out int camid))
                {
                    return;
                }

                // Cameras that the server reports but that are not nested here are ignored.
                var camera = GetUsedCam(camid);
                if (camera == null)
                {
                    return;
                }

                CameraState state;

                switch (ServerSdk.ParseCamStateFromEvents(eventData.src_action))
                {
                    // появление сигнала
                    case CameraState.OK:
                        {
                            // && binds tighter than ||, so the result is AlarmAndOK when the
                            // camera is SignalLost, or when it is in Alarm with SignalLost as its
                            // previous state. SignalLost, then Alarm, then signal back gives
                            // AlarmAndOK; OK, then Alarm, then signal back gives OK.
                            state = (camera.State == CameraState.SignalLost || camera.State == CameraState.Alarm && camera.PreviousState == CameraState.SignalLost)
                                ? CameraState.AlarmAndOK
                                : CameraState.OK;

                            // OK, SignalLost and Alarm pass "ATTACH" as the reason; Configured and
                            // Analytics pass the raw action text.
                            camera.SetState(state, eventData.time.ToLocalTime(), "ATTACH", true);

                            if (Messenger.IsDriverHost)
                            {
                                var objStateMsg = new CamObjState
                                {
                                    State = state, Sdn = camera.SDN, time = eventData.time.ToLocalTime()
                                };
                                var tranferString = JsonConvert.SerializeObject(objStateMsg);
                                // Sends the same state and time to the other nodes under the
                                // camera's SDN.
                                Messenger.SendNetMessage(NetRequestType.SetDevState, camera.SDN, tranferString);
                            }
                        }
                        break;

                    // потеря сигнала
                    case CameraState.SignalLost:
                        {
                            state = CameraState.SignalLost;
                            camera.SetState(state, eventData.time.ToLocalTime(), "ATTACH", true);
                            
                            if (Messenger.IsDriverHost)
                            {
                                var objStateMsg = new CamObjState
                                {
                                    State = state, Sdn = camera.SDN, time = eventData.time.ToLocalTime()
                                };
                                var tranferString = JsonConvert.SerializeObject(objStateMsg);
                                Messenger.SendNetMessage(NetRequestType.SetDevState, camera.SDN, tranferString);}
                        }
                        break;

                    // сигнал тревоги
                    case CameraState.Alarm:
                        {
                            state = CameraState.Alarm;
                            
                            // When alarms are disabled for the camera, the event leaves its state
                            // unchanged and nothing is sent.
                            if (camera.AlarmEnabled)
                            {
                                camera.SetState(state, eventData.time.ToLocalTime(), "ATTACH", true);
                                
                                if (Messenger.IsDriverHost)
                                {
                                    var objStateMsg = new CamObjState
                                    {
                                        State = state, Sdn = camera.SDN, time = eventData.time.ToLocalTime()
                                    };
                                    var tranferString = JsonConvert.SerializeObject(objStateMsg);
                                    Messenger.SendNetMessage(NetRequestType.SetDevState, camera.SDN, tranferString);
                                }
                            }

                        }
                        break;

                    // dev state changed
                    case CameraState.Configured:
                        {
                            state = CameraState.Configured;

                            camera.SetState(state, eventData.time.ToLocalTime(), eventData.src_action, true);
                            
                            if (Messenger.IsDriverHost)
                            {
                                var objStateMsg = new CamObjState
                                {
                                    State = state, Sdn = camera.SDN, time = eventData.time.ToLocalTime()
                                };
                                var tranferString = JsonConvert.SerializeObject(objStateMsg);
                                Messenger.SendNetMessage(NetRequestType.SetDevState, camera.SDN, tranferString);}
                        }
                        break;

                    // analytics alarm
                    case CameraState.Analytics:
                        {
                            // Analytics events work the same way: they are dropped unless
                            // analytics is enabled for the camera.
                            if (camera.AnalyticEnabled)
                            {
                                state = CameraState.Analytics;
                                camera.SetState(state, eventData.time.ToLocalTime(), eventData.src_action, true);
                                
                                if (Messenger.IsDriverHost)
                                {
                                    var objStateMsg = new CamObjState
                                    {
                                        State = state, Sdn = camera.SDN, time = eventData.time.ToLocalTime()
                                    };
                                    var tranferString = JsonConvert.SerializeObject(objStateMsg);
                                    Messenger.SendNetMessage(NetRequestType.SetDevState, camera.SDN, tranferString);
                                }
                            }
                        }
                        break;
                    // Undefined and unhandled results throw; the catch below logs them, so such
                    // events change nothing.
                    case CameraState.Undefined:
                        throw new Exception(@"Неизвестное состояние для камеры");

                    default:
                        throw new NotImplementedException(@"Не реализован обработчик состояния для камеры" + eventData.time);
                }
            }
            catch (Exception exception)
            {
                if (Parent.Messenger.EnabledDebugConsole)
                {
                    Utils.SendDebugMessage(
                        exception.Message + "\n" + exception.StackTrace, NDebugColor.Red);
                }
            }
        }

        /// <summary>
        /// Tries four probes in total, with tryReconnect at 3, 2, 1 and 0, and waits 1 s after each
        /// failure. A success or a cancellation returns at once. After four failures the server
        /// check is stopped and State becomes ConnectionLost, which resets every camera to
        /// Undefined.
        /// </summary>
        private void CheckConnection(CancellationToken token)
        {
            for (var tryReconnect = 3; tryReconnect >= 0; tryReconnect--)
            {
                if (ServerSdk.CheckServerConnected(HostName, Port, Login, Password) || token.IsCancellationRequested)
                {
                    return;
                }

                // Throws OperationCanceledException on cancellation; ConnectionThreadRoutine
                // treats that as the signal to exit.
                Task.Delay(1000, token).Wait(token);
            }

            Disconnect(false);
            State = RegistratorState.ConnectionLost;
        }

        /// <summary>
        /// Turns any exception from the probe into false, so the connection loop sees it as an
        /// ordinary failure.
        /// </summary>
        private bool Connect()
        {
            try
            {
                return ServerSdk.CheckServerConnected(HostName, Port, Login, Password);
            }
            catch (Exception exception)
            {
                if (Parent.Messenger.EnabledDebugConsole)
                {
                    Utils.SendDebugMessage(exception.Message + "\n" + exception.StackTrace, NDebugColor.Red);
                }
            }

            return false;
        }

        /// <summary>
        /// StopServerCheck is not awaited; its cancel-and-clear part has run by the time it returns
        /// here. With fireEvent set, State becomes Undefined, which resets the cameras and reports
        /// the change.
        /// </summary>
        public void Disconnect(bool fireEvent)
        {
            _ = StopServerCheck()
                .ConfigureAwait(false);
            if (fireEvent)
            {
                State = RegistratorState.Undefined;
            }
        }

        /// <summary>
        /// Runs every 5 s until cancelled. When active and not OK, it tries to connect: success
        /// sets OK, sends ConnectCommand and blocks in StartServerCheck until the load ends.
        /// Failure sets NotConnected once. When OK, it runs CheckConnection. When inactive, it
        /// disconnects.
        /// </summary>
        private void ConnectionThreadRoutine(CancellationToken state)
        {
            var token = state;

            while (!token.IsCancellationRequested)
            {
                try
                {
                    token.ThrowIfCancellationRequested();

                    if (IsActive && State != RegistratorState.OK)
                    {
                        if (Connect())
                        {
                            // State is set to OK before the load starts, so OnClientStarted passes
                            // its first check during the load.
                            this.State = RegistratorState.OK;

                            var sender = Messenger.Sender;
                            var connCmd = new ConnectCommand();
                            connCmd.CommandType = IntellectMessages.CommandsHelper.CommandType.FromDriver;
                            connCmd.RegistratorIP = HostName;
                            connCmd.Login = Login;
                            connCmd.Password = Password;
                            connCmd.Driver = DriverConst.DriverType;
                            sender.SendCommandAsync(connCmd);
                            
                            StartServerCheck(token);
                        }
                        else if (this.State != RegistratorState.NotConnected)
                        {
                            this.State = RegistratorState.NotConnected;
                            Disconnect(false);
                            SetAllWindowsSignalStates(true);
                        }
                    }
                    else if (this.State == RegistratorState.OK)
                    {
                        CheckConnection(token);
                    }

                    // Deactivation is handled here, on the next pass, and reported as Undefined.
                    if (!IsActive && State != RegistratorState.Undefined)
                    {
                        Disconnect(true);
                    }

                    Task.Delay(5000, token).Wait(token);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is the only way out of this loop; every other exception is
                    // logged and the loop continues.
                    break;
                }
                catch (Exception exception)
                {
                    if (Parent.Messenger.EnabledDebugConsole)
                    {
                        Utils.SendDebugMessage(exception.Message + "\n" + exception.StackTrace + "\n" + exception.InnerException, NDebugColor.Red);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing if communication is already running. The task is not stored, so it can only
        /// be stopped through the token.
        /// </summary>
        private void StartCommunication()
        {
            if (_communicationTcs != null)
            {
                return;
            }

            _communicationTcs = new CancellationTokenSource();

            _ = Task.Run(() => ConnectionThreadRoutine(_communicationTcs.Token), _communicationTcs.Token);
        }

        /// <summary>
        /// Cancels, disposes and clears the source so a later StartCommunication creates a new one.
        /// The loop stops at its next check or wait.
        /// </summary>
        private void StopCommunication()
        {
            if (_communicationTcs == null)
            {
                return;
            }

            _communicationTcs.Cancel();
            _communicationTcs.Dispose();
            _communicationTcs = null;
        }

        /// <summary>
        /// Retries every 5 s until LoadServerInfo finds at least one camera, then applies the
        /// camera states. Off the driver host, it also waits up to 10 s for the client and restores
        /// windows. A client timeout throws, is logged, and the whole load repeats.
        /// </summary>
        private void LoadServerRoutine(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    token.ThrowIfCancellationRequested();

                    if (LoadServerInfo())
                    {
                        InitCamerasState();

                        if (!Messenger.IsDriverHost)
                        {
                            // Returns false when the client has not started within 10000 ms.
                            if (!Messenger.Sender.WaitForClientRun(10000, token))
                            {
                                throw new TimeoutException("Превышено время ожидание подключения к UC");
                            }

                            RestoreLastWindows(token);
                            UpdateAllWindowsSignalStates();
                        }

                        // Ends the routine after a successful load, which releases the Join in
                        // StartServerCheck.
                        break;
                    }

                    // Задержка, чтобы освободить processor
                    Task.Delay(TimeSpan.FromSeconds(5), token).Wait(token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception exception)
                {
                    if (Parent.Messenger.EnabledDebugConsole)
                    {
                        Utils.SendDebugMessage(
                            exception.Message + "\n" + exception.StackTrace + "\n" + exception.InnerException,
                            NDebugColor.Red);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the server SDK for the last event id over the HTTP server port.
        /// </summary>
        private string GetlastEventId()
        {
            return ServerSdk.GetLastEventID(HostName, HttpServerPort, Login, Password);
        }

        /// <summary>
        /// Stores the server version in both fields and rebuilds the available-camera map under a
        /// lock. Returns true only when the server listed at least one camera.
        /// </summary>
        private bool LoadServerInfo()
        {
            _productVersion = ServerSdk.GetServerVersion(HostName, Port, Login, Password);
            RegistratorVersion = _productVersion;

            List<CamInfo> loadedCams = ServerSdk.GetServerCams(HostName, Port, Login, Password);

            lock (_availableCamsInfo)
            {
                _availableCamsInfo.Clear();

                foreach (var t in loadedCams)
                {
                    try
                    {
                        // A duplicate input throws; the first entry is kept and the error is
                        // logged.
                        _availableCamsInfo.Add(t.Input, t);
                    }
                    catch (Exception exception)
                    {
                        Utils.SendDebugMessage(exception.Message + "\n", NDebugColor.Red);
                    }
                }
            }

            return loadedCams.Count > 0;
        }

        /// <summary>
        /// For each used camera, copies the state and telemetry id from the server's list. A camera
        /// missing from that list gets Undefined and a null PTZ id.
        /// </summary>
        private void InitCamerasState()
        {
            if (_usedCams == null)
            {
                throw new Exception(@"Не задан список используемых камер");
            }

            foreach (var cam in _usedCams.Values)
            {
                var item = GetAvailableCam(cam.Input);
                cam.State = item?.State ?? CameraState.Undefined;
                cam.PtzControlId = item?.TelemetryId;
            }
        }

        /// <summary>
        /// Returns null when the server did not report that input.
        /// </summary>
        public CamInfo GetAvailableCam(int input)
        {
            CamInfo cam = null;
            _availableCamsInfo?.TryGetValue(input, out cam);
            return cam;
        }

        /// <summary>
        /// Returns null for an input with no nested camera; event and window handling skip such
        /// inputs.
        /// </summary>
        public Camera GetUsedCam(int input)
        {
            Camera cam = null;
            _usedCams?.TryGetValue(input, out cam);
            return cam;
        }

        /// <summary>
        /// The send is not awaited.
        /// </summary>
        public void UpdateWindowSignalState(int input, bool isSignalLost)
        {
            var message = new SetSignalLostWindowCommand
            {
                CameraIndex = input, RegistratorIP = HostName, IsSignalLost = isSignalLost, Driver = DriverConst.DriverType
            };

            Messenger.Sender.SendCommandAsync(message);
        }

        /// <summary>
        /// Applies the same flag to every live window of this host whose camera index matches a
        /// used camera; archive windows are left alone.
        /// </summary>
        private void SetAllWindowsSignalStates(bool isSignalLost)
        {
            var openWindows = Root?.OpenWindows?.GetItems(HostName);
            if (openWindows == null)
            {
                return;
            }
            foreach (var item in openWindows.Where(x => x != null && x.Type == StoredWindowType.Live))
            {
                var cam = GetUsedCam(item.CameraIndex);
                if (cam != null)
                {
                    UpdateWindowSignalState(cam.Input, isSignalLost);
                }
            }
        }

        /// <summary>
        /// Unlike SetAllWindowsSignalStates, this takes the flag from each camera's own state, and
        /// it is true only for SignalLost.
        /// </summary>
        private void UpdateAllWindowsSignalStates()
        {
            var openWindows = Root?.OpenWindows?.GetItems(HostName);
            if (openWindows == null)
            {
                return;
            }
            foreach (var item in openWindows.Where(x => x != null && x.Type == StoredWindowType.Live))
            {
                var cam = GetUsedCam(item.CameraIndex);
                if (cam != null)
                {
                    UpdateWindowSignalState(cam.Input, cam.State == CameraState.SignalLost);
                }
                
            }
        }

        /// <summary>
        /// Live windows are reopened with OpenLive and every other type with OpenArchive on the
        /// stored item; windows for unknown cameras are skipped.
        /// </summary>
        public void RestoreLastWindows(CancellationToken token)
        {
            if (Root?.OpenWindows == null)
            {
                return;
            }

            var items = Root.OpenWindows.GetItems(HostName);

            foreach (var item in items)
            {
                {
                    var cam = GetUsedCam(item.CameraIndex);
                    if (cam != null)
                    {
                        if (item.Type == StoredWindowType.Live)
                        {
                            cam.OpenLive(false, false);
                        }
                        else
                        {
                            cam.OpenArchive(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless the registrator is OK.
        /// </summary>
        public void OnClientStarted(CancellationToken token)
        {
            if (this.State != RegistratorState.OK)
            {
                return;
            }

            // While the load thread runs, it restores the windows itself once the client is up;
            // the restore here is for a client that starts after the load.
            if (_loadServerInfoThread == null || _loadServerInfoThread.IsAlive)
            {
                return;
            }

            RestoreLastWindows(token);
        }
    }
}
