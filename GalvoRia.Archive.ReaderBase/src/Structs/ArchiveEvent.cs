/*
 * Converts a list of archive events to a byte buffer and back. The buffer holds an Int32 count,
 * then for each event a UInt16 channel, the tag as one byte, a flags byte and an Int64 timestamp.
 * Two length-prefixed strings follow only when the tag is External. The writer treats a null list
 * as zero events. The reader returns null for a buffer under four bytes or on any parse failure.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalvoRia.Realtime.BaseTypes.Enums;

namespace GalvoRia.Archive.ReaderBase.Structs
{
    /// <summary>
    /// Recorded event; Name and Description are carried only for events tagged External.
    /// </summary>
    public struct ArchiveEvent
    {
        public ushort ChannelNum;
        public EventTag State;
        public byte Flags;
        public long dtEvent;
        public string Name;
        public string Description;

        public static byte[] ArchiveEventsToByteArray(List<ArchiveEvent> Events)
        {
            byte[] buf = null;
            // A null list writes count 0, which gives a four-byte buffer.
            int Cnt = Events == null ? 0 : Events.Count;
            using (var s = new MemoryStream())
            {
                var writer = new BinaryWriter(s);
                writer.Write(Cnt);
                if (Cnt > 0)
                {
                    foreach (var evn in Events)
                    {
                        writer.Write(evn.ChannelNum);
                        // The tag is stored as a single byte and cast back to EventTag when read.
                        writer.Write((byte)evn.State);
                        writer.Write(evn.Flags);
                        writer.Write(evn.dtEvent);
                        // Strings are written only for External events; the reader uses the
                        // same check, so the two sides must stay in step.
                        if (evn.State == EventTag.External)
                        {
                            writer.Write(evn.Name);
                            writer.Write(evn.Description);
                        }
                    }
                }
                buf = s.ToArray();
            }
            return buf;
        }
        public static ArchiveEvent[] ByteArrayToArchiveEvents(byte[] buf)
        {
            ArchiveEvent[] Events = null;
            if (buf == null || buf.Length < 4)
                return Events;
            try
            {
                using (var r = new MemoryStream(buf))
                {
                    var reader = new BinaryReader(r);
                    int Cnt = reader.ReadInt32();
                    // Every event takes at least 12 bytes (2+1+1+8), so a count above remaining
                    // bytes / 12 is rejected before allocating. For example, 40 remaining bytes
                    // allow at most 3 events.
                    if (Cnt < 0 || Cnt > (r.Length - r.Position) / 12)
                        throw new InvalidDataException();
                    Events = new ArchiveEvent[Cnt];
                    if (Cnt > 0)
                        for (int i = 0; i < Cnt; i++)
                        {
                            ArchiveEvent evn = new ArchiveEvent();
                            evn.ChannelNum = reader.ReadUInt16();
                            evn.State = (EventTag)reader.ReadByte();
                            evn.Flags = reader.ReadByte();
                            evn.dtEvent = reader.ReadInt64();
                            if (evn.State == EventTag.External)
                            {
                                evn.Name = reader.ReadString();
                                evn.Description = reader.ReadString();
                            }
                            Events[i] = evn;
                        }
                }
            }
            catch
            {
                // Truncated data or a rejected count discards everything read so far and returns
                // null. A zero count still returns an empty array.
                Events = null;
            }
            return Events;
        }
    }
}
