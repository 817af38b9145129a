using System;
using System.Linq;

namespace Mib.Model
{
    /// <summary>
    /// MIB syntax.
    /// </summary>
    public class MibSyntax
    {
        #region Constructors
        /// <summary>
        /// Creates a new instance of MibSyntax.
        /// </summary>
        public MibSyntax()
        {
            DataType = string.Empty;
            ValueList = new MibValueListItem[] { };
        }

        /// <summary>
        /// Creates a new instance of MibSyntax with values from string block.
        /// </summary>
        /// <param name="mibSyntaxBlock">Copy of a string block of a MIB syntax</param>
        private MibSyntax(string mibSyntaxBlock) : this()
        {
            string block = mibSyntaxBlock.TrimStart(SmiKeywords.StartEndTrim).TrimEnd(SmiKeywords.StartEndTrim);
            
            int start = block.IndexOf("SYNTAX");
            if (start == -1)
                throw new NotSupportedException();

            // Every "SYNTAX" in the block is removed, not only the leading keyword.
            block = block.Replace("SYNTAX", string.Empty).TrimStart(SmiKeywords.StartEndTrim);
            
            start = block.IndexOf("{");
            if (start == -1)
            {
                start = block.IndexOf("(");
                if (start == -1)
                    DataType = block.Trim();
                else
                {
                    DataType = block.Substring(0, start).Trim();
                    block = block.Replace(DataType, string.Empty);
                    // Only the range inside the last ")" is kept, with "SIZE", brackets and spaces
                    // removed, e.g. "OCTET STRING (SIZE (0..255))" leaves "0..255".
                    block = block.Substring(0, block.LastIndexOf(")")).Replace("(", string.Empty).Replace(")", string.Empty).Replace("SIZE", string.Empty).Replace(" ", string.Empty);

                    // Splitting on "." and "|" with empty parts dropped turns "0..255" into MinSize 0
                    // and MaxSize 255, "0..255|300" into 0 and 300; a single value such as
                    // "(SIZE (4))" sets only MinSize.
                    var tmp = block.Split(new string[] { ".", "|" }, StringSplitOptions.RemoveEmptyEntries);
                    if (tmp.Length > 0)
                        MinSize = Int32.Parse(tmp[0]);

                    if (tmp.Length > 1)
                        MaxSize = Int32.Parse(tmp[tmp.Length - 1]);
                }   
            }
            else
            {
                DataType = block.Substring(0, start).Trim();
                block = block.Substring(start).TrimStart(SmiKeywords.StartEndTrim);

                start = block.IndexOf("}");
                if (start == -1)
                    throw new NotSupportedException();

                // Line breaks are removed so items spread over several lines split cleanly on
                // commas, e.g. "up(1),\r\ndown(2)" gives "up(1)" and "down(2)".
                block = block.Replace("{", string.Empty).Replace("}", string.Empty).Replace(Environment.NewLine, string.Empty);

                string[] blocks = block.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                ValueList = blocks.Select(c => MibValueListItem.FromString(c)).ToArray();
            }
        }

        #endregion
                
        #region Properties
        /// <summary>
        /// DataType
        /// </summary>
        public string DataType { get; set; }

        /// <summary>
        /// Maximum size
        /// </summary>
        public int? MaxSize { get; set; }

        /// <summary>
        /// Minimimum size
        /// </summary>
        public int? MinSize { get; set; }

        /// <summary>
        /// Value list
        /// </summary>
        public MibValueListItem[] ValueList { get; set; }
        
        #endregion

        #region Overrides

        /// <summary>
        /// Returns a string building new MIB.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (DataType.Length < 1)
                return string.Empty;

            // A value list comes before a size range; when both exist only the list is written,
            // and a MaxSize without MinSize is never written.
            return "SYNTAX       " + DataType + " " +
                        ((ValueList.Length > 0) ? ("{" + Environment.NewLine + string.Join("," + Environment.NewLine, ValueList.Select(c => c.ToString())) + Environment.NewLine + "}") : 
                        ((MinSize != null) ? " (SIZE(" + MinSize.Value + ((MaxSize != null) ? (".." + MaxSize.Value) : string.Empty) + "))" : string.Empty));
        }

        #endregion
        
        /// <summary>
        /// Gets a MibSyntax from a given string block.
        /// </summary>
        /// <param name="mibSyntaxBlock">Copy of a string block of a SMI syntax.</param>
        /// <returns>MibSyntax instance.</returns>
        public static MibSyntax FromString(string mibSyntaxBlock) { return new MibSyntax(mibSyntaxBlock); }
    }
}
