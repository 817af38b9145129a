/*
 * Marks the last-update property and stores a date-time format string, the fixed default unless a
 * constructor argument replaces it.
 */
using System;

namespace Mib.Model.Extensions.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SmiLastUpdate : Attribute
    {
        public string DateTimeStringFormat { get; set; }
        public SmiLastUpdate()
        {
            DateTimeStringFormat = "YYYYMMDDHHMMSSZ";
        }

        public SmiLastUpdate(string format)
        {
            DateTimeStringFormat = format;
        }
    }
}
