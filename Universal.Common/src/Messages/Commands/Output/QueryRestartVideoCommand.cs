using Universal.BaseTypes.Enums;

namespace Universal.Common.Messages.Commands.Output
{
    /// <summary>
    /// Asks the sender for a fresh live stream of a camera.
    /// </summary>
    public class QueryRestartVideoCommand : OutputCommandBase
    {
        public QueryRestartVideoCommand() : base(MessageCommands.QueryRestartVideo)
        {
        }

        public string RegistratorIP { get; set; }
        public DriverType Driver { get; set; }
        public int? CameraIndex { get; set; }
        public string StreamID { get; set; }
    }
}
