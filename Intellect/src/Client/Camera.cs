/*
 * Models one camera channel of a registrator. It tracks the camera's state, opens live and archive
 * viewer windows through the messenger, switches recording and PTZ through ServerSdk, and forwards
 * state, alarm and analytic events. State changes that send messages go through SetStateInternal.
 * That method also updates the viewer-window signal state and, on motion, arms a 3-second reset
 * timer whose callback OnMotionStateClear returns the camera to Work or Pause. RecordFragment
 * pairs StartRecord with a timer built around StopRecord. Host, credentials and ports come from
 * the parent Registrator, and screen settings come from that registrator's parent DriverDevice.
 */
using System;
using ESProm.Addons.NDebug.Common;
using Intellect.Common;
using Intellect.LocalSettings;
using Intellect.Messages;
using Intellect.Models;
using IntellectMessages;
using IntellectMessages.Messages.Commands;
using IntellectModels;

namespace Intellect.Client
{
    /// <summary>
    /// Информация о медиа потоке
    /// </summary>
    public class StreamInfo
    {
        /// <summary>
        /// Id потока
        /// </summary>
        public string StreamID { set; get; }

        /// <summary>
        /// Тип потока
        /// </summary>
        public CommandsHelper.StreamType Type { set; get; }

        /// <summary>
        /// Url потока
        /// </summary>
        public string Url { set; get; }

        /// <summary>
        /// Holds one stream description; Camera builds these with an empty stream id and the RTSP
        /// type, for both live and archive URLs.
        /// </summary>
        public StreamInfo(string streamId, string url, CommandsHelper.StreamType type)
        {
            StreamID = streamId;
            Url = url;
            Type = type;
        }
    }

    public class Camera : Device
    {
        /// <summary>
        /// Written by SetStateInternal, and also directly by OpenLive and both OpenArchive
        /// overloads after they query the server, which skips messages and SetDeviceState.
        /// </summary>
        private CameraState _state;
        /// <summary>
        /// Created with StopRecord as its callback, and RecordFragment starts or extends it. Done
        /// disposes it and sets it to null, so RecordFragment must not run after Done.
        /// </summary>
        private IntervalTimer _recordTimer;
        /// <summary>
        /// Carries a ClearState payload that OnMotionStateClear applies when the motion reset delay
        /// expires.
        /// </summary>
        private readonly IntervalTimerExtand _clearMotionTimer;
        /// <summary>
        /// Motion reset delay in milliseconds; it is used both as the timer interval and to compute
        /// the reset time stamp.
        /// </summary>
        private const int RESET_MOTION_TIMEOUT = 3000;

        /// <summary>
        /// Holds the state that _state had before its latest change. SetStateInternal uses it to
        /// detect leaving Pause or Inactive and to choose the state restored after motion.
        /// </summary>
        public CameraState PreviousState { get; private set; } = CameraState.Inactive;

        public Camera(CameraModel model, Device parent, IntDrvClass root)
            : base(model, parent, root)
        {
            Input = model.Input;
            AlarmEnabled = model.AlarmEnabled;
            RecordFragmentTime = model.ArchiveRecordTime;
            AnalyticEnabled = model.AnalyticEnabled;
            SaveEventImage = model.SaveEventImage;
            CompressEventImage = model.CompressEventImage;
            CompressImageQuality = model.CompressImageQuality;

            _state = CameraState.Inactive;
            _recordTimer = new IntervalTimer(StopRecord);
        
            _clearMotionTimer = new IntervalTimerExtand(OnMotionStateClear);
        }

        /// <summary>
        /// Обработчик обновления состояния камеры
        /// </summary>
        private void OnMotionStateClear(object state)
        {
            // The timer state is the ClearState passed in by UpdateMotionTimer; without it there
            // is nothing to apply.
            if (state == null) return;
            if (Parent == null || !Parent.IsActive) return;
            // If the camera has left Motion since the timer was armed, for example by going to
            // Error, the pending reset is dropped so it does not overwrite the newer state.
            if (State != CameraState.Motion) return; // обрабтка ложного срабатывания
            
            var clearState = (ClearState)state;
            // sendMessage is false, so the reset changes only local state, and the icon is
            // refreshed explicitly on the next line.
            SetStateInternal(clearState.State, clearState.Time, null, false);
            Messenger?.UpdateIconState(this);
        }

        /// <summary>
        /// Качество сжатия кадров аналитических событий
        /// </summary>
        public int CompressImageQuality { get; }

        /// <summary>
        /// Сжимать кадры аналитическое событий
        /// </summary>
        public bool CompressEventImage { get; }

        /// <summary>
        /// Сохранять кадры аналитике событий с камеры
        /// </summary>
        public bool SaveEventImage { get; }

        /// <summary>
        /// Включить аналитику событий
        /// </summary>
        public bool AnalyticEnabled { get; }
        
        /// <summary>
        /// Порядковый номер камеры на регистраторе
        /// </summary>
        public int Input { get; }

        /// <summary>
        /// Размер фрагмента записи
        /// </summary>
        public int RecordFragmentTime { get; }

        /// <summary>
        /// Включена ли обработка тревоги камеры
        /// </summary>
        public bool AlarmEnabled { set; get; }

        /// <summary>
        /// идентификатор управления ptz 
        /// </summary>
        public string PtzControlId { set; get; }

        /// <summary>
        /// Подключена ли ptz
        /// </summary>
        public bool IsPtz => !string.IsNullOrEmpty(PtzControlId);

        /// <summary>
        /// Состояние камеры
        /// </summary>
        public CameraState State
        {
            // Assigning State uses the current time and the ATTACH code and goes through the same
            // path as SetState, messages included.
            set { SetState(value, DateTime.Now, "ATTACH"); }
            get { return _state; }
        }

        /// <summary>
        /// Родительский регистратор
        /// </summary>
        private Registrator Dvr => (Registrator)Parent;

        /// <summary>
        /// Корневой драйвер
        /// </summary>
        private DriverDevice DriverDev => (DriverDevice)Dvr?.Parent;


        /// <summary>
        /// Окончательная деинициализация
        /// </summary>
        public override void Done()
        {
            base.Done();
            // Setting the field to null makes a repeat Done call skip disposal.
            if (_recordTimer != null)
            {
                _recordTimer?.Dispose();
                _recordTimer = null;
            }
        }

        /// <summary>
        /// Обработчик выключения драйвера
        /// </summary>
        public override void DoDone()
        {
            base.DoDone();
            // обработка сброса таймера
            if (!_clearMotionTimer.IsRunning || _clearMotionTimer.State == null) return;
            // A motion reset still pending at shutdown is resolved here: the timer is disposed so
            // it cannot fire later, and Inactive is reported with the time stamp the reset would
            // have used.
            var state = (ClearState) _clearMotionTimer.State;
            var time = state.Time;
            _clearMotionTimer.Dispose();
            SendBastionStateMsg(CameraState.Inactive, time);
        }

        public override uint GetLicenseId() => DriverConst.CamLicenseId;
        
        public string GetCameraState()
        {
            // Asks the server for this device's state by its SDN and blocks until the reply task
            // completes; OpenLive and both OpenArchive overloads parse the reply as a CameraState
            // number.
            return Messenger.SendNetRequestWithResponceAsync(NetRequestType.GetDevStateRequest, SDN.ToString(), 5000).Result;
        }

        /// <summary>
        /// Открыть трансляцию видеопотока с камеры
        /// </summary>
        /// <param name="autoclose">Автоматическая закрытие окна при отсутствии кадра</param>
        public void OpenLive(bool autoclose, bool checkState = true)
        {
            // A numeric reply replaces _state directly and moves the old value into PreviousState
            // without sending messages. If parsing fails, st is zero and _state stays as it was.
            if (int.TryParse(GetCameraState(), out var st))
            {
                PreviousState = _state;
                _state = (CameraState)st;
            }
            // No window is opened for a camera reported Inactive.
            if (st == (int)CameraState.Inactive)
            {
                return;
            }

            var tcpClient = Messenger.Sender;
            // The window opens at a fixed 100-pixel position and size. With autoclose the time
            // limit comes from the driver's screen settings; otherwise 0 is sent.
            tcpClient.SendCommandAsync(new ViewWindowVideoCommand()
            {
                CommandType = CommandsHelper.CommandType.RunWindowMediaPlayer,
                RegistratorIP = Dvr.HostName,
                Login = Dvr.Login,
                Password = Dvr.Password,
                Left = 100,
                Top = 100,
                Height = 100,
                Width = 100,
                ScreenIndex = 1,
                CameraIndex = Input,
                CameraName = Name,
                TimeLimit = autoclose ? DriverDev.ScreenSettings.AutoCloseTime : 0,
                onTop = true,
                ScreenNumberMaximized = 1,
                AspectRatio = true,
                TimeStamp = DateTime.Now,
                LiveUrl = LiveUrl,
                StreamID = "",
                StreamVideoType = CommandsHelper.StreamType.RTSP,
                Driver = DriverConst.DriverType
            });

            // Only windows without autoclose are stored, as Live entries keyed by registrator host
            // and input. SetStateInternal looks these entries up when the signal drops or returns.
            if (!autoclose)
                Root?.OpenWindows.Add(Dvr.HostName, Input, new StoredWindow
                {
                    CameraIndex = Input,
                    Type = StoredWindowType.Live,
                    Left = 100, Top = 100, Height = 100, Width = 100,
                    Time = DateTime.MinValue
                });
            // The debug line prints the stream address without the credentials that LiveUrl
            // embeds.
            if (Messenger.EnabledDebugConsole)
                Utils.SendDebugMessage("GET live URL - " + $"rtsp://{Dvr.HostName}:{Dvr.RtspPort}/{Input}", NDebugColor.Red);
        }

        /// <summary>
        /// Открыть архив камеры
        /// </summary>
        /// <param name="time">Время открытия трансляции (необходимо для сохранения состояния)</param>
        public void OpenArchive(DateTime time)
        {
            // Refreshes state from the server the same way as OpenLive.
            if (int.TryParse(GetCameraState(), out var st))
            {
                PreviousState = _state;
                _state = (CameraState)st;
            }

            if (st == (int)CameraState.Inactive)
            {
                return;
            }

            // The archive URL starts playback at the requested time; see GetArchiveStream.
            var streamInfo = GetArchiveStream(time);
            var tcpClient = Messenger.Sender;
            tcpClient.SendCommandAsync(new ViewWindowArhiveVideoCommand
            {
                CommandType = CommandsHelper.CommandType.RunWindowMediaPlayer,
                RegistratorIP = Dvr.HostName,
                Login = Dvr.Login,
                Password = Dvr.Password,
                Left = 100,
                Top = 100,
                Height = 100,
                Width = 100,
                CameraIndex = Input,
                CameraName = Name,
                TimeLimit = 666,
                StartDate = time,
                onTop = DriverDev.ScreenSettings.StayOnTop,
                ScreenNumberMaximized = DriverDev.ScreenSettings.FullScreenMonitor,
                AspectRatio = true,
                ArchiveUrl = streamInfo.Url,
                StreamID = streamInfo.StreamID,
                StreamVideoType = streamInfo.Type,
                Driver = DriverConst.DriverType
            });
            // Archive windows are always stored, with the requested time. The overload that takes
            // a StoredWindow reopens one from its saved time and geometry.
            Root?.OpenWindows?.Add(Dvr.HostName, Input, new StoredWindow
            {
                CameraIndex = Input, Type = StoredWindowType.Archive,
                Time = time, Height = 100, Width = 100, Top = 100, Left = 100
            });
            if (Messenger.EnabledDebugConsole)
                Utils.SendDebugMessage("GET live URL - " + $"rtsp://{Dvr.HostName}:{Dvr.RtspPort}/{Input}", NDebugColor.Red);
        }

        /// <summary>
        /// Включить запись камеры
        /// </summary>
        public void StartRecord()
        {
            // ServerSdk reports success as a bool. The two checks below act only when that result
            // differs from the registrator's recorded WebCon value, so a change of access state is
            // reported once rather than on every call.
            var result = ServerSdk.SetCamRecord(Dvr.HostName, Dvr.HttpScriptPort, Dvr.Login,
                Dvr.Password, true, Input, Dvr.RegistratorVersion);

            // Example: WebCon is AccessGranted and the call fails, so the registrator reports
            // AccessDenied and WebCon switches. A second failure then changes nothing.
            if (Dvr is Registrator DVR && DVR.WebCon != ScriptServerConnection.AccessDenied && !result)
            {
                (Parent as Registrator).TakeWeb1State(RegistratorState.AccessDenied);
                (Parent as Registrator).WebCon = ScriptServerConnection.AccessDenied;
            }

            if (Dvr is Registrator DV && DV.WebCon != ScriptServerConnection.AccessGranted && result)
            {
                (Parent as Registrator).TakeWeb1State(RegistratorState.AccessAllowed);
                (Parent as Registrator).WebCon = ScriptServerConnection.AccessGranted;
            }
        }

        /// <summary>
        /// Выключить запись камеры
        /// </summary>
        public void StopRecord()
        {
            // Mirrors StartRecord with recording set to false; the timer armed by RecordFragment
            // invokes this method.
            var result = ServerSdk.SetCamRecord(Dvr.HostName, Dvr.HttpScriptPort, Dvr.Login,
                Dvr.Password, false, Input, Dvr.RegistratorVersion);

            if (Dvr is Registrator DVR && DVR.WebCon != ScriptServerConnection.AccessDenied && !result)
            {
                (Parent as Registrator).TakeWeb1State(RegistratorState.AccessDenied);
                (Parent as Registrator).WebCon = ScriptServerConnection.AccessDenied;
            }
            
            if (Dvr is Registrator DV && DV.WebCon != ScriptServerConnection.AccessGranted && result)
            {
                (Parent as Registrator).TakeWeb1State(RegistratorState.AccessAllowed);
                (Parent as Registrator).WebCon = ScriptServerConnection.AccessGranted;
            }
        }

        /// <summary>
        /// Запись фрагмента
        /// </summary>
        public void RecordFragment()
        {
            // The first call starts recording and arms the timer for RecordFragmentTime seconds,
            // so 30 gives 30000 ms. Calls made while the timer runs only restart the interval, so
            // repeated triggers extend one recording instead of starting another.
            if (!_recordTimer.IsRunning)
            {
                StartRecord();
                _recordTimer.Start(RecordFragmentTime * 1000);
            }
            else
            {
                _recordTimer.ChangeInterval(RecordFragmentTime * 1000);
            }
        }

        /// <summary>
        /// Вызов пользовательского положения камеры
        /// </summary>
        /// <param name="preset">Номер положения</param>
        public void PresetCall(int preset)
        {
            // The call is ignored when there is no PTZ control id or no parent registrator.
            if (string.IsNullOrEmpty(PtzControlId) || Dvr == null) return;
            ServerSdk.SendPtzPreset(Dvr.HostName, Dvr.Port, Dvr.Login, Dvr.Password, Input,
                preset, PtzControlId, 3);
        }

        /// <summary>
        /// Выполнить команду PTZ камеры
        /// </summary>
        /// <param name="cmd">команда PTZ</param>
        public void ExecutePtzCommand(PtzCommand cmd, int ptzSpeed)
        {
            if (string.IsNullOrEmpty(PtzControlId) || Dvr == null) return;
            // Integer division scales the caller's speed down by ten: 55 becomes 5, and any value
            // below 10 becomes 0.
            var speed = ptzSpeed / 10;
            ServerSdk.SendPtzCommand(Dvr.HostName, Dvr.Port, Dvr.Login, Dvr.Password, Input, cmd,
                PtzControlId, speed);
        }

        /// <summary>
        /// Обновление таймера сброса срабатывания детектора движения
        /// Сброс срабатывания детектора движения через 3 сек
        /// </summary>
        /// <param name="state">Состояние камеры</param>
        /// <param name="time">Время сброса срабатывания детектора движения</param>
        private void UpdateMotionTimer(CameraState state, DateTime time)
        {
            // A new trigger replaces the pending payload and restarts the full delay, so the reset
            // happens 3 s after the last motion event.
            var clearState = new ClearState {Time = time, State = state};
            if (_clearMotionTimer.IsRunning)
                _clearMotionTimer.ChangeInterval(RESET_MOTION_TIMEOUT, clearState);
            else
                _clearMotionTimer.Start(RESET_MOTION_TIMEOUT, clearState);
        }

        private void SetStateInternal(CameraState state, DateTime time, string st = "ATTACH", bool sendMessage = true)
        {
            if (state == CameraState.Motion && !AlarmEnabled)
                state = CameraState.Work; // Если обработка тревоги отключена, то перевести в режим работа (иконка)
            // The viewer-window handling runs before the unchanged-state check, so it happens even
            // when the state does not change. It applies only when this process is not the driver
            // host and a Live window for this camera is stored.
            if (state == CameraState.Pause || state == CameraState.Inactive)
            {
                if(!Messenger.IsDriverHost)
                    if (Root.OpenWindows.Contains(Dvr.HostName, Input, StoredWindowType.Live))
                        Dvr.UpdateWindowSignalState(Input, true);
            }
            else if (PreviousState == CameraState.Pause || PreviousState == CameraState.Inactive)
            {
                // PreviousState is updated only further below, so here it still holds the state
                // that preceded the current _state. Coming out of Pause or Inactive restarts the
                // window's stream and clears its no-signal flag.
                if (!Messenger.IsDriverHost)
                    if (Root.OpenWindows.Contains(Dvr.HostName, Input, StoredWindowType.Live))
                    {
                        var tcpClient = Messenger.Sender;
                        tcpClient.SendCommandAsync(new RestartVideoCommand
                        {
                            CommandType = CommandsHelper.CommandType.RunWindowMediaPlayer,
                            RegistratorIP = Dvr.HostName,
                            CameraIndex = Input,
                            LiveUrl = LiveUrl,
                            StreamID = "",
                            StreamVideoType = CommandsHelper.StreamType.RTSP,
                            Driver = DriverConst.DriverType
                        });

                        Dvr.UpdateWindowSignalState(Input, false);
                    }
            }

            // Only real changes get past this line; device state, PreviousState and _state are
            // then updated in that order before any message goes out.
            if (_state == state) return;
            SetDeviceState(state);
            PreviousState = _state;
            _state = state;
            // Callers pass false for silent updates, such as the motion reset.
            if (sendMessage)
            {
                if (state == CameraState.Error)
                {
                    // The alarm type depends on the st code. An unrecognised code, including the
                    // default ATTACH, returns at once: the state is stored but no alarm is sent.
                    var at = IntellectAlarms.RecordError;
                    switch (st)
                    {
                        case "FRAME_SKIPPED":
                           at = IntellectAlarms.FrameSkipped;
                            break;
                        case "FILE_REC_ERROR":
                         at = IntellectAlarms.RecordError;
                            break;
                        case "DISC_UNMOUNT":
                          at = IntellectAlarms.UmountDisk;
                            break;
                        case "IGNORE_KEEP_NO_LESS":
                          at = IntellectAlarms.DeleteArchive;
                            break;
                        default:
                            return;
                    }
                    SendBastionAlarmMsg(at, time, null);
                }
                else if (state == CameraState.Analytic)
                {
                    // Analytic states map the st code the same way, and an unknown code sends
                    // nothing.
                    var at = IntellectAnalyticType.MdLimit;
                    switch (st)
                    {
                        case "MD_LIMIT":
                            at = IntellectAnalyticType.MdLimit;
                            break;
                        case "NEW_OBJECT":
                            at = IntellectAnalyticType.NewObject;
                            break;
                        case "BLINDING":
                            at = IntellectAnalyticType.Blinding;
                            break;
                        case "TEMPERATURE_ALARM":
                            at = IntellectAnalyticType.TemperatureAlarm;
                            break;
                        default:
                            return;
                    }
                    SendBastionAnalyticMsg(at, time, null, null);
                }
                else 
                    SendBastionStateMsg(state, time);
            }
            // Motion arms the reset timer with the state to return to and a time stamp 3000 ms
            // after the event. The state is Pause if the camera was paused before, Work otherwise:
            // motion at 10:00:00 after Work returns to Work stamped 10:00:03.
            if(state == CameraState.Motion) UpdateMotionTimer(PreviousState == CameraState.Pause ? CameraState.Pause : CameraState.Work, time.AddMilliseconds(RESET_MOTION_TIMEOUT));
        }
        
        public void SendBastionAnalyticMsg(IntellectAnalyticType eventType, DateTime time, string data, byte[] image)
        {
            // Analytic events are dropped unless analytics is enabled for this camera.
            if (!AnalyticEnabled) return;
            byte[] eventImage = null;
            // The frame is attached only when saving is enabled. It goes through Utils.ResizeJpeg
            // only when compression is on and quality is below 100: 70 is passed on as the
            // quality, while 100 keeps the original bytes.
            if (SaveEventImage && image != null)
            {
                eventImage = image;
                if (CompressEventImage && CompressImageQuality < 100) eventImage = Utils.ResizeJpeg(eventImage, CompressImageQuality);
            }
            var msg = DeviceMessageInfoList.GetMsgFor(eventType, eventImage);
            // If no message template exists for this event type, nothing is sent.
            if (msg == null) return;
            msg.Time = time;
            msg.Data = data;
            Messenger?.SendMessage(this, msg);
        }

        public void SendBastionAlarmMsg(IntellectAlarms eventType, DateTime time, string data)
        {
            // Alarm messages are gated by the same AnalyticEnabled flag as analytic ones.
            if (!AnalyticEnabled) return;
            var msg = DeviceMessageInfoList.GetMsgFor(eventType);
            if (msg == null) return;
            msg.Time = time;
            msg.Data = data;
            Messenger?.SendMessage(this, msg);
        }

        public void SetState(CameraState state, DateTime time, string st = "ATTACH", bool sendBsgMessage = true)
        {
            // Public entry point to SetStateInternal; the State setter also ends up here.
            SetStateInternal(state, time, st, sendBsgMessage);
        }

        /// <summary>
        /// Открыть архив камеры
        /// </summary>
        public void OpenArchive(StoredWindow wndw)
        {
            // Refreshes state from the server like the other open methods. Unlike the time-based
            // overload, it reuses the stored window's geometry with ApplyPosition and does not
            // store the window again.
            if (int.TryParse(GetCameraState(), out var st))
            {
                PreviousState = _state;
                _state = (CameraState)st;
            }

            if (st == (int)CameraState.Inactive)
            {
                return;
            }

            var streamInfo = GetArchiveStream(wndw.Time);
            var tcpClient = Messenger.Sender;
            tcpClient.SendCommandAsync(new ViewWindowArhiveVideoCommand
            {
                CommandType = CommandsHelper.CommandType.RunWindowMediaPlayer,
                RegistratorIP = Dvr.HostName,
                Login = Dvr.Login,
                Password = Dvr.Password,
                Left = wndw.Left,
                Top = wndw.Top,
                Height = wndw.Height,
                Width = wndw.Width,
                CameraIndex = Input,
                CameraName = Name,
                StartDate = wndw.Time,
                onTop = DriverDev.ScreenSettings.StayOnTop,
                ScreenNumberMaximized = DriverDev.ScreenSettings.FullScreenMonitor,
                AspectRatio = true,
                ApplyPosition = true,
                ArchiveUrl = streamInfo.Url,
                StreamID = streamInfo.StreamID,
                Driver = DriverConst.DriverType
            });
        }

        /// <summary>
        /// Ссылка на трансляцию камеры
        /// </summary>
        public string LiveUrl => $"rtsp://{Dvr.Login}:{Dvr.Password}@{Dvr.HostName}:{Dvr.RtspPort}/{Input}";

        /// <summary>
        /// Получение url-строки видеопотока архива камеры
        /// </summary>
        /// <param name="time">Время запрашиваемого потока</param>
        public StreamInfo GetArchiveStream(DateTime time)
        {
            // Embeds the registrator login and password, the camera input, and the start time
            // formatted as year.month.day-hours:minutes:seconds on a 24-hour clock. The stream id
            // is left empty.
            var url = $"rtsp://{Dvr.Login}:{Dvr.Password}@{Dvr.HostName}:{Dvr.RtspPort}/archive?id={Input}&time_begin={time.ToString("yyyy.MM.dd-HH:mm:ss")}";
            return new StreamInfo("", url, CommandsHelper.StreamType.RTSP);
        }

        /// <summary>
        /// Получение url-строки видеопотока камеры
        /// </summary>
        public StreamInfo GetLiveStream() => new StreamInfo("", LiveUrl, CommandsHelper.StreamType.RTSP);

        ///класс для сброса
        internal class ClearState
        {
            /// <summary>
            /// Payload of the motion reset timer: the state to restore and the time stamp to report
            /// with it.
            /// </summary>
            public DateTime Time { get; set; }
            public CameraState State { get; set; }
        }
    }
}
