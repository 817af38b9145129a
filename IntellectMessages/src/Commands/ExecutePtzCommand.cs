/*
 * Command of kind ExecutePtzCommand, typed NoResponse, that sends one PtzCommand value with a
 * Speed to a nullable camera index on a registrator address for a driver.
 */
namespace IntellectMessages.Messages.Commands
{
    public class ExecutePtzCommand : InputCommandBase
    {
        public ExecutePtzCommand()
        {
            this.Commands = CommandsHelper.Commands.ExecutePtzCommand;
            this.CommandType = CommandsHelper.CommandType.NoResponse;
        }

        public int? CameraIndex { get; set; }

        public int Speed { get; set; }
        
        public string RegistratorIP { get; set; }

        /// <summary>
        /// Picks the movement from CommandsHelper.PtzCommand; Speed travels with it in the same
        /// parameter set.
        /// </summary>
        public CommandsHelper.PtzCommand PtzControl { get; set; }
        public CommandsHelper.Drivers Driver { get; set; }
        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
    }
}
