using System;
using System.Runtime.InteropServices;

namespace UniversalClient.Common
{
    /// <summary>
    /// Which error dialogs Windows shows for the process.
    /// </summary>
    [Flags]
    public enum ErrorModes : uint
    {
        SYSTEM_DEFAULT = 0x0,
        SEM_FAILCRITICALERRORS = 0x0001,
        SEM_NOGPFAULTERRORBOX = 0x0002,
        SEM_NOOPENFILEERRORBOX = 0x8000
    }

    internal static class NativeMethods
    {
        /// <summary>
        /// Sets the process error mode and returns the previous one.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern ErrorModes SetErrorMode(ErrorModes uMode);
    }
}
