/*
 * Defines the fixed binary layouts exchanged with the archive: timeline records, writer parameters
 * and statistics. Timeline records are written as an int32 count followed by 8-byte records and
 * read back with a bounds check on the count. WriterParameters serializes five uint fields plus,
 * from version 1, a trailing stream byte.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace GalvoRia.Archive.BaseTypes.Structs
{
    /// <summary>
    /// Pack = 1 makes the record exactly 2+1+1+4 = 8 bytes, the same per-record size that
    /// ByteArrayToArchiveEvents divides by.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TimelineRecord
    {
        public ushort ChannelNum;
        public byte State;
        public byte Flags;
        public int Time;

        /// <summary>
        /// Reads fields in the same order and widths that Write emits them.
        /// </summary>
        public TimelineRecord(System.IO.BinaryReader reader) : this()
        {
            ChannelNum = reader.ReadUInt16();
            State = reader.ReadByte();
            Flags = reader.ReadByte();
            Time = reader.ReadInt32();
        }

        void Write(System.IO.BinaryWriter writer)
        {
            writer.Write(ChannelNum);
            writer.Write(State);
            writer.Write(Flags);
            writer.Write(Time);
        }

        /// <summary>
        /// A null array is written as count 0. For example, 3 records give 4 + 3×8 = 28 bytes.
        /// </summary>
        static public Byte[] TimelineRecordsToByteArray(TimelineRecord[] TL)
        {
            byte[] result = null;

            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms);

                int Length = 0;
                if (TL != null) Length = TL.Length;
                bw.Write(Length);
                for (int i = 0; i < Length; i++) TL[i].Write(bw);
                result = ms.ToArray();
            }
            return result;
        }

        static public TimelineRecord[] ByteArrayToArchiveEvents(Byte[] buf)
        {
            TimelineRecord[] result = null;
            try
            {
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream(buf))
                {
                    System.IO.BinaryReader br = new System.IO.BinaryReader(ms);
                    int Lenth = br.ReadInt32();
                    // The count must be positive and fit in the remaining bytes; for example, 20
                    // bytes left after the count allow at most 2 records. A zero count returns
                    // null, not an empty array.
                    if (Lenth > 0 && Lenth <= (ms.Length - ms.Position) / 8)
                    {
                        result = new TimelineRecord[Lenth];
                        for (int i = 0; i < Lenth; i++)
                            result[i] = new TimelineRecord(br);
                    }
                }


            }
            catch
            {
                result = null;
            }
            return result;

        }
    }

    public struct WriterParameters
    {
        public uint MainStreamInterval;
        public uint PreEventInterval;
        public uint PostEventInterval;
        public Enums.WorkState State;

        public Enums.ChanelWorkMode WorkMode;
        
        public Enums.WriteStream WriteStream;

        public byte FromArray(byte[] buf)
        {
            // Set first so it has a value even when the buffer ends before the stream byte. A
            // buffer from ToArray(0) makes ReadByte throw, so the method returns 0 with the five
            // earlier fields already filled.
            WriteStream = Enums.WriteStream.MainStream;
            byte ret = 0;
            try
            {
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream(buf))
                {
                    System.IO.BinaryReader br = new System.IO.BinaryReader(ms);
                    MainStreamInterval = br.ReadUInt32();
                    PreEventInterval = br.ReadUInt32();
                    PostEventInterval = br.ReadUInt32();
                    // The enum casts do not check the value, so out-of-range numbers are stored as
                    // they are.
                    State = (Enums.WorkState)br.ReadUInt32();
                    WorkMode = (Enums.ChanelWorkMode)br.ReadUInt32();
                    WriteStream = (Enums.WriteStream)br.ReadByte();

                    ret = 1;
                }
            }
            catch
            {
            }
            return ret;

        }

        /// <summary>
        /// Version 0 yields 20 bytes and any higher version 21, the extra byte holding WriteStream.
        /// </summary>
        public byte[] ToArray(byte version)
        {
            byte[] result = null;

            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms);
                bw.Write(MainStreamInterval);
                bw.Write(PreEventInterval);
                bw.Write(PostEventInterval);
                bw.Write((uint)State);
                bw.Write((uint)WorkMode);
                if (version >= 1)
                {
                    bw.Write((byte)WriteStream);
                }
                result = ms.ToArray();
            }
            return result;
        }
    }

    /// <summary>
    /// Copying this struct copies the array references, so both copies share and modify the same
    /// size arrays.
    /// </summary>
    public struct Statistics
    {
        public long WorkTime;
        public long TotalSize;
        public long[] VideoSize;
        public long[] AudioSize;
    }
}
