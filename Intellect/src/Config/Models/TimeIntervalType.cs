/*
 * Unit choice for a configured time interval: seconds or minutes.
 */
namespace Intellect.Config.Models
{
    public enum TimeIntervalType
    {
        Sec,
        Min
    }
}
