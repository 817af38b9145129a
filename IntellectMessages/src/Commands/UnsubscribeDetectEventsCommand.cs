/*
 * Command of kind UnsubscribeDetectEvents, typed NeedResponse. It mirrors
 * SubscribeDetectEventsCommand with the same three event flags.
 */
namespace IntellectMessages.Messages.Commands
{
    public class UnsubscribeDetectEventsCommand : InputCommandBase
    {
        public UnsubscribeDetectEventsCommand()
        {
            this.Commands = CommandsHelper.Commands.UnsubscribeDetectEvents;
            this.CommandType = CommandsHelper.CommandType.NeedResponse;
        }

        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
        public int? CameraIndex { get; set; }
        /// <summary>
        /// Present here but not on the subscribe command, so a camera can be named as well as
        /// indexed.
        /// </summary>
        public string CameraName { get; set; }
        public string RegistratorIP { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public CommandsHelper.Drivers Driver { get; set; }
        public bool Analytics { get; set; }
        public bool MotionDetect { get; set; }
        public bool SignalChanged { get; set; }
    }
}
