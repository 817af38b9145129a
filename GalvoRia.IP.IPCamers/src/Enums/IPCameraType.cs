namespace GalvoRia.IP.IPCamers.Enums
{
    /// <summary>
    /// Types of supported IPCamers
    /// </summary>
    public enum IPCameraType
    {
        /// <summary>
        /// Axis IPCamera MPEG4
        /// </summary>
        AxisMPEG4 = 0,

        /// <summary>
        /// Axis IPCamera H264
        /// </summary>
        AxisH264 = 1,

        /// <summary>
        /// Axis IPVideoEncoder H264
        /// </summary>
        AxisH264Coder = 2,

        /// <summary>
        /// Axis IPCamera MJPEG
        /// </summary>
        AxisMJpeg = 3,

        /// <summary>
        /// Samsung
        /// </summary>
        Samsung = 4,

        /// <summary>
        /// Partizan IPVideoEncoder
        /// </summary>
        Partizan = 5,

        /// <summary>
        /// Partizan DVR
        /// </summary>
        PartizanDVR = 6,

        /// <summary>
        /// LTV
        /// </summary>
        LTV = 7,

        /// <summary>
        /// Beward
        /// </summary>
        Beward = 8,

        /// <summary>
        /// ONVIF
        /// </summary>
        ONVIF = 9,
        /// <summary>
        /// VirtualIP
        /// </summary>
        VirtualIP = 10,

        /// <summary>
        /// VirtualIP 1080p
        /// </summary>
        VirtualIP1080p = 11,

        /// <summary>
        /// LTV_T
        /// </summary>
        LTV_T = 12,

        /// <summary>
        /// LTV_E
        /// </summary>
        LTV_E = 13,

        /// <summary>
        /// LTV_M
        /// </summary>
        LTV_M = 14,

        /// <summary>
        /// Brickcom
        /// </summary>
        Brickcom = 15,

        /// <summary>
        /// AVTECH
        /// </summary>
        AVTECH = 16,

        /// <summary>
        /// HikVision RVI IPC
        /// </summary>
        RVi_HikVision_ = 17,

        /// <summary>
        /// Dahua RVI IPC
        /// </summary>
         RVi_Dahua_ = 18,

        /// <summary>
        /// COMPRO
        /// </summary>
        COMPRO = 19,

        /// <summary>
        /// Plugin
        /// </summary>
        SDKPlugin = 20,

        /// <summary>
        /// GTVS_13_33
        /// </summary>
        GTVS_13_33 = 21,

        /// <summary>
        /// ACV
        /// </summary>
        ACV = 22,

        /// <summary>
        /// RTSP_URL
        /// </summary>
        RTSP_URL = 23,

        /// <summary>
        /// BSP
        /// </summary>
        BSP = 24,

        /// <summary>
        /// Every member has an explicit value, so reordering members keeps their numbers; add new
        /// types after this one with the next number. UrlFormat has no entry for AxisMPEG4,
        /// AxisMJpeg, ONVIF or RTSP_URL. AxisH264 has a main format but no sub format.
        /// </summary>
        Pelco = 25
    }
}
