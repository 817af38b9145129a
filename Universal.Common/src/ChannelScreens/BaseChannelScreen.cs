/*
 * Manages one channel's live video stream across the render windows that show it. Connect reads
 * the channel's capability bits through the subclass's GetState, applies them with SetState,
 * starts a decoder via RunDecoder and then the stream via stream_start. AttachScreen and
 * DetachScreen keep the m_Renders map (render to frame index) and the decoder's FrameLink table in
 * step, and they connect, switch, resume, pause or stop the stream as viewers come and go. The
 * fields m_bRun, m_Paused and rt_stream are shared state that the stream methods test before
 * acting, and rt_stream is -1 whenever no decoder stream is held. Motion alarm zones are kept for
 * ten seconds each and are pushed to the decoder whenever the set changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Universal.BaseTypes.Enums;
using Universal.Common.Base;
using GalvoRia.Realtime.RealtimeClient.Enums;
using GalvoRia.Realtime.RealtimeClient.Structs;
using Universal.Common.ChannelScreens;
using Universal.BaseTypes.Common;
using GalvoRia.Realtime.BaseTypes;
using GalvoRia.Realtime.BaseTypes.Structs;
using GalvoRia.Rtp;

namespace Universal.Common.ChannelScreens
{
    public abstract class BaseChannelScreen
    {
        #region Fields
        /// <summary>
        /// Realtime-поток
        /// </summary>
        public int rt_stream = -1;

        /// <summary>
        /// Индекс канала
        /// </summary>
        public int m_channelIndex;

        /// <summary>
        /// m_IsPTZ - поддерживается ли PTZ управление для канала
        /// </summary>
        protected bool m_IsPTZ;

        /// <summary>
        /// m_FreeLiveAccess - разрешен доступ к live видео участникам группы
        /// </summary>
        protected bool m_FreeLiveAccess;

        /// <summary>
        /// m_FreeArchiveAccess - свободный доступ к архиву канала
        /// возможен к архиву, в тч с устройства
        /// </summary>
        protected bool m_FreeArchiveAccess;

        /// <summary>
        /// Set by SetLiveStreamInfo when the stream URL changes; AttachScreen clears it and
        /// switches the stream on the next attach while running.
        /// </summary>
        protected bool NeedLiveRestart;

        /// <summary>
        /// True only between a successful Connect and Stop; while false, stream_start,
        /// SetRollbackBuffering and RefreshDateTime do nothing, and AttachScreen connects first.
        /// </summary>
        public bool m_bRun;

        /// <summary>
        /// m_SupportsSubChannel - поддерживает ли канал sub-поток видео
        /// </summary>
        protected bool m_SupportsSubChannel;

        /// <summary>
        /// m_SubStream - если ли просьба запускать sub-поток видео
        /// устанавливается ли флаг для запуска sub-потока видео
        /// для отображения в малых окнах
        /// </summary>
        protected bool m_SubStream;

        /// <summary>
        /// m_GetSubStream - используется ли sub-поток видео
        /// </summary>
        protected bool m_GetSubStream;
        /// <summary>
        /// m_Paused - выполнена ли пауза видеопотока
        /// </summary>
        protected bool m_Paused;

        /// <summary>
        /// m_InputsAudio - поддерживает ли аудио
        /// </summary>
        protected bool m_InputsAudio;
        /// <summary> Воспроизводить ли звук </summary>
        protected bool m_PlayAudio;

        /// <summary>
        /// m_GetAudio - используется ли аудио
        /// </summary>
        protected bool m_GetAudio;
        /// <summary> Используется ли rollback </summary>
        protected bool m_SaveRollback;
        /// <summary> Разрешен ли доступ к канала в экстренном режиме </summary>
        protected bool m_EmergencyMode;

        /// <summary> Наличие запущенного аудиопотока </summary>
        public int audio_stream = -1;
        #endregion

        public static bool Scroll = false;

        /// <summary> Информация о канале </summary>
        public IChannelInfo CI { get; private set; }
        /// <summary> Структура с данными, передаваемыми для старта live видеопотока </summary>
        public StreamInfo LiveStreamInfo { get; private set; }

        /// <summary> RenderControl -> FrameInx </summary>
        internal Dictionary<IRenderControl, int> m_Renders = new Dictionary<IRenderControl, int>();

        /// <summary>
        /// Expiry time per zone, kept in step with m_MotionZones; both are keyed by
        /// ColorRECT.GetHashCode, so two zones with equal hashes count as one.
        /// </summary>
        private Dictionary<int, DateTime> m_MotionZonesTime = new Dictionary<int, DateTime>();
        private Dictionary<int, ColorRECT> m_MotionZones = new Dictionary<int, ColorRECT>();

        protected BaseChannelScreen() { }
        /// <summary>
        /// The channel index also serves as the initial decoder index in Connect and as the value
        /// written into FrameLink.
        /// </summary>
        protected BaseChannelScreen(IChannelInfo ci, int chanelIndex)
        {
            CI = ci;
            m_channelIndex = chanelIndex;
        }

        /// <summary>
        /// Reflects the FREE_ARCHIVE_ACCESS bit from the last SetState call; it is false until
        /// state has been applied.
        /// </summary>
        public bool FreeArchiveAccess
        {
            get
            {
                return m_FreeArchiveAccess;
            }
        }

        /// <summary>
        /// Subclasses start the live stream on rt_stream here; stream_start calls it only while
        /// running, not paused and with rt_stream &gt;= 0.
        /// </summary>
        protected abstract bool LiveStreamStart();

        /// <summary>
        /// GetSate
        /// </summary>
        /// <returns>false - при ошибке доступа, true - в любом случае</returns>
        protected abstract bool GetState(out byte state);

        #region Properties

        public virtual int ChannelIndex
        {
            get { return m_channelIndex; }
        }

        internal bool SaveRollback
        {
            get { return m_SaveRollback; }
        }

        /// <summary>
        /// Always empty; it is passed to RunDecoder as the OSD text.
        /// </summary>
        internal string OSDLine
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Always false; it is passed to RunDecoder as the time-display flag.
        /// </summary>
        internal bool ViewTime
        {
            get
            {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Only CI.Alarmed is written. SetAlarmInfo reads this flag, so an alarmed channel keeps
        /// tracking zones even while not running.
        /// </summary>
        internal void SetAlarmed(RenderControl Render, int FrameInx, bool Alarmed)
        {
            if (CI.Alarmed == Alarmed)
                return;
            CI.Alarmed = Alarmed;
        }

        /// <summary>
        /// A new video type restarts a running stream through stream_start; setting the same type
        /// does nothing.
        /// </summary>
        public void SetReceiveVideoType(ReceiveVideoType receiveVideoType)
        {
            if (CI.VideoType == receiveVideoType)
                return;

            CI.VideoType = receiveVideoType;
            stream_start();
        }

        /// <summary>
        /// AttachScreen calls this with the parent border's thickness and actual size to decide
        /// whether the sub-stream is enough for that window.
        /// </summary>
        public virtual bool SubStreamEnough(int left, int top, int width, int height)
        {
            return CommonHelper.SubstreamEnough(left, top, width, height);
        }

        public virtual void AdaptToSize(int left, int top, int width, int height, bool isArchiveWindow)
        {
        }

        /// <summary>
        /// A restart is flagged only when both the old and new infos exist and the old URL is
        /// non-null and differs. The first info, or a null one, never flags it.
        /// </summary>
        public void SetLiveStreamInfo(StreamInfo liveStreamInfo)
        {
            if (LiveStreamInfo != null && liveStreamInfo != null && LiveStreamInfo.Url != null && !LiveStreamInfo.Url.Equals(liveStreamInfo.Url))
                NeedLiveRestart = true;
            LiveStreamInfo = liveStreamInfo;
        }

        public virtual void OnStoppedVideo(bool dispose)
        {
        }

        /// <summary>
        /// When the stream cannot be started (not running, paused or no stream), the rollback flag
        /// is cleared instead, since nothing can be saving rollback.
        /// </summary>
        public void stream_start()
        {
            if (m_bRun && (!m_Paused && (rt_stream >= 0)))
                LiveStreamStart();
            else
                m_SaveRollback = false;
        }

        /// <summary>
        /// Subclasses can override this to switch between the main and sub streams; the base just
        /// restarts.
        /// </summary>
        protected virtual void switch_stream()
        {
            stream_start();
        }

        /// <summary>
        /// Set Save Rollback
        /// </summary>
        private void SetRollbackBuffering(bool saveRollback)
        {
            // m_SaveRollback ends up true only if it was requested and the decoder accepted it;
            // when not running the flag is left unchanged.
            if (m_bRun && rt_stream >= 0)
            {
                bool res = avc_dec.stream_set_save_rollback(rt_stream, saveRollback);
                m_SaveRollback = saveRollback && res;
            }
        }

        public static void SetRollbackBuffering()
        {
        }

        /// <summary>
        /// Play
        /// </summary>
        public void Play()
        {
            // Returns at once unless paused. If RtpClient.stream_play reports failure, the stream
            // is started anew via stream_start, which now sees m_Paused as false.
            if (!m_Paused) return;
            m_Paused = false;

            if (!RtpClient.stream_play(rt_stream))
                stream_start();
        }

        public virtual void OnHideVideo()
        {
        }

        /// <summary>
        /// RunDecoder
        /// </summary>
        /// <param name="decoderInx"></param>
        /// <returns></returns>
        protected virtual bool RunDecoder(ref int decoderInx)
        {
            // The decoder index is in/out: Connect passes the channel index and keeps the returned
            // value as rt_stream. Audio decoding follows m_InputsAudio.
            return avc_dec.RunDecoder(ref decoderInx, true, m_InputsAudio, false, OSDLine, ViewTime);
        }

        /// <summary>
        /// Задаёт состояние (возможность) подписки для канала
        /// </summary>
        /// <param name="state"></param>
        public virtual void SetState(byte state)
        {
            // Each capability is one bit of state tested against a RealTime mask. For example, a
            // state with only the SUPPORTS_SUBCHANNEL and INPUTS_AUDIO bits set gives true for
            // those two flags and false for PTZ, live, archive and emergency access.
            m_SupportsSubChannel = (state & RealTime.SUPPORTS_SUBCHANNEL) != 0;
            m_InputsAudio = (state & RealTime.INPUTS_AUDIO) != 0;
            m_IsPTZ = (state & RealTime.IS_PTZ) != 0;
            m_FreeLiveAccess = (state & RealTime.FREE_LIVE_ACCESS) != 0;
            // Live access is pushed to the channel info only while running, because rt_stream is
            // meaningful only then.
            if (m_bRun)
                CI.LiveSetAccess(m_FreeLiveAccess, rt_stream);
            m_FreeArchiveAccess = (state & RealTime.FREE_ARCHIVE_ACCESS) != 0;

            // The "used" flags combine capability with request, so asking for a sub-stream or
            // audio on a channel that lacks it has no effect.
            m_GetSubStream = m_SupportsSubChannel && m_SubStream;
            m_GetAudio = m_InputsAudio && m_PlayAudio;

            m_EmergencyMode = (state & RealTime.EMERGENCY_MODE) != 0;
        }

        /// <summary>
        /// Подключиться к каналу
        /// </summary>
        /// <returns></returns>
        public bool Connect(bool subStream)
        {
            try
            {
                // Stopping first releases any previously held stream before a new decoder is
                // requested.
                Stop(false);
                m_SubStream = subStream;

                byte state;
                // An access failure returns before m_bRun is set, leaving the channel stopped.
                if (!GetState(out state))
                    return false;

                SetState(state);

                m_bRun = true;
                m_Paused = false;

                rt_stream = -1;


                int decoderInx = m_channelIndex;
                // On success the decoder index becomes rt_stream and the stream starts. On failure
                // m_bRun stays false, so a later AttachScreen retries Connect.
                if (RunDecoder(ref decoderInx))
                {
                    rt_stream = decoderInx;
                    stream_start();
                }
                else
                {
                    m_bRun = false;
                    return false;
                }
                return true;
            }
            catch (Exception)
            { }

            // An exception inside Connect ends here, leaving the channel stopped with no stream.
            rt_stream = -1;
            m_bRun = false;
            return false;
        }

        /// <summary>
        /// True if any attached render other than the given one needs the main stream for its frame
        /// index; passing null checks every render.
        /// </summary>
        private bool NeedMainStream(IRenderControl render)
        {
            bool res = false;
            lock (m_Renders)
            {
                if (m_Renders.Keys.Any(r => r != render && r.NeedMainStream(m_Renders[r])))
                    res = true;                
            }
            return res;
        }

        public void SetFrameNotAvailable()
        {
            lock (m_Renders)
            {
                // Renders with the archive tab expanded are skipped, since their frames are driven
                // by archive channels.
                foreach (var pair in m_Renders.Where(pair => !pair.Key.IsArchiveTabExpanded))
                {
                    pair.Key.SetFrameNotAvailable(pair.Value);
                }
            }
        }

        /// <summary>
        /// Records the link, then recomputes from the parent Border whether the sub-stream is
        /// enough. If not running it connects; if the sub-stream choice or the URL changed it
        /// switches stream; otherwise it resumes play. Finally it binds the decoder stream to the
        /// frame. The parent must be a Border, or the cast throws.
        /// </summary>
        public void AttachScreen( IRenderControl render, int frameInx)
        {
            avc_dec.FrameLink[render.WindowInx, frameInx] = m_channelIndex;

            // The previous value is kept to detect whether this window changes the main/sub
            // choice.
            bool oldGetSubStream = m_GetSubStream;

            var b = ((Border)(render.Parent)).BorderThickness;
            m_SubStream = SubStreamEnough((int)b.Left, (int)b.Top, (int)render.Parent.ActualWidth, (int)render.Parent.ActualHeight);
            m_GetSubStream = m_SupportsSubChannel && m_SubStream;

            lock (m_Renders)
            {
                if (!m_Renders.ContainsKey(render) || m_Renders[render] != frameInx)
                {
                    m_Renders[render] = frameInx;
                }
            }

            if (!m_bRun)
            {
                // If connecting fails, the frame is marked unavailable and is never bound to a
                // decoder.
                if (!Connect(m_SubStream))
                {
                    render.SetFrameNotAvailable(frameInx);
                    return;
                }
            }
            else if (oldGetSubStream != m_GetSubStream || NeedLiveRestart)
            {
                NeedLiveRestart = false;
                m_Paused = false;
                switch_stream();
            }
            else
            {
                Play();
            }

            avc_dec.AssignFrameToDecoder((uint)rt_stream, render.WindowInx, frameInx);
        }

        /// <summary>
        /// Does nothing when not running. Pause and rollback are cleared so a later Connect starts
        /// fresh.
        /// </summary>
        public void Stop(bool dispose)
        {
            if (!m_bRun)
                return;

            m_bRun = false;
            if (rt_stream >= 0)
            {
                // The subclass releases the stream before the index is cleared.
                StreamStop();                                                               
                rt_stream = -1;
            }
            m_Paused = false;

            m_SaveRollback = false;
        }

        protected abstract void StreamStop();

        /// <summary>
        /// Archive-tab renders are looked up in the render's m_ArchChannels and others in
        /// m_Renders; the result is -1 when neither holds this channel.
        /// </summary>
        public int FrameInxByRender(RenderControl render)
        {
            int frameInx = -1;
            if (render.IsArchiveTabExpanded)
            {
                if (render.m_ArchChannels.ContainsKey(m_channelIndex))
                    frameInx = render.m_ArchChannels[m_channelIndex].m_FrameInx;
            }
            else
            {
                lock (m_Renders)
                {
                    if (m_Renders.ContainsKey(render))
                        frameInx = m_Renders[render]; 
                }
            }
            return frameInx;
        }

        public void DetachScreen(IRenderControl render, int screenIndex = -1, bool forRollback = false)
        {
            int frameInx = -1;
            
            lock (m_Renders)            
                if (m_Renders.ContainsKey(render))
                {
                    frameInx = m_Renders[render]; 
                    m_Renders.Remove(render);
                }

            // For a render that was not attached, only the link at screenIndex, if given, is
            // cleared.
            if (frameInx < 0)
            {
                if (screenIndex >= 0)
                    avc_dec.FrameLink[render.WindowInx, screenIndex] = -1;
                return;
            }

            // With forRollback the FrameLink entry is kept, so the frame stays tied to this
            // channel.
            if (!forRollback)
                avc_dec.FrameLink[render.WindowInx, frameInx] = -1;

            if (rt_stream >= 0)
            {
                 // Frame index -1 unbinds this window from the decoder stream.
                 avc_dec.AssignFrameToDecoder((uint)rt_stream, render.WindowInx, -1);
            }

            if (!m_bRun || forRollback)
                return;

            if (m_Renders.Count == 0)
            {
                // With no viewers left, a running MJPEG live stream that is not audio-only is
                // paused rather than stopped, because KeepStream is true; AttachScreen later
                // resumes it with Play. Any other case stops the channel.
                if (KeepStream && rt_stream >= 0 && !m_Paused && CI.VideoType != ReceiveVideoType.Audio
                    && LiveStreamInfo.Type == StreamType.Mjpeg)
                {
                    RtpClient.stream_pause(rt_stream);
                    m_Paused = true;
                }
                else
                    Stop(false);
                return;
            }

            // When the removed render needed the main stream, the channel drops back to the
            // sub-stream if no remaining render needs the main one. Example: a large window and a
            // small one show the channel; detaching the large one makes NeedMainStream(null)
            // false, so m_SubStream becomes true and switch_stream runs.
            if (!m_Paused && m_SupportsSubChannel && !m_SubStream && render.NeedMainStream(frameInx))
            {
                m_SubStream = !NeedMainStream(null);
                m_GetSubStream = m_SubStream;
                if (m_GetSubStream)
                    switch_stream();
            }
        }

        /// <summary>
        /// The time goes to OSD slot 1 of the decoder, formatted with the invariant culture.
        /// </summary>
        public void RefreshDateTime(DateTime fDateTime)
        {
            if (m_bRun && m_Renders.Count > 0 && rt_stream >= 0)
            {
                avc_dec.SetOSDforDecoder((uint)rt_stream, 1, fDateTime.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Запускает все окна видеопотока на рендер
        /// </summary>
        public void Start()
        {
            // Re-attaches each render whose frame becomes available, then refreshes access state
            // and starts the stream.
            lock (m_Renders)
                foreach (var pair in m_Renders)
                {
                    if (pair.Key.SetFrameAvailable(pair.Value))
                        AttachScreen(pair.Key, pair.Value);
                }

            // Обновление состояния доступа к каналу
            byte state;
            if (GetState(out state))
                SetState(state);

            stream_start();
        }

        #region Тревожная информация

        public void SetAlarmInfo(bool newInfo, ColorRECT[] retList)
        {
            // Zones are tracked while running or while the channel is alarmed.
            if (!m_bRun && !CI.Alarmed)
                return;

            bool Changed = false;
            if (newInfo)
            {
                foreach (var MotionZone in retList)
                {
                    int code = MotionZone.GetHashCode();

                    // A new zone gets a ten-second expiry; a zone already present keeps its
                    // original expiry rather than being extended.
                    if (!m_MotionZones.ContainsKey(code) && !m_MotionZonesTime.ContainsKey(code))
                    {
                        m_MotionZones.Add(code, MotionZone);
                        m_MotionZonesTime.Add(code, DateTime.Now + TimeSpan.FromSeconds(10));
                        Changed = true;
                    }
                }
            }
            // The keys are copied with ToArray so entries can be removed during the loop.
            foreach (var Key in m_MotionZonesTime.Keys.ToArray())
            {
                if (m_MotionZonesTime.ContainsKey(Key) && DateTime.Now >= m_MotionZonesTime[Key])
                {
                    m_MotionZones.Remove(Key);
                    m_MotionZonesTime.Remove(Key);
                    Changed = true;
                }
            }
            if (Changed)
            {
                RECT[] ZoneRects = null;
                byte[] ZoneTypes = null;

                // When every zone has expired, null arrays and a count of zero are sent, which
                // clears the decoder's zones.
                if (m_MotionZones.Count > 0)
                {
                    ZoneRects = new RECT[m_MotionZones.Count];
                    ZoneTypes = new byte[m_MotionZones.Count];
                    int k = 0;
                    foreach (var Zone in m_MotionZones.Values)
                    {
                        ZoneRects[k] = Zone.rect;
                        // Right and bottom are reduced by one before sending; for example, a rect
                        // of 0,0,100,50 is sent as right 99 and bottom 49.
                        ZoneRects[k].right -= 1;
                        ZoneRects[k].bottom -= 1;
                        ZoneTypes[k] = (byte)Zone.zoneType;
                        k++;
                    }
                }
                if (rt_stream >= 0 )
                    avc_dec.SetZones(rt_stream, ZoneRects, ZoneTypes, (uint)m_MotionZones.Count, 704, 576);
            }

        }
        #endregion

        #region Audio

        /// <summary>
        /// Clears both audio flags and forgets the audio stream index.
        /// </summary>
        private void StopPlayAudio()
        {
            m_PlayAudio = false;
            m_GetAudio = false;

            audio_stream = -1;
        }

        /// <summary>
        /// Returns true when the effective audio state does not change, otherwise the new
        /// m_GetAudio. For example, turning sound on for a channel with audio input returns true,
        /// and turning it off again stops playback and returns false.
        /// </summary>
        public bool SetPlayAudio(bool PlayAudio)
        {
            m_PlayAudio = PlayAudio;

            bool writeSound = m_InputsAudio && m_PlayAudio;

            if (m_GetAudio == writeSound)
                return true;

            m_GetAudio = writeSound;

            if (!writeSound)
                StopPlayAudio();

            return m_GetAudio;
        }

        /// <summary>
        /// Audio is released first, then the channel is stopped.
        /// </summary>
        public void Dispose()
        {
            if (audio_stream >= 0)
                StopPlayAudio();
            Stop(true);
        }

        #endregion

        /// <summary>
        /// Makes DetachScreen pause an MJPEG live stream, rather than stop it, when its last viewer
        /// leaves.
        /// </summary>
        private static bool KeepStream = true;
    }
}
