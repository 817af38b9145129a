/*
 * Command of kind SetSignalLostMsg, which differs from the class name, typed NoResponse.
 */
namespace IntellectMessages.Messages.Commands
{
    public class SetSignalLostWindowCommand : InputCommandBase
    {
        public SetSignalLostWindowCommand()
        {
            this.Commands = CommandsHelper.Commands.SetSignalLostMsg;
            this.CommandType = CommandsHelper.CommandType.NoResponse;
        }

        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
        public string RegistratorIP { get; set; }
        public CommandsHelper.Drivers Driver { get; set; }
        /// <summary>
        /// A plain int here, unlike the nullable CameraIndex on most commands, so an unset value
        /// goes out as 0.
        /// </summary>
        public int CameraIndex { get; set; }
        public bool IsSignalLost { get; set; }
    }
}
