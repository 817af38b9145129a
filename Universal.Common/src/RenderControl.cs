/*
 * Shows the pictures of a native video decoder window (the avc_dec API) inside a WPF Border or
 * Popup through a D3DImage that is refreshed on CompositionTarget.Rendering ticks. A polyscreen
 * layout splits the window into frames, and the avc_dec.FrameLink row for WindowInx maps each
 * frame to a channel-screen index. Live channels attach themselves to frames. Archive view instead
 * builds ArhiveChannelScreen objects and, per integer host IP in Channels, a reader and a timeline
 * ReaderChannel. Archive playback runs through StartArchiveInPolyScreen and RunMultyReaders, and
 * the render tick turns decoded timestamps into DtInfo and position and pause events; with more
 * than one connected host, a background arbiter thread keeps readers in step. MultyReaders is also
 * the lock for MultyReaders, MultyTimelines and Channels, which the UI, arbiter and stop threads
 * all use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using GalvoRia.Realtime.BaseTypes.Structs;
using System.Threading;
using System.Windows.Threading;
using Universal.Common.Base;
using Universal.Common.Polyscreen;
using GalvoRia.Archive.ReaderClient;
using System.Windows.Input;
using GalvoRia.Archive.BaseTypes.Structs;
using GalvoRia.Archive.ReaderBase.Enums;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;
using Universal.Common.ChannelScreens;
using GalvoRia.Archive.ReaderClient.Interfaces;
using GalvoRia.Archive.ReaderClient.Structs;
using GalvoRia.BaseClient;

namespace Universal.Common
{
    /// <summary>
    /// One instance owns one native window; WindowInx and the rendering subscription are meaningful
    /// only when the constructor got a non-negative window index and set Initialized.
    /// </summary>
    public class RenderControl : UserControl, IArchiveControl, IRenderControl, IVnRender, IDisposable
    {
        /// <summary>
        /// Stays false when AttachWindow or CreateOneFrameWindowEx returns a negative index; the
        /// constructor then returns early without archive agent, mouse handlers or rendering.
        /// </summary>
        public bool Initialized = false;

        /// <summary>
        /// First index into avc_dec.FrameLink and the handle passed to every avc_dec call for this
        /// control.
        /// </summary>
        public uint WindowInx { get; set; }
        public FrameworkElement Parent { get; }
        public bool IsArchiveTabExpanded { get; private set; }
        
        /// <summary>
        /// These private fields hide the inherited FrameworkElement sizes; they hold the pixel size
        /// passed to GetBackBuffer and are refreshed on each render tick from Parent's actual size
        /// when that is non-zero.
        /// </summary>
        private uint Width;
        private uint Height;

        /// <summary>
        /// Frame picked at mouse-down by SaveCursorPosition; OnMouseMove pans this frame, and
        /// MouseUp resets it to 0.
        /// </summary>
        private int _chosenFrameInx = 0;
        
        protected int m_channelIndex;
        /// <summary>
        /// Copy of the FrameLink row taken before a double-click switches to single-frame view,
        /// used to restore the layout; the constructor allocates it only for multi-channel windows
        /// (channelIndex below zero).
        /// </summary>
        protected int[] PrevFrameLink;
        /// <summary>
        /// Scratch layout handed to SelectPolyscreen; entries hold channel-screen indexes or -1 for
        /// an empty frame.
        /// </summary>
        protected int[] NewFrameLink;
        /// <summary>
        /// Frame count of the current layout; StopVideo sets it to 0, and that value makes a second
        /// StopVideo call return at once.
        /// </summary>
        public uint CameraCount = 1;
        /// <summary>
        /// Snapshot of NotAvailable taken when a double-click leaves the polyscreen for
        /// single-frame view.
        /// </summary>
        private int[] _prevNotAvailable;
        /// <summary>
        /// Archive screens keyed by channel-screen index; null outside archive view, and
        /// GetArhiveChannels keeps it in step with the linked frames.
        /// </summary>
        public Dictionary<int, ArhiveChannelScreen> m_ArchChannels;
        private StreamInfo m_ArchiveStreamInfo;
        private bool m_Proportional = true;

        /// <summary>
        /// Layout index for PolyScreenBase and avc_dec; 0 is the single-frame layout, and -1 means
        /// none was selected yet.
        /// </summary>
        protected int m_PolyscreenInx = -1;
        /// <summary>
        /// Layout to return to on the next double-click in single-frame view; -1 when there is
        /// none.
        /// </summary>
        protected int prevPolyscreenInx = -1;

        /// <summary>
        /// Frames marked as receiving no video; a list, so a frame can appear more than once.
        /// </summary>
        private List<int> NotAvailable = new List<int>();

        /// <summary>
        /// Default speed bounds; InitArchiveAgent replaces _minSpeed and _maxSpeed with the values
        /// the agent reports through IArchiveAgentExtend.
        /// </summary>
        private static readonly double SpeedMaxValue = 32;
        private static readonly double SpeedMinValue = 0.5;
        private double _maxSpeed = SpeedMaxValue;
        private double _minSpeed = SpeedMinValue;

        /// <summary>
        /// Static, so these are shared by every RenderControl in the process.
        /// </summary>
        private static ChannelScreens.BaseChannelScreen audioChannel = null;
        private static RenderControl audioRender = null;

        public Grid MainGrid;

        /// <summary>
        /// Set when SetBackBuffer throws; while it is set, render ticks only retry ResetWindow and
        /// skip drawing.
        /// </summary>
        private bool _recreateD3Dimg;
        public Image m_image = new Image();
        private D3DImage _d3Dimg = new D3DImage();
        private TimeSpan _lastRender;
        public bool IsArchiveView;
        public bool IsArchiveRunning;
        public bool IsSoundAvailable;
        private bool _isArchiveRun;

        /// <summary>
        /// Position last published through OnArchiveChangePosition and the OSD; SetArchivePosition
        /// is its only writer after StartArchiveInPolyScreen.
        /// </summary>
        public DateTime DtInfo { get; private set; } = DateTime.MinValue;
        /// <summary>
        /// Setting it to DateTime.MinValue makes the next changed position arm it one second behind
        /// that position in the play direction, so a position that has not moved back by more than
        /// a second then raises OnNeedPause.
        /// </summary>
        public DateTime PauseTime = DateTime.MaxValue;
        /// <summary>
        /// Throttles ArchiveAgent.PositionCompute to one call per 250 ms.
        /// </summary>
        private DateTime _lastDtUpdate = DateTime.MinValue;

        // У каждого RenderControl свой под-набор каналов
        public Dictionary<int, ReaderChannel> MultyReaders { get; private set; } = new Dictionary<int, ReaderChannel>();
        /// <summary>
        /// Second ReaderChannel per host, used only for timeline queries in GetTimeLine, so those
        /// queries do not go through the playback reader.
        /// </summary>
        public Dictionary<int, ReaderChannel> MultyTimelines { get; private set; } = new Dictionary<int, ReaderChannel>();
        /// <summary>
        /// Host integer IP to camera indexes (stored as bytes) for the frames of the current
        /// layout; its keys decide which readers TuneMultyReaders keeps or creates.
        /// </summary>
        public Dictionary<int, List<byte>> Channels = new Dictionary<int, List<byte>>();
        /// <summary>
        /// Real for live view, Play or Pause in archive view; the value is pushed to
        /// avc_dec.SetArchiveState.
        /// </summary>
        public CurrentState m_currentState = CurrentState.Real;
        /// <summary>
        /// Host and camera of the selected frame; GetTimeLine returns per-camera timeline arrays
        /// only for this pair.
        /// </summary>
        private int _selectedIp = -1;
        private int _selectedCamInx = -1;
        public int SelectedFrameInx { get; private set; } = -1;
        /// <summary>
        /// Frame selected before a double-click into single view, so returning to the polyscreen
        /// reselects the same frame.
        /// </summary>
        private int _prevSelectedFrameInx = -1;
        /// <summary>
        /// Per-frame zoom level kept in the range 0 to 63 by OnMouseWheel; 0 means not zoomed and
        /// disables panning.
        /// </summary>
        private int[] ZoomCoef = new int[avc_dec.MAX_FRAMES_IN_WINDOW];
        
        /// <summary>
        /// The first adapter check waits 20 s after construction, then it retries every 10 s until
        /// SetAdapter succeeds; the signed difference in the render tick keeps the test working
        /// when TickCount wraps.
        /// </summary>
        private int _nextSetAdapterTickCount = Environment.TickCount + 20000;
        private const int SetAdapterPeriod = 10000;
        public bool NeedCheckAdapter = true;
        
        public object pauseLock = new Object();

        /// <summary>
        /// Playback multiplier; readers receive its reciprocal, so Speed 2 is sent as 0.5.
        /// </summary>
        public double Speed { get; set; } = 1;

        /// <summary>
        /// Start of the current archive run, passed by ref to PositionCompute, which may adjust it.
        /// </summary>
        private DateTime m_dtStart;
        private DateTime m_currentDateTimePosition;
        /// <summary>
        /// Counts render ticks with no back buffer while the position differs from DtInfo; after 20
        /// such ticks the position is published anyway.
        /// </summary>
        private int _dtRepeat;

        public event OnArchiveChangePositionDelegate OnArchiveChangePosition;

        public event OnNeedPauseDelegate OnNeedPause;
        public event NoParameterDelegate OnArhiveChangeViewMode;
        public event NoParameterDelegate GotoPosition;

        /// <summary>
        /// Host, audio index and frame of the archive audio source; m_audioFrameInx of -1 means
        /// audio is off.
        /// </summary>
        int m_audioIP;
        int m_audioInx = -1;
        int m_audioFrameInx = -1;

        // Конструктор для передачи в графическую часть компьютерной памяти для декодирования
        private DriverType _driverType;
        /// <summary>
        /// A negative channelIndex builds an empty multi-frame window; otherwise frame 0 is bound
        /// to that channel, which either resumes if already running or connects first, choosing a
        /// substream when the window is small enough. A negative native window index shows an error
        /// box and leaves the control uninitialized. Mouse handlers are attached only when expand
        /// is true, and rendering starts last, after FrameLinks are written.
        /// </summary>
        public RenderControl(FrameworkElement parent, IClientContext context, uint width, uint height, int channelIndex, bool useAlpha, bool expand, DriverType driverType)
        {
            Parent = parent;
            _driverType = driverType;
            ClientContext = context;
            // Runs before the native window is created so m_image is already in the visual tree
            // and Width and Height are resolved.
            InitGraphics(parent, width, height);
            m_channelIndex = channelIndex;
            int iWindow;
            ChannelScreens.BaseChannelScreen chs = null;
            bool connected = true;
            if (m_channelIndex < 0)
            {
                // Окно для воспроизведения нескольких видеоканалов
                PrevFrameLink = new int[avc_dec.MAX_FRAMES_IN_WINDOW];
                iWindow = avc_dec.AttachWindow(0, 0, width, height, useAlpha);
            }
            else
            {
                // Окно для воспроизведения одного видеоканала
                chs = ClientContext.ChannelService.ChannelsScreens.GetEntity(m_channelIndex);
                if (chs.m_bRun) chs.Play();
                else
                {
                    bool fSubstream = false;
                    // Parent must be a Border on this path or the cast throws.
                    Thickness t = ((Border) parent).BorderThickness;
                    fSubstream = chs.SubStreamEnough((int)t.Left, (int)t.Top, (int)width, (int)height);
                    connected = chs.Connect(fSubstream);
                }

                // Proportional and the stream of the bound channel are fixed here; the
                // Proportional setter can change scaling later.
                iWindow = avc_dec.CreateOneFrameWindowEx(0, 0, width, height, useAlpha, chs.rt_stream, m_Proportional, false);
                CameraCount = 1;
            }
            if (iWindow < 0)
            {
                // Вывести предупреждение
                MessageBox.Show("Проверьте корректность установки драйвера видеоадаптера и перезапустите \"Универсальный клиент\"", "Ошибка при работе с графическим интерфейсом",
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                return;
            }
            
            // DriverType.None leaves ArchiveAgent null; archive calls that use it without ?. would
            // then throw.
            if (driverType != DriverType.None) InitArchiveAgent(driverType);

            Initialized = true;
            WindowInx = (uint)iWindow;
            // A failed connect passes -1 as the frame argument for the stream and marks frame 0 as
            // having no video, so the decoder shows its no-video state.
            if (!connected)
            {
                avc_dec.AssignFrameToDecoder(chs != null ? (uint)chs.rt_stream : (uint)m_channelIndex, WindowInx, -1);
                SetFrameNotAvailable(0);
            }
            AssignFrameLinks(chs);
            // Only expanded controls get zoom, pan, selection and double-click handling; Dispose
            // unsubscribes in all cases, which is harmless when nothing was added.
            if (expand)
            {
                parent.PreviewMouseDown += OnMouseLeftButtonDown;
                parent.MouseWheel += OnMouseWheel;
                parent.PreviewMouseMove += OnMouseMove;
                parent.PreviewMouseUp += MouseUp;
            }
            StartRendering();
        }

        /// <summary>
        /// A Border gets a new Grid holding m_image and loses its border thickness; a Popup hosts
        /// m_image directly; other parents get no child. A width of 0 means take the parent's
        /// current actual size; otherwise the parent is resized to the given size.
        /// </summary>
        private void InitGraphics(FrameworkElement parent, uint width, uint height)
        {
            if (parent is Border border)
            {
                border.Child = new Grid{Name = "renderGrid"};
                ((Grid)border.Child).Children.Add(m_image);
                border.BorderThickness = new Thickness(0,0,0,0);
            }
            else if (parent is System.Windows.Controls.Primitives.Popup popup)
            {
                popup.Child = m_image;
            }

            m_image.VerticalAlignment = VerticalAlignment.Stretch;
            m_image.HorizontalAlignment = HorizontalAlignment.Stretch;
            
            m_image.Source = _d3Dimg;

            if (width == 0)
            {
                width = (uint)parent.ActualWidth;
                height = (uint)parent.ActualHeight;
            }
            else
            {
                parent.Width = width;
                parent.Height = height;
            }
            
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Clears the whole FrameLink row and all zoom levels for this window, then, for a
        /// single-channel window, links frame 0 to the channel and registers this control at frame
        /// 0 in the channel's m_Renders.
        /// </summary>
        private void AssignFrameLinks(BaseChannelScreen chs)
        {
            NewFrameLink = new int[avc_dec.MAX_FRAMES_IN_WINDOW];
            for (int inx = 0; inx < avc_dec.MAX_FRAMES_IN_WINDOW; inx++)
            {
                ZoomCoef[inx] = 0;
                avc_dec.FrameLink[WindowInx, inx] = -1;
                NewFrameLink[inx] = -1;
            }
            if (m_channelIndex >= 0)
            {
                avc_dec.FrameLink[WindowInx, 0] = m_channelIndex;
                if (chs != null) chs.m_Renders.Add(this, 0);
            }
        }
        
        /// <summary>
        /// Speed bounds come from the agent only when it implements IArchiveAgentExtend; otherwise
        /// the 0.5 and 32 defaults stay.
        /// </summary>
        private void InitArchiveAgent(DriverType driverType)
        {
            ArchiveAgent = ClientContext.DriversProvider.GetDriverEntity(driverType).CreateAgent();
            if (ArchiveAgent is IArchiveAgentExtend extend)
            {
                ArchiveSupportInfo archiveSupportInfo = extend.GetSupportInfo();
                _minSpeed = archiveSupportInfo.SpeedInfo.MinSpeed;
                _maxSpeed = archiveSupportInfo.SpeedInfo.MaxSpeed;
            }
        }

        public IClientContext ClientContext { get; private set; }
        
        public IDriverArchiveAgent ArchiveAgent { get; set; }

        // При архивном просмотре изображения всегда берется из архива
        // В массиве каналов самоочищается ранее воспроизводившийся
        public ChannelScreens.ArhiveChannelScreen ArchChannel
        {
            get 
            {
                // First() follows the dictionary's enumeration order, so with several archive
                // channels this is not tied to the selected frame.
                if (m_ArchChannels == null) return null;
                Dictionary<int, ChannelScreens.ArhiveChannelScreen>.ValueCollection coll = m_ArchChannels.Values;
                return coll == null ? null : coll.First();
            }
        }

        /// <summary>
        /// Returns true only when ResetWindow reports success and does not throw; the caller keeps
        /// retrying on later ticks while it returns false.
        /// </summary>
        private bool RecreateRenderer()
        {
            try
            {
                if (!avc_dec.ResetWindow(WindowInx)) return false;
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs on the UI thread for every WPF frame. Each pass may rebind the adapter, recover a
        /// lost surface, then copies the decoder's back buffer into the D3DImage at most every 20
        /// ms. In archive Play it also converts the decoded timestamp into a position, handles a
        /// pending pause and publishes the position. Any exception replaces the D3DImage with a new
        /// one.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // After a successful SetAdapter the check is switched off; a failure leaves it on, and
            // the next attempt happens SetAdapterPeriod later.
            if (NeedCheckAdapter && Environment.TickCount - _nextSetAdapterTickCount >= 0)
            {
                try
                {
                    // The screen point of the image tells the decoder which monitor, and so which
                    // adapter, the window is on.
                    avc_dec.POINT point = new avc_dec.POINT(m_image.PointToScreen(new Point()));
                    avc_dec.SetAdapter(WindowInx, point);
					NeedCheckAdapter = false;
				}
                catch
                {}
                _nextSetAdapterTickCount = Environment.TickCount + SetAdapterPeriod;
            }

            // The frame that reset the renderer draws nothing; drawing resumes on the next tick
            // after a successful reset.
            if (_recreateD3Dimg)
            {
                _recreateD3Dimg = !RecreateRenderer();
                return;
            }
            RenderingEventArgs renderingEventArgs = (RenderingEventArgs)e;
            // _lastRender only advances when the decoder reported new content, so ticks keep
            // polling until a new picture arrives, but never draw twice within 20 ms.
            if (renderingEventArgs.RenderingTime - _lastRender <= TimeSpan.FromMilliseconds(20)) return;
            try
            {
                // Zero sizes occur while the parent is not laid out; the previous size is kept
                // then.
                if (Parent.ActualWidth != 0 && Parent.ActualHeight != 0)
                {
                    Width = (uint) Parent.ActualWidth;
                    Height = (uint) Parent.ActualHeight;
                }

                // IntPtr.Zero means the decoder has no surface for this size, which sends the tick
                // to the _dtRepeat branch.
                IntPtr tmp = avc_dec.GetBackBuffer(WindowInx, Width, Height);
                if (tmp != IntPtr.Zero)
                {
                    // D3DImage requires Lock around SetBackBuffer and AddDirtyRect; the catch
                    // unlocks before recovering so the image is not left locked.
                    _d3Dimg.Lock();
                    try
                    {
                        _d3Dimg.SetBackBuffer(D3DResourceType.IDirect3DSurface9, tmp, true);
                    }
                    catch
                    {
                        _d3Dimg.Unlock();
                        _recreateD3Dimg = !RecreateRenderer();
                        return;
                    }
                    
                    Int64 pDT = 0;
                    // Render reports whether the surface changed and returns the timestamp of the
                    // shown frame in pDT; 0 means no timestamp.
                    bool doUpdate = avc_dec.Render(WindowInx, out pDT);
                    if (doUpdate)
                    {
                        // The whole surface is marked dirty because the decoder may have redrawn
                        // any frame of the layout.
                        _d3Dimg.AddDirtyRect(new Int32Rect(0, 0, _d3Dimg.PixelWidth, _d3Dimg.PixelHeight));
                        _lastRender = renderingEventArgs.RenderingTime;
                    }
                    _d3Dimg.Unlock();

                    // Position tracking runs only in archive Play and only for frames that carry a
                    // timestamp.
                    if (doUpdate && m_currentState == CurrentState.Play && pDT != 0)
                    {
                        try
                        {
                            if ((DateTime.Now - _lastDtUpdate) > TimeSpan.FromMilliseconds(250))
                            {
                                _lastDtUpdate = DateTime.Now;
                                m_currentDateTimePosition = ArchiveAgent.PositionCompute(this, pDT, m_currentDateTimePosition, ref m_dtStart);
                            }

                            if (m_currentDateTimePosition != DtInfo)
                            {
                                // Остановка воспроизведения
                                if (OnNeedPause != null)
                                {
                                    // PauseTime - момент остановки воспроизведения в результате запроса
                                    if (PauseTime == DateTime.MinValue)
                                        PauseTime = Backward
                                            ? m_currentDateTimePosition + TimeSpan.FromSeconds(1)
                                            : m_currentDateTimePosition - TimeSpan.FromSeconds(1);
                                    else if (Backward && m_currentDateTimePosition <= PauseTime ||
                                             !Backward && m_currentDateTimePosition >= PauseTime)
                                        // Возникает ли в действительности запрос на остановку, контролируется снаружи (метод SwitchToRealtime)
                                        OnNeedPause.Invoke(m_currentDateTimePosition, true);
                                }

                                // Обновить положение курсора в таймлайн и дату-время в Osd
                                if ((m_currentDateTimePosition - DtInfo).Duration() > TimeSpan.FromSeconds(1) ||
                                    DtInfo == m_dtStart) SetArchivePosition();
                            }
                        }
                        catch { }
                    }
                    // Any tick with a back buffer restarts the count of ticks without one.
                    _dtRepeat = 0;
                }
                else if (m_currentDateTimePosition != DtInfo)
                {
                    // On the 21st tick without a back buffer the position is published;
                    // SetArchivePosition makes DtInfo equal the position, so this branch stays
                    // quiet until the position moves again.
                    _dtRepeat++;
                    if (_dtRepeat > 20)
                    {
                        SetArchivePosition();
                    }
                }
            }
            catch (Exception)
            {
                // The old image is detached before the new D3DImage is bound so the Image never
                // keeps the broken surface.
                m_image.Source = null;
                _d3Dimg = null;
                _d3Dimg = new D3DImage();
                m_image.Source = _d3Dimg;
            }
        }

        /// <summary>
        /// StopVideo unsubscribes here before SelectPolyscreen subscribes again, keeping a single
        /// handler on CompositionTarget.Rendering.
        /// </summary>
        private void StopRendering()
        {
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
        }
        
        private void StartRendering()
        {
            CompositionTarget.Rendering += CompositionTarget_Rendering;
        }

        /// <summary>
        /// Raises OnArchiveChangePosition for the timeline cursor and writes the time into OSD slot
        /// 1 with the invariant culture, so the text does not depend on the user's locale.
        /// </summary>
        public void SetArchivePosition()
        {
            // Обновить положение курсора в таймлайн и дату-время в Osd
            DtInfo = m_currentDateTimePosition;
            OnArchiveChangePosition?.Invoke(DtInfo);
            avc_dec.SetOSDforWindow(WindowInx, 1, DtInfo.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Disposes every archive screen but keeps the dictionary object for reuse.
        /// </summary>
        private void DisposeArchChannels()
        {
            foreach (ChannelScreens.ArhiveChannelScreen archChannel in m_ArchChannels.Values)
                archChannel.Dispose();
            m_ArchChannels.Clear();
        }

        // Освободить m_ArchChannels и MultyReaders
        private void ClearArchChannels()
        {
            // Archive screens are released before the readers they play through.
            if (m_ArchChannels != null)
            {
                DisposeArchChannels();
                m_ArchChannels = null;
            }
            lock (MultyReaders)
            {
                // RemoveMultyReader changes MultyReaders, which would invalidate a running
                // foreach, so each pass takes the first key, removes it and restarts enumeration
                // until the dictionary is empty.
                while (MultyReaders.Count > 0)
                    foreach (int readerIp in MultyReaders.Keys)
                    {
                        RemoveMultyReader(readerIp);
                        break;
                    }
                MultyReaders.Clear();
                MultyTimelines.Clear();
                Channels.Clear();
            }
        }

        // Получить массив каналов под блокировкой
        private int[] ChannelsKeys
        {
            get
            {
                // Gives an empty array after Dispose has cleared MultyReaders.
                if (MultyReaders == null) return new int[0];
                // Returns a copy, so callers can loop over hosts without holding the lock while
                // other threads change Channels.
                lock (MultyReaders) return Channels.Keys.ToArray();
            }
        }

        /// <summary>
        /// Called after every layout change from outside: any running archive start is cancelled,
        /// the return-from-double-click layout is forgotten, and archive view gets an empty
        /// m_ArchChannels while live view frees all archive screens and readers.
        /// </summary>
        private void AfterSelectPolyscreen()
        {
            _isArchiveRun = false;
            prevPolyscreenInx = -1;
            if (IsArchiveView)
            {
                if (m_ArchChannels == null) m_ArchChannels = new Dictionary<int, ArhiveChannelScreen>((int)avc_dec.MAX_FRAMES_IN_WINDOW);
                else DisposeArchChannels();
                _prevSelectedFrameInx = -1;
            }
            else ClearArchChannels();
        }

        /// <summary>
        /// Single-frame setup: the given channel fills layout 0, then archive state is reset for
        /// the chosen view.
        /// </summary>
        public void TuneByChannel(bool isArchiveView, bool proportional, BaseChannelScreen channel, StreamInfo archiveStreamStartInfo)
        {
            m_ArchiveStreamInfo = archiveStreamStartInfo;
            IsArchiveView = isArchiveView;
            m_Proportional = proportional;
            SelectPolyscreen(channel);
            AfterSelectPolyscreen();
        }

        /// <summary>
        /// Fills the 16-camera layout with screens of the host whose ChannelIP equals ip and whose
        /// camera index is at least firstInx, in the channel service's order. For example, with
        /// screens for cameras 2, 5 and 7 of that host and firstInx 5, frames 0 and 1 get cameras 5
        /// and 7 and frames 2 to 15 get -1.
        /// </summary>
        public void TuneByChannels(string ip, bool isArchiveView, bool proportional, int firstInx, StreamInfo archiveStreamInfo)
        {
            m_ArchiveStreamInfo = archiveStreamInfo;
            IsArchiveView = isArchiveView;
            m_Proportional = proportional;
            // Получить NewFrameLink по ip и firstInx - индексы с 16 камеras 
            int frameInx = 0;
            for (int i=0; i<ClientContext.ChannelService.ChannelsScreens.Count && frameInx < 16; i++)
            {
                IChannelInfo ci = ClientContext.ChannelService.ChannelsScreens.GetEntity(i).CI;
                if (ci.ChannelIP == ip && ci.CameraIndex >= firstInx)
                    NewFrameLink[frameInx++] = i; 
            }
            while (frameInx < 16)
                NewFrameLink[frameInx++] = -1;
            SelectPolyscreen(PolyScreenBase.PolyScreen16CamersIndex, NewFrameLink);

            AfterSelectPolyscreen();
        }

        /// <summary>
        /// Passes null zone data and a zero count, so the decoder clears the zones of that channel.
        /// </summary>
        public void ClearZones(uint ChannelIndex)
        {
            avc_dec.SetZones((int)ChannelIndex, null, null, 0, 704, 576);
        }

        /// <summary>
        /// Returns null for an empty frame instead of querying the channel service with -1.
        /// </summary>
        public ChannelScreens.BaseChannelScreen GetChannelScreenByFrameInx(int frameInx)
        {
            int channelInx = avc_dec.FrameLink[WindowInx, frameInx];
            return channelInx < 0 ? null : ClientContext.ChannelService.ChannelsScreens.GetEntity(channelInx);
        }

        // Создать m_ArchChannels[i] по m_channelIndex, у который есть WindowInx
        private void GetArhiveChannels()
        {
            try
            {
                // Сохраняем в m_ArchChannels архивные каналы по m_channelIndex
                List<int> rangeCamInx = new List<int>(m_ArchChannels.Keys);
                // Добавить каналы, которх нет, убрать те, что больше не используются
                for (int inxArchChanner = 0; inxArchChanner < CameraCount; inxArchChanner++)
                {
                    int channelInx = avc_dec.FrameLink[WindowInx, inxArchChanner];
                    if (channelInx >= 0)
                    {
                        ChannelScreens.BaseChannelScreen chs = ClientContext.ChannelService.ChannelsScreens.GetEntity(channelInx);
                        if (!m_ArchChannels.ContainsKey(channelInx))
                            m_ArchChannels.Add(channelInx, new ChannelScreens.ArhiveChannelScreen(chs, this, m_ArchiveStreamInfo));
                        else
                            rangeCamInx.Remove(channelInx);
                    }
                }
                foreach (int reserveInx in rangeCamInx)
                {
                    m_ArchChannels[reserveInx].Dispose();
                    m_ArchChannels.Remove(reserveInx);
                }
            }
            catch (Exception) {}
        }

        /// <summary>
        /// When true, timestamps are negated in the arbiter and the decoder counts time backwards.
        /// </summary>
        public bool Backward { get; set; }

        // Запуск архива в полиэкране (полностью или отдельного окна)
        public void StartArchiveInPolyScreen(DateTime dtStart, bool backward, bool resetSpeed)
        {
            DtInfo = dtStart;
            m_dtStart = dtStart;
            m_currentDateTimePosition = dtStart;
            ArchiveAgent.OnStartArchiveInPolyscreen(this);
            _dtRepeat = 0;
            Backward = backward;
            if (resetSpeed) Speed = 1;

            _isArchiveRun = true;

            RunMultyReaders(dtStart, false);

            if (!_isArchiveRun) return;

            avc_dec.ResetDateTime(WindowInx, dtStart.ToBinary(), Backward);
        }

        /// <summary>
        /// Clears _isArchiveRun so RunMultyReaders stops at its next check, then blocks the caller
        /// in 100 ms sleeps until that method has left. With SwitchToReal, each linked frame is
        /// reattached to its live channel and the archive channel is stopped; archive screens stay
        /// allocated. Reader threads are stopped on new threads when switching to live, so the
        /// caller does not wait for them, and inline otherwise.
        /// </summary>
        public void StopArchiveInPolyScreen(bool SwitchToReal)
        {
            // При восстановлении выбранного ранее канала - m_ArchChannels пока не освобождать, т.к. архив еще не остановлен окончательно!
            _isArchiveRun = false;
            while (IsArchiveRunning) Thread.Sleep(100);
            m_currentState = CurrentState.Real;
            avc_dec.SetArchiveState(WindowInx, (int)m_currentState);
            
            // Заносим в m_Renders запись о rt_видеоканале, переименовывая archChannel.channelIndex
            for (int screenInx = 0; screenInx < CameraCount; screenInx++)
            {
                ZoomCoef[screenInx] = 0;
                if (SwitchToReal)
                {
                    int archChannelInx = avc_dec.FrameLink[WindowInx, screenInx];
                    if (archChannelInx >= 0)
                    {
                        ClientContext.ChannelService.ChannelsScreens.GetEntity(archChannelInx).AttachScreen(this, screenInx);
                        // Стоп архивного канала
                        if (m_ArchChannels.ContainsKey(archChannelInx)) m_ArchChannels[archChannelInx].StopPlay();
                    }
                }
            }

            // Остановка потоков воспроизведения
            foreach (int ip in ChannelsKeys)
            {
                // Each foreach iteration has its own ip variable, so every thread stops a
                // different host.
                if (SwitchToReal) new Thread(() => StopVideoThread(ip)).Start();
                else StopVideoThread(ip);
            }
        }

        /// <summary>
        /// Wakes the arbiter so it reevaluates reader states now instead of after its timeout.
        /// </summary>
        public void SetArbiterEvent()
        {
            _arbiterEvent.Set();
        }

        /// <summary>
        /// AutoResetEvent: one Set releases one wait and then resets, so several Set calls before a
        /// wait count as one.
        /// </summary>
        private AutoResetEvent _arbiterEvent = new AutoResetEvent(false);

        /// <summary>
        /// Returns the last result computed by the arbiter thread, not a fresh check.
        /// </summary>
        public bool Synchro()
        {
            return m_Synchro;
        }
        private Thread m_ArbiterThread;

        /// <summary>
        /// Synchronisation is needed only when the layout uses more than one host and ReaderChannel
        /// reports more than one of them connected.
        /// </summary>
        public bool CheckSynchro()
        {
            int[] channelsKeys = ChannelsKeys;
            return channelsKeys.Length > 1 && ReaderChannel.ConnectedReaders(channelsKeys) > 1;
        }
        
        private bool m_Synchro;

        // Нити чтения для всех каналов на полиэкране
        private void ArbiterProcess()
        {
            // Keys are next-frame times, negated for backward play so ascending order is always
            // playback order; values are host IPs.
            SortedDictionary<long, int> wait = new SortedDictionary<long, int>();
            SortedDictionary<long, int> start = new SortedDictionary<long, int>();

            while (IsArchiveTabExpanded)
            {
                if (m_currentState == CurrentState.Play)
                {
                    if (!(m_Synchro = CheckSynchro()))
                    {
                        _arbiterEvent.WaitOne();
                        continue;
                    }

                    wait.Clear();
                    start.Clear();
                    // Разность отметок [Реального] времени
                    long diffMax;
                    int waitTimeout;

                    // Составить два списка: на паузе и воспроизводимые
                    int[] readerIps = ChannelsKeys;
                    int connectedCount = 0;
                    foreach (int ip in readerIps)
                    {
                        try
                        {
                            ReaderChannel mr;
                            lock (MultyReaders)
                                mr = MultyReaders[ip];
                            // Disconnected readers are left out of both lists and out of
                            // connectedCount.
                            if (!mr.IsConnected) continue;
                            connectedCount++;

                            long dt = mr.NextFrameDateTime;
                            if (Backward)
                                dt = -dt;
                            switch (mr.State)
                            {
                                case CurrentState.Play:
                                    try
                                    {
                                        wait.Add(dt, ip);
                                    }
                                    catch
                                    {
                                        // An equal time is shifted by one to keep both readers; a
                                        // third equal time makes this Add throw too, and the outer
                                        // catch skips that reader for this round.
                                        wait.Add(dt + 1, ip);
                                    }

                                    break;
                                case CurrentState.Pause:
                                    try
                                    {
                                        start.Add(dt, ip);
                                    }
                                    catch
                                    {
                                        start.Add(dt + 1, ip);
                                    }

                                    break;
                            }
                        }
                        catch
                        {
                        }
                    }

                    // Some connected readers are in neither Play nor Pause, for example still
                    // starting, so the decision waits up to 100 ms for them.
                    if (start.Count + wait.Count < connectedCount)
                    {
                        _arbiterEvent.WaitOne(100);
                        continue;
                    }

                    // The tolerance grows with speed: Speed 1 allows 5000 units of
                    // NextFrameDateTime, Speed 2 allows 10000.
                    diffMax = (long) (5000 * Speed);
                    waitTimeout = 1000;

                    if (start.Count > 0)
                    {
                        // Поиск первого кадра, с которым есть смысл сравнивать
                        long dt = start.First().Key;
                        // The reference is the earliest playing reader, or the earliest paused one
                        // when none plays.
                        if (wait.Count > 0) dt = wait.First().Key;

                        // Example with Speed 1: earliest playing at 100, paused at 3000 and 7000;
                        // 3000 is 2900 ahead and resumes, 7000 is 6900 ahead and ends the loop.
                        foreach (KeyValuePair<long, int> check in start)
                        {
                            // Дальше нет смысла сравнивать
                            if (check.Key - dt > diffMax) break;

                            ReaderChannel mr;
                            lock (MultyReaders)
                                if (!MultyReaders.TryGetValue(check.Value, out mr)) continue;

                            try
                            {
                                mr.Play();
                                // Т.к. расхождения было можно ожидать долго
                                waitTimeout = 2000;
                            }
                            catch {};
                        }
                    }

                    // На паузу начинаем паузить с конца, поэтому подразумеваем Reverse
                    if (wait.Count > 1)
                    {
                        long dt = wait.First().Key;

                        // Runs from the latest playing reader down. Example with Speed 1: playing
                        // at 0, 4000 and 6000; 6000 is paused, and 4000, being less than 5000
                        // ahead, ends the loop. The earliest reader is never paused, because its
                        // difference is 0.
                        foreach (KeyValuePair<long, int> check in wait.Reverse())
                        {
                            // Дальше нет смысла сравнивать
                            if (check.Key - dt < diffMax) break;

                            ReaderChannel mr;
                            lock (MultyReaders)
                                if (!MultyReaders.TryGetValue(check.Value, out mr)) continue;

                            try
                            {
                                mr.ExternalPause();
                                // Т.к. расхождения было можно ожидать долго
                                waitTimeout = 2000;
                            }
                            catch {};
                        }
                    }

                    // After a resume or pause the next round waits up to 2 s so readers have time
                    // to react before being judged again.
                    _arbiterEvent.WaitOne(waitTimeout);
                }
                else _arbiterEvent.WaitOne();
            }

            // Clearing the field lets CheckStartArbiterThread start a new arbiter later.
            m_ArbiterThread = null;
        }

        /// <summary>
        /// Starts the arbiter only when the layout uses more than one host and none is running.
        /// </summary>
        private void CheckStartArbiterThread()
        {
            if (ChannelsKeys.Count() > 1 && m_ArbiterThread == null)
            {
                m_ArbiterThread = new Thread(ArbiterProcess);
                m_ArbiterThread.Start();
            }
        }

        /// <summary>
        /// Wakes the arbiter so it sees the changed state, then waits for it on a helper thread, up
        /// to 2 s before aborting, so the caller is not blocked.
        /// </summary>
        private void StopArbiterThread()
        {
            if (m_ArbiterThread != null)
            {
                _arbiterEvent.Set();
                new Thread(() =>
                {
                    try
                    {
                        if (m_ArbiterThread != null && !m_ArbiterThread.Join(2000))
                            m_ArbiterThread.Abort();
                    }
                    catch { }
                    m_ArbiterThread = null;
                }).Start();
            }
        }

        /// <summary>
        /// The layout descriptor splits the image into SquarerX by SquarerY cells and each unit
        /// gives its edges in cells. For example, an 800 by 600 image on a 2 by 2 grid has 400 by
        /// 300 cells, so a unit with L 1, T 0, R 2, B 1 becomes left 400, top 0, right 800, bottom
        /// 300. Until the image is laid out, Width and Height are used instead.
        /// </summary>
        private RECT FrameRect(int FrameInx)
        {
            double wid, hei;
            if (m_image.ActualWidth > 0 && m_image.ActualHeight > 0)
            {
                wid = m_image.ActualWidth;
                hei = m_image.ActualHeight;
            }
            else
            {
                wid = Width;
                hei = Height;
            }
            PolyScreenBase.PolyScreenDescriptor desc = PolyScreenBase.GetPolyScreenDescriptorByIndex(m_PolyscreenInx);
            wid /= desc.SquarerX;
            hei /= desc.SquarerY;
            PolyScreenBase.PolyScreenUnit unit = desc.Units[FrameInx];
            return new RECT()
            {
                left = (int)(wid * unit.L),
                top = (int)(hei * unit.T),
                right = (int)(wid * unit.R),
                bottom = (int)(hei * unit.B)
            };
        }

        public Point GetRightTopCoordinatesByScreenIndex(int FrameInx)
        {
            RECT rect = FrameRect(FrameInx);
            return new Point(rect.right, rect.top);
        }

        public Point GetLeftTopCoordinatesByScreenIndex(int FrameInx)
        {
            RECT rect = FrameRect(FrameInx);
            return new Point(rect.left, rect.top);
        }

        public Size GetFrameSize(int FrameInx)
        {
            RECT rect = FrameRect(FrameInx);
            return new Size()
            {
                Width = rect.right - rect.left,
                Height = rect.bottom - rect.top
            };
        }

        /// <summary>
        /// Stops the old layout first, then builds the new one from NewFrameLink. A channel index
        /// unknown to the channel service makes it return false at once, leaving rendering stopped
        /// and the remaining frames unassigned. In archive view it picks the selected frame, groups
        /// cameras by host into Channels and, on the archive tab, either restarts readers at DtInfo
        /// or raises GotoPosition.
        /// </summary>
        public bool SelectPolyscreen(int pType, int[] NewFrameLink)
        {
            // При изменении полиэкрана необходимо производить разметку занятости
            NotAvailable.Clear();
            // При изменении полиэкрана необходимо сначала остановить воспроизведение на старом полиэкране
            StopVideo();
            var channelInfos = new List<IChannelInfo>();
            _selectedIp = -1;
            SelectedFrameInx = -1;
            _selectedCamInx = -1;
            m_PolyscreenInx = pType;
            // The layout must be initialized in the decoder before FrameLink entries or
            // attachments for it are written.
            avc_dec.InitializePolyscreen(WindowInx, (uint)m_PolyscreenInx, m_Proportional);
            CameraCount = (uint)PolyScreenBase.GetPolyScreenDescriptorByIndex(m_PolyscreenInx).FrameCount;
            for (int screenInx = 0; screenInx < CameraCount; screenInx++)
            {
                ZoomCoef[screenInx] = 0;
                int channelInx = NewFrameLink[screenInx];
                if (channelInx >= 0)
                {
                    ChannelScreens.BaseChannelScreen chs = null;
                    if (!ClientContext.ChannelService.ChannelsScreens.TryGetEntity(channelInx, out chs))
                        return false;

                    if (IsArchiveView)
                    {
                        channelInfos.Add(chs.CI);
                        // Takes the first linked frame, unless a frame was remembered from before
                        // a double-click; then only that frame can be chosen.
                        if (SelectedFrameInx < 0 && (_prevSelectedFrameInx < 0 || _prevSelectedFrameInx == screenInx))
                        {
                            SelectedFrameInx = screenInx;
                            _selectedIp = chs.CI.IntIp;
                            _selectedCamInx = chs.CI.CameraIndex;
                        }
                    }
                    
                    // On the archive tab frames are fed by archive screens, so only the link is
                    // written; otherwise the live channel attaches itself to the frame.
                    if (IsArchiveTabExpanded)
                    {
                        // Удалить всех прежних, добавить в m_Renders запись о канале с записью в массив
                        avc_dec.FrameLink[WindowInx, screenInx] = channelInx;
                    }
                    else chs.AttachScreen(this, screenInx);
                }
            }
            
            if (IsArchiveView)
            {
                // Разместить каналы по хостам
                lock (MultyReaders)
                {
                    Channels.Clear();
                    // Example: frames showing cameras 0 and 1 of host A and camera 2 of host B
                    // give Channels {A: [0, 1], B: [2]}.
                    foreach (IChannelInfo ci in channelInfos)
                    {
                        int intCam = ci.IntIp;
                        if (!Channels.ContainsKey(intCam))
                            Channels.Add(intCam, new List<byte>());
                        Channels[intCam].Add((byte) ci.CameraIndex);
                    }
                }
                channelInfos.Clear();
                
                if (IsArchiveTabExpanded)
                {
                    // Sequal true tells the agent this start continues playback after a layout
                    // change rather than a new start.
                    if (m_currentState == CurrentState.Play)
                        RunMultyReaders(DtInfo, true);
                    else
                        GotoPosition?.Invoke();
                }
            }
            
            avc_dec.ClearFrame(WindowInx, 0);
            StartRendering();
            return true;
        }

        /// <summary>
        /// Enters archive-tab mode; from now on SelectPolyscreen and StopVideo work with archive
        /// screens instead of live channels.
        /// </summary>
        public void HidePTZControl()
        {
            avc_dec.ClearFrame(WindowInx, -1); // все в чистый фон, надпись запрета
            IsArchiveTabExpanded = true;
        }

        /// <summary>
        /// Leaves archive-tab mode: audio is switched off without messaging the readers, and frames
        /// whose live channel is not connected are marked again.
        /// </summary>
        public void ShowPTZControl()
        {
            avc_dec.ClearFrame(WindowInx, -1);
            SwitchArchiveAudioOff(false);
            IsArchiveTabExpanded = false;
            CheckFramesNotAvailable();
        }

        /// <summary>
        /// Single-frame variant: in archive view it writes the frame link itself and makes the
        /// channel the only entry in Channels and the selection; in live view the channel attaches
        /// to frame 0.
        /// </summary>
        private bool SelectPolyscreen(ChannelScreens.BaseChannelScreen chs)
        {
            StopVideo();
            m_PolyscreenInx = 0;
            avc_dec.InitializePolyscreen(WindowInx, 0, m_Proportional);
            CameraCount = 1;
            
            if (IsArchiveView) 
            {
                avc_dec.FrameLink[WindowInx, 0] = chs.ChannelIndex;
                IChannelInfo ci = chs.CI;
                lock (MultyReaders)
                {
                    Channels.Clear();
                    Channels.Add(ci.IntIp, new List<byte>());
                    Channels[ci.IntIp].Add((byte)ci.CameraIndex);
                }
                _selectedIp = ci.IntIp;
                _selectedCamInx = ci.CameraIndex;
            }
            else chs.AttachScreen(this, 0);

            avc_dec.ClearFrame(WindowInx, 0);
            StartRendering();
            return true;
        }

        /// <summary>
        /// Returns the stream to use for the selected frame: in multi-frame layouts the selected
        /// frame, otherwise frame 0. On the archive tab it is the archive screen's m_channelIndex,
        /// creating archive screens if missing; otherwise the live rt_stream. Empty frames and
        /// negative streams show a message; a missing selection in a multi-frame layout throws
        /// inside and returns -1 without one.
        /// </summary>
        public int GetSelectedChannelInx(Window owner)
        {
            try
            {
                int inx = 0;
                if (CameraCount > 1)
                {
                    inx = SelectedFrameInx;
                }
                int chsInx = avc_dec.FrameLink[WindowInx, inx];
                if (chsInx < 0)
                {
                    ClientContext.MesageBoxShow(owner, "Не выбрана камера", "", 
                        MessageBoxButton.OK, MessageBoxImage.Error, true);
                    return -1;
                }
                    
                if (IsArchiveTabExpanded)
                {
                    if (!m_ArchChannels.ContainsKey(chsInx))
                        GetArhiveChannels();
                    chsInx = m_ArchChannels[chsInx].m_channelIndex; // реальный канал
                }
                else chsInx = ClientContext.ChannelService.ChannelsScreens.GetEntity(chsInx).rt_stream;

                if (chsInx < 0)
                {
                    ClientContext.MesageBoxShow(owner, "Нет видео по выбранной камере", "",
                        MessageBoxButton.OK, MessageBoxImage.Error, true);
                }

                return chsInx;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Null when a multi-frame layout has no selection, the frame is empty, or the channel's CI
        /// is not a ChannelInfo.
        /// </summary>
        public ChannelInfo SelectedChannelInfo
        {
            get
            {
                int inx = 0;
                if (CameraCount > 1)
                {
                    if (SelectedFrameInx < 0) return null;
                    inx = SelectedFrameInx;
                }
                int chsInx = avc_dec.FrameLink[WindowInx, inx];
                return chsInx < 0 ? null : ClientContext.ChannelService.ChannelsScreens.GetEntity(chsInx).CI as ChannelInfo; // реальный канал
            }
        }

        /// <summary>
        /// One wheel event changes the zoom of the frame under the cursor by exactly one step
        /// whatever the Delta size, within 0 to 63; the cursor position relative to Parent is the
        /// zoom centre.
        /// </summary>
        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            int frameInx = 0;
            if (GetChannelInxByPosition(e, out frameInx) < 0) return;

            if (e.Delta > 0)
            {
                if (ZoomCoef[frameInx] >= 63) return;
                ZoomCoef[frameInx]++;
            }
            else
            {
                if (ZoomCoef[frameInx] <= 0) return;
                ZoomCoef[frameInx]--;
            }
            
            Point point = e.GetPosition(Parent);
            avc_dec.SetZoom(WindowInx, frameInx, (int)point.X, (int)point.Y, ZoomCoef[frameInx]);
        }

        /// <summary>
        /// Pans only the frame chosen at mouse-down, only while it is zoomed and the left button is
        /// held; the SizeAll cursor is set once and cleared in MouseUp.
        /// </summary>
        public void OnMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                int chInx = 0;
                chInx = _chosenFrameInx;
                if (ZoomCoef[chInx] <= 0 || Mouse.LeftButton != MouseButtonState.Pressed) return;

                Point p = e.GetPosition(Parent);
                avc_dec.MoveFrame(WindowInx, chInx, (int)p.X, (int)p.Y, ZoomCoef[chInx]);
                if (Mouse.OverrideCursor == null)
                    Mouse.OverrideCursor = Cursors.SizeAll;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The finally block always resets the chosen frame, the override cursor and mouse capture,
        /// even when the click was outside any frame.
        /// </summary>
        public void MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                // Просмотреть пользователю часть кадра ...
                int frameInx;
                if (GetChannelInxByPosition(e, out frameInx) < 0) return;

                if (ZoomCoef[frameInx] <= 0) return;
                e.GetPosition(Parent);
            }
            catch (Exception) { }
            finally
            {
                _chosenFrameInx = 0;
                Mouse.OverrideCursor = null;
                Mouse.Capture(null);
            }
        }

        /// <summary>
        /// Captures the mouse to Parent's subtree so move and up events still arrive when the
        /// pointer leaves the frame, and hands the start point to the decoder for panning.
        /// </summary>
        private void SaveCursorPosition(MouseEventArgs e)
        {
            int frameInx;
            if (GetChannelInxByPosition(e, out frameInx) < 0) return;
            Point p = e.GetPosition(Parent);
            Mouse.Capture(Parent, CaptureMode.SubTree);
            avc_dec.SaveCursorPoint(WindowInx, frameInx, (int)p.X, (int)p.Y, ZoomCoef[frameInx], true);
            _chosenFrameInx = frameInx;
        }

        /// <summary>
        /// Returns the channel-screen index of the frame under the pointer, or -1 when no frame is
        /// hit; a hit on an empty frame gives frameInx 0 or more and -1 as the result.
        /// </summary>
        public int GetChannelInxByPosition(MouseEventArgs e, out int frameInx)
        {
            Point p = e.GetPosition(Parent);
            frameInx = avc_dec.DefineFrameInx(WindowInx, (int)p.X, (int)p.Y);
            if (frameInx < 0) return -1;
            return avc_dec.FrameLink[WindowInx, frameInx];
        }

        /// <summary>
        /// Также выбрать и данные для OSD
        /// </summary>
        private void Select(int frameInx, IChannelInfo ci)
        {
            SelectedFrameInx = frameInx;
            _selectedIp = ci.IntIp;
            _selectedCamInx = ci.CameraIndex;
            OnArhiveChangeViewMode?.Invoke();
        }

        // Разметить фреймы, не получающие видео
        private void CheckFramesNotAvailable()
        {
            for (int inx = 0; inx < CameraCount; inx++)
            {
                int chsInx = avc_dec.FrameLink[WindowInx, inx];
                ChannelScreens.BaseChannelScreen chs = null;
                if (chsInx >= 0 && ClientContext.ChannelService.ChannelsScreens.TryGetEntity(chsInx, out chs) &&
                    ((ChannelInfo) chs.CI).NotConnected()) SetFrameNotAvailable(inx);
            }
        }

        /// <summary>
        /// In multi-frame layouts a click must hit a linked frame. A double-click from a polyscreen
        /// saves the layout, selection and no-video marks and shows the clicked channel alone; a
        /// double-click in single view with a saved layout restores it and restarts the arbiter. A
        /// single click prepares panning and, in archive polyscreens, selects the clicked frame.
        /// </summary>
        public void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int chInx = -1;
            int frameInx = -1;
            if (m_PolyscreenInx > 0)
            {
                // Кодирую такими конструкциями, чтобы было легче отлаживать
                chInx = GetChannelInxByPosition(e, out frameInx);
                if (chInx < 0) return; // клик не по каналу
            }

            if (e.ClickCount > 1)
            {
                if (m_PolyscreenInx <= 0 && prevPolyscreenInx <= 0) return; // двойное щелканье не имеет смысла

                // In single view the shown channel is frame 0's.
                if (chInx < 0) chInx = avc_dec.FrameLink[WindowInx, 0];
                if (m_PolyscreenInx > 0)
                {
                    prevPolyscreenInx = m_PolyscreenInx;
                    _prevSelectedFrameInx = frameInx;
                    // frameInx is reused as the loop counter; its clicked value was already stored
                    // in _prevSelectedFrameInx.
                    for (frameInx = 0; frameInx < CameraCount; frameInx++)
                        PrevFrameLink[frameInx] = avc_dec.FrameLink[WindowInx, frameInx]; // сохранить ранее выводимое изображение
                    NewFrameLink[0] = chInx;
                    _prevNotAvailable = NotAvailable.ToArray();
                    SelectPolyscreen(0, NewFrameLink); // 0 - однооконный режим
                }
                else if (prevPolyscreenInx > 0)
                {
                    SelectPolyscreen(prevPolyscreenInx, PrevFrameLink);
                    CheckStartArbiterThread();
                    prevPolyscreenInx = -1;
                    _prevSelectedFrameInx = -1;
                }

                if (IsArchiveView) OnArhiveChangeViewMode?.Invoke();
            }
            else
            {
                // Выбрать ip для архивных каналов
                if (e.ClickCount == 1) SaveCursorPosition(e);
                if (IsArchiveView && m_PolyscreenInx > 0 && SelectedFrameInx != frameInx)
                    Select(frameInx, ClientContext.ChannelService.ChannelsScreens.GetEntity(chInx).CI);
            }
        }

        /// <summary>
        /// Adds the frame again even when already marked; SetFrameAvailable removes one mark per
        /// call.
        /// </summary>
        public void SetFrameNotAvailable(int frameInx)
        {
            NotAvailable.Add(frameInx);
            avc_dec.SetFrameNotAvailable(WindowInx, frameInx);
        }

        /// <summary>
        /// Only updates the list; it returns false when the frame was not marked and makes no
        /// decoder call.
        /// </summary>
        public bool SetFrameAvailable(int frameInx)
        {
            if (!NotAvailable.Contains(frameInx))
                return false;
            NotAvailable.Remove(frameInx);
            return true;
        }

        // Вызывается из любого потока
        private int AudioInx(int ip)
        {
            // -1 tells a reader not to play audio; only the host in m_audioIP gets an audio index.
            return ip == m_audioIP ? m_audioInx : -1;
        }

        /// <summary>
        /// Does nothing unless an audio frame is set. With sendMessage the host's reader is told to
        /// drop audio; a missing reader is ignored.
        /// </summary>
        private void SwitchArchiveAudioOff(bool sendMessage)
        {
            // Отключить звук
            if (m_audioFrameInx >= 0)
            {
                if (sendMessage)
                    lock (MultyReaders)
                        try
                        {
                            MultyReaders[m_audioIP].SetAudioIndex(-1);
                        }
                        catch
                        {
                        }

                audioRender = null; // ничего не отключаем, т.к. соответствующий канал может уже переопределить
                m_audioIP = 0;
                m_audioFrameInx = -1;
            }
        }

        // Остановка полного экрана (без остановки архива)
        public void StopVideo()
        {
            // Also the guard that makes repeated StopVideo calls cheap, since CameraCount stays 0
            // until a new layout is selected.
            if (CameraCount == 0) return; // этот кадр уже был остановлен

            StopRendering();

            for (int frameInx = 0; frameInx < CameraCount; frameInx++)
            {
                int chInx = avc_dec.FrameLink[WindowInx, frameInx];
                if (chInx >= 0)
                {
                    // On the archive tab frames belong to archive screens, which detach; otherwise
                    // the live channel detaches. Readers are not touched here.
                    if (IsArchiveTabExpanded)
                    {
                        // MultyTimelines и MultyReaders сбрасываются отдельно
                        if (m_ArchChannels.ContainsKey(chInx))
                        {
                            m_ArchChannels[chInx].DetachScreen(frameInx);
                        }
                    }
                    else
                    {
                        ChannelScreens.BaseChannelScreen chs;
                        if (ClientContext.ChannelService.ChannelsScreens.TryGetEntity(chInx, out chs))
                            chs.DetachScreen(this, frameInx, false);
                    }
                }
            }

            CameraCount = 0;
            avc_dec.ClosePolyscreen(WindowInx);
        }

        #region Полиэкран архива

        /// <summary>
        /// Builds the playback and timeline readers for one host and registers both. The login is
        /// looked up by dotted address in the driver's registrators when the driver exposes them,
        /// and stays null otherwise. Dictionary.Add throws if the host already has an entry, so
        /// callers check first under the MultyReaders lock.
        /// </summary>
        private ReaderChannel CreateMultyReader(int ip)
        {
            int stream = -1;

            // Определить логин старого формата по ip
            string login = null;
            string address = ClientService.Int32ToIPAddress(ip);
            IDriverEntity driver = ClientContext.DriversProvider.GetDriverEntity(_driverType);

            if (driver is IDriverEntityServerType driverEntityServerType)
                if (driverEntityServerType.Registrators.ContainsKey(address))
                    login = driverEntityServerType.Registrators.GetEntity(address).Login;

            ReaderChannel timeline = new ReaderChannel(ip, stream, login, false);
            MultyTimelines.Add(ip, timeline);
            ReaderChannel reader = new ReaderChannel(ip, stream, login, false);
            MultyReaders.Add(ip, reader);
            return reader;
        }

        /// <summary>
        /// Every step has its own try so a failed dispose or a missing key does not stop the rest;
        /// callers hold the MultyReaders lock.
        /// </summary>
        private void RemoveMultyReader(int ip)
        {
            try
            {
                MultyTimelines[ip].Dispose();
            }
            catch
            {
            }

            try
            {
                MultyTimelines.Remove(ip);
            }
            catch
            {
            }

            try
            {
                MultyReaders[ip].Dispose();
            }
            catch
            {
            }

            try
            {
                MultyReaders.Remove(ip);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Makes MultyReaders match Channels. For example, readers {A, C} and Channels {A, B}
        /// remove C, create B, and then give A and B their camera lists. A failure for one host
        /// does not stop the others.
        /// </summary>
        private void TuneMultyReaders()
        {
            lock (MultyReaders)
            {
                // Вон лишних
                List<int> chkeys = MultyReaders.Keys.Where(ip => !Channels.ContainsKey(ip)).ToList();
                foreach (int ip in chkeys)
                    RemoveMultyReader(ip);
                chkeys.Clear();

                // Создать или перенастроить оставшихся
                foreach (int ip in Channels.Keys)
                    try
                    {
                        (MultyReaders.ContainsKey(ip) ? MultyReaders[ip] : CreateMultyReader(ip)).GetStreamNumbers(Channels[ip].ToArray());
                    }
                    catch { };

            }
        }

        // Заполнить Channels значениями из avc_dec под блокировкой
        public void TuneChannels()
        {
            // Rebuilds Channels from the current FrameLink row, grouping camera indexes by host in
            // frame order, so it reflects links written by other code.
            lock (MultyReaders)
            {
                Channels.Clear();
                for (int frameInx = 0; frameInx < CameraCount; frameInx++)
                {
                    int chInx = avc_dec.FrameLink[WindowInx, frameInx];
                    ChannelScreens.BaseChannelScreen chs;
                    if (chInx >= 0 && ClientContext.ChannelService.ChannelsScreens.TryGetEntity(chInx, out chs))
                    {
                        IChannelInfo ci = chs.CI;
                        int intCam = ci.IntIp;
                        if (!Channels.ContainsKey(intCam))
                            Channels.Add(intCam, new List<byte>());
                        Channels[intCam].Add((byte) ci.CameraIndex);
                    }
                }
            }
        }

        // Playback (полностью или одного окна)
        private void RunMultyReaders(DateTime dtStart, bool Sequal)
        {
            // IsArchiveRunning lets StopArchiveInPolyScreen wait for this method; the finally
            // clears it on every way out. _isArchiveRun is rechecked between steps so a stop
            // request cancels the start.
            IsArchiveRunning = true;
            try
            {
                GetArhiveChannels();

                if (!_isArchiveRun) return;
                
                if (ArchiveAgent.UseTuneMulyReaderOnRun) TuneMultyReaders();
                if (!_isArchiveRun) return;
                
                // Every linked channel needs an entry in m_ArchChannels here; GetArhiveChannels
                // above creates them.
                for (int screenInx = 0; screenInx < CameraCount; screenInx++)
                {
                    ZoomCoef[screenInx] = 0;
                    int chInx = avc_dec.FrameLink[WindowInx, screenInx];
                    if (chInx >= 0) m_ArchChannels[chInx].Play(screenInx);
                }
                if (!_isArchiveRun) return;
                
                // State is set before the agent is called, and the arbiter is woken last so it
                // sees Play.
                m_currentState = CurrentState.Play;
                ArchiveAgent?.OnStartingMultyReaders(this, dtStart, Sequal);
                avc_dec.SetArchiveState(WindowInx, (int) m_currentState);
                _arbiterEvent.Set();
            }
            finally
            {
                IsArchiveRunning = false;
            }
        }

        /// <summary>
        /// Starts every host's reader at dtStart with the current direction, rate 1/Speed (Speed 4
        /// gives 0.25) and its audio index; a failure for one host does not stop the others.
        /// </summary>
        public void StartPlayMultyReaders(DateTime dtStart, bool sequal)
        {
            lock (MultyReaders)
            {
                foreach (int ip in Channels.Keys)
                    try
                    {
                        MultyReaders[ip].StartPlay(this, Channels[ip].ToArray(), dtStart, Backward, 1f / Speed, AudioInx(ip), sequal);
                    }
                    catch { };
            }
        }

        // Номер потока по ip и камере
        public int GetMultyReadersStreamInx(int intIP, int cameraIndex)
        {
            // Returns -1 when the host has no reader, the camera has no stream or anything throws.
            try
            {
                lock (MultyReaders)
                {
                    if (MultyReaders.ContainsKey(intIP))
                    {
                        ReaderChannel rc = MultyReaders[intIP];
                        if (rc.Streams.ContainsKey((byte) cameraIndex))
                            return rc.Streams[(byte) cameraIndex];
                    }
                }
            }
            catch (Exception)
            {
            }

            return -1;
        }

        // WindowsControl.Dead(int IP) говорит, что поток по какому-то ip умер и его надо перезапустить
        public void RestartArchChannels(int IP)
        {
            foreach (ArhiveChannelScreen chs in
                m_ArchChannels.Values.Where(chs => chs.intIP == IP)) chs.RestartPlay();
        }

        // WindowsControlBase.OnCodecPosChanged (по ip и позиции в kuma2 видеоплеере)
        // перезапустить поток
        public void CloseArchStream(int IP, int cameraIndex)
        {
            // Only the first matching archive screen is closed; the loop returns after it whether
            // CloseStream succeeds or throws.
            foreach (ArhiveChannelScreen chs in
                m_ArchChannels.Values.Where(chs => chs.intIP == IP && chs.cameraIndex == cameraIndex))
                try
                {
                    chs.CloseStream(true);
                    return;
                }
                catch
                {
                    return;
                }
        }

        // Прогнать RestartPlay() на архиве и всех различных многопоточных листерах по IP - сбой в потоке передачи видео
        public void RestartPlay(int IP)
        {
            // Ignored when no archive run is active; otherwise the state goes back to Play and the
            // agent decides how to restart that host.
            if (!_isArchiveRun) return;

            m_currentState = CurrentState.Play;
            ArchiveAgent?.OnRestartPlay(this, IP);
        }

        /// <summary>
        /// Restarts one host's reader at the published position DtInfo with the current direction,
        /// rate and audio; when the control is paused the reader is paused again right away. A
        /// missing host is swallowed by the catch.
        /// </summary>
        public void MultyReaderRestartPlay(int ip)
        {
            lock (MultyReaders)
            {
                if (MultyReaders.ContainsKey(ip)) _arbiterEvent.Set();
                try
                {
                    ReaderChannel rc = MultyReaders[ip];
                    rc.RestartPlay(Channels[ip].ToArray(), DtInfo, Backward, 1f / Speed, AudioInx(ip));
                    if (m_currentState == CurrentState.Pause)
                        rc.ExternalPause(); // не включать звук !
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Back to normal forward playback; only the fields change, nothing is sent to readers.
        /// </summary>
        public void ResetPlay()
        {
            Speed = 1;
            Backward = false;
        }

        /// <summary>
        /// A reader whose stop throws is disposed and removed along with its timeline.
        /// </summary>
        private void StopVideoThread(int ip)
        {
            lock (MultyReaders)
            {
                try
                {
                    if (!MultyReaders.Keys.Contains(ip)) return;
                    MultyReaders[ip].StopVideoThread();
                }
                catch
                {
                    RemoveMultyReader(ip);
                }
            }
        }

        /// <summary>
        /// Asks each host's timeline reader for its cameras on archiveDate. The whole-layout span
        /// and event arrays are merged across hosts; the per-camera arrays come only from the host
        /// of the selected frame. Returns true if any host answered; an exception ends the loop and
        /// keeps the partial results.
        /// </summary>
        public bool GetTimeLine(DateTime archiveDate, out TimelineRecord[] allSpanByDay, out TimelineRecord[] allEventLogByDay,
            out TimelineRecord[] spanByDay, out TimelineRecord[] eventLogByDay)
        {
            allSpanByDay = null;
            allEventLogByDay = null;
            spanByDay = null;
            eventLogByDay = null;
            SummarySpan span = new SummarySpan();
            SummaryEventLog eventLog = new SummaryEventLog();
            bool rightAnswer = false;
            if (MultyReaders == null) return false;
            lock (MultyReaders)
            {
                try
                {
                    foreach (int intCam in MultyReaders.Keys)
                    {
                        ReaderChannel timeline = MultyTimelines[intCam];
                        int selectedCamInx = -1;
                        if (intCam == _selectedIp) selectedCamInx = _selectedCamInx;
                        if (timeline.GetTimeLine(Channels[intCam].ToArray(), selectedCamInx, archiveDate,
                            out TimelineRecord[] dayRecs, out TimelineRecord[] dayLogs, out TimelineRecord[] dayRec, out TimelineRecord[] dayLog))
                        {
                            rightAnswer = true;
                            allSpanByDay = span.JoinSpanFile(allSpanByDay, dayRecs);
                            allEventLogByDay = eventLog.JoinEventLog(allEventLogByDay, dayLogs);
                            if (selectedCamInx >= 0)
                            {
                                spanByDay = dayRec;
                                eventLogByDay = dayLog;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return rightAnswer;
        }

        /// <summary>
        /// Pauses, resumes or changes the rate of every reader; a failure on one reader is ignored
        /// and the rest still get the call.
        /// </summary>
        public void MultyReadersPause()
        {
            lock (MultyReaders)
                foreach (ReaderChannel mt in MultyReaders.Values)
                    try
                    {
                        mt.ExternalPause();
                    }
                    catch
                    {
                    }
        }

        public void MultyReadersPlay()
        {
            lock (MultyReaders)
                foreach (int ip in MultyReaders.Keys)
                {
                    ReaderChannel mt = MultyReaders[ip];
                    try
                    {
                        mt.Play();
                    }
                    catch
                    {
                    }
                }
        }

        public void MultyReadersSetSpeed()
        {
            lock (MultyReaders)
                foreach (ReaderChannel mt in MultyReaders.Values)
                    try
                    {
                        mt.SetSpeed();
                    }
                    catch
                    {
                    }
        }

        public void MultyReadersSlowly()
        {
            lock (MultyReaders)
                foreach (ReaderChannel mt in MultyReaders.Values)
                    try
                    {
                        mt.SlowerData();
                    }
                    catch
                    {
                    }
        }

        public void MultyReadersFaster()
        {
            lock (MultyReaders)
                foreach (ReaderChannel mt in MultyReaders.Values)
                    try
                    {
                        mt.FasterData();
                    }
                    catch
                    {
                    }
        }

        /// <summary>
        /// Converts the dotted address to the integer key used by MultyReaders; null when that host
        /// has no reader.
        /// </summary>
        public ReaderChannel GetReaderChannel(string ip)
        {
            lock (MultyReaders)
            {
                if (MultyReaders.TryGetValue(ClientService.ipAddressToInt32(ip), out ReaderChannel reader))
                    return reader;
            }

            return null;
        }

        /// <summary>
        /// Toggles between Play and Pause. Resuming with several hosts leaves restarting readers to
        /// the arbiter; with one host the agent resumes it. Every path ends by telling the decoder
        /// the new state.
        /// </summary>
        public void Pause()
        {
            if (m_currentState != CurrentState.Pause)
            {
                ArchiveAgent?.OnPause(this);
                m_currentState = CurrentState.Pause;
            }
            else
            {
                m_currentState = CurrentState.Play;
                if (Channels.Count > 1) _arbiterEvent.Set(); // Синхронизация потоков
                else ArchiveAgent?.OnPauseResume(this);
            }

            avc_dec.SetArchiveState(WindowInx, (int) m_currentState);
        }

        /// <summary>
        /// Returns the rate sent to readers; Speed 4 gives 0.25.
        /// </summary>
        public double GetSpeed()
        {
            return 1 / Speed;
        }

        /// <summary>
        /// Changes smaller than 0.01 are ignored so the agent is not called for the same speed.
        /// </summary>
        public  void SetSpeed(double speed)
        {
            if (Math.Abs(Speed - speed) < 0.01) return;
            Speed = speed;
            ArchiveAgent?.OnSetSpeed(this, speed);
        }

        /// <summary>
        /// Halves Speed only while it is above the minimum: with the defaults, 1 becomes 0.5, and
        /// the next call returns without change.
        /// </summary>
        public void Slower()
        {
            if (Speed <= _minSpeed) return;
            Speed /= 2;
            ArchiveAgent?.OnSlower(this, Speed);
        }

        /// <summary>
        /// Doubles Speed only while it is below the maximum: with the defaults, 1 goes to 2, 4, 8,
        /// 16, 32, after which calls return without change.
        /// </summary>
        public void Faster()
        {
            if (Speed >= _maxSpeed) return;
            Speed *= 2;
            ArchiveAgent?.OnFaster(this, Speed);
        }

        /// <summary>
        /// Joins the filled intervals of every host's cameras into one set; returns null when
        /// Channels is empty.
        /// </summary>
        public FillInterval[] GetFilled()
        {
            FillInterval[] ret = null;
            SummaryDaySpan dds = new SummaryDaySpan();
            lock (MultyReaders)
            {
                foreach (int ip in Channels.Keys)
                {
                    FillInterval[] retItem = ReaderChannel.GetFilled(ip, Channels[ip].ToArray());
                    ret = dds.JoinDaySpan(ret, retItem);
                }
            }

            return ret;
        }

        /// <summary>
        /// Frames beyond the layout never need the main stream; layouts of up to 6 frames always
        /// do, and larger ones only for frames the decoder does not consider at minimal size.
        /// </summary>
        public bool NeedMainStream(int frameInx)
        {
            // Если нужный канал отсутствует, все равно надо грузить основной поток, чтобы прозрачность была нормальной
            return frameInx < CameraCount && (CameraCount <= 6 || !avc_dec.MinimalFrameSize((uint)m_PolyscreenInx, frameInx));
        }

        /// <summary>
        /// Write-only; the decoder is called only when the value actually changes.
        /// </summary>
        public bool Proportional
        {
            set
            {
                if (m_Proportional == value) return;
                m_Proportional = value;
                avc_dec.SetProportional(WindowInx, m_Proportional);
            }
        }

        /// <summary>
        /// Order matters: handlers go first, the arbiter loop is ended by clearing
        /// IsArchiveTabExpanded and waking it, then joined for up to 2 s before being aborted.
        /// StopVideo then runs the live-view branch, and ClearArchChannels needs MultyReaders as
        /// its lock, so both run before the dictionaries are nulled. The native window is detached
        /// only after the image has released the surface.
        /// </summary>
        public void Dispose()
        {
            Parent.PreviewMouseDown -= OnMouseLeftButtonDown;
            Parent.MouseWheel -= OnMouseWheel;
            Parent.PreviewMouseMove -= OnMouseMove;
            Parent.PreviewMouseUp -= MouseUp;

            IsArchiveTabExpanded = false;
            Thread arbiter = m_ArbiterThread;
            _arbiterEvent.Set();
            if (arbiter != null && !arbiter.Join(2000)) arbiter.Abort();

            StopVideo();
            ClearArchChannels();
            Channels = null;
            MultyReaders = null;
            // Сначала убиваем связанный экранный элемент
            m_image.Source = null;
            _d3Dimg = null;
            m_image = null;
            avc_dec.DetachWindow(WindowInx);
            NotAvailable.Clear();
            NotAvailable = null;
            _prevNotAvailable = null;
            _arbiterEvent.Dispose();
            _arbiterEvent = null;
        }

        #endregion
    }
}
