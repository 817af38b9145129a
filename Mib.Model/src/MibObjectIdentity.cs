/*
 * Parses an OBJECT-IDENTITY definition block into its name, STATUS, DESCRIPTION, REFERENCE and its
 * place under a parent node, and writes it back out as MIB text. The private constructor takes the
 * name before the keyword and then walks the trimmed lines with one index. The quoted-text reader
 * can move that index past the lines it consumes. The parent is looked up in the supplied
 * identifiers first and then in the import list, so a parent from another MIB gets a placeholder
 * that carries only its name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mib.Model.Extensions;

namespace Mib.Model
{
    /// <summary>
    /// A MIB OBJECT-IDENTITY construct.
    /// </summary>
    public class MibObjectIdentity : MibObjectIdentifier
    {       
        /// <summary>
        /// Keyword prefixes of the clauses this construct can hold; the trailing spaces are part of
        /// the entries, and the parser below matches clauses through SmiKeywords.
        /// </summary>
        public string[] PropertyNames = { "STATUS ", "REFERENCE", "DESCRIPTION", "::= "};

        /// <summary>
        /// Use to instantiate a OBJECT-IDENTITY from a string.
        /// </summary>
        private MibObjectIdentity(string mibObjectIdentityBlock, IEnumerable<MibObjectIdentifier> parentIdentifiers, MibImportList imports)
            : this()
        {
            var miblines = mibObjectIdentityBlock.TrimStart(SmiKeywords.StartEndTrim).TrimEnd(SmiKeywords.StartEndTrim);
            var typeStart = miblines.IndexOf(SmiKeywords.OBJECT_IDENTITY);
            if (typeStart == -1)
                throw new NotSupportedException();
            // Text before the keyword becomes the name; a block without the keyword throws
            // NotSupportedException.
            Name = miblines.Substring(0, typeStart).Trim();

            miblines = miblines.Substring(typeStart + SmiKeywords.OBJECT_IDENTITY.Length).
                TrimStart(SmiKeywords.StartEndTrim);

            var mibLineParts = miblines.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // Trimming puts each clause keyword at the start of its line for the switch, and it
            // drops the indentation of description text.
            mibLineParts = mibLineParts.Select(c => c.Trim()).ToArray();
            for (var j = 0; j < mibLineParts.Length; j++)
            {
                var inQuote = false;
                // inQuote starts false on every line, and only the line the outer loop stands on
                // passes through here; lines read by the quoted-text reader are used as they
                // stand.
                mibLineParts[j] = mibLineParts[j].RemoveComment(ref inQuote);

                // The clause keyword is the text before the first space, or the whole line; blank
                // lines and other keywords fall through the switch untouched.
                var split = mibLineParts[j].IndexOf(SmiKeywords.SPACE);
                var propertyName = string.Empty;
                if (split != -1)
                    propertyName = mibLineParts[j].Substring(0, split);
                else
                    propertyName = mibLineParts[j];
                switch (propertyName)
                {
                    case SmiKeywords.REFERENCE:
                    case SmiKeywords.DESCRIPTION:
                        {
                            var isDescription = propertyName == SmiKeywords.DESCRIPTION;
                            var sb = new StringBuilder();
                            typeStart = mibLineParts[j].IndexOf(propertyName);
                            if (typeStart == -1)
                                throw new NotSupportedException();
                            // The remainder after the keyword is trimmed here. The opening quote
                            // may still sit on a later line, and the scan below finds it.
                            mibLineParts[j] = mibLineParts[j].Substring(typeStart + propertyName.Length).Trim();

                            while (j < mibLineParts.Length)
                            {
                                if (mibLineParts[j].IndexOf(SmiKeywords.QUOTE) != -1)
                                    break;
                                j++;
                            }
                            mibLineParts[j] = mibLineParts[j].Remove(mibLineParts[j].IndexOf(SmiKeywords.QUOTE), 1);

                            // The line with the opening quote is checked again after that quote is
                            // removed, so text closing on the same line ends the loop at once.
                            // Otherwise, lines are collected until the closing quote, each
                            // followed by a line break. For example, "Root of the tree" on one
                            // line gives that text plus a newline.
                            while (j < mibLineParts.Length)
                            {
                                if (mibLineParts[j].IndexOf(SmiKeywords.QUOTE) != -1)
                                    break;
                                sb.AppendLine(mibLineParts[j++]);
                            }
                            mibLineParts[j] = mibLineParts[j].Remove(mibLineParts[j].IndexOf(SmiKeywords.QUOTE), 1);
                            sb.AppendLine(mibLineParts[j]);
                            if (isDescription)
                                Description = sb.ToString();
                            else
                                Reference = sb.ToString();
                        }
                        break;
                    case SmiKeywords.STATUS:
                        {
                            var status = string.Empty;
                            typeStart = mibLineParts[j].IndexOf(SmiKeywords.STATUS);
                            if (typeStart == -1)
                                throw new NotSupportedException();
                            // Whatever follows STATUS on the line, such as current or deprecated,
                            // is handed to GetStatusByMibTitle.
                            status = mibLineParts[j].Substring(typeStart + SmiKeywords.STATUS.Length).Trim();
                            Status = status.GetStatusByMibTitle();
                        }
                        break;
                    case SmiKeywords.ASSIGNMENT:
                        {
                            typeStart = mibLineParts[j].IndexOf(SmiKeywords.ASSIGNMENT);
                            if (typeStart == -1)
                                throw new NotSupportedException();

                            var numOpenBrackets = mibLineParts[j].Count(c => c == '{');
                            var numClosedBracktes = mibLineParts[j].Count(c => c == '}');
                            // The whole value must be on this line with exactly one pair of
                            // braces, as in "::= { enterprises 42 }".
                            if (numOpenBrackets == 0 || numClosedBracktes == 0 || numOpenBrackets > 1 || numClosedBracktes > 1)
                                throw new NotSupportedException();

                            // Removing the keyword and the braces, then splitting on spaces, turns
                            // that example into enterprises and 42: the parent name and the
                            // sub-identifier that ObjectId receives.
                            var vals = mibLineParts[j].Replace(SmiKeywords.ASSIGNMENT, string.Empty).
                                Replace(SmiKeywords.CURLY_BRACKET_START, string.Empty).Replace(SmiKeywords.CURLY_BRACKET_STOP, string.Empty).Trim().
                                Split(new[] { SmiKeywords.SPACE }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToArray();
                            if (vals.Length > 2 || vals.Length == 0)
                                throw new NotSupportedException();
                            MibObjectIdentifier pId = null;
                            if (vals.Length > 2 || vals.Length == 0)
                                throw new NotSupportedException();
                            // A local parent must match exactly one identifier by name;
                            // SingleOrDefault throws InvalidOperationException if there are
                            // duplicates.
                            pId = parentIdentifiers.SingleOrDefault(c => c.Name == vals[0]);
                            if (pId == null)
                            {
                                //parent does not exist in my list, but may be imported
                                if (!imports.ImportItems.Any(c => c == vals[0]))
                                    throw new NotSupportedException();
                                // so i create a blind parent that forces further check-ups
                                pId = new MibObjectIdentifier { Name = vals[0] };
                            }
                            // Parent may thus be a placeholder holding only a name; ToString reads
                            // nothing from it but that name.
                            Parent = pId;
                            ObjectId = int.Parse(vals[1]);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// C'tor
        /// </summary>
        public MibObjectIdentity()
        {
            // The parsing constructor chains here, so clauses absent from the block leave these
            // empty defaults in place.
            Description = Reference = string.Empty;
            Status = null;
        }

        /// <summary>
        /// The string descriping the identity.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// A string referencing another identity description.
        /// </summary>
        public string Reference { get; set; }

        /// <summary>
        /// Represents the state of the OBJECT-IDENTITY: current or deprecated 
        /// </summary>
        public Enums.Status? Status { get; set; }

        /// <summary>
        /// Represents the object-identity as its defining MIB string.
        /// </summary>
        /// <returns>The string representing the object-identity.</returns>
        public override string ToString()
        {
            if (Name.Length < 1)
                return string.Empty;
            // The header puts a single space before the keyword, unlike the padded
            // NOTIFICATION-TYPE header, and no OBJECTS clause is written.
            var sb = new StringBuilder(Name + SmiKeywords.SPACE + SmiKeywords.OBJECT_IDENTITY + Environment.NewLine);
            if (Status != null)
                sb.AppendLine("               STATUS               " + Status.Value.GetMibTitle());
            if (!string.IsNullOrEmpty(Description))
            {
                sb.AppendLine("               DESCRIPTION");
                // Parsed descriptions already end with a line break, so the closing quote falls on
                // its own line.
                sb.AppendLine("\"" + Description + "\"");
            }
            if (!string.IsNullOrEmpty(Reference))
            {
                sb.AppendLine("               REFERENCE");
                sb.AppendLine("               \"" + Reference + "\"");
            }
            // Requires Parent to be set; for an imported parent, only the placeholder's name is
            // printed.
            sb.AppendLine("               ::= { " + Parent.Name + " " + ObjectId + " }");
            sb.AppendLine();
            return sb.ToString();
        }

        /// <summary>
        /// Will instantiate a object-identifier from its defining MIB string.
        /// </summary>
        /// <param name="mibObjectIdentityBlock">A string containing a "OBJECT-IDENTIFIER" definition.</param>
        /// <param name="parentIdentifiers">A list of identifier the passed notification-type might be the child of.</param>
        /// <param name="imports">An import list the passed OBJECT-IDENTITY might refer to.</param>
        /// <returns>The OBJECT-IDENTITY as defined.</returns>
        public static MibObjectIdentity FromString(string mibObjectIdentityBlock, IEnumerable<MibObjectIdentifier> parentIdentifiers, MibImportList imports)
        {
            // Any parse failure is thrown from the constructor, so callers get either a filled
            // instance or an exception.
            return new MibObjectIdentity(mibObjectIdentityBlock, parentIdentifiers, imports);
        }
    }
}
