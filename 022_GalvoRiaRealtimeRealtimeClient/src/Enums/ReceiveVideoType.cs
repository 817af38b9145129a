namespace GalvoRia.Realtime.RealtimeClient.Enums
{
    /// <summary>
    /// Transport used to receive camera video; MUDP builds multicast addresses, and RTP_TCP adds
    /// "?transport=tcp".
    /// </summary>
    public enum ReceiveVideoType
    {
        RVN,
        MUDP,
        RTP_TCP,
    }
}
