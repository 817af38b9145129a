/*
 * Integer code tables for device icon states, log levels, and action or message codes for cameras,
 * DVRs and drivers. The codes are kept as constants in static classes so they compare directly
 * with plain ints.
 */
using System;

namespace Intellect
{
    public static class DevIconState
    {
        public const int Normal = 1;
        public const int Not = 2;
        public const int NotActive = 3;
        public const int Alarm = 4;
        public const int Trouble = 5;
        public const int Active = 34;
    }

    /// <summary>
    /// Internal, unlike the other tables, so it is visible only within this assembly.
    /// </summary>
    internal enum LoggerMsgLevel
    {
        Release = 1,
        Debug = 2,
    }

    public static class CamActionCode
    {
        /// <summary>
        /// ShowArchive shares 0x57 with DriverActionCode.PlayArchive, and SetCamState shares 0x59
        /// with DvrActionCode.UserAction, so a code identifies an action only together with the
        /// class it belongs to.
        /// </summary>
        public const Int32 ShowArchive = 0x57;
        public const Int32 SelectCam = 0x17;
        public const Int32 ShowPtz = 0x58;
        public const Int32 StartRecord = 0x29;
        public const Int32 StopRecord = 0x2D;
        public const Int32 RecordFragment = 0x31;
  

        public const Int32 CallPtz = 0x56;

        public const Int32 SetCamState = 0x59;
    }

    public static class DvrActionCode
    {
        public const Int32 UserAction = 0x59;
    }

    public static class CamMsgCode
    {
        /// <summary>
        /// State codes 0 to 4; CameraMessageCodes continues its numbering from 10.
        /// </summary>
        public const int Normal = 0;
        public const int Motion = 1;
        public const int VideoLost = 2;
        public const int VideoRestore = 3;
        public const int Unknown = 4;
    }

    public static class DriverActionCode
    {
        public const Int32 ShowConfig = 0x01;
        public const Int32 ShowAll = 0x02;
        public const Int32 SelectAll = 0x03;
        public const Int32 CloseAll = 0x04;
        
        public const Int32 PlayArchive = 0x57;
    }
}
