namespace Universal.Common.Messages.Commands.Input.Archive
{
    /// <summary>
    /// The archive window close command by number.
    /// </summary>
    public static class CloseDisplayArchiveParams
    {
        public const int COMMAND_ARCHIVE_CLOSE_DISPLAY = (int)MessageCommands.CloseViewWindowArhiveVideo;
    }
}
