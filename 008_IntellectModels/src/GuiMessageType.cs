namespace IntellectModels
{
    /// <summary>
    /// Members have implicit values; inserting one in the middle shifts every later value for both
    /// pipe ends.
    /// </summary>
    public enum GuiMessageType
    {
        OpenConfig,
        GetConfig,
        SaveConfig,
        ConfigClosed,
        UpdateConfigDevices,        
        Ack,
        Error,
        GetRegistratorInfo,
        ExecutePtzCmd,
        CallPtzPreset,
        OpenPtzSession,
        ClosePtzSession,
        OpenPtzView,
        ShowAll,
        CloseAll,
        GetRecognizeServerInfo,
    }
}
