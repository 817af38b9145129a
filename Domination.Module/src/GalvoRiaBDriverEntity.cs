/*
 * Binds the base driver entity to the GalvoRiaB driver type over MSMQ. It returns the driver-host
 * queue path for a driver host and the client queue path otherwise.
 */
using Universal.BaseTypes.Enums;
using Universal.Common;

namespace Domination.Module
{
    public class GalvoRiaBDriverEntity : BaseDriverEntity
    {
        /// <summary>
        /// Формат пути: .\\private$\\queue_name.
        /// Для драйвера и драйверхоста нужно уникальное имя очереди.
        /// </summary>
        public static readonly string MsmqDriverHost = @".\private$\driverhost_vnb_input";
        public static readonly string MsmqClient = @".\private$\bastion_vnb_input";

        public override string GetTransportName(bool isDriverHost)
        {
            if (!isDriverHost)
                return MsmqClient;
            return MsmqDriverHost;
        }

        /// <summary>
        /// Overrides the base Sdk default with MSMQ.
        /// </summary>
        public override TransportType Transport => TransportType.MSMQ;

        public override DriverType Driver => DriverType.GalvoRiaB;
    }
}
