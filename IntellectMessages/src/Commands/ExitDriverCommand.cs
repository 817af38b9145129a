/*
 * Command of kind ExitDriver, typed NeedResponse, with no properties of its own, so
 * GetDictionaryParam works on the bare instance.
 */
namespace IntellectMessages.Messages.Commands
{
    public class ExitDriverCommand : InputCommandBase
    {
        public ExitDriverCommand()
        {
            this.Commands = CommandsHelper.Commands.ExitDriver;
            this.CommandType = CommandsHelper.CommandType.NeedResponse;
        }

        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
    }
}
