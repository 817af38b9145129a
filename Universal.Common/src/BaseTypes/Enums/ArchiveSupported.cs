namespace Universal.BaseTypes.Enums
{
    /// <summary>
    /// Archive window features a driver offers; the archive tab enables a button for each one
    /// present.
    /// </summary>
    public enum ArchiveSupported
    {
        Play,
        PlayBack,
        PlayFrw,
        Save,
        ScreenShoot,
        DigitalMark,
        MotionReport,
        ZoomInOut,
        TimeLineHidden,
        TimeCalendar
    }
}
