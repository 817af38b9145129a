/*
 * Describes one camera channel on a server and builds the stream URLs used to start its live or
 * archive streams through RtpClient. Setting IP derives the integer address, whether a
 * retranslator is used, and the address through which the server is reached. Every start method
 * reads those derived fields, so IP must be set before any stream is started.
 */
namespace GalvoRia.Realtime.RealtimeClient.Structs
{
    using System;
    using GalvoRia.Realtime.RealtimeClient.Enums;
    using GalvoRia.Realtime.BaseTypes.Enums;
    using GalvoRia.BaseClient;
    using GalvoRia.Rtp;
    using GalvoRia.Realtime.BaseTypes.Structs;

    public class BaseChannelInfo
    {
        /// <summary>
        /// Ip, ViaRetranslator, accessIntIp and accessIp are written only by the IP setter, so they
        /// stay consistent with one another.
        /// </summary>
        private string Ip;
        private bool ViaRetranslator;
        private int accessIntIp;
        private string accessIp;

        public int cameraIndex { get; set; }
        public ReceiveVideoType receiveVideoType { get; set; }
        public int intIP { get; private set; }
        #region IP
        public string IP
        {
            get
            {
                return Ip;
            }
            set
            {
                Ip = value;
                intIP = ClientService.ipAddressToInt32(Ip);
                // ViaRetranslator also reports through its out parameter the address to connect
                // to; that address and its string form feed every URL and access value below.
                ViaRetranslator = ClientService.ViaRetranslator(intIP, out accessIntIp);
                accessIp = ClientService.Int32ToIPAddress(accessIntIp);
            }
        }
        #endregion

        #region NotConnected
        /// <summary>
        /// Let us determine if the access has departed
        /// </summary>
        public Boolean NotConnected()
        {
            // While CtrlClient reports it is too early for this address, the channel is not
            // reported as disconnected.
            if (CtrlClient.TooEarly(intIP)) return false;
            // A camera index at or beyond the server's channel count also counts as not connected,
            // e.g. index 4 on a 4-channel server.
            return !CtrlClient.Connected(intIP) || (cameraIndex >= CtrlClient.ChannelCount(IP));
        }
        #endregion

        #region StreamNamePrefix
        /// <summary>
        /// Uses the upper 16 bits of intIP as hex, e.g. intIP 0x0A000001 gives 0x0A00 and the
        /// prefix "sA00_u".
        /// </summary>
        public String StreamNamePrefix()
        {
            // Генерация URL потока
            return String.Format("s{0:X}_u", (ushort)(intIP >> 16));
        }
        #endregion
        #region LiveStreamStart
        public bool LiveStreamStart(String StreamName, int OutStreamInx)
        {
            if (receiveVideoType == ReceiveVideoType.RTP_TCP)
            {
                StreamName += "?transport=tcp";
            }
            // Starts the stream with access address 0 and access vector 0.
            return RtpClient.stream_start(0, 0, OutStreamInx, StreamName);
        }

        public Boolean LiveStreamStart(Boolean SubStream, Boolean InputsAudio, Boolean ForRetranslation, Boolean FreeAccess, Int32 OutStreamInx)
        {
            String StreamName;
            // Each camera has two input streams, main at 2×cameraIndex and sub at the next index;
            // e.g. camera 3 sub gives 7.
            Int32 InStreamInx = cameraIndex * 2;
            if (SubStream)
                InStreamInx++;
            // Генерация URL потока
            if (receiveVideoType == ReceiveVideoType.MUDP)
            {
                String[] ip_digits = IP.Split('.');
                String audio_prefix = "";
                if (CtrlClient.Version(intIP) >= 7)
                {
                    if (InputsAudio)
                        audio_prefix = "?audio=1";
                    // On servers of version 7 or later the index is doubled and audio may be
                    // requested; e.g. 7 becomes 14, and the port computed below is 5000 + 28 =
                    // 5028.
                    InStreamInx *= 2;
                }
                Int32 port = 5000 + 2 * InStreamInx;
                // The multicast group takes the third and fourth dotted parts of IP, so IP must
                // have at least four dot-separated parts.
                StreamName = String.Format("sdp://224.124.{0}.{1}:{2}{3}", ip_digits[2], ip_digits[3],
                    port, audio_prefix);
            }
            else
            {
                // Via a retranslator the URL uses port 8092 and the hex prefix; direct access uses
                // port 8090 and "u".
                Int32 NetPort = ViaRetranslator ? 8092 : 8090;
                String StreamPrefix = ViaRetranslator ? StreamNamePrefix() : "u";
                String AudioPrefix = InputsAudio && ForRetranslation ? "?audio=1" : "";
                String TcpPrefix = receiveVideoType == ReceiveVideoType.RTP_TCP ? "?transport=tcp" : "";
                String PausedPrefix = ForRetranslation ? "?paused=1" : "";

                StreamName = String.Format("rtsp://{0}:{1}/{2}{3}{4}{5}{6}", accessIp, NetPort, StreamPrefix, InStreamInx, AudioPrefix, TcpPrefix, PausedPrefix);
            }
            // Генерация указателя доступа для потока
            Int32 AccessVect = ForRetranslation || ViaRetranslator ? 2 : 0;
            // The access vector is 2 when the stream is for retranslation or goes via a
            // retranslator, and 0 otherwise; FreeAccess passes 0 instead of the access address.
            return RtpClient.stream_start(FreeAccess ? 0 : accessIntIp, AccessVect, OutStreamInx, StreamName);
        }
        #endregion

        #region LiveSetAccess
        public Boolean LiveSetAccess(Boolean FreeAccess, Int32 OutStreamInx)
        {
            return RtpClient.stream_set_coded_access(OutStreamInx, FreeAccess ? 0 : accessIntIp);
        }
        #endregion

        #region SetAccess
        public bool SetAccess(int OutStreamInx, bool FreeAccess)
        {
            // Does the same as LiveSetAccess, with its parameters in the opposite order.
            return RtpClient.stream_set_coded_access(OutStreamInx, FreeAccess ? 0 : accessIntIp);
        }
        #endregion

        #region ArchiveStreamStart
        public bool ArchiveStreamStart(bool FreeAccess, int InStreamInx, int OutStreamInx, bool ForRetranslation = false, bool OldArchiveFormat = false)
        {
            Int32 NetPort = ViaRetranslator ? 8096 : 8094;
            // Набор параметров выбора конкретного видео-потока
            String AudioPrefix = (OldArchiveFormat ? "?old_format=1" : "") + "?audio=1";
            // Генерация URL потока
            String StreamName = String.Format("rtsp://{0}:{1}/d{2}{3}?transport=tcp", accessIp, NetPort, InStreamInx, AudioPrefix);
            // Генерация указателя доступа для потока
            Int32 AccessVect = 1 + (ForRetranslation ? 2 : 0);
            // The archive access vector is 1, or 3 when the stream is for retranslation.
            return RtpClient.stream_start(FreeAccess ? 0 : accessIntIp, AccessVect, OutStreamInx, StreamName);
        }
        #endregion
    }
}
