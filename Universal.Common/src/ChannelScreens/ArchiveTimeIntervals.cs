using System;
using System.Collections.Generic;
using System.Linq;
using Universal.BaseTypes.Common;

namespace Universal.Common.ChannelScreens
{
    /// <summary>
    /// The recorded spans of an archive channel that the driver has reported so far, day by day;
    /// the archive agent plays along them and asks for a day it has none of.
    /// </summary>
    public class ArchiveTimeIntervals
    {
        private readonly List<ArchiveInterval> _intervals = new List<ArchiveInterval>();

        /// <summary>
        /// Adds the reported spans to those already known, in order of their start.
        /// </summary>
        public void SetIntervals(List<ArchiveInterval> intervals)
        {
            lock (_intervals)
            {
                foreach (var interval in intervals.Where(i => !_intervals.Any(k => k.StartTime == i.StartTime && k.EndTime == i.EndTime)))
                    _intervals.Add(interval);
                _intervals.Sort((a, b) => a.StartTime.CompareTo(b.StartTime));
            }
        }

        public void ClearIntervals()
        {
            lock (_intervals)
                _intervals.Clear();
        }

        /// <summary>
        /// True when time falls within a recorded span, its ends included.
        /// </summary>
        public bool Contains(DateTime time)
        {
            lock (_intervals)
                return _intervals.Any(i => i.StartTime <= time && time <= i.EndTime);
        }

        /// <summary>
        /// True when some known span lies on the day of time.
        /// </summary>
        public bool HaveIntervalsForDay(DateTime time)
        {
            lock (_intervals)
                return _intervals.Any(i => i.StartTime < time.Date.AddDays(1) && i.EndTime >= time.Date);
        }

        /// <summary>
        /// The first span that starts after time, or null when none is known.
        /// </summary>
        public ArchiveInterval NextInterval(DateTime time)
        {
            lock (_intervals)
                return _intervals.FirstOrDefault(i => i.StartTime > time);
        }
    }
}
