/*
 * Command of kind HideVideoWindow, typed NoResponse. It names a camera, address, credentials,
 * driver and an integer window type.
 */
namespace IntellectMessages.Messages.Commands
{
    public class HideVideoWindowCommand : InputCommandBase
    {
        public HideVideoWindowCommand()
        {
            this.Commands = CommandsHelper.Commands.HideVideoWindow;
            this.CommandType = CommandsHelper.CommandType.NoResponse;
        }

        public int? CameraIndex { get; set; }
        public string RegistratorIP { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// A plain int, unlike the nullable CameraIndex, so an unset window type goes out as 0.
        /// </summary>
        public int TypeofWindow { get; set; }
        public CommandsHelper.Drivers Driver { get; set; }
        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
    }
}
