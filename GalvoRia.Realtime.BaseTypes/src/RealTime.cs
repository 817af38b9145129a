/*
 * Gathers shared static constants and lookup tables. These include single-bit capability flags
 * that combine into one byte, Russian display names for event tags and for settings groups and
 * kinds keyed by their enums, and name arrays indexed by position. A null-aware byte buffer
 * comparison is also provided. All tables are public mutable static fields, so a change made by
 * one caller is seen by every other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalvoRia.Realtime.BaseTypes.Enums;

namespace GalvoRia.Realtime.BaseTypes
{
    public class RealTime
    {
        /// <summary>
        /// Each flag is a distinct bit from 0x01 to 0x80, so all eight fit in one byte and combine
        /// with OR. For example, IS_IP | SUPPORTS_AUDIO = 0x22, and a test such as (flags &amp;
        /// IS_IP) != 0 checks one capability.
        /// </summary>
        public const byte SUPPORTS_SUBCHANNEL = 0x01;
        public const byte SUPPORTS_AUDIO = 0x02;
        public const byte FREE_LIVE_ACCESS = 0x04;
        public const byte INPUTS_AUDIO = 0x08;
        public const byte IS_PTZ = 0x10;
        public const byte IS_IP = 0x20;
        public const byte EMERGENCY_MODE = 0x40;
        public const byte FREE_ARCHIVE_ACCESS = 0x80;

        /// <summary>
        /// Read by EventNameByTag; an EventTag value with no entry here makes that lookup throw
        /// KeyNotFoundException.
        /// </summary>
        public static Dictionary<EventTag, string> EventNames = new Dictionary<EventTag, string>
        {
            {EventTag.WriterStart, "Начало записи службы Writer"},
            {EventTag.VideoStart, "Начало видеозаписи"},
            {EventTag.VideoFinal, "Конец видеозаписи"},
            {EventTag.VideoDetect, "Срабатывание детектора видеоканала"},
            {EventTag.VideoAlarm, "Срабатывание тревоги видеоканала"},
            {EventTag.VideoOff, "Потеря видеосигнала"},
            {EventTag.VideoOn, "Восстановление видеосигнала"},
            {EventTag.AudioStart, "Начало аудиозаписи"},
            {EventTag.AudioFinal, "Конец аудиозаписи"},
            {EventTag.ChangeTime, "Изменение системного времени"},
            {EventTag.SchedulerEvent, "Событие по расписанию"},
            {EventTag.TamperingDetection, "Срабатывание детектора саботажа"},
            {EventTag.FaceDetection, "Обнаружено лицо"},
            {EventTag.AudioDetection, "Зафиксирован звук"},
            {EventTag.PassingDetection, "Зафиксировано пересечение линии"},
            {EventTag.EnteringDetection, "Зафиксирован вход в зону"},
            {EventTag.ExitingDetection, "Зафиксирован выход из зоны"},
            {EventTag.AppearingDetection, "Зафиксировано появление в зоне"},
            {EventTag.DisappearingDetection, "Зафиксировано исчезновение из зоны"},
            {EventTag.PacketLostDetection, "Срабатывание детектора оставленных объектов"},
            {EventTag.HighDensityDetection, "Срабатывание детектора толпы"},
            {EventTag.Alarm1InputDetection, "Срабатывание тревожного входа 1"},
            {EventTag.Alarm2InputDetection, "Срабатывание тревожного входа 2"},
            {EventTag.Alarm3InputDetection, "Срабатывание тревожного входа 3"},
            {EventTag.Alarm4InputDetection, "Срабатывание тревожного входа 4"},
            {EventTag.AbnormalWriterFinal, "Аномальный конец записи службы Writer"},
            {EventTag.WriterFinal, "Нормальный конец записи службы Writer"}
        };
        /// <summary>
        /// The indexer throws for tags missing from EventNames. For VideoOff and VideoOn, any
        /// nonzero flags appends a fixed Russian suffix to the base name, while other tags ignore
        /// flags; for example, tag VideoOff with flags 1 gives the base text plus " субпотока".
        /// </summary>
        public static string EventNameByTag(EventTag tag, byte flags = 0)
        {
            string res = EventNames[tag];
            switch (tag)
            {
                case EventTag.VideoOff:
                case EventTag.VideoOn:
                    if (flags > 0) res = res + " субпотока";
                    break;
            }

            return res;
        }
        /// <summary>
        /// Display names for the five settings groups.
        /// </summary>
        public static Dictionary<TuningGroup, string> TuningGroupNames = new Dictionary<TuningGroup, string>
        {
            {TuningGroup.Common, "Общие настройки сервера"},
            {TuningGroup.IO, "Настройки I/O"},
            {TuningGroup.Users, "Настройки пользователей"},
            {TuningGroup.ChannelCommon, "Общие настройки канала"},
            {TuningGroup.ChannelSchedule, "Расписание"}
        };
        /// <summary>
        /// Server-wide settings kinds mapped to display names.
        /// </summary>
        public static Dictionary<TuningKindCommon, string> TuningKindCommonNames = new Dictionary<TuningKindCommon, string>
        {
            {TuningKindCommon.CriticalCPU, "Критическая нагрузка процессора"},
            {TuningKindCommon.CriticalTemperature, "Критическая температура процессора"},
            {TuningKindCommon.CriticalMemory, "Критический объем занимаемой ОЗУ"},
            {TuningKindCommon.CriticalSpeed, "Критическая скорость записи"},
            {TuningKindCommon.ServerName, "Имя сервера"},
            {TuningKindCommon.ArchiveAllocation, "Размещение архива"},
            {TuningKindCommon.TempPath, "Путь хранения временных файлов предзаписи"},
            {TuningKindCommon.ControlPointInterval, "Интервал записи контрольных точек в архив"},
            {TuningKindCommon.AutoLog, "Автоматическая запись событий"},
            {TuningKindCommon.AutoLogPath, "Путь хранения файлов записей событий"},
            {TuningKindCommon.AutoLogLevel, "Уровень трассировки"},
            {TuningKindCommon.SystemDateTime, "Изменение системного времени"},
            { TuningKindCommon.NetWorkedMode, "Режим вещания медиа-потоков"},
            {TuningKindCommon.EncryptIPConfig, "Шифрование списка IP-камер"},
            { TuningKindCommon.IPReconnectInterval, "Интервал ожидания подключения к IP-камерам"}
    };
        /// <summary>
        /// Per-channel settings kinds mapped to display names.
        /// </summary>
        public static Dictionary<TuningKindChannelCommon, string> TuningKindChannelCommonNames = new Dictionary<TuningKindChannelCommon, string>
        {
            {TuningKindChannelCommon.AddItem, "Добавление канала в список каналов"},
            {TuningKindChannelCommon.DeleteItem, "Удаление канала из списка каналов"},
            {TuningKindChannelCommon.CameraName, "Название канала"},
            {TuningKindChannelCommon.ViewName, "Название на кадре"},
            {TuningKindChannelCommon.ViewTime, "Время на кадре"},
            {TuningKindChannelCommon.FreeArchiveAccess, "Открытый доступ к архивному видео"},
            {TuningKindChannelCommon.FreeLiveAccess, "Открытый доступ к живому видео"},
            {TuningKindChannelCommon.MainStreamInterval, "Интервал записи основного потока по тревоге"},
            {TuningKindChannelCommon.PreEventInterval, "Интервал предзаписи"},
            {TuningKindChannelCommon.PostEventInterval, "Интервал постзаписи"},
            {TuningKindChannelCommon.WriteState, "Состояние записи"},
            {TuningKindChannelCommon.WriteWorkMode, "Тип записи"},
            {TuningKindChannelCommon.WriteStream, "Тип потока для записи"},
            {TuningKindChannelCommon.MotionZones, "Сигнальные зоны"},
            {TuningKindChannelCommon.IPCameraType, "Тип IP-камеры"},
            {TuningKindChannelCommon.IPAddress, "IP-адрес или URL камеры"},
            {TuningKindChannelCommon.Login, "Имя пользователя для подключения к IP-камере"},
            {TuningKindChannelCommon.Password, "Пароль для подключения к IP-камере"},
            {TuningKindChannelCommon.HttpPort, "HTTP-порт для подключения к IP-камере"},
            {TuningKindChannelCommon.RtspPort, "RTSP-порт для подключения к IP-камере"},
            {TuningKindChannelCommon.DevicePort, "Device-порт для подключения к IP-камере"},
            {TuningKindChannelCommon.SupportSubChannel, "Прием субпотока"},
            {TuningKindChannelCommon.SupportAudio, "Прием аудио"},
            {TuningKindChannelCommon.PTZPortName, "COM-порт для управления PTZ"},
            {TuningKindChannelCommon.PTZProtocol, "Имя протокола для управления PTZ"},
            {TuningKindChannelCommon.PTZAddress, "Адрес устройства PTZ"}
        };
        /// <summary>
        /// Per-user settings kinds mapped to display names.
        /// </summary>
        public static Dictionary<TuningKindUsers, string> TuningKindUsersNames = new Dictionary<TuningKindUsers, string>
        {
            {TuningKindUsers.AddItem, "Добавление пользователя"},
            {TuningKindUsers.Name, "ФИО пользователя"},
            {TuningKindUsers.Password, "Пароль пользователя"},
            {TuningKindUsers.DeleteMark, "Блокировка пользователя"},
            {TuningKindUsers.AccessServers, "Доступные сервера пользователя"},
            {TuningKindUsers.RecordControlAvailable, "Привилегии управления записью"},
            {TuningKindUsers.PTZControlAvailable, "Привилегии управления PTZ"}
            };
        /// <summary>
        /// Names for schedule task operations.
        /// </summary>
        public static Dictionary<TuningKindSchedule, string> TuningKindScheduleNames = new Dictionary<TuningKindSchedule, string>
        {
            {TuningKindSchedule.CreateTask, "Создание задачи"},
            {TuningKindSchedule.SetSchedule, "Задание расписания"},
            {TuningKindSchedule.AddAction, "Добавление действия в задачу"},
            {TuningKindSchedule.SwitchTaskState, "Запрет выполнения задачи"},
            {TuningKindSchedule.DeleteTask, "Удаление задачи"}
            };
        /// <summary>
        /// Names for system-level operations such as firmware, restart and network changes.
        /// </summary>
        public static Dictionary<TuningKindSystemCommon, string> TuningKindSystemCommonNames = new Dictionary<TuningKindSystemCommon, string>
        {
            {TuningKindSystemCommon.UpgradeFirmware, "Обновление прошивки"},
            {TuningKindSystemCommon.ImportConfigs, "Импортирование конфигурации"},
            {TuningKindSystemCommon.RestartServer, "Перезапуск сервера"},
            {TuningKindSystemCommon.RebootServer, "Перезагрузка регистратора"},
            {TuningKindSystemCommon.NetworkSettings, "Изменение настроек сети"},
            {TuningKindSystemCommon.SetTimeServer, "Установка сервера времени"},
            {TuningKindSystemCommon.IncludeDisk, "Добавление диска в конфигурацию"},
            {TuningKindSystemCommon.ExcludeDisk, "Удаление диска из конфигурации"},
            {TuningKindSystemCommon.IPaddress, "Поменял IP адрес"},
            {TuningKindSystemCommon.SubnetMask, "Поменял Маску подсети"},
            {TuningKindSystemCommon.DefaultGateWay, "Поменял шлюз по умолчанию"},
            {TuningKindSystemCommon.DNS, "Поменял DNS"}
        };
        /// <summary>
        /// Looked up by position 0 to 3, so entry order must stay in step with whatever numeric
        /// value callers use as the index; an index outside that range throws.
        /// </summary>
        public static string[] WriteWorkModeNames =
        {
            "Постоянная запись",
            "Запись по событию детектора",
            "Запись по внешнему событию",
            "Запись по событию детектора и по внешнему событию"
        };
        /// <summary>
        /// Looked up by position 0 to 2; reordering entries changes which name every index shows.
        /// </summary>
        public static string[] WriteStreamNames =
        {
            "Запись основного потока",
            "Запись субпотока",
            "Запись основного потока после события"
        };
        /// <summary>
        /// Each name ends with a space, so text appended directly after it stays separated.
        /// </summary>
        public static string[] UserGroupNames =
        {
            "Оператор ",
            "Начальник смены ",
            "Администратор "
        };
        /// <summary>
        /// Two nulls compare equal and one null with one array compares unequal; otherwise
        /// SequenceEqual requires the same length and the same bytes in order, so {1,2} against
        /// {1,2,0} is false.
        /// </summary>
        public static bool TheSame(byte[] buf, byte[] newbuf)
        {
            if (buf == null)
                return newbuf == null;
            if(newbuf == null)
                return false;
            return buf.SequenceEqual(newbuf);
        }
    }
}
