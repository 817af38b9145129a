/*
 * Sends an output message for a given driver type.
 */
using Universal.BaseTypes.Enums;
using Universal.Common.Messages;

namespace Universal.Common
{
    public interface IMessageSender
    {
        void SendMessage(OutputMessage message, DriverType driverType);
    }
}
