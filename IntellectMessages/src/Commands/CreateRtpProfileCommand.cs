/*
 * Command of kind CreateRtpProfile, typed NoResponse, holding an address, credentials and a
 * driver. CommandParams is declared before them, but it is computed on read, so the order of
 * declaration has no effect.
 */
namespace IntellectMessages.Messages.Commands
{
    public class CreateRtpProfileCommand : InputCommandBase
    {
        public CreateRtpProfileCommand()
        {
            this.Commands = CommandsHelper.Commands.CreateRtpProfile;
            this.CommandType = CommandsHelper.CommandType.NoResponse;
        }

        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);

        public string RegistratorIP { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public CommandsHelper.Drivers Driver { get; set; }
    }
}
