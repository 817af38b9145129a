namespace Universal.BaseTypes.Common
{
    /// <summary>
    /// A recorded span of a camera's archive: the sending side's type, so the list it writes in
    /// ArchiveIntervalsList reads back here.
    /// </summary>
    public class ArchiveInterval : IntellectMessages.Messages.Commands.ArchiveInterval
    {
    }
}
