/*
 * Plays Intellect archive over RTP streams on the camera's real-time channel. Start, restart,
 * pause and resume go through that channel's CI. PositionCompute derives the shown time from
 * wall-clock time elapsed since a reference moment and jumps over gaps between recorded intervals;
 * the speed and close callbacks do nothing.
 */
using System;
using Universal.BaseTypes.Common;
using Universal.Common;
using Universal.Common.ChannelScreens;

namespace Intellect.Module.Logics
{
    public class IntellectArchiveAgent : IDriverArchiveAgent
    {
        /// <summary>
        /// Set by OnStartArchiveInPolyscreen so the next PositionCompute call restarts the
        /// elapsed-time clock.
        /// </summary>
        private bool _firstFrame;
        /// <summary>
        /// Wall-clock moment that elapsed playback is measured from.
        /// </summary>
        private DateTime _dtArchiveDuration;


        // Логика переключения страниц архива
        private bool _newIntervalFlag;

        /// <summary>
        /// Returns startTime plus wall time since _dtArchiveDuration, e.g. startTime 10:00:00 with
        /// the reference 5 s ago gives 10:00:05; outside the loaded intervals startTime moves to
        /// the next interval's start.
        /// </summary>
        public DateTime PositionCompute(IRenderControl render, long dtFrame, DateTime currentPosition,
            ref DateTime startTime)
        {
            if (_firstFrame)
            {
                _dtArchiveDuration = DateTime.Now;
                _firstFrame = false;
            }

            var nextTime = startTime.Add(DateTime.Now.Subtract(_dtArchiveDuration));
            // Checking 500 ms behind the computed time means the jump fires only once playback is
            // half a second past an interval's end.
            if (!render.ArchChannel.TimeIntearvals.Contains(nextTime.Subtract(TimeSpan.FromMilliseconds(500))))
            {
                bool updateFlag = !render.ArchChannel.TimeIntearvals.HaveIntervalsForDay(nextTime);
                if (updateFlag)
                    render.ArchChannel.UpdateTimeIntervals(nextTime);
                // Only the first miss after a hit rebases the clock to now and startTime to the
                // current position; later misses keep that base.
                if (!_newIntervalFlag)
                {
                    _dtArchiveDuration = DateTime.Now;
                    startTime = currentPosition;
                    _newIntervalFlag = true;
                }

                ArchiveInterval nextInterval = render.ArchChannel.TimeIntearvals.NextInterval(nextTime);
                // With no later interval and no fresh load, intervals are reloaded so a later call
                // can find one.
                if (nextInterval != null)
                    startTime = nextInterval.StartTime;
                else if (!updateFlag)
                    render.ArchChannel.UpdateTimeIntervals(nextTime);
            }
            else
            {
                _newIntervalFlag = false;
            }

            return startTime.Add(DateTime.Now.Subtract(_dtArchiveDuration));
        }

        public void OnStartArchiveInPolyscreen(IRenderControl render)
        {
            _firstFrame = true;
            _dtArchiveDuration = DateTime.Now;
        }

        public void OnStartArchive(IRenderControl render, DateTime start, bool streamRestart)
        {
            if(render?.ArchChannel == null)
                return;
            // Intervals for the start day are loaded before the stream is asked to restart there.
            render.ArchChannel.UpdateTimeIntervals(start);
            if (streamRestart)
                render.ArchChannel.QueryArchiveStreamRestart(start);
        }

        public void OnStartingMultyReaders(IRenderControl render, DateTime dtStart, bool sequal)
        {
        }

        public void OnRestartPlay(IRenderControl render, int ip)
        {
        }

        public void OnPause(IRenderControl render)
        {
            // Any exception from the RTP pause call is caught and dropped.
            try
            {
                render.ArchChannel.RealTimeChannel.CI.RtpStreamPause(render.ArchChannel.stream_inx);
            }
            catch (Exception)
            {
            }
        }

        public void OnPauseResume(IRenderControl render)
        {
            try
            {
                render.ArchChannel.RealTimeChannel.CI.RtpStreamPlay(render.ArchChannel.stream_inx);
            }
            catch (Exception)
            {
            }
        }

        public void OnSetSpeed(IRenderControl render, double speed)
        {
        }

        public void OnSlower(IRenderControl render, double speed)
        {
        }

        public void OnFaster(IRenderControl render, double speed)
        {
        }

        public bool CheckArchiveReaderConnected(ArhiveChannelScreen archChs)
        {
            return true;
        }

        /// <summary>
        /// The archive stream reuses the channel index as its stream index.
        /// </summary>
        public int NewArchiveStreamIndex(ArhiveChannelScreen archChs, int channelInx)
        {
            return channelInx;
        }

        public bool ArchiveStreamStart(ArhiveChannelScreen archChs, int streamInx, int channelInx)
        {
            // Starts the archive URL through the real-time channel's CI into the given stream.
            return archChs.RealTimeChannel.CI.RtpStreamStart(archChs.ArchiveStreamInfo.Url, streamInx);
        }

        public void OnClosedWindow(IRenderControl render, ICamera camera)
        {
        }

        public void OnStopArchive(IRenderControl render)
        {
        }

        public void DoStopDecoder(int streamInx, IRenderControl render)
        {
        }
        public bool UseTuneMulyReaderOnRun => false;
    }
}
