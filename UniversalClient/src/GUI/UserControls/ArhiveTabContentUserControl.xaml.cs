/*
 * Hosts the archive playback panel for one camera view: a shared video render control is placed
 * into this control's panel, and an expander, a timeline, date and time pickers and play, pause,
 * stop, speed, zoom and save buttons drive that render's archive stream. Expanding the panel
 * subscribes to render and timeline events and calls GotoPosition, which starts the archive on a
 * worker thread; collapsing unsubscribes, stops the stream and shows the PTZ controls again.
 * Playback state lives in flags for running, paused, direction and a pending restart. StartArchive
 * subscribes to the render's position event and StopArchive removes it. In combined
 * live-and-archive mode the panel is disabled while the render seeks, and a dispatcher timer
 * together with the render's OnNeedPause event bring it back into a paused, forward-ready state.
 */
namespace UniversalClient.GUI.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    
    using UniversalClient.Implements;
    using UniversalClient.TimeLine;
    using UniversalClient.VideoRenderer;

    using GalvoRia.Archive.BaseTypes.Structs;
    using GalvoRia.Archive.GUI.TimeLine;
    using GalvoRia.Archive.ReaderBase;
    
    using Universal.BaseTypes;
    using Universal.BaseTypes.Common;
    using Universal.BaseTypes.Enums;
    using Universal.Common;
    using Universal.Common.ChannelScreens;
    using RenderControl = Universal.Common.RenderControl;

    using Button = System.Windows.Controls.Button;
    using Expander = System.Windows.Controls.Expander;
    using UserControl = System.Windows.Controls.UserControl;
    using Timer = System.Windows.Threading.DispatcherTimer;
    using EventArgs = System.EventArgs;

    /// <summary>
    /// Interaction logic for ArhiveTabContentUserControl.xaml
    /// </summary>
    public partial class ArhiveTabContentUserControl : UserControl, IDisposable
    {
        /// <summary>
        /// Fallback timer started by SetEnabled(false). Each tick calls m_Render_OnNeedPause with
        /// no position; that call restarts the timer for another 3 seconds while the render still
        /// reports a running archive.
        /// </summary>
        private readonly Timer setEnabledTimer = new Timer();
        /// <summary>
        /// Static, so it is shared by every instance: only the first archive opened in combined
        /// mode starts backward from the current time. GotoPosition clears it, and nothing shown
        /// sets it back.
        /// </summary>
        private static bool m_FirstCall = true;
        /// <summary>
        /// Render control supplied by the caller; its parent Border is moved into RenderPanel by
        /// the main constructor and removed again by Dispose.
        /// </summary>
        private RenderControl m_Render;

        private SaveArchiveForm saveArchiveForm;

        private SaveImageForm _saveImageForm;
        internal MotionReport mReport;

        private SetMarker mSetMarker;

        /// <summary>
        /// Playback direction. StartArchive and PauseBtn_Click(bool) read it, so it must be set
        /// before they are called.
        /// </summary>
        private bool m_Backward;

        /// <summary>
        /// True when the control shows the archive only, with no switch back to live video; it
        /// decides whether stops return to live, whether seeking pauses, and whether collapsing is
        /// allowed.
        /// </summary>
        private bool m_OnlyArchive;

        /// <summary>
        /// While true, expanderPanel_Collapsed re-expands the panel instead of tearing playback
        /// down; Dispose and RunArchive clear it briefly so that a collapse goes through.
        /// </summary>
        private bool m_DisableCollapse;
        /// <summary>
        /// Whether the driver can pause the archive stream itself; if not, a pause is emulated by
        /// stopping the stream and a resume restarts it from the timeline cursor.
        /// </summary>
        private bool m_streamPauseSupported;
        /// <summary>
        /// Camera address and index from the last RunArchive; Tune compares against them to decide
        /// between re-seeking the same camera and re-tuning.
        /// </summary>
        private string _ip;
        private int _cameraIndex;
        private readonly DriverType _driverType;

        /// <summary>
        /// Set before the stream is started and kept true during an emulated pause, so it means "a
        /// session is active" rather than "the render is streaming".
        /// </summary>
        private bool m_isArhiveRun;
        private bool m_isPaused;
        /// <summary>
        /// Set after m_Render_OnNeedPause has stopped the stream; the next PlayBtn_Click treats the
        /// archive as not running and starts it again forward. StopArchive clears it.
        /// </summary>
        private bool m_RestartOnPause;

        /// <summary>
        /// Current enabled state of the expander and timeline, so SetEnabled can skip repeated
        /// calls without restarting the timer.
        /// </summary>
        private bool _enabled = true;

        ////**************************************************************************************************
        #region Construct

        public ArhiveTabContentUserControl()
        {
            // Must run first: the handlers wired below refer to named elements that
            // InitializeComponent creates.
            this.InitializeComponent();
            setEnabledTimer.Tick += setEnabledTimer_Tick;
            // The date is picked in dateTimeSelector1; the plain picker, which Apply reads, follows it.
            dateTimeSelector1.SelectedDateChanged += dateTimeSelector_SelectedDateChanged;
            dateTimeSelector1.CalendarOpened += dateTimeSelector_CalendarOpened;
            dateTimeSelector1.CalendarClosed += dateTimeSelector1_CalendarClosed;
        }

        public IClientContext ClientContext { get; }

        /// <summary>
        /// Requires the render's Parent to be a Border, since it is cast to one for the size
        /// bindings. The last steps pick the initial button layout, then hide or show buttons by
        /// driver support, and finally ask the driver whether it can pause the stream; a missing
        /// driver entity counts as no pause support.
        /// </summary>
        public ArhiveTabContentUserControl(IClientContext context, RenderControl render, bool onlyArchive, DriverType driverType) : this()
        {
            m_Render = render;
            _driverType = driverType;
            // Index 0 places the video under any other children of RenderPanel.
            RenderPanel.Children.Insert(0, (UIElement)m_Render.Parent);
            ClientContext = context;

            // One-way bindings make the render's Border follow the panel's actual size on every
            // layout pass, so the video fills the panel as it resizes.
            var heightBinding = new System.Windows.Data.Binding("ActualHeight") { Source = RenderPanel, Mode = System.Windows.Data.BindingMode.OneWay };
            var widthBinding = new System.Windows.Data.Binding("ActualWidth") { Source = RenderPanel, Mode = System.Windows.Data.BindingMode.OneWay };

            ((Border)m_Render.Parent).SetBinding(WidthProperty, widthBinding);
            ((Border)m_Render.Parent).SetBinding(HeightProperty, heightBinding);
            expanderPanel.Visibility = Visibility.Visible;
            expanderPanel.IsExpanded = false;

            newTimeLineUserControl.OnUserTimeChange += newTimeLineUserControl_OnUserTimeChange;
            newTimeLineUserControl.OnUserTimeChangeAndPlay += newTimeLineUserControl_OnUserTimeChangeAndPlay;

            // With onlyArchive the expander cannot be collapsed by the user from the start.
            m_OnlyArchive = onlyArchive;
            m_DisableCollapse = onlyArchive;

            if (m_FirstCall && !m_OnlyArchive)
            {
                // ПЕРВЫЙ воспроизводимый архив всегда запускается в обратном направлении
                PreparePlayBack();
            }
            else
            {
                PreparePlay();
            }

            InitButtons(driverType);


            m_streamPauseSupported = ClientContext.DriversProvider.GetDriverEntity(driverType)?.ArchivePauseSupported() ?? false;
        }

        /// <summary>
        /// Shows and enables each control by the capabilities the driver reports. Unsupported
        /// buttons become Hidden, not Collapsed, so the toolbar layout keeps its spacing. PlayBtn
        /// and the speed buttons are only enabled or disabled here, because the Prepare methods
        /// manage their visibility. TimeCalendar in the list disables the time and date pickers and
        /// collapses the Apply button; TimeLineHidden collapses the timeline. A null list throws
        /// ArgumentNullException.
        /// </summary>
        private void SetButtonsEnabled(IEnumerable<ArchiveSupported> archiveSupports)
        {
            if (archiveSupports == null)
                throw new ArgumentNullException(nameof(archiveSupports));

            // Copied once so that the many Contains checks do not enumerate the source again.
            var archs = archiveSupports.ToList();

            SaveArchiveBtn.IsEnabled = archs.Contains(ArchiveSupported.Save);
            SaveArchiveBtn.Visibility = SaveArchiveBtn.IsEnabled ? Visibility.Visible : Visibility.Hidden;

            SaveImageBtn.IsEnabled = archs.Contains(ArchiveSupported.ScreenShoot);
            SaveImageBtn.Visibility = SaveImageBtn.IsEnabled ? Visibility.Visible : Visibility.Hidden;

            SetMarker.IsEnabled = archs.Contains(ArchiveSupported.DigitalMark);
            SetMarker.Visibility = SetMarker.IsEnabled ? Visibility.Visible : Visibility.Hidden;

            ShowMotionDetectorReport.IsEnabled = archs.Contains(ArchiveSupported.MotionReport);
            ShowMotionDetectorReport.Visibility = ShowMotionDetectorReport.IsEnabled ? Visibility.Visible : Visibility.Hidden;

            PlayFastBtn.IsEnabled = archs.Contains(ArchiveSupported.Play);
            PlayLessBtn.IsEnabled = archs.Contains(ArchiveSupported.Play);

            PlayBackBtn.IsEnabled = archs.Contains(ArchiveSupported.PlayBack);
            PlayBackBtn.Visibility = PlayBackBtn.IsEnabled ? Visibility.Visible : Visibility.Hidden;

            PlayBtn.IsEnabled = archs.Contains(ArchiveSupported.PlayFrw);

            ZoomOutBtn.IsEnabled = archs.Contains(ArchiveSupported.ZoomInOut);
            ZoomOutBtn.Visibility = ZoomOutBtn.IsEnabled ? Visibility.Visible : Visibility.Hidden;

            ZoomInBtn.IsEnabled = archs.Contains(ArchiveSupported.ZoomInOut);
            ZoomInBtn.Visibility = ZoomInBtn.IsEnabled ? Visibility.Visible : Visibility.Hidden;

            newTimeLineUserControl.Visibility = archs.Contains(ArchiveSupported.TimeLineHidden) ? Visibility.Collapsed : Visibility.Visible;

            timePicker.IsEnabled = !archs.Contains(ArchiveSupported.TimeCalendar);
            this.dateTimeSelector1.IsEnabled = timePicker.IsEnabled;
            DateAndTimeApply.Visibility = timePicker.IsEnabled ? Visibility.Visible : Visibility.Collapsed;
        }

        private void InitButtons(DriverType driverType)
        {
            // No null check here, unlike the pause-support query in the constructor, so the driver
            // entity is expected to exist.
            var supported = ClientContext.DriversProvider.GetDriverEntity(driverType).GetArchiveViewSupported();
            SetButtonsEnabled(supported);
        }

        /// <summary>
        /// Points the render at an archive stream of the given camera and opens the panel. When
        /// this is not the first play, the panel is first collapsed so the Collapsed handler stops
        /// and unsubscribes the previous session, then collapse is locked again regardless of
        /// m_OnlyArchive. The final expand runs expanderPanel_Expanded, which starts playback at
        /// the position set through SelectedDateTime.
        /// </summary>
        public void RunArchive(string ip, int cameraIndex, DateTime dt, bool firstPlay, DriverType driverType, StreamInfo archStreamInfo)
        {
            if (!firstPlay)
            {
                m_DisableCollapse = false;
                expanderPanel.IsExpanded = false;
                m_DisableCollapse = true;
            }
            _ip = ip;
            _cameraIndex = cameraIndex;

            var channelInfo = new ChannelInfo(ip, cameraIndex, App.GetVideoType(driverType), false, driverType);
            var cs = ClientContext.ChannelService.GetChannelScreen(channelInfo);
            
            // Both flags are passed as true together with the archive stream info; the channel
            // screen comes from the channel service for the given driver type.
            m_Render.TuneByChannel(true, true, cs, archStreamInfo);

            SelectedDateTime = dt;
            expanderPanel.IsExpanded = true;
        }

        /// <summary>
        /// For the same camera and index, the current stream is put into the paused,
        /// restart-pending state at dt, and PlayBtn_Click then plays forward from the timeline
        /// cursor. Any other camera goes through a full RunArchive.
        /// </summary>
        public void Tune(string IP, int cameraIndex, DateTime dt, DriverType driverType, StreamInfo archStreamInfo)
        {
            if (this._ip == IP && this._cameraIndex == cameraIndex)
            {
                m_Render_OnNeedPause(dt, false);
                PlayBtn_Click(null, null);
            }
            else
                RunArchive(IP, cameraIndex, dt, false, driverType, archStreamInfo);
        }
        #endregion
        ////**************************************************************************************************
        #region IDisposable Members

        public void Dispose()
        {
            // The timeline's shutdown handler is called directly because this control is torn down
            // without the dispatcher shutting down.
            newTimeLineUserControl.Dispatcher_ShutdownStarted(null, null);
            newTimeLineUserControl.OnUserTimeChange -= newTimeLineUserControl_OnUserTimeChange;
            newTimeLineUserControl.OnUserTimeChangeAndPlay -= newTimeLineUserControl_OnUserTimeChangeAndPlay;
            // Clearing the lock lets the collapse below run the full teardown in
            // expanderPanel_Collapsed: stop the stream and unsubscribe from the render.
            m_DisableCollapse = false;
            expanderPanel.IsExpanded = false;
            if (saveArchiveForm != null)
                saveArchiveForm.Close();
            if (mReport != null)
                mReport.Close();
            if (mSetMarker != null)
                mSetMarker.Close();
            if (_saveImageForm != null)
                _saveImageForm.Close();
            // Removes the render's Border that the constructor inserted, so the render can be
            // placed elsewhere.
            RenderPanel.Children.Clear();
        }
        #endregion


        ////**************************************************************************************************
        #region запуск по новому риске
        public void newTimeLineUserControl_OnUserTimeChange(DateTime userChangedNewTime)
        {
            if (IsArhiveRun)
            {
                StopArchive(false);
                // установить новую стрелку
                newTimeLineUserControl.Time = userChangedNewTime;

                PlayArchive(m_Backward, userChangedNewTime);
            }
        }

        /// <summary>
        /// Starts playback only when no session is active. PlayBtn_Click then plays forward from
        /// the timeline's current Time.
        /// </summary>
        private void newTimeLineUserControl_OnUserTimeChangeAndPlay(DateTime userChangedNewTime)
        {
            if (!IsArhiveRun)
                PlayBtn_Click(null, null);
        }

        /// <summary>
        /// Callback through which the timeline asks the render for its record spans and events on a
        /// day. The out arrays are null whenever the result is false, including when there is no
        /// render or the render throws.
        /// </summary>
        private bool GetTimeLineByDate(
            DateTime archiveDate,            
            out TimelineRecord[] allSpanByDay,
            out TimelineRecord[] allEventLogByDay,
            out TimelineRecord[] spanByDay,
            out TimelineRecord[] eventLogByDay)
            {
            allSpanByDay = null;
            allEventLogByDay = null;
            spanByDay = null;
            eventLogByDay = null;

            try
            {
                return m_Render != null && m_Render.GetTimeLine(
                    archiveDate,
                    out allSpanByDay,
                    out allEventLogByDay,
                    out spanByDay,
                    out eventLogByDay);
            }
            catch
            {
                return false;
            }
        }
        #endregion

        
        /// <summary>
        /// falseCollapsed marks the Expanded event raised when a blocked collapse is reverted; that
        /// event is skipped so handlers are not subscribed twice and playback is not restarted. On
        /// a real expand it hides the PTZ controls, subscribes to the render and timeline, and
        /// starts playback through GotoPosition.
        /// </summary>
        private void expanderPanel_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                if(falseCollapsed)
                {
                    falseCollapsed = false;
                    return;
                }

                if (m_Render == null)
                    return;
                m_Render.HidePTZControl();
                m_Render.GotoPosition += GotoPosition;
                m_Render.OnArhiveChangeViewMode += TuneTimeLine;
                newTimeLineUserControl.GetTimeLine += GetTimeLineByDate;
                GotoPosition();
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message + ex.InnerException + ex.StackTrace,
                                  LogEntryType.ErrorWriteApplicationInformationToLog);
            }
        }

        /// <summary>
        /// Starts archive playback when the panel opens. In combined mode the stream is run at
        /// speed 32 towards the target and the panel stays disabled until the render pauses it
        /// through m_Render_OnNeedPause or the fallback timer does so. The pickers and timeline are
        /// moved to the start time t first, and m_isArhiveRun is set before the worker starts, so
        /// UI calls made meanwhile see an active session.
        /// </summary>
        internal void GotoPosition()
        {
            DateTime t; // начала архива

            // пуск по умолчанию
            m_Backward = m_FirstCall && !m_OnlyArchive;
            if (m_Backward)
            {
                m_Render.PauseTime = DateTime.MinValue;
                t = DateTime.Now; // в обратном потоке - по текущему времени
                m_FirstCall = false;
            }
            else
            {
                m_Render.PauseTime = newTimeLineUserControl.Time;
                t = m_Render.PauseTime - TimeSpan.FromMilliseconds(500);   // чтоб арх поток достиг стрелки
            }

            // Archive-only mode just plays; combined mode seeks and then waits for a pause.
            bool needPause = !m_OnlyArchive;

            if(needPause)
            {
                if(m_isPaused)
                {
                    // Only the pause buttons are switched back (onlyVisual); the stream itself is
                    // not touched.
                    PauseBtn_Click(true);
                }
                SetEnabled(false);
            }

            dateTimeSelector1.SelectedDate = t;
            timePicker.Time = t;
            newTimeLineUserControl.Date = t;

            newTimeLineUserControl.Time = t;

            // Single is true only when the render shows exactly one camera.
            newTimeLineUserControl.Single = m_Render.CameraCount == 1;

            m_isArhiveRun = true;
            // стартануть курсором времени в этой позиции в обратном направлении - если будет начато временем - цикл не пойдёт              
            Thread thr = new Thread(() =>
            {
                try
                {
                    if (!m_OnlyArchive)
                    {
                        // Speed 32 applies only in combined mode, where the stream is meant to
                        // reach the pause position quickly.
                        m_Render.Speed = 32;
                    }
                    m_Render.Backward = m_Backward;
                    // streamRestart is false on this first start after expanding; the other start
                    // paths use the default true.
                    StartArchive(t, false);
                    if (needPause)
                    {
                        // The handler is subscribed only after the stream has been started, so a
                        // pause request is not handled before the start.
                        m_Render.OnNeedPause += m_Render_OnNeedPause;
                    }
                }
                catch(Exception)       
                {
                    //ignore
                }
            });
            // Exceptions inside the worker are swallowed, so a failed start leaves m_isArhiveRun
            // true and the panel disabled until the timer tick re-enables it.
            thr.Start();
        }

        /// <summary>
        /// Runs when the render changes its view mode: recomputes single-camera mode and makes the
        /// timeline reload by calling its calendar handler with null arguments.
        /// </summary>
        internal void TuneTimeLine()
        {
            newTimeLineUserControl.Single = m_Render.CameraCount == 1;
            newTimeLineUserControl.calendarForArchive_SelectedDateChanged(null, null);
        }

        /// <summary>
        /// Enables or disables the expander and timeline together. Disabling arms the fallback
        /// timer for 30 seconds when synchro is active and 3 seconds otherwise; the timer is
        /// stopped on every state change, so enabling cancels any pending tick.
        /// </summary>
        private void SetEnabled(bool IsEnabled)
        {   
            if (_enabled == IsEnabled) return;
            setEnabledTimer.Stop();

            _enabled = IsEnabled;            
            expanderPanel.IsEnabled = IsEnabled;
            newTimeLineUserControl.IsEnabled = IsEnabled;

            if (!_enabled)
            {
                var synchroActive = m_Render.CheckSynchro();
                setEnabledTimer.Interval = TimeSpan.FromSeconds(synchroActive ? 30 : 3);
                setEnabledTimer.Start();
            }
        }

        /// <summary>
        /// Calls m_Render_OnNeedPause with DateTime.MinValue, so it pauses and re-enables the UI
        /// without moving the position.
        /// </summary>
        private void setEnabledTimer_Tick(object sender, EventArgs e)
        {
            m_Render_OnNeedPause(DateTime.MinValue, true);
        }

        /// <summary>
        /// Set by expanderPanel_Collapsed when it reverts a blocked collapse, and cleared by the
        /// next expanderPanel_Expanded, which then returns early.
        /// </summary>
        bool falseCollapsed = false; // истиный = ложный

        /// <summary>
        /// When collapse is locked, the expander is re-expanded at once. Otherwise this is the
        /// teardown that pairs with expanderPanel_Expanded: re-enable the UI, drop the timeline and
        /// render subscriptions, stop the stream (back to live unless archive-only), reset the
        /// buttons to forward layout and show the PTZ controls again. Closing the calendar popup is
        /// best effort and any failure is ignored.
        /// </summary>
        private void expanderPanel_Collapsed(object sender, RoutedEventArgs e)
        {
            if(m_DisableCollapse)
            {
                falseCollapsed = true;
                (((Expander)sender)).IsExpanded = true;
                return;
            }
            SetEnabled(true);
            newTimeLineUserControl.GetTimeLine -= GetTimeLineByDate;
            m_Render.GotoPosition -= GotoPosition;
            m_Render.OnArhiveChangeViewMode -= TuneTimeLine;
            StopBtn_Click(null, null);
            PreparePlay();
            m_Render.ShowPTZControl();
            try
            {
                if (dateTimeSelector1.calendarPopup.IsOpen)
                    dateTimeSelector1.calendarPopup.IsOpen = false;
            }
            catch { }
        }

        ////**************************************************************************************************

        #region размер графика времени

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        void ZoomInBtnClick(object sender, RoutedEventArgs e)
        {
            this.newTimeLineUserControl.ZoomIn();
        }

        void ZoomOutBtnClick(object sender, RoutedEventArgs e)
        {
            this.newTimeLineUserControl.ZoomOut();
        }
        #endregion       

        ////**************************************************************************************************   
        #region PlayBackControlPanel видеоархива

        internal bool IsPaused
        {
            get { return m_isPaused; }
        }

        internal bool IsArhiveRun
        {
            get { return m_isArhiveRun; }
        }

        /// <summary>
        /// Stops the render's archive stream and removes this control's handlers from its position
        /// and pause events; the pause handler is removed under the render's pauseLock, the same
        /// lock m_Render_OnNeedPause takes. switchToReal is passed to the render to return to live
        /// video. m_isArhiveRun is left alone, so callers decide whether the session ends.
        /// </summary>
        public void StopArchive(bool switchToReal)
        {
            m_Render.OnArchiveChangePosition -= TimeLineUserControl_OnArchiveChangePosition;
            lock (m_Render.pauseLock)
            {
                m_Render.OnNeedPause -= m_Render_OnNeedPause;
            }
            m_Render.StopArchiveInPolyScreen(switchToReal);
            m_RestartOnPause = false;
        }

        /// <summary>
        /// Keyboard shortcuts, active only while the panel is expanded: Z back, X forward, C
        /// slower, V faster, minus and plus zoom, Space pauses or resumes through whichever pause
        /// button is visible and enabled. Each key checks that its button is enabled. Ctrl+S
        /// matches only when Control is the sole modifier.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (expanderPanel.IsExpanded)
            {
                switch (e.Key)
                {
                    case Key.Z:
                        if (PlayBackBtn.IsEnabled)
                        { PlayBack_Click(null, null); }
                        break;
                    case Key.X:
                        if (PlayBtn.IsEnabled)
                        { PlayBtn_Click(null, null); }
                        break;
                    case Key.C:
                        if (PlayLessBtn.IsEnabled)
                        { PlayLessBtn_Click(null, null); }
                        break;
                    case Key.V:
                        if (PlayFastBtn.IsEnabled)
                        { PlayFastBtn_Click(null, null); }
                        break;
                    case Key.Subtract:
                        if (ZoomOutBtn.IsEnabled)
                        { ZoomOutBtnClick(null, null); }
                        break;
                    case Key.Add:
                        if (ZoomInBtn.IsEnabled)
                        { ZoomInBtnClick(null, null); }
                        break;
                    case Key.Space:
                        if (PauseBtn.IsEnabled && (PauseBtn.Visibility == Visibility.Visible))
                        { ChangePauseState(PauseBtn, false); }
                        else if (PauseBtn2.IsEnabled && (PauseBtn2.Visibility == Visibility.Visible))
                        { ChangePauseState(PauseBtn2, false); }
                        break;
                }

                if((Keyboard.Modifiers == ModifierKeys.Control) && (e.Key == Key.S))
                {
                    SaveArchiveBtn_Click(null, null);
                }
            }
        }

        /// <summary>
        /// Воспроизведение архива в нужном направлении
        /// </summary>
        /// <param name="backward">Обратное - да/нет</param>
        /// <param name="playTime">время, с которого будет запущен архив</param>
        private void PlayArchive(bool backward, DateTime playTime)
        {
            m_Backward = backward;
            StartArchive(playTime);
            m_isArhiveRun = true;
            if (IsPaused)
            {                
                PauseBtn_Click(true);
            }
        }
        /// <summary>
        /// Готовит панель воспроизведения видеоархива для воспроизведения панели "Прямое направление"
        /// </summary>
        private void PreparePlay()
        {
            m_isPaused = false;
            SaveImageBtn.IsEnabled = true;
            PlayBtn.Visibility = Visibility.Hidden;
            PauseBtn2.Visibility = Visibility.Visible;
            PlayBackBtn.Visibility = Visibility.Visible;
            PauseBtn.Visibility = Visibility.Hidden;
            StopBtn.Style = (Style) StopBtn.FindResource("StopButtonStyle");
            statusText.Text = "Воспроизведение";
        }


        /// <summary>
        /// кнопка "Воспроизвести" в сторону "Прямое направление"
        /// </summary>
        public void PlayBtn_Click(object sender, RoutedEventArgs e)
        {
            if (m_RestartOnPause)
            {
                m_RestartOnPause = false;
                m_isArhiveRun = false;
            }
            else
            {
                if (m_Backward && IsArhiveRun)
                {
                    StopArchive(false);
                    m_isArhiveRun = false;
                }
            }
            if (!IsArhiveRun)
            {
                PreparePlay();
                PlayArchive(false, newTimeLineUserControl.Time);
                PauseBtn2.Focus();
            }
            else
            {
                if (IsPaused)
                {
                    PauseBtn_Click(false);
                }
            }
        }

        /// <summary>
        /// Готовит панель воспроизведения видеоархива для воспроизведения в обратном направлении панели "Обратное направление"
        /// </summary>
        private void PreparePlayBack()
        {
            m_isPaused = false;
            SaveImageBtn.IsEnabled = true;
            PlayBackBtn.Visibility = Visibility.Hidden;
            PauseBtn.Visibility = Visibility.Visible;
            PlayBtn.Visibility = Visibility.Visible;
            PauseBtn2.Visibility = Visibility.Hidden;
            StopBtn.Style = (Style) StopBtn.FindResource("StopButtonStyle");
            statusText.Text = "Воспроизведение";
        }

        /// <summary>
        /// кнопка "Воспроизвести" в сторону "Обратное направление"
        /// </summary>
        private void PlayBack_Click(object sender, RoutedEventArgs e)
        {
            if (!m_Backward && IsArhiveRun)
            {                
                StopArchive(false);
                m_isArhiveRun = false;
            }
            if (!IsArhiveRun)
            {
                PreparePlayBack();
                PlayArchive(true, newTimeLineUserControl.Time);
                PauseBtn.Focus();
            }
            else
            {
                if (IsPaused)
                {                    
                    PauseBtn_Click(false);
                }
            }
        }


        private void PauseBtn_Click(object sender, RoutedEventArgs e)
        {
            ChangePauseState(sender, false);
        }

        /// <summary>
        /// Chooses the pause button of the current direction, PauseBtn for backward and PauseBtn2
        /// for forward, so the right button pair is switched.
        /// </summary>
        private void PauseBtn_Click(bool onlyVisual)
        {
            object sender = m_Backward ? PauseBtn : PauseBtn2;
            ChangePauseState(sender, onlyVisual);
        }

        /// <summary>
        /// Старт/стоп
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="onlyVisual"></param>
        private void ChangePauseState(object sender, bool onlyVisual)
        {
            if (!IsArhiveRun)
                return;

            if (!IsPaused)
            {
                //stopping:
                m_isPaused = true;
                if (((Button)sender).Name == "PauseBtn")
                {
                    if (PauseBtn.IsEnabled) PauseBtn.Visibility = Visibility.Hidden;
                    if (PlayBackBtn.IsEnabled)
                    {
                        PlayBackBtn.Visibility = Visibility.Visible;
                        PlayBackBtn.Focus();
                    }
                }
                else if (((Button)sender).Name == "PauseBtn2")
                {
                    if (PauseBtn2.IsEnabled) PauseBtn2.Visibility = Visibility.Hidden;
                    if (PlayBtn.IsEnabled)
                    {
                        PlayBtn.Visibility = Visibility.Visible;
                        PlayBtn.Focus();
                    }
                }
            }
            else
            {
                //starting:
                m_isPaused = false;
                if (((Button)sender).Name == "PauseBtn")
                {
                    if (PauseBtn.IsEnabled) PauseBtn.Visibility = Visibility.Visible;
                    if (PlayBackBtn.IsEnabled) PlayBackBtn.Visibility = Visibility.Hidden;
                }
                else if (((Button)sender).Name == "PauseBtn2")
                {
                    if (PauseBtn2.IsEnabled) PauseBtn2.Visibility = Visibility.Visible;
                    if (PlayBtn.IsEnabled) PlayBtn.Visibility = Visibility.Hidden;
                }
            }

            if (!onlyVisual)
            {
                if (!m_streamPauseSupported)
                {
                    if (m_isPaused)
                    {
                        m_Render.SetArchivePosition();
                        StopArchive(false);
                    }
                    else
                    {
                        StartArchive(newTimeLineUserControl.Time);
                    }
                }
                else
                {
                    m_Render.Pause();
                }
            }
            RefreshStatus();
        }
        
        /// <summary>
        /// Ends the session: both play buttons visible, both pause buttons hidden, image saving
        /// disabled. The stream returns to live video unless the control is archive-only. Calls
        /// without an active session do nothing.
        /// </summary>
        public void StopBtn_Click(object sender, RoutedEventArgs e)
        {
            if (IsArhiveRun)
            {                
                PlayBtn.Visibility = Visibility.Visible;
                PlayBackBtn.Visibility = Visibility.Visible;
                PauseBtn.Visibility = Visibility.Hidden;
                PauseBtn2.Visibility = Visibility.Hidden;
                StopBtn.Style = (Style)StopBtn.FindResource("StopButtonStyle");
                SaveImageBtn.IsEnabled = false;
                m_isArhiveRun = false;
                m_isPaused = false;

                StopArchive(!m_OnlyArchive);

                statusText.Text = "Стоп";
            }
        }

        /// <summary>
        /// The speed is appended only when it differs from 1 by more than 0.1: speed 2 gives
        /// "Воспроизведение X 2", and speed 1.05 gives no suffix. Invariant culture keeps the
        /// decimal point, e.g. "X 0.5".
        /// </summary>
        private void RefreshStatus()
        {
            string status = IsPaused ? "Пауза" : "Воспроизведение";
            if (Math.Abs(m_Render.Speed - 1) > 0.1f)
            {
                status += " X " + m_Render.Speed.ToString(CultureInfo.InvariantCulture);
            }
            statusText.Text = status;
        }
        /// <summary>
        /// Speed changes are ignored when no session is active; the status line is refreshed so it
        /// shows the new factor.
        /// </summary>
        private void PlayLessBtn_Click(object sender, RoutedEventArgs e)
        {           
            if (!IsArhiveRun)
                return;
            m_Render.Slower();
            RefreshStatus();
        }      

        private void PlayFastBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!IsArhiveRun)
                return;
            m_Render.Faster();
            RefreshStatus();
        }

        /// <summary>
        /// A form left minimized is reused and activated; otherwise a new topmost modal form opens
        /// for the selected channel at the timeline cursor. After ShowDialog returns, the reference
        /// is kept only if the form's state is Minimized, so later clicks and
        /// SetVisibleChildsWindows can reach it.
        /// </summary>
        private void SaveArchiveBtn_Click(object sender, RoutedEventArgs e)
        {
            if(saveArchiveForm != null)
            {
                saveArchiveForm.Activate();
            }
            else
            {
                saveArchiveForm = new SaveArchiveForm(m_Render.SelectedChannelInfo, newTimeLineUserControl.Time, ClientContext.DriversProvider)
                { Topmost = true };
                saveArchiveForm.ShowDialog();
                if (saveArchiveForm.WindowState != WindowState.Minimized)
                saveArchiveForm = null;
            }
        }

        /// <summary>
        /// Pauses through the current direction's button, so both the stream and the buttons
        /// change; already paused or inactive sessions are left as they are.
        /// </summary>
        public void Pause()
        {
            if(IsArhiveRun && !IsPaused)
            {
                PauseBtn_Click(false);
            }
        }

        /// <summary>
        /// Works only during a session, and pauses first so the frame being saved stays still. The
        /// form is reused on the same terms as the save-archive form.
        /// </summary>
        private void SaveImageBtn_Click(object sender, RoutedEventArgs e)
        {
            if (IsArhiveRun)
            {
                Pause();
                if (_saveImageForm != null)
                {
                    _saveImageForm.Activate();
                }
                else
                {
                    _saveImageForm = new SaveImageForm(m_Render)
                    {Topmost = true};
                    _saveImageForm.ShowDialog();
                    if (_saveImageForm.WindowState != WindowState.Minimized)
                        _saveImageForm = null;
                }
            }
        }

        /// <summary>
        /// Jumps to the date in the plain picker combined with the hour, minute and second of
        /// timePicker; milliseconds are dropped, so a time of 14:05:30.700 gives 14:05:30 on that
        /// day. The stream is stopped but m_isArhiveRun stays set, so an active session is
        /// restarted in the same direction at the new time, while an inactive one only moves the
        /// cursor. The render's interval cache is cleared so it is rebuilt for the new position.
        /// </summary>
        public void DateAndTimeApply_Click(object sender, RoutedEventArgs e)
        {
            // проверяем что дата установлена
            if (dateTimeSelector.SelectedDate.HasValue)
            {
                //если стримминг уже запущен, то его останавливаем
                if (IsArhiveRun)
                {
                    StopArchive(false);                    
                }

                DateTime date = dateTimeSelector.SelectedDate.Value;
                // устанавливаем интервал времени в актуальной дате и сбрасываем интевалы
                newTimeLineUserControl.Date = date;
                var selectedTime = new DateTime(date.Year, date.Month, date.Day, timePicker.Time.Hour, timePicker.Time.Minute, timePicker.Time.Second);

                newTimeLineUserControl.Time = selectedTime;
                newTimeLineUserControl.ScrollToCurrentPosition(m_Backward);
                m_Render.ArchChannel.TimeIntearvals?.ClearIntervals();

                timePicker.Time = selectedTime;

                //если на паузе т.е. стрим приостановлен, то его заного запускаем
                if (IsArhiveRun)
                {
                    PlayArchive(m_Backward, selectedTime);
                }
            }
        }

        #region запуск воспроизведения видеоархива
        /// <summary>
        /// Subscribes to position updates and starts the stream from dtStart in the current
        /// direction; the third argument tells the render whether this is a fresh start. The
        /// archive agent is then notified with streamRestart. Failures are logged and not rethrown,
        /// so callers carry on as if the start succeeded.
        /// </summary>
        private void StartArchive(DateTime dtStart, bool streamRestart = true)
        {
            try
            {
                m_Render.OnArchiveChangePosition += TimeLineUserControl_OnArchiveChangePosition;
                m_Render.StartArchiveInPolyScreen(dtStart, m_Backward, !IsArhiveRun);
                m_Render.ArchiveAgent.OnStartArchive(m_Render, dtStart, streamRestart);
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message + ex.StackTrace, LogEntryType.ErrorWriteApplicationInformationToLog);
            }
        }
        #endregion
        ////**************************************************************************************************


        public void m_Render_OnNeedPause(DateTime newDateTimePosition, bool fromTimer)
        {
            if(m_Render.IsArchiveRunning)
            {
                setEnabledTimer.Interval = TimeSpan.FromSeconds(3);
                setEnabledTimer.Stop();
                setEnabledTimer.Start();
                return;
            }
            lock(m_Render.pauseLock)
            {
                m_Render.OnNeedPause -= m_Render_OnNeedPause;
            }
            SetEnabled(true);
            PauseBtn_Click(false);
            statusText.Text = "Пауза";
            StopArchive(false);
            m_RestartOnPause = true;
            PlayBtn.Focus();
            m_Backward = false;
            m_Render.ResetPlay();
            if (newDateTimePosition == DateTime.MinValue)
                return;
            if(fromTimer)
            {
                TimeLineUserControl_OnArchiveChangePosition(newDateTimePosition);
            }
            else
            {
                SelectedDateTime = newDateTimePosition;
            }
        }

        /// <summary>
        /// Write-only. Always moves the timeline and the text label. The date picker is updated
        /// only while a restart is pending or in the first two seconds (00:00:00 to 00:00:01) or
        /// last two (23:59:58 to 23:59:59) of a day, so it follows day changes during playback
        /// without being rewritten on every position update: 23:59:58 updates it, 12:00:00 does
        /// not.
        /// </summary>
        public DateTime SelectedDateTime
        {
            set
            {
                newTimeLineUserControl.SelectedDateTime = value;
                if (m_RestartOnPause || (value.Hour == 0 && value.Minute == 0 && value.Second < 2) ||
                    (value.Hour == 23 && value.Minute == 59 && value.Second > 57))
                {
                    dateTimeSelector1.SelectedDate = value;
                }
                CurrentDateText.Text = value.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture );
            }
        }

        /// <summary>
        /// Posts the update to this control's dispatcher at DataBind priority so the timeline and
        /// labels are changed on the UI thread; errors in the update are ignored.
        /// </summary>
        private void TimeLineUserControl_OnArchiveChangePosition(DateTime newDateTimePosition)
        {
            var _ = Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new ThreadStart(() => {
                try
                {
                    SelectedDateTime = newDateTimePosition;
                }
                catch (Exception)
                {
                    //ignore
                }
            }));
        }      

        /// <summary>
        /// The report opens non-modal with the main window as owner; once created, later clicks
        /// only activate it, and Dispose closes it.
        /// </summary>
        private void ShowMotionDetectorReport_Click(object sender, RoutedEventArgs e)
        {            
            if(mReport != null)
            {
                mReport.Activate();
            }
            else
            {
                mReport = new VideoRenderer.MotionReport(this) { Owner = Application.Current.MainWindow };
                mReport.Show();
            }
        }

        /// <summary>
        /// Rebuilds the blackout dates of dateTimeSelector1 each time its calendar opens, from the
        /// render's recorded intervals, which it treats as ascending. For FileReader sources a
        /// missing list shows a "no recording" message, and a single zero-length interval warns
        /// that other days have none. A selected date outside the recorded range or inside a gap is
        /// moved to the nearest recorded day and NeedApply is set. A null SelectedDate compares
        /// false and is never moved.
        /// </summary>
        private void dateTimeSelector_CalendarOpened(object sender)
        {      
           var intervals = m_Render.GetFilled();
            if (intervals == null)
            {
                if (_driverType == DriverType.FileReader)
                {
                    MessageBox.Show("Нет записи!", "", MessageBoxButton.OK, MessageBoxImage.Hand);

                }
                return;
            }

            if (intervals.Length == 1 && intervals[0].Start == intervals[0].Final && _driverType == DriverType.FileReader)
                MessageBox.Show("Нет записи в другие дни!", "", MessageBoxButton.OK, MessageBoxImage.Hand);

            this.dateTimeSelector1.BlackoutDates.Clear();
            var start = intervals[0].Start;
            // Keeps start at least two days above DateTime.MinValue so that subtracting one day
            // below cannot go below MinValue, which DateTime arithmetic does not allow.
            var Start2Year = DateTime.MinValue + TimeSpan.FromDays(2);
            if (start < Start2Year)
            {
                start = Start2Year;
            }

            if (dateTimeSelector1.SelectedDate < start)
            {
                this.dateTimeSelector1.NeedApply = true;
                this.dateTimeSelector1.SelectedDate = start;
            }
            this.dateTimeSelector1.BlackoutDates.Add(new CalendarDateRange(DateTime.MinValue, start - TimeSpan.FromDays(1)));



            var final = intervals[intervals.Length - 1].Final;
            // Same guard at the top: final + 1 day must stay at or below DateTime.MaxValue.
            var Final2Year = DateTime.MaxValue - TimeSpan.FromDays(2);            
            if (final > Final2Year)
            {
                final = Final2Year;
            }            

            if (dateTimeSelector1.SelectedDate > final)
            {
                this.dateTimeSelector1.NeedApply = true;
                this.dateTimeSelector1.SelectedDate = final;
            }
            this.dateTimeSelector1.BlackoutDates.Add(new CalendarDateRange(final + TimeSpan.FromDays(1), DateTime.MaxValue));

            if (intervals.Length > 1)
            {
                for (var i = 0; i < intervals.Length - 1; i++)
                {
                    if(dateTimeSelector1.SelectedDate > intervals[i].Final && dateTimeSelector1.SelectedDate < intervals[i + 1].Start)
                    {
                        this.dateTimeSelector1.NeedApply = true;
                        this.dateTimeSelector1.SelectedDate = intervals[i + 1].Start;
                    }
                    // Each gap is blacked out from the day after one interval ends to the day
                    // before the next starts; when the gap is shorter than that, the range is
                    // clamped to the single day at start.
                    start = intervals[i].Final + TimeSpan.FromDays(1);
                    final = intervals[i + 1].Start - TimeSpan.FromDays(1);
                    if (final < start)
                        final = start;
                    this.dateTimeSelector1.BlackoutDates.Add(new CalendarDateRange(start, final));
                }

            }
        }

        /// <summary>
        /// Opens the panel and plays forward from 10 seconds before the event, e.g. an event at
        /// 12:00:10 starts at 12:00:00. Both date pickers and timePicker get the new time before
        /// DateAndTimeApply_Click reads them.
        /// </summary>
        public void GotoEventTime(DateTime dt)
        {
            var newDT = dt.AddSeconds(-10);
            expanderPanel.IsExpanded = true;
            expanderPanel.IsEnabled = true;
            try
            {
                if (dateTimeSelector1.calendarPopup.IsOpen)
                    dateTimeSelector1.calendarPopup.IsOpen = false;
            }
            catch { }

            dateTimeSelector.SelectedDate = newDT;
            dateTimeSelector1.SelectedDate = newDT;
            timePicker.Time = newDT;
            m_Backward = false;
            DateAndTimeApply_Click(null, null);
        }

        #region динамический календарь
        /// <summary>
        /// For the plain picker: limits the visible range to the first recorded start and the last
        /// recorded end, and blacks out the days between consecutive intervals. A single interval
        /// leaves no gaps to fill.
        /// </summary>
        private void dateTimeSelector_CalendarOpened(object sender, RoutedEventArgs e)
        {
            var intervals = m_Render.GetFilled();
            if (intervals == null)
                return;
            //нижняя граница
            dateTimeSelector.DisplayDateStart = intervals[0].Start;
            //верхняя граница
            dateTimeSelector.DisplayDateEnd = intervals[intervals.Length - 1].Final;
            //что посредине
            dateTimeSelector.BlackoutDates.Clear();
            if (intervals.Length <= 1)
                return;
            for (int i = 0; i < intervals.Length - 1; i++)
                dateTimeSelector.BlackoutDates.Add(new CalendarDateRange(intervals[i].Final + TimeSpan.FromDays(1), intervals[i + 1].Start - TimeSpan.FromDays(1)));
        }

        #endregion

        /// <summary>
        /// Keeps the plain picker, which DateAndTimeApply_Click reads, equal to dateTimeSelector1.
        /// </summary>
        private void dateTimeSelector_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            dateTimeSelector.SelectedDate = dateTimeSelector1.SelectedDate;
        }


        /// <summary>
        /// Blackout dates are cleared on close because dateTimeSelector_CalendarOpened rebuilds
        /// them from fresh intervals on every open.
        /// </summary>
        private void dateTimeSelector1_CalendarClosed()
        {
            dateTimeSelector1.calendar.BlackoutDates.Clear();
        }


        #region SetMarker

        /// <summary>
        /// A new marker is placed at the timeline cursor and edited in a modal dialog; as with the
        /// save forms, the reference is kept only if the dialog is minimized when ShowDialog
        /// returns.
        /// </summary>
        private void SetMarker_Click(object sender, RoutedEventArgs e)
        {
            if(mSetMarker != null)
            {
                mSetMarker.Activate();
            }
            else
            {
                ArchiveMarker marker = new ArchiveMarker();
                marker.MarkerDateTime = newTimeLineUserControl.Time;
                mSetMarker = new SetMarker(marker, ClientContext) { Owner = Application.Current.MainWindow };
                mSetMarker.ShowDialog();
                if (mSetMarker.WindowState != WindowState.Minimized)
                mSetMarker = null;
            }
        }

        #endregion


        /// <summary>
        /// Minimizes or restores every child form that is still referenced, so they follow this
        /// tab's visibility; hiding also closes the open date popup of dateTimeSelector1.
        /// </summary>
        public void SetVisibleChildsWindows(bool visible)
        {
            if (visible)
            {
                if (saveArchiveForm != null)
                {
                    saveArchiveForm.WindowState = WindowState.Normal;
                }

                if (_saveImageForm != null)
                {
                    _saveImageForm.WindowState = WindowState.Normal;
                }

                if (mSetMarker != null)
                {
                    mSetMarker.WindowState = WindowState.Normal;
                }

                if (mReport != null)
                {
                    mReport.WindowState = WindowState.Normal;
                }
            }
            else
            {
                if (saveArchiveForm != null)
                {
                    saveArchiveForm.WindowState = WindowState.Minimized;
                }

                if (_saveImageForm != null)
                {
                    _saveImageForm.WindowState = WindowState.Minimized;
                }

                if (mSetMarker != null)
                {
                    mSetMarker.WindowState = WindowState.Minimized;
                }

                if (mReport != null)
                {
                    mReport.WindowState = WindowState.Minimized;
                }

                if(dateTimeSelector1.IsPopupOpen)
                {
                    dateTimeSelector1.IsPopupOpen = false;
                }
            }
        }
        #endregion
    }
}
