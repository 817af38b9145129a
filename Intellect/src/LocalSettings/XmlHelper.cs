/*
 * Converts objects to and from XML strings with XmlSerializer.
 */
using System.IO;
using System.Xml.Serialization;

namespace Intellect.LocalSettings
{
    internal static class XmlHelper
    {
        public static string SerializeObject<T>(T toSerialize)
        {
            // Serializes by the runtime type rather than T, so a derived instance keeps its own
            // members; a null argument throws at GetType.
            var xmlSerializer = new XmlSerializer(toSerialize.GetType());

            using (var textWriter = new StringWriter())
            {
                xmlSerializer.Serialize(textWriter, toSerialize);
                return textWriter.ToString();
            }
        }

        public static T DeserializeObject<T>(string toDeserialize)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));

            using (var textReader = new StringReader(toDeserialize))
            {
                return (T)xmlSerializer.Deserialize(textReader);
            }
        }

    }
}
