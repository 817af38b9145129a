using System;
using Universal.BaseTypes.Enums;

namespace Universal.Common.Messages.Commands.Output
{
    /// <summary>
    /// Asks the sender for the recorded spans of a camera around StartTime, for window WindowIndex.
    /// </summary>
    public class GetArchiveIntervalsCommand : OutputCommandBase
    {
        public GetArchiveIntervalsCommand() : base(MessageCommands.GetArchiveIntervals)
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
