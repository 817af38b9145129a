namespace Universal.BaseTypes.Common
{
    /// <summary>
    /// A frame an RTSP client module received; what it carries is the module's.
    /// </summary>
    public class FrameInfo
    {
    }
}
