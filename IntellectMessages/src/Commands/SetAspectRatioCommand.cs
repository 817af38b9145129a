/*
 * Command of kind SetAspectRatio, typed NoResponse. It carries an address, credentials, a driver
 * and a single AspectRatio flag, which is false unless it is set.
 */
namespace IntellectMessages.Messages.Commands
{
    public class SetAspectRatioCommand : InputCommandBase
    {
        public SetAspectRatioCommand()
        {
            this.Commands = CommandsHelper.Commands.SetAspectRatio;
            this.CommandType = CommandsHelper.CommandType.NoResponse;
        }

        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
        public string RegistratorIP { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }

        public bool AspectRatio { get; set; }
        public CommandsHelper.Drivers Driver { get; set; }
    }
}
