/*
 * Turns server connection states, camera states, analytic events and archive or frame alarms into
 * DeviceMessageInfo templates that BastionMessenger.SendMessage logs on the driver host. Server
 * and camera states are mapped by index to entries of one fixed list, so every call for the same
 * state returns the same object. Analytic and alarm lookups build a new object per call instead.
 * Data, Image and Time are settable on the returned object, and ProcessMessage copies them into
 * the event record. Kind then decides which licence check ProcessCameraMsg applies before anything
 * is logged.
 */
using Fors.Bastion.Com;
using Intellect.Client;
using IntellectModels;
using System;
using System.Collections.Generic;

namespace Intellect.Messages
{
    /// <summary>
    /// Its only state is the readonly list, so each lookup depends only on its arguments. Because
    /// list entries are shared objects, any Data, Image or Time one caller sets on an entry is
    /// still there for the next caller that gets that entry.
    /// </summary>
    internal static class DeviceMessageInfoList
    {
        /// <summary>
        /// GetMsgFor picks entries by position. Entries 0–10 are for the server and 11–15 for
        /// cameras, so inserting or reordering an entry shifts every index below it.
        /// </summary>
        private static readonly List<DeviceMessageInfo> MsgInfoList = new List<DeviceMessageInfo>
        {
            new DeviceMessageInfo(
                deviceTypeCode: (int) IBDeviceTypes.Virtual,
                messageCode: 1,
                messageType: DeviceMessageType.Normal,
                text: @"Отключен.",
                priority: DevicePriority.Normal,
                kind: DeviceMessageKind.State),

            new DeviceMessageInfo(
                deviceTypeCode: (int) IBDeviceTypes.Virtual,
                messageCode: 2,
                messageType: DeviceMessageType.Normal,
                text: @"Подключение...",
                priority: DevicePriority.Normal,
                kind: DeviceMessageKind.State),

            new DeviceMessageInfo(
                deviceTypeCode: (int) IBDeviceTypes.Virtual,
                messageCode: 3,
                messageType: DeviceMessageType.Normal,
                text: @"Подключен.",
                priority: DevicePriority.Normal,
                kind: DeviceMessageKind.State),

            new DeviceMessageInfo(
                deviceTypeCode: (int) IBDeviceTypes.Virtual,
                messageCode: 4,
                messageType: DeviceMessageType.Fault,
                text: @"Нарушение связи!",
                priority: DevicePriority.Trouble,
                kind: DeviceMessageKind.State),

            new DeviceMessageInfo(
                deviceTypeCode: (int) IBDeviceTypes.Virtual,
                messageCode: 5,
                messageType: DeviceMessageType.Fault,
                text: @"Ошибка подключения!",
                priority: DevicePriority.Trouble,
                kind: DeviceMessageKind.State),

            new DeviceMessageInfo(
                deviceTypeCode: (int) IBDeviceTypes.Virtual,
                messageCode: 6,
                messageType: DeviceMessageType.Normal,
                text: @"Отключение...",
                priority: DevicePriority.Normal,
                kind: DeviceMessageKind.State),

            new DeviceMessageInfo(
                deviceTypeCode: (int) IBDeviceTypes.Virtual,
                messageCode: 7,
                messageType: DeviceMessageType.Fault,
                text: @"Неверное имя пользователя или пароль!",
                priority: DevicePriority.Trouble,
                kind: DeviceMessageKind.State),

            new DeviceMessageInfo(
                deviceTypeCode: (int) IBDeviceTypes.Virtual,
                messageCode: 8,
                messageType: DeviceMessageType.Fault,
                text: @"Нарушение связи c HTTP сервером",
                priority: DevicePriority.Trouble,
                kind: DeviceMessageKind.State),

            new DeviceMessageInfo(
                deviceTypeCode: (int) IBDeviceTypes.Virtual,
                messageCode: 9,
                messageType: DeviceMessageType.Normal,
                text: @"HTTP сервер подключен",
                priority: DevicePriority.Normal,
                kind: DeviceMessageKind.State),

            new DeviceMessageInfo(
                deviceTypeCode: (int) IBDeviceTypes.Virtual,
                messageCode: 10,
                messageType: DeviceMessageType.Fault,
                text: @"Нарушение связи c сервером WEB1",
                priority: DevicePriority.Trouble,
                kind: DeviceMessageKind.State),

            new DeviceMessageInfo(
                deviceTypeCode: (int) IBDeviceTypes.Virtual,
                messageCode: 11,
                messageType: DeviceMessageType.Normal,
                text: @"WEB1: сервер подключен",
                priority: DevicePriority.Normal,
                kind: DeviceMessageKind.State),

            new DeviceMessageInfo(
                deviceTypeCode: (int) IBDeviceTypes.Camera,
                messageCode: (int) CameraState.Normal,
                messageType: DeviceMessageType.Normal,
                text: @"Нормальное состояние.",
                priority: DevicePriority.Normal,
                kind: DeviceMessageKind.State),

            new DeviceMessageInfo(
                deviceTypeCode: (int) IBDeviceTypes.Camera,
                messageCode: (int) CameraState.Alarm,
                messageType: DeviceMessageType.Trouble,
                text: @"Зафиксировано движение!",
                priority: DevicePriority.Motion,
                kind: DeviceMessageKind.State),
            
            new DeviceMessageInfo(
                deviceTypeCode: (int) IBDeviceTypes.Camera,
                messageCode: (int) CameraState.Error,
                messageType: DeviceMessageType.Fault,
                text: @"Отсутствие видеосигнала!",
                priority: DevicePriority.Trouble,
                kind: DeviceMessageKind.State),

            new DeviceMessageInfo(
                deviceTypeCode: (int) IBDeviceTypes.Camera,
                messageCode: (int) CameraState.RestoredState,
                messageType: DeviceMessageType.Normal,
                text: @"Восстановление видеосигнала.",
                priority: DevicePriority.Normal,
                kind: DeviceMessageKind.State),

            new DeviceMessageInfo(
                deviceTypeCode: (int) IBDeviceTypes.Camera,
                messageCode: 4,
                messageType: DeviceMessageType.Fault,
                text: @"Недоступно.",
                priority: DevicePriority.Trouble,
                kind: DeviceMessageKind.State)
        };

        /// <summary>
        /// Maps a server's RegistratorState or a camera's CameraState to a shared table entry. Any
        /// other source or unmapped state gives null, and the caller then drops the message.
        /// </summary>
        internal static DeviceMessageInfo GetMsgFor(Device source, object state)
        {
            // The server test runs first, so a device that is both an IServer and a Camera is
            // handled as a server. A null state throws when unboxed here, before any case is
            // tried.
            if (source is Intellect.Common.IServer)
            {
                // The cast requires that a server is always passed a RegistratorState value.
                switch ((RegistratorState)state)
                {
                    // For the server entries the message code is always the index plus one. So
                    // ConnectionLost gives entry 3, which has code 4 and is a Fault with Trouble
                    // priority.
                    case RegistratorState.ConnectionLost:
                        return MsgInfoList[3];

                    // Entry 4 carries code 5, a Fault with Trouble priority, like ConnectionLost
                    // but with its own text.
                    case RegistratorState.ConnectionError:
                        return MsgInfoList[4];

                    // Entry 2 carries code 3, a Normal message with Normal priority.
                    case RegistratorState.Connected:
                        return MsgInfoList[2];

                    // Connecting maps to entry 1, and Disconnected below maps to entry 0, so the
                    // table order does not follow the case order here.
                    case RegistratorState.Connectiong:
                        return MsgInfoList[1];

                    case RegistratorState.Disconnected:
                        return MsgInfoList[0];

                    // Entry 5 carries code 6, a Normal state like Connecting, whose entry 1 has
                    // code 2.
                    case RegistratorState.Disconnecting:
                        return MsgInfoList[5];

                    // Entry 6 carries code 7 and is logged as a Fault with Trouble priority.
                    case RegistratorState.PasswordError:
                        return MsgInfoList[6];
                    
                    // The HTTP and WEB1 pairs alternate Fault and Normal. Entries 7 to 10 carry
                    // codes 8 to 11.
                    case RegistratorState.HttpServerConnetionLost:
                        return MsgInfoList[7];
                    
                    case RegistratorState.HttpServerConnetionActive:
                        return MsgInfoList[8];
                    
                    case RegistratorState.WebServerConnetionLost:
                        return MsgInfoList[9];
                    
                    case RegistratorState.WebServerConnetionActive:
                        return MsgInfoList[10];
                    // Any RegistratorState not listed above gives null, and the server message is
                    // dropped.
                    default:
                        return null;
                }
            }

            // The same unboxing rule holds here. The state must be a CameraState value or its
            // underlying type, and a null state throws.
            if (source is Camera)
            {
                switch ((CameraState)state)
                {
                    // Entries 11 to 14 take their codes straight from CameraState, so their
                    // numbers follow that enum rather than the index.
                    case CameraState.Normal:
                        return MsgInfoList[11];

                    case CameraState.Alarm:
                        return MsgInfoList[12];

                    // SignalLost and Error share entry 13, so both are logged with Error's code
                    // and the missing-video text.
                    case CameraState.SignalLost:
                    case CameraState.Error:
                        return MsgInfoList[13];

                    case CameraState.RestoredState:
                        return MsgInfoList[14];

                    // OutLimitState uses entry 15, whose code is the literal 4 rather than a
                    // CameraState value.
                    case CameraState.OutLimitState:
                        return MsgInfoList[15];

                    // Unlisted camera states fall through to the null return below.
                    default:
                        break;
                }
                return null;
            }
            
            // A source that is neither a server nor a camera gives null. So does a null source,
            // because the is tests are false for null.
            return null;
        }

        /// <summary>
        /// Builds a fresh instance per event so that an event's image and plate data never end up
        /// in a shared object. Unknown types give null.
        /// </summary>
        internal static DeviceMessageInfo GetMsgFor(IntellectAnalyticType eventType, byte[] image = null)
        {
            // Results are of kind Analytic. ProcessCameraMsg logs them only when the camera holds
            // an analytic licence. Otherwise it just sets icon state 2 and writes no event.
            switch (eventType)
            {

                // %nb in the vehicle texts is replaced with the message's Data by ToString; the
                // three vehicle events are the only ones that carry an image.
                case IntellectAnalyticType.VehicleEntry:
                    // The byte array is stored by reference, not copied. Later changes the caller
                    // makes to it are seen when the image is attached.
                    return new DeviceMessageInfo(
                        deviceTypeCode: (int)IBDeviceTypes.Camera,
                        messageCode: (int)CameraMessageCodes.VehicleEntry,
                        messageType: DeviceMessageType.Normal,
                        text: @"Зафиксирован въезд транспортного средства № %nb",
                        priority: DevicePriority.Normal,
                        kind: DeviceMessageKind.Analytic)
                    {
                        Image = image
                    };

                // Mirrors VehicleEntry except for its code and text. The image is also stored by
                // reference.
                case IntellectAnalyticType.VehicleOut:
                    return new DeviceMessageInfo(
                        deviceTypeCode: (int)IBDeviceTypes.Camera,
                        messageCode: (int)CameraMessageCodes.VehicleOut,
                        messageType: DeviceMessageType.Normal,
                        text: @"Зафиксирован выезд транспортного средства № %nb",
                        priority: DevicePriority.Normal,
                        kind: DeviceMessageKind.Analytic)
                    {
                        Image = image
                    };


                // Unlike entry and exit, an undetermined direction is logged as a Fault with
                // Trouble priority.
                case IntellectAnalyticType.VehicleNone:
                    return new DeviceMessageInfo(
                        deviceTypeCode: (int)IBDeviceTypes.Camera,
                        messageCode: (int)CameraMessageCodes.VehicleNone,
                        messageType: DeviceMessageType.Fault,
                        text: @"Зафиксировано транспортное средство в неопределенном направлении № %nb",
                        priority: DevicePriority.Trouble,
                        kind: DeviceMessageKind.Analytic)
                    {
                        Image = image
                    };


                // These analytic events carry no image even when the caller passes one.
                case IntellectAnalyticType.MdLimit:
                    // MdLimit is logged under the OutMdLimitError code, a Trouble message.
                    return new DeviceMessageInfo(
                        deviceTypeCode: (int)IBDeviceTypes.Camera,
                        messageCode: (int)CameraMessageCodes.OutMdLimitError,
                        messageType: DeviceMessageType.Trouble,
                        text: @"Превышено количество объектов в кадре",
                        priority: DevicePriority.Trouble,
                        kind: DeviceMessageKind.Analytic);

                // NewObject, TemperatureAlarm and Blinding below follow the same shape: a Trouble
                // type and priority, with no placeholder and no image.
                case IntellectAnalyticType.NewObject:
                    return new DeviceMessageInfo(
                        deviceTypeCode: (int)IBDeviceTypes.Camera,
                        messageCode: (int)CameraMessageCodes.NewObject,
                        messageType: DeviceMessageType.Trouble,
                        text: @"Зафиксирован новый объект в кадре",
                        priority: DevicePriority.Trouble,
                        kind: DeviceMessageKind.Analytic);

                case IntellectAnalyticType.TemperatureAlarm:
                    return new DeviceMessageInfo(
                        deviceTypeCode: (int)IBDeviceTypes.Camera,
                        messageCode: (int)CameraMessageCodes.TemperatureAlarm,
                        messageType: DeviceMessageType.Trouble,
                        text: @"Тепловизор: превышен парог температуры",
                        priority: DevicePriority.Trouble,
                        kind: DeviceMessageKind.Analytic);

                case IntellectAnalyticType.Blinding:
                    return new DeviceMessageInfo(
                        deviceTypeCode: (int)IBDeviceTypes.Camera,
                        messageCode: (int)CameraMessageCodes.Blinding,
                        messageType: DeviceMessageType.Trouble,
                        text: @"Камера была залеплена!",
                        priority: DevicePriority.Trouble,
                        kind: DeviceMessageKind.Analytic);
                // An unlisted type gives null even when an image was passed, and that image goes
                // nowhere.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Archive and frame alarms are of kind State. On a camera they therefore pass the
        /// device-licensing check rather than the analytic-licence check.
        /// </summary>
        internal static DeviceMessageInfo GetMsgFor(IntellectAlarms eventType)
        {
            // Each alarm becomes a Fault with Trouble priority under its own CameraMessageCodes
            // value.
            switch (eventType)
            {

                // FrameSkipped is logged under the FrameSkip code.
                case IntellectAlarms.FrameSkipped:
                    return new DeviceMessageInfo(
                        deviceTypeCode: (int)IBDeviceTypes.Camera,
                        messageCode: (int)CameraMessageCodes.FrameSkip,
                        messageType: DeviceMessageType.Fault,
                        text: @"Ошибка пропуска кадров",
                        priority: DevicePriority.Trouble,
                        kind: DeviceMessageKind.State);

                // RecordError is logged under RecordArchiveError.
                case IntellectAlarms.RecordError:
                    return new DeviceMessageInfo(
                        deviceTypeCode: (int)IBDeviceTypes.Camera,
                        messageCode: (int)CameraMessageCodes.RecordArchiveError,
                        messageType: DeviceMessageType.Fault,
                        text: @"Ошибка записи архива",
                        priority: DevicePriority.Trouble,
                        kind: DeviceMessageKind.State);

                // UmountDisk is logged under ArchiveUmount.
                case IntellectAlarms.UmountDisk:
                    return new DeviceMessageInfo(
                        deviceTypeCode: (int)IBDeviceTypes.Camera,
                        messageCode: (int)CameraMessageCodes.ArchiveUmount,
                        messageType: DeviceMessageType.Fault,
                        text: @"Отмонтирован архивный диск",
                        priority: DevicePriority.Trouble,
                        kind: DeviceMessageKind.State);

                // DeleteArchive is logged under ArchiveDeletedEarly.
                case IntellectAlarms.DeleteArchive:
                    return new DeviceMessageInfo(
                        deviceTypeCode: (int)IBDeviceTypes.Camera,
                        messageCode: (int)CameraMessageCodes.ArchiveDeletedEarly,
                        messageType: DeviceMessageType.Fault,
                        text: @"Преждевременное удаление архива",
                        priority: DevicePriority.Trouble,
                        kind: DeviceMessageKind.State);
                // Alarms not listed give null, and no message is built.
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// One log entry's template and its event-specific payload: Data fills the %nb placeholder,
    /// Image is attached to the event record, and Time stamps it.
    /// </summary>
    internal class DeviceMessageInfo
    {
        #region MessageProperty

        /// <summary>
        /// ToString substitutes into a local copy, so Text itself keeps its %nb placeholder across
        /// calls.
        /// </summary>
        public string Text { get; }
        /// <summary>
        /// Starts empty rather than null, so ToString can test it without a null check.
        /// </summary>
        public string Data { get; set; } = string.Empty;
        /// <summary>
        /// ProcessCameraMsg compares this code with cRecording and cOutLimit to choose icon states.
        /// ProcessMessage passes it to EventManager.CreateMessage for the event record.
        /// </summary>
        public int MessageCode { get; }
        /// <summary>
        /// SendMessage routes by the type of the sub-device it looks up by SDN, not by this value.
        /// </summary>
        public int DevTypeCode { get; }
        /// <summary>
        /// MessageType and Priority are stored but cannot be read from outside this class.
        /// </summary>
        private DeviceMessageType MessageType { get; }
        private DevicePriority Priority { get; }
        /// <summary>
        /// State or Analytic. This value selects between the device-licensing check and the
        /// analytic-licence check in ProcessCameraMsg.
        /// </summary>
        public DeviceMessageKind Kind { get; }

        /// <summary>
        /// When set, ProcessMessage pins this array and hands its address and length to the
        /// record's AttachImage. Null means no image.
        /// </summary>
        public byte[] Image { get; set; }

        /// <summary>
        /// Stays default(DateTime) until set. It is copied into the record's Time and printed first
        /// by ToString.
        /// </summary>
        public DateTime Time { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Nothing is checked here. A null text only matters in ToString, where Contains is reached
        /// only when Data is non-empty.
        /// </summary>
        public DeviceMessageInfo(
            int deviceTypeCode,
            int messageCode,
            DeviceMessageType messageType,
            string text,
            DevicePriority priority,
            DeviceMessageKind kind)
        {
            
            DevTypeCode = deviceTypeCode;
            MessageCode = messageCode;
            Priority = priority;
            Text = text;
            MessageType = messageType;
            Kind = kind;
        }

        #endregion


        /// <summary>
        /// When Data is empty, a %nb placeholder is left in the text as it stands. Example: Data
        /// "A123BC" with the vehicle entry text ends in "№ A123BC".
        /// </summary>
        public string ToString(string deviceName)
        {
            var msgString = Text;
            // Replace swaps every %nb, not just the first. An empty Data leaves the text
            // untouched, because the test short-circuits.
            if (!string.IsNullOrEmpty(Data) && msgString.Contains("%nb"))
                msgString = msgString.Replace("%nb", Data);
            // Time uses DateTime's default formatting under the current culture, followed by the
            // device name and the text, all separated by single spaces.
            return $"{Time} {deviceName} {msgString}";
        }
    }
}
