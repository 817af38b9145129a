/*
 * Represents a named OBJECT IDENTIFIER node linked to its parent, parsed from MIB text and printed
 * back as one assignment line. Oid builds a dotted path by walking Parent links. FromString
 * resolves the parent against already parsed identifiers and creates a bare placeholder when none
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Mib.Model
{
    public class MibObjectIdentifier
    {
        public const string ParentStart = "{";
        public const string ParentEnd = "}";
      

        public MibObjectIdentifier()
        {
            Name = string.Empty;
            ObjectId = 0;
            Parent = null;
        }

        public string Name { get; set; }
        public int ObjectId { get; set; }

        public string Oid
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Starts with this node's own id and prepends each parent's id. The walk stops at
                // a null Parent or at the first parent with ObjectId 0. Ids of 3 on this node, 2
                // on its parent and 0 above give .2.3.
                sb.AppendFormat(".{0}", ObjectId);

                for(MibObjectIdentifier p = this; (p = GetParentMibObjectIdentifier(p)) != null && p.ObjectId>0; )
                {
                    sb.Insert(0, string.Format(".{0}", p.ObjectId));
                }

                return sb.ToString();
            }
        }
        public MibObjectIdentifier Parent { get; set; }
        
        public override string ToString()
        {
            // A node without a Parent prints nothing.
            if (Parent != null)
                return Name + "               OBJECT IDENTIFIER ::= { " + Parent.Name + " " + ObjectId + " }" + Environment.NewLine;
            return string.Empty;
        }

        private MibObjectIdentifier GetParentMibObjectIdentifier(MibObjectIdentifier curent)
        {
            return curent.Parent;
        }
        private MibObjectIdentifier(string mibObjectIdentifierBlock, IEnumerable<MibObjectIdentifier> parentIdentifiers)
            : this()
        {
            string blockAfterName;
            int index;
            {
                // For sub OBJECT IDENTIFIER ::= { parentName 7 } the name is sub. The text from
                // the first { with braces removed is parentName 7, which gives the parent token
                // parentName and ObjectId 7.
                blockAfterName = mibObjectIdentifierBlock.TrimStart(SmiKeywords.StartEndTrim).TrimEnd(SmiKeywords.StartEndTrim);
                index = blockAfterName.IndexOf("OBJECT IDENTIFIER");
                if (index == -1)
                    throw new NotSupportedException();
                Name = blockAfterName.Substring(0, index).Trim();

                // A block lacking ::=, a { or a space between parent and number throws
                // NotSupportedException.
                if (!blockAfterName.Contains("::="))
                    throw new NotSupportedException();

                index = blockAfterName.IndexOf(ParentStart);
                if (index == -1)
                {
                    throw new NotSupportedException();
                }
                blockAfterName = blockAfterName.Substring(index, blockAfterName.Length - index).
                    Replace(ParentStart, string.Empty).Replace(ParentEnd, string.Empty).TrimStart(SmiKeywords.StartEndTrim).TrimEnd(SmiKeywords.StartEndTrim);
                index = blockAfterName.IndexOf(" ");
                if (index == -1)
                {
                    throw new NotSupportedException();
                }
                string parentIdentifierName = blockAfterName.Substring(0, index).Trim();

                // An unmatched parent name becomes a placeholder with ObjectId 0, with no import
                // check. SingleOrDefault throws on duplicate names.
                Parent = parentIdentifiers.SingleOrDefault(c => c.Name == parentIdentifierName);
                if (Parent == null)
                {
                    Parent = new MibObjectIdentifier()
                                 {
                                     Name = parentIdentifierName,

                                 };
                }
                // Every occurrence of the parent name is removed, and the rest must be an integer,
                // or int.Parse throws FormatException.
                blockAfterName = blockAfterName.Replace(parentIdentifierName, string.Empty).Trim();
                
            }
            ObjectId = int.Parse(blockAfterName);

        }

        public static MibObjectIdentifier FromString(string mibObjectIdentifierBlock, IEnumerable<MibObjectIdentifier> parentIdentifiers)
        {
            return new MibObjectIdentifier(mibObjectIdentifierBlock, parentIdentifiers);
        }
    }
}
