namespace IntellectGuiHost.Config.Common
{
    /// <summary>
    /// State of a background fetch shown in the view; None until the first fetch starts.
    /// </summary>
    public enum ActionProgress
    {
        None,
        Running,
        Done,
        Error
    }
}
