/*
 * Command of kind RestartVideo, typed NeedResponse. It carries an address, a nullable camera
 * index, a live URL, a stream id, a stream type and a driver.
 */
namespace IntellectMessages.Messages.Commands
{
    public class RestartVideoCommand : InputCommandBase
    {
        public RestartVideoCommand()
        {
            this.Commands = CommandsHelper.Commands.RestartVideo;
            this.CommandType = CommandsHelper.CommandType.NeedResponse;
        }

        public string RegistratorIP { get; set; }
        public int? CameraIndex { get; set; }
        public string LiveUrl { get; set; }
        public string StreamID { get; set; }
        /// <summary>
        /// An enum, so it always holds a value; when left unset it is the enum's zero value.
        /// </summary>
        public CommandsHelper.StreamType StreamVideoType { get; set; }

        public CommandsHelper.Drivers Driver { get; set; }
        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
    }
}
