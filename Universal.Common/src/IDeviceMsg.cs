/*
 * Receives a device message object together with its time.
 */
using System;

namespace Universal.Common
{
    public interface IDeviceMsg
    {
        void OnMessage(object msg, DateTime time);
    }
}
