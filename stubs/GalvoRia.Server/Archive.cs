// Stand-in for the GalvoRia video server (see GalvoRiaServer.cs): port 4600, the archive reader
// of 015 (login, fill table, day timeline, events, markers, size and download of a span).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalvoRia.Archive.BaseTypes.Structs;
using GalvoRia.Archive.ReaderBase;
using GalvoRia.Archive.ReaderBase.Enums;
using GalvoRia.Archive.ReaderBase.Structs;
using GalvoRia.BaseClient;
using GalvoRia.Realtime.BaseTypes.Enums;

namespace GalvoRia.Server
{
    public partial class GalvoRiaServer
    {
        public const int FrameSize = 32;

        private byte[] Archive(Connection c, byte[] head, byte[] body, ref byte tag)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(body ?? new byte[0]));
            try
            {
                switch ((ReaderTag)tag)
                {
                    case ReaderTag.Open: return Open(c, body, ref tag);
                    case ReaderTag.Close:
                        tag = CloseTag;
                        return null;
                    case ReaderTag.Connect:
                        // A channel's connection, or 255 for the whole server.
                        if (body[0] != 255 && body[0] >= Channels.Count)
                            break;
                        c.ReaderChannel = body[0];
                        return null;
                    case ReaderTag.GetFillArchInfo: return Fill();
                    case ReaderTag.NewGetTimeLine: return TimeLine(r.ReadBytes(r.ReadByte()), WallTime(r.ReadInt64()).Date);
                    case ReaderTag.GetEventList:
                        byte[] tags = r.ReadBytes(r.ReadByte());
                        byte[] channels = r.ReadBytes(r.ReadByte());
                        long from = r.ReadInt64(), to = r.ReadInt64();
                        return ArchiveEvent.ArchiveEventsToByteArray(Events.Where(e =>
                            (tags.Length == 0 || tags.Contains((byte)e.State)) && channels.Contains((byte)e.ChannelNum) && from <= e.dtEvent && e.dtEvent <= to).ToList());
                    case ReaderTag.SetMarker:
                        ArchiveMarker marker = new ArchiveMarker(body, Version);
                        if (marker.id_marker < 0)
                            marker.id_marker = m_nextMarker++;
                        else if (Markers.RemoveAll(m => m.id_marker == marker.id_marker) == 0)
                            return new byte[] { 0 };
                        Markers.Add(marker);
                        return new byte[] { 1 };
                    case ReaderTag.DeleteMarker:
                        long id = r.ReadInt64();
                        return new[] { (byte)Markers.RemoveAll(m => m.id_marker == id) };
                    case ReaderTag.SelectMarkers:
                        long[] mask = new long[4];
                        for (int i = 0; i < ArchiveMarker.MaskSize(Version); i++)
                            mask[i] = r.ReadInt64();
                        long start = r.ReadInt64(), end = r.ReadInt64();
                        return ArchiveMarker.ArchiveMarkersToByteArray(Markers.Where(m =>
                            Enumerable.Range(0, 4).Any(i => (m.channel_mask[i] & mask[i]) != 0) && start <= m.date_time && m.date_time <= end).ToList(), Version);
                    case ReaderTag.GetFileSize:
                        return BitConverter.GetBytes(Frames(c.ReaderChannel, WallTime(r.ReadInt64()), WallTime(r.ReadInt64())).LongCount() * FrameSize);
                    case ReaderTag.PrepareForDownload:
                        c.Download = Frames(c.ReaderChannel, WallTime(r.ReadInt64()), WallTime(r.ReadInt64())).GetEnumerator();
                        return new byte[] { 1 };
                    case ReaderTag.DownloadFrame:
                        // A one-byte frame ends the span.
                        if (!c.Download.MoveNext())
                            return new byte[] { 0 };
                        return Write(w =>
                        {
                            w.Write(c.Download.Current.Ticks);
                            w.Write(c.ReaderChannel);
                            w.Write(new byte[FrameSize - 9]);
                        });
                    case ReaderTag.StopDownload:
                        c.Download = null;
                        return new byte[] { 1 };
                }
            }
            catch
            {
            }
            tag = Error;
            return null;
        }

        /// <summary>
        /// A known login gets [16 session bytes][UDP port][version][relay flag] and the reader's
        /// config, whose mask names the channels with free archive access.
        /// </summary>
        private byte[] Open(Connection c, byte[] body, ref byte tag)
        {
            string login = ClientService.ByteArrayToString(body);
            if (login == null || Users[login] == null || Users[login].Fdel)
            {
                tag = (byte)ReaderTag.AccessDenied;
                return null;
            }
            c.Reader = true;
            ServerConfig config = new ServerConfig { Connected = true, InputFormat = InputFormat.GALVORIA, Version = Version, FreeAccessMask = new long[4] };
            for (int i = 0; i < Channels.Count; i++)
                if (Channels[i].Params.FreeArchiveAccess)
                    config.FreeAccessMask[i / 64] |= 1L << (i % 64);
            return Write(w =>
            {
                w.Write(Guid.NewGuid().ToByteArray());
                w.Write((byte)0);
                w.Write(Version);
                w.Write((byte)0);
                config.ToByteArray(w);
            });
        }

        /// <summary>
        /// Dates on this port travel as DateTime binaries of the client's wall clock.
        /// </summary>
        private static DateTime WallTime(long binary)
        {
            return new DateTime(DateTime.FromBinary(binary).Ticks);
        }

        /// <summary>
        /// One record a recorded day: its key and the mask of the channels recorded on it.
        /// </summary>
        private byte[] Fill()
        {
            SortedDictionary<int, long[]> days = new SortedDictionary<int, long[]>();
            foreach (Recording rec in Recordings)
                for (DateTime day = rec.Start.Date; day < rec.End; day = day.AddDays(1))
                {
                    int key = ReaderBase.DateTimeToDateKey(Version, day);
                    if (!days.ContainsKey(key))
                        days.Add(key, new long[4]);
                    days[key][rec.Channel / 64] |= 1L << (rec.Channel % 64);
                }
            return Write(w =>
            {
                w.Write(days.Count);
                foreach (KeyValuePair<int, long[]> day in days)
                {
                    w.Write(day.Key);
                    foreach (long mask in day.Value)
                        w.Write(mask);
                }
            });
        }

        /// <summary>
        /// The day's spans (VideoStart/VideoFinal) and events of the channels, in milliseconds
        /// from midnight, in time order.
        /// </summary>
        private byte[] TimeLine(byte[] channels, DateTime day)
        {
            List<TimelineRecord> list = new List<TimelineRecord>();
            Func<DateTime, int> ms = t => (int)(t - day).TotalMilliseconds;
            foreach (Recording rec in Recordings.Where(x => channels.Contains((byte)x.Channel) && x.Start < day.AddDays(1) && x.End > day))
            {
                list.Add(new TimelineRecord { ChannelNum = (ushort)rec.Channel, State = (byte)EventTag.VideoStart, Time = ms(rec.Start > day ? rec.Start : day) });
                list.Add(new TimelineRecord { ChannelNum = (ushort)rec.Channel, State = (byte)EventTag.VideoFinal, Time = Math.Min(ms(rec.End), ReaderBase.DayDurationInMSec - 1) });
            }
            foreach (ArchiveEvent e in Events.Where(x => channels.Contains((byte)x.ChannelNum) && ReaderBase.LongToDateTime(x.dtEvent).Date == day))
                list.Add(new TimelineRecord { ChannelNum = e.ChannelNum, State = (byte)e.State, Time = ms(ReaderBase.LongToDateTime(e.dtEvent)) });
            return TimelineRecord.TimelineRecordsToByteArray(list.OrderBy(x => x.Time).ToArray());
        }

        /// <summary>
        /// The archive keeps one frame a second of each recorded span.
        /// </summary>
        private IEnumerable<DateTime> Frames(int channel, DateTime from, DateTime to)
        {
            foreach (Recording rec in Recordings.Where(x => x.Channel == channel).OrderBy(x => x.Start))
            {
                DateTime t = rec.Start > from ? rec.Start : from;
                t = t.AddTicks((TimeSpan.TicksPerSecond - t.Ticks % TimeSpan.TicksPerSecond) % TimeSpan.TicksPerSecond);
                for (; t < rec.End && t < to; t = t.AddSeconds(1))
                    yield return t;
            }
        }
    }
}
