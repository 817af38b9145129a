using System;
using Universal.Common.Messages.Commands;

namespace Universal.Common.Messages
{
    /// <summary>
    /// A notification or answer from the client; RequestID and RequestGUID name the request it
    /// answers, and each message gets a fresh GUID of its own.
    /// </summary>
    public class OutputMessage
    {
        public OutputMessage(uint id, Guid inputMessageGuid, uint inputMessageID, OutputCommandBase command)
        {
            ID = id;
            GUID = Guid.NewGuid();
            RequestGUID = inputMessageGuid;
            RequestID = inputMessageID;
            Command = command;
        }

        public uint ID { get; }

        public Guid GUID { get; }

        public uint RequestID { get; }

        public Guid RequestGUID { get; }

        public OutputCommandBase Command { get; }
    }
}
