using System;
using Universal.BaseTypes.Common;
using Universal.Common.Base;
using Universal.Common.Messages.Commands.Output;

namespace Universal.Common.ChannelScreens
{
    /// <summary>
    /// Archive playback of one live channel in one frame of a render window: the stream that the
    /// driver's archive agent starts for it, the decoder that shows that stream in the frame, and
    /// the channel's recorded spans. The requests for spans, for a fresh archive stream and for
    /// playing go to the driver as commands carrying the window index, so the answers find this
    /// window again.
    /// </summary>
    public class ArhiveChannelScreen : IDisposable
    {
        private readonly RenderControl _render;

        public ArhiveChannelScreen(BaseChannelScreen realTimeChannel, RenderControl render, StreamInfo archiveStreamInfo)
        {
            RealTimeChannel = realTimeChannel;
            _render = render;
            ArchiveStreamInfo = archiveStreamInfo;
        }

        /// <summary>
        /// The live channel whose archive this plays.
        /// </summary>
        public BaseChannelScreen RealTimeChannel { get; }

        /// <summary>
        /// The archive stream as the driver last gave it.
        /// </summary>
        public StreamInfo ArchiveStreamInfo { get; private set; }

        public ArchiveTimeIntervals TimeIntearvals { get; } = new ArchiveTimeIntervals();

        /// <summary>
        /// Index of the running archive stream and of its decoder; -1 while none runs.
        /// </summary>
        public int stream_inx = -1;

        /// <summary>
        /// Frame of the render window that shows the archive; -1 while detached.
        /// </summary>
        public int m_FrameInx = -1;

        /// <summary>
        /// The decoder that shows this channel's archive.
        /// </summary>
        public int m_channelIndex => stream_inx;

        public int intIP => RealTimeChannel.CI.IntIp;

        public int cameraIndex => RealTimeChannel.CI.CameraIndex;

        /// <summary>
        /// Shows the archive in frame frameInx, starting the stream first if none runs; the frame
        /// is marked unavailable when it cannot start.
        /// </summary>
        public void Play(int frameInx)
        {
            m_FrameInx = frameInx;
            if (stream_inx < 0 && !StartStream())
            {
                _render.SetFrameNotAvailable(frameInx);
                return;
            }

            avc_dec.AssignFrameToDecoder((uint)stream_inx, _render.WindowInx, frameInx);
        }

        private bool StartStream()
        {
            var agent = _render.ArchiveAgent;
            if (agent == null || !agent.CheckArchiveReaderConnected(this))
                return false;

            int channelInx = RealTimeChannel.ChannelIndex;
            int decoderInx = agent.NewArchiveStreamIndex(this, channelInx);
            if (!avc_dec.RunDecoder(ref decoderInx, true, false, true, RealTimeChannel.OSDLine, true))
                return false;

            stream_inx = decoderInx;
            if (agent.ArchiveStreamStart(this, stream_inx, channelInx))
                return true;

            CloseStream(true);
            return false;
        }

        /// <summary>
        /// Closes the archive stream; stopDecoder also stops the decoder that showed it.
        /// </summary>
        public void CloseStream(bool stopDecoder)
        {
            if (stream_inx < 0)
                return;

            int streamInx = stream_inx;
            _render.ArchiveAgent?.DoStopDecoder(streamInx, _render);
            RealTimeChannel.CI.RtpStreamClose(streamInx);
            if (stopDecoder)
                avc_dec.StopDecoder((uint)streamInx);
            stream_inx = -1;
        }

        /// <summary>
        /// Takes the decoder off frameInx; the stream keeps running.
        /// </summary>
        public void DetachScreen(int frameInx)
        {
            if (stream_inx >= 0)
                avc_dec.AssignFrameToDecoder((uint)stream_inx, _render.WindowInx, -1);
            if (m_FrameInx == frameInx)
                m_FrameInx = -1;
        }

        /// <summary>
        /// Ends archive playback of the channel, as the window returns to live video.
        /// </summary>
        public void StopPlay()
        {
            CloseStream(true);
            m_FrameInx = -1;
        }

        /// <summary>
        /// Starts the stream again in the same frame, after it failed.
        /// </summary>
        public void RestartPlay()
        {
            CloseStream(true);
            if (m_FrameInx >= 0)
                Play(m_FrameInx);
        }

        /// <summary>
        /// Plays the stream the driver sent in place of the current one; false when it sent none,
        /// as there is no record at that time, or when it does not start.
        /// </summary>
        public bool RestartArchiveStream(StreamInfo info)
        {
            ArchiveStreamInfo = info;
            CloseStream(true);
            if (string.IsNullOrEmpty(info?.Url))
                return false;

            Play(m_FrameInx >= 0 ? m_FrameInx : 0);
            return stream_inx >= 0;
        }

        /// <summary>
        /// Asks the driver for the recorded spans around time; they come back to TimeIntearvals.
        /// </summary>
        public void UpdateTimeIntervals(DateTime time)
        {
            Send(new GetArchiveIntervalsCommand(), time);
        }

        /// <summary>
        /// Asks the driver for an archive stream from start; it comes back to RestartArchiveStream.
        /// </summary>
        public void QueryArchiveStreamRestart(DateTime start)
        {
            Send(new QueryRestartArchiveVideoCommand(), start);
        }

        /// <summary>
        /// Asks the driver to play the archive stream from start.
        /// </summary>
        public void SendArchivePlayCmd(DateTime start)
        {
            Send(new PlayArchiveCommand(), start);
        }

        private void Send(ArchiveStreamCommand command, DateTime time)
        {
            var ci = RealTimeChannel.CI;
            command.RegistratorIP = ci.ChannelIP;
            command.Driver = ci.Driver;
            command.CameraIndex = ci.CameraIndex;
            command.WindowIndex = (int)_render.WindowInx;
            command.StreamID = ArchiveStreamInfo?.StreamID;
            command.StartTime = time;
            _render.ClientContext.Messager.SendCommand(command, ci.Driver);
        }

        /// <summary>
        /// Closes the stream and tells the archive agent that the channel's archive window is gone.
        /// </summary>
        public void Dispose()
        {
            CloseStream(true);
            var ci = RealTimeChannel.CI;
            var camera = _render.ClientContext.DriversProvider.GetCameraByIndex(ci.ChannelIP, ci.CameraIndex, ci.Driver);
            _render.ArchiveAgent?.OnClosedWindow(_render, camera);
        }
    }
}
