using System;
using Universal.BaseTypes.Enums;

namespace Universal.Common.Messages.Commands.Output
{
    /// <summary>
    /// Asks the sender for a fresh archive stream of a camera from StartTime, for window WindowIndex.
    /// </summary>
    public class QueryRestartArchiveVideoCommand : OutputCommandBase
    {
        public QueryRestartArchiveVideoCommand() : base(MessageCommands.QueryRestartArchiveVideo)
        {
        }

        public string RegistratorIP { get; set; }
        public DriverType Driver { get; set; }
        public int? CameraIndex { get; set; }
        public string StreamID { get; set; }
        public DateTime? StartTime { get; set; }
        public int? WindowIndex { get; set; }
    }
}
