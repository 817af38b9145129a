/*
 * Pairs the state of a main stream and a sub stream, and offers four shared presets in which both
 * streams agree. Arrays of such pairs are packed into bytes as an Int32 count followed by two
 * bytes per entry, main then sub. ToByteArray and FromByteArray are inverses, and both map null
 * input to null. FromByteArray returns null rather than a partial array when the buffer can't be
 * fully read.
 */
using System;
using System.IO;
using System.Linq;
using GalvoRia.Rtp.RtpBase.Enums;

namespace GalvoRia.Realtime.BaseTypes
{
    [Serializable]
    public class OnLineState
    {
        /// <summary>
        /// The presets are shared static instances with public mutable fields, so assigning to
        /// their fields changes them for every user.
        /// </summary>
        public static OnLineState UnknownOnLineState = new OnLineState {MainOnLineState = StreamOnLineState.Unknown, SubOnLineState = StreamOnLineState.Unknown};
        public static OnLineState DisabledOnLineState = new OnLineState {MainOnLineState = StreamOnLineState.Disabled, SubOnLineState = StreamOnLineState.Disabled };
        public static OnLineState OffLineOnLineState = new OnLineState {MainOnLineState = StreamOnLineState.IsOffLine, SubOnLineState = StreamOnLineState.IsOffLine};
        public static OnLineState OnLineOnLineState = new OnLineState {MainOnLineState = StreamOnLineState.IsOnLine, SubOnLineState = StreamOnLineState.IsOnLine};


        public StreamOnLineState MainOnLineState;
        public StreamOnLineState SubOnLineState;

        /// <summary>
        /// Example: three states produce 4 + 3 * 2 = 10 bytes; an empty array produces just the
        /// four zero bytes of the count.
        /// </summary>
        public static byte[] ToByteArray(OnLineState[] states)
        {
            if (states == null)
                return null;
            int count = states.Length;
            byte[] retbuf;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(ms);
                writer.Write(count);
                for (int i = 0; i < count; i++)
                {
                    // Each StreamOnLineState value is narrowed to one byte, matching the ReadByte
                    // calls in FromByteArray.
                    writer.Write((byte) states[i].MainOnLineState);
                    writer.Write((byte) states[i].SubOnLineState);
                }
                retbuf = ms.ToArray();
            }
            return retbuf;
        }

        public static OnLineState[] FromByteArray(byte[] buf)
        {
            if (buf == null)
                return null;
            OnLineState[] resstates = null;
            try
            {
                using (MemoryStream ms = new MemoryStream(buf))
                {
                    BinaryReader reader = new BinaryReader(ms);
                    // A negative count makes the array allocation throw, and a count larger than
                    // the data makes a read throw; both end in the catch below.
                    int count = reader.ReadInt32();
                    resstates = new OnLineState[count];
                    for (int i = 0; i < count; i++)
                    {
                        resstates[i] = new OnLineState();
                        resstates[i].MainOnLineState = (StreamOnLineState) reader.ReadByte();
                        resstates[i].SubOnLineState = (StreamOnLineState) reader.ReadByte();
                    }
                }
            }
            catch(Exception)
            {
                // Any failure discards states already read, so callers see either a complete array
                // or null.
                resstates = null;
            }
            return resstates;
        }
            
    }
}
