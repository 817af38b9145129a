namespace Universal.Common.Messages.Commands
{
    /// <summary>
    /// Tells whether the sender waits for an answer to the command.
    /// </summary>
    public enum MessageCommandType {
        NoResponse,
        NeedResponse
    }

    /// <summary>
    /// Explicit values pin Receive to 0 and Transmit to 1.
    /// </summary>
    public enum MessageType
    {
        Receive = 0,
        Transmit = 1
    }

    public enum MsgTypeAnswer
    {
        Async,
        Sync
    }

    /// <summary>
    /// Members take implicit values from their position, so inserting or reordering entries
    /// renumbers every later command; add new ones at the end.
    /// </summary>
    public enum MessageCommands
    {
        ViewWindowVideo,
        ViewWindowArhiveVideo,
        GoToPresetPtzControl,
        Connect,
        RegistratorInfo,
        GetRegistratorInfo,        
        CreateRtpProfile,
        ResponseCommand,
        IsUserAuthorized,
        UserInfo,
        MoutionDetect,
        SubscribeDetectEvents,
        UnsubscribeDetectEvents,
        GetServerDateTime,
        ServerDateTime,
        ExitDriver,
        OnOfWriteArhive,
        SetDateTime,
        CloseViewVideoWindow,
        CloseViewWindowArhiveVideo,
        LiveWindowCloseInfo,
        ArchiveWindowCloseInfo,
        AlarmWindowCloseInfo,
        HideVideoWindow,
        ShowVideoWindow,
        SetArchiveVideoDateTime,
        SetWindowsTopMost,
        SetAspectRatio,
        RecognizeNumber,
        ChangeRecognizeTokenState,
        RecognizeServiceState,
        RecognizeTokenInfo,
        CoordinatesLiveWindow,
        CameraConnectionInfo,
        Disconnect,
        SetPolyscreenSettings,
        ApplyPolyscreenSettings,
        /// <summary>
        /// The detection commands repeat the DriverEventTag names, but their numbers differ, so
        /// convert by name, not by casting.
        /// </summary>
        TamperingDetection,
        FaceDetection,
        AudioDetection,
        PassingDetection,
        EnteringDetection,
        ExitingDetection,
        AppearingDetection,
        DisappearingDetection,
        PacketLostDetection,
        HighDensityDetection,
        Alarm1InputDetection,
        Alarm2InputDetection,
        Alarm3InputDetection,
        Alarm4InputDetection,
        ExecuteUserAction,
        SetArchiveIntervals,
        GetArchiveIntervals,
        RestartVideo,
        PlayArchiveVideo,
        RestartArchiveVideo,
        QueryRestartVideo,
        QueryRestartArchiveVideo,
        ShowDriverWindows,
        CheckConnectionState,
        RegistratorConnectionState,
        AnalyticDetector,
        CloseAllDriverWindows,
        ExecutePtzCommand,
        ClosePtzSession,
        SetSignalLostMsg
    }

    
}
