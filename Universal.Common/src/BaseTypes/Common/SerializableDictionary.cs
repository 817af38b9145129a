/*
 * Lets a Dictionary round-trip through XmlSerializer by implementing IXmlSerializable. WriteXml
 * emits an item element per entry, holding key and value elements that each contain the
 * XmlSerializer output for its type. ReadXml expects exactly that shape, so the two methods must
 * change together.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Universal.BaseTypes.Common
{
    /// <summary>
    /// A dictionary that XmlSerializer can save and load: one item element per entry, with the key
    /// and the value each written by the XmlSerializer of its type.
    /// </summary>
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public XmlSchema GetSchema() => null;

        public void ReadXml(XmlReader reader)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));
            // Read before ReadStartElement moves off the tag: a self-closing element has no end
            // tag, so the early return skips the final ReadEndElement.
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (empty)
                return;

            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                reader.ReadStartElement("item");
                reader.ReadStartElement("key");
                var key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                var value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadEndElement();
                // The indexer, not Add, so a key repeated in the XML keeps its last value instead
                // of throwing.
                this[key] = value;
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Opens no wrapper element; XmlSerializer writes the dictionary element around this
        /// output.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));
            foreach (var pair in this)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, pair.Key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                valueSerializer.Serialize(writer, pair.Value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}
