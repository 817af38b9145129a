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
        /// <summary>
        /// The client's names for the three transports of its TransportProtocol setting.
        /// </summary>
        Utp = RVN,
        Io = MUDP,
        Tcp = RTP_TCP,
        /// <summary>
        /// What a channel receives rather than how: full video (a recognition channel), or audio.
        /// </summary>
        Full = 3,
        Audio = 4,
    }
}
