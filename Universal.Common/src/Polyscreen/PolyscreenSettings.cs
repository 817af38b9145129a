using System.Xml.Serialization;

namespace Universal.Common.Polyscreen
{
    /// <summary>
    /// The polyscreen settings the Intellect driver writes to PolyscreenSettings.xml, under the
    /// name the client reads them by; the file keeps its root element, and the XML type takes a
    /// name of its own apart from the base type's.
    /// </summary>
    [XmlRoot("PolyscreenSettings")]
    [XmlType("UniversalPolyscreenSettings")]
    public class PolyscreenSettings : IntellectModels.ConfigModels.PolyscreenSettings
    {
    }
}
