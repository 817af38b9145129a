/*
 * Gives the archive restart and set-intervals commands as int constants, cast from their
 * MessageCommands values, for comparing incoming command numbers.
 */
namespace Universal.Common.Messages.Commands.Input.Archive
{
    /// <summary>
    /// Archive video commands by number.
    /// </summary>
    public static class ArchiveInput2Commands
    {
        public const int COMMAND_ARCHIVE_RESTART = (int)MessageCommands.RestartArchiveVideo;
        public const int COMMAND_ARCHIVE_SET_INTERVALS = (int)MessageCommands.SetArchiveIntervals;
    }
}
