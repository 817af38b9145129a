/*
 * Shows one camera's video in a WPF window, either live, with a RenderControl placed straight into
 * MainPanel, or archive, with the render wrapped in an ArhiveTabContentUserControl that runs
 * playback. Two Win32 hooks are installed once the window handle exists. One keeps the window's
 * width-to-height ratio while the user drags an edge. The other routes the title bar's maximize
 * and restore through the same save-and-restore steps as a double click. Size changes restart a
 * 300 ms timer, and only when it fires is the render's first channel screen told to adapt. Alarm
 * windows carry a work period and close themselves on the shared one-second tick; on closing,
 * every window reports to the driver, live windows hand back and free their cell, and the children
 * are torn down once.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Timers;
using System.Drawing;

using MessageBox = System.Windows.MessageBox;
using Rectangle = System.Drawing.Rectangle;

using Universal.Common;
using Universal.BaseTypes.Enums;
using Universal.Common.Base;
using UniversalClient.Implements;
using UniversalClient.Common;
using UniversalClient.GUI.UserControls;
using UniversalClient.GUI;
using Universal.BaseTypes.Common;
using Universal.Common.ChannelScreens;
using Universal.Common.Messages.Commands.Output;

namespace UniversalClient
{
    /// <summary>
    /// Window contain video.
    /// </summary>
    public partial class VideoWindow : Window, IDisposable, IVideoWindow
    {
        #region Handgeneral - window settings
        /// <summary>
        /// Set only by the two parameterized constructors, so it is null for a window built with
        /// the parameterless one; closing checks it before touching the driver or the polyscreen.
        /// </summary>
        public IClientContext Context { get; }

        #endregion
        #region Members
        /// <summary>
        /// Holds AspectRatio while the window is maximized, because SetFullScreenSettings turns the
        /// ratio off and RestoreScreenSettings copies this back; SetAspectRatio writes it too, so a
        /// restore does not bring back an older setting.
        /// </summary>
        private bool _aspratio;
        /// <summary>
        /// Left and top from before a maximize, put back by RestoreScreenSettings.
        /// </summary>
        private double _left;
        private double _top;

        /// <summary>
        /// EndWorkedDateTime reads StartDateTime and WorkPeriod together under this lock.
        /// </summary>
        private readonly object _lockObj = new object();

        /// <summary>
        /// Smallest size DragHook allows; when the ratio-derived size drops below the minimum
        /// height, both minimums are applied as a pair. The archive constructor replaces them with
        /// the archive sizes from CommonHelper.
        /// </summary>
        private readonly int _minHeight = 60;
        private readonly int _minWidth = 84;

        /// <summary>
        /// Debounce for resizing: each size change stops and restarts it, so its tick runs only
        /// once the size has stayed put for the whole interval.
        /// </summary>
        private readonly DispatcherTimer _resizeTimer = new DispatcherTimer();

        private double _aspectRatioVal;         // Соотношение сторон окна (ширина к высоте)

        /// <summary>
        /// Null between drags; the first WINDOWPOSCHANGING of a drag decides whether height follows
        /// width (true) or width follows height (false), and EXITSIZEMOVE clears it again.
        /// </summary>
        private bool? _adjustingHeight = null;
        #endregion

        #region Properties
        /// <summary>
        /// Set the first time DisposeChilds runs; later calls then do nothing, and Window_Closing
        /// skips asking the camera to close the archive.
        /// </summary>
        public bool ChildDisposed { get; private set; }

        /// <summary>
        /// While true, DragHook rewrites every sizing step to keep the ratio; it is switched off
        /// while maximized.
        /// </summary>
        public bool AspectRatio { get; private set; }

        /// <summary>
        /// Index into Screen.AllScreens used when maximizing; zero or out-of-range values fall back
        /// to the first monitor.
        /// </summary>
        public int ScreenNumber { get; private set; }

        public string RegistratorIP { get; set; }
        public StreamInfo ArchiveStreamInfo { get; private set; }

        public int CameraIndex { get; set; }

        public string CameraName { get; private set; }

        public DateTime StartDateTime { get; set; }

        /// <summary>
        /// How long an alarm window stays open after StartDateTime; null for ordinary windows.
        /// </summary>
        public TimeSpan? WorkPeriod { get; private set; }

        public DriverType DriverType { get; set; }

        public bool IsAlarm { get { return WorkPeriod.HasValue; } }

        public DateTime? EndWorkedDateTime
        {
            get
            {
                // MaxValue marks "no work period" and is turned into null below. Example: start
                // 10:00:00 with a 30 s period gives 10:00:30.
                DateTime result = DateTime.MaxValue;
                lock (_lockObj)
                {
                    if (WorkPeriod.HasValue)
                        result = StartDateTime + WorkPeriod.Value;
                }

                if (result != DateTime.MaxValue)
                    return result;
                else
                    return null;
            }
        }

        public bool IsArhive { get; set; }
        /// <summary>
        /// Taken from the constructor arguments and replaced from the camera by RestartArchive.
        /// </summary>
        public string Login { get; private set; }
        public string Password { get; private set; }

        public bool IsFixStartPosition { get; set; }
        #endregion

        /// <summary>
        /// To access ArhivePannel property from server.
        /// </summary>
        public ArhiveTabContentUserControl ArhivePanel;

        #region Construct
        /// <summary>
        /// Both other constructors chain here, so the XAML tree, the hook installation on
        /// SourceInitialized and the 300 ms resize timer exist before any render is created.
        /// </summary>
        public VideoWindow()
        {
            InitializeComponent();
            SourceInitialized += Window_SourceInitialized;
            _resizeTimer.Interval = TimeSpan.FromMilliseconds(300);
            _resizeTimer.Tick += resizeTimer_Tick;
        }

        /// <summary>
        /// Calls Window.Activate and drops its bool result.
        /// </summary>
        public void Activate() => base.Activate();

        /// <summary>
        /// Uses _hwnd, which stays IntPtr.Zero until SourceInitialized; failures are logged instead
        /// of thrown.
        /// </summary>
        public void ShowActive()
        {
            try
            {
                WinApi.ShowWindowIntoForeground(_hwnd, WinApi.ShowWindowCommands.Show);
            }
            catch(Exception ex)
            {
                Logger.WriteEntry($"{ex.Message}\r\n{ex.StackTrace}\r\n{ex.InnerException}", EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Returns whatever WinApi reports for bringing this handle to the front.
        /// </summary>
        public bool ForceForeground()
        {
            return WinApi.ForceForegroundWindow(_hwnd);
        }

        /// <summary>
        /// Stopping the timer first makes it fire once per burst of size changes. The first frame's
        /// channel screen then gets the window's bounds truncated to ints; when there is no such
        /// screen, nothing happens.
        /// </summary>
        private void resizeTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                _resizeTimer.Stop();
                var channel = Render.GetChannelScreenByFrameInx(0);

                channel?.AdaptToSize((int)this.Left, (int)this.Top, (int)this.ActualWidth, (int)this.ActualHeight, IsArhive);
            }
            catch (Exception ex)
            {
                Logger.WriteEntry($"{ex.Message}\r\n{ex.StackTrace}\r\n{ex.InnerException}", EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Constructor for video.
        /// </summary>
        /// <param name="registratorIp">IP (name) of server to which <paramref name="cameraIndex"/> belongs</param>
        /// <param name="context">Class used by render to open stream</param>
        /// <param name="cameraIndex">Index of camera on server <paramref name="registratorIp"/></param>
        /// <param name="aspectRatio">true if window has aspect relations</param>
        public VideoWindow(string registratorIp, IClientContext context, int cameraIndex, int channelIndex, TimeSpan? workPeriod, string login, string password, bool aspectRatio, uint width, uint height, DriverType driverType)
            : this()
        {
            // The render is built around a new Border, and that Border is what goes into
            // MainPanel; double clicks on MainPanel toggle maximize.
            Render = new RenderControl(new Border(), context, width, height, channelIndex, false, true, driverType);

            MainPanel.Children.Add(Render.Parent);
            MainPanel.MouseLeftButtonDown += RenderPanel_MouseLeftButtonDown;

            RegistratorIP = registratorIp;
            CameraIndex = cameraIndex;

            WorkPeriod = workPeriod;
            Login = login;
            Password = password;

            DriverType = driverType;
            Context = context;

            // Only alarm windows, those given a work period, listen to the one-second tick that
            // closes them.
            if (workPeriod != null)
                ChannelContainer.Instance.OneSecondEvent += Instance_OneSecondEvent;

            AspectRatio = aspectRatio;
        }

        /// <summary>
        /// Constructor for archive.
        /// </summary>
        /// <param name="registratorIP">IP (name) of server to which <paramref name="cameraIndex"/> belongs</param>
        /// <param name="context">Class used by render to open stream</param>
        /// <param name="cameraIndex">Index of camera on server <paramref name="registratorIP"/></param>
        /// <param name="startDate">Start archive time</param>
        /// <param name="aspectRatio">true if window has aspect relations</param>
        public VideoWindow(string registratorIP, IClientContext context, int cameraIndex, DateTime? startDate, string login, string password, bool aspectRatio, DriverType driverType, StreamInfo streamInfo)
            : this()
        {
            RegistratorIP = registratorIP;
            ArchiveStreamInfo = streamInfo;
            CameraIndex = cameraIndex;

            Login = login;
            Password = password;

            DriverType = driverType;

            // A null start date means playback starts at the current time.
            StartDateTime = startDate ?? DateTime.Now;
            IsArhive = true;

            Context = context;

            // Passes -1 where the live constructor passes a channel index, and sizes the render
            // from the window's Width and Height at this point.
            Render = new RenderControl(new Border(), context, (uint)Width, (uint)Height, -1, false, true, driverType);
            // The archive panel wraps the render, so double clicks are taken from its RenderPanel
            // rather than from MainPanel.
            ArhivePanel = new ArhiveTabContentUserControl(context, (RenderControl) Render, true, driverType);
            ArhivePanel.RenderPanel.MouseLeftButtonDown += RenderPanel_MouseLeftButtonDown;

            // The fourth argument is true here and false when RestartArchive reuses the window.
            ArhivePanel.RunArchive(registratorIP, cameraIndex, StartDateTime, true, driverType, streamInfo);
            

            MainPanel.Children.Add(ArhivePanel);

            // Larger minimums for archive windows, so DragHook never shrinks one below the archive
            // layout size.
            _minHeight = CommonHelper.ArchiveWindowHeight;
            _minWidth = CommonHelper.ArchiveWindowWidth;

            AspectRatio = aspectRatio;
        }
        #endregion

        #region interface methods
        /// <summary>
        /// Only drops references and the SourceInitialized handler; stopping and disposing the
        /// render and the archive panel is done in DisposeChilds.
        /// </summary>
        public void Dispose()
        {
            Render = null;
            ArhivePanel = null;
            SourceInitialized -= Window_SourceInitialized;
        }
       
        /// <summary>
        /// The ratio is saved and then turned off so DragHook does not rewrite the maximized size.
        /// Left and Top are moved onto the chosen monitor before the caller maximizes. Example:
        /// ScreenNumber 2 with two monitors is out of range, so the first monitor is used.
        /// </summary>
        private void SetFullScreenSettings()
        {
            _aspratio = AspectRatio;
            AspectRatio = false;

            var monitors = System.Windows.Forms.Screen.AllScreens;
            Rectangle monitor;

            if (ScreenNumber > 0 && ScreenNumber < monitors.Length)
                monitor = monitors[ScreenNumber].Bounds;
            else
                monitor = monitors[0].Bounds;

            _left = Left;
            _top = Top;

            Left = monitor.Left;
            Top = monitor.Top;
        }
       
        /// <summary>
        /// Puts back the position and ratio saved by SetFullScreenSettings.
        /// </summary>
        private void RestoreScreenSettings()
        {
            Left = _left;
            Top = _top;
            AspectRatio = _aspratio;
        }

        /// <summary>
        /// A second click that comes from a StackPanel or DockPanel toggles between maximized and
        /// normal, saving or restoring first. A single press starts DragMove, which WPF allows only
        /// while the left button is down, hence that check.
        /// </summary>
        private void RenderPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1 && (sender is StackPanel || sender is DockPanel))
            {
                if (WindowState == WindowState.Maximized)
                {
                    RestoreScreenSettings();
                    WindowState = WindowState.Normal;
                }
                else
                {
                    SetFullScreenSettings();
                    WindowState = WindowState.Maximized;
                }
            }

            if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 1)
                DragMove();
        }

        /// <summary>
        /// Reuses an open archive window for another camera or time. A fresh archive agent is
        /// created from the driver entity for the new driver type and set on the render before the
        /// panel restarts playback.
        /// </summary>
        public void RestartArchive(string registratorIP, DateTime? startDate, ICamera camera, VideoWindowParams param, StreamInfo archStreamInfo)
        {
            RegistratorIP = registratorIP;
            CameraIndex = camera.CameraIndex;

            Login = camera.Login;
            Password = camera.Password;

            DriverType = param.DriverType;

            StartDateTime = startDate ?? DateTime.Now;
            IsArhive = true;

            Render.ArchiveAgent = Context.DriversProvider.GetDriverEntity(DriverType).CreateAgent();
            ArhivePanel?.RunArchive(registratorIP, CameraIndex, StartDateTime, false, DriverType, archStreamInfo);

            AspectRatio = param.AspectRatio;
        }

        /// <summary>
        /// Stops the render, then tells the camera's live channel that video stopped; when the
        /// lookup is not a Camera, or it has no live channel, only the render is stopped.
        /// </summary>
        public void StopVideo()
        {
            Render.StopVideo();

            var krookCamera = Context.DriversProvider.GetCameraByIndex(RegistratorIP, CameraIndex, DriverType) as Camera;

            krookCamera?.LiveChannel?.OnStoppedVideo(false);
        }

        /// <summary>
        /// Teardown order: stop archive playback without switching to live, notify the archive
        /// agent, dispose the panel, then stop and dispose the render. The ChildDisposed flag makes
        /// every call after the first a no-op.
        /// </summary>
        public void DisposeChilds()
        {
            if(!ChildDisposed)
            {
                ChildDisposed = true;

                ArhivePanel?.StopArchive(switchToReal: false);
                Render?.ArchiveAgent?.OnStopArchive(Render);

                ArhivePanel?.Dispose();
                Render?.StopVideo();
                Render?.Dispose();
            }
        }

        /// <summary>
        /// Returns silently when the driver has no such camera; otherwise the render is retuned to
        /// the camera's live channel before the camera is asked to restart its stream.
        /// </summary>
        public void RestartLiveVideo()
        {            
            var camera = Context.DriversProvider.GetCameraByIndex(RegistratorIP, CameraIndex, DriverType);

            if (camera == null)
                return;

            var liveChannel = camera.LiveChannel;

            Render.TuneByChannel(IsArhive, false, liveChannel);
            camera.QueryLiveStreamRestart();
        }
        #endregion

        /// <summary>
        /// Runs on each one-second tick; once the end time has passed, the window is made visible
        /// and closed. Example: started 10:00:00 with 30 s, the first tick after 10:00:30 closes
        /// it. Closing unsubscribes from the tick.
        /// </summary>
        private void Instance_OneSecondEvent()
        {
            try
            {
                if (EndWorkedDateTime.HasValue)
                    if (EndWorkedDateTime.Value < DateTime.Now)
                    {
                        Visibility = System.Windows.Visibility.Visible;
                        Close();
                    }
            }
            catch (Exception ex)
            {
                Logger.WriteEntry($"{ex.Message}\r\n{ex.StackTrace}\r\n{ex.InnerException}", EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// GetCursorPos gives screen pixels, the same units as the WINDOWPOS fields DragHook
        /// compares it with.
        /// </summary>
        private static System.Windows.Point GetMousePosition()
        {
            var point = new WinApi.Win32Point();
            WinApi.GetCursorPos(ref point);

            return new System.Windows.Point(point.X, point.Y);
        }

        /// <summary>
        /// Window handle filled in Window_SourceInitialized; IntPtr.Zero before that.
        /// </summary>
        IntPtr _hwnd;

        /// <summary>
        /// Runs once the native window exists: WndProc watches system commands, DragHook enforces
        /// the ratio. The ratio is read once from the current size, e.g. 640 by 480 gives 1.333.
        /// </summary>
        private void Window_SourceInitialized(object sender, EventArgs ea)
        {
            try
            {
                _hwnd = new WindowInteropHelper(this).Handle;
                HwndSource.FromHwnd(_hwnd).AddHook(WndProc);
                ((HwndSource)PresentationSource.FromVisual((Window)sender)).AddHook(DragHook);
                _aspectRatioVal = Width / Height;
            }
            catch (Exception ex)
            {
                Logger.WriteEntry($"{ex.Message}\r\n{ex.StackTrace}\r\n{ex.InnerException}", EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Acts only while AspectRatio is on, and otherwise lets every message pass.
        /// </summary>
        private IntPtr DragHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                if (AspectRatio)
                {
                    var drag = (WinApi.WM)msg;

                    switch (drag)
                    {
                        case WinApi.WM.WINDOWPOSCHANGING:
                            var pos = (WinApi.WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(WinApi.WINDOWPOS));

                            // A pure move carries NOSIZE and needs no correction.
                            if ((pos.flags & (int)WinApi.SWP.NOSIZE) != 0)
                                return IntPtr.Zero;

                            var wnd = (Window)HwndSource.FromHwnd(hwnd).RootVisual;
                            if (wnd == null)
                                return IntPtr.Zero;

                            // Decides which edge is being dragged from the cursor's distance to
                            // the nearest vertical and nearest horizontal edge. Example: x 100, cx
                            // 400, y 100, cy 300, cursor (498, 250) gives diffWidth 2 and
                            // diffHeight 150, so the width is being dragged and height must
                            // follow.
                            if (_adjustingHeight == null)
                            {
                                var mouse = GetMousePosition();

                                var diffWidth = Math.Min(Math.Abs(mouse.X - pos.x), Math.Abs(mouse.X - pos.x - pos.cx));
                                var diffHeight = Math.Min(Math.Abs(mouse.Y - pos.y), Math.Abs(mouse.Y - pos.y - pos.cy));

                                _adjustingHeight = diffHeight > diffWidth;
                            }

                            // Height follows width, e.g. cx 800 at ratio 1.333 gives cy 600; a
                            // result under the minimum height snaps both sides to the minimum
                            // pair.
                            if ((bool)_adjustingHeight)
                            {
                                if ((int)(pos.cx / _aspectRatioVal) >= _minHeight)
                                {
                                    pos.cy = (int)(pos.cx / _aspectRatioVal);
                                }
                                else
                                {
                                    pos.cy = _minHeight;
                                    pos.cx = _minWidth;
                                }
                            }
                            else
                            {
                                // Width follows height, e.g. cy 300 at ratio 1.333 gives cx 400; a
                                // height under the minimum snaps both sides to the minimum pair.
                                if (pos.cy >= _minHeight)
                                {
                                    pos.cx = (int)(pos.cy * _aspectRatioVal);
                                }
                                else
                                {
                                    pos.cy = _minHeight;
                                    pos.cx = _minWidth;
                                }
                            }

                            // Writes the corrected size back into the message's structure, and
                            // marking it handled stops WPF from processing it again.
                            Marshal.StructureToPtr(pos, lParam, true);
                            handled = true;
                            break;
                        // The drag has ended, so the next one picks its edge afresh.
                        case WinApi.WM.EXITSIZEMOVE:
                            _adjustingHeight = null;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteEntry($"{ex.Message}\r\n{ex.StackTrace}\r\n{ex.InnerException}", EventLogEntryType.Error);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Brings back the window that Polyscreen keeps for this camera's cell. It goes ahead only
        /// if TryTakeCell succeeds, then registers that window, copies this window's geometry onto
        /// it, shows it, restarts its live video and removes it from the restore list. Errors are
        /// ignored so closing goes on.
        /// </summary>
        private void RestoreLastWindow()
        {
            try
            {
                var restoreWindow = Context.Polyscreen.GetRestoreWindow(CameraIndex, RegistratorIP);

                if (restoreWindow == null)
                    return;

                var freeCoords = Context.Polyscreen.TryTakeCell(CameraIndex, RegistratorIP, restoreWindow.CameraIndex, restoreWindow.RegistratorIP);

                if (!freeCoords)
                    return;

                Context.Polyscreen.AddWindow(restoreWindow);

                restoreWindow.SetSizeParams(this);
                restoreWindow.Visibility = Visibility.Visible;
                restoreWindow.RestartLiveVideo();

                Context.Polyscreen.RemoveRestoreWindow(CameraIndex, RegistratorIP);
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Archive windows grow or shrink the archive panel by the size change, and both branches
        /// come down to adding NewSize minus PreviousSize. Example: width 800 to 900 adds 100.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (IsArhive)
            {
                try
                {
                    if (ArhivePanel != null)
                    {
                        if (e.NewSize.Width > e.PreviousSize.Width)
                            ArhivePanel.Width += e.NewSize.Width - e.PreviousSize.Width;
                        else
                            ArhivePanel.Width -= e.PreviousSize.Width - e.NewSize.Width;

                        if (e.NewSize.Height > e.PreviousSize.Height)
                            ArhivePanel.Height += e.NewSize.Height - e.PreviousSize.Height;
                        else
                            ArhivePanel.Height -= e.PreviousSize.Height - e.NewSize.Height;

                        ((FrameworkElement)mainGrid.Children[0]).Width = mainGrid.ActualWidth;
                        ((FrameworkElement)mainGrid.Children[0]).Height = mainGrid.ActualHeight;
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteEntry($"{ex.Message}\r\n{ex.StackTrace}\r\n{ex.InnerException}", EventLogEntryType.Error);
                }
            }
            // Both modes stretch the first child of MainPanel and of mainGrid to the grid's actual
            // size.
            try
            {
                ((FrameworkElement)MainPanel.Children[0]).Width = mainGrid.ActualWidth;
                ((FrameworkElement)MainPanel.Children[0]).Height = mainGrid.ActualHeight;

                ((FrameworkElement)mainGrid.Children[0]).Width = mainGrid.ActualWidth;
                ((FrameworkElement)mainGrid.Children[0]).Height = mainGrid.ActualHeight;

                // Stop before Start resets the interval, so the render adapts 300 ms after the
                // last change.
                _resizeTimer.Stop();
                _resizeTimer.Start();
            }
            catch (Exception ex)
            {
                Logger.WriteEntry($"{ex.Message}\r\n{ex.StackTrace}\r\n{ex.InnerException}", EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Skipped when no server is set or the camera index is negative; a live window's
        /// StartDateTime counts from the moment it loads.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(RegistratorIP) || CameraIndex < 0)
                    return;

                if (!IsArhive)
                    StartDateTime = DateTime.Now;
            }
            catch (Exception ex)
            {
                Logger.WriteEntry($"{ex.Message}\r\n{ex.StackTrace}\r\n{ex.InnerException}", EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Any left press that reaches this handler closes the window.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Copies position, size, topmost, ratio and screen number from another window; the
        /// argument must be a Window, or the cast throws.
        /// </summary>
        public void SetSizeParams(IVideoWindow window)
        {
            var win = (Window)window;

            Top = win.Top;
            Left = win.Left;

            Height = win.Height;
            Width = win.Width;
            Topmost = win.Topmost;

            SetAspectRatio(window.AspectRatio);
            SetScreenNumber(window.ScreenNumber);
        }

        /// <summary>
        /// Writes the saved copy too, so a later restore from maximized keeps this value.
        /// </summary>
        public void SetAspectRatio(bool flag)
        {
            AspectRatio = flag;

            _aspratio = AspectRatio;
        }

        public void SetScreenNumber(int num)
        {
            ScreenNumber = num;
        }
        /// <summary>
        /// Устанавливает новое время архива
        /// </summary>
        /// <param name="newDateTime">Новое время</param>
        public void SetArchiveDateTime(DateTime newDateTime)
        {
            // Does nothing for live windows, which have no archive panel.
            ArhivePanel?.newTimeLineUserControl_OnUserTimeChange(newDateTime);
        }

        /// <summary>
        /// Set by the parameterized constructors; null for a window built with the parameterless
        /// one and after Dispose.
        /// </summary>
        public IRenderControl Render { get; private set; }

        /// <summary>
        /// A null period is ignored; otherwise the countdown restarts from now and the window
        /// listens to the one-second tick.
        /// </summary>
        public void SetAlarmPeriod(TimeSpan? workPeriod)
        {
            if (!workPeriod.HasValue)
                return;

            StartDateTime = DateTime.Now;
            WorkPeriod = workPeriod;

            ChannelContainer.Instance.OneSecondEvent += Instance_OneSecondEvent;
        }

        /// <summary>
        /// Takes seconds; null or non-positive values are ignored. Removing the handler before
        /// adding it keeps one subscription even when the window was already an alarm. Example: 45
        /// restarts a 45 s countdown.
        /// </summary>
        public void UpdateWorkPeriod(int? period)
        {
            if (!period.HasValue || period.Value <= 0)
                return;

            var workPeriod = TimeSpan.FromSeconds(period.Value);

            StartDateTime = DateTime.Now;
            WorkPeriod = workPeriod;

            ChannelContainer.Instance.OneSecondEvent -= Instance_OneSecondEvent;
            ChannelContainer.Instance.OneSecondEvent += Instance_OneSecondEvent;
        }

        /// <summary>
        /// Passes the request to the archive panel; live windows have none and return at once.
        /// </summary>
        public void SetVisibleChildsWindows(bool visible)
        {
            try
            {
                if (ArhivePanel == null) return;

                ArhivePanel.SetVisibleChildsWindows(visible);
            }
            catch(Exception ex)
            {
                Logger.WriteEntry(ex.Message + "\n" + ex.StackTrace, EventLogEntryType.Error);
            }
        }
        /// <summary>
        /// Posts to the application dispatcher so callers on any thread can use it, and BeginInvoke
        /// does not wait for the change.
        /// </summary>
        public void SetSignalLostMessage(bool visible)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    SignalLostTextBlock.Visibility = visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }));
        }

        /// <summary>
        /// Height and Width change only when the parameters carry them. The title is built from
        /// RegistratorIP, so that should be set first; archive windows also get the archive minimum
        /// size.
        /// </summary>
        public void SetWindowParams(VideoWindowParams parameters, bool isArchive)
        {
            Top = (double)parameters.Top;
            Left = (double)parameters.Left;

            if (parameters.Height != null)
                Height = (double)parameters.Height;

            if (parameters.Width != null)
                Width = (double)parameters.Width;

            Topmost = parameters.OnTop;

            SetAspectRatio(parameters.AspectRatio);

            Title = RegistratorIP + "\\" + parameters.CameraName;

            if (isArchive)
            {
                MinHeight = (double)CommonHelper.ArchiveWindowHeight;
                MinWidth = (double)CommonHelper.ArchiveWindowWidth;
            }

            SetScreenNumber(parameters.ScreenNumberMaximized);

            DriverType = parameters.DriverType;
        }

        /// <summary>
        /// The work period is truncated to whole seconds, e.g. 90.7 s becomes 90, and 0 means none;
        /// the index is taken from Render.WindowInx and is null without a render.
        /// </summary>
        public VideoWindowParams GetWindowParams()
        {
            var v_Height = Height;
            var v_Width = Width;
            var v_Top = this.Top;
            var v_Left = this.Left;
            var WorkPeriodValue = WorkPeriod?.TotalSeconds ?? 0;
            var _cameraIndex = Render?.WindowInx;

            return new VideoWindowParams(
                v_Height,
                v_Width,
                v_Top,
                v_Left,
                (int)WorkPeriodValue,
                (int?)_cameraIndex,
                Topmost,
                AspectRatio,
                ScreenNumber,
                CameraName,
                StartDateTime,
                DriverType
                );
        }

        /// <summary>
        /// Read by Window_Closing when it reports the close; a plain Close leaves it false.
        /// </summary>
        private bool _rememberWindow;
        public void Close(bool rememberWindow)
        {
            _rememberWindow = rememberWindow;
            Close();
        }

        /// <summary>
        /// Tells the driver that the window closed: its place, its camera and, for an archive
        /// window, the time it showed. With rememberWindows the driver opens it there again.
        /// </summary>
        public void SendCloseCommand(WindowType type, bool rememberWindows, string cameraId = null)
        {
            // The archive time falls back to StartDateTime when there is no render or it has no
            // DtInfo.
            var command = type == WindowType.Archive
                ? new ArchiveWindowCloseInfoCommand { Time = Render?.DtInfo ?? StartDateTime }
                : (WindowCloseInfoCommand)new LiveWindowCloseInfoCommand();
            command.CoordinateX = Left;
            command.CoordinateY = Top;
            command.Width = Width;
            command.Height = Height;
            command.CameraIndex = CameraIndex;
            command.CameraId = cameraId;
            command.RegistratorIP = RegistratorIP;
            command.RememberWindow = rememberWindows;
            // Nothing is sent when the window has no context.
            Context?.Messager.SendCommand(command, DriverType);
        }

        /// <summary>
        /// A closing live window hands its cell back to the window an alarm window displaced, frees
        /// its cell and lets its camera forget it; an archive window the user closes lets its
        /// camera forget it (a camera that closes its archive windows has disposed their children
        /// first); either kind stops its video and reports the close.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Unsubscribed first so no further tick can call Close during closing; removing a
                // handler that was never added does nothing.
                ChannelContainer.Instance.OneSecondEvent -= Instance_OneSecondEvent;
                SendCloseCommand(IsArhive ? WindowType.Archive : WindowType.Live, _rememberWindow);
                if (!IsArhive && Context != null)
                {
                    // Runs while this window still occupies its cell, before CleanCell frees it.
                    RestoreLastWindow();
                    Context.Polyscreen.CleanCell(CameraIndex, RegistratorIP);
                    var camera = Context.DriversProvider.GetCameraByIndex(RegistratorIP, CameraIndex, DriverType);
                    // The camera's live window is dropped only when it is this window, so closing
                    // another window leaves the camera's current one alone.
                    if ((camera as Camera)?.LiveWindow == this)
                        camera.DisposeLiveWindow();
                    StopVideo();
                }
                else if (!ChildDisposed && Context != null)
                    Context.DriversProvider.GetCameraByIndex(RegistratorIP, CameraIndex, DriverType)?.CloseArchive(false, this);
                // Runs for both kinds; when the camera has already disposed the children,
                // ChildDisposed makes this a no-op.
                DisposeChilds();
            }
            catch (Exception ex)
            {
                Logger.WriteEntry($"{ex.Message}\r\n{ex.StackTrace}\r\n{ex.InnerException}", EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// The title bar's maximize and restore go the way of the double click: maximized on the
        /// window's own screen, restored to the place and aspect ratio it had.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == (int)WinApi.WM.SYSCOMMAND)
            {
                // The low four bits of wParam are used by the system, so they are masked off
                // before comparing with SC values.
                var command = (WinApi.SC)(wParam.ToInt32() & 0xFFF0);
                if (command == WinApi.SC.MAXIMIZE && WindowState != WindowState.Maximized)
                    SetFullScreenSettings();
                else if (command == WinApi.SC.RESTORE && WindowState == WindowState.Maximized)
                    RestoreScreenSettings();
            }
            // The message is not marked handled, so WPF still performs the maximize or restore
            // after the settings are saved or restored.
            return IntPtr.Zero;
        }
    }

}
