/*
 * Declares a callback receiving a frame as an unmanaged pointer, its size and flags.
 */
using System;

namespace Universal.Common.Base
{
    public interface IBaseParser
    {
        void WriteFrameCallbackFunction(IntPtr pBuf, int size, int flags);
    }
}
