/*
 * Exposes the string identifier of a device.
 */
using Universal.BaseTypes.Common;

namespace Universal.Common
{
    public interface IExtendDevice
    {
        string DeviceId { get; }
    }
}
