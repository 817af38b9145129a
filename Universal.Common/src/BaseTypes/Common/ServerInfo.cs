namespace Universal.BaseTypes.Common
{
    /// <summary>
    /// Server details a driver can query before connecting; what they hold is the driver's.
    /// </summary>
    public class ServerInfo
    {
    }
}
