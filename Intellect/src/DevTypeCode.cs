namespace Intellect {
    /// <summary>
    /// Type codes for devices of the security platform. Several values are shared (User, System and
    /// Driver are 0; AlarmZone and AlarmInput are 6; Map and Plan are 11; Perimeter and Part are
    /// 13), so a switch over these constants cannot list two names with the same value.
    /// </summary>
    public static class DevTypeCode {

        /// <summary> Сеть объектов </summary>
        public const int Net = -1;
        /// <summary> Контролируемая зона охранная </summary>
        public const int ControlArea = -2;
        /// <summary> Пользователь </summary>
        public const int User = 0;
        /// <summary> Система </summary>
        public const int System = 0;
        /// <summary> Драйвер </summary>
        public const int Driver = 0;
        /// <summary> Видеокамера </summary>
        public const int Camera = 1;
        /// <summary> Видеокамера с детектом движения </summary>
        public const int MotionCamera = 2;
        /// <summary> Дверь </summary>
        public const int Door = 3;
        /// <summary> Шлюз </summary>
        public const int Gate = 4;
        /// <summary> Ограждение </summary>
        public const int Perimeter = 13;
        /// <summary> Карта координат </summary>
        public const int Map = 11;
        /// <summary> Контролируемая зона </summary>
        public const int AlarmZone = 6;
        /// <summary> Контроллер охранный </summary>
        public const int ControlUnit = 5;
        /// <summary> Контроллер ЕСЭ-А </summary>
        public const int CUEsa = 44;
        /// <summary> Контроллер Месса </summary>
        public const int CUMesa = 45;
        /// <summary> Контроллер охранный подкл к MBE (старое УОО) </summary>
        public const int ElsysMBNet = 28;
        /// <summary> Тревожный входной шлейф </summary>
        public const int AlarmInput = 6;
        /// <summary> Датчик пожарный </summary>
        public const int DetMet = 7;
        /// <summary> Шлейф пожарный </summary>
        public const int FireLoop = 8;
        /// <summary> Входной ПШ </summary>
        public const int Key = 9;
        /// <summary> Выход </summary>
        public const int Out = 10;
        /// <summary> План этажа </summary>
        public const int Plan = 11;
        /// <summary> Зона охранная </summary>
        public const int Zone = 12;
        /// <summary> Раздел охранный </summary>
        public const int Part = 13;
        /// <summary> Адресное дымовое реле </summary>
        public const int AdrSmoke = 14;
        /// <summary> Адресное тепловое реле </summary>
        public const int AdrHeat = 15;
        /// <summary> Адресная кнопка ПК </summary>
        public const int AdrFireKey = 16;
        /// <summary> АПЗ подчиненное </summary>
        public const int AdrSubZone = 17;
        /// <summary> Пожарная группа </summary>
        public const int FireGroup = 18;
        /// <summary> Обобщенный считыватель </summary>
        public const int Reader = 19;
        /// <summary> НРС-1 </summary>
        public const int Keyboard = 20;
        /// <summary> Круглосуточная зона охранная </summary>
        public const int AllTimeAlarmZone = 21;
        /// <summary> Турникет + исп входов КД </summary>
        public const int Turnstation = 22;
        /// <summary> Модуль контроля </summary>
        public const int MonitorModule = 23;
        /// <summary> Модуль управления </summary>
        public const int ControlModule = 24;
        /// <summary> Шлюз связи Бастион-3 </summary>
        public const int Gateway = 25;
        /// <summary> Сервер </summary>
        public const int Server = 26;
        /// <summary> Набор разделов </summary>
        public const int PartsGroup = 27;
        /// <summary> Подсеть ELSYS MBE </summary>
        public const int ElsysMBESubNet = 40;
        /// <summary> Оператор </summary>
        public const int Oper = 29;
        /// <summary> Пользователь ИСО </summary>
        public const int PanelUser = 30;
        /// <summary> Локальный раздел для группы разделов </summary>
        public const int LocalPart = 31;
        /// <summary> Адресное устройство </summary>
        public const int AddressDevice = 32;
        /// <summary> РРОП </summary>
        public const int RROP = 33;
        /// <summary> Неявный раздел для расчета диаграмм Приз </summary>
        public const int GlobalPart = 34;
        /// <summary> Маршрут бюро пропусков </summary>
        public const int BRoute = 35;
        /// <summary> Селектор пунктов бюро пропусков </summary>
        public const int BCheckpoint = 36;
        /// <summary> Виртуальный канал 1 </summary>
        public const int Virtual1 = 37;
        /// <summary> Виртуальный канал 2 </summary>
        public const int Virtual2 = 38;
        /// <summary> Виртуальный канал 3 </summary>
        public const int Virtual3 = 39;
        /// <summary> Канал контроллера Elsys МВЕ </summary>
        public const int ElsysMBEDevice = 41;
        /// <summary> Комм. порт драйвера </summary>
        public const int ComPort = 42;
        /// <summary> Группа устройств </summary>
        public const int Group = 43;
        /// <summary> Скрипт </summary>
        public const int Script = 46;
        /// <summary> Производственная группа разделов</summary>
        public const int OPSGroup = 47;
        /// <summary>
        /// Lamp has no summary; its meaning is not stated here.
        /// </summary>
        public const int Lamp = 48;

        /// <summary>
        /// Возвращает true для пунктов прохода: дверь, шлюз, турникет
        /// </summary>
        public static bool IsPassPoint(this int devTypeCode) {
            // Only the Door, Turnstation and Gate codes count as pass points. Any other code,
            // including negative and zero codes, returns false.
            switch (devTypeCode) {
                // Door is 3, Turnstation is 22 and Gate is 4. None of them shares a value with
                // another constant, so the three case labels can stand together.
                case Door:
                case Turnstation:
                case Gate:
                return true;
            }

            return false;
        }
    }
}
