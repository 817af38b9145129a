/*
 * Command of kind CloseViewWindowArhiveVideo, typed NoResponse. It carries a camera index, a
 * registrator address, login, password and driver, all gathered into CommandParams on each read.
 */
namespace IntellectMessages.Messages.Commands
{
    public class CloseViewWindowArhiveVideoCommand : InputCommandBase
    {
        public CloseViewWindowArhiveVideoCommand()
        {
            this.Commands = CommandsHelper.Commands.CloseViewWindowArhiveVideo;
            this.CommandType = CommandsHelper.CommandType.NoResponse;
        }

        public int? CameraIndex { get; set; }
        public string RegistratorIP { get; set; }
        public string Login { get; set; }
        /// <summary>
        /// Login and Password go into CommandParams with the rest, so they appear in the XML that
        /// MessageCore writes.
        /// </summary>
        public string Password { get; set; }
        public CommandsHelper.Drivers Driver { get; set; }
        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
    }
}
