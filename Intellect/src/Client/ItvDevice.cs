namespace Intellect.Client
{
    /// <summary>
    /// One object of the server's configuration list (web2/secure/configuration), read from JSON.
    /// </summary>
    public class ItvDevice
    {
        public string type { get; set; }
        public string name { get; set; }
        public string extId { get; set; }
        public string telemetryId { get; set; }
        public State state { get; set; }
    }
}
