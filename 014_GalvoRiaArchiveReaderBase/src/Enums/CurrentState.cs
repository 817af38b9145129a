namespace GalvoRia.Archive.ReaderBase.Enums
{
    /// <summary>
    /// Playback state.
    /// </summary>
    public enum CurrentState
    {
        Play,
        Stop,
        Pause
    }
}
