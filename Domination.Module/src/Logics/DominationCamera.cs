/*
 * Wraps one NetVideo channel as a camera of its parent DominationServer. It turns channel events
 * into camera states or analytic commands, and it drives PTZ and the archive window. Each
 * Subscribe method attaches or detaches one channel handler and keeps a flag, so repeated calls do
 * not stack handlers; StopEvents and Dispose detach all three. PTZ calls go through one
 * PtzSessionAdapter that opens a session on demand. The archive members share a single window
 * stored on the parent server and guarded by its ArchiveLockObj; most of them act only when that
 * window's CameraIndex equals this camera's ChannelID, so a server-wide loop over all cameras
 * touches the window once.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using NetVideo;
using NetVideo.Messaging;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands.Output;

namespace Domination.Module.Logics {
    public class DominationCamera : Camera, IPtzCamera {
        /// <summary>
        /// Each flag records whether the matching channel handler is attached, and the Subscribe
        /// methods compare against it so that calling them again has no effect.
        /// </summary>
        private bool _signalLostSubscribed;
        private bool _analyticSubscribed;
        private bool _motionSubscribed;

        public NetVideoChannel Channel { get; }

        /// <summary>
        /// The parent is cast with as, so this is null for a parent of any other type.
        /// </summary>
        public DominationServer Server => _parent as DominationServer;

        /// <summary>
        /// Holds the PTZ session helper across calls; only Dispose sets it to null.
        /// </summary>
        private PtzSessionAdapter _ptzAdapter;

        /// <summary>
        ///     Конструктор камеры.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="channel"></param>
        /// <param name="registrator"></param>
        /// <param name="context"></param>
        public DominationCamera(DeviceInfo info, NetVideoChannel channel, IRegistrator registrator, IClientContext context) : base(info, registrator, context) {
            // Detector notifications are turned on at construction, whether or not motion
            // subscription is turned on later.
            Channel = channel;
            // Включить регистрацию детектора
            // Включить или перерегистрировать регистрацию на детекторы.
            channel.DetectorNotifications = DetectorSubscriptionMode.Enable;

            _ptzAdapter = new PtzSessionAdapter(context.Logger);
        }

        /// <summary>
        /// Does the same setup as the constructor above, but builds the base without a registrator.
        /// </summary>
        public DominationCamera(NetVideoChannel channel, DeviceInfo info, IClientContext context) : base(info, context) {
            Channel = channel;
            // Включить регистрацию детектора
            // Включить или перерегистрировать регистрацию на детекторы.
            channel.DetectorNotifications = DetectorSubscriptionMode.Enable;

            _ptzAdapter = new PtzSessionAdapter(context.Logger);
        }

        /// <summary>
        ///     ClientContext.Logger не может быть null
        /// </summary>
        public ILogger Logger => ClientContext?.Logger;

        /// <summary>
        /// Example: two calls with true attach Channel_DetectorSignal once, because the second call
        /// sees _motionSubscribed already true and returns; a call with false when nothing is
        /// attached likewise does nothing.
        /// </summary>
        public void SubscribeMotionDetect(bool enable) {
            if (enable == _motionSubscribed) {
                return;
            }

            if (enable) {
                Channel.DetectorSignal += Channel_DetectorSignal;
                _motionSubscribed = true;
            } else {
                Channel.DetectorSignal -= Channel_DetectorSignal;
                _motionSubscribed = false;
            }
        }

        /// <summary>
        /// Uses the same flag-guarded pattern as SubscribeMotionDetect, for the VideoAnalytics
        /// event.
        /// </summary>
        public void SubscribeAnalytics(bool enable) {
            if (enable == _analyticSubscribed) {
                return;
            }

            if (enable) {
                Channel.VideoAnalytics += Channel_VideoAnalytics;
                _analyticSubscribed = true;
            } else {
                Channel.VideoAnalytics -= Channel_VideoAnalytics;
                _analyticSubscribed = false;
            }
        }

        /// <summary>
        /// Attaches the PropertyChanged handler that maps channel signal and enable state to Online
        /// or Offline; DominationServer.InitSubscription turns this on for every camera.
        /// </summary>
        public void SubscribeSignalChanged(bool enable) {
            if (enable == _signalLostSubscribed) {
                return;
            }

            if (enable) {
                Channel.PropertyChanged += ChannelOnPropertyChanged;
                _signalLostSubscribed = true;
            } else {
                Channel.PropertyChanged -= ChannelOnPropertyChanged;
                _signalLostSubscribed = false;
            }
        }

        /// <summary>
        /// Forwards each analytics packet as an AnalyticDetectorCommand. The command carries this
        /// camera's index, the parent's IP address and driver, a new Guid and the messenger's next
        /// message id, and the packet's event type is cast to int.
        /// </summary>
        private void Channel_VideoAnalytics(object sender, VideoAnalyticsPacket pack) {
            try {
                ClientContext.Messager.SendCommand(new AnalyticDetectorCommand {
                        CameraIndex = CameraIndex,
                        RegistratorIP = _parent.IPAddress,
                        Data = pack.Description,
                        Time = pack.Timestamp,
                        EventType = (int)pack.EventType
                    },
                    Guid.NewGuid(),
                    ClientContext.Messager.NextMsgId,
                    _parent.Driver);
            } catch (Exception ex) {
                // The exception is logged and not rethrown, so a failing send does not propagate
                // into the channel's event raiser.
                Logger?.WriteEntry(ex.Message + ex.StackTrace + ex.InnerException);
            }
        }

        private void Channel_DetectorSignal(object sender, EventArgs e) {
            try {
                // Every detector signal is reported as MotionDetection_Started, stamped with the
                // parent server's time; nothing here sets a stopped state.
                SetState(CameraStateEvent.MotionDetection_Started, _parent.DateTime);
            } catch (Exception ex) {
                Logger?.WriteEntry(ex.Message + ex.StackTrace + ex.InnerException);
            }
        }

        private void ChannelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args) {
            try {
                // Only these two property names are handled; any other change is ignored.
                switch (args.PropertyName) {
                    case "IsSignalLost":
                        // Signal loss alone decides the state here, and IsEnabled is not
                        // consulted.
                        SetState(((NetVideoChannel)sender).IsSignalLost ? CameraStateEvent.Offline : CameraStateEvent.Online, _parent.DateTime);
                        break;
                    // Online needs the channel both enabled and with signal; enabled with the
                    // signal lost, or disabled with the signal present, both give Offline.
                    case "IsEnabled":
                        var enabled = ((NetVideoChannel)sender).IsEnabled;
                        var lost = ((NetVideoChannel)sender).IsSignalLost;
                        SetState(enabled && !lost ? CameraStateEvent.Online : CameraStateEvent.Offline, _parent.DateTime);
                        break;
                }
            } catch (Exception e) {
                Logger?.WriteEntry(e.Message + e.StackTrace + e.InnerException);
            }
        }

        /// <summary>
        /// Detaches all three handlers; each call does nothing if its handler was never attached.
        /// </summary>
        public void StopEvents() {
            SubscribeSignalChanged(false);
            SubscribeMotionDetect(false);
            SubscribeAnalytics(false);
        }

        public void GoToPtzPreset(int index) {
            // The session is opened on demand, and if TryOpenSession fails the preset request is
            // dropped without an error.
            if(_ptzAdapter.TryOpenSession(Channel)) {
                _ptzAdapter.GoToPosition(index);
            }
        }

        public void ExecutePtzCommand(PtzCommand command, int speed) {
            // Follows the same open-then-act pattern as GoToPtzPreset; nothing here closes the
            // session, which is left to ClosePtzSession and Dispose.
            if(_ptzAdapter.TryOpenSession(Channel)) {
                _ptzAdapter.ExecutePtzCommand(command, speed);
            }
        }

        public void ClosePtzSession() {
            _ptzAdapter.CloseSession();
        }


        /// <summary>
        ///     Открывает окно с архивом.
        /// </summary>
        /// <param name="parameters">Параметры открываемого окна</param>
        /// <param name="streamInfo">Информация о потоке камеры</param>
        public override void OpenArchive(VideoWindowParams parameters, StreamInfo streamInfo) {
            // There is one archive window per server: the first call creates and stores it, and
            // later calls from any camera reuse it and restart it on this camera.
            IVideoWindow archiveWindow = null;

            lock (((DominationServer)_parent).ArchiveLockObj) {
                // Если еще не было открытого окна архива, открываем новое
                if (((DominationServer)_parent).ArchiveWindow == null) {
                    ((DominationServer)_parent).ArchiveWindow = archiveWindow = ClientContext.WindowsProvider.CreateArchiveWindow(ClientContext, RegistratorIP, CameraIndex, Login, Password, parameters, streamInfo);
                }
                // Иначе - если окно уже существует - закрываем его и открываем на новой камере
                else {
                    archiveWindow = ((DominationServer)_parent).ArchiveWindow;

                    // Закрываем все дочерние окна
                    archiveWindow.SendCloseCommand(WindowType.Archive, rememberWindows: false);

                    // Only the screen, camera name and on-top flag come from the new parameters;
                    // the rest of the current window parameters are kept.
                    var oldparams = archiveWindow.GetWindowParams();
                    oldparams.ScreenNumberMaximized = parameters.ScreenNumberMaximized;
                    oldparams.CameraName = parameters.CameraName;
                    oldparams.OnTop = parameters.OnTop;
                    archiveWindow.SetWindowParams(oldparams, true);

                    // Restarts playback at the requested time on this camera and stream.
                    archiveWindow.RestartArchive(RegistratorIP, parameters.Time, this as ICamera, parameters, streamInfo);
                }

                // Runs for both the newly created and the reused window.
                archiveWindow.Show();
                archiveWindow.Activate();

                // The top-most update is queued on the thread pool and not awaited, so it can run
                // after the lock is released.
                Task.Run(() => SetTopMost(archiveWindow, parameters.OnTop));
            }
        }


        public override void CloseArchiveAll(bool rememberWindows) {
            base.CloseArchiveAll(rememberWindows);

            lock (Server.ArchiveLockObj) {
                var awnd = Server.ArchiveWindow;
                // Only the camera whose channel currently owns the shared window closes it.
                if (awnd == null || awnd.CameraIndex != Channel.ChannelID) {
                    return;
                }
                // The server reference is cleared before children are disposed and the window is
                // closed, so later callers under ArchiveLockObj see no window.
                Server.ArchiveWindow = null;

                // ChildDisposed guards against disposing the children twice.
                if (!awnd.ChildDisposed) {
                    awnd.DisposeChilds();
                }

                awnd.Close(rememberWindows);
            }
        }

        public override void CloseArchive(bool closeWindow, IVideoWindow archiveWindow) {
            base.CloseArchive(closeWindow, archiveWindow);

            lock (Server.ArchiveLockObj) {
                // Unlike the neighbouring methods, this one does not check channel ownership. It
                // compares the given window with the stored one using Equals and clears the
                // reference only when they match.
                if (Server.ArchiveWindow == null
                    || archiveWindow == null) return;

                //Если вычищаем архив из нашей камеры - обнуляем
                if (Server.ArchiveWindow.Equals(archiveWindow)) {
                    Server.ArchiveWindow = null;
                }
            }
        }

        /// <summary>
        /// Устанавливает соотношение сторон (4:3 или 16:9)
        /// </summary>
        /// <param name="ratio">true - 16:9, false - 4:3</param>
        public override void SetAspectRatio(bool ratio) {
            // Applies only when this camera's channel owns the shared window;
            // DominationServer.SetAspectRatio calls this for every camera, so only the owner acts.
            lock (Server.ArchiveLockObj) {
                if (Server.ArchiveWindow == null
                    || Server.ArchiveWindow.CameraIndex != Channel.ChannelID) {
                    return;
                }

                Server.ArchiveWindow.SetAspectRatio(ratio);
            }
        }

        /// <summary>
        ///     Устанавливает дату/время в окне.
        /// </summary>
        /// <param name="dateTime">Устанавливаемое время.</param>
        public override void SetArchiveTime(DateTime dateTime) {
            // Uses the same ownership check as SetAspectRatio, so other cameras leave the archive
            // time alone.
            lock (Server.ArchiveLockObj) {
                if (Server.ArchiveWindow == null
                    || Server.ArchiveWindow.CameraIndex != Channel.ChannelID) {
                    return;
                }

                Server.ArchiveWindow.SetArchiveDateTime(dateTime);
            }
        }
        public override void SetTopMost(bool topMost) {
            // The base setting is applied for every camera, but the archive window flag changes
            // only for the owning camera.
            base.SetTopMost(topMost);
            lock (Server.ArchiveLockObj) {
                if (Server.ArchiveWindow == null
                    || Server.ArchiveWindow.CameraIndex != Channel.ChannelID) {
                    return;
                }

                Server.ArchiveWindow.Topmost = topMost;
            }
        }

        /// <summary>
        ///     Обработать событие в Windows.
        /// </summary>
        /// <param name="type">Тип окна - архив или прямой видеопоток</param>
        public override void HideWindow(WindowType type) {
            base.HideWindow(type);

            lock (Server.ArchiveLockObj) {
                if (Server.ArchiveWindow == null
                    || Server.ArchiveWindow.CameraIndex != Channel.ChannelID) {
                    return;
                }

                // An already hidden window is left alone, so repeated hide requests do not pause
                // or hide it again.
                if (Server.ArchiveWindow.Visibility == Visibility.Hidden) {
                    return;
                }

                Server.ArchiveWindow.Render.Pause();
                Server.ArchiveWindow.Hide();
                Server.ArchiveWindow.SetVisibleChildsWindows(isVisible: false);
            }
        }

        public override void ShowWindow(WindowType type) {
            base.ShowWindow(type);

            lock (Server.ArchiveLockObj) {
                if (Server.ArchiveWindow == null
                    || Server.ArchiveWindow.CameraIndex != Channel.ChannelID) {
                    return;
                }

                // An already visible window is left alone, so repeated show requests return here.
                if (Server.ArchiveWindow.Visibility == Visibility.Visible) {
                    return;
                }

                Server.ArchiveWindow.Render.Pause();
                Server.ArchiveWindow.Show();
                Server.ArchiveWindow.SetVisibleChildsWindows(isVisible: true);
            }
        }

        protected override IVideoWindow GetArchiveWindowByInx(int windowInx) {
            lock (Server.ArchiveLockObj) {
                // Matches on the render's WindowInx; a missing window or render gives null through
                // the null-conditional chain.
                if (Server.ArchiveWindow?.Render?.WindowInx == windowInx) {
                    return Server.ArchiveWindow;
                }
            }

            return null;
        }

        public override void Dispose() {
            // Detaches the channel handlers first. It then closes the PTZ session through a local
            // copy after clearing the field, and finally runs base cleanup.
            StopEvents();
            var adapter = _ptzAdapter;
            _ptzAdapter = null;
            adapter?.CloseSession();
            base.Dispose();
        }
    }
}
