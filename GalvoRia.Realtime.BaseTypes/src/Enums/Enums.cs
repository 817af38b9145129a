using System;
using GalvoRia.Rtp;


namespace GalvoRia.Realtime.BaseTypes.Enums
{
    public enum ChannelType
    {
        AnalogCamera = 0,
        NetworkCamera = 1
    }

    /// <summary>
    /// Codes are stored as byte-sized values (0-255); the end-of-writer codes sit at the top of
    /// that range.
    /// </summary>
    public enum EventTag
    {
        //начало записи
        WriterStart = 0,
        //начало горизонтальной синхронизации видеопотока
        VideoStart = 1,
        //конец горизонтальной синхронизации видеопотока
        VideoFinal = 2,
        //обнаружен сигнал на видеовходе
        VideoDetect = 3,
        //пропал сигнал на видеовходе
        VideoAlarm = 4,
        VideoOff = 5,
        VideoOn = 6,
        //начало горизонтальной синхронизации аудиопотока
        AudioStart = 7,
        //конец горизонтальной синхронизации аудиопотока
        AudioFinal = 8,
        //замкнут (разомкнут) дискретный вход
        InputOn = 9,
        InputOff = 10,
        OutputOn = 11,
        OutputOff = 12,
        //изменение времени
        ChangeTime = 13,
        ///редактирование расписания пользователем
        SchedulerEvent = 14,

        //обнаружение саботажа
        TamperingDetection = 15,
        /// обнаружение лица
        FaceDetection = 16,
        //аудио обнаружение детектором
        AudioDetection = 17,
        //бизнес-событие детектором: проследование/проход/проникновение
        PassingDetection = 18,
        //бизнес-событие детектором: вход
        EnteringDetection = 19,
        //бизнес-событие детектором: выход
        ExitingDetection = 20,
        //бизнес-событие детектором: обнаружение предмета
        AppearingDetection = 21,
        //бизнес-событие детектором: исчезновение предмета
        DisappearingDetection = 22,
        //обнаружение потери пакета
        PacketLostDetection = 23,
        //обнаружение высокой плотности
        HighDensityDetection = 24,


        //alarm input
        //обнаружение тревожного события Alarm-input номер 1
        Alarm1InputDetection = 25,
        //обнаружение тревожного события Alarm-input номер 2
        Alarm2InputDetection = 26,
        //обнаружение тревожного события Alarm-input номер 3
        Alarm3InputDetection = 27,
        //обнаружение тревожного события Alarm-input номер 4
        Alarm4InputDetection = 28,
        //внешнее событие (SetExternalEventRecord): несёт свои имя и описание
        External = 29,



        //кончился диск
        InvalidEvent = 253,
        AbnormalWriterFinal = 254,
        WriterFinal = 255,
    }

    /// <summary>
    /// UNKNOWN (255) marks an empty ServerConfig on the wire and stops serialization of the rest of
    /// the record.
    /// </summary>
    public enum InputFormat
    {
        HIK = 0,
        DAHUA = 1,
        GALVORIA = 2,
        UNKNOWN = 255
    };

    /// <summary>
    /// Values are positional, 0 to 49; PictureFormat.OldPictureFormat scans exactly that range, so
    /// new members must be added with that bound updated.
    /// </summary>
    public enum OldPictureFormat
    {
        ENC_CIF_FORMAT = 0,
        ENC_QCIF_FORMAT,
        ENC_2CIF_FORMAT,
        ENC_4CIF_FORMAT,
        ENC_QQCIF_FORMAT,
        ENC_CIFQCIF_FORMAT,
        ENC_CIFQQCIF_FORMAT,
        ENC_DCIF_FORMAT,
        ENC_VGA_FORMAT,
        ENC_160X90_FORMAT,
        ENC_160X120_FORMAT,
        ENC_176X144_FORMAT,
        ENC_240X180_FORMAT,
        ENC_320X180_FORMAT,
        ENC_320X240_FORMAT,
        ENC_352X288_FORMAT,
        ENC_480X270_FORMAT,
        ENC_480X360_FORMAT,
        ENC_640X360_FORMAT,
        ENC_640X480_FORMAT,
        ENC_704X480_FORMAT,
        ENC_704X576_FORMAT,
        ENC_800X450_FORMAT,
        ENC_800X600_FORMAT,
        ENC_1024X768_FORMAT,
        ENC_1280X720_FORMAT,
        ENC_1280X960_FORMAT,
        ENC_1280X1024_FORMAT,
        ENC_1600X1200_FORMAT,
        ENC_1920X1080_FORMAT,
        ENC_2048X1152_FORMAT,
        ENC_2048X1536_FORMAT,
        ENC_352X240_FORMAT,
        ENC_720x576_FORMAT,
        ENC_2592x1944_FORMAT,
        ENC_1280X800_FORMAT,
        ENC_1024X640_FORMAT,
        ENC_800X500_FORMAT,
        ENC_640X400_FORMAT,
        ENC_480X300_FORMAT,
        ENC_320X200_FORMAT,
        ENC_160X100_FORMAT,
        ENC_320X176_FORMAT,
        ENC_2560X2048_FORMAT,
        ENC_2560X1920_FORMAT,
        ENC_3072X2048_FORMAT,
        ENC_1400X1050_FORMAT,
        ENC_854X480_FORMAT,
        ENC_720X480_FORMAT,
        ENC_480X272_FORMAT
    }

    /// <summary>
    /// Request codes run from 0 up to Last; notification codes start at 200.
    /// </summary>
    public enum Tag
    {
        //получить конфигурационную таблицу
        Config = 0,
        RealTimeState = 1,
        MotionDetect,
        GetPictureFormats,
        GetChannelParam,
        SetChannelParam,
        GetRecordState,
        GetAllAdministrators,
        CheckUser,
        GetUser,
        UpdateUser,
        CreateNewUser,
        GetAllUsers,
        GetAllServers,
        GetCountZone,
        GetMotionZone,
        DelAllMotionZone,
        SetMotionZone,
        SaveAllSettingsCam,
        SaveAllSettingsAllCam,
        LoadAllSettingsCam,
        PublicKey,
        Connect,
        Close,
        IsInstaller,
        GetAllUsersString,
        GetServerName,
        GetCameraName,
        //Запросить геометрию полигонов.
        GetPolyscreenShapes,
        //Отправить геометрию полигонов.
        SetPolyscreenShapes,
        GetRetranlatorInfo,
        GetOnlineState,
        GetDetectorState,
        GetWriterParameters,
        SetWriterParameters,
        GetFACount,       // получить количество обнаруженных лиц
        CheckWriter,      // запускали  ли детекторы сервера?
        SetWorkState,
        SetExternalEventRecord,   // записать событие (для примера запись времени изменения пользователя)
        GetAllInstallers,    // получить профили пользовательских настроек

        /// <summary>
        /// Marks the highest request code.
        /// </summary>
        Last = GetAllInstallers,
        // принудительная запись
        Beep = 200,
        // состояние видеоархива; состояние старта/останова записи определяемое разницей между ArchiveState<->ArchiveStateOn/Off
        ArchiveState = 200,
        // начать запись
        ArchiveStateOn,
        // закончить запись
        ArchiveStateOff,
        // установить дату и время
        SetDateTime,
        // передать дату и время
        SendDateTime,
        // имя камеры (канала видеоввода)
        NewCameraName,
        // появился сигнал на видеовходе
        VideoSignalOn,
        // пропал сигнал на видеовходе
        VideoSignalOff,
        // обнаружение тревоги на входе
        AlarmDetect,
        // срабатывание детектора движения
        AlarmMotionDetect,

        // Получить состояние AnuReceiver.
        NewState,
        // конфигурация ретранслятора изменилась
        RetranslatorConfigurationChanged = 248,
        // связь с сервером центра управления установлена
        ServerConnected = 249,
        // отсутствует связь с сервером центра управления
        ServerNotConnected,
        // сервер центра управления неисправен
        ServerUnavailable,
        // доступ к системе видеоархива запрещен
        AccessDenied,
        // доступ к системе видеоархива запрещен (ошибочный пароль)
        AccessDeniedInvalidPassword,
        // доступ к системе видеоархива запрещен (недостаточные полномочия)
        AccessDeniedNoRights,
        Error
    };


    /// <summary>
    /// Power-of-two flags, so several groups can be combined in one mask.
    /// </summary>
    public enum TuningGroup
    {
        Common = 1,
        IO = 2,
        Users = 4,
        ChannelCommon = 8,
        ChannelSchedule = 16,
        SystemCommon = 32
    }

    /// <summary>
    /// Declared as long because the flags go past bit 31; MotionZones is bit 31 and PTZProtocol is
    /// bit 43.
    /// </summary>
    public enum TuningKindChannelCommon : long
    {
        AddItem = 1L,                //Добавить камеру
        DeleteItem = 2L,             //Удалить камеру
        CameraName = 4L,             //Имя камеры
        ViewName = 8L,               //Имя камеры для просмотра
        ViewTime = 16L,              //Наличие текста времени

        FreeArchiveAccess = 32L,    //Подключение к камере без блокировки записи
        FreeLiveAccess = 64L,       //Отсутствие блокировки просмотра
        Bitrate = 128L,             //Основной поток: битрейт, kb/sec
        BitrateControlMode = 256L,  //Основной поток: режим кодирования 
        Brightness = 512L,          //Яркость картинки
        Contrast = 1024L,           //Контраст картинки
        DeInterlacing = 2048L,      //Дерастресирование видеопотока
        FrameRate = 4096L,          //Основной поток: частота кадров
        Hue = 8192L,                //Оттенок картинки
        IQuant = 16384L,            //Основной поток: уровень потерь в межкадровом звене кодека 
        KeyFrameInterval = 32768L,  //Основной поток: межключевой интервал кодека

        OriginalOSD = 65536L,       //Использование оригинального OSD
        PictureFormat = 131072L,    //Основной поток: формат картинки
        Saturation = 262144L,       //Насыщенность картинки
        SubBitrate = 524288L,       //Дополнительный поток: битрейт, kb/sec
        SubBitrateControlMode = 1048576L, //Дополнительный поток: режим кодирования 
        SubFrameRate = 2097152L,    //Дополнительный поток: частота кадров
        SubIQuant = 4194304L,       //Дополнительный поток: уровень потерь в межкадровом звене кодека 
        SubKeyFrameInterval = 8388608L,     //Дополнительный поток: межключевой интервал кодека
        SubPictureFormat = 16777216L,       //Дополнительный поток: формат картинки
        MainStreamInterval = 33554432L,    //Интервал сохранения основного потока

        PreEventInterval = 67108864L,      //Предсобытийный записи
        PostEventInterval = 134217728L,     //Постсобытийный записи
        WriteState = 268435456L,         //Main control. Включен/выключен must be ЗДЕСЬ
        WriteWorkMode = 536870912L,            //    Всегда/по расписанию/по событию
        WriteStream = 1073741824L,             //    Что записывать
        MotionZones = 2147483648L,          //Область детектирования (двмжения)

        IPCameraType = 4294967296L,         //Тип камеры
        IPAddress = 8589934592L,             //IP-адрес
        Login = 17179869184L,               //Имя пользователя для доступа к камере
        Password = 34359738368L,            //Пароль для доступа к камере
        HttpPort = 68719476736L,            //Порт HTTP
        RtspPort = 137438953472L,           //Порт RTSP для камер Else
        DevicePort = 274877906944L,         //Порт К2 для камер DVS или Else

        SupportSubChannel = 549755813888L, //Поддержка подканала

        SupportAudio = 1099511627776L,            //Поддержка звука
        PTZAddress = 2199023255552L,       //Настройки PTZ-контроля
        PTZPortName = 4398046511104L,               //    Порт
        PTZProtocol = 8796093022208L              //    Протокол
    }

    /// <summary>
    /// Single-bit flags so several changes can be reported in one mask.
    /// </summary>
    public enum TuningKindCommon
    {
        CriticalCPU = 1,            //Предел загрузки процессора
        CriticalTemperature = 2,    //Предел температуры
        CriticalMemory = 4,         //Предел доступной памяти
        CriticalSpeed = 8,          //Предел пропускной способности дисков

        ServerName = 16,            //Имя сервера

        ArchiveAllocation = 32,     //Размещение видеоархива
        TempPath = 64,              //Путь к файлам временного сгатия

        ControlPointInterval = 128, //Интервал контрольных точек
        AutoLog = 256,              //Режим лога работы
        AutoLogPath = 512,          //Путь к логу работы
        AutoLogLevel = 1024,        //Уровень лога работы

        SystemDateTime = 2048,      //Системные дата и время
        NetWorkedMode = 4096,       //Режим доступа по сети
        EncryptIPConfig = 8192,     //Доступ по сети с шифрованием
        IPReconnectInterval = 16384 //Интервал переподключения к камерам
    }

    public enum TuningKindSchedule
    {
        CreateTask = 1,         //Создать задачу
        DeleteTask = 2,         //Удалить задачу
        SwitchTaskState = 4,    //Перевести задачу в заданное состояние (вкл/выкл)
        SetSchedule = 8,        //Установить расписание
        AddAction = 16,         //Add event to overal schedule
    }

    public enum TuningKindSystemCommon
    {
        UpgradeFirmware = 1,//Обновить прошивку          
        ImportConfigs = 2,//Обновить конфигурационную базу
        RestartServer = 4,//Перезапуск сервера
        RebootServer = 8,//Перезагрузка системы
        NetworkSettings = 16,//Управление  параметрами сетевого интерфейса(ручное - автоматическое, *получение IP адреса*)
        SetTimeServer = 32,//Управление *выбором* сервера синхронизации времени компьютера 
        IncludeDisk = 64,//Добавление жесткого диска
        ExcludeDisk = 128,//Исключение жесткого диска
        IPaddress = 256,//задать сетевой адрес
        SubnetMask = 512,//задать маску подсети
        DefaultGateWay = 1024,//задать шлюз по умолчанию (*исключить следующие параметы при динамической конфигурации сетевого интерфейса *)
        DNS = 2048                  //задать DNS сервер
    }

    public enum TuningKindUsers
    {
        AddItem = 1,			//Добавить пользователя
        DeleteItem = 2,			//Удалить пользователя
        Name = 4,						//Имя пользователя
        Password = 8,				//Пропуск пользователя
        DeleteMark = 16,			//Пометка на удаление пользователя

        AccessServers = 32,		//Доступные видеоархивы
        RecordControlAvailable = 64,//Наличие прав на управление записью
        PTZControlAvailable = 128	//Наличие прав на управление PTZ-камерами
    }




    /// <summary>
    /// Requests of a kept realtime connection, on the numbers of their Tag counterparts:
    /// IDENTIFY logs in like Tag.Connect, QUIT ends like Tag.Close, and LOOK_FOR_CAMERA names the
    /// watched cameras, which the server answers with Tag.MotionDetect.
    /// </summary>
    public enum Asks
    {
        IDENTIFY = Tag.Connect,
        QUIT = Tag.Close,
        LOOK_FOR_CAMERA = Tag.MotionDetect
    }

    [Serializable]
    public enum ZoneType
    {
        Unknown,
        //Тревожная
        Alarm,
        //Детектируемая
        Detect
    }
}
