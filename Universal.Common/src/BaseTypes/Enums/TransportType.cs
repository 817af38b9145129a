namespace Universal.BaseTypes.Enums
{
    /// <summary>
    /// How a driver's messages reach the client. MSMQ and Msmq are one queue transport; RTP is the
    /// Intellect module's name for the named pipe its driver writes to.
    /// </summary>
    public enum TransportType
    {
        Msmq,
        MSMQ = Msmq,
        Pipe,
        RTP = Pipe,
        Sdk
    }
}
