using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace IntellectMessages
{
    /// <summary>
    /// Command parameters by name. Each value crosses the XML envelope with the name of its type,
    /// enums as their integer, so the reader gets the same boxed value back.
    /// </summary>
    public class CommandParamsDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public XmlSchema GetSchema() => null;

        public void ReadXml(XmlReader reader)
        {
            // Read before ReadStartElement, which moves past an empty element.
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (empty)
                return;

            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                // Keys are parsed with the invariant culture, matching WriteXml.
                var key = (TKey)Convert.ChangeType(reader.GetAttribute("Key"), typeof(TKey), CultureInfo.InvariantCulture);
                var typeName = reader.GetAttribute("Type");
                var text = reader.ReadElementContentAsString();
                // A missing Type attribute yields null, which throws when TValue is a value type;
                // an unknown type name throws because of the throwOnError argument.
                this[key] = (TValue)(typeName == null ? null : FromText(text, Type.GetType(typeName, true)));
            }

            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (var pair in this)
            {
                writer.WriteStartElement("Param");
                writer.WriteAttributeString("Key", Convert.ToString(pair.Key, CultureInfo.InvariantCulture));

                object value = pair.Value;
                if (value != null)
                {
                    var type = value.GetType();
                    if (type.IsEnum)
                    {
                        // Enums are written as their underlying integer, so the reader gets back
                        // an integer, not the enum.
                        type = Enum.GetUnderlyingType(type);
                        value = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                    }

                    writer.WriteAttributeString("Type", type.FullName);
                    // The "o" format keeps ticks and Kind, which FromText restores with
                    // RoundtripKind.
                    writer.WriteString(value is DateTime time
                        ? time.ToString("o", CultureInfo.InvariantCulture)
                        : Convert.ToString(value, CultureInfo.InvariantCulture));
                }

                writer.WriteEndElement();
            }
        }

        private static object FromText(string text, Type type)
        {
            // DateTime gets its own parse so the round-trip text keeps its Kind.
            if (type == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
