/*
 * Field attribute describing a data type by name with optional bounds; a null MinValue or MaxValue
 * means no bound was given.
 */
using System;
using Mib.Model.Enums;

namespace Mib.Model.Extensions.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SmiSyntax : Attribute
    {
        public int? MaxValue { get; set; }
        public int? MinValue { get; set; }
        public string DataType { get; set; }

        public SmiSyntax(string dataType)
        {
            DataType = dataType;
        }

        /// <summary>
        /// Uses the member's MibTitle, or its name when it has none.
        /// </summary>
        public SmiSyntax(SyntaxDefaultType dataType) : this(dataType.GetMibTitle())
        {
        }
    }
}
