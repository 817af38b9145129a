/*
 * Command of kind GoToPresetPtzControl, typed NoResponse. It carries an address, a camera index,
 * credentials, a preset number and a driver.
 */
namespace IntellectMessages.Messages.Commands
{
    public class GoToPresetPtzControlCommand : InputCommandBase
    {
        public GoToPresetPtzControlCommand()
        {
            this.Commands = CommandsHelper.Commands.GoToPresetPtzControl;
            this.CommandType = CommandsHelper.CommandType.NoResponse;
        }

        public string RegistratorIP { get; set; }
        public int? CameraIndex { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Nullable, so an unset preset stays null and is kept apart from preset 0.
        /// </summary>
        public int? PresetNum { get; set; }
        public CommandsHelper.Drivers Driver { get; set; }
        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
    }
}
