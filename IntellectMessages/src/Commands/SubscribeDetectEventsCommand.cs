/*
 * Command of kind SubscribeDetectEvents, typed NeedResponse. It targets a camera on an address
 * with credentials and a driver.
 */
namespace IntellectMessages.Messages.Commands
{
    public class SubscribeDetectEventsCommand : InputCommandBase
    {
        public SubscribeDetectEventsCommand()
        {
            this.Commands = CommandsHelper.Commands.SubscribeDetectEvents;
            this.CommandType = CommandsHelper.CommandType.NeedResponse;
        }

        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
        public int? CameraIndex { get; set; }
        public string RegistratorIP { get; set; }
        public string Login { get; set; }
        /// <summary>
        /// Three independent flags pick which event groups to subscribe; each is false unless set.
        /// </summary>
        public bool Analytics { get; set; }
        public bool SignalChanged { get; set; }
        public bool MotionDetect { get; set; }
        public string Password { get; set; }
        public CommandsHelper.Drivers Driver { get; set; }
    }
}
