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
        Alarm = 4,
        AnalyticAlarm = 5,
        Unknown = 6
    }
}
