using System;

namespace Mib.Model
{
    /// <summary>
    /// MIB value list item.
    /// </summary>
    public class MibValueListItem
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of MibValueListItem.
        /// </summary>
        public MibValueListItem()
        {
            Number = 0;
            Name = string.Empty;
        }

        /// <summary>
        /// Creates a new instance of MibValueListItem with values from string block.
        /// </summary>
        /// <param name="mibValueListItemBlock">Copy of a string block of a MIB value</param>
        private MibValueListItem(string mibValueListItemBlock)
        {
            // The text is trimmed of SmiKeywords.StartEndTrim first, so surrounding whitespace
            // from the split list does not end up in Name.
            string block = mibValueListItemBlock.TrimStart(SmiKeywords.StartEndTrim).TrimEnd(SmiKeywords.StartEndTrim);

            int start = block.IndexOf(ValueStart);
            if (start == -1)
                throw new NotSupportedException();

            Name = block.Substring(0, start).Trim();
            // Every occurrence of the name is removed, so what is left starts with "(", e.g.
            // "up(1)" leaves "(1)" and Number 1.
            block = block.Replace(Name, string.Empty).Trim();

            int end = block.IndexOf(ValueEnd);
            if (end == -1)
                throw new NotSupportedException();

            block = block.Substring(0, end).Replace(ValueStart, string.Empty).Trim();

            // The text between the brackets must be a plain integer; a name or an empty value
            // makes Int32.Parse throw.
            Number = Int32.Parse(block);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Number of list item
        /// </summary>
        public int Number { get; set; }
        
        /// <summary>
        /// Name of list item
        /// </summary>
        public string Name { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Gets a MibValueListItem from a given string block.
        /// </summary>
        /// <param name="mibValueListItemBlock">Copy of a string block of a MIB.</param>
        /// <returns>MibValueListItem instance.</returns>
        public static MibValueListItem FromString(string mibValueListItemBlock) { return new MibValueListItem(mibValueListItemBlock); }

        #endregion

        /// <summary>
        /// Value starting character.
        /// </summary>
        public const string ValueStart = "(";

        /// <summary>
        /// Value ending character.
        /// </summary>
        public const string ValueEnd = ")";

        #region Overrides

        /// <summary>
        /// Returns a string building new MIB.
        /// </summary>
        /// <returns></returns>
        public override string ToString() { return Name + ValueStart + Number.ToString() + ValueEnd; }

        #endregion
    }
}
