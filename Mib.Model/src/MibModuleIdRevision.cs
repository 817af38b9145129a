using System;
using System.Linq;
using System.Text;
using Mib.Model.Extensions;

namespace Mib.Model
{
    /// <summary>
    /// Per MIB used to describe revision dates.
    /// </summary>
    public class MibModuleIdRevision
    {
        public MibModuleIdRevision()
        {
            Description = string.Empty;
            RevisionDate = null;
        }

        /// <summary>
        /// Use to increase readibility on init.
        /// </summary>
        /// <param name="mibModuleIdRevisionBlock">A string containing the definition from the MIB file.</param>
        private MibModuleIdRevision(string mibModuleIdRevisionBlock)
        {
            // The form expected is REVISION "date" optionally followed by DESCRIPTION "text".
            var mibLine = mibModuleIdRevisionBlock.TrimStart(SmiKeywords.StartEndTrim).TrimEnd(SmiKeywords.StartEndTrim);
            var typeStart = mibLine.IndexOf(SmiKeywords.REVISION);
            if (typeStart == -1)
                throw new NotSupportedException();
            mibLine = mibLine.Substring(typeStart + SmiKeywords.REVISION.Length).Trim();
            // The date must follow REVISION directly inside quotes.
            if (!mibLine.StartsWith(SmiKeywords.QUOTE))
                throw new NotSupportedException();
            mibLine = mibLine.Remove(0, 1);
            typeStart = mibLine.IndexOf('"');
            if (typeStart == -1)
                throw new NotSupportedException();
            // The quoted text is converted through NormalizeAsnDateTimeFormat into RevisionDate.
            RevisionDate = mibLine.Substring(0, typeStart).Trim().NormalizeAsnDateTimeFormat();
            mibLine = mibLine.Substring(typeStart + 1).TrimStart(SmiKeywords.StartEndTrim);
            if (mibLine.StartsWith(SmiKeywords.DESCRIPTION))
            {
                // The description's opening quote is found and the text after it is kept.
                typeStart = mibLine.IndexOf(SmiKeywords.QUOTE);
                if (typeStart == -1)
                    throw new NotSupportedException();
                mibLine = mibLine.Substring(typeStart + 1);
                typeStart = mibLine.IndexOf(SmiKeywords.QUOTE);
                if (typeStart == -1)
                    throw new NotSupportedException();
                // All quotes are removed rather than cutting at the closing one, so any text after
                // the closing quote stays in the description.
                Description = mibLine.Replace(SmiKeywords.QUOTE, string.Empty);
            }
        }

        /// <summary>
        /// The date as DateTime object.
        /// </summary>
        public DateTime? RevisionDate { get; set; }

        /// <summary>
        /// A textual description of the date.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Represents the reversion date as its defining MIB string.
        /// </summary>
        /// <returns>The string representing the reversion name as defined in MIB.</returns>
        public override string ToString()
        {
            if (RevisionDate == null)
                return string.Empty;
            // The universal "u" format with dashes, colons and spaces removed, for example
            // 2000-01-02 03:04:05Z becomes 20000102030405Z.
            var sb = new StringBuilder("               REVISION     \"" + RevisionDate.Value.ToString("u").Replace("-", string.Empty).Replace(":", string.Empty).Replace(" ", string.Empty) + "\"" + Environment.NewLine);
            if (!string.IsNullOrEmpty(Description))
                sb.AppendLine("               DESCRIPTION     \"" + Description + "\"");
            return sb.ToString();
        }
        /// <summary>
        /// Will instantiate a MIB reversion date from its defining MIB string.
        /// </summary>
        /// <param name="mibModuleIdRevisionBlock">A string containing a "MibModuleIdRevision" definition.</param>
        /// <returns>The MibModuleIdRevision as defined.</returns>
        public static MibModuleIdRevision FromString(string mibModuleIdRevisionBlock)
        {
            return new MibModuleIdRevision(mibModuleIdRevisionBlock);
        }
    }
}
