/*
 * Command of kind CloseAllDriverWindows, typed NoResponse. It has no device address or credentials
 * and carries only a driver, an answer type and a RememberWindows flag, which
 * CommandsHelper.GetDictionaryParam turns into parameters.
 */
namespace IntellectMessages.Messages.Commands
{
    public class CloseAllDriverWindowsCommand : InputCommandBase
    {
        public CloseAllDriverWindowsCommand()
        {
            this.Commands = CommandsHelper.Commands.CloseAllDriverWindows;
            this.CommandType = CommandsHelper.CommandType.NoResponse;
        }

        public CommandsHelper.Drivers Driver { get; set; }
        public CommandsHelper.MsgTypeAnswer TypeAnswer { get; set; }
        public bool RememberWindows { get; set; }

        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
    }
}
