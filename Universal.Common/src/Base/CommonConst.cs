/*
 * Builds fixed file-system locations for settings. They cover a shared data folder and a
 * per-client folder under the user's local application data, plus the window settings file in the
 * shared folder and beside the running program.
 */
using System;
using System.IO;

namespace Universal.Common.Base
{
    public class CommonConst
    {
        public static readonly string AppLocalDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        /// <summary>
        /// Static field initializers run top to bottom, so this field must stay above every field
        /// that combines it; moved below them, those fields would see null and Path.Combine would
        /// throw.
        /// </summary>
        public static readonly string CommonDataDir = Path.Combine(AppLocalDir, "TelnoLio", "Bastion2", "Video", "Common");
        /// <summary>
        /// ClientProcessName is a property rather than a field, so its value is already available
        /// here despite being declared further down.
        /// </summary>
        public static readonly string ClientDataDir = Path.Combine(AppLocalDir, "TelnoLio", "Video", ClientProcessName); ///For settings
        public static readonly string SplSrcFilePath = Path.Combine(CommonDataDir, "PolyscreenSettings.xml");

        public static readonly string ManualPolyscreenFileName = "WindowSettings.xml";
        public static readonly string ManualPolyscreenRestorePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ManualPolyscreenFileName);

        public static readonly string ManualPolyscreenFPath = Path.Combine(CommonDataDir, ManualPolyscreenFileName);
        internal static string ClientProcessName => "UniversalClient";
    }
}
