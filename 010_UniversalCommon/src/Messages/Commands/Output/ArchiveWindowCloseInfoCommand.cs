using System;

namespace Universal.Common.Messages.Commands.Output
{
    /// <summary>
    /// An archive window closed, with its place and archive time for the sender to restore it.
    /// </summary>
    public class ArchiveWindowCloseInfoCommand : OutputCommandBase
    {
        public ArchiveWindowCloseInfoCommand() : base(MessageCommands.ArchiveWindowCloseInfo)
        {
        }

        public int? CameraIndex { get; set; }
        public string CameraId { get; set; }
        public double CoordinateX { get; set; }
        public double CoordinateY { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public string RegistratorIP { get; set; }
        public DateTime Time { get; set; }
        public bool RememberWindow { get; set; }
    }
}
