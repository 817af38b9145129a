/*
 * Live-view screen for one Domination channel that forwards start, stop and state queries to the
 * static DominationServer helpers. Those helpers find the server by the channel IP through the
 * supplied driver entity. Stopping a stream also stops the decoder for the same stream index.
 */
using Universal.Common.ChannelScreens;
using Universal.Common;

namespace Domination.Module.Logics {
    /// <summary>
    /// Экран отображения потока с Domination камеры
    /// </summary>
    public class DominationChannelScreen : BaseChannelScreen {
        private readonly IDriverEntityServerType _driverEntity;
        private readonly IDecoderAdapter _decoder;

        /// <summary>
        /// Конструктор класса экрана отображения потока с Domination камеры
        /// </summary>
        /// <param name="ci">Информация о камере</param>
        /// <param name="chanelIndex">Идентификатор потока - окна</param>
        public DominationChannelScreen(IChannelInfo ci, int chanelIndex, IDriverEntityServerType entity, IDecoderAdapter decoder) : base(ci, chanelIndex) {
            _driverEntity = entity;
            _decoder = decoder;
        }


        /// <summary>
        ///     Начало трансляции прямого видеопотока
        /// </summary>
        protected override bool LiveStreamStart() {
            // Returns false if no Domination server is registered for the IP, or if the channel is
            // out of range or disabled.
            return DominationServer.LiveStreamStart(CI.ChannelIP, CI.CameraIndex, m_GetSubStream, rt_stream, _driverEntity);
        }


        /// <summary>
        ///     Получение состояния канала. 0 - нормальное
        /// </summary>
        protected override bool GetState(out byte state) {
            // The state stays 0 unless both the channel and its substream are available, in which
            // case it is 1; only the return value reports online.
            state = 0;
            bool online = false;

            try {
                online = DominationServer.CheckChannelAvailable(CI.ChannelIP, CI.CameraIndex, _driverEntity);
            } catch {
                // An exception from the lookup is treated as offline.
                online = false;
            }

            if (online) {
                var subOnline = DominationServer.CheckSubstreamAvailable(CI.ChannelIP, CI.CameraIndex, _driverEntity);

                if (subOnline) {
                    state = 1;
                }
            }
            else {
                // When the channel is offline, all capability flags are cleared.
                m_SupportsSubChannel = false;
                m_InputsAudio = false;
                m_IsPTZ = false;
                m_FreeLiveAccess = false;
                m_FreeArchiveAccess = false;
            }

            return online;
        }


        protected override void StreamStop() {
            DominationServer.LiveStreamStop(CI.ChannelIP, rt_stream, _driverEntity);
            // The server-side stream is removed first, then the decoder for the same rt_stream is
            // stopped.
            _decoder.StopDecoder(rt_stream);
        }

        public override void OnStoppedVideo(bool dispose) {
            base.Stop(dispose);
        }

        public override void OnHideVideo() {
            base.OnHideVideo();
            // Hiding also stops playback, passing dispose as false.
            base.Stop(dispose: false);
        }
    }
}
