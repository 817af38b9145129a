using System;

namespace Universal.Common.Messages.Commands.Output
{
    /// <summary>
    /// An archive window closed, with the archive time it showed.
    /// </summary>
    public class ArchiveWindowCloseInfoCommand : WindowCloseInfoCommand
    {
        public ArchiveWindowCloseInfoCommand() : base(MessageCommands.ArchiveWindowCloseInfo)
        {
        }

        public DateTime Time { get; set; }
    }
}
