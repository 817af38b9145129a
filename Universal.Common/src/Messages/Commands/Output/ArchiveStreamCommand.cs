using System;
using Universal.BaseTypes.Enums;

namespace Universal.Common.Messages.Commands.Output
{
    /// <summary>
    /// A request about a camera's archive stream from StartTime, for the window WindowIndex that
    /// the answer goes back to.
    /// </summary>
    public abstract class ArchiveStreamCommand : OutputCommandBase
    {
        protected ArchiveStreamCommand(MessageCommands commands) : base(commands)
        {
        }

        public DateTime? StartTime { get; set; }
        public string RegistratorIP { get; set; }
        public DriverType Driver { get; set; }
        public int? CameraIndex { get; set; }
        public int? WindowIndex { get; set; }
        public string StreamID { get; set; }
    }
}
