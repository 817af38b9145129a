using Universal.BaseTypes.Enums;

namespace Universal.BaseTypes.Common
{
    /// <summary>
    /// The stream a window plays: its id and URL from the server, how it is carried, and the
    /// credentials and codec for a live stream.
    /// </summary>
    public class StreamInfo
    {
        public StreamInfo(string streamId, string url, StreamType type)
        {
            StreamID = streamId;
            Url = url;
            Type = type;
        }

        public string StreamID { get; }
        public string Url { get; }
        public StreamType Type { get; }
        public string Login { get; set; }
        public string Password { get; set; }
        public CodecType Codec { get; set; }
        public bool UseMainStream { get; set; }
    }
}
