/*
 * Represents one Domination server as a registrator. It owns the NetVideo connection, builds one
 * DominationCamera per server channel, keeps live streams keyed by stream index, and maps numbered
 * macros to user automation events. Static helpers take a host and a driver entity, look the
 * registrator up under a lock shared by every instance, and forward to the instance only when it
 * is a DominationServer. Callers construct the object, connect with ConnectAsync or Connect, then
 * call Initialize, which builds cameras, subscribes them to signal changes and loads the
 * automation map, in that order. The archive window and ArchiveLockObj are shared with the
 * cameras.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using NetVideo;
using Universal.BaseTypes.Enums;
using Universal.Common;
using DeviceInfo = Universal.BaseTypes.Common.DeviceInfo;
using CamInfo = Universal.BaseTypes.Common.CamInfo;

namespace Domination.Module.Logics {
    /// <summary>
    ///     Обертка для работы с Domination камерами
    /// </summary>
    public class DominationServer : IRegistrator, IExecuteUserAction {
        /// <summary>
        /// Initialize sets this, and ExecuteAction retries the load while it is false.
        /// </summary>
        private bool _isAutomationInit;

        public IClientContext Context { get; private set; }
        /// <summary>
        /// Maps the leading number of a macro name to the user event bound to that macro; access is
        /// guarded by locking the dictionary itself.
        /// </summary>
        private readonly Dictionary<int, UserAutomationEvent> _automationMap = new Dictionary<int, UserAutomationEvent>();

        /// <summary>
        /// Public so that DominationCamera can lock on it while reading or replacing ArchiveWindow.
        /// </summary>
        public readonly object ArchiveLockObj = new object();

        private readonly ushort _port;
        
        public ConnectionState State { get; set; } = ConnectionState.NotConnected;

        public DateTime DateTimeStamp { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Only builds the NetVideo server and the archive stream; no connection is made until
        /// ConnectAsync.
        /// </summary>
        public DominationServer(IClientContext context, string serverHost, ushort serverPort, string serverUserName, string serverPassword, DriverType driverType) {
            IPAddress = serverHost;
            Login = serverUserName;
            Password = serverPassword;
            Context = context;
            _port = serverPort;
            Server = new NetVideoServer(IPAddress, _port);
            ArchiveStream = new DominationArchiveStream(Server, context.DecoderAdapter);
            Driver = driverType;
        }

        public async Task<bool> ConnectAsync() {
            Server.SetCredentials(Login, Password);

            var result = false;

            // The token source cancels after 5000 ms, which bounds the connect attempt.
            using (var cts = new CancellationTokenSource(5000)) {
                try {
                    State = ConnectionState.Connecting;

                    // A server that is already connected skips the connect call and is reported as
                    // Available.
                    if(!Server.IsConnected) {
                        await Server.ConnectAsync(cts.Token);
                    }

                    result = true;
                    State = ConnectionState.Available;
                } catch (TaskCanceledException) {
                    State = ConnectionState.NotConnected;
                } catch (UnauthorizedAccessException) {
                    State = ConnectionState.LoginError;
                } catch(SocketException) {
                    State = ConnectionState.Unreachable;
                } catch (Exception) {
                    State = ConnectionState.Unreachable;
                }
            }

            var tcs = new TaskCompletionSource<bool>();
            tcs.SetResult(result);
            return tcs.Task.Result;
        }

        
        /// <summary>
        /// Shared by all cameras of this server, and read and written under ArchiveLockObj.
        /// </summary>
        public IVideoWindow ArchiveWindow { get; set; }
        /// <summary>
        /// Keyed by the stream index requested by the screen, not by channel id.
        /// </summary>
        private readonly Dictionary<int, DominationLiveStream> _dominationLiveStreams = new Dictionary<int, DominationLiveStream>();
        private readonly List<DominationCamera> _cameras = new List<DominationCamera>();
        public NetVideoServer Server { get; }

        public ICamera GetCameraById(string id) {
            // A non-numeric id returns null; "3" looks up the camera whose CameraIndex is 3.
            if (!int.TryParse(id, out var channelId))
                return null;

            return GetCameraByIndex(channelId);
        }

        public void Dispose() {
            // Cameras are disposed first, which detaches their channel handlers and closes their
            // PTZ sessions, before the server connection is closed.
            lock (_cameras) {
                foreach (var cam in _cameras) {
                    cam?.Dispose();
                }
                _cameras.Clear();
            }

            Server?.Close();
            lock(_automationMap) {
                _automationMap.Clear();
            }
            Context = null;
        }


        public DominationArchiveStream ArchiveStream { get; }

        /// <summary>
        /// Static, so lookups through the driver entity are serialized across all DominationServer
        /// instances.
        /// </summary>
        static readonly object RegistratorsLockObj = new object();

        /// <summary>
        ///     Доступна ли камера.
        /// </summary>
        /// <param name="serverHost">Ip или hostname сервера Domination</param>
        /// <param name="channelId">Id канала</param>
        /// <param name="provider">Драйвер юниверсала с таким Domination.</param>
        /// <returns></returns>
        public static bool CheckChannelAvailable(string serverHost, int channelId, IDriverEntityServerType provider) {
            // Example: with four channels, ids 0 to 3 pass the range check and id 4 returns false;
            // a host registered with another registrator type also returns false.
            bool isAvailable = false;

            lock (RegistratorsLockObj) {
                var registrator = provider.Registrators.GetEntity(serverHost);

                if (!(registrator is
                          DominationServer)) {
                    // несуществующий регистратор или тип регистратора не Domination.
                    return false;
                }

                var server = (registrator as DominationServer).Server;


                if (server != null) {
                    isAvailable = channelId < server.Channels.Count && server.Channels[channelId].IsEnabled;
                }
            }

            return isAvailable;
        }

        /// <summary>
        ///     Доступен ли суб поток камеры.
        /// </summary>
        /// <param name="serverHost">Ip или hostname сервера Domination</param>
        /// <param name="channelId">Id канала</param>
        /// <param name="provider">Драйвер юниверсала с таким Domination.</param>
        /// <returns></returns>
        public static bool CheckSubstreamAvailable(string serverHost, int channelId, IDriverEntityServerType provider) {
            // Runs the same checks as CheckChannelAvailable, plus HasSubstream on the channel.
            bool isAvailable = false;

            lock (RegistratorsLockObj) {
                var registrator = provider.Registrators.GetEntity(serverHost);

                if (!(registrator is
                          DominationServer domRegistrator)) {
                    // несуществующий регистратор или тип регистратора не Domination.
                    return false;
                }

                var server = domRegistrator.Server;

                if (server != null) {
                    isAvailable = channelId < server.Channels.Count && server.Channels[channelId].IsEnabled &&
                                  server.Channels[channelId].HasSubstream;
                }
            }

            return isAvailable;
        }

        /// <summary>
        ///     Старт проигрывания прямого потока прямого
        /// </summary>
        /// <param name="serverHost">Ip или hostname сервера Domination</param>
        /// <param name="channelId">Id канала</param>
        /// <param name="subStream">Суб-поток?</param>
        /// <param name="streamInx">Идентификатор запрашиваемого потока</param>
        /// <param name="provider">Драйвер юниверсала с таким Domination. device?</param>
        public static bool LiveStreamStart(string serverHost, int channelId, bool subStream, int streamInx, IDriverEntityServerType provider) {
            // Returns false when the host has no Domination registrator; otherwise it returns the
            // instance method's result.
            var result = false;

            lock (RegistratorsLockObj) {
                var registrator = provider.Registrators.GetEntity(serverHost);

                if (registrator is
                    DominationServer domRegistrator) {
                    result = domRegistrator.LiveStreamStart(channelId, subStream, streamInx);
                }
            }

            return result;
        }

        /// <summary>
        ///     Получить DominationLiveStream
        /// </summary>
        /// <param name="serverHost">Ip или hostname сервера Domination</param>
        /// <param name="streamInx">Идентификатор запрашиваемого потока</param>
        /// <param name="provider">Драйвер юниверсала с таким Domination.</param>
        public static DominationLiveStream GetLiveStream(string serverHost, int streamInx, IDriverEntityServerType provider) {
            // Returns null for an unknown host, another registrator type or an unknown stream
            // index.
            lock (RegistratorsLockObj) {
                var registrator = provider.Registrators.GetEntity(serverHost);

                return registrator is
                    DominationServer domRegistrator
                    ? domRegistrator?.GetLiveStream(streamInx)
                    : null;
            }
        }

        /// <summary>
        ///     Получить DominationLiveStream
        /// </summary>
        /// <param name="streamInx">Идентификатор запрашиваемого потока.</param>
        private DominationLiveStream GetLiveStream(int streamInx) {
            DominationLiveStream stream = null;

            lock (_dominationLiveStreams) {
                // TryGetValue leaves stream null when the index is absent.
                _dominationLiveStreams.TryGetValue(streamInx, out stream);
            }

            return stream;
        }


        /// <summary>
        ///     Старт проигрывания прямого потока прямого
        /// </summary>
        /// <param name="channelId">Id канала</param>
        /// <param name="subStream">Суб-поток?</param>
        /// <param name="streamInx">Идентификатор запрашиваемого потока.</param>
        private bool LiveStreamStart(int channelId, bool subStream, int streamInx) {
            if (Server == null) {
                return false;
            }

            // An unknown or disabled channel is rejected before the stream table is touched.
            if (channelId >= Server.Channels.Count || !Server.Channels[channelId].IsEnabled) {
                return false;
            }


            lock (_dominationLiveStreams) {
                DominationLiveStream stream;

                /*
                 * Если патока с индексом streamInx - существует.
                 * То получить текущий (уже работающий)
                 */
                if (_dominationLiveStreams.ContainsKey(streamInx)) {
                    // An existing entry is reused as it is, even if it was created for a different
                    // channelId, and StreamStart is called on it again.
                    stream = _dominationLiveStreams[streamInx];
                }
                else //Если потока с индексом streamInx - не существует. То создать этот поток
                {
                    // A new stream is built for the requested channel and registered before it
                    // starts.
                    stream = new DominationLiveStream(this, channelId);
                    _dominationLiveStreams.Add(streamInx, stream);
                }

                // Called for both reused and new streams, inside the dictionary lock.
                stream.StreamStart(subStream, streamInx);
            }

            return true;
        }

        /// <summary>
        ///     Остановка трансляции прямого видеопотока камеры
        /// </summary>
        /// <param name="serverHost">Ip или hostname сервера Domination</param>
        /// <param name="streamInx">Идентификатор потока, который нужно остановить</param>
        /// <param name="provider">Драйвер юниверсала с таким Domination.</param>
        public static void LiveStreamStop(string serverHost, int streamInx, IDriverEntityServerType provider) {
            lock (RegistratorsLockObj) {
                var registrator = provider.Registrators.GetEntity(serverHost);

                if (registrator is
                    DominationServer domRegistrator) {
                    domRegistrator.LiveStreamStop(streamInx);
                }
            }
        }
        private void LiveStreamStop(int streamInx) {
            // Unknown indices are ignored; a known stream is removed from the table before it is
            // disposed, all under the dictionary lock.
            lock (_dominationLiveStreams) {
                if (!_dominationLiveStreams.ContainsKey(streamInx)) {
                    return;
                }

                var stream = _dominationLiveStreams[streamInx];
                _dominationLiveStreams.Remove(streamInx);

                stream.Dispose();
            }
        }


        private List<DominationCamera> GetCameras() {
            // Builds a fresh camera per channel without storing it; each new camera turns on
            // detector notifications on its channel in its constructor.
            var res = Server.Channels.Select(k => new DominationCamera(
                new DeviceInfo {
                    Name = k.Name ?? string.Empty,
                    Index = k.ChannelID,
                    Password = Password,
                    Login = Login,
                    Ip = IPAddress,
                    Driver = Driver
                },
                k,
                this,
                Context)).ToList();

            return res;
        }


        private void InitCameras() {
            // Old cameras are disposed through Context.Dispatcher.Invoke, with errors logged
            // rather than thrown, before the list is cleared and refilled from the current
            // channels.
            if (_cameras.Count > 0) {
                Context.Dispatcher.Invoke(() => {
                    try {
                        _cameras.ForEach(x => x?.Dispose());
                    }
                    catch (Exception e) {
                        Context.Logger.WriteEntry(e.Message + e.StackTrace + e.InnerException);
                    }
                });
            }

            lock (_cameras) {
                _cameras?.Clear();

                foreach (var channel in Server.Channels) {
                    var name = channel.Name ?? String.Empty;
                    var info = new DeviceInfo {
                        Name = name,
                        Index = channel.ChannelID,
                        Password = Password,
                        Login = Login,
                        Ip = IPAddress,
                        Driver = Driver
                    };

                    _cameras?.Add(new DominationCamera(info, channel, this, Context));
                }
            }
        }
        private void InitSubscription() {
            lock (_cameras) {
                // Turns on signal-change handling for every camera, so changes to channel
                // IsSignalLost and IsEnabled become Online or Offline states.
                _cameras?.ForEach(x => x?.SubscribeSignalChanged(true));
            }
        }

        #region Implementation of IRegistrator

        public bool IsSupportStringId => false;

        /// <summary>
        /// Возвращает информацию о камерах зарегистрированных на Domination-сервере
        /// </summary>
        public CamInfo[] GetCamerasInfo(bool fromServer) {
            lock (_cameras) {
                // When fromServer is true, the channels are read anew through GetCameras instead
                // of from the cached list. Connected is the inverse of signal loss, and Enabled
                // needs the channel enabled and able to read archive or realtime video. IsPtz is
                // true for any protocol other than DOM_NONE.
                return (fromServer ? GetCameras() : _cameras)
                        .Select(cam => new CamInfo(cam.Name, cam.CameraIndex) {
                    Connected = !cam.Channel.IsSignalLost,
                    Enabled = cam.Channel.IsEnabled && (cam.Channel.CanReadArchive || cam.Channel.CanRealtimeVideo),
                    IsPtz = cam.Channel.Ptz.IPPtz != PTZProtocol.Values.DOM_NONE
                })
                    .ToArray();
            }
        }

        /// <summary>
        /// Устанавливает флаг окна "всегда поверх других" для всех окон на Domination-камерах 
        /// </summary>
        public void SetWindowsVideoTopMost(bool top) {
            lock (_cameras) {
                foreach (var cam in _cameras) {
                    // Each camera applies the flag to its own windows, and only the owner of the
                    // shared archive window changes that window.
                    cam.SetTopMost(top);
                }
            }
        }

        /// <summary>
        ///     Устанавливает соотношение сторон (4:3 или 16:9) для всех окон на Domination-камерах
        /// </summary>
        /// <param name="ratio">true - 16:9, false - 4:3</param>
        public void SetAspectRatio(bool ratio) {
            lock (_cameras) {
                foreach (var cam in _cameras) {
                    cam.SetAspectRatio(ratio);
                }
            }
        }

        /// <summary>
        ///     Показывает/скрывает окна с видео
        /// </summary>
        /// <param name="visible"></param>
        public void ShowCameras(bool visible) {
            if (_cameras?.Count < 1) {
                return;
            }

            // Both live and archive windows of every camera are shown or hidden; each camera skips
            // an archive window it does not own or one already in the requested state.
            lock (_cameras) {
                foreach (var cam in _cameras) {
                    if (visible) {
                        cam?.ShowWindow(WindowType.Live);
                        cam?.ShowWindow(WindowType.Archive);
                    } else {
                        cam?.HideWindow(WindowType.Live);
                        cam?.HideWindow(WindowType.Archive);
                    }
                }
            }
        }

        /// <summary>
        ///     Закрыть все окна видеопотока по данной камере на данном реигстраторе.
        /// </summary>
        public void CloseAllCameras(bool rememberWindows) {
            if (_cameras?.Count < 1) {
                return;
            }

            lock (_cameras) {
                // Each camera closes its archive window if it owns it, then closes its live
                // window.
                foreach (var cam in _cameras) {
                    cam?.CloseArchiveAll(rememberWindows);
                    cam?.CloseLive(rememberWindows);
                }
            }
        }

        /// <summary>
        /// Returns the first camera whose CameraIndex matches, or null when none matches or no
        /// cameras have been built yet.
        /// </summary>
        public ICamera GetCameraByIndex(int index) {
            if (_cameras == null || _cameras.Count == 0) {
                return null;
            }
            else {
                return _cameras.FirstOrDefault(c => c.CameraIndex == index);
            }
        }

        public void Initialize() {
            // Order matters, because subscriptions are made on the cameras built in the step
            // before.
            InitCameras();
            InitSubscription();
            _isAutomationInit = InitAutomationMap();
        }

        public bool IsAvailable() {
            return Server.IsConnected;
        }

        public bool SetDateTime() {
            throw new NotImplementedException();
        }

        public string Login { get; set; }

        public string Password { get; set; }

        public string IPAddress { get; set; }

        public DateTime DateTime {
            // Gives the server time shifted by its offset while connected, and DateTime.MinValue
            // otherwise; cameras stamp their state changes with this value.
            get { return Server.IsConnected ? Server.Time.Add(Server.TimeOffset): DateTime.MinValue; }
            set { throw new NotImplementedException($"Не реализована установка времени сервера "); }
        }

        public void SubscribeEvents(int cameraIndex, bool enabled, SubscribeType type) {
            // Camera indices that are unknown, or that resolve to another camera type, are
            // ignored.
            if (!(GetCameraByIndex(cameraIndex) is DominationCamera cam)) {
                return;
            }
            switch (type) {
                case SubscribeType.Analytics:
                    cam.SubscribeAnalytics(enabled);
                    break;
                case SubscribeType.MotionDetection:
                    cam.SubscribeMotionDetect(enabled);
                    break;
                case SubscribeType.SignalLoss:
                    cam.SubscribeSignalChanged(enabled);
                    break;
            }
        }

        public DriverType Driver { get; }

        #endregion

        #region Implementation of IRegistratorConnectionControl

        public bool Connect() {
            // Blocks the calling thread on ConnectAsync until it completes or its 5000 ms token
            // cancels it.
            return ConnectAsync().Result;
        }

        #endregion

        public static DominationServer GetRegistrator(string ipAdress, IDriverEntityServerType entity) {
            // Returns null when the host is unknown or registered with another type.
            return entity.Registrators.GetEntity(ipAdress) as DominationServer;
        }

        public bool ExecuteAction(int index) {
            // Returns false without raising anything when the server is not connected.
            if (Server == null || !Server.IsConnected) {
                return false;
            }
            if (!_isAutomationInit) {
                _isAutomationInit = InitAutomationMap();
            }

            UserAutomationEvent evt;

            lock (_automationMap) {
                // An unknown id throws KeyNotFoundException rather than returning false.
                if (!_automationMap.TryGetValue(index, out evt)) {
                    throw new KeyNotFoundException($"В списке нет событий с указанным ID {index}");
                }
            }

            Server.Automation.RaiseUserEvent(evt);

            return true;
        }

        private bool InitAutomationMap(CancellationToken token = default) {
            //получим все пользовательские события
            var eventsCollection = Server.Automation.GetAllEventsAsync(token).Result;
            
            // An empty event or macro collection returns false before the map is cleared, so the
            // previous map stays in place.
            if (eventsCollection?.Count < 1) {
                return false;
            }

            //получим все макросы
            var macrosCollection = Server.Automation.GetAllMacrosAsync(token).Result;

            if (macrosCollection?.Count < 1) {
                return false;
            }

            lock(_automationMap) {
                _automationMap.Clear();
                //для корректного макроса попробуем получить ID как число; проверим что это пользовательское событие
                foreach(var macro in macrosCollection) {
                    // Only the leading digits count: "12 Gate" maps to 12, while "Gate 12" has no
                    // leading digits and is skipped, as is a digit run too long for int.TryParse.
                    if(macro?.Name != null
                        && Regex.IsMatch(macro.Name, @"^[0-9]+")
                        && int.TryParse(Regex.Match(macro.Name, @"^[0-9]+").Value, out var id)) {
                        // The event is the first user event whose MacrosID equals the macro's ID;
                        // a macro with no such event is skipped.
                        var evt = eventsCollection.UserEvents?.FirstOrDefault(e => macro.ID == e.MacrosID);

                        if(evt != null && !_automationMap.ContainsKey(id)) {
                            // On a duplicate id, e.g. two macros named "5 A" and "5 B",
                            // the first mapped event is kept.
                            _automationMap.Add(id, evt);
                        }
                    }
                }

                // Returns true when at least one macro was mapped; ExecuteAction keeps retrying
                // the load while this is false.
                return _automationMap.Count >= 1;
            }
        }
    }
}
