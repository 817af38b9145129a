namespace Universal.BaseTypes.Enums
{
    /// <summary>
    /// Live stream protocol, sent as "StreamVideoType"; the sending side names 1 HTTP, which
    /// carries MJPEG.
    /// </summary>
    public enum StreamType
    {
        Rtsp = 0,
        Mjpeg = 1
    }
}
