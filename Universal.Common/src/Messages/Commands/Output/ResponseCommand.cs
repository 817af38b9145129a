using Universal.BaseTypes.Enums;

namespace Universal.Common.Messages.Commands.Output
{
    /// <summary>
    /// Result of a processed command; TypeAnswer tells the sender whether it waited for it.
    /// </summary>
    public class ResponseCommand : OutputCommandBase
    {
        public ResponseCommand() : base(MessageCommands.ResponseCommand)
        {
        }

        public string RegistratorIP { get; set; }
        public bool? Result { get; set; }
        public string Error { get; set; }
        public DriverType Driver { get; set; }
        public MsgTypeAnswer TypeAnswer { get; set; }
    }
}
