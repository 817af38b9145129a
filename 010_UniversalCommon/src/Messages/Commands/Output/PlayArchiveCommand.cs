using System;
using Universal.BaseTypes.Enums;

namespace Universal.Common.Messages.Commands.Output
{
    /// <summary>
    /// Asks the sender to play a camera's archive stream from StartTime in window WindowIndex.
    /// </summary>
    public class PlayArchiveCommand : OutputCommandBase
    {
        public PlayArchiveCommand() : base(MessageCommands.PlayArchiveVideo)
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
