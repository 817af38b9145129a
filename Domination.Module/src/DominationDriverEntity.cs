/*
 * Binds the base driver entity to the Domination driver type over MSMQ. GetTransportName picks the
 * driver-host queue path when isDriverHost is true and the client queue path otherwise.
 */
using Universal.BaseTypes.Enums;
using Universal.Common;

namespace Domination.Module
{
    public class DominationDriverEntity : BaseDriverEntity
    {
        /// <summary>
        /// Формат пути: .\\private$\\queue_name.
        /// Для драйвера и драйверхоста нужно уникальное имя очереди.
        /// </summary>
        public static readonly string MsmqDriverHost = @".\private$\driverhost_domination_input";
        public static readonly string MsmqClient = @".\private$\bastion_domination_input";

        public override string GetTransportName(bool isDriverHost)
        {
            if (!isDriverHost)
                return MsmqClient;
            return MsmqDriverHost;
        }

        /// <summary>
        /// Replaces the base class's Sdk default, so this driver reports MSMQ transport.
        /// </summary>
        public override TransportType Transport => TransportType.MSMQ;

        public override DriverType Driver => DriverType.Domination;
    }
}
