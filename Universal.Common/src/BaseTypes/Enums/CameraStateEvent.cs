namespace Universal.BaseTypes.Enums
{
    /// <summary>
    /// Camera state changes. Camera.SetState turns Connected and Disconnected into driver event
    /// tags through Utils.ParseToDriverEventTag, which knows them as Normal and Disabled; the
    /// Domination module reports them as Online, Offline and MotionDetection_Started.
    /// </summary>
    public enum CameraStateEvent
    {
        Normal,
        Connected = Normal,
        Online = Normal,
        Disabled,
        Disconnected = Disabled,
        Offline = Disabled,
        Alarm,
        Detected = Alarm,
        MotionDetection_Started = Alarm
    }
}
