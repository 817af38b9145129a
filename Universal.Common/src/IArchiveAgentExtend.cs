/*
 * Lets an archive agent report its supported archive features through GetSupportInfo.
 */
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;
using Universal.Common.ChannelScreens;
using GalvoRia.Archive.ReaderClient;

namespace Universal.Common
{
    public interface IArchiveAgentExtend
    {
        ArchiveSupportInfo GetSupportInfo();
    }
}
