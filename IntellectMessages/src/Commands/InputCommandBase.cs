namespace IntellectMessages.Messages.Commands
{
    /// <summary>
    /// A command sent to the client: its parameters are read from the command's own properties.
    /// </summary>
    public abstract class InputCommandBase : CommandBase
    {
        public abstract CommandParamsDictionary<string, object> CommandParams { get; }

        /// <summary>
        /// The sending side only builds the command; the client does the work.
        /// </summary>
        public override void DoWork()
        {
        }
    }
}
