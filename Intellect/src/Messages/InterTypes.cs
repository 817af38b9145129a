/*
 * Enums that tag device messages by kind, type, priority and analytic or alarm cause, plus the
 * roles of network requests and messages.
 */
using System.Xml.Serialization;

namespace Intellect.Messages
{
    public enum IntellectAnalyticType
    {
        /// <summary>
        /// The order differs from CameraMessageCodes: Blinding is 4 here but comes after
        /// TemperatureAlarm there, so a fixed offset cannot convert between the two.
        /// </summary>
        VehicleEntry = 0,
        VehicleOut = 1,
        VehicleNone = 2,
        MdLimit = 3,
        Blinding = 4,
        NewObject = 5,
        TemperatureAlarm = 6
    };

    public enum DeviceMessageKind
    {
        State = 1,
        Analytic = 2
    };

    public enum DeviceMessageType
    {
        Normal = 1,
        Trouble = 2,
        Fault = 3
    }

    public enum DevicePriority
    {
        /// <summary>
        /// The values are spaced rather than consecutive, running from Motion at 3 up to Alarm at
        /// 50.
        /// </summary>
        Motion = 3,
        Normal = 4,
        ConnectionError = 35,
        Trouble = 40,
        Alarm = 50
    }

    public enum IntellectAlarms
    {
        UmountDisk = 0,
        RecordError = 1,
        FrameSkipped = 2,
        DeleteArchive = 3
    }

    public enum NetRequestType
    {
        SetDevState = 0,
        GetDevStateRequest = 1,
        GetDevStateResponse = 2
    }

    public enum NetMsgType
    {
        Query = 0,
        Answer = 1,
    }

    /// <summary>
    /// Codes of the camera's analytic and archive messages, after the state codes 0-4.
    /// </summary>
    public enum CameraMessageCodes
    {
        /// <summary>
        /// Each later member counts up by one, so ArchiveDeletedEarly is 20, and inserting a member
        /// shifts every code after it.
        /// </summary>
        VehicleEntry = 10,
        VehicleOut,
        VehicleNone,
        OutMdLimitError,
        NewObject,
        TemperatureAlarm,
        Blinding,
        FrameSkip,
        RecordArchiveError,
        ArchiveUmount,
        ArchiveDeletedEarly
    }
}
