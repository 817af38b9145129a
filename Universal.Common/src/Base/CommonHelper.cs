/*
 * Static helpers used by the video client. They cover a TCP reachability probe, an H.264 key-frame
 * test on a buffer's first start code, size and range checks, screen lookup by point, a
 * window-size test for using a substream, and a Base64 MD5 hash of text. The methods are
 * independent except SubstreamEnough, which finds its monitor through GetScreen.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using Universal.BaseTypes.Enums;

namespace Universal.Common.Base
{
    public static class CommonHelper
    {
        public static readonly int ArchiveWindowWidth = 840;
        public static readonly int ArchiveWindowHeight = 600;

        /// <summary>
        /// Starts an asynchronous TCP connect to port 4500 of the address and waits up to timeout
        /// milliseconds; the result is true only when the connect completes and EndConnect
        /// succeeds.
        /// </summary>
        public static bool Scan(string ip, int timeout)
        {
            try
            {
                IPEndPoint ep = new IPEndPoint(IPAddress.Parse(ip), 4500);
                Socket s = new Socket(ep.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                s.UseOnlyOverlappedIO = true;
                var r = s.BeginConnect(ep, null, s);
                // A timeout of 0 selects a default: 600 ms when the OS major version is above 5,
                // otherwise 1200 ms.
                if (timeout == 0)
                    timeout = Environment.OSVersion.Version.Major > 5 ? 600 : 1200;
                var result = false;
                // A refused connection also signals the handle, so EndConnect then throws and the
                // catch below turns it into false.
                if (r.AsyncWaitHandle.WaitOne(timeout))
                {
                    s.EndConnect(r);
                    s.Disconnect(false);
                    result = true;
                }

                s.Close();
                r.AsyncWaitHandle.Close();

                return result;
            }
            catch (Exception)
            {
                // Reached for a malformed ip from IPAddress.Parse as well as for a failed connect
                // from EndConnect.
                return false;
            }
        }

        //Check NAL header type 0x5 after the first start code
        public static bool IsH264IDRframe(byte[] buf)
        {
            //Support Case 00 00 00 01 and 00 00 01
            for (var idx = 0; idx + 4 < buf.Length; idx++)
            {
                // Only the first start code found decides: 00 00 01 65 gives 0x65 & 0x1f = 5 and
                // true, while 00 00 01 67 gives 7 and false. Buffers shorter than five bytes never
                // enter the loop and return false.
                if (buf[idx] == 0 && buf[idx + 1] == 0 && buf[idx + 2] == 1)
                {
                    //Case 00 00 01
                    if ((buf[idx + 3] & 0x1f) == 5)
                        return true;

                    return false;
                }
                // A four-byte code fails the three-byte test at this index because its third byte
                // is 0, so it is matched here instead.
                if (buf[idx] == 0 && buf[idx + 1] == 0 && buf[idx + 2] == 0 && buf[idx + 3] == 1)
                {
                    //Case 00 00 00 01
                    if ((buf[idx + 4] & 0x1f) == 5)
                        return true;

                    return false;
                }
            }
            return false;
        }

        public static bool SizeDiffMore(Size size1, Size size2, int treshold)
        {
            // Either axis alone is enough, and the difference must exceed the threshold: 100x100
            // against 105x100 with threshold 5 gives false.
            return Math.Abs(size1.Height - size2.Height) > treshold || Math.Abs(size1.Width - size2.Width) > treshold;
        }

        public static int BoundValue(int value, int min, int max)
        {
            // Clamps into [min, max], e.g. BoundValue(12, 0, 10) gives 10; the min test runs
            // first, so it wins when min exceeds max.
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;

        }

        //Get screen by point
        public static Screen GetScreen(int x, int y)
        {
            // Edges are inclusive, so a point on the border of two adjacent screens returns
            // whichever comes first in AllScreens; null when no screen contains the point.
            return Screen.AllScreens.FirstOrDefault(screen => screen.Bounds.Left <= x
                                    && screen.Bounds.Left + screen.Bounds.Width >= x
                                    && screen.Bounds.Top <= y
                                    && screen.Bounds.Top + screen.Bounds.Height >= y);
        }

        //Request substream if window is lesser size of monitor more than 1,5 (one and a half) times.
        public static bool SubstreamEnough(int left, int top, int width, int height)
        {
            //Get screen by point, otherwise get screen by middle of window
            var screen = GetScreen(left, top) ?? GetScreen(left + width / 2, top + height / 2);

            // Neither the top-left corner nor the window centre lies on any screen.
            if (screen == null)
                return false;

            // Division is in floating point: on a 1920x1080 screen the limits are 1280x720, so a
            // 1280x720 window gives true and a 1281x720 window false.
            if (width <= screen.Bounds.Width / 1.5 && height <= screen.Bounds.Height / 1.5)
                return true;

            return false;
        }

        public static string CryptData(string data)
        {
            // MD5 yields 16 bytes, so the Base64 text is always 24 characters; a null data makes
            // GetBytes throw.
            return Convert.ToBase64String(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(data)));
        }
    }
}
