/*
 * Command of kind GetRegistratorInfo, typed NeedResponse. It carries an address, credentials, an
 * optional port, an optional message id and a driver.
 */
namespace IntellectMessages.Messages.Commands
{
    public class GetRegistratorInfoCommand : InputCommandBase
    {
        public GetRegistratorInfoCommand()
        {
            this.Commands = CommandsHelper.Commands.GetRegistratorInfo;
            this.CommandType = CommandsHelper.CommandType.NeedResponse;
        }

        public string RegistratorIP { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public int? Port { get; set; }
        /// <summary>
        /// A nullable long, wider than the uint IDs on MessageBase and MessageCore.
        /// </summary>
        public long? MsgId { get; set; }
        public CommandsHelper.Drivers Driver { get; set; }
        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
    }
}
