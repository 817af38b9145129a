/*
 * Holds an archive marker (an id, a channel bitmask for up to 256 channels, an Int64 timestamp, a
 * creator and a comment) and converts it to and from a binary layout. The number of mask words in
 * that layout depends on a version byte. Both binary constructors and ToArray call MaskSize, so
 * reading and writing agree on the layout. The list helpers put an Int32 count in front of the
 * markers. nChannels turns the mask into channel numbers, and MarkerDateTime converts the
 * timestamp through ReaderBase's millisecond offsets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GalvoRia.Archive.ReaderBase
{
    [Serializable]
    public class ArchiveMarker
    {
        public long id_marker { get; set; }
        public long[] channel_mask { get; set; }
        public long date_time { get; set; }
        public string creator { get; set; }
        public string comment { get; set; }
        /// <summary>
        /// Starts with id -1 and a zeroed four-word mask, so there is always room for 256 channel
        /// bits.
        /// </summary>
        public ArchiveMarker()
        {
            id_marker = -1;
            channel_mask = new long[4];
        }

        public ArchiveMarker(long[] channel_mask, long date_time, string creator, string comment) : this()
        {
            this.channel_mask = channel_mask;
            this.date_time = date_time;
            this.creator = creator;
            this.comment = comment;
        }
        public ArchiveMarker(long id_marker, long[] channel_mask, long date_time, string creator, string comment) : this(channel_mask, date_time, creator, comment)
        {
            this.id_marker = id_marker;
        }

        /// <summary>
        /// Version 12 and later store four 64-bit mask words. Earlier versions store only the first
        /// word, which covers channels 0 to 63.
        /// </summary>
        public static int MaskSize(byte vers)
        {
            return vers >= 12 ? 4 : 1;
        }
        public ArchiveMarker(byte[] buf, byte vers)
        {
            // Always allocated at full width, so when an older version reads only one word, words
            // 1 to 3 stay zero.
            channel_mask = new long[4];
            using (var r = new MemoryStream(buf))
            {
                var reader = new BinaryReader(r);

                id_marker = reader.ReadInt64();
                int mask_size = MaskSize(vers);
                for (int i = 0; i < mask_size; i++)
                    channel_mask[i] = reader.ReadInt64();
                date_time = reader.ReadInt64();
                creator = reader.ReadString();
                comment = reader.ReadString();
            }
        }
        /// <summary>
        /// Reads the same field order as the byte[] constructor, but from a shared reader, so
        /// ByteArrayToArchiveMarkers can walk consecutive markers.
        /// </summary>
        public ArchiveMarker(BinaryReader reader, byte vers)
        {
            channel_mask = new long[4];
            id_marker = reader.ReadInt64();
            int mask_size = MaskSize(vers);
            for (int i = 0; i < mask_size; i++)
                channel_mask[i] = reader.ReadInt64();
            date_time = reader.ReadInt64();
            creator = reader.ReadString();
            comment = reader.ReadString();
        }
        /// <summary>
        /// Writes the id, MaskSize(vers) mask words, the timestamp and two length-prefixed strings.
        /// Below version 12, mask words 1 to 3 are dropped.
        /// </summary>
        public void ToArray(BinaryWriter writer, byte vers)
        {
            writer.Write(id_marker);
            int mask_size = MaskSize(vers);
            for (int i = 0; i < mask_size; i++)
                writer.Write(channel_mask[i]);
            writer.Write(date_time);
            writer.Write(creator);
            writer.Write(comment);
        }
        public byte[] ToArray(byte vers)
        {
            using (var r = new MemoryStream())
            {
                var writer = new BinaryWriter(r);
                ToArray(writer, vers);
                return r.ToArray();
            }
        }

        public List<byte> nChannels
        {
            get
            {
                var ChannelList = new List<byte>();
                for (int q = 0; q < 4; q++)
                {
                    // Cast to ulong so the right shift is logical and the loop ends even when bit
                    // 63 is set. An arithmetic shift would leave a negative value nonzero forever.
                    ulong channel = (ulong)channel_mask[q];
                    byte i = 0;
                    while (channel != 0)
                    {
                        // Bit i of word q is channel q*64+i. For example, channel_mask[1] = 5
                        // yields channels 64 and 66.
                        if ((channel & 0x1UL) != 0)
                            ChannelList.Add((byte)(q * 64 + i));
                        channel >>= 1;
                        i++;
                    }
                }
                return ChannelList;
            }
            set
            {
                // Replaces the whole mask, so channels missing from the new list are cleared, and
                // a repeated channel just sets the same bit again. For example, channel 130 sets
                // bit 2 of word 2.
                channel_mask = new long[4];
                foreach (var curChannel in value)
                    channel_mask[curChannel / 64] |= 0x1L << curChannel % 64;
            }
        }

        public DateTime MarkerDateTime
        {
            get { return ReaderBase.LongToDateTime(date_time); }
            set { date_time = ReaderBase.DateTimeToLong(value); }
        }

        public static byte[] ArchiveMarkersToByteArray(List<ArchiveMarker> Marks, byte vers)
        {
            byte[] buf = null;
            using (var s = new MemoryStream())
            {
                var writer = new BinaryWriter(s);
                int Cnt = Marks.Count();
                writer.Write(Cnt);
                for (int i = 0; i < Cnt; i++)
                    Marks[i].ToArray(writer, vers);
                buf = s.ToArray();
            }
            return buf;
        }
        public static ArchiveMarker[] ByteArrayToArchiveMarkers(byte[] buf, byte vers)
        {
            ArchiveMarker[] Marks = null;
            if (buf == null || buf.Length < 4)
                return Marks;
            try
            {
                using (var r = new MemoryStream(buf))
                {
                    var reader = new BinaryReader(r);
                    int Cnt = reader.ReadInt32();
                    // Each marker takes at least 18 + 8*MaskSize bytes: the id, the timestamp and
                    // two one-byte string length prefixes, plus the mask. At version 12 that is 50
                    // bytes, so any count above remaining bytes / 50 is rejected before
                    // allocating.
                    if (Cnt < 0 || Cnt > (r.Length - r.Position) / (18 + 8 * MaskSize(vers)))
                        throw new InvalidDataException();
                    Marks = new ArchiveMarker[Cnt];
                    if (Cnt > 0)
                    {
                        for (int i = 0; i < Cnt; i++)
                        {
                            Marks[i] = new ArchiveMarker(reader, vers);
                        }
                    }
                }
            }
            catch
            {
                // Any read failure, including a rejected count, returns null instead of a partial
                // array. A count of zero returns an empty array.
                Marks = null;
            }
            return Marks;
        }
    }
}
