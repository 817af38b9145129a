/*
 * Kinds of Message. The primary members take consecutive values 0 to 16 in declaration order, and
 * the aliases reuse those values, so Enum.ToString on an aliased value may return any of the names
 * that share it.
 */
namespace IntellectModels
{
    public enum GuiMessageType
    {
        /// <summary>
        /// Inserting a member here renumbers every later member along with its aliases.
        /// </summary>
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
        Info,
        // The driver's and the settings window's names of the same messages.
        ShowConfig = OpenConfig,
        ConfigViewInfo = OpenConfig,
        GetConfigInfo = GetConfig,
        SetConfigInfo = SaveConfig,
        CloseConfig = ConfigClosed,
        /// <summary>
        /// Restart and CloseConfig share ConfigClosed's value 3, so a receiver cannot tell the
        /// three apart.
        /// </summary>
        Restart = ConfigClosed,
        UpdateConfig = UpdateConfigDevices,
        PtzCmd = ExecutePtzCmd,
        PtzCommand = ExecutePtzCmd,
        CallPtz = CallPtzPreset,
        PtzPresetCommand = CallPtzPreset,
        ShowPtz = OpenPtzView,
        PtzViewInfo = OpenPtzView,
        ShowAllPTZView = ShowAll,
        ClosePTZView = CloseAll,
        RecognizeServerInfo = GetRecognizeServerInfo,
    }
}
