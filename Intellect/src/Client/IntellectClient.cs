/*
 * Data shapes for archive time ranges and for plate events. Record keeps its raw from and to
 * strings and parses their leading timestamp again on every property read. ArchiveRecords groups
 * such records under a DateTime id. CarPlate maps the attributes of a CAR_PLATE XML element and
 * carries its binary text content.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Intellect.Client
{
    public class Record
    {
        /// <summary>
        /// Matches only the leading date-time, so any trailing text such as a zone suffix is
        /// ignored; the unescaped dot matches any character, not just a period.
        /// </summary>
        private static string PATTERN = @"^[0-9]+-[0-9]+-[0-9]+T[0-9]+:[0-9]+:[0-9]+.[0-9]+";
        private static string DATE_FORMAT = @"yyyy-MM-ddTHH:mm:ss.fff";
        public string from { get; set; }
        public string to { get; set; }

        public DateTime StarTime
        {
            get
            {
                // Value is empty when nothing matches, and ParseExact then throws FormatException.
                // Fractional digits are matched greedily, so a value with more than three of them
                // matches them all and fails the fff format.
                return DateTime.ParseExact(Regex.Match(from, PATTERN, RegexOptions.CultureInvariant).Value, 
                    DATE_FORMAT, 
                    System.Globalization.CultureInfo.InvariantCulture);
            }
           
        }
        public DateTime EndTime
        {
            get
            {
                // Same parsing as StarTime, applied to the to string.
                return DateTime.ParseExact(Regex.Match(to, PATTERN, RegexOptions.CultureInvariant).Value,
                    DATE_FORMAT,
                    System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }

    public class ArchiveRecords
    {
        public DateTime id { get; set; }
        public List<Record> records { get; set; }
    }

    [System.Xml.Serialization.XmlRoot(ElementName ="CAR_PLATE")]
    public class CarPlate
    {
        [XmlAttribute(AttributeName = "version")]
        public string Version { get; set; }

        [XmlAttribute(AttributeName = "direction")]
        public string Direction { get; set; }

        [XmlAttribute(AttributeName = "cam-id")]
        public int Camid { get; set; }

        [XmlAttribute(AttributeName = "time")]
        public DateTime Time { get; set; }

        [XmlAttribute(AttributeName = "plate")]
        public string Plate { get; set; }

        [XmlAttribute(AttributeName = "plate_mask")]
        public string PlateMask { get; set; }

        /// <summary>
        /// XmlSerializer writes and reads a byte[] XmlText member as base64 element content.
        /// </summary>
        [XmlText]
        public byte[] Image { get; set; }
    }
}
