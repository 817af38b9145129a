/*
 * Date and time as eight 16-bit fields, named and ordered like the Win32 SYSTEMTIME structure.
 */
using System;

namespace GalvoRia.Realtime.BaseTypes.Structs
{
    [Serializable]
    public struct SYSTEMTIME
    {
        public ushort wYear;
        public ushort wMonth;
        public ushort wDayOfWeek;
        public ushort wDay;
        public ushort wHour;
        public ushort wMinute;
        public ushort wSecond;
        public ushort wMilliseconds;
    }
}
