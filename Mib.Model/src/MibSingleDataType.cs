using System;
using System.Linq;

namespace Mib.Model
{
    /// <summary>
    /// A textual convention defined in an mib.
    /// </summary>
    public class MibSingleDataType
    {
        public const string SIZE = "SIZE";

        public MibSingleDataType()
        {
            Name = Type = string.Empty;
            MaxSize = MinSize = null;
        }

        /// <summary>
        /// Use to increase readibility on intsantiating.
        /// </summary>
        /// <param name="singleDataTypeBlock">A string containing means to construct.</param>
        private MibSingleDataType(string singleDataTypeBlock)
            : this()
        {
            // The form expected is Name ::= Type, optionally followed by a bracketed size such as
            // (SIZE (0..255)).
            var mibLine = singleDataTypeBlock.TrimStart(SmiKeywords.StartEndTrim).TrimEnd(SmiKeywords.StartEndTrim);
            var typeStart = mibLine.IndexOf(SmiKeywords.ASSIGNMENT);
            if (typeStart == -1)
                throw new NotSupportedException();
            Name = mibLine.Substring(0, typeStart).Trim();
            mibLine = mibLine.Remove(0, typeStart + SmiKeywords.ASSIGNMENT.Length);
            typeStart = mibLine.IndexOf(SmiKeywords.ROUND_BRACKET_START);
            if (typeStart == -1)
            {
                // With no round bracket there are no size limits and both sizes stay null.
                Type = mibLine.Trim();
                return;
            }
            Type = mibLine.Substring(0, typeStart).Trim();
            // Brackets, the word SIZE and spaces are removed, leaving for example 0..255.
            mibLine = mibLine.Substring(typeStart).Replace(SmiKeywords.ROUND_BRACKET_START, string.Empty).Replace(SmiKeywords.ROUND_BRACKET_STOP, string.Empty).Replace(SIZE, string.Empty).Replace(SmiKeywords.SPACE, string.Empty);
            // Splitting on dots and bars with empty entries removed turns 0..255 into 0 and 255,
            // 0..255|300 into 0 and 300; a single value such as 8 sets only MinSize.
            var sizeParts = mibLine.Split(new[] { ".", "|" }, StringSplitOptions.RemoveEmptyEntries);
            if (sizeParts.Length > 0)
                MinSize = int.Parse(sizeParts[0]);
            if (sizeParts.Length > 1)
                MaxSize = int.Parse(sizeParts[sizeParts.Length - 1]);
        }

        /// <summary>
        /// Name of the MIB data type.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The data type name.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Maximum amount a a variable's size.
        /// </summary>
        public int? MaxSize { get; set; }

        /// <summary>
        /// Minimum amount a a variable's size.
        /// </summary>
        public int? MinSize { get; set; }

        /// <summary>
        /// Represents the MIB data typeas its defining MIB string.
        /// </summary>
        /// <returns>The string representing the notification-type.</returns>
        public override string ToString()
        {
            if (Name.Length == 0)
                return string.Empty;

            var s = Name + "      " + SmiKeywords.ASSIGNMENT + SmiKeywords.SPACE + Type;
            // A maximum is written only with a minimum; a MaxSize without MinSize is not rendered.
            if (MinSize != null)
                s = s + " (SIZE(" + MinSize.Value + (MaxSize != null ? ".." + MaxSize.Value : string.Empty) + "))";
            return s;
        }

        /// <summary>
        /// Will instantiate a MIB data-typ from its defining MIB string.
        /// </summary>
        /// <param name="ingleDataTypeBlock">A string containing a "SingleDataType" definition.</param>
        /// <returns>The SingleDataType as defined.</returns>
        public static MibSingleDataType FromString(string ingleDataTypeBlock)
        {
            return new MibSingleDataType(ingleDataTypeBlock);
        }
    }
}
