using System;
using System.Collections.Generic;
using System.Linq;

namespace Mib.Model
{
    /// <summary>
    /// Holds a named SEQUENCE type; only its name and field list are kept from the parsed text.
    /// </summary>
    public class MibSequence : MibObjectIdentifier 
    {
        public MibSequence()
        {
            Fields = new SequenceField[0];
        }

        /// <summary>
        /// Use to instantiate a SEQUENCE from a string.
        /// </summary>
        /// <param name="mibSequenceBlock">A string containing a "SEQUENCE" definition.</param>
        private MibSequence(string mibSequenceBlock)
            : this()
        {
            // The form expected is Name ::= SEQUENCE { field, field }.
            var mibLine = mibSequenceBlock.TrimStart(SmiKeywords.StartEndTrim).TrimEnd(SmiKeywords.StartEndTrim);
            var typeStart = mibLine.IndexOf(SmiKeywords.ASSIGNMENT);
            if (typeStart == -1)
                throw new NotSupportedException();
            Name = mibLine.Substring(0, typeStart).Trim();
            mibLine = mibLine.Substring(typeStart + SmiKeywords.ASSIGNMENT.Length).TrimStart(SmiKeywords.StartEndTrim);
            typeStart = mibLine.IndexOf(SmiKeywords.CURLY_BRACKET_START);
            if (typeStart == -1)
                throw new NotSupportedException();
            // Only the keyword SEQUENCE may stand between the assignment and the opening brace.
            if (mibLine.Substring(0, typeStart).TrimEnd(SmiKeywords.StartEndTrim) != SmiKeywords.SEQUENCE)
                throw new NotSupportedException();
            mibLine = mibLine.Substring(typeStart + SmiKeywords.CURLY_BRACKET_START.Length).TrimStart(SmiKeywords.StartEndTrim);
            typeStart = mibLine.IndexOf(SmiKeywords.CURLY_BRACKET_STOP);
            if (typeStart == -1)
                throw new NotSupportedException();
            // Line breaks are removed before splitting, so fields are separated only by commas;
            // the content ends at the first closing brace.
            mibLine = mibLine.Substring(0, typeStart).TrimEnd(SmiKeywords.StartEndTrim).Replace(Environment.NewLine, string.Empty);
            var fieldParts = mibLine.Split(new[] { SmiKeywords.COMMA }, StringSplitOptions.RemoveEmptyEntries);
            // Each comma-separated part is parsed by SequenceField; empty parts from a trailing
            // comma are dropped first.
            Fields = fieldParts.Select(c => SequenceField.FromString(c.Trim())).ToArray();
        }
        
        /// <summary>
        /// List of SEQUENCE fields.
        /// </summary>
        public SequenceField[] Fields { get; set; }

        /// <summary>
        /// Represents the SEQUENCE as its defining MIB string.
        /// </summary>
        /// <returns>The string representing the SEQUENCE.</returns>
        public override string ToString()
        {
            if (Name.Length < 1)
                return string.Empty;
            // An empty field list still renders braces with one indented blank line.
            return Name + "     ::= SEQUENCE" + Environment.NewLine
                + "{" + Environment.NewLine + "               " +
                    string.Join("," + Environment.NewLine + "               ", Fields.Select(c => c.ToString())) 
                    + Environment.NewLine + "}";
        }

        /// <summary>
        /// Will instantiate a SEQUENCE from its defining MIB string.
        /// </summary>
        /// <param name="mibSequenceBlock">A string containing a "SEQUENCE" definition.</param>
        /// <returns>The SEQUENCE as defined.</returns>
        public static MibSequence FromString(string mibSequenceBlock)
        {
            return new MibSequence(mibSequenceBlock);
        }
    }
}
