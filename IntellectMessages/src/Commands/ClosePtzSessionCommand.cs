/*
 * Command of kind ClosePtzSession, typed NoResponse, aimed at one camera index on a registrator
 * address for a given driver, with an integer Speed.
 */
namespace IntellectMessages.Messages.Commands
{
    public class ClosePtzSessionCommand : InputCommandBase
    {
        public ClosePtzSessionCommand()
        {
            this.Commands = CommandsHelper.Commands.ClosePtzSession;
            this.CommandType = CommandsHelper.CommandType.NoResponse;
        }

        /// <summary>
        /// Nullable, so an unset index stays null and is kept apart from camera 0.
        /// </summary>
        public int? CameraIndex { get; set; }

        public int Speed { get; set; }
        
        public string RegistratorIP { get; set; }

        public CommandsHelper.Drivers Driver { get; set; }
        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
    }
}
