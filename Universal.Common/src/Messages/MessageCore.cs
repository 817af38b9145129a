using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Universal.Common.Messages.Commands;

namespace Universal.Common.Messages
{
    /// <summary>
    /// The XML envelope of the wire in the form the sending side's MessageCore writes and reads,
    /// holding this side's parameter dictionary (the sending side's, subclassed) so commands can
    /// take it as it comes.
    /// </summary>
    [XmlRoot]
    public class MessageCore
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(MessageCore));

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
        /// The envelope as text, decoded with Encoding.Default as both sides read it back.
        /// </summary>
        public override string ToString()
        {
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, this);
                return Encoding.Default.GetString(stream.ToArray());
            }
        }
    }
}
