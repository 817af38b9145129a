namespace GalvoRia.Archive.WriterBase
{
    /// <summary>
    /// Whole-number constants of the day ruler used by the archive timeline strips; they are ints
    /// because they also serve as Grid row and column values.
    /// </summary>
    public static class Constants
    {
        public const int ZERO = 0;
        public const int ONE = 1;
        public const int HEIGHT2 = 2;
        public const int HOURSOFADAY = 24;
        public const int MINUTESOFHOUR = 60;
        public const int MINUTESOFADAY = HOURSOFADAY * MINUTESOFHOUR;
    }
}
