/*
 * Live-video counterpart of CloseViewWindowArhiveVideoCommand with the same five properties. It
 * sets the command kind CloseViewVideoWindow, whose word order differs from the class name, and
 * the type NoResponse.
 */
namespace IntellectMessages.Messages.Commands
{
    public class CloseViewWindowVideoCommand : InputCommandBase
    {
        public CloseViewWindowVideoCommand()
        {
            this.Commands = CommandsHelper.Commands.CloseViewVideoWindow;
            this.CommandType = CommandsHelper.CommandType.NoResponse;
        }

        /// <summary>
        /// Null means no index was given; any int, including 0, is a real camera index.
        /// </summary>
        public int? CameraIndex { get; set; }
        public string RegistratorIP { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public CommandsHelper.Drivers Driver { get; set; }
        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
    }
}
