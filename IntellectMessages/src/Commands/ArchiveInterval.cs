using System;

namespace IntellectMessages.Messages.Commands
{
    /// <summary>
    /// One recorded span of a camera's archive, sent as XML in ArchiveIntervalsList.
    /// </summary>
    public class ArchiveInterval
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
