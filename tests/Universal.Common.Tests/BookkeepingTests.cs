/*
 * Tests the shared bookkeeping types. EntityMap stores cameras by key. Camera states map to the
 * sender's event tags. ArchiveTimeIntervals answers point and next-interval queries over spans
 * received from a driver, including spans that pass through both XML helpers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;
using Universal.Common.Base;
using Universal.Common.ChannelScreens;
using Universal.Common.Messages.Commands;
using Xunit;
using SenderCommands = IntellectMessages.Messages.Commands;

namespace Universal.Common.Tests
{
    public class BookkeepingTests
    {
        [Fact]
        public void CamerasAreKeptByKeyAndEnumeratedFromACopy()
        {
            var cameras = new EntityMap<string, string>();
            cameras.AddEntity("127.0.0.1_1", "a");
            cameras.AddEntity("127.0.0.1_1", "b");
            cameras.AddEntity("127.0.0.1_2", "c");

            // Keys are removed while GetKeys is being walked, so that enumeration must not be
            // disturbed by removals from the map. Both keys are found, and the map ends empty.
            foreach (var key in cameras.GetKeys())
                Assert.True(cameras.Remove(key));

            Assert.Equal(0, cameras.Count);
            Assert.True(cameras.Remove("127.0.0.1_1"));
            Assert.Null(cameras.GetEntity("127.0.0.1_1"));
            Assert.False(cameras.TryGetEntity("127.0.0.1_2", out _));
        }

        [Fact]
        public void CameraStatesBecomeTheSendersEventTags()
        {
            Assert.Equal(DriverEventTag.VideoOn, Utils.ParseToDriverEventTag(CameraStateEvent.Online));
            Assert.Equal(DriverEventTag.VideoOff, Utils.ParseToDriverEventTag(CameraStateEvent.Disconnected));
            Assert.Equal(DriverEventTag.VideoAlarm, Utils.ParseToDriverEventTag(CameraStateEvent.MotionDetection_Started));
            // MotionDetection_Started and Detected are the same enum value, so both map to
            // VideoAlarm.
            Assert.Equal(CameraStateEvent.Detected, CameraStateEvent.MotionDetection_Started);
            // DriverEventTag.VideoOn must keep the same number as the sender's EventTag.VideoOn.
            Assert.Equal((int)IntellectMessages.CommandsHelper.EventTag.VideoOn, (int)DriverEventTag.VideoOn);
            // A value outside the defined states raises InvalidEnumArgumentException instead of
            // mapping to some tag.
            Assert.Throws<InvalidEnumArgumentException>(() => Utils.ParseToDriverEventTag((CameraStateEvent)7));
        }

        [Fact]
        public void ArchiveSpansSentByDriverArePlayedAlong()
        {
            var day = new DateTime(2026, 3, 1);
            var sent = new List<SenderCommands.ArchiveInterval>
            {
                new SenderCommands.ArchiveInterval { StartTime = day.AddHours(10), EndTime = day.AddHours(11) },
                new SenderCommands.ArchiveInterval { StartTime = day.AddHours(8), EndTime = day.AddHours(9) }
            };
            var spans = new ArchiveTimeIntervals();
            // The sender's list is written with the sender's XmlHelper and read with the common
            // XmlHelper, so the two ArchiveInterval types must share one XML shape. The list is
            // sent with the later span first.
            spans.SetIntervals(XmlHelper.DeserializeObject<List<ArchiveInterval>>(IntellectMessages.Messages.XmlHelper.SerializeObject(sent)));
            // A second SetIntervals call does not drop the span starting at hour 10, which
            // NextInterval still finds below.
            spans.SetIntervals(new List<ArchiveInterval> { new ArchiveInterval { StartTime = day.AddHours(8), EndTime = day.AddHours(9) } });

            // An end time counts as inside its span, so hour 9 is contained. Hour 9.5 falls in the
            // gap between the spans.
            Assert.True(spans.Contains(day.AddHours(9)));
            Assert.False(spans.Contains(day.AddHours(9.5)));
            // NextInterval returns the first span that starts after the given time: hour 10 from
            // 9.5, and hour 8 from midnight. From hour 10 itself it returns null, so a span
            // starting exactly at the time does not count.
            Assert.Equal(day.AddHours(10), spans.NextInterval(day.AddHours(9.5)).StartTime);
            Assert.Equal(day.AddHours(8), spans.NextInterval(day).StartTime);
            Assert.Null(spans.NextInterval(day.AddHours(10)));
            // HaveIntervalsForDay checks the calendar day. Any hour of that day matches, the next
            // day does not, and nothing matches after ClearIntervals.
            Assert.True(spans.HaveIntervalsForDay(day.AddHours(23)));
            Assert.False(spans.HaveIntervalsForDay(day.AddDays(1)));
            spans.ClearIntervals();
            Assert.False(spans.HaveIntervalsForDay(day));
        }
    }
}
