/*
 * A rectangle given by four int edges: left, top, right and bottom.
 */
namespace GalvoRia.Realtime.BaseTypes.Structs
{
    public struct ExRECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
