namespace IntellectGuiHost.Config.Models
{
    /// <summary>
    /// Unit in which a time interval value is counted.
    /// </summary>
    public enum TimeIntervalType
    {
        Sec,
        Min
    }
}
