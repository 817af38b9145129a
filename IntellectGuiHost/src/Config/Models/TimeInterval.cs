/*
 * Duration held as a count of seconds or minutes, used for camera archive record time. It formats
 * itself with a unit, converts to and from seconds, and orders by total seconds.
 */
using System;

namespace IntellectGuiHost.Config.Models
{
    public class TimeInterval : IComparable
    {
        public TimeInterval(TimeIntervalType type, int interval)
        {
            Type = type;
            Value = interval;
        }

        public TimeIntervalType Type { get; set; }

        public int Value { get; set; }

        public string Info => Value + " " + GetDimension();

        public string GetDimension()
        {
            switch (Type)
            {
                case TimeIntervalType.Sec:
                    return "сек";
                case TimeIntervalType.Min:
                    return "мин";
            }

            return string.Empty;
        }

        /// <summary>
        /// A type other than seconds or minutes converts to 0, just as GetDimension returns an
        /// empty unit for it.
        /// </summary>
        public int ToSecond()
        {
            switch (Type)
            {
                case TimeIntervalType.Sec: return Value;
                case TimeIntervalType.Min: return Value * 60;
            }

            return 0;
        }

        /// <summary>
        /// Picks minutes whenever there is at least one whole minute and drops the remainder: 150
        /// gives 2 minutes, while 45 gives 45 seconds.
        /// </summary>
        public static TimeInterval FromSecond(int sec)
        {
            if (sec < 0)
            {
                throw new Exception("Некорректное значение параметра при создани класса TimeInterval");
            }

            if (sec / 60 > 0)
                return new TimeInterval(TimeIntervalType.Min, sec / 60);
            return new TimeInterval(TimeIntervalType.Sec, sec);
        }

        /// <summary>
        /// Returns 1 for null and for objects of other types, so those sort before this interval.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null || !(obj is TimeInterval))
                return 1;

            var x = obj as TimeInterval;
            if (ToSecond() > x.ToSecond())
                return 1;
            if (ToSecond() == x.ToSecond())
                return 0;
            return -1;
        }
    }
}
