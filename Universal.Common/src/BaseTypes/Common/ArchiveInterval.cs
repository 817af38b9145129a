using System;

namespace Universal.BaseTypes.Common
{
    /// <summary>
    /// A recorded span of a camera's archive, in the XML form of the sending side's
    /// ArchiveInterval (a subclass of it would share its XML type name, which XmlSerializer
    /// refuses), so the list the sender writes in ArchiveIntervalsList reads back here.
    /// </summary>
    public class ArchiveInterval
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
