/*
 * Holds composite format strings for building main-stream and sub-stream RTSP URLs per camera
 * type. {0} sits in the host position, and {1} and {2} fill the user-info or the user= and
 * password= values. {3}, where present, fills a channel or camera number. Formatting must supply
 * arguments up to the highest index a string uses.
 */
using System.Collections.Generic;
using System.Security.Cryptography;

namespace GalvoRia.IP.IPCamers
{
    public class UrlFormat
    {
        /// <summary>
        /// Twenty-two of the twenty-six camera types have an entry; RTSP_URL and three others have
        /// none. The indexer throws KeyNotFoundException for a missing type, so lookups should use
        /// TryGetValue or ContainsKey. Some types share an identical path.
        /// </summary>
        public static Dictionary<IPCamers.Enums.IPCameraType, string> MainUrlFormats = new Dictionary<Enums.IPCameraType, string>
        {
            { Enums.IPCameraType.AxisH264, "rtsp://{1}:{2}@{0}/axis-media/media.amp?videocodec=h264" },
            { Enums.IPCameraType.AxisH264Coder, "rtsp://{1}:{2}@{0}/axis-media/media.amp?videocodec=h264&camera={3}" },
            { Enums.IPCameraType.Samsung, "rtsp://{1}:{2}@{0}/H.264/media.smp" },
            { Enums.IPCameraType.LTV, "rtsp://{1}:{2}@{0}/live/main" },
            { Enums.IPCameraType.LTV_T, "rtsp://{1}:{2}@{0}/stream1" },
            { Enums.IPCameraType.LTV_E, "rtsp://{1}:{2}@{0}/profile1" },
            { Enums.IPCameraType.LTV_M, "rtsp://{1}:{2}@{0}/h264/ch1/main/av_stream" },
            { Enums.IPCameraType.RVi_HikVision_, "rtsp://{1}:{2}@{0}/h264/ch1/main/av_stream" },
            { Enums.IPCameraType.Beward, "rtsp://{1}:{2}@{0}/h264" },
            { Enums.IPCameraType.COMPRO, "rtsp://{1}:{2}@{0}/medias1" },
            { Enums.IPCameraType.Partizan, "rtsp://{0}/user={1}&password={2}&channel=1&stream=0.sdp?" },
            { Enums.IPCameraType.PartizanDVR, "rtsp://{0}/user={1}&password={2}&channel={3}&stream=0.sdp?" },
            { Enums.IPCameraType.VirtualIP, "rtsp://{0}/numbertestuni" },
            { Enums.IPCameraType.VirtualIP1080p, "rtsp://{0}/channel1080" },
            { Enums.IPCameraType.SDKPlugin, "rtsp://{0}/mainemulatorchannel" },
            { Enums.IPCameraType.AVTECH, "rtsp://{0}/live/h264/profile1" },
            { Enums.IPCameraType.Brickcom, "rtsp://{0}/channel1" },
            { Enums.IPCameraType.RVi_Dahua_, "rtsp://{0}/cam/realmonitor?channel=1&subtype=0" },
            { Enums.IPCameraType.GTVS_13_33, "rtsp://{1}:{2}@{0}/media/live/1/1" },
            { Enums.IPCameraType.ACV, "rtsp://{1}:{2}@{0}/1/stream1" },
            { Enums.IPCameraType.BSP, "rtsp://{1}:{2}@{0}/av0_0" },
            { Enums.IPCameraType.Pelco, "rtsp://{1}:{2}@{0}/1/stream1" }, 

        };

        /// <summary>
        /// Holds twenty-one entries, because one type that has a main entry has no sub entry. For
        /// four types the sub string repeats the main one exactly, so both streams open the same
        /// path.
        /// </summary>
        public static Dictionary<IPCamers.Enums.IPCameraType, string> SubUrlFormats = new Dictionary<Enums.IPCameraType, string>
        {
            { Enums.IPCameraType.AxisH264Coder, "rtsp://{1}:{2}@{0}/axis-media/media.amp?videocodec=h264&camera={3}" },
            { Enums.IPCameraType.Samsung, "rtsp://{1}:{2}@{0}/SubVideo/media.smp" },
            { Enums.IPCameraType.LTV, "rtsp://{1}:{2}@{0}/live/second" },
            { Enums.IPCameraType.LTV_T, "rtsp://{1}:{2}@{0}/stream2" },
            { Enums.IPCameraType.LTV_E, "rtsp://{1}:{2}@{0}/profile2" },
            { Enums.IPCameraType.LTV_M, "rtsp://{1}:{2}@{0}/h264/ch1/sub/av_stream" },
            { Enums.IPCameraType.RVi_HikVision_, "rtsp://{1}:{2}@{0}/h264/ch1/sub/av_stream" },
            { Enums.IPCameraType.Beward, "rtsp://{1}:{2}@{0}/h264_2" },
            { Enums.IPCameraType.COMPRO, "rtsp://{1}:{2}@{0}/medias2" },
            { Enums.IPCameraType.Partizan, "rtsp://{0}/user={1}&password={2}&channel=1&stream=1.sdp?" },
            { Enums.IPCameraType.PartizanDVR, "rtsp://{0}/user={1}&password={2}&channel={3}&stream=1.sdp?" },
            { Enums.IPCameraType.VirtualIP, "rtsp://{0}/numbertestuni" },
            { Enums.IPCameraType.VirtualIP1080p, "rtsp://{0}/channel1080" },
            { Enums.IPCameraType.SDKPlugin, "rtsp://{0}/mainemulatorchannel" },
            { Enums.IPCameraType.AVTECH, "rtsp://{0}/live/h264/profile2" },
            { Enums.IPCameraType.Brickcom, "rtsp://{0}/channel2" },
            { Enums.IPCameraType.RVi_Dahua_, "rtsp://{0}/cam/realmonitor?channel=1&subtype=1" },
            { Enums.IPCameraType.GTVS_13_33, "rtsp://{1}:{2}@{0}/media/live/1/2" },
            { Enums.IPCameraType.ACV, "rtsp://{1}:{2}@{0}/1/stream2" },
            { Enums.IPCameraType.BSP, "rtsp://{1}:{2}@{0}/av0_1" },
            { Enums.IPCameraType.Pelco, "rtsp://{1}:{2}@{0}/stream2" }, 
        };
    }
}
