namespace Universal.BaseTypes.Common
{
    /// <summary>
    /// Archive playback limits an archive agent reports.
    /// </summary>
    public class ArchiveSupportInfo
    {
        public SpeedInfo SpeedInfo { get; set; }
    }

    public class SpeedInfo
    {
        public double MinSpeed { get; set; }
        public double MaxSpeed { get; set; }
    }
}
