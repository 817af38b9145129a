namespace Universal.Common.Messages.Commands.Output
{
    /// <summary>
    /// Asks the sender to play a camera's archive stream from StartTime.
    /// </summary>
    public class PlayArchiveCommand : ArchiveStreamCommand
    {
        public PlayArchiveCommand() : base(MessageCommands.PlayArchiveVideo)
        {
        }
    }
}
