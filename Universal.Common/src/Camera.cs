/*
 * Manages one camera's video windows in the client: a single live window, any number of archive
 * windows, and the commands that report the camera's state. OpenLive reuses or creates a channel
 * screen and a video window through ClientContext, then shows and raises the window. Archive
 * windows sit in a list guarded by LockObjArchive. Show, hide, topmost and aspect calls go to the
 * live window and to every listed archive window. Archive calls that get no window index use the
 * window added last, and Dispose closes everything and clears Alarmed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;
using Universal.Common.Base;
using Universal.Common.ChannelScreens;
using Universal.Common.Messages.Commands.Output;

namespace Universal.Common
{
    public class Camera : ICamera
    {
        /// <summary>
        /// Set only by the constructors from DeviceInfo; the empty-string initialiser applies only
        /// if the constructors do not assign it.
        /// </summary>
        public string RegistratorIP { get; } = string.Empty;
        public string Login { get; } = string.Empty;
        public string Password { get; } = string.Empty;

        #region Fileds

        /// <summary>
        /// Assigned only by the three-argument constructor; SetState reads it with a
        /// null-conditional so it may stay null.
        /// </summary>
        protected readonly IRegistrator _parent;

        /// <summary>
        /// Guards every read and write of _archiveWindowsList; it is protected so derived classes
        /// can take the same lock.
        /// </summary>
        protected readonly object LockObjArchive = new object();

        /// <summary>
        /// Order of insertion matters: the last entry is the default target of SetArchiveTime and
        /// of GetArchiveWindowByInx when the index is zero or less.
        /// </summary>
        private readonly List<IVideoWindow> _archiveWindowsList = new List<IVideoWindow>();
        #endregion

        /// <summary>
        /// Экран канала видеосигнала
        /// </summary>
        public BaseChannelScreen LiveChannel { get; private set; }
        /// <summary>
        /// Окно для вывода живого видеосигнала
        /// </summary>
        public IVideoWindow LiveWindow { get; private set; }

        #region IСamera interface

        public IClientContext ClientContext { get; private set; }

        public string Name { get; set; }

        public int CameraIndex { get; }

        public DriverType DriverType { get; }

        public bool Alarmed { get; set; }

        public virtual bool Connected { get; set; }

        public virtual bool Enabled { get; set; }

        #endregion

        #region c-tor

        public Camera(DeviceInfo info, IRegistrator registrator, IClientContext context)
        {
            ClientContext = context;
            Name = info.Name;
            CameraIndex = info.Index;
            _parent = registrator;
            RegistratorIP = info.Ip;
            DriverType = info.Driver;
            Login = info.Login;
            Password = info.Password; 
        }

        /// <summary>
        /// This constructor leaves the registrator unset, so SetState reports RegistratorIP from
        /// the device info.
        /// </summary>
        public Camera(DeviceInfo info, IClientContext context)
        {
            ClientContext = context;
            Name = info.Name;
            CameraIndex = info.Index;
            RegistratorIP = info.Ip;
            DriverType = info.Driver;
            Login = info.Login;
            Password = info.Password;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Dereferences LiveChannel, which is only set by OpenLive, so calling this earlier throws
        /// NullReferenceException.
        /// </summary>
        public int GetChannel() => LiveChannel.ChannelIndex;

        public void DisposeLiveWindow()
        {
            // Drops the reference without closing the window; afterwards ForceOnTop,
            // UpdateWorkPeriod and CloseLive do nothing for it.
            LiveWindow = null;
        }

        public void ForceOnTop()
        {
            LiveWindow?.ShowActive();
        }

        public void UpdateWorkPeriod(int? period)
        {
            // The period is forwarded only to a live window that is in alarm mode; otherwise the
            // call is ignored.
            if (LiveWindow != null && LiveWindow.IsAlarm)
            {
                LiveWindow.UpdateWorkPeriod(period);
            }
        }

        #region Live

        /// <summary>
        /// Открытие live
        /// </summary>
        public void OpenLive(VideoWindowParams parameters, StreamInfo streamInfo)
        {
            try
            {
                // The channel key combines registrator IP, camera index, a video type derived from
                // the parameters' driver type, the camera's own DriverType and its name.
                var channelInfo = new ChannelInfo(RegistratorIP, CameraIndex, ClientContext.GetVideoType(parameters.DriverType), false, DriverType, Name);

                BaseChannelScreen screen;
                // An existing screen for the same key is reused; the memory check is made only
                // when a new screen would have to be created.
                if (!ClientContext.ChannelService.CheckChannelScreen(channelInfo, out screen))
                {
                    if (!ClientContext.CheckMemoryEnough())
                    {
                        // When memory is short the window is not opened: a close command with the
                        // requested geometry is sent, the polyscreen cell is cleared, and the tray
                        // text is set. LiveChannel and LiveWindow keep their old values. Top,
                        // Left, Width and Height are nullable, and a null one throws here and
                        // reaches the catch below.
                        SendCloseCommand(parameters.Top.Value, parameters.Left.Value, parameters.Width.Value, parameters.Height.Value, CameraIndex, RegistratorIP, DriverType);
                        ClientContext.Polyscreen.CleanCell(CameraIndex, RegistratorIP);

                        ClientContext.SetNotifyIconText("Достигнут предел потребляемых ресурсов. Видеоклиент будет перезапущен.");
                        return;
                    }

                    LiveChannel = ClientContext.ChannelService.GetChannelScreen(channelInfo);
                }
                else
                {
                    LiveChannel = screen;
                }

                // Stream info is applied to the channel in both branches, before any window is
                // attached to it.
                LiveChannel.SetLiveStreamInfo(streamInfo);
                // A pooled window is preferred; only when none is free is a new one built with the
                // channel index and credentials.
                LiveWindow = ClientContext.WindowsProvider.GetFreeVideoWindow();
                if (LiveWindow == null)
                {
                    LiveWindow = ClientContext.WindowsProvider.CreateVideoWindow(ClientContext, RegistratorIP, CameraIndex,
                                                                                 LiveChannel.ChannelIndex, Login, Password, parameters);
                    // Newly created windows render without keeping proportions.
                    LiveWindow.Render.Proportional = false;
                }
                else
                {
                    // A reused window may still hold another camera's state, so its start time,
                    // channel binding, visibility, alarm period, camera identity and window
                    // parameters are all reset here.
                    LiveWindow.StartDateTime = DateTime.Now;
                    LiveWindow.Render.TuneByChannel(false, false, LiveChannel, null);
                    (LiveWindow as Window).Visibility = Visibility.Visible;

                    LiveWindow.SetAlarmPeriod(parameters.TimeLimit);

                    LiveWindow.CameraIndex = CameraIndex;
                    LiveWindow.RegistratorIP = RegistratorIP;
                    LiveWindow.SetWindowParams(parameters, false);
                }

                (LiveWindow as Window).Show();
                // The topmost toggles and focus leave the window topmost. The background task
                // below then decides: with OnTop true it stays topmost; with OnTop false it is
                // made topmost for about three seconds and then released.
                LiveWindow.ForceForeground();
                (LiveWindow as Window).WindowState = WindowState.Normal;

                (LiveWindow as Window).Topmost = true;
                (LiveWindow as Window).Topmost = false;

                (LiveWindow as Window).Focus();

                (LiveWindow as Window).Topmost = true;
                // The window is registered with the polyscreen only after it has been shown.
                ClientContext.Polyscreen.AddWindow(LiveWindow);

                Task.Run(() => { SetTopMost(LiveWindow, parameters.OnTop); });
            }
            catch (Exception)
            {
                // Any failure clears the polyscreen cell for this camera and rethrows the original
                // exception.
                ClientContext.Polyscreen.CleanCell(CameraIndex, RegistratorIP);
                throw;
            }
        }

        /// <summary>
        /// Reports a live window closed at the given geometry with RememberWindow false, routed by
        /// the given driver type.
        /// </summary>
        private void SendCloseCommand(double top, double left, double width, double height, int? camInd, string regIp, DriverType driverType)
        {
            ClientContext.Messager.SendCommand(new LiveWindowCloseInfoCommand
                                               {
                                                   CoordinateY = top,
                                                   CoordinateX = left,
                                                   Width = width,
                                                   Height = height,
                                                   CameraIndex = camInd,
                                                   RegistratorIP = regIp,
                                                   RememberWindow = false
                                               }
                                               , driverType);
        }

        /// <summary>
        /// Runs on a thread-pool thread. Dispatcher.Invoke marshals each Topmost change to the
        /// window's UI thread, so the three-second sleep blocks only the pool thread. It does
        /// nothing when topmost is true.
        /// </summary>
        protected static void SetTopMost(IVideoWindow videoWindow, bool topmost)
        {
            if (topmost)
            {
                return;
            }

            var window = videoWindow as Window;
            window.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(delegate { window.Topmost = true; }));
            Thread.Sleep(3000);
            window.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(delegate { window.Topmost = false; }));
        }
        #endregion

        #region Archive
        /// <summary>
        /// Открытие архива
        /// </summary>
        public virtual void OpenArchive(VideoWindowParams parameters, StreamInfo streamInfo)
        {
            // Each call creates a new archive window, so several archive windows can be open for
            // one camera.
            var newArchiveWindow = ClientContext.WindowsProvider.CreateArchiveWindow(ClientContext, RegistratorIP, CameraIndex,
                                                                                     Login, Password, parameters, streamInfo);

            lock (LockObjArchive)
            {
                // Only the list change is done under the lock; showing and activating happen
                // outside it.
                _archiveWindowsList.Add(newArchiveWindow);
            }

            newArchiveWindow.Show();
            newArchiveWindow.Activate();

            // Same topmost policy as the live window: kept topmost if OnTop, otherwise raised for
            // about three seconds.
            Task.Run(() => { SetTopMost(newArchiveWindow, parameters.OnTop); });
        }

        #endregion

        /// <summary>
        /// Закрытие live
        /// </summary>
        public void CloseLive(bool rememberWindow)
        {
            // LiveWindow keeps its reference after closing; rememberWindow is passed to the window
            // unchanged.
            LiveWindow?.Close(rememberWindow);
        }

        /// <summary>
        /// Закрытие архива
        /// </summary>
        /// <param name="closeWindow">Закрывать окно</param>
        public virtual void CloseArchive(bool closeWindow,IVideoWindow archiveWindow)
        {
            if (archiveWindow == null)
                return;

            // Child disposal runs at most once per window, tracked by ChildDisposed, and always
            // comes before any close.
            if (!archiveWindow.ChildDisposed)
            {
                archiveWindow.DisposeChilds();
            }

            // With closeWindow false the window stays open but is still removed from the list
            // below, so later show, hide and topmost calls no longer reach it.
            if(closeWindow)
                archiveWindow.Close();

            if (_archiveWindowsList != null)
            {
                lock (LockObjArchive)
                {
                    if (_archiveWindowsList.Contains(archiveWindow))
                    {
                        _archiveWindowsList.Remove(archiveWindow);
                    }
                }
            }
        }

        public virtual void CloseArchiveAll(bool rememberWindow)
        {
            // The count check is made outside the lock; the list is then walked and cleared while
            // the lock is held.
            if (_archiveWindowsList == null || _archiveWindowsList.Count <= 0)
                return;

            lock (LockObjArchive)
            {
                for (var i = 0; i < _archiveWindowsList.Count; i++)
                {
                    var currArchiveWindow = _archiveWindowsList[i];
                    if (!currArchiveWindow.ChildDisposed)
                    {
                        currArchiveWindow.DisposeChilds();
                    }

                    // Close is called on each window while LockObjArchive is held.
                    currArchiveWindow.Close(rememberWindow);
                }

                _archiveWindowsList.Clear();
            }
        }

        public virtual void ShowWindow(WindowType type)
        {
            if (type == WindowType.Live)
            {
                // Nothing happens when there is no live window or it is already visible.
                if (LiveWindow == null || LiveWindow.Visibility == Visibility.Visible)
                    return;
                // Locks on the window object itself, not on LockObjArchive.
                lock (LiveWindow)
                {
                    // The channel is re-tuned before showing and a stream restart is requested
                    // afterwards, because HideWindow stopped the video and notified the channel.
                    LiveWindow.Render.TuneByChannel(false, false, LiveChannel, null);
                    LiveWindow.Show();

                    QueryLiveStreamRestart();
                }
            }
            else
            {
                if (_archiveWindowsList == null || _archiveWindowsList.Count <= 0)
                    return;
                lock (LockObjArchive)
                {
                    foreach (var archiveWindow in _archiveWindowsList)
                    {
                        // Any archive window that is not Visible, whether Hidden or Collapsed, is
                        // paused, shown, and has its child windows made visible.
                        if (archiveWindow.Visibility != Visibility.Visible)
                        {
                            archiveWindow.Render.Pause();
                            archiveWindow.Show();
                            archiveWindow.SetVisibleChildsWindows(true);
                        }
                    }
                }
            }
        }

        public virtual void HideWindow(WindowType type)
        {
            if (type == WindowType.Live)
            {
                // Only the Hidden state counts as already hidden, so a Collapsed live window still
                // goes through the steps below.
                if (LiveWindow == null || LiveWindow.Visibility == Visibility.Hidden)
                    return;

                // Hiding also stops rendering and tells the channel, which ShowWindow undoes by
                // re-tuning and requesting a restart.
                LiveWindow.Hide();
                LiveWindow.Render.StopVideo();
                LiveChannel.OnHideVideo();
            }
            else
            {
                if (_archiveWindowsList == null || _archiveWindowsList.Count <= 0)
                    return;

                lock (LockObjArchive)
                {
                    // Where is lazy, so the filter runs during the loop, still inside the lock.
                    var visArchWindows = _archiveWindowsList.Where(archiveWindow => archiveWindow.Visibility != Visibility.Hidden);
                    foreach (var archiveWindow in visArchWindows)
                    {
                        archiveWindow.Render.Pause();
                        archiveWindow.Hide();
                        archiveWindow.SetVisibleChildsWindows(false);
                    }
                }
            }
        }

        public virtual void Dispose()
        {
            // Live is closed with rememberWindow true and all archive windows likewise before the
            // alarm flag is cleared.
            CloseLive(true);
            CloseArchiveAll(true);

            Alarmed = false;
        }

        /// <summary>
        /// Unlike the static helper, this sets Topmost directly and permanently on the live window
        /// and on every archive window.
        /// </summary>
        public virtual void SetTopMost(bool topMost)
        {
            if (LiveWindow != null)
            {
                LiveWindow.Topmost = topMost;
            }

            if (_archiveWindowsList == null || _archiveWindowsList.Count <= 0)
                return;

            lock (LockObjArchive)
            {
                foreach (var archiveWindow in _archiveWindowsList)
                {
                    archiveWindow.Topmost = topMost;
                }
            }
        }

        public virtual void SetAspectRatio(bool ratio)
        {
            LiveWindow?.SetAspectRatio(ratio);
            if (_archiveWindowsList == null || _archiveWindowsList.Count <= 0)
                return;

            lock (LockObjArchive)
            {
                foreach (var archiveWindow in _archiveWindowsList)
                {
                    archiveWindow.SetAspectRatio(ratio);
                }
            }
        }

        /// <summary>
        /// The base implementation always reports false; derived cameras may override it.
        /// </summary>
        public virtual bool SetArchiveState(bool isOn)
        {
            return false;
        }
             
        public virtual void SetArchiveTime(DateTime dateTime)
        {
            if (_archiveWindowsList == null || _archiveWindowsList.Count <= 0)
                return;

            lock (LockObjArchive)
            {
                // Only the most recently added archive window receives the new time.
                _archiveWindowsList[_archiveWindowsList.Count - 1].SetArchiveDateTime(dateTime);
            }
        }

        protected virtual IVideoWindow GetArchiveWindowByInx(int windowInx)
        {
            IVideoWindow archiveWindow = null;
            if (_archiveWindowsList == null || _archiveWindowsList.Count <= 0)
                return null;

            lock (LockObjArchive)
            {
                // A positive index searches by Render.WindowInx and yields null when nothing
                // matches; zero or less picks the last window. Example: with windows whose indexes
                // are 1 and 3, index 3 returns the second, index 0 returns the last added, index 5
                // returns null.
                archiveWindow = windowInx > 0 ? _archiveWindowsList.FirstOrDefault(w => w.Render?.WindowInx == windowInx) :
                                                _archiveWindowsList[_archiveWindowsList.Count - 1];
            }

            return archiveWindow;
        }

        public void SetArchiveTimeIntervals(List<ArchiveInterval> intervals, int windowInx)
        {
            var archiveWindow = GetArchiveWindowByInx(windowInx);
            if (archiveWindow == null)
                return;

            // A window without a render or an archive channel is skipped silently.
            var archiveChannelScreen = archiveWindow?.Render.ArchChannel;
            if (archiveChannelScreen == null)
                return;

            archiveChannelScreen.TimeIntearvals.SetIntervals(intervals);
        }

        public void QueryLiveStreamRestart()
        {
            // Asks the server side to restart this camera's live stream, identified by index,
            // registrator IP and driver.
            ClientContext.Messager.SendCommand(new QueryRestartVideoCommand
                                               {
                                                   CameraIndex = CameraIndex,
                                                   RegistratorIP = RegistratorIP,
                                                   Driver = DriverType
                                               } , DriverType);
        }

        public void ArchiveStreamRestart(StreamInfo info, int windowInx, DateTime start)
        {
            var archiveWindow = GetArchiveWindowByInx(windowInx);
            if (archiveWindow == null)
                return;

            var archiveChannel = archiveWindow?.Render.ArchChannel;
            var response = archiveChannel?.RestartArchiveStream(info);
            // A missing channel (null) and a failed restart (false) are handled alike: the decoder
            // window is reset and a no-recording text is set. The index is cast to uint, so -1
            // becomes 4294967295.
            if (response != true)
            {
                avc_dec.ResetWindow((uint)windowInx);
                avc_dec.SetNoArchiveText("Нет записи");
                return;
            }

            // The play command is sent from a continuation after 500 ms; the method returns before
            // it runs, and any exception there is not seen by the caller.
            Task.Delay(500).ContinueWith(_ =>
                             {
                                 archiveChannel.SendArchivePlayCmd(start);
                             });
        }

        /// <summary>
        /// Only Connected, Disconnected and Detected are handled, each by sending one command
        /// stamped with the server time.
        /// </summary>
        public virtual void SetState(CameraStateEvent newState, DateTime serverTime)
        {
            switch (newState)
            {
                case CameraStateEvent.Connected:
                    // Connection and motion events report the registrator's IP address (RegistratorIP
                    // from the device info when there is no registrator), with the server-side time.
                    ClientContext.Messager.SendCommand(new CameraConnectionInfoCommand
                                                       {
                                                           CameraIndex = CameraIndex,
                                                           RegistratorIP = _parent?.IPAddress ?? RegistratorIP,
                                                           CameraState = Utils.ParseToDriverEventTag(newState),
                                                           StateChangedDateTime = serverTime
                                                       }
                                                       , DriverType);
                    break;

                case CameraStateEvent.Disconnected:
                    // Same command as Connected; the two differ only in the state tag produced by
                    // ParseToDriverEventTag.
                    ClientContext.Messager.SendCommand(new CameraConnectionInfoCommand
                                                       {
                                                           CameraIndex = CameraIndex,
                                                           RegistratorIP = _parent?.IPAddress ?? RegistratorIP,
                                                           CameraState = Utils.ParseToDriverEventTag(newState),
                                                           StateChangedDateTime = serverTime
                                                       }
                                                       , DriverType);
                    break;

                case CameraStateEvent.Detected:
                    // Motion events also carry the camera name and always use MoutionType 1.
                    ClientContext.Messager.SendCommand(new MoutionDetectCommand
                                                       {
                                                           CameraIndex = CameraIndex,
                                                           CameraName = Name,
                                                           MoutionDateTime = serverTime,
                                                           MoutionType = 1,
                                                           RegistratorIP = _parent?.IPAddress ?? RegistratorIP,
                                                       }
                                                       , DriverType);
                                                       
                    break;

                // Any other state throws InvalidEnumArgumentException, so callers must pass only
                // the three handled values.
                default: throw new InvalidEnumArgumentException($"Не удалось преобразовать значение {newState}");
            }
        }

        #endregion
    }
}
