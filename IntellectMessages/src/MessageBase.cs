/*
 * Shared ID, GUID and direction for input and output messages, settable only by subclasses.
 */
using System;

namespace IntellectMessages.Messages
{
    public abstract class MessageBase
    {
        public uint                   ID { get; protected set; }
        public Guid                   GUID { get; protected set; }
        public MessageHelper.MessageType MessageType { get;  protected set; }
    }
}
