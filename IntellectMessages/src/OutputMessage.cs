/*
 * Incoming message that holds an OutputCommandBase together with the ID and GUID of the request it
 * answers.
 */
using System;
using IntellectMessages.Messages.Commands;

namespace IntellectMessages.Messages
{
    public class OutputMessage : MessageBase
    {
        public OutputMessage()
        {
                
        }

        /// <summary>
        /// Each instance gets a new GUID, while RequestID and RequestGUID tie it back to the input
        /// message; for example, a core with RequestID 5 yields an OutputMessage whose RequestID is
        /// 5.
        /// </summary>
        public OutputMessage(uint id, Guid inputMessageGuid, uint inputMessageID, OutputCommandBase command) : this()
        {
            this.GUID = System.Guid.NewGuid();
            this.ID = id;
            this.MessageType = MessageHelper.MessageType.Receive;
            this.Command = command;
            this.RequestID = inputMessageID;
            this.RequestGUID = inputMessageGuid;

        }

        public OutputCommandBase Command { get; private set; }

        public uint RequestID { get; private set; }

        public Guid RequestGUID { get; private set; }
    }
}
