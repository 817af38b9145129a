/*
 * Envelope around one Message with two long counters and a query-or-answer type.
 */
using System;

namespace IntellectModels
{
    public class DataPackage
    {
        public long HostMsgId { get; set; }
        public long Ack { get; set; }        
        public Message Msg { get; set; }
        public PackageType Type { get; set; }
    }
}
