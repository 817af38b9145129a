/*
 * Maps player callbacks for archive playback onto one registrator's archive stream: seek, pause,
 * resume, speed and direction changes, stream start and decoder shutdown. Every call looks up the
 * registrator through DominationServer.GetRegistrator with the owning driver entity, and a call
 * that finds no registrator does nothing. Speed and direction changes share two private helpers
 * that catch every exception. The public handlers that use those helpers are async void, so the
 * player never waits for them. Several handlers are empty or return fixed values.
 */
using System;
using System.Threading.Tasks;
using NetVideo;
using NetVideo.Archive;
using NetVideo.IPCamsDesc;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.ChannelScreens;

namespace Domination.Module.Logics
{
    /// <summary>
    /// Resolves the registrator by channel IP on every call and forwards playback control to its
    /// archive stream.
    /// </summary>
    public class DominationArchiveAgent : IDriverArchiveAgent
    {
        /// <summary>
        /// Passed with each lookup; the agent holds no other state and never caches a registrator
        /// between calls.
        /// </summary>
        private readonly IDriverEntityServerType _driverEntity;

        public DominationArchiveAgent(IDriverEntityServerType driverEntity)
        {
            _driverEntity = driverEntity;
        }

        public DateTime PositionCompute(IRenderControl render, long dtFrame, DateTime currentPosition, ref DateTime startTime)
        {
            // Returns the timestamp of the stream's last dequeued frame, or its last seek or start
            // time. With no registrator or stream, the player's currentPosition is returned
            // unchanged; dtFrame and startTime are not used.
            return DominationServer.GetRegistrator(render.ArchChannel.RealTimeChannel.CI.ChannelIP, _driverEntity)?.ArchiveStream?.Position ?? currentPosition;
        }

        public void OnStartArchiveInPolyscreen(IRenderControl render)
        {
            
        }

        /// <summary>
        /// async void: exceptions from SetPositionAsync are not observed by the caller; the stream
        /// swallows its own.
        /// </summary>
        public async void OnStartArchive(IRenderControl render, DateTime start, bool streamRestart)
        {
            var registrator = DominationServer.GetRegistrator(render.ArchChannel.RealTimeChannel.CI.ChannelIP, _driverEntity);

            // streamRestart is not consulted; the start time alone drives the seek.
            if (registrator?.ArchiveStream == null)
                return;

            await registrator.ArchiveStream.SetPositionAsync(start);


        }

        public async void OnStartingMultyReaders(IRenderControl render, DateTime dtStart, bool sequal)
        {
            if (render == null)
                return;

            // Direction is applied before speed; each call reapplies the playback settings in
            // turn.
            await DominationSetArchiveBackward(render, render.Backward, dtStart);
            await DominationSetArchiveSpeed(render, render.Speed, dtStart);
        }

        public async void OnRestartPlay(IRenderControl render, int ip)
        {
            if (render == null)
                return;
            // A restart reapplies direction and speed at the render's DtInfo position instead of a
            // new start time.
            await DominationSetArchiveBackward(render, render.Backward, render.DtInfo);
            await DominationSetArchiveSpeed(render, render.Speed, render.DtInfo);
        }

        public void OnPause(IRenderControl render)
        {
            // Only render is null-checked; a null ArchChannel still throws.
            var registrator = DominationServer.GetRegistrator(render?.ArchChannel.RealTimeChannel.CI.ChannelIP, _driverEntity);

            registrator?.ArchiveStream.Pause();
        }

        public void OnPauseResume(IRenderControl render)
        {
            var registrator = DominationServer.GetRegistrator(render?.ArchChannel.RealTimeChannel.CI.ChannelIP, _driverEntity);

            // Play clears the user pause as well as continuing the subscription, so later speed or
            // direction changes also resume playback.
            registrator?.ArchiveStream.Play();
        }

        public async void OnSetSpeed(IRenderControl render, double speed)
        {
           // OnSetSpeed, OnSlower and OnFaster all apply the given speed as an absolute value at
           // DtInfo; the agent computes no step from the current speed.
           await DominationSetArchiveSpeed(render, speed, render.DtInfo);
        }

        public async void OnSlower(IRenderControl render, double speed)
        {
            await DominationSetArchiveSpeed(render, speed, render.DtInfo);
        }

        public async void OnFaster(IRenderControl render, double speed)
        {
            await DominationSetArchiveSpeed(render, speed, render.DtInfo);
        }

        public bool UseTuneMulyReaderOnRun => false;
        public bool CheckArchiveReaderConnected(ArhiveChannelScreen archChs)
        {
            // Always reports connected, because the stream connects its subscription inside its
            // own read task.
            return true;
        }

        public int NewArchiveStreamIndex(ArhiveChannelScreen archChs, int channelInx)
        {
            // The stream index equals the channel index, so each channel's decoder stream is
            // opened under its own channel number.
            return channelInx;
        }

        public bool ArchiveStreamStart(ArhiveChannelScreen archChs, int streamInx, int channelInx)
        {
            var registrator = DominationServer.GetRegistrator(archChs.RealTimeChannel.CI.ChannelIP, _driverEntity);

            // Always reports success, even when no registrator is found.
            registrator?.ArchiveStream.StreamStart(archChs.RealTimeChannel.CI.CameraIndex, streamInx);
            return true;
        }

        /// <summary>
        /// Failures are swallowed here, so a failed direction change does not stop the speed change
        /// that follows it in OnStartingMultyReaders.
        /// </summary>
        private async Task DominationSetArchiveBackward(IRenderControl render, bool backward, DateTime? position)
        {
            try
            {
                var registrator = DominationServer.GetRegistrator(render.ArchChannel.RealTimeChannel.CI.ChannelIP, _driverEntity);

                if (registrator?.ArchiveStream == null)
                    return;

                await registrator.ArchiveStream.SetBackwardAsync(backward, position);
            }
            catch (Exception)
            {
                
            }
        }

        public void OnClosedWindow(IRenderControl render, ICamera camera)
        {
            // Disposing stops both the read and write tasks and closes the decoder stream for this
            // registrator.
            DominationServer.GetRegistrator(camera?.RegistratorIP, _driverEntity)?.ArchiveStream?.Dispose();
        }

        /// <summary>
        /// Stopping leaves the stream running; teardown happens in OnClosedWindow or in the next
        /// StreamStart.
        /// </summary>
        public void OnStopArchive(IRenderControl render)
        {
            
        }

        public void DoStopDecoder(int streamInx, IRenderControl render)
        {
            // Closes only the decoder and leaves the subscription and both tasks running;
            // streamInx is ignored in favour of the stream's own index.
            DominationServer.GetRegistrator(render.ArchChannel.RealTimeChannel.CI.ChannelIP, _driverEntity)?.ArchiveStream?.CloseDecoderStream();
        }

        private async Task DominationSetArchiveSpeed(IRenderControl render, double speed, DateTime? position)
        {
            try
            {
                var registrator = DominationServer.GetRegistrator(render.ArchChannel.RealTimeChannel.CI.ChannelIP, _driverEntity);

                if (registrator?.ArchiveStream == null)
                    return;

                // When position is null, the stream keeps the position already held in its
                // playback settings.
                await registrator.ArchiveStream.SetSpeedAsync(speed, position);
            }
            catch (Exception)
            {
                
            }
        }
    }
}
