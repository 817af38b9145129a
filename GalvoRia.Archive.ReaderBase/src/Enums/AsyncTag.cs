namespace GalvoRia.Archive.ReaderBase.Enums
{
    /// <summary>
    /// Notices the reader service sends unasked on a kept connection, in the reply status range
    /// above ReaderTag.Last; Disconnected has the number of the realtime Tag.ServerNotConnected.
    /// </summary>
    public enum AsyncTag
    {
        Disconnected = 250
    }
}
