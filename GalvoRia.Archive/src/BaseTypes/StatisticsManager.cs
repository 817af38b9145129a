/*
 * Accumulates and serializes per-channel recording statistics held in the Statistics struct. The
 * struct is first given 64-slot video and audio size arrays, either in place or as a fresh value.
 * Totals are then merged or removed element by element. ToArray packs a caller-supplied string
 * plus the counters into a compact binary buffer, and FromArray reads the same layout back into an
 * existing struct and returns the string.
 */
using System;
using System.Linq;
using System.IO;
using GalvoRia.Archive.BaseTypes.Structs;

namespace GalvoRia.Archive.BaseTypes
{
    public class StatisticsManager
    {
        /// <summary>
        /// Replaces both arrays with fresh zeroed 64-slot ones, dropping any earlier contents;
        /// WorkTime and TotalSize are left as they were.
        /// </summary>
        public static void CreateStatistics(ref Statistics dst)
        {
            dst.VideoSize = new long[64];
            dst.AudioSize = new long[64];
        }

        public static Statistics EmptyStatistics()
        {
            Statistics result = new Statistics();
            result.VideoSize = new long[64];
            result.AudioSize = new long[64];
            return result;
        }

        /// <summary>
        /// Both arrays in dst and src must be non-null and hold at least videoCnt and audioCnt
        /// entries, otherwise indexing throws. The defaults match the 64-slot arrays from
        /// CreateStatistics.
        /// </summary>
        static public void AddStatistics(ref Statistics dst, Statistics src, int videoCnt = 64, int audioCnt = 64)
        {
            dst.WorkTime += src.WorkTime;
            dst.TotalSize += src.TotalSize;

            for (int i = 0; i < videoCnt; i++)
            {
                dst.VideoSize[i] += src.VideoSize[i];
            }

            for (int i = 0; i < audioCnt; i++)
            {
                dst.AudioSize[i] += src.AudioSize[i];
            }
        }

        /// <summary>
        /// Exact inverse of AddStatistics with the same length requirements; subtracting what was
        /// added earlier restores the prior totals.
        /// </summary>
        static public void SubStatistics(ref Statistics dst, Statistics src, int videoCnt = 64, int audioCnt = 64)
        {
            dst.WorkTime -= src.WorkTime;
            dst.TotalSize -= src.TotalSize;
            for (int i = 0; i < videoCnt; i++)
            {
                dst.VideoSize[i] -= src.VideoSize[i];
            }

            for (int i = 0; i < audioCnt; i++)
            {
                dst.AudioSize[i] -= src.AudioSize[i];
            }
        }

        static public byte[] ToArray(string Allocations, Statistics stat)
        {
            // Trims trailing zero slots so only the used prefix is written. For example, if only
            // VideoSize[2] is nonzero, vcnt ends at 3, and an all-zero array gives 0. Both arrays
            // must hold at least 64 entries.
            byte vcnt = 64;
            byte acnt = 64;
            while (vcnt > 0 && stat.VideoSize[vcnt - 1] == 0) vcnt--;
            while (acnt > 0 && stat.AudioSize[acnt - 1] == 0) acnt--;

            byte[] result = null;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter bw = new BinaryWriter(ms);

                bw.Write(Allocations);

                bw.Write(stat.WorkTime);
                bw.Write(stat.TotalSize);
                // The count byte precedes the entries so FromArray knows how many longs to read.
                bw.Write(vcnt);
                for (int i = 0; i < vcnt; i++)
                {
                    bw.Write(stat.VideoSize[i]);
                }

                bw.Write(acnt);
                for (int i = 0; i < acnt; i++)
                {
                    bw.Write(stat.AudioSize[i]);
                }
                result = ms.ToArray();
            }
            return result;
        }

        static public string FromArray(byte[] buf, ref Statistics stat)
        {
            string Allocations = string.Empty;
            // Any read failure, such as a truncated buffer or a null buf, is swallowed. The fields
            // read so far stay set, and the string read so far, or empty, is returned.
            try
            {
                using (MemoryStream ms = new MemoryStream(buf))
                {
                    BinaryReader br = new BinaryReader(ms);
                    Allocations = br.ReadString();

                    stat.WorkTime = br.ReadInt64();
                    stat.TotalSize = br.ReadInt64();

                    byte cnt = br.ReadByte();

                    // Grows the array to at least 64 slots so the Add/Sub defaults still fit;
                    // Array.Resize on a null array creates a new one. Slots at or beyond cnt keep
                    // their earlier values.
                    if (stat.VideoSize == null || stat.VideoSize.Length < Math.Max((int)cnt, 64))
                    {
                        Array.Resize(ref stat.VideoSize, Math.Max((int)cnt, 64));
                    }

                    for (int i = 0; i < cnt; i++)
                    {
                        stat.VideoSize[i] = br.ReadInt64();
                    }
                    cnt = br.ReadByte();
                    if (stat.AudioSize == null || stat.AudioSize.Length < Math.Max((int)cnt, 64))
                    {
                        Array.Resize(ref stat.AudioSize, Math.Max((int)cnt, 64));
                    }

                    for (int i = 0; i < cnt; i++)
                    {
                        stat.AudioSize[i] = br.ReadInt64();
                    }
                }
            }
            catch (Exception e)
            {
            }
            return Allocations;

        }

    }
}
