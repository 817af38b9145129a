/*
 * An 8-byte header at fixed byte offsets, where several fields share the same bytes; size at
 * offset 4 holds a 32-bit value.
 */
using System.Runtime.InteropServices;

namespace GalvoRia.Realtime.BaseTypes.Structs
{
    [StructLayout(LayoutKind.Explicit)]
    public struct ControlHeader
    {
        [FieldOffset(0)]
        public ushort tag;
        [FieldOffset(1)]
        public byte user_inx;
        [FieldOffset(2)]
        public ushort cameraIndex;
        /// <summary>
        /// channelCount, channelIndex and serverIndex overlay the bytes of cameraIndex, so writing
        /// one changes the others.
        /// </summary>
        [FieldOffset(2)]
        public byte channelCount;
        [FieldOffset(2)]
        public byte channelIndex;
        [FieldOffset(3)]
        public byte serverIndex;
        [FieldOffset(4)]
        public int size;

        /// <summary>
        /// Camera index that addresses the connection itself rather than a camera.
        /// </summary>
        public const ushort ClientID = ushort.MaxValue;

        /// <summary>
        /// Both cameraIndex bytes are 255 here, equal to ClientID, so the byte fields laid over
        /// them also read 255.
        /// </summary>
        public static ControlHeader ClearHeader = new ControlHeader()
        {
            tag = (ushort)Enums.Tag.Error,
            cameraIndex = ushort.MaxValue,
            size = 0
        };
    }
}
