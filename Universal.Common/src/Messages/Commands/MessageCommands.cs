/*
 * Defines enums that classify messages and name the commands they carry. Several members are
 * aliases that take the value of an earlier member. Aliases compare equal to their target, and
 * Enum.Parse accepts either name. ToString on a shared value may return any one of the names that
 * share it. A switch cannot hold two case labels with the same value, so handle each command under
 * only one of its names.
 */
namespace Universal.Common.Messages.Commands
{
    /// <summary>
    /// Values are implicit, 0 through 7 in declaration order, so inserting a member renumbers every
    /// member after it.
    /// </summary>
    public enum MessageCommandType {
        NoResponse,
        NeedResponse,
        None,
        Input,
        Command,
        Request,
        Self,
        Video
    }

    /// <summary>
    /// The explicit values 0 and 1 stay fixed regardless of member order.
    /// </summary>
    public enum MessageType
    {
        Receive = 0,
        Transmit = 1
    }

    /// <summary>
    /// Only two distinct values exist: Async is 0 and Sync is 1, and the other five names alias one
    /// of them.
    /// </summary>
    public enum MsgTypeAnswer
    {
        Async,
        Sync,
        // The client's commands name the same two kinds by what the sender waits for.
        OneWay = Async,
        NoAnswer = Async,
        TwoWay = Sync,
        Answer = Sync,
        Response = Sync
    }

    /// <summary>
    /// The non-alias members take implicit values from 0 (ViewWindowVideo) up to 79 (Addchannels).
    /// Inserting a member anywhere in that run shifts every later value, and the aliases below
    /// follow their targets.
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
        /// These detection names match DriverEventTag members by spelling only: TamperingDetection
        /// is 37 here but 15 there. Converting between the two enums by number lands on the wrong
        /// member, so map them by name.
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
        SetSignalLostMsg,
        // Recognition commands that the client handles off the UI thread; no sender has them yet.
        DeleteRecognizeToken,
        AddNewRecognizeToken,
        EditRecognizeToken,
        AddNewSource,
        DeleteSource,
        EditSource,
        SendSourceData,
        SendSourceConfig,
        Reconnect,
        SendRecognizeToken,
        SendRecognizeTokenConfig,
        EditRecognizeTokenStateInDb,
        Addchannels,

        // Names the client's commands use for the commands above: one value each.
        Viewvideo = ViewWindowVideo,
        /// <summary>
        /// Workspace3DView shares the value 0 with Viewvideo and ViewWindowVideo, so code that
        /// receives 0 cannot tell which name the sender used.
        /// </summary>
        Workspace3DView = ViewWindowVideo,
        Viewarchivevideo = ViewWindowArhiveVideo,
        Gotopreset = GoToPresetPtzControl,
        REGISTER_REGISTRATOR = Connect,
        Subscribedetectedevents = SubscribeDetectEvents,
        SubscribeDetectEvent = SubscribeDetectEvents,
        Unsubscribedetectevents = UnsubscribeDetectEvents,
        StopDetectEventsSubscribe = UnsubscribeDetectEvents,
        Getserverdatetime = GetServerDateTime,
        GetServerTime = GetServerDateTime,
        Exitdriver = ExitDriver,
        EXIT_APPLICATION = ExitDriver,
        TerminateProgram = ExitDriver,
        Writearchiveonoff = OnOfWriteArhive,
        ArchiveOnOff = OnOfWriteArhive,
        Setlocaldatetime = SetDateTime,
        SetDateTimeToRegistrator = SetDateTime,
        Closevideocommit = CloseViewVideoWindow,
        Closevideoarchivecommit = CloseViewWindowArhiveVideo,
        Showvideowindow = ShowVideoWindow,
        Hidevideowindow = HideVideoWindow,
        Setarchivevideodatetime = SetArchiveVideoDateTime,
        SetArchiveTime = SetArchiveVideoDateTime,
        Setwindowstopmost = SetWindowsTopMost,
        Setaspectratio = SetAspectRatio,
        Disconnectchannel = Disconnect,
        DISCONNECT = Disconnect,
        Changepolyscreenparams = ApplyPolyscreenSettings,
        EXECUTE_USER_ACTION = ExecuteUserAction,
        Createrealtimesession = CreateRtpProfile,
        Setarchiveperiods = SetArchiveIntervals,
        Restartvideo = RestartVideo,
        Getregistratorinfo = GetRegistratorInfo,
        Restartarchivevideo = RestartArchiveVideo,
        Showalldriverwindows = ShowDriverWindows,
        Checkconnectionstate = CheckConnectionState,
        Closealldriverwindows = CloseAllDriverWindows,
        Executeptz = ExecutePtzCommand,
        Closeptzsession = ClosePtzSession,
        Setsignallostwindow = SetSignalLostMsg,
        SetSignalLostWindow = SetSignalLostMsg,
        /// <summary>
        /// This alias sets an explicit value, so a member appended after it would take Reconnect +
        /// 1 = 76 and collide with SendRecognizeToken. Give any new member an explicit value, or
        /// place it before the aliases.
        /// </summary>
        Reconnected = Reconnect
    }

    
}
