/*
 * Outgoing message that wraps one InputCommandBase with a numeric ID and a GUID supplied by the
 * caller.
 */
using IntellectMessages.Messages.Commands;

namespace IntellectMessages.Messages
{
    public class InputMessage : MessageBase
    {
        /// <summary>
        /// Leaves Command null, ID 0 and GUID empty, and MessageType becomes Receive because that
        /// is the enum's first member.
        /// </summary>
        public InputMessage()
        {
                
        }

        /// <summary>
        /// Runs the empty constructor first, then sets MessageType to Transmit.
        /// </summary>
        public InputMessage(uint id, System.Guid guid, InputCommandBase command) : this()
        {
            this.ID = id;
            base.MessageType = MessageHelper.MessageType.Transmit;
            this.Command = command;
            base.GUID = guid;
        }

        public InputCommandBase Command { get; private set; }
     
    }
}
