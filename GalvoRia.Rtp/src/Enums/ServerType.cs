/*
 * Enumerates two server kinds, Live and Archive, with default values zero and one.
 */
namespace GalvoRia.Rtp.Enums
{
    public enum ServerType
    {
        Live,
        Archive
    };

}
