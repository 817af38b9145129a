using System;
using System.IO;
using static IntellectMessages.CommandsHelper;

namespace Intellect.Common
{
    /// <summary>
    /// The driver's identity in the host, its licence ids, and where UniversalClient is found. The
    /// pipe names, the client's process name and argument and the common data folder are the ones
    /// UniversalClient uses.
    /// </summary>
    public static class DriverConst
    {
        public const int DriverId = 77;
        public const string DriverName = "Intellect";
        public const string DriverShortName = "Intellect";
        public const string ActionListName = "Intellect";
        public const Drivers DriverType = Drivers.Intellect;

        public const uint CamLicenseId = 301;
        public const uint ZenitCamLicenseId = 302;
        public const uint AnalyticLicenseId = 303;

        public const string UniversalClientPipeName = "UniversalClient.Pipe";
        public const string UniversalHostPipeName = "UniversalClientHost.Pipe";
        public const string ClientProcessName = "UniversalClient";
        public const string ClientArgsHost = "-DriverHost";
        public const string ClientArgsNormal = "";
        public const string StartUcMutexName = @"Global\IntellectStartUniversalClient";

        /// <summary>UniversalClient is installed beside the driver.</summary>
        public static readonly string ClientDir = Path.GetDirectoryName(typeof(DriverConst).Assembly.Location);
        public static readonly string ClientFullPath = Path.Combine(ClientDir, ClientProcessName + ".exe");

        public static readonly string CommonDataDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TelnoLio", "Bastion2", "Video", "Common");
        public static readonly string SplSrcFilePath = Path.Combine(CommonDataDir, "PolyscreenSettings.xml");
    }
}
