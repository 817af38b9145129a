/*
 * Wraps the few user32 and kernel32 calls the video windows need: reading the cursor position,
 * naming Win32 message, system-command and position flag values, and bringing a window to the
 * front. ShowWindowIntoForeground shows the window first and then calls ForceForegroundWindow.
 * That method compares the foreground window's thread with the calling thread and, when they
 * differ, joins their input queues around SetForegroundWindow. Only the enum members listed exist,
 * so any other Win32 value has to be added before use.
 */
using System;
using System.Runtime.InteropServices;

namespace UniversalClient.Common
{
    /// <summary>
    /// The user32 calls and window messages the video windows use.
    /// </summary>
    internal static class WinApi
    {
        internal enum ShowWindowCommands
        {
            Show = 5
        }

        /// <summary>
        /// Members carry the Win32 WM_ values, so a message id cast to this enum compares directly.
        /// </summary>
        internal enum WM
        {
            WINDOWPOSCHANGING = 0x0046,
            SYSCOMMAND = 0x0112,
            EXITSIZEMOVE = 0x0232
        }

        internal enum SC
        {
            MAXIMIZE = 0xF030,
            RESTORE = 0xF120
        }

        [Flags]
        internal enum SWP
        {
            NOSIZE = 0x0001
        }

        /// <summary>
        /// Two sequential ints match the Win32 POINT layout that GetCursorPos fills with screen
        /// coordinates.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct Win32Point
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// Field order and types mirror the Win32 WINDOWPOS that a WM_WINDOWPOSCHANGING lParam
        /// points to; reordering them breaks marshalling of that pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public int flags;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetCursorPos(ref Win32Point pt);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ShowWindow(IntPtr hWnd, ShowWindowCommands nCmdShow);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// The process id pointer is IntPtr.Zero here, so only the thread id comes back and no
        /// process id is written.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr processId);

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

        /// <summary>
        /// Shows the window and brings it to the front.
        /// </summary>
        internal static void ShowWindowIntoForeground(IntPtr hWnd, ShowWindowCommands command)
        {
            ShowWindow(hWnd, command);
            ForceForegroundWindow(hWnd);
        }

        /// <summary>
        /// Windows lets only the foreground thread give the foreground away, so this thread joins
        /// the foreground window's input queue for the call.
        /// </summary>
        internal static bool ForceForegroundWindow(IntPtr hWnd)
        {
            var foregroundThread = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero);
            var thisThread = GetCurrentThreadId();
            // This thread already owns the foreground, so no attach is needed.
            if (foregroundThread == thisThread)
                return SetForegroundWindow(hWnd);

            // Detaching after the call gives the two threads separate input queues again; the
            // SetForegroundWindow result is kept so the return reports that call, not the detach.
            AttachThreadInput(thisThread, foregroundThread, true);
            var result = SetForegroundWindow(hWnd);
            AttachThreadInput(thisThread, foregroundThread, false);
            return result;
        }
    }
}
