/*
 * Converts camera state events into driver event tags for callers elsewhere in the client.
 */
using System.ComponentModel;
using System.Windows.Threading;
using Universal.BaseTypes.Enums;
using Universal.Common.Messages.Commands;

namespace Universal.Common.Base
{
    public class Utils
    {
        public static DriverEventTag ParseToDriverEventTag(CameraStateEvent state)
        {
            switch (state)
            {
                case CameraStateEvent.Alarm:
                    return DriverEventTag.VideoAlarm;

                case CameraStateEvent.Disabled:
                    return DriverEventTag.VideoOff;

                case CameraStateEvent.Normal:
                    return DriverEventTag.VideoOn;

                // Only Alarm, Disabled and Normal are mapped; any other value throws
                // InvalidEnumArgumentException with that value in the message, so callers must
                // pass only those three.
                default:
                    throw new InvalidEnumArgumentException(string.Format("Не удалось преобразовать значение {0}", state));
            }
        }
    }
}
