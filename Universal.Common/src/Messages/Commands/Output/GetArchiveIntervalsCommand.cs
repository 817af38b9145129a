namespace Universal.Common.Messages.Commands.Output
{
    /// <summary>
    /// Asks the sender for the recorded spans of a camera around StartTime.
    /// </summary>
    public class GetArchiveIntervalsCommand : ArchiveStreamCommand
    {
        public GetArchiveIntervalsCommand() : base(MessageCommands.GetArchiveIntervals)
        {
        }
    }
}
