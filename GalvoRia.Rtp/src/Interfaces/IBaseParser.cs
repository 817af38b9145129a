/*
 * Declares the receiver that RtpClient hands each native frame buffer, its size and its flags to.
 */
using System;

namespace GalvoRia.Rtp.Interfaces
{
    public interface IBaseParser
    {
        void WriteFrameCallbackFunction(IntPtr pBuf, int size, int flags);


    }

}
