/*
 * Feeds the archive summary joiners small arrays and checks the joined result. A null or empty
 * first part must give back the second array itself, not a copy.
 */
using System;
using GalvoRia.Archive.BaseTypes.Structs;
using GalvoRia.Archive.ReaderClient;
using GalvoRia.Archive.ReaderClient.Structs;
using Xunit;

namespace GalvoRia.Tests
{
    public class SummaryTests
    {
        /// <summary>
        /// Pairs the values as (state, time): Records(1, 1000, 2, 5000) gives state 1 at 1000 and
        /// state 2 at 5000. An odd last value is dropped by the integer division.
        /// </summary>
        private static TimelineRecord[] Records(params int[] stateTime)
        {
            var result = new TimelineRecord[stateTime.Length / 2];
            for (int i = 0; i < result.Length; i++)
                result[i] = new TimelineRecord { State = (byte)stateTime[2 * i], Time = stateTime[2 * i + 1] };
            return result;
        }

        [Fact]
        public void OverlappingSpansMergeAndNearGapsClose()
        {
            var span = new SummarySpan();

            // 1000–5000 overlaps 4000–9000 and merges to 1000–9000, and the 11000 gap before 20000
            // stays open. In the next case the 500 gap between 2000 and 2500 closes.
            Assert.Equal(Records(1, 1000, 2, 9000, 1, 20000, 2, 21000),
                span.JoinSpanFile(Records(1, 1000, 2, 5000), Records(1, 4000, 2, 9000, 1, 20000, 2, 21000)));
            Assert.Equal(Records(1, 1000, 2, 3000), span.JoinSpanFile(Records(1, 1000, 2, 2000), Records(1, 2500, 2, 3000)));
            var only = Records(1, 5, 2, 6);
            Assert.Same(only, span.JoinSpanFile(null, only));
        }

        [Fact]
        public void EventsWithinASecondBecomeOneAndDetectorEventsYield()
        {
            var log = new SummaryEventLog();

            // State 3 at 1000 and state 9 at 1500 are under a second apart and come out as 9 at
            // 1500. State 4 at 1000 and state 9 at 1999 come out as 4 at 1000.
            Assert.Equal(Records(9, 1500, 4, 5000, 9, 8000), log.JoinEventLog(Records(3, 1000, 4, 5000), Records(9, 1500, 9, 8000)));
            Assert.Equal(Records(4, 1000), log.JoinEventLog(Records(4, 1000), Records(9, 1999)));
        }

        [Fact]
        public void DaySpansJoinWhenNextDayFollows()
        {
            var d = new DateTime(2021, 5, 1);
            var part1 = new[] { new FillInterval { Start = d, Final = d.AddDays(1) } };
            var part2 = new[] { new FillInterval { Start = d.AddDays(2), Final = d.AddDays(3) }, new FillInterval { Start = d.AddDays(9), Final = d.AddDays(9) } };

            var joined = new SummaryDaySpan().JoinDaySpan(part1, part2);

            // The span ending on day d+1 joins the one starting on day d+2, giving d to d+3. The
            // d+9 span stays apart.
            Assert.Equal(new[] { new FillInterval { Start = d, Final = d.AddDays(3) }, new FillInterval { Start = d.AddDays(9), Final = d.AddDays(9) } }, joined);
            Assert.Same(part2, new SummaryDaySpan().JoinDaySpan(new FillInterval[0], part2));
        }
    }
}
