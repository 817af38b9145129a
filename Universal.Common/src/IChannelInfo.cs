/*
 * Describes a registrator camera channel and controls its RTP streams by stream index. Streams can
 * be started from a URL, closed, paused, played, or replayed from a clock value at a scale. It
 * also holds alarm and live-access settings.
 */
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;
using GalvoRia.Realtime.RealtimeClient.Enums;

namespace Universal.Common
{
    /// <summary>
    /// Information about main registrator camera chanell
    /// </summary>
    public interface IChannelInfo
    {
        int CameraIndex { get; set; }

        ReceiveVideoType VideoType { get; set; }

        string ChannelIP { get; set; }

        bool RtpStreamStart(string streamUrl, int outStreamInx);
  
        void RtpStreamClose(int streamInx);

        void RtpStreamPause(int streamInx);

        void RtpStreamPlay(int streamInx);

        void RtpStreamReplay(int streamInx, string clock, double scale);

        int IntIp { get; }

        bool Alarmed { get; set; }

        void LiveSetAccess(bool freeLiveAccess, int rtStream);

        DriverType Driver { get; set; }
    }
}
