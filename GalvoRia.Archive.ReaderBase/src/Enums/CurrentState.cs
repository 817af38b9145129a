namespace GalvoRia.Archive.ReaderBase.Enums
{
    /// <summary>
    /// Playback state.
    /// </summary>
    public enum CurrentState
    {
        Play,
        Stop,
        Pause,
        /// <summary>
        /// The reader's play worker is not running or has no position yet.
        /// </summary>
        PlayError,
        /// <summary>
        /// A render window showing live video rather than archive.
        /// </summary>
        Real
    }
}
