/*
 * Writes log entries, with or without an explicit LoggerLevel.
 */
using Universal.BaseTypes.Enums;

namespace Universal.Common
{
    public interface ILogger
    {
        void WriteEntry(string msg);
        void WriteEntry(string msg, LoggerLevel level);
    }
}
