/*
 * Converts between message objects and MessageCore. An InputMessage is flattened into a
 * MessageCore, which can be written as XML; received XML text is parsed back into a MessageCore
 * and turned into an OutputMessage.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using IntellectMessages.Messages.Commands;

namespace IntellectMessages.Messages
{
    public static class MessageHelper
    {
        public enum MessageType
        {
            Receive,
            Transmit
        };

        /// <summary>
        /// A single serializer for MessageCore, built once and shared, which MessageCore.ToString
        /// also uses.
        /// </summary>
        public static XmlSerializer sr = XmlSerializer.FromTypes(new[] { typeof(MessageCore) })[0];

        public static MessageCore GetMessageCore(InputMessage message)
        {
            // InputMessage has no request ID or GUID, so these fields get Guid.Empty and
            // uint.MaxValue; the command name is the enum value's name.
            return new MessageCore()
            {
                ID = message.ID,
                GUID = message.GUID,
                RequestGUID = Guid.Empty,
                RequestID = uint.MaxValue,
                CommandName = message.Command.Commands.ToString(),
                CommandParams = message.Command.CommandParams
            };
        }

        /// <summary>
        /// Reverses MessageCore.ToString, encoding the text with Encoding.Default before
        /// XmlSerializer reads it.
        /// </summary>
        public static MessageCore GetMessageCore(string streamBody)
        {
            using (var stream = new MemoryStream(Encoding.Default.GetBytes(streamBody)))
            {
                return (MessageCore)sr.Deserialize(stream);
            }
        }

        /// <summary>
        /// The `as` cast yields a null Command, not an exception, when GetOutputCommand returns
        /// something other than an OutputCommandBase. The core's own GUID is dropped, because
        /// OutputMessage makes a fresh one.
        /// </summary>
        public static OutputMessage GetOutputMessage(MessageCore message)
        {
            return new OutputMessage(message.ID, message.RequestGUID, message.RequestID, CommandsHelper.GetOutputCommand(message.CommandName, message.CommandParams) as OutputCommandBase);
        }
    }
}
