/*
 * Integer device type codes kept as constants rather than an enum, plus an extension test for
 * pass-point types. Several names share a value (0 for System, User and Driver; 6, 11 and 13 each
 * for a pair), so a code alone cannot tell those names apart, and one switch may use only one case
 * label per value.
 */
namespace IntellectModels
{
    /// <summary>
    /// Must stay static and non-nested for IsPassPoint to work as an extension method.
    /// </summary>
    public static class DevTypeCode
    {
        /// <summary>
        /// Net and ControlArea take negative codes, below every other code here.
        /// </summary>
        public const int Net = -1;
        public const int ControlArea = -2;
        public const int System = 0;
        public const int User = 0;
        public const int Driver = 0;
        public const int Camera = 1;
        public const int MotionCamera = 2;
        public const int Door = 3;
        public const int Gate = 4;
        public const int ControlUnit = 5;
        public const int AlarmInput = 6;
        public const int AlarmZone = 6;
        public const int DetMet = 7;
        public const int FireLoop = 8;
        public const int Key = 9;
        public const int Out = 10;
        public const int Plan = 11;
        public const int Map = 11;
        public const int Zone = 12;
        public const int Part = 13;
        public const int Perimeter = 13;
        public const int AdrSmoke = 14;
        public const int AdrHeat = 15;
        public const int AdrFireKey = 16;
        public const int AdrSubZone = 17;
        public const int FireGroup = 18;
        public const int Reader = 19;
        public const int Keyboard = 20;
        public const int AllTimeAlarmZone = 21;
        public const int Turnstation = 22;
        public const int MonitorModule = 23;
        public const int ControlModule = 24;
        public const int Gateway = 25;
        public const int Server = 26;
        public const int PartsGroup = 27;
        public const int ElsysMBNet = 28;
        public const int Oper = 29;
        public const int PanelUser = 30;
        public const int LocalPart = 31;
        public const int AddressDevice = 32;
        public const int RROP = 33;
        public const int GlobalPart = 34;
        public const int BRoute = 35;
        public const int BCheckpoint = 36;
        public const int Virtual1 = 37;
        public const int Virtual2 = 38;
        public const int Virtual3 = 39;
        public const int ElsysMBESubNet = 40;
        public const int ElsysMBEDevice = 41;
        public const int ComPort = 42;
        public const int Group = 43;
        public const int CUEsa = 44;
        public const int CUMesa = 45;
        public const int Script = 46;
        public const int OPSGroup = 47;
        public const int Lamp = 48;

        /// <summary>
        /// Extension on int, called as code.IsPassPoint(). Returns true only for Door (3), Gate (4)
        /// and Turnstation (22); for example 5, ControlUnit, falls to default and returns false.
        /// </summary>
        public static bool IsPassPoint(this int devTypeCode)
            {
            switch (devTypeCode)
                {
                case Door:
                case Turnstation:
                case Gate:
                    return true;
                default:
                    return false;
                }
            }
    }
}
