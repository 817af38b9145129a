/*
 * Logging levels; they are unnumbered, so None is 0, Info 1 and Warning 2.
 */
namespace Universal.BaseTypes.Enums
{
    public enum LoggerLevel
    {
        None,
        Info,
        Warning
    }
}
