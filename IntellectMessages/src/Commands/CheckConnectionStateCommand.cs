/*
 * Command of kind CheckConnectionState, typed NeedResponse, that names one registrator address and
 * driver. Its parameter dictionary is built from these properties by
 * CommandsHelper.GetDictionaryParam each time it is read.
 */
using IntellectMessages.Messages.Commands;

namespace IntellectMessages.Messages.Commands
{
    public class CheckConnectionStateCommand : InputCommandBase
    {
        public CheckConnectionStateCommand()
        {
            this.Commands = CommandsHelper.Commands.CheckConnectionState;
            this.CommandType = CommandsHelper.CommandType.NeedResponse;
        }

        public string RegistratorIP { get; set; }
        public CommandsHelper.Drivers Driver { get; set; }
        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
    }
}
