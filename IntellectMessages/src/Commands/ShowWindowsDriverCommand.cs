/*
 * Command of kind ShowDriverWindows, which differs from the class name, typed NoResponse. It
 * carries a Visible flag, a driver and an answer type, with no address.
 */
namespace IntellectMessages.Messages.Commands
{
    public class ShowWindowsDriverCommand : InputCommandBase
    {
        public ShowWindowsDriverCommand()
        {
            this.Commands = CommandsHelper.Commands.ShowDriverWindows;
            this.CommandType = CommandsHelper.CommandType.NoResponse;
        }

        public bool Visible { get; set; }
        public CommandsHelper.Drivers Driver { get; set; }
        public CommandsHelper.MsgTypeAnswer TypeAnswer { get; set; }
        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
    }
}
