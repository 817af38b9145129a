/*
 * Port numbers per service; each retranslator port is its direct port plus one.
 */
namespace GalvoRia.BaseClient.Enums
{
    public enum ControlPort
    {
        RealTime = 4500,
        RetranslatorRealTime = 4501,
        Reader = 4600,
        RetranslatorReader = 4601,
        PTZ = 4700,
        Writer = 4800,
        Scheduler = 4900
    }
}
