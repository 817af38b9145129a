namespace Universal.BaseTypes.Enums
{
    /// <summary>
    /// Camera event subscriptions; each kind goes by several names among the callers.
    /// </summary>
    public enum SubscribeType
    {
        MotionDetection,
        MotionDetect = MotionDetection,
        MotionDetector = MotionDetection,
        SignalLoss,
        SignalChanged = SignalLoss,
        Analytics,
        AnalyticEvents = Analytics
    }
}
