/*
 * Command of kind SetDateTime, typed NeedResponse. It carries only a registrator address and a
 * driver; no date or time value is among its properties.
 */
namespace IntellectMessages.Messages.Commands
{
    public class SetDateTimeCommand : InputCommandBase
    {
        public SetDateTimeCommand()
        {
            this.Commands = CommandsHelper.Commands.SetDateTime;
            this.CommandType = CommandsHelper.CommandType.NeedResponse;
        }

        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);

        public string RegistratorIP { get; set; }
        public CommandsHelper.Drivers Driver { get; set; }
    }
}
