/*
 * Converts messages to and from the MessageCore envelope. It builds an envelope from an outgoing
 * message, parses one from XML text, and turns an envelope into an input message. That last step
 * resolves the command name and parameters through CommandsHelperLocal with a client context.
 * Parsing uses one shared static serializer.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages;
using Universal.Common.Messages.Commands;

using UniversalClient.Messages.Commands.Helpers;

namespace UniversalClient.Messages.Helpers
{
    static class MessageHelper
    {
        /// <summary>
        /// метод для создания оболочки сообщения из исходящего сообщения
        /// </summary>
        /// <param name="message">исхоядащее сообщение</param>
        /// <returns>Оболочка сообщения</returns>
        public static MessageCore GetMessageCore(OutputMessage message)
        {
            MessageCore messageCore = new MessageCore
            {
                ID = message.ID,
                GUID = message.GUID,
                RequestGUID = message.RequestGUID,
                RequestID = message.RequestID,
                CommandName = message.Command.Commands.ToString(),
                CommandParams = message.Command.CommandParams
            };
            return messageCore;
        }

        /// <summary>
        /// метод для создания оболочки сообщения из строки с телом сообщения
        /// </summary>
        /// <param name="streamBody">строка с телом сообщения</param>
        /// <returns>Оболочка сообщения</returns>
        public static MessageCore GetMessageCore(string streamBody)
        {
            MessageCore message = null;
            // The text becomes bytes through Encoding.Default, so the code page depends on the
            // runtime and system.
            using (MemoryStream memoryOrder = new MemoryStream(Encoding.Default.GetBytes(streamBody)))
            {
                // Every deserialization locks the one shared serializer instance, so concurrent
                // calls run one at a time.
                lock (XmlMessageCoreSerializer)
                {
                    message = (MessageCore)XmlMessageCoreSerializer.Deserialize(memoryOrder);
                }
            }
            return message;
        }

        public static InputMessage GetInputMessage(MessageCore message, IClientContext context)
        {
            // If the resolved command is not an InputCommandBase, the cast gives null.
            return new InputMessage(message.ID, message.GUID, CommandsHelperLocal.GetInputCommand(message.CommandName, message.CommandParams, context) as InputCommandBase);
        }

        /// <summary>
        /// FromTypes returns one serializer per given type, so index 0 is the MessageCore
        /// serializer.
        /// </summary>
        internal static readonly XmlSerializer XmlMessageCoreSerializer = XmlSerializer.FromTypes(new[] { typeof(MessageCore)})[0];
    }
}
