namespace Universal.BaseTypes.Enums
{
    /// <summary>
    /// Video window kind; the "TypeofWindow" integer of Show/HideVideoWindow.
    /// </summary>
    public enum WindowType
    {
        Live = 0,
        Archive = 1
    }
}
