using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mib.Model
{
    /// <summary>
    /// The IMPORTS clause of a module: one MibImport per FROM.
    /// </summary>
    public class MibImportList
    {
        public MibImportList()
        {
            Items = new List<MibImport>();
        }

        public List<MibImport> Items { get; set; }

        /// <summary>
        /// Names of all imported items, whatever module they come from.
        /// </summary>
        public IEnumerable<string> ImportItems
        {
            get { return Items.SelectMany(c => c.Items); }
        }

        /// <summary>
        /// Reads "IMPORTS a, b FROM X c FROM Y;": each FROM and the module name after it close one import.
        /// </summary>
        public static MibImportList FromString(string importsBlock)
        {
            var text = importsBlock.Trim(SmiKeywords.StartEndTrim);
            if (text.StartsWith(SmiKeywords.IMPORTS_BEGIN))
                text = text.Substring(SmiKeywords.IMPORTS_BEGIN.Length);
            var end = text.IndexOf(';');
            if (end != -1)
                text = text.Substring(0, end);
            var list = new MibImportList();
            foreach (Match match in Regex.Matches(text, @"[\s\S]*?\b" + SmiKeywords.FROM + @"\s+\S+"))
                list.Items.Add(new MibImport(match.Value));
            return list;
        }

        public override string ToString()
        {
            return SmiKeywords.IMPORTS_BEGIN + Environment.NewLine + string.Join(Environment.NewLine, Items) + ";";
        }
    }
}
