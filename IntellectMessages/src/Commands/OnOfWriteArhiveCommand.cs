/*
 * Command of kind OnOfWriteArhive, typed NeedResponse. It carries a camera index, address,
 * credentials, driver and an IsOn switch.
 */
namespace IntellectMessages.Messages.Commands
{
    public class OnOfWriteArhiveCommand : InputCommandBase
    {
        public OnOfWriteArhiveCommand()
        {
            this.Commands = CommandsHelper.Commands.OnOfWriteArhive;
            this.CommandType = CommandsHelper.CommandType.NeedResponse;
        }
        public int? CameraIndex { get; set; }
        public string RegistratorIP { get; set; }
        public string Login { get; set; }
        /// <summary>
        /// A plain bool, so a command built without setting it sends false.
        /// </summary>
        public bool IsOn { get; set; }
        public string Password { get; set; }
        public CommandsHelper.Drivers Driver { get; set; }
        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
    }
}
