/*
 * Describes one rectangle of a screen layout, tied to a camera by its id, which XmlSerializer
 * reads and writes as attributes of a Cell element; isEmpty stays in memory only.
 */
using System.Xml.Serialization;

namespace UniversalClient.Implements
{
    [XmlRoot("Cell")]
    public class Cell
    {
        [XmlAttribute]
        public string CamId;
        [XmlAttribute]
        public double Width;
        [XmlAttribute]
        public double Height;
        [XmlAttribute]
        public double Left;
        [XmlAttribute]
        public double Top;
        [XmlIgnore]
        public bool isEmpty = false;

        /// <summary>
        /// Takes top before left, unlike the order of the fields.
        /// </summary>
        public Cell(string camId, double width, double height, double top, double left, bool empty)
        {
            CamId = camId;
            Width = width;
            Height = height;
            Left = left;
            Top = top;
            isEmpty = empty;
        }

        public Cell()
        {
        }

    }
}
