using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Management;
using ESProm.Addons.NDebug.Common;

namespace Intellect.Common
{
    public static class Utils
    {
        /// <summary>
        /// Writes to the host's debug console.
        /// </summary>
        public static void SendDebugMessage(string message, NDebugColor color = NDebugColor.Black)
        {
            NDebugConsole.Write(message, color);
        }

        /// <summary>
        /// Four dot-separated integers, each below 256, as the settings window checks them.
        /// </summary>
        public static bool CheckIp(string address)
        {
            var parts = address?.Split('.');
            return parts?.Length == 4 && parts.All(x => int.TryParse(x, out var n) && n < 256);
        }

        /// <summary>
        /// The process's command line, or null when it cannot be read.
        /// </summary>
        public static string GetCommandLineWmi(Process process)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher($"SELECT CommandLine FROM Win32_Process WHERE ProcessId = {process.Id}"))
                using (var objects = searcher.Get())
                    return objects.Cast<ManagementBaseObject>().FirstOrDefault()?["CommandLine"]?.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Encodes the image again as JPEG with the given quality (0-100).
        /// </summary>
        public static byte[] ResizeJpeg(byte[] image, int quality)
        {
            using (var input = new MemoryStream(image))
            using (var bitmap = Image.FromStream(input))
            using (var output = new MemoryStream())
            using (var parameters = new EncoderParameters(1))
            {
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                bitmap.Save(output, ImageCodecInfo.GetImageEncoders().First(x => x.FormatID == ImageFormat.Jpeg.Guid), parameters);
                return output.ToArray();
            }
        }
    }
}
