namespace IntellectGuiHost.Config.Common
{
    /// <summary>
    /// Driver name shown as message box title, and the limits of the settings tree: cameras per
    /// recorder, recorders and recognition servers per driver (8 recorders of 16 cameras fill
    /// UniversalClient's 128 channels).
    /// </summary>
    public static class DriverConst
    {
        public const string DriverName = "Intellect";
        public const int MaxDvrsCount = 8;
        public const int MaxRecognizeServersCount = 8;
        public const int MaxCamerasCount = 16;
    }
}
