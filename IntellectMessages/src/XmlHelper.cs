/*
 * Generic helpers that turn an object into XML text and back with XmlSerializer, used here to
 * carry a list as one string.
 */
using System.IO;
using System.Xml.Serialization;

namespace IntellectMessages.Messages
{
    public static class XmlHelper
    {
        /// <summary>
        /// используется для сериализации сообщений  передаваемых типов List<T>
        /// </summary>
        public static string SerializeObject<T>(T toSerialize)
        {
            // Uses the runtime type of the argument, so a derived instance is written with its own
            // members; a null argument fails at GetType with NullReferenceException.
            var xmlSerializer = new XmlSerializer(toSerialize.GetType());

            using (var textWriter = new StringWriter())
            {
                xmlSerializer.Serialize(textWriter, toSerialize);

                return textWriter.ToString();
            }
        }

        /// <summary>
        /// используется для десериализации сообщений  передаваемых типов List<T>
        /// </summary>
        public static T DeserializeObject<T>(string toDeserialize)
        {
            // Uses the static type T, so the text must match T's XML shape or XmlSerializer throws
            // InvalidOperationException; a null string makes StringReader throw
            // ArgumentNullException.
            var xmlSerializer = new XmlSerializer(typeof(T));
            using (var textWriter = new StringReader(toDeserialize))
            {
                return (T)xmlSerializer.Deserialize(textWriter);
            }
        }
    }
}
