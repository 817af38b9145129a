namespace IntellectModels
{
    /// <summary>
    /// Values follow declaration order; add new states only at the end.
    /// </summary>
    public enum RegistratorState
    {
        Connecting = 0,
        ConnectionError,
        ConnectionErrorLogin,
        Connected,
        ConnectionLose,
        Disconnecting,
        Disconnected,
        ErrorHttpServerConnection,
        HttpServerConnected,
        ErrorWebServerConnection,
        WebServerConnected,
    }
}
