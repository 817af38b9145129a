using System;
using System.Collections.Generic;
using System.Linq;
using GalvoRia.Archive.BaseTypes;
using GalvoRia.Archive.BaseTypes.Enums;
using GalvoRia.Archive.BaseTypes.Structs;
using GalvoRia.Archive.ReaderBase;
using GalvoRia.Archive.ReaderBase.Structs;
using GalvoRia.Realtime.BaseTypes.Enums;
using Xunit;

namespace GalvoRia.Tests
{
    public class ArchiveRecordTests
    {
        [Fact]
        public void DateKeysFollowTheServerVersion()
        {
            var day = new DateTime(2016, 3, 5);
            // In version 5 the key packs the year in the high 16 bits and the month and day in a
            // byte each. Version 6 gives a day count instead (429 here).
            int packed = ReaderBase.DateTimeToDateKey(5, day);
            int days = ReaderBase.DateTimeToDateKey(6, day);

            Assert.Equal((2016 << 16) + (3 << 8) + 5, packed);
            Assert.Equal(429, days);
            // DateKeyToDateTime takes no version and still decodes both forms, so it tells them
            // apart from the value alone.
            Assert.Equal(day, ReaderBase.DateKeyToDateTime(packed));
            Assert.Equal(day, ReaderBase.DateKeyToDateTime(days));

            long time = ReaderBase.DateTimeToLong(day.AddHours(13));
            // A time turns into the day-count form of the key, not the packed one.
            Assert.Equal(days, ReaderBase.LongToDateKey(time));
            Assert.Equal(day.AddHours(13), ReaderBase.LongToDateTime(time));
            // DateKeyToLong gives the time at midnight of that day.
            Assert.Equal(ReaderBase.DateKeyToLong(days), ReaderBase.DateTimeToLong(day));
            // long.MaxValue maps to DateTime.MaxValue rather than overflowing.
            Assert.Equal(DateTime.MaxValue, ReaderBase.LongToDateTime(long.MaxValue));
        }

        [Fact]
        public void MarkersRoundTripAndOldVersionsKeepOnlyTheFirst64Channels()
        {
            var marker = new ArchiveMarker(7, new long[4], ReaderBase.DateTimeToLong(new DateTime(2020, 1, 2)), "Иванов", "дверь");
            // Version 12 keeps channels up to 255. Version 11 keeps only those below 64, so only 3
            // survives there.
            marker.nChannels = new List<byte> { 3, 70, 255 };
            // A marker built without an id reads back with id -1.
            var list = new List<ArchiveMarker> { marker, new ArchiveMarker(new long[4], 0, "", "") };

            var back = ArchiveMarker.ByteArrayToArchiveMarkers(ArchiveMarker.ArchiveMarkersToByteArray(list, 12), 12);
            var old = ArchiveMarker.ByteArrayToArchiveMarkers(ArchiveMarker.ArchiveMarkersToByteArray(list, 11), 11);

            Assert.Equal(2, back.Length);
            Assert.Equal(new byte[] { 3, 70, 255 }, back[0].nChannels);
            Assert.Equal(new DateTime(2020, 1, 2), back[0].MarkerDateTime);
            Assert.Equal("Иванов", back[0].creator);
            Assert.Equal(-1, back[1].id_marker);
            Assert.Equal(new byte[] { 3 }, old[0].nChannels);
        }

        [Fact]
        public void MarkerListWithBadCountOrShortBufferIsNull()
        {
            // Two bytes cannot hold the four-byte count, so the result is null. A count of 1000
            // with no records behind it is also null.
            Assert.Null(ArchiveMarker.ByteArrayToArchiveMarkers(new byte[] { 1, 0 }, 12));
            Assert.Null(ArchiveMarker.ByteArrayToArchiveMarkers(BitConverter.GetBytes(1000), 12));
            // A count of zero gives an empty array, not null.
            Assert.Empty(ArchiveMarker.ByteArrayToArchiveMarkers(BitConverter.GetBytes(0), 12));
        }

        [Fact]
        public void OnlyExternalEventsCarryNameAndDescription()
        {
            var events = new List<ArchiveEvent>
            {
                new ArchiveEvent { ChannelNum = 2, State = EventTag.External, Flags = 1, dtEvent = 99, Name = "Смена", Description = "пользователь" },
                new ArchiveEvent { ChannelNum = 0xFFFF, State = EventTag.VideoStart, dtEvent = 100, Name = "не пишется" }
            };
            byte[] buf = ArchiveEvent.ArchiveEventsToByteArray(events);

            var back = ArchiveEvent.ByteArrayToArchiveEvents(buf);

            // The layout is a 4-byte count, then 12 fixed bytes for each event. Only the external
            // event adds its name and description: 11 = 10 UTF-8 bytes for 5 letters + 1 length
            // byte, and 25 = 24 bytes for 12 letters + 1.
            Assert.Equal(4 + (12 + 11 + 25) + 12, buf.Length);
            Assert.Equal("Смена", back[0].Name);
            Assert.Equal("пользователь", back[0].Description);
            // The second event's name was never written, so it reads back null.
            Assert.Null(back[1].Name);
            Assert.Equal(EventTag.VideoStart, back[1].State);
            // A buffer one byte short of the last record is refused as a whole.
            Assert.Null(ArchiveEvent.ByteArrayToArchiveEvents(buf.Take(buf.Length - 1).ToArray()));
        }

        [Fact]
        public void TimelineRecordsRoundTripAndRejectImpossibleCounts()
        {
            var records = new[] { new TimelineRecord { ChannelNum = 1, State = 1, Time = 5 }, new TimelineRecord { ChannelNum = 1, State = 2, Flags = 3, Time = 9 } };
            byte[] buf = TimelineRecord.TimelineRecordsToByteArray(records);

            Assert.Equal(records, TimelineRecord.ByteArrayToArchiveEvents(buf));
            // A null list writes a buffer that reads back as null.
            Assert.Null(TimelineRecord.ByteArrayToArchiveEvents(TimelineRecord.TimelineRecordsToByteArray(null)));
            // The count now claims 3 records where only 2 are present.
            buf[0] = 3;
            Assert.Null(TimelineRecord.ByteArrayToArchiveEvents(buf));
        }

        [Fact]
        public void StatisticsTravelWithTrailingZeroChannelsTrimmed()
        {
            Statistics stat = StatisticsManager.EmptyStatistics();
            stat.WorkTime = 3600;
            stat.TotalSize = 1L << 40;
            stat.VideoSize[2] = 500;
            stat.AudioSize[0] = 7;

            byte[] buf = StatisticsManager.ToArray("D:\\archive", stat);
            Statistics back = new Statistics();
            string allocations = StatisticsManager.FromArray(buf, ref back);

            // 11 is the path (10 characters + 1 length byte), and 16 is the work time and total
            // size. Then come a count byte and three 8-byte video sizes up to the last nonzero
            // channel, and a count byte and one audio size. Trailing zero channels are not
            // written.
            Assert.Equal(11 + 16 + 1 + 3 * 8 + 1 + 8, buf.Length);
            Assert.Equal("D:\\archive", allocations);
            Assert.Equal(1L << 40, back.TotalSize);
            // Reading pads the trimmed arrays back to full length, so the whole arrays compare
            // equal.
            Assert.Equal(stat.VideoSize, back.VideoSize);
            Assert.Equal(stat.AudioSize, back.AudioSize);

            Statistics sum = StatisticsManager.EmptyStatistics();
            StatisticsManager.AddStatistics(ref sum, stat);
            StatisticsManager.AddStatistics(ref sum, stat);
            // Adding twice and subtracting once leaves exactly one copy.
            StatisticsManager.SubStatistics(ref sum, stat);
            Assert.Equal(500, sum.VideoSize[2]);
            Assert.Equal(3600, sum.WorkTime);
        }

        [Fact]
        public void WriterParametersVersionDecidesTheStreamByte()
        {
            var wp = new WriterParameters { MainStreamInterval = 60, PreEventInterval = 5, PostEventInterval = 10, State = WorkState.Off, WorkMode = ChanelWorkMode.RecordOnEvents, WriteStream = WriteStream.SubStream };

            var back = new WriterParameters();
            // FromArray returns the version it read.
            Assert.Equal(1, back.FromArray(wp.ToArray(1)));
            Assert.Equal(wp, back);

            var old = new WriterParameters { WriteStream = WriteStream.SubStream };
            // Version 0 is 20 bytes and has no stream byte.
            Assert.Equal(20, wp.ToArray(0).Length);
            Assert.Equal(0, old.FromArray(wp.ToArray(0)));
            Assert.Equal(ChanelWorkMode.RecordOnEvents, old.WorkMode);
            // Reading version 0 resets WriteStream to MainStream even though the object held
            // SubStream.
            Assert.Equal(WriteStream.MainStream, old.WriteStream);
        }
    }
}
