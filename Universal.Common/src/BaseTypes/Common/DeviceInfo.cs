using Universal.BaseTypes.Enums;

namespace Universal.BaseTypes.Common
{
    /// <summary>
    /// A camera as a driver creates it: its recorder address, channel index or string id, and
    /// credentials.
    /// </summary>
    public class DeviceInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int Index { get; set; }
        public string Ip { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public DriverType Driver { get; set; }
    }
}
