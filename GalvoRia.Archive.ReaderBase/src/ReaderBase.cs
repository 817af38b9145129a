/*
 * Converts between DateTime, millisecond offsets from BaseTime, and integer date keys. Depending
 * on version, a key is either a day count or a packed year/month/day value.
 */
using System;

namespace GalvoRia.Archive.ReaderBase
{
    public class ReaderBase
    {
        public const int MinDurationInMSec = 60 * 1000;

        public const int DayDurationInMSec = 24 * 3600 * 1000;

        private const long LongBaseTime = 132055040L;

        private static DateTime BaseTime = new DateTime(2015, 1, 1);
        public static DateTime DateKeyToDateTime(int Date)
        {
            // Keys above LongBaseTime are unpacked as (year<<16)+(month<<8)+day. Smaller keys are
            // treated as day counts added to BaseTime.
            return Date > LongBaseTime ? new DateTime(Date >> 16, (Date >> 8) & 0xFF, Date & 0xFF): BaseTime.AddDays((long)Date);
        }

        public static int DateTimeToDateKey(byte Version, DateTime dt)
        {
            // Versions below 6 pack the date. From version 6 on, the key counts whole days from
            // BaseTime, so BaseTime plus ten days gives 10.
            return Version < 6 ? (dt.Year << 16) + (dt.Month << 8) + dt.Day : (dt - BaseTime).Days;
        }

        public static long DateTimeToLong(DateTime dt)
        {
            return (long)(dt - BaseTime).TotalMilliseconds;
        }
        public static long NowToLong()
        {
            return DateTimeToLong(DateTime.Now);
        }

        public static DateTime LongToDateTime(long Date)
        {
            // long.MaxValue maps straight to DateTime.MaxValue, because adding that many
            // milliseconds to BaseTime would be out of range.
            return Date == long.MaxValue ? DateTime.MaxValue : BaseTime.AddMilliseconds(Date);
        }

        public static int LongToDateKey(long Date)
        {
            return (int)(Date / DayDurationInMSec);
        }

        public static long DateKeyToLong(int Date)
        {
            // Widened to long before multiplying, so large day counts don't overflow int
            // arithmetic.
            return (long)Date * DayDurationInMSec;
        }
    }
}
