/*
 * Parses a NOTIFICATION-TYPE definition block into a name, its OBJECTS list, STATUS, DESCRIPTION,
 * REFERENCE, and its parent plus sub-identifier, and writes it back out as MIB text. The private
 * constructor cuts the name off before the keyword, splits the rest into trimmed lines and walks
 * them with one index. A clause handler can move that index past the lines it reads, so the outer
 * loop resumes after a multi-line clause. Object names and the parent are resolved against the
 * caller's identifier list, so those definitions must already be parsed. MibObjectGroup reuses
 * both this parser and ToString by swapping the keyword text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mib.Model.Extensions;

namespace Mib.Model
{    
    /// <summary>
    /// The NOTIFICATION-TYPE MIB construct 
    /// </summary>
    public class MibNotificationType : MibObjectIdentifier
    {
        /// <summary>
        /// C'tor.
        /// </summary>
        public MibNotificationType()
        {
            // The private parsing constructor chains here, so Objects is already a list when the
            // OBJECTS clause adds to it, and any clause missing from the block keeps these
            // defaults.
            Objects = new List<MibObjectIdentifier>();
            Status = null;
            Description = Reference = string.Empty;
        }

        /// <summary>
        /// Use to increase readability on parsing a string.
        /// </summary>
        /// <param name="mibNotificationType">A string containing a notification-type definition.</param>
        /// <param name="parentIdentifiers">A list of identifier the passed notification-type might be the child of.</param>
        private MibNotificationType(string mibNotificationType, IEnumerable<MibObjectIdentifier> parentIdentifiers)
            : this()
        {
            var miblines = mibNotificationType.TrimStart(SmiKeywords.StartEndTrim).TrimEnd(SmiKeywords.StartEndTrim);
            var typeStart = miblines.IndexOf(SmiKeywords.NOTIFICATION_TYPE);
            if (typeStart == -1)
                throw new NotSupportedException();
            // Everything before the keyword becomes the name, so "linkDown NOTIFICATION-TYPE"
            // gives "linkDown"; a block without the keyword throws NotSupportedException.
            Name = miblines.Substring(0, typeStart).Trim();
            miblines = miblines.Substring(typeStart + SmiKeywords.NOTIFICATION_TYPE.Length).
                TrimStart(SmiKeywords.StartEndTrim);

            // Splits on CR LF or LF, whichever the text has.
            var mibLineParts = miblines.Split(new[] {"\r\n", "\n"}, StringSplitOptions.None);
            // Lines are trimmed up front so each one starts with its clause keyword, which the
            // switch keys on; this also drops the indentation of description text.
            mibLineParts = mibLineParts.Select(c => c.Trim()).ToArray();
            for (var j = 0; j < mibLineParts.Length; j++)
            {
                var inQuote = false;
                // inQuote is reset for every line, and only the line the outer loop stands on
                // passes through here; lines that a clause handler reads further down are used as
                // they stand.
                mibLineParts[j] = mibLineParts[j].RemoveComment(ref inQuote);

                // The clause keyword is the text up to the first space, or the whole line; blank
                // lines and keywords not listed in the switch are skipped.
                var split = mibLineParts[j].IndexOf(SmiKeywords.SPACE);
                var propertyName = string.Empty;
                if (split != -1)
                    propertyName = mibLineParts[j].Substring(0, split);
                else
                    propertyName = mibLineParts[j];
                switch (propertyName)
                {
                    case SmiKeywords.OBJECTS:
                        {
                            typeStart = mibLineParts[j].IndexOf(SmiKeywords.OBJECTS);
                            if (typeStart == -1)
                                throw new NotSupportedException();
                            mibLineParts[j] = mibLineParts[j].Substring(typeStart + SmiKeywords.OBJECTS.Length); ;
                            // The list may open on a later line: j moves to the first line holding
                            // the opening brace, and typeStart moves to that brace's position.
                            while (j < mibLineParts.Length)
                            {
                                var t = mibLineParts[j].IndexOf(SmiKeywords.CURLY_BRACKET_START);
                                if (t != -1)
                                {
                                    typeStart = t;
                                    break;
                                }
                                j++;
                            }

                            // Text after the opening brace starts the list. If the closing brace
                            // is on the same line, it is removed from that text. Otherwise,
                            // following lines are appended whole until the line holding the
                            // closing brace, and that line's text before the brace ends the list.
                            var objectString = new StringBuilder(mibLineParts[j].Substring(typeStart + 1).Trim());
                            if (mibLineParts[j].IndexOf(SmiKeywords.CURLY_BRACKET_STOP) == -1)
                            {
                                j++;
                                while (j < mibLineParts.Length)
                                {
                                    var t = mibLineParts[j].IndexOf(SmiKeywords.CURLY_BRACKET_STOP);
                                    if (t != -1)
                                    {
                                        typeStart = t;
                                        break;
                                    }
                                    // Lines are appended without a separator, so only the commas
                                    // keep names apart: "ifIndex," then "ifAdminStatus" gives
                                    // "ifIndex,ifAdminStatus".
                                    objectString.Append(mibLineParts[j++].Trim());
                                }
                                objectString.Append(mibLineParts[j].Substring(0, typeStart).Trim());
                            }
                            else
                                objectString.Replace(SmiKeywords.CURLY_BRACKET_STOP, string.Empty);

                            // For example, "{ ifIndex, ifAdminStatus }" yields the names ifIndex
                            // and ifAdminStatus; empty entries, such as one after a trailing
                            // comma, are dropped.
                            var objectParts = objectString.ToString().Split(new[] { SmiKeywords.COMMA }, StringSplitOptions.RemoveEmptyEntries);
                            var objectNames = objectParts.Select(c => c.Trim()).ToArray();
                            foreach (var n in objectNames)
                            {
                                // Each name must match exactly one identifier by Name. No match
                                // throws NotSupportedException, and SingleOrDefault throws
                                // InvalidOperationException on more than one match; Objects keeps
                                // the order of the list.
                                var parentid = parentIdentifiers.SingleOrDefault(c => c.Name == n);
                                if (parentid == null)
                                    throw new NotSupportedException();
                                Objects.Add(parentid);
                            }
                        }
                        break;
                    case SmiKeywords.REFERENCE:
                    case SmiKeywords.DESCRIPTION:
                        {
                            // DESCRIPTION and REFERENCE share this quoted-text reader; only the
                            // property that receives the text differs.
                            var isDescription = propertyName == SmiKeywords.DESCRIPTION;
                            var sb = new StringBuilder();

                            typeStart = mibLineParts[j].IndexOf(propertyName);
                            if (typeStart == -1)
                                throw new NotSupportedException();
                            mibLineParts[j] = mibLineParts[j].Substring(typeStart + propertyName.Length);

                            // The quoted text may start on a later line, so j moves to the first
                            // line containing a quote, and that opening quote is removed.
                            while (j < mibLineParts.Length)
                            {
                                if (mibLineParts[j].IndexOf(SmiKeywords.QUOTE) != -1)
                                    break;
                                j++;
                            }
                            mibLineParts[j] = mibLineParts[j].Remove(mibLineParts[j].IndexOf(SmiKeywords.QUOTE), 1);

                            // That same line is checked again, so text closing on one line ends
                            // the loop at once. Otherwise lines are appended until the one with
                            // the closing quote, whose quote is also removed. For example, lines
                            // "First part and second part" give "First part\nsecond part\n".
                            while (j < mibLineParts.Length)
                            {
                                if (mibLineParts[j].IndexOf(SmiKeywords.QUOTE) != -1)
                                    break;
                                sb.AppendLine(mibLineParts[j++]);
                            }
                            mibLineParts[j] = mibLineParts[j].Remove(mibLineParts[j].IndexOf(SmiKeywords.QUOTE), 1);
                            sb.AppendLine(mibLineParts[j]);
                            // The stored text always ends with a line break, so the closing quote
                            // that ToString writes lands on its own line.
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
                            // The rest of the line after STATUS, such as "current", is handed to
                            // GetStatusByMibTitle for the enum value.
                            status = mibLineParts[j].Substring(typeStart + SmiKeywords.STATUS.Length).Trim();
                            Status = status.GetStatusByMibTitle();
                        }
                        break;
                    case SmiKeywords.ASSIGNMENT:
                        {
                            typeStart = mibLineParts[j].IndexOf(SmiKeywords.ASSIGNMENT);
                            if (typeStart == -1)
                                throw new NotSupportedException();

                            // The value must sit on this one line with exactly one opening and one
                            // closing brace, so a value spread over lines or nested throws
                            // NotSupportedException.
                            var numOpenBrackets = mibLineParts[j].Count(c => c == '{');
                            var numClosedBracktes = mibLineParts[j].Count(c => c == '}');
                            if (numOpenBrackets == 0 || numClosedBracktes == 0 || numOpenBrackets > 1 || numClosedBracktes > 1)
                                throw new NotSupportedException();

                            // Removing the keyword and the braces, then splitting on spaces, turns
                            // "::= { linkTraps 3 }" into linkTraps and 3: the parent's name and
                            // this node's sub-identifier.
                            var vals = mibLineParts[j].Replace(SmiKeywords.ASSIGNMENT, string.Empty).
                                Replace(SmiKeywords.CURLY_BRACKET_START, string.Empty).Replace(SmiKeywords.CURLY_BRACKET_STOP, string.Empty).Trim().
                                Split(new[] { SmiKeywords.SPACE }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToArray();
                            if (vals.Length > 2 || vals.Length == 0)
                                throw new NotSupportedException();
                            // The parent must match exactly one entry of the supplied list; unlike
                            // the OBJECT-IDENTITY parser, no import list is consulted here.
                            var p = parentIdentifiers.SingleOrDefault(c => c.Name == vals[0]);
                            if (p == null)
                                throw new NotSupportedException();
                            Parent = p;
                            ObjectId = int.Parse(vals[1]);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Signals whether the notification-type was defined with "current" or "deprecated" status.
        /// </summary>
        public Enums.Status? Status { get; set; }

        /// <summary>
        /// The description of a notification-type. 
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// A reference for the description of a notification-type.
        /// </summary>
        public string Reference { get; set; }

        /// <summary>
        /// A list of object that form this notification-type.
        /// </summary>
        public List<MibObjectIdentifier> Objects { get; set; }

        /// <summary>
        /// Represents the notification-type as its defining MIB string.
        /// </summary>
        /// <returns>The string representing the notification-type.</returns>
        public override string ToString()
        {
            // An unnamed instance renders as an empty string.
            if (Name.Length < 1)
                return string.Empty;

            // MibObjectGroup replaces the NOTIFICATION-TYPE text in this output, so this header
            // literal also shapes the OBJECT-GROUP form.
            var sb = new StringBuilder(Name + "               NOTIFICATION-TYPE" + Environment.NewLine);
            // OBJECTS is always written, and an empty list comes out as "{  }".
            sb.AppendLine("               OBJECTS               { " + string.Join(", ", Objects.Select(c => c.Name)) + " }");
            if (Status != null)
                sb.AppendLine("               STATUS               " + Status.Value.GetMibTitle());
            if (!string.IsNullOrEmpty(Description))
            {
                sb.AppendLine("               DESCRIPTION");
                sb.AppendLine("\"" + Description + "\"");
            }
            if (!string.IsNullOrEmpty(Reference))
            {
                sb.AppendLine("               REFERENCE");
                sb.AppendLine("               \"" + Reference + "\"");
            }
            // Requires Parent to be set, which the parser does only when the block has an
            // assignment line.
            sb.AppendLine("               ::= { " + Parent.Name + " " + ObjectId + " }");
            sb.AppendLine();
            return sb.ToString();
        }

        /// <summary>
        /// Will instantiate a notification-type from its defining MIB string.
        /// </summary>
        /// <param name="mibNotificationType">A string containing a "NOTIFICATION-TYPE" definition.</param>
        /// <param name="parentIdentifiers">A list of identifier the passed notification-type might be the child of.</param>
        /// <returns>The NOTIFICATION-TYPE as defined.</returns>
        public static MibNotificationType FromString(string mibNotificationType, IEnumerable<MibObjectIdentifier> parentIdentifiers)
        {
            // Any parse failure surfaces as an exception from the constructor, so no partly filled
            // instance is returned.
            var notificationType = new MibNotificationType(mibNotificationType, parentIdentifiers);
            return notificationType;
        }
    }
}
