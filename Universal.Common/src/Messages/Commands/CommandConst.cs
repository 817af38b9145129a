/*
 * Names the keys under which command parameters travel, so that writers and readers of the
 * parameter dictionaries use one spelling. Each value is the key string as it appears in a
 * message, and each constant's name equals its value except RegistratorIp.
 */
namespace Universal.Common.Messages.Commands
{
    /// <summary>
    /// Parameter keys as the sending side names them.
    /// </summary>
    public static class CommandConst
    {
        /// <summary>
        /// The one constant whose name and value differ in case: the value ends in IP, like
        /// ArchiveStreamCommand's RegistratorIP property.
        /// </summary>
        public const string RegistratorIp = "RegistratorIP";
        public const string Driver = "Driver";
        public const string CameraIndex = "CameraIndex";
        public const string CameraId = "CameraId";
        public const string UseStringId = "UseStringId";
        public const string TypeAnswer = "TypeAnswer";
        public const string Login = "Login";
        public const string Password = "Password";
        public const string Port = "Port";
        public const string Index = "Index";
        public const string Visible = "Visible";
        public const string RememberWindows = "RememberWindows";
        public const string IsSignalLost = "IsSignalLost";
        /// <summary>
        /// Carries a PtzCommand number, 0 to 10, as that enum's summary describes.
        /// </summary>
        public const string PtzControl = "PtzControl";
        public const string Speed = "Speed";
        public const string Rows = "Rows";
        public const string Columns = "Columns";
        public const string MonitorNumber = "MonitorNumber";
        public const string Vertical = "Vertical";
        public const string Horizontal = "Horizontal";
        public const string WindPercent = "WindPercent";
        public const string AutoArrangeEnabled = "AutoArrangeEnabled";
        public const string TimeLimit = "TimeLimit";
        public const string OnTop = "OnTop";
        public const string AspectRatio = "AspectRatio";
        public const string ScreenNumberMaximized = "ScreenNumberMaximized";
        public const string SettingsFile = "SettingsFile";
    }
}
