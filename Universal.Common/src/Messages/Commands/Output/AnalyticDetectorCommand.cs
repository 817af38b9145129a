/*
 * Carries one analytics event of a camera as the AnalyticDetector command; its fields are nullable
 * or strings, so any left unset stay null.
 */
using System;

namespace Universal.Common.Messages.Commands.Output
{
    /// <summary>
    /// An analytics event of a camera.
    /// </summary>
    public class AnalyticDetectorCommand : OutputCommandBase
    {
        public AnalyticDetectorCommand() : base(MessageCommands.AnalyticDetector)
        {
        }

        public int? CameraIndex { get; set; }
        public DateTime? Time { get; set; }
        public string Data { get; set; }
        public string RegistratorIP { get; set; }
        public int? EventType { get; set; }
    }
}
