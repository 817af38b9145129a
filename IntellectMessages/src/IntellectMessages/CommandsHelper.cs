using System;
using System.Linq;
using System.Reflection;
using IntellectMessages.Messages.Commands;

namespace IntellectMessages
{
    /// <summary>
    /// Shared enums and helpers that turn incoming notifications into typed command objects.
    /// </summary>
    public static class CommandsHelper
    {
        /// <summary>
        /// Names are parsed from text by GetOutputCommand, so renaming a member breaks senders that
        /// still use the old name. Members have implicit values, so inserting one shifts the
        /// numbers of all that follow.
        /// </summary>
        public enum Commands
        {
            /*---------------Команды, после выполнения которых, видеоканалы остаются открыты---------------*/

            ViewWindowVideo,                //Посмотреть окно ждущего видео
            ViewWindowArhiveVideo,          //Посмотреть окно архивного видео
            GoToPresetPtzControl,           //Перейти к предустановленному пресету для PTZ камер
            Connect,                        //Соедениться с сервером
            RegistratorInfo,                //Возвращает информацию регистраторе
            GetRegistratorInfo,             //Запрос для получения информации регистраторе
            CreateRtpProfile,               //Создать профиль для получения видео
            ResponseCommand,                //Информация об обработанной команде
            IsUserAuthorized,               //Авторизовать пользователя
            UserInfo,                       //Получить информацию по пользователю
            MoutionDetect,                  //Детекция движения
            SubscribeDetectEvents,          //Подписка на события детекции
            UnsubscribeDetectEvents,        //Отписка от события детекции
            GetServerDateTime,              //Запрос времени с сервера Интеллект
            ServerDateTime,                 //Возвращает запрошенную дату и время с сервера
            ExitDriver,                     //Выход из драйвера
            OnOfWriteArhive,                //Включает или выключает запись с архива (Для режимной камеры)

            /*-----------------Команды, после которых нужно закрывать каналы-------------------*/

            SetDateTime,                    //Отправляет серверу новую дату и время
            CloseViewVideoWindow,           //Закрыть окно ждущего видео
            CloseViewWindowArhiveVideo,     //Закрыть окно архивного видео

            /*-------------------Оповещение от драйвера, о закрытии окна канала---------------------*/

            LiveWindowCloseInfo,            //Оповещение для драйвера, что закрылось окно с ждущим видео
            ArchiveWindowCloseInfo,         //Оповещение для драйвера, что закрылось окно с архивным видео
            AlarmWindowCloseInfo,           //Оповещение для драйвера, что закрылось окно (окно по детекции видео)
            HideVideoWindow,                //Сделать видеоокно невидимым
            ShowVideoWindow,                //Сделать видеоокно видимым
            SetArchiveVideoDateTime,        //Устанавливает дату и время и воспроизводит архивное видео
            SetWindowsTopMost,              //Устанавливает всем созданным окнам с видео свойства TopMost

            /*---------------------------------Распознавание номеров---------------------------------*/

            SetAspectRatio,
            RecognizeNumber,
            ChangeRecognizeTokenState,
            RecognizeServiceState,
            RecognizeTokenInfo,
            CoordinatesLiveWindow,
            CameraConnectionInfo,
            Disconnect,
            SetPolyscreenSettings,
            ApplyPolyscreenSettings,
            TamperingDetection,
            FaceDetection,
            AudioDetection,
            PassingDetection,
            EnteringDetection,
            ExitingDetection,
            AppearingDetection,
            DisappearingDetection,
            PacketLostDetection,
            HighDensityDetection,
            Alarm1InputDetection,
            Alarm2InputDetection,
            Alarm3InputDetection,
            Alarm4InputDetection,
            ExecuteUserAction,
            SetArchiveIntervals,
            GetArchiveIntervals,


            RestartVideo,
            PlayArchiveVideo,
            RestartArchiveVideo,
            QueryRestartVideo,
            QueryRestartArchiveVideo,
            ShowDriverWindows,
            
            CheckConnectionState,
            RegistratorConnectionState,

            AnalyticDetector,
            CloseAllDriverWindows,

            ExecutePtzCommand,
            ClosePtzSession,

            SetSignalLostMsg,
            SetState
        }

        /// <summary>
        /// Flags: values can be combined, e.g. TrustToken | ResolvedDirectionEntrance = 2 + 128 =
        /// 130.
        /// </summary>
        [Flags]
        public enum TokenRecognizeType : uint
        {
            /// <summary>
            /// Самый низший тип распознавания регистратора
            /// </summary>
            OthersToken = 1,
            /// <summary>
            /// Доверенные номера занесённые в список контроля
            /// </summary>
            TrustToken = 2,
            /// <summary>
            /// Нераспознанные номера
            /// </summary>
            UnknownToken = 4,
            /// <summary>
            /// Чёрный список регистратора
            /// </summary>
            BlackListToken = 8,
            /// <summary>
            /// Номер запрещен к выезду (от предыдущего распознания)
            /// </summary>
            ForbiddenDirectionDeparture = 16,
            /// <summary>
            /// Номер запрещен к въезду (от предыдущего распознания)
            /// </summary>
            ForbiddenDirectionEntrance = 32,
            /// <summary>
            /// Номер разрешен к выезду (от предыдущего распознания)
            /// </summary>
            ResolvedDirectionDeparture = 64,
            /// <summary>
            /// Номер разрешен к въезду (от предыдущего распознания)
            /// </summary>
            ResolvedDirectionEntrance = 128,
            /// <summary>
            /// Напрaвление не определено
            /// </summary>
            UnknownDirection = 256,
        }

        /// <summary>
        /// GalvoRia is 0, so it is also the value a failed Driver cast returns.
        /// </summary>
        public enum Drivers
        {
            GalvoRia = 0,
            Domination,
            AxxonNext,
            Trassir,
            Intellect,
            Qnap,
        }

        /// <summary>
        /// Connecting is the zero member and the value a failed cast returns.
        /// </summary>
        public enum ConnectionState
        {
            Connecting,             //Подключение
            ConnectionError,        //Ошибка подключения
            ConnectionErrorLogin,   //Ошибка авторизации
            Connected,              //Подключен
            ConnectionLose,         //Потеря соединения
            Disconnecting,          //Отключение
            Disconnected,           //Отключен
        }

        public enum PtzCommand
        {
            Right,
            Left,
            Up,
            Down,
            LeftUp,
            LeftDown,
            RightUp,
            RightDown,
            ZoomNear,
            ZoomFar,
            Stop
        }

        /// <summary>
        /// Values are set explicitly and must not be renumbered.
        /// </summary>
        public enum CodecType
        {
            /// <summary>
            /// NetVideoPicture.
            /// </summary>
            NetVideoPicture = 0,
            /// <summary>
            ///  MJPEG.
            /// </summary>
            Jpeg = 1,
            /// <summary>
            /// Hikvision.
            /// </summary>
            Hikvision = 2,
            /// <summary>
            /// MPEG-4.
            /// </summary>
            Mpeg4 = 3,
            /// <summary>
            /// H.264.
            /// </summary>
            H264 = 4,
            /// <summary>
            /// H.265.
            /// </summary>
            H265 = 5,
        }

        public enum StreamType
        {
            RTSP = 0,
            HTTP = 1
        }
        /// <summary>
        /// Values are explicit; 0x05 is not used.
        /// </summary>
        public enum AnalyticsEventType
        {
            /// <summary>
            /// Неизвестное значение
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// Пересечение линии
            /// </summary>
            CrossLine = 0x00000001,
            /// <summary>
            /// Зона захвачена
            /// </summary>
            EnterArea = 0x00000002,
            /// <summary>
            /// Тревога покинули зону
            /// </summary>
            ExitArea = 0x00000003,
            /// <summary>
            /// Тревога проникновения в зону
            /// </summary>
            Intrusion = 0x00000004,
            /// <summary>
            /// Тревога «Объект оставлен или украден»
            /// </summary>
            ObjectLeftOrRemoved = 0x00000006,
            /// <summary>
            /// Тревога «Объект оставлен»
            /// </summary>
            ObjectLeft = 0x00000007,
            /// <summary>
            /// Тревога «Объект украден»
            /// </summary>
            ObjectRemoved = 0x00000008,
            /// <summary>
            /// Тревога «Лица» (обнаружение лиц).
            /// </summary>
            FaceDetected = 0x00000009,
            /// <summary>
            /// Тревога «Вход или выход из зоны»
            /// </summary>
            EnterOrExit = 0x0000000A,
            /// <summary>
            /// Тревога в аудио канале
            /// </summary>
            AudioException = 0x0000000B,
            /// <summary>
            /// Тревога смены сцены
            /// </summary>
            SceneChange = 0x0000000C,
            /// <summary>
            /// Тревога расфокусирования
            /// </summary>
            Defocus = 0x0000000D,
            /// <summary>
            /// Тревога праздношатания
            /// </summary>
            Loitering = 0x0000000E,
            /// <summary>
            /// Пересечение линии A-B
            /// </summary>
            CrossLineAB = 0x0000000F,
            /// <summary>
            /// Пересечение линии B-A
            /// </summary>
            CrossLineBA = 0x00000010,
            /// <summary>
            /// Подсчёт людей
            /// </summary>
            PeopleCounter = 0x00000011,
            /// <summary>
            /// Тревога возникновения пламени
            /// </summary>
            FireDetected = 0x00000012,
            /// <summary>
            /// Тревога появления дыма
            /// </summary>
            SmokeDetected = 0x00000013,
            /// <summary>
            /// Низкая скорость перемещения объектов
            /// </summary>
            LowSpeed = 0x00000014,
            /// <summary>
            /// Высокая скорость перемещения объектов
            /// </summary>
            HighSpeed = 0x00000015,
            /// <summary>
            /// Неправильное направление перемещения объектов
            /// </summary>
            WrongDirection = 0x00000016,
            /// <summary>
            /// Посетитель вошел
            /// </summary>
            VisitorEntered = 0x00000017,
            /// <summary>
            /// Посетитель вышел
            /// </summary>
            VisitorExited = 0x00000018
        }
        /// <summary>
        /// Explicit values; WriterStart is 0 and is what a failed cast returns. The 0x1D to 0xFC
        /// range is not defined.
        /// </summary>
        public enum EventTag
        {
            // События архивной памяти
            WriterStart = 0x00000000,   //Регистратор начинает запись архива
            VideoStart = 0x00000001,    //Запись видеопотока
            VideoFinal = 0x00000002,    //Останов записи видеопотока
            VideoDetect = 0x00000003,    //Детекция видео
            VideoAlarm = 0x00000004,    //Тревога видео
            VideoOff = 0x00000005,      //Упала связь с видеокамерой
            VideoOn = 0x00000006,       //Связь с видеокамерой установилась
            AudioStart = 0x00000007,    //Запись аудиопотока
            AudioFinal = 0x00000008,    //Останов записи аудиопотока
            InputOn = 0x00000009,       //Замыкание входа
            InputOff = 0x0000000a,      //Размыкание входа
            OutputOn = 0x0000000b,      //Замыкание выхода
            OutputOff = 0x0000000c,     //Размыкание выхода
            ChangeTime = 0x0000000d,    //Установка часов
            SchedulerEvent = 0x0000000e,    //Срабатывание расписания
            TamperingDetection = 0x0000000f,    //Капот
            FaceDetection = 0x00000010, //Лицо
            AudioDetection = 0x00000011,    //Аудио
            PassingDetection = 0x00000012,  //Пересечение лини
            EnteringDetection = 0x00000013, //Проникновение
            ExitingDetection = 0x00000014,  //Уход
            AppearingDetection = 0x00000015,    //Объект появился / Появление приближающегося объекта
            DisappearingDetection = 0x00000016,     //Объект исчез / Появление удаляющегося объекта
            PacketLostDetection = 0x00000017,   //Пропадание пакетов
            HighDensityDetection = 0x00000018,  //Задержка
            Alarm1InputDetection = 0x00000019,  //Не причёмнен к событиям
            Alarm2InputDetection = 0x0000001a,
            Alarm3InputDetection = 0x0000001b,
            Alarm4InputDetection = 0x0000001c,

            // Аварийное завершение
            InvalidEvent = 0x000000FD,          //Невалидное событие
            // Для служебного применения в сервере архивной памяти AWS32
            AbnormalWriterFinal = 0x000000FE,   //Аварийное завершение записи архива
            WriterFinal = 0x000000FF,
        }

        /// <summary>
        /// Async is the zero member and the default on a failed cast.
        /// </summary>
        public enum MsgTypeAnswer
        {
            Async,
            Sync,
            // A reply carries the TypeAnswer of its request, so a reply to a Sync request is an Answer.
            Answer = Sync
        }

        /// <summary>
        /// Описывает действия над сообщениями
        /// </summary>
        public enum CommandType
        {
            /// <summary>
            /// Без ответной команды
            /// </summary>
            NoResponse,
            /// <summary>
            /// Требует ответной команды
            /// </summary>
            NeedResponse,
            // What the driver's command is for: a reply to the client, a server connected from or
            // disconnected to the driver, a video window.
            COMMAND,
            FromDriver,
            ToDriver,
            RunWindowMediaPlayer
        }


        /// <summary>
        /// Builds the typed command for a command name. Enum.Parse is case-sensitive and throws
        /// ArgumentException on an unknown name and ArgumentNullException on null; a known name
        /// without a case below throws NotImplementedException.
        /// </summary>
        public static object GetOutputCommand(string commandName, CommandParamsDictionary<string, object> commandParams)
        {
            // A numeric string such as "4" also parses, to the member with that value, even when
            // no member has that number.
            var command = (Commands)Enum.Parse(typeof(Commands), commandName);
            switch (command)
            {
                case Commands.RegistratorInfo:
                    return new Messages.Commands.RegistratorInfoCommand(commandParams);
                case Commands.MoutionDetect:
                    return new Messages.Commands.MoutionDetectCommand(commandParams);
                case Commands.CameraConnectionInfo:
                    return new Messages.Commands.CameraConnectionInfoCommand(commandParams);
                case Commands.ServerDateTime:
                    return new Messages.Commands.ServerDateTimeCommand(commandParams);
                case Commands.ResponseCommand:
                    return new Messages.Commands.ResponseCommand(commandParams);
                case Commands.LiveWindowCloseInfo:
                    return new Messages.Commands.LiveWindowCloseInfoCommand(commandParams);
                case Commands.ArchiveWindowCloseInfo:
                    return new Messages.Commands.ArchiveWindowCloseInfoCommand(commandParams);
                case Commands.AlarmWindowCloseInfo:
                    return new Messages.Commands.AlarmWindowCloseInfoCommand(commandParams);
                case Commands.CoordinatesLiveWindow:
                    return new Messages.Commands.CoordinatesLiveWindowCommand(commandParams);
                case Commands.SetPolyscreenSettings:
                    return new Messages.Commands.SetPolyscreenSettingsCommand(commandParams);
                case Commands.QueryRestartVideo:
                    return new Messages.Commands.QueryRestartVideoCommand(commandParams);
                case Commands.QueryRestartArchiveVideo:
                    return new Messages.Commands.QueryRestartArchiveVideoCommand(commandParams);
                case Commands.RegistratorConnectionState:
                    return new Messages.Commands.RegistratorStateCommand(commandParams);
                case Commands.GetArchiveIntervals:
                    return new Messages.Commands.GetArchiveIntervalsCommand(commandParams);
                case Commands.PlayArchiveVideo:
                    return new Messages.Commands.PlayArchiveCommand(commandParams);
                case Commands.AnalyticDetector:
                    return new Messages.Commands.AnalyticDetectorCommand(commandParams);
                default:
                    throw new NotImplementedException($"Нет обработчика для команды команды: {command}");            }
        }

        /// <summary>
        /// A plain cast, never a conversion: a boxed int read as long or double fails and gives
        /// default, and null read as a non-nullable type gives default too, hiding a missing value.
        /// </summary>
        public static T GetParamValue<T>(object value)
        {
            try
            {
                return (T)value;
            }
            catch (Exception)
            {
                // Every cast failure collapses into default(T), so zero, false or null may mean
                // "not sent".
                return default(T);
            } 
        }

        /// <summary>
        /// Returns false when the key is absent or the cast fails; paramValue is then default(T).
        /// Null commandParams also gives false, as the exception is caught.
        /// </summary>
        public static bool TryGetParamValue<T>(CommandParamsDictionary<string, object> commandParams, string paramName, out T paramValue)
        {
            paramValue = default(T);
            try
            {
                if(commandParams.TryGetValue(paramName, out var value))
                {
                    // If the cast throws, paramValue keeps the default from above.
                    paramValue = (T)value;
                    return true;
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Builds a parameter dictionary from the public properties of an object, keyed by property
        /// name, the reverse of the typed getters.
        /// </summary>
        public static CommandParamsDictionary<string, object> GetDictionaryParam(object propObject)
        {
            CommandParamsDictionary<string, object> commandParams = new CommandParamsDictionary<string, object>();

            // CommandParams is skipped so the dictionary does not nest itself. Getters run here,
            // so one that throws stops the build, and an indexer property throws for lack of index
            // arguments.
            var properties = propObject.GetType().GetProperties().Where(prop => prop.Name != nameof(OutputCommandBase.CommandParams))
                .Select(prop => new { key = prop.Name, value = prop.GetValue(propObject, null) });

            foreach (var prop in properties)
            {
                // Add throws on a duplicate key, which can occur when a derived class hides a base
                // property of the same name.
                commandParams.Add(prop.key, prop.value);
            }

            return commandParams;
        }
    }
}
