/*
 * Property attribute that stores a date-time format string: a fixed default from the parameterless
 * constructor, or the caller's string.
 */
using System;

namespace Mib.Model.Extensions.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SmiDateTime : Attribute
    {
        public string DateTimeStringFormat { get; set; }
        public SmiDateTime()
        {
            DateTimeStringFormat = "YYYYMMDDHHMMSSZ";
        }

        public SmiDateTime(string format)
        {
            DateTimeStringFormat = format;
        }
    }
}
