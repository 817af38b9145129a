/*
 * Holds a device-attribute bit flag as a byte constant; the class carries no state.
 */
namespace Universal.Common.Base
{

    /// <summary>Device attributes.</summary>
    public class RealTimeAdapter
    {
        /// <summary>Device supports subchannel.</summary>
        public const byte SupportsSubchannel = 0x01;

        public RealTimeAdapter()
        {
        }
    }
}
