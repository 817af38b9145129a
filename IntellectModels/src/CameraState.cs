namespace IntellectModels
{
    /// <summary>
    /// Numeric values are fixed and may be exchanged as integers, so they must not change.
    /// </summary>
    public enum CameraState
    {
        Normal = 0,
        Motion = 1,
        VideoLoss = 2,
        VideoRestore = 3,
        Alarm = Motion,
        AnalyticAlarm = 5,
        Unknown = 6,
        // 4 is the camera's "unavailable" message code; Error and Pause are driver-side states, and
        // the names below are the driver's names of the same values.
        OutLimitState = 4,
        Error = 7,
        Pause = 8,
        OK = Normal,
        Work = Normal,
        CAM_RESUME = Normal,
        ALARM = Motion,
        SignalLost = VideoLoss,
        NO_SIGNAL = VideoLoss,
        RestoredState = VideoRestore,
        AlarmAndOK = VideoRestore,
        Analytic = AnalyticAlarm,
        Analytics = AnalyticAlarm,
        SETTINGS_RECEIVED = AnalyticAlarm,
        Undefined = Unknown,
        NOT_USED = Unknown,
        Inactive = Unknown,
        Configured = Error,
        RECOVER_ALARM = Error,
        PAUSE_PLAY_ARCH = Pause
    }
}
