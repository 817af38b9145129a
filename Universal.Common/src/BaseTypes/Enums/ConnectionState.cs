namespace Universal.BaseTypes.Enums
{
    /// <summary>
    /// Recorder connection state, sent as "State" of RegistratorInfo; the numbers are the sending
    /// side's ConnectionState (Connecting 0, ConnectionError 1, ConnectionErrorLogin 2, Connected 3,
    /// Disconnected 6). An unreachable recorder is a connection error.
    /// </summary>
    public enum ConnectionState
    {
        Connecting = 0,
        Error = 1,
        Unreachable = Error,
        LoginError = 2,
        Available = 3,
        NotConnected = 6
    }
}
