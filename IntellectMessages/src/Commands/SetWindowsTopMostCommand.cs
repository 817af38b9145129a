/*
 * Command of kind SetWindowsTopMost, typed NoResponse, holding an address, credentials, a driver
 * and a topmost flag.
 */
namespace IntellectMessages.Messages.Commands
{
    public class SetWindowsTopMostCommand : InputCommandBase
    {
        public SetWindowsTopMostCommand()
        {
            this.Commands = CommandsHelper.Commands.SetWindowsTopMost;
            this.CommandType = CommandsHelper.CommandType.NoResponse;
        }

        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
        public string RegistratorIP { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Spelled in lower case, onTop, while ApplyPolyscreenSettingsCommand uses OnTop.
        /// </summary>
        public bool onTop { get; set; }
        public CommandsHelper.Drivers Driver { get; set; }
    }
}
