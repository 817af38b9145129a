/*
 * Command of kind GetServerDateTime, typed NeedResponse. It names only a driver and a registrator
 * address, declared on either side of CommandParams, which is computed on read.
 */
namespace IntellectMessages.Messages.Commands
{
    public class GetServerDateTimeCommand : InputCommandBase
    {
        public GetServerDateTimeCommand()
        {
            this.Commands = CommandsHelper.Commands.GetServerDateTime;
            this.CommandType = CommandsHelper.CommandType.NeedResponse;
        }

        public CommandsHelper.Drivers Driver { get; set; }

        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
        
        public string RegistratorIP { get; set; }
    }
}
