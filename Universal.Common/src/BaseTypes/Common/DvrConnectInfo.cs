using Universal.BaseTypes.Enums;

namespace Universal.BaseTypes.Common
{
    /// <summary>
    /// Where and as whom a recorder is connected.
    /// </summary>
    public class DvrConnectInfo
    {
        public string Ip { get; set; }
        public int Port { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public DriverType DriverType { get; set; }
    }
}
