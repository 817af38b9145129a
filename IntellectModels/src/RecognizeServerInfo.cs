/*
 * Connection state and endpoint, host and port, of a recognition server.
 */
namespace IntellectModels
{
    public class RecognizeServerInfo
    {
        public bool Connected { get; set; }
        public string HostName { get; set; }
        public int Port { get; set; }
    }
}
