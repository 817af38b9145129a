using System;
using System.Linq;

namespace Mib.Model
{
    /// <summary>
    /// Used to define an import from an external MIB.
    /// </summary>
    public class MibImport
    {
        public const string IMPORTS_ITEMS_DEVIDE = ",";

        public MibImport()
        {
            From = string.Empty;
            Items = new string[0];
        }

        /// <summary>
        /// Init a import from a string.
        /// </summary>
        /// <param name="importBlok"></param>
        public MibImport(string importBlok)
            : this()
        {
            // The form expected is item, item FROM Module; everything before the first FROM
            // keyword is the item list.
            var mibLine = importBlok.TrimStart(SmiKeywords.StartEndTrim).TrimEnd(SmiKeywords.StartEndTrim);
            var typeStart = mibLine.IndexOf(SmiKeywords.FROM);
            if (typeStart == -1)
                throw new NotSupportedException();
            var importsItems = mibLine.Substring(0, typeStart).TrimStart(SmiKeywords.StartEndTrim).TrimEnd(SmiKeywords.StartEndTrim).Split(new string[] { IMPORTS_ITEMS_DEVIDE }, StringSplitOptions.RemoveEmptyEntries);
            // Items are trimmed so names split across lines keep no surrounding whitespace.
            Items = importsItems.Select(c => c.TrimStart(SmiKeywords.StartEndTrim).TrimEnd(SmiKeywords.StartEndTrim)).ToArray();
            // The module name is all text after FROM, trimmed at both ends.
            From = mibLine.Substring(typeStart + SmiKeywords.FROM.Length).TrimStart(SmiKeywords.StartEndTrim).TrimEnd(SmiKeywords.StartEndTrim);
        }

        /// <summary>
        /// Import comes from this MIB.
        /// </summary>
        public string From { get; set; }

        /// <summary>
        /// Names of the imported items.
        /// </summary>
        public string[] Items { get; set; }

        /// <summary>
        /// Represents the IMPORT as its defining MIB string.
        /// </summary>
        /// <returns>The string representing the IMPORT.</returns>
        public override string ToString()
        {
            // Items are written comma-separated on one line, followed by FROM on the next.
            return string.Join(", ", Items) + Environment.NewLine + "FROM " + From;
        }
    }
}
