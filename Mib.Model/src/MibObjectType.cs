/*
 * Parses one textual OBJECT-TYPE definition into properties and writes them back as MIB text. The
 * private constructor trims the block, takes the text before "OBJECT-TYPE" as Name, splits the
 * rest into trimmed lines with trailing comments removed, then walks the lines with one shared
 * index that each section handler moves past the lines it consumes. SYNTAX text goes to
 * MibSyntax.FromString, a SEQUENCE block to MibSequence.FromString, and the "::=" line looks up
 * Parent by name in the given identifiers. ToString emits the set fields in a fixed order and
 * reads Parent.Name, so Parent must be set whenever Name is not empty. FromString is the public
 * entry point and simply wraps the constructor.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using Mib.Model.Enums;
using Mib.Model.Extensions;

namespace Mib.Model
{
    /// <summary>
    /// MIB object type.
    /// </summary>
    public class MibObjectType : MibObjectIdentifier
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of MibObjectType.
        /// </summary>
        public MibObjectType()
        {
            // These defaults make ToString skip each optional line. Null Status and Access, empty
            // strings and an empty IndexList all fail its checks. A fresh MibSyntax has an empty
            // DataType, so its ToString yields an empty string instead of throwing on null.
            Status = null;
            Access = null;
            Description = Reference = DefaultValue = string.Empty;
            Syntax = new MibSyntax();
            Sequence = null;
            IndexList = new string[] {};
        }

        /// <summary>
        /// Creates a new instance of MibObjectType with values from string block.
        /// </summary>
        /// <param name="mibObjectTypeBlock">Copy of a string block of a MIB object type</param>
        /// <param name="parentIdentifiers">List of parent identifiers</param>
        private MibObjectType(string mibObjectTypeBlock, IEnumerable<MibObjectIdentifier> parentIdentifiers) : this()
        {
            // The whole definition text is one block; lines are split on CR LF or LF, whichever
            // the text has.
            string block = mibObjectTypeBlock.TrimStart(SmiKeywords.StartEndTrim).TrimEnd(SmiKeywords.StartEndTrim);
                                    
            // Name is all text before the first "OBJECT-TYPE". For "ifIndex OBJECT-TYPE" that
            // gives "ifIndex". A block without the keyword throws NotSupportedException.
            int start = block.IndexOf("OBJECT-TYPE");
            if (start == -1)
                throw new NotSupportedException();

            Name = block.Substring(0, start).Trim();
            block = block.Substring(start + "OBJECT-TYPE".Length).TrimStart(SmiKeywords.StartEndTrim);

            // StringSplitOptions.None keeps empty lines as "" entries. These match no case in the
            // switch below and are passed over.
            string[] blocks = block.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None).Select(c => c.Trim()).ToArray();

            // Trailing "--" comments are cut off every line before any section is read, so a
            // comment never ends up in a value; a "--" inside quoted text is kept.
            bool inQuote = false;
            // inQuote is passed by ref, so a quote opened on one line is still known to be open
            // when the next line is processed.
            for (int j = 0; j < blocks.Length; j++)
                blocks[j] = blocks[j].RemoveComment(ref inQuote);

            for(int i = 0; i < blocks.Length; i++)
            {

                // The section name is the first word of the line, or the whole line when it has no
                // space. A bare "DESCRIPTION" line therefore still matches its case.
                start = blocks[i].IndexOf(" ");

                string sectionName = "";
                if (start != -1)
                {
                    sectionName = blocks[i].Substring(0, start);
                    // This only works once SYNTAX has been read. With Syntax.DataType "IfEntry",
                    // the line "IfEntry ::= SEQUENCE {" becomes section "SEQUENCE".
                    if (Syntax != null && sectionName == Syntax.DataType && blocks[i].Contains(" SEQUENCE"))
                        sectionName = "SEQUENCE";
                }
                else
                {
                    sectionName = blocks[i];
                }

                // Lines whose first word matches no case, such as stray continuation text, are
                // ignored.
                switch(sectionName)
                {
                    #region SYNTAX
                    case "SYNTAX":
                        // SYNTAX continues until a line starts with a PropertyNames entry. For
                        // "SYNTAX INTEGER {", "up(1),", "down(2) }", "MAX-ACCESS read-only", the
                        // first three lines are joined and MAX-ACCESS stops the loop. Most entries
                        // end in a space, while REFERENCE and DESCRIPTION do not, so they also
                        // stop it when alone on a line.
                        var synBlock = new StringBuilder(blocks[i++]);

                        while (i < blocks.Length && !PropertyNames.Any(c => blocks[i].StartsWith(c)))
                            synBlock.AppendLine().Append(blocks[i++]);

                        i--; // Go a step back, because that block should also processed once

                        Syntax = MibSyntax.FromString(synBlock.ToString());
                        break;
                    #endregion
  
                    #region REFERENCE or DESCRIPTION
                    case "REFERENCE":
                    case "DESCRIPTION":
                        bool desc = sectionName == "DESCRIPTION";
                        var dBlock = new StringBuilder();

                        // remove DESCRIPTION or REFERENCE
                        start = blocks[i].IndexOf(sectionName);
                        if (start == -1)
                            throw new NotSupportedException();

                        // The keyword is cut first so a quote on the same line is found. Lines are
                        // then skipped until one holds a quote.
                        blocks[i] = blocks[i].Substring(start + sectionName.Length);

                        while (i != blocks.Length && blocks[i].IndexOf("\"") == -1)
                            i++;

                        // remove first "
                        blocks[i] = blocks[i].Remove(blocks[i].IndexOf("\""), 1);

                        // Trace for the line DESCRIPTION "abc". After the cut, the line is `
                        // "abc"`. The first quote is removed, and the remaining quote stops this
                        // loop. The last quote is then removed, and " abc" plus a newline becomes
                        // Description. In multi-line text, the opening line after its quote and
                        // every line up to the closing one are kept.
                        while (i < blocks.Length && blocks[i].IndexOf("\"") == -1)
                            dBlock.AppendLine(blocks[i++]);

                        // remove last "
                        blocks[i] = blocks[i].Remove(blocks[i].IndexOf("\""), 1);

                        dBlock.AppendLine(blocks[i]);

                        if (desc)
                            Description = dBlock.ToString();
                        else
                            Reference = dBlock.ToString();
                        break;
                    #endregion
                        
                    #region MAX-ACCESS or ACCESS
                    case "MAX-ACCESS":
                    case "ACCESS":
                        string acessVal = "";
                        // The value is whatever follows the keyword. "MAX-ACCESS read-only" gives
                        // "read-only", which GetAccessByMibTitle maps to an Access value.
                        start = blocks[i].IndexOf("MAX-ACCESS");
                        if (start != -1)
                            acessVal = blocks[i].Substring(start + "MAX-ACCESS".Length).Trim();
                        else
                        {
                            start = blocks[i].IndexOf("ACCESS");
                            if (start != -1)
                                acessVal = blocks[i].Substring(start + "ACCESS".Length).Trim();
                            else
                                throw new NotSupportedException();
                        }
                        Access = acessVal.GetAccessByMibTitle();
                        break;
                    #endregion
                    
                    #region STATUS
                    case "STATUS":
                        string statusVal = "";
                        // "STATUS current" yields "current", which GetStatusByMibTitle maps to a
                        // Status value.
                        start = blocks[i].IndexOf("STATUS");
                        if (start != -1)
                            statusVal = blocks[i].Substring(start + "STATUS".Length).Trim();
                        else
                            throw new NotSupportedException();

                        Status = statusVal.GetStatusByMibTitle();
                        break;
                    #endregion
                    
                    #region DEFVAL
                    case "DEFVAL":
                        start = blocks[i].IndexOf("DEFVAL");
                        if (start == -1)
                            throw new NotSupportedException();

                        // DEFVAL is kept as raw text and taken only from this line. "DEFVAL { 0 }"
                        // stores "{ 0 }".
                        DefaultValue = blocks[i].Substring(start + "DEFVAL".Length).Trim();                        
                        break;
                    #endregion

                    #region INDEX
                    case "INDEX":
                        var indBlock = new StringBuilder();
                        
                        start = blocks[i].IndexOf("INDEX");
                        if (start == -1)
                            throw new NotSupportedException();

                        // After the keyword is cut, lines are skipped until one holds "{". start
                        // keeps that brace's position for the substrings below.
                        blocks[i] = blocks[i].Substring(start + "INDEX".Length);
                        while (i < blocks.Length && (start = blocks[i].IndexOf("{")) == -1)
                            i++;

                        if (blocks[i].IndexOf("}") != -1)
                        {
                            // Removing "}" leaves start valid, because the closing brace comes
                            // after the opening one. "INDEX { ifIndex }" gives " ifIndex ", which
                            // becomes ["ifIndex"].
                            blocks[i] = blocks[i].Replace("}", string.Empty);
                            indBlock.Append(blocks[i].Substring(start+1));
                        }
                        else
                        {
                            indBlock.Append(blocks[i].Substring(start+1));

                            i++;
                            // Lines are appended with no separator, so the commas alone split
                            // names. "INDEX { a," then "b }" gives " a," + "b " and then ["a",
                            // "b"].
                            while (i < blocks.Length && (start = blocks[i].IndexOf("}")) == -1)
                                indBlock.Append(blocks[i++]);

                            indBlock.Append(blocks[i].Substring(0, start));                            
                        }

                        IndexList = indBlock.ToString().Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToArray();
                        break;
                    #endregion
                    
                    #region ::=
                    case "::=":
                        start = blocks[i].IndexOf("::=");
                        if (start == -1)
                            throw new NotSupportedException();

                        // The OID must sit on this single line with exactly one "{" and one "}".
                        // Braces spread over several lines throw NotSupportedException.
                        int countStart = blocks[i].Count(c => c == '{');
                        int countEnd = blocks[i].Count(c => c == '}');

                        if (countStart == 0 || countEnd == 0 || countStart > 1 || countEnd > 1)
                            throw new NotSupportedException();

                        // For "::= { ifEntry 1 }", removing "::=" and the braces, then splitting
                        // on spaces, gives ["ifEntry", "1"].
                        string[] vals = blocks[i].Replace("::=", string.Empty).Replace("{", string.Empty).Replace("}", string.Empty).Trim().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToArray();
                        
                        if (vals.Length > 2 || vals.Length == 0)
                            throw new NotSupportedException();

                        // SingleOrDefault throws if two parent identifiers share the name. A name
                        // that is not found throws NotSupportedException.
                        var parent = parentIdentifiers.SingleOrDefault(c => c.Name == vals[0]);
                        if (parent == null)
                            throw new NotSupportedException();

                        Parent = parent;
                        ObjectId = Int32.Parse(vals[1]);
                        break;
                    #endregion
                    
                    #region SEQUENCE
                    case "SEQUENCE":
                        var seqBlock = new StringBuilder();

                        // The block starts at the "X ::= SEQUENCE {" line and runs through the
                        // first line holding "}", which is included.
                        while (blocks[i].IndexOf("}") == -1)
                            seqBlock.AppendLine(blocks[i++]);

                        seqBlock.AppendLine(blocks[i]);

                        Sequence = MibSequence.FromString(seqBlock.ToString());
                        break;
                    #endregion
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Status
        /// </summary>
        public Status? Status { get; set; }

        /// <summary>
        /// Access
        /// </summary>
        public Access? Access { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Reference
        /// </summary>
        public string Reference { get; set; }

        /// <summary>
        /// Syntax
        /// </summary>
        public MibSyntax Syntax { get; set; }

        /// <summary>
        /// Indexlist
        /// </summary>
        public string[] IndexList { get; set; }

        /// <summary>
        /// Default value
        /// </summary>
        public string DefaultValue { get; set; }
        
        /// <summary>
        /// Sequence
        /// </summary>
        public MibSequence Sequence { get; set; }

        /// <summary>
        /// Property names.
        /// </summary>
        public string[] PropertyNames = new string[] { "SYNTAX ", "STATUS ", "REFERENCE", "MAX-ACCESS ", "INDEX ", "DESCRIPTION", "DEFVAL ", "ACCESS ", "::= " };

        #endregion

        #region Overrides

        /// <summary>
        /// Returns a string building new MIB.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // An instance with an empty Name, such as one from the default constructor, produces
            // no text at all.
            if (Name.Length < 1)
                return "";

            StringBuilder st = new StringBuilder(Name + "     OBJECT-TYPE" + Environment.NewLine);
            st.AppendLine("               " + Syntax.ToString());

            if (Access != null)
                st.AppendLine("               MAX-ACCESS     " + Access.Value.GetMibTitle());
            
            if (Status != null)
                st.AppendLine("               STATUS     " + Status.Value.GetMibTitle());
            
            if (!string.IsNullOrEmpty(Description))
            {
                st.AppendLine("               DESCRIPTION     ");
                // A parsed Description already ends with a newline, so the closing quote lands on
                // its own line.
                st.AppendLine("\"" + Description + "\"");
            }
            
            if (!string.IsNullOrEmpty(DefaultValue))
                st.AppendLine("               DEFVAL     " + DefaultValue);
            
            if (!string.IsNullOrEmpty(Reference))
            {
                st.AppendLine("               REFERENCE");
                st.AppendLine("     \"" + Reference + "\"");
            }
            
            if (IndexList.Length > 0)
                st.AppendLine("               INDEX      { " + string.Join(", ", IndexList) + " }");
            
            // The OID line is always written and reads Parent.Name, which the "::=" section sets
            // during parsing.
            st.AppendLine("               ::=     { " + Parent.Name + " " + ObjectId + " }");
            
            st.AppendLine();

            // A parsed SEQUENCE is written after the object definition, separated from it by a
            // blank line.
            if (Sequence != null)
                st.AppendLine(Sequence.ToString());

            st.AppendLine();

            return st.ToString();
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Gets a MibObjectType from a given string block.
        /// </summary>
        /// <param name="mibObjectTypeBlock">Copy of a string block of a MIB object type.</param>
        /// <param name="parentIdentifiers">List of parent identifiers.</param>
        /// <returns>MibObjectType instance.</returns>
        public static MibObjectType FromString(string mibObjectTypeBlock, IEnumerable<MibObjectIdentifier> parentIdentifiers) { return new MibObjectType(mibObjectTypeBlock, parentIdentifiers); }

        #endregion
    }
}
