/*
 * Carries a tag, channel and server indexes and a size. ClearHeader sets tag 0xFF, the same value
 * as ReaderTag.Error.
 */
namespace GalvoRia.Archive.ReaderBase.Structs
{
    public struct ControlHeader
    {
        public ushort tag;
        public byte channelIndex;
        public byte serverIndex;
        public int size;
        public static ControlHeader ClearHeader = new ControlHeader { tag = 0xFF, serverIndex = 0, channelIndex = 0, size = 0 };
    }
}
