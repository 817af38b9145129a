namespace Universal.Common.Messages.Commands.Output
{
    /// <summary>
    /// Asks the sender for a fresh archive stream of a camera from StartTime.
    /// </summary>
    public class QueryRestartArchiveVideoCommand : ArchiveStreamCommand
    {
        public QueryRestartArchiveVideoCommand() : base(MessageCommands.QueryRestartArchiveVideo)
        {
        }
    }
}
