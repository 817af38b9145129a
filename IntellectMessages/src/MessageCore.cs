/*
 * XML-serializable flat form of a message. It holds the id, the GUID, the command name and
 * parameters, plus the ID and GUID of the request it answers.
 */
using System;
using System.Xml.Serialization;

namespace IntellectMessages.Messages
{
    [XmlRoot]
    public class MessageCore
    {
        [XmlAttribute]
        public uint ID { get; set; }

        [XmlAttribute]
        public Guid GUID { get; set; }

        [XmlAttribute]
        public string CommandName { get; set; }

        public CommandParamsDictionary<string, object> CommandParams { get; set; }

        [XmlAttribute]
        public uint RequestID { get; set; }

        [XmlAttribute]
        public Guid RequestGUID { get; set; }

        /// <summary>
        /// Serializes through the shared MessageHelper.sr into memory and decodes the bytes with
        /// Encoding.Default, the same encoding MessageHelper.GetMessageCore(string) uses to turn
        /// text back into bytes.
        /// </summary>
        public override string ToString()
        {
            string result;

            using (var stream = new System.IO.MemoryStream())
            {
                MessageHelper.sr.Serialize(stream, this);

                result = System.Text.Encoding.Default.GetString(stream.ToArray());
            }

            return result;
        }
    }
}
