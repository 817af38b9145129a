namespace Universal.Common.Messages.Commands.Output
{
    /// <summary>
    /// A live window closed.
    /// </summary>
    public class LiveWindowCloseInfoCommand : WindowCloseInfoCommand
    {
        public LiveWindowCloseInfoCommand() : base(MessageCommands.LiveWindowCloseInfo)
        {
        }
    }
}
