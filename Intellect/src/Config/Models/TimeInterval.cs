/*
 * Holds a duration as a count of either seconds or minutes, and orders durations by their total in
 * seconds through IComparable. It can also build the shortest whole-minute form from a second
 * count. Info joins the count with the unit label from GetDimension.
 */
using System;
using System.Linq;

namespace Intellect.Config.Models
{
    public class TimeInterval : IComparable
    {
        public TimeInterval(TimeIntervalType type, int interval)
        {
            this.Type = type;
            this.Value = interval;
        }
        public TimeIntervalType Type { get; set; }   

        public int Value { get; set; }

        public string Info => this.Value + " " + this.GetDimension();
        public string GetDimension()
        {
            switch (Type)
            {
                case TimeIntervalType.Sec:
                    return "сек";
                case TimeIntervalType.Min:
                    return "мин";
                default:
                    return string.Empty;    
            }
        }

        /// <summary>
        /// Minutes are multiplied by 60, so 3 Min gives 180; a type other than Sec or Min counts as
        /// 0 seconds.
        /// </summary>
        public int ToSecond()
        {
            switch (this.Type)
            {
                case TimeIntervalType.Sec:
                    return this.Value;
                case TimeIntervalType.Min:
                    return this.Value * 60;
                default:
                     return 0;
            }
        }

        /// <summary>
        /// Any value of 60 or more becomes whole minutes and the remainder is dropped: 90 gives 1
        /// Min, while 59 stays 59 Sec. Negative input throws.
        /// </summary>
        public static TimeInterval FromSecond(int sec)
        {
            if (sec < 0)
                throw new Exception("Некорректное значение параметра при создани класса TimeInterval");
            if (sec / 60 > 0)
                return new TimeInterval(TimeIntervalType.Min, sec / 60);
            else
                return new TimeInterval(TimeIntervalType.Sec, sec);
        }

        /// <summary>
        /// Ordering compares the totals in seconds, so 2 Min equals 120 Sec; null or an object that
        /// is not a TimeInterval sorts below this one.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null || !(obj is TimeInterval))
                return 1;
            TimeInterval obj1 = obj as TimeInterval;            
            if (this.ToSecond() > obj1.ToSecond())
                return 1;
            else if (this.ToSecond() == obj1.ToSecond())
                return 0;
            else
                return -1;                
        }
    }
}
