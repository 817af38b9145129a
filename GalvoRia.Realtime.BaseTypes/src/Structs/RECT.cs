/*
 * A serializable rectangle of four int edges, with the same fields as ExRECT.
 */
using System;

namespace GalvoRia.Realtime.BaseTypes.Structs
{
    [Serializable]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
