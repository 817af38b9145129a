/*
 * Command of kind Disconnect, typed NeedResponse, naming only a registrator address and a driver
 * for CommandsHelper.GetDictionaryParam.
 */
namespace IntellectMessages.Messages.Commands
{
    public class DisconnectCommand : InputCommandBase
    {
        public DisconnectCommand()
        {
            this.Commands = CommandsHelper.Commands.Disconnect;
            this.CommandType = CommandsHelper.CommandType.NeedResponse;
        }

        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);


        public string RegistratorIP { get; set; }
        public CommandsHelper.Drivers Driver { get; set; }
    }
}
