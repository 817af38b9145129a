/*
 * Represents a MODULE-IDENTITY definition, parsing it from MIB text and writing it back out.
 * FromString runs the private constructor, which splits the block after the name into trimmed
 * lines and dispatches on each line's first word. Multi-line quoted values move the shared line
 * index forward, so one branch can consume several lines. The ::= line links Parent to a known
 * identifier or to a placeholder for an imported name. ToString then emits the fields in a fixed
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mib.Model.Extensions;
using Mib.Model.Extensions.Attributes;
namespace Mib.Model
{
    public class MibModuleIdentity : MibObjectIdentifier
    {
        /// <summary>
        /// Starts with an empty revision list and empty strings, so the parser can Add revisions
        /// and ToString can read Count straight away.
        /// </summary>
        public MibModuleIdentity()
        {
            Revisions = new List<MibModuleIdRevision>();
            Organization = ContactInfo = Description = string.Empty;
            LastUpdated = null;
            
        }
        public DateTime? LastUpdated { get; set; }
        public string Organization { get; set; }
        public string ContactInfo { get; set; }
        public string Description { get; set; }

        public List<MibModuleIdRevision> Revisions { get; set; }
        public override string ToString()
        {
            // An empty Name yields no text. Otherwise Parent must be set, since the closing line
            // reads Parent.Name.
            if(Name.Length < 1)
            return string.Empty;
            StringBuilder sb = new StringBuilder(Name + "     MODULE-IDENTITY" + Environment.NewLine);
            if (LastUpdated != null)
                sb.AppendLine("               LAST-UPDATED     \"" + LastUpdated.Value.ToString("u").Replace("-", string.Empty).Replace(":", string.Empty).Replace(" " , string.Empty) + "\"");
            if (! string.IsNullOrEmpty(Organization))
                sb.AppendLine("               ORGANIZATION     \"" +Organization +"\"");
            if (!string.IsNullOrEmpty(ContactInfo))
                sb.AppendLine("               CONTACT-INFO     \"" + ContactInfo  +"\"");
            if (!string.IsNullOrEmpty(Description))
                sb.AppendLine("               DESCRIPTION     \"" + Description +"\"");
            if(Revisions.Count>0)
                sb.AppendLine(string.Join(Environment.NewLine, Revisions.Select(c=>c.ToString()).ToArray()));
            sb.AppendLine("               ::= { " + Parent.Name + " " + ObjectId + " }");
            sb.AppendLine();
            return sb.ToString();
        }

        private MibModuleIdentity(string mibModuleIdentityBlock,IEnumerable<MibObjectIdentifier> parentIdentifiers, MibImportList imports)
            : this()
        {
            // Name is the text before MODULE-IDENTITY after trimming; a block without that keyword
            // throws NotSupportedException.
            string blockAfterName = mibModuleIdentityBlock.TrimStart(SmiKeywords.StartEndTrim).TrimEnd(SmiKeywords.StartEndTrim);
            int index = blockAfterName.IndexOf("MODULE-IDENTITY");
            if (index == -1)
                throw new NotSupportedException();
            Name = blockAfterName.Substring(0, index).Trim();
            blockAfterName =
                blockAfterName.Substring(index + "MODULE-IDENTITY".Length).TrimStart(SmiKeywords.StartEndTrim);

            // Splits on CR LF or LF, whichever the text has.
            string[] linesAfterMibDefinition =
                blockAfterName.Split(new string[] {"\r\n", "\n"}, StringSplitOptions.None).Select(c => c.Trim()).
                    ToArray();


            for (int i = 0; i < linesAfterMibDefinition.Length; i++)
            {
                // "--" outside quoted text starts a comment that runs to the end of the line.
                bool inQuote = false;
                // inQuote is reset for every line, so only a quote opened on the same line
                // protects a -- from being cut.
                linesAfterMibDefinition[i] = linesAfterMibDefinition[i].RemoveComment(ref inQuote);
                
                // The key is the text up to the first space, or the whole line. Lines whose key
                // matches no case are skipped.
                index = linesAfterMibDefinition[i].IndexOf(" ");
                string key = "";
                if (index != -1)
                    key = linesAfterMibDefinition[i].Substring(0, index);
                else
                    key = linesAfterMibDefinition[i];
                switch (key)
                {
                    case "LAST-UPDATED":
                        index = linesAfterMibDefinition[i].IndexOf("LAST-UPDATED");
                        if (index == -1)
                            throw new NotSupportedException();

                        string lastUpdate = linesAfterMibDefinition[i].Substring(index + "LAST-UPDATED".Length).Trim();
                        // The value must sit on this line with exactly two quotes; otherwise
                        // NotSupportedException is thrown.
                        if (lastUpdate.Count(c => c == '"') != 2)
                            throw new NotSupportedException();
                        lastUpdate = lastUpdate.Replace("\"", string.Empty);
                        LastUpdated = lastUpdate.NormalizeAsnDateTimeFormat();
                        break;
                    case "DESCRIPTION":
                    case "ORGANIZATION":
                    case "CONTACT-INFO":
                        // true selects Description, false selects Organization, and null selects
                        // ContactInfo.
                        bool? IsDescription = null;
                        if (key == "DESCRIPTION")
                            IsDescription = true;
                        else if (key == "ORGANIZATION")
                            IsDescription = false;

                        linesAfterMibDefinition[i] = linesAfterMibDefinition[i].Replace(key, string.Empty).Trim();
                        StringBuilder sb = new StringBuilder();

                        // Advances i to the first line holding a quote; if no line does, indexing
                        // at the end of the array throws.
                        for (; i < linesAfterMibDefinition.Length && linesAfterMibDefinition[i].IndexOf("\"") == -1; i++) ;
                        linesAfterMibDefinition[i] = linesAfterMibDefinition[i].Remove(linesAfterMibDefinition[i].IndexOf("\""), 1);
                        // With the opening quote removed, quote-free lines are appended up to the
                        // closing-quote line, which is appended without its quote. A two-line
                        // "Line one / line two" gives both lines, each ending in a newline. i
                        // stays on the closing line for the outer loop to step past.
                        while (i < linesAfterMibDefinition.Length && linesAfterMibDefinition[i].IndexOf("\"") == -1)
                        {
                            sb.AppendLine(linesAfterMibDefinition[i++]);
                        }
                        linesAfterMibDefinition[i] = linesAfterMibDefinition[i].Remove(linesAfterMibDefinition[i].IndexOf("\""), 1);
                        sb.AppendLine(linesAfterMibDefinition[i]);

                        if(IsDescription.HasValue)
                        if (IsDescription.Value)
                            Description = sb.ToString();
                        else
                            Organization = sb.ToString();
                        else
                            ContactInfo = sb.ToString();
                        break;
                    case "REVISION":
                        // The REVISION line itself opens the text, and i moves to the following
                        // line.
                        StringBuilder revision = new StringBuilder(linesAfterMibDefinition[i++] + Environment.NewLine);
                        while(i < linesAfterMibDefinition.Length)
                        {
                            // Blank lines are kept as empty lines and skipped; the first non-blank
                            // line starts the quoted part.
                            if(string.IsNullOrEmpty(linesAfterMibDefinition[i]))
                            {
                                i++;
                                revision.AppendLine();
                                continue;
                            }
                           
                            revision.AppendLine(linesAfterMibDefinition[i]);
                            // Appends lines until one holds a quote, keeping that quote's position
                            // in index.
                            for (;i < linesAfterMibDefinition.Length && (index = linesAfterMibDefinition[i].IndexOf("\"")) == -1;)
                            revision.AppendLine(linesAfterMibDefinition[++i]);
                            // Appends lines until a second quote turns up after index on the same
                            // line. A miss sets index to -1, so the following lines are searched
                            // from their start.
                            for (; i < linesAfterMibDefinition.Length && (index = linesAfterMibDefinition[i].IndexOf("\"", index + 1))== -1; revision.AppendLine(linesAfterMibDefinition[++i]));
                            break;
                        }
                        // The gathered text is parsed by MibModuleIdRevision.FromString and added
                        // in file order.
                        Revisions.Add(MibModuleIdRevision.FromString(revision.ToString()));
                        break;

                    case "::=":
                        index = linesAfterMibDefinition[i].IndexOf("::=");
                        if (index == -1)
                            throw new NotSupportedException();
                        int p1 = linesAfterMibDefinition[i].Count(c => c == '{');
                        int p2 = linesAfterMibDefinition[i].Count(c => c == '}');

                        // The line must hold exactly one { and one }, so the whole reference has
                        // to fit on one line.
                        if (p1 == 0 || p2 == 0 || p1 > 1 || p2 > 1)
                            throw new NotSupportedException();
                        // For ::= { parentName 5 } this leaves the tokens parentName and 5; one or
                        // two tokens pass the check below.
                        string[] vals =
                            linesAfterMibDefinition[i].Replace("::=", string.Empty).Replace("{", string.Empty).Replace(
                                "}", string.Empty).Trim().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries).
                                Select(c => c.Trim()).ToArray();
                        
                        var finalParent = (MibObjectIdentifier)null;


                        if (vals.Length > 2 || vals.Length == 0)
                            throw new NotSupportedException();

                        // A parent known by name wins. SingleOrDefault throws if two known
                        // identifiers share that name.
                        finalParent = parentIdentifiers.SingleOrDefault(c => c.Name == vals[0]);

                        if (finalParent == null)

                        {
                            // An unknown name must be imported, or NotSupportedException is
                            // thrown. The placeholder gets ObjectId 0, which ends the walk in
                            // MibObjectIdentifier.Oid.
                            if(!imports.ImportItems.Any(c=> c== vals[0]))
                                throw new NotSupportedException();

                            finalParent = new MibObjectIdentifier()
                                              {
                                                  Name=vals[0],
                                                 
                                              };
                        }

                        Parent = finalParent;

                        int val = 0;

                        // A second token that is not a number leaves ObjectId unchanged.
                        if (int.TryParse(vals[1], out val))
                            ObjectId = val;
                        break;
                }
            }
        }
        /// <summary>
        /// Public entry point; parse failures surface as exceptions from the constructor, mostly
        /// NotSupportedException.
        /// </summary>
        public static MibModuleIdentity FromString(string mibModuleIdentityBlock, IEnumerable<MibObjectIdentifier> parentIdentifiers, MibImportList imports)
        {
            return new MibModuleIdentity(mibModuleIdentityBlock, parentIdentifiers,imports);
        }
    }
}
