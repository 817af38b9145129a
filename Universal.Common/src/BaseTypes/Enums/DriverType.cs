namespace Universal.BaseTypes.Enums
{
    /// <summary>
    /// Video system a camera or recorder belongs to. Travels on the wire as the "Driver" integer,
    /// so the numbers follow the sending side's Drivers enum (GalvoRia 0 ... Intellect 4, Qnap 5).
    /// The Intellect driver is named BASTION by its module and IntellectPultControl by the MSMQ
    /// queue list, and SMOTRETCH and reg are the recorders whose logins the motion report and the
    /// marker window look up for their GalvoRia archive readers: the GalvoRia-B servers, the
    /// registered recorder driver of the GalvoRia family (GalvoRia itself has no module).
    /// </summary>
    public enum DriverType
    {
        None = -1,
        GalvoRia = 0,
        SMOTRETCH = GalvoRiaB,
        reg = GalvoRiaB,
        Domination = 1,
        AxxonNext = 2,
        Trassir = 3,
        BASTION = 4,
        IntellectPultControl = BASTION,
        GalvoRiaB = 6,
        Avigilon = 7,
        FileReader = 8,
        Interpix = 9
    }
}
