namespace IntellectMessages.Messages.Commands
{
    /// <summary>
    /// A notification or answer from the client, read over the parameters it arrived with.
    /// </summary>
    public abstract class OutputCommandBase : CommandBase
    {
        public abstract CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        public override void DoWork()
        {
        }
    }
}
