/*
 * Command of kind Connect, typed NeedResponse. It carries an address, login, password, ports, a
 * URL path and a driver, and CommandParams is rebuilt from them on every read.
 */
namespace IntellectMessages.Messages.Commands
{
    public class ConnectCommand : InputCommandBase
    {
        public ConnectCommand()
        {
            this.Commands = CommandsHelper.Commands.Connect;
            this.CommandType = CommandsHelper.CommandType.NeedResponse;
        }

        public string RegistratorIP { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Both ports are nullable, so a port that was never set stays null instead of 0.
        /// </summary>
        public int? Port { get; set; }
        public int? RtspPort { get; set; }
        public string UrlPath { get; set; }
        public CommandsHelper.Drivers Driver { get; set; }

        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
    }
}
