/*
 * Parses the text of an SMI MIB module into a model: the module name, the imports, one-line type
 * assignments and a list of objects that carry object identifiers. It can also write that model
 * back as text or as a .mib file, and can build a model by reflection from an annotated sample
 * object. FromString, FromFileStream and FromMibFileInfo wrap their input in a TextReader and hand
 * it to the private constructor. The constructor finds the "DEFINITIONS ::= BEGIN" line and reads
 * line by line. It passes an IMPORTS section to MibImportList and the first object header to
 * FillMibObjects, which goes on reading the same reader up to END. Each object parser receives
 * ObjectIdentifierList as it stands at that moment, so objects are built strictly in file order.
 * FromSampleObject walks fields, properties and their attributes, descending into nested object
 * identities through GetFillChildsObjectIdentity, and can record each object type's OID in a
 * caller-supplied dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Mib.Model.Base;
using Mib.Model.Extensions;
using Mib.Model.Extensions.Attributes;

namespace Mib.Model
{
    public class RootMib
    {
        /// <summary>
        /// Object header keywords, each with a leading space, so a line only matches where the
        /// keyword follows another token, as in "sysDescr OBJECT-TYPE"; a trimmed line made only of
        /// "OBJECT-TYPE" does not match. Every matching lambda in this class treats " OBJECT
        /// IDENTIFIER" as a header only when the same line also contains "::=". FirstOrDefault
        /// returns the first keyword in this array order that the line contains.
        /// </summary>
        public static readonly string[] MibObjectsName =
        {
            " MODULE-IDENTITY", " NOTIFICATION-TYPE", " NOTIFICATION-GROUP", " OBJECT-GROUP", " OBJECT IDENTIFIER",
            " OBJECT-IDENTITY", " OBJECT-TYPE", " TRAP-TYPE", " AGENT-CAPABILITIES", " MODULE-COMPLIANCE"
        };

        /// <summary>
        /// Leaves Imports and ModuleIdentity null and both lists empty; ToString tests the two
        /// references for null and the two lists for Count before writing them.
        /// </summary>
        public RootMib()
        {
            Name = string.Empty;
            Imports = null;
            ModuleIdentity = null;
            ObjectIdentifierList = new List<MibObjectIdentifier>();
            DataTypes = new List<MibSingleDataType>();
        }

        /// <summary>
        /// The whole parse runs inside this constructor, reading the reader forward once; the
        /// caller keeps ownership of the reader and disposes it afterwards.
        /// </summary>
        private RootMib(TextReader reader)
            : this()
        {
            // One builder is reused for every statement and every object, so it is cleared before
            // each new piece of text is collected into it.
            var block = new StringBuilder();
            string lineRead = reader.ReadLine();
            int commentIndex = 0;
            // Skips lines until one contains the DEFINITIONS marker and is not a whole-line
            // comment, or until the input has no more lines; in the latter case the last line read
            // is still used below as the source of the name.
            while ((lineRead.IndexOf("DEFINITIONS ::= BEGIN") == -1 || lineRead.TrimStart(SmiKeywords.StartEndTrim).StartsWith("--")) && reader.Peek() > -1)
            {
                lineRead = reader.ReadLine();
            }
            // The module name is whatever remains of the header line once the marker is removed,
            // so "IF-MIB DEFINITIONS ::= BEGIN" gives "IF-MIB".
            Name = lineRead.Replace("DEFINITIONS ::= BEGIN", string.Empty).Trim();
            // A trailing "--" comment on the header line is cut off the name.
            commentIndex = Name.IndexOf("--");
            if (commentIndex != -1)
            {
                Name = Name.Substring(0, commentIndex);
            }


            // Lines are trimmed before the test, so an indented END still stops the loop.
            // FillMibObjects reads on to END itself, so once it returns this loop normally finds
            // no further input.
            while (reader.Peek() > -1 && (lineRead = reader.ReadLine().Trim()) != "END")
            {
                if (string.IsNullOrEmpty(lineRead))
                {
                    continue;
                }

                // The builder is cleared once per non-blank line, before comment lines are
                // filtered out.
                block.Clear();

                // Whole-line comments are dropped before any matching is done.
                if (lineRead.StartsWith("--"))
                {
                    continue;
                }

                // Unlike FillMibObjects, this strips from the first "--" with a plain IndexOf and
                // does not track quoted text.
                commentIndex = lineRead.IndexOf("--");
                if (commentIndex != -1)
                {
                    lineRead = lineRead.Substring(0, commentIndex);
                }

                //IMPORTS
                if (lineRead.StartsWith("IMPORTS"))
                {
                    // The IMPORTS line itself goes into the block first, so an import list that
                    // ends on the same line never enters the loop below.
                    block.AppendLine(lineRead);
                    // Collects import lines until one contains a semicolon, the IMPORTS line
                    // itself included; reading past the end of input here gives a null line and
                    // throws.
                    while (!lineRead.Contains(";") && (lineRead = reader.ReadLine().Trim()) != "END")
                    {
                        if (!lineRead.StartsWith("--")) //ignore comment
                        {
                            block.AppendLine(lineRead);

                            if (lineRead.Contains(";"))
                            {
                                break;
                            }
                        }
                    }
                    // Imports is set before any object is parsed, and the module identity and
                    // object identity parsers receive it, so they only see imports that appear
                    // earlier in the file. A second IMPORTS section would replace the first.
                    Imports = MibImportList.FromString(block.ToString());
                    continue;
                }

                //สการหาเปิด-ปิดบล็อก mib items
                var block_end = MibObjectsName.FirstOrDefault(c => lineRead.Contains(c) && (c != " OBJECT IDENTIFIER" || lineRead.Contains("::=")));

                // A header line starts object collection, with that line already in the block and
                // the trimmed keyword as the current kind. For example, "ifTable OBJECT-TYPE"
                // passes "OBJECT-TYPE". FillMibObjects then consumes the rest of the module.
                if (block_end != null)
                {
                    block.AppendLine(lineRead);
                    FillMibObjects(reader, block, block_end.Trim());
                    continue;
                }

                // Any other line here must be an assignment with "::=" after at least one
                // character. A line with no "::=", or one that begins with it such as "::= {
                // system 1 }", raises NotSupportedException.
                commentIndex = lineRead.IndexOf("::=");
                if (commentIndex == -1 || commentIndex == 0)
                {
                    throw new NotSupportedException();
                }

                // A one-line assignment such as "Counter ::= INTEGER" is parsed into DataTypes; a
                // TEXTUAL-CONVENTION header line is not stored.
                if (!lineRead.Contains(" TEXTUAL-CONVENTION"))
                {
                    DataTypes.Add(MibSingleDataType.FromString(lineRead));
                }

                // One more line is read at once; if it is END, or it was the last line of input,
                // it is not examined further here.
                if ((lineRead = reader.ReadLine().Trim()) == "END" || reader.Peek() <= -1)
                {
                    continue;
                }

                // The look-ahead line is filtered for comments the same way as the main loop's
                // line.
                if (lineRead.StartsWith("--")) //ignore comment
                {
                    continue;
                }

                commentIndex = lineRead.IndexOf("--");
                if (commentIndex != -1)
                {
                    lineRead = lineRead.Substring(0, commentIndex); //strip out comment ex: CompValConstants  ::= 2   -- valueOf  compType Fan
                }

                // The look-ahead line may itself be an object header, in which case object
                // collection starts from it just as in the main loop.
                var block_end_2 = MibObjectsName.FirstOrDefault(c => lineRead.Contains(c) && (c != " OBJECT IDENTIFIER" || lineRead.Contains("::=")));

                if (block_end_2 != null)
                {
                    block.AppendLine(lineRead);
                    FillMibObjects(reader, block, block_end_2.Trim());
                }
                // A second one-line type right after the first is stored too.
                else if (lineRead.IndexOf("::=") > 0 && !lineRead.Contains(" TEXTUAL-CONVENTION"))
                {
                    DataTypes.Add(MibSingleDataType.FromString(lineRead));
                }
            }
        }

        /// <summary>
        /// Module name as cut from the DEFINITIONS line, or as set by FromSampleObject.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The one module identity; a second MODULE-IDENTITY block makes parsing throw
        /// NotSupportedException.
        /// </summary>
        public MibModuleIdentity ModuleIdentity { get; set; }

        public MibImportList Imports { get; set; }

        /// <summary>
        /// One-line type assignments in the order found, whether at top level or between objects.
        /// </summary>
        public List<MibSingleDataType> DataTypes { get; set; }

        /// <summary>
        /// Objects in the order they are built, each parser having seen only the earlier entries.
        /// ToString leaves out any MibModuleIdentity here because it writes ModuleIdentity
        /// separately.
        /// </summary>
        public List<MibObjectIdentifier> ObjectIdentifierList { get; set; }

        /// <summary>
        /// Accumulates lines of the current object into block until the next object header appears,
        /// builds the object from the block, then goes on with the next one in the same loop, so a
        /// module of many objects needs no deeper stack.
        /// </summary>
        private void FillMibObjects(TextReader reader, StringBuilder block, string mibObjectName)
        {
            // The header line that started this call is already in block; mibObjectName holds its
            // kind until the next header replaces it.
            string lineRead = string.Empty;
            int commentIndex = -1;
            // A "--" inside quoted text, which may span lines, is kept.
            bool inQuote = false;

            // Lines are trimmed, and reading stops at a line that is exactly END or when the input
            // runs out; END itself is consumed and not added to any block.
            while (reader.Peek() > -1 && (lineRead = reader.ReadLine().Trim()) != "END")
            {
                // A line starting with "--" is dropped only when no quoted text is open from an
                // earlier line.
                if (!inQuote && lineRead.StartsWith("--")) //ignore comment
                {
                    continue;
                }

                // RemoveComment gets inQuote by reference, so the open-quote state carries from
                // one line to the next for multi-line quoted text.
                lineRead = lineRead.RemoveComment(ref inQuote); //strip out comment ex: CompValConstants  ::= 2   -- valueOf  compType Fan

                var block_end = MibObjectsName.FirstOrDefault(c => lineRead.Contains(c) && (c != " OBJECT IDENTIFIER" || lineRead.Contains("::=")));

                // A new header ends the current object: the finished block is turned into its
                // model object before the new header line is appended. An OBJECT IDENTIFIER header
                // carries its "::=", so a syntax or SEQUENCE member of that type is none.
                if (block_end != null)
                {
                    // The trimmed keyword becomes the kind of the object that this header starts.
                    block_end = block_end.Trim();

                    // The finished block is turned into the model of its own kind, which is the
                    // previous header's kind and not the new one's. Each builder gets the list as
                    // it stands, so it can only see objects defined earlier.
                    switch (mibObjectName)
                    {
                        // A second module identity throws; the first is also added to
                        // ObjectIdentifierList, where later objects are given it as part of the
                        // list.
                        case "MODULE-IDENTITY":
                            if (ModuleIdentity != null) //Module identity is single instance for each document Mib
                            {
                                throw new NotSupportedException();
                            }
                            ModuleIdentity = MibModuleIdentity.FromString(block.ToString(), ObjectIdentifierList, Imports);
                            ObjectIdentifierList.Add(ModuleIdentity);
                            block.Clear();
                            break;
                        // These three kinds are read past: their lines are collected, then
                        // discarded without producing any model object.
                        case "TRAP-TYPE":
                        case "MODULE-COMPLIANCE":
                        case "AGENT-CAPABILITIES":
                            block.Clear();
                            break;
                        case "NOTIFICATION-TYPE":
                            ObjectIdentifierList.Add(MibNotificationType.FromString(block.ToString(), ObjectIdentifierList));
                            block.Clear();
                            break;
                        case "OBJECT IDENTIFIER":
                            ObjectIdentifierList.Add(MibObjectIdentifier.FromString(block.ToString(), ObjectIdentifierList));
                            block.Clear();
                            break;
                        case "OBJECT-IDENTITY":
                            ObjectIdentifierList.Add(MibObjectIdentity.FromString(block.ToString(), ObjectIdentifierList,
                                                                                  Imports));
                            block.Clear();
                            break;
                        case "OBJECT-TYPE":
                            ObjectIdentifierList.Add(MibObjectType.FromString(block.ToString(), ObjectIdentifierList));
                            block.Clear();
                            break;
                        case "OBJECT-GROUP":
                            ObjectIdentifierList.Add(MibObjectGroup.FromString(block.ToString(), ObjectIdentifierList));
                            block.Clear();
                            break;
                        case "NOTIFICATION-GROUP":
                            ObjectIdentifierList.Add(MibNotificationGroup.FromString(block.ToString(), ObjectIdentifierList));
                            block.Clear();
                            break;
                    }
                    // The new header line seeds the cleared block, and the loop goes on collecting
                    // the new object.
                    block.AppendLine(lineRead);
                    mibObjectName = block_end;
                    continue;
                }

                // A line with no "::=", or one that starts with it, such as "::= { ifEntry 1 }",
                // is part of the current object's body.
                commentIndex = lineRead.IndexOf("::=");
                if (commentIndex == -1 || commentIndex == 0)
                {
                    block.AppendLine(lineRead);
                }
                else if (lineRead.IndexOf("SEQUENCE", commentIndex) != -1) //must skip SEQUENCE {
                {
                    block.AppendLine(lineRead);
                }
                else
                {
                    // Any other "name ::= type" line is a one-line type assignment; it is stored
                    // unless it is a TEXTUAL-CONVENTION header. The block is kept, so the object
                    // collected so far is still built when the next header arrives.
                    if (!lineRead.Contains(" TEXTUAL-CONVENTION"))
                    {
                        DataTypes.Add(MibSingleDataType.FromString(lineRead));
                    }

                    // Reads ahead until the next object header, storing further one-line
                    // assignments and dropping every other line; the dropped lines never reach the
                    // block.
                    while (reader.Peek() > -1 && (lineRead = reader.ReadLine().Trim()) != "END")
                    {
                        if (lineRead.StartsWith("--")) //ignore comment
                        {
                            continue;
                        }

                        // Comments here are cut with a plain IndexOf, without the quote tracking
                        // of the outer loop.
                        commentIndex = lineRead.IndexOf("--");
                        if (commentIndex != -1)
                        {
                            lineRead = lineRead.Substring(0, commentIndex);
                        }

                        block_end = MibObjectsName.FirstOrDefault(c => lineRead.Contains(c) && (c != " OBJECT IDENTIFIER" || lineRead.Contains("::=")));

                        // A line that is not a header is only kept if it is itself a non-SEQUENCE,
                        // non-TEXTUAL-CONVENTION assignment. For example, "Foo ::= INTEGER" is
                        // stored, while "STATUS current" is skipped.
                        if (block_end == null)
                        {
                            // A further one-line type is stored too, as the first was.
                            commentIndex = lineRead.IndexOf("::=");
                            if (commentIndex > 0 && lineRead.IndexOf("SEQUENCE", commentIndex) == -1 && !lineRead.Contains(" TEXTUAL-CONVENTION"))
                            {
                                DataTypes.Add(MibSingleDataType.FromString(lineRead));
                            }
                            continue;
                        }

                        // Builds the pending object exactly as the outer switch does, then lets
                        // the new header start the next block.
                        switch (mibObjectName)
                        {
                            case "MODULE-IDENTITY":
                                if (ModuleIdentity != null) //Module identity is single instance for each document Mib
                                {
                                    throw new NotSupportedException();
                                }
                                // As in the outer switch, the module identity joins ObjectIdentifierList
                                // so the objects after a type assignment find it as their parent.
                                ModuleIdentity = MibModuleIdentity.FromString(block.ToString(), ObjectIdentifierList, Imports);
                                ObjectIdentifierList.Add(ModuleIdentity);
                                block.Clear();
                                break;
                            case "TRAP-TYPE":
                            case "MODULE-COMPLIANCE":
                            case "AGENT-CAPABILITIES":
                                block.Clear();
                                break;
                            case "NOTIFICATION-TYPE":
                                ObjectIdentifierList.Add(MibNotificationType.FromString(block.ToString(), ObjectIdentifierList));
                                block.Clear();
                                break;
                            case "OBJECT IDENTIFIER":
                                ObjectIdentifierList.Add(MibObjectIdentifier.FromString(block.ToString(), ObjectIdentifierList));
                                block.Clear();
                                break;
                            case "OBJECT-IDENTITY":
                                ObjectIdentifierList.Add(MibObjectIdentity.FromString(block.ToString(), ObjectIdentifierList,
                                                                                      Imports));
                                block.Clear();
                                break;
                            case "OBJECT-TYPE":
                                ObjectIdentifierList.Add(MibObjectType.FromString(block.ToString(), ObjectIdentifierList));
                                block.Clear();
                                break;
                            case "OBJECT-GROUP":
                                ObjectIdentifierList.Add(MibObjectGroup.FromString(block.ToString(), ObjectIdentifierList));
                                block.Clear();
                                break;
                            case "NOTIFICATION-GROUP":
                                ObjectIdentifierList.Add(MibNotificationGroup.FromString(block.ToString(), ObjectIdentifierList));
                                block.Clear();
                                break;
                        }
                        // The header that ended the skipping seeds the next block, and its trimmed
                        // keyword becomes the current kind for the outer loop.
                        block.AppendLine(lineRead);
                        mibObjectName = block_end.Trim();
                        // The skipping ends here; the outer loop goes on with the new object.
                        break;
                    }
                }
            }
            // When reading stops at END or at the end of input, the object still in the block is
            // built here, so the module's last object is not lost.
            if (block.Length > 0)
            {
                switch (mibObjectName)
                {
                    // If the module identity is the last object, it is set here and, unlike in the
                    // loops above, is not added to ObjectIdentifierList; ToString writes it from
                    // ModuleIdentity either way.
                    case "MODULE-IDENTITY":
                        if (ModuleIdentity != null) //Module identity is single instance for each document Mib
                        {
                            throw new NotSupportedException();
                        }
                        ModuleIdentity = MibModuleIdentity.FromString(block.ToString(), ObjectIdentifierList, Imports);
                        block.Clear();
                        break;
                    // The last object, if it is one of these three kinds, is discarded here just
                    // as in the loops.
                    case "TRAP-TYPE":
                    case "MODULE-COMPLIANCE":
                    case "AGENT-CAPABILITIES":
                        block.Clear();
                        break;
                    case "NOTIFICATION-TYPE":
                        ObjectIdentifierList.Add(MibNotificationType.FromString(block.ToString(), ObjectIdentifierList));
                        block.Clear();
                        break;
                    case "OBJECT IDENTIFIER":
                        ObjectIdentifierList.Add(MibObjectIdentifier.FromString(block.ToString(), ObjectIdentifierList));
                        block.Clear();
                        break;
                    case "OBJECT-IDENTITY":
                        ObjectIdentifierList.Add(MibObjectIdentity.FromString(block.ToString(), ObjectIdentifierList,
                                                                              Imports));
                        block.Clear();
                        break;
                    case "OBJECT-TYPE":
                        ObjectIdentifierList.Add(MibObjectType.FromString(block.ToString(), ObjectIdentifierList));
                        block.Clear();
                        break;
                    case "OBJECT-GROUP":
                        ObjectIdentifierList.Add(MibObjectGroup.FromString(block.ToString(), ObjectIdentifierList));
                        block.Clear();
                        break;
                    case "NOTIFICATION-GROUP":
                        ObjectIdentifierList.Add(MibNotificationGroup.FromString(block.ToString(), ObjectIdentifierList));
                        block.Clear();
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the header line, then imports, module identity, type assignments and the
        /// remaining objects, each part only when present, followed by a blank line and END.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder(this.Name + " DEFINITIONS ::= BEGIN" + Environment.NewLine);

            if (Imports != null)
                sb.AppendLine(Imports.ToString());

            if (ModuleIdentity != null)
                sb.AppendLine(ModuleIdentity.ToString());

            if (DataTypes.Count > 0)
            {
                // Type assignments are joined with line breaks and written before any object,
                // whatever their position in the parsed text.
                sb.AppendLine(string.Join(Environment.NewLine, DataTypes.Select(c => c.ToString())));
            }

            if (ObjectIdentifierList.Count > 0)
            {
                // The module identity is skipped here because it was already written from
                // ModuleIdentity, so it is not written twice.
                sb.AppendLine(string.Join(Environment.NewLine,
                                          ObjectIdentifierList.Where(c => !(c is MibModuleIdentity)).Select(c => c.ToString())));
            }
            sb.AppendLine();
            sb.Append("END");
            return sb.ToString();
        }

        /// <summary>
        /// Accepts only a path whose extension is ".mib" in any letter case; any other extension
        /// raises NotSupportedException before anything is touched.
        /// </summary>
        public FileInfo ToFile(string filePath)
        {
            var file = new FileInfo(filePath);
            if (file.Extension.ToLower() != ".mib")
            {
                throw new NotSupportedException();
            }

            // An existing file is deleted and recreated, so its old contents are replaced in full.
            if (file.Exists)
            {
                file.Delete();
            }

            using (var fileStream = file.Create())
            {
                // Text is encoded with Encoding.Default, so the bytes written depend on the
                // platform's default encoding.
                var block = Encoding.Default.GetBytes(this.ToString());
                fileStream.Write(block, 0, block.Length);
            }

            return file;
        }

        /// <summary>
        /// The reader is disposed only after the constructor has finished the whole parse.
        /// </summary>
        public static RootMib FromString(string rootMibString)
        {
            using (var tr = new StringReader(rootMibString))
            {
                return new RootMib(tr);
            }
        }

        /// <summary>
        /// Disposing the StreamReader also closes the FileStream passed in, so the caller cannot
        /// use that stream afterwards.
        /// </summary>
        public static RootMib FromFileStream(FileStream fileStream)
        {
            using (TextReader tr = new StreamReader(fileStream))
            {
                return new RootMib(tr);
            }
        }

        /// <summary>
        /// The same case-insensitive ".mib" check as in ToFile is applied before the file is opened
        /// by its full path.
        /// </summary>
        public static RootMib FromMibFileInfo(FileInfo mibFileInfo)
        {
            if (mibFileInfo.Extension.ToLower() != ".mib")
            {
                throw new NotSupportedException();
            }

            using (TextReader tr = new StreamReader(mibFileInfo.FullName))
            {
                return new RootMib(tr);
            }
        }

        /// <summary>
        /// The sample must be a ModuleIdentity, or NotSupportedException is raised. When
        /// oidDictionary is given, each object type found adds one entry keyed by RootOid plus its
        /// Oid; Dictionary.Add throws if two entries give the same key.
        /// </summary>
        public static RootMib FromSampleObject(object sampleObject, Dictionary<string,DictionaryEntry> oidDictionary=null)
        {
            if (!(sampleObject is ModuleIdentity)) //must be module-identity sample instance
                throw new NotSupportedException();

            // Non-public as well as public instance members are read, so private fields carrying
            // Smi attributes are included.
            var members = sampleObject.GetType().GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance);

            // The name is a fixed string rather than a value read from the sample.
            var mib = new RootMib { Name = "mibTelnoLio" };
            mib.ModuleIdentity = new MibModuleIdentity();
            mib.Imports = (sampleObject as ModuleIdentity).ImportList;

            // First throws if the sample's class has no SmiModuleIdentity attribute. The (int)
            // casts on TypeId unbox, so TypeId must hold a boxed int.
            var module_identity_attr = (SmiModuleIdentity)sampleObject.GetType().GetCustomAttributes(typeof(SmiModuleIdentity), true).First();
            mib.ModuleIdentity.Name = module_identity_attr.Name;
            mib.ModuleIdentity.Parent = new MibObjectIdentifier { Name = module_identity_attr.ParentName };
            mib.ModuleIdentity.ObjectId = (int)module_identity_attr.TypeId;

            // Only fields and properties are read; methods, constructors and other member kinds
            // are skipped.
            foreach (var member in members)
            {
                object value;
                switch (member.MemberType)
                {
                    case MemberTypes.Field:
                        value = ((FieldInfo)member).GetValue(sampleObject);
                        break;
                    case MemberTypes.Property:
                        value = ((PropertyInfo)member).GetValue(sampleObject, null);
                        break;
                    default:
                        continue;
                }

                // When the member carries no attributes, the attributes of its value's runtime
                // type are used instead.
                var attrs = member.GetCustomAttributes(false).Cast<Attribute>().ToArray();
                if (attrs.Length == 0)
                {
                    attrs = value.GetType().GetCustomAttributes(false).Cast<Attribute>().ToArray();
                }
                // Every attribute is tested against every kind independently, so one attribute can
                // set more than one value if it matches several kinds.
                foreach (var attribute in attrs)
                {
                    // The value of a member marked SmiObjectId replaces the ObjectId already taken
                    // from the class attribute.
                    if (attribute is SmiObjectId)
                    {
                        mib.ModuleIdentity.ObjectId = (int)value;
                    }

                    if (attribute is SmiContactInfo)
                    {
                        mib.ModuleIdentity.ContactInfo = (string)value;
                    }

                    if (attribute is SmiDescription)
                    {
                        mib.ModuleIdentity.Description = (string)value;
                    }

                    if (attribute is SmiContactInfo)
                    {
                        mib.ModuleIdentity.ContactInfo = (string)value;
                    }

                    if (attribute is SmiOrganization)
                    {
                        mib.ModuleIdentity.Organization = (string)value;
                    }

                    // The member value must be a DateTime, or the cast throws
                    // InvalidCastException.
                    if (attribute is SmiLastUpdate)
                    {
                        mib.ModuleIdentity.LastUpdated = (DateTime)value;
                    }

                    // The value must be a List<ModuleIdRevision>; each entry is copied into a new
                    // MibModuleIdRevision and appended in list order.
                    if (attribute is SmiModuleIdRevision)
                    {
                        mib.ModuleIdentity.Revisions.AddRange(((List<ModuleIdRevision>)value).Select(c => new MibModuleIdRevision()
                        {
                            Description = c.Description,
                            RevisionDate = c.RevisionDate
                        }));
                    }

                    // Describes a branch whose metadata comes from the attribute and whose
                    // children come from the member's value.
                    if (attribute is SmiObjectIdentity)
                    {
                        var obj = new MibObjectIdentity();

                        {
                            obj.Name = (attribute as SmiObjectIdentity).Name;
                            obj.ObjectId = (int)(attribute as SmiObjectIdentity).TypeId;

                            // Two object identities with the same TypeId under the module identity
                            // raise NotSupportedException; for example, two members both marked
                            // with TypeId 3 fail on the second.
                            if (mib.ObjectIdentifierList.Any(c => c.ObjectId == obj.ObjectId && c.Parent.Name == mib.ModuleIdentity.Name))
                            {
                                throw new NotSupportedException();
                            }

                            obj.Status = (attribute as SmiObjectIdentity).Status;
                            obj.Reference = (attribute as SmiObjectIdentity).Reference;

                            obj.Parent = mib.ModuleIdentity;
                            obj.Description = (attribute as SmiObjectIdentity).Description;

                            mib.ObjectIdentifierList.Add(obj);
                            // Descendants are appended right after their parent, so parents come
                            // before children in the list.
                            mib.ObjectIdentifierList.AddRange(GetFillChildsObjectIdentity(value, obj, oidDictionary));
                        }

                    }

                    // An object type is rejected if a direct child of the module identity already
                    // uses the same TypeId or the same Name.
                    if (attribute is SmiObjectType)
                    {
                        if (mib.ObjectIdentifierList.Any(c => (c.ObjectId == (int)(attribute as SmiObjectType).TypeId || c.Name == (attribute as SmiObjectType).Name) && c.Parent.Name == mib.ModuleIdentity.Name))
                        {
                            throw new NotSupportedException();
                        }

                        var obj = new MibObjectType
                        {
                            Parent = mib.ModuleIdentity,
                            Name = (attribute as SmiObjectType).Name,
                            Description = (attribute as SmiObjectType).Description,
                            Access = (attribute as SmiObjectType).Access,
                            Status = (attribute as SmiObjectType).Status,
                            ObjectId = (int)(attribute as SmiObjectType).TypeId,
                            Syntax = new MibSyntax
                            {
                                DataType = (attribute as SmiObjectType).Syntax.DataType,
                                MinSize = (attribute as SmiObjectType).Syntax.MinValue,
                                MaxSize = (attribute as SmiObjectType).Syntax.MaxValue
                            },
                            Reference = (attribute as SmiObjectType).Reference
                        };
                        mib.ObjectIdentifierList.Add(obj);
                        // The entry pairs the member's reflection info with the object that owns
                        // it.
                        if (oidDictionary != null)
                            oidDictionary.Add(Base.ModuleIdentity.RootOid + obj.Oid, new DictionaryEntry(member, sampleObject));
                    }
                }
            }
            return mib;
        }

        /// <summary>
        /// Recurses through nested object identities, with each level's objects parented to the
        /// identity above. Unlike FromSampleObject, it reads only attributes declared on members,
        /// never those of the value's type.
        /// </summary>
        private static MibObjectIdentifier[] GetFillChildsObjectIdentity(object curentObject, MibObjectIdentity ParentObj, Dictionary<string, DictionaryEntry> oidDictionary = null)
        {
            var members = curentObject.GetType().GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance);
            var list = new List<MibObjectIdentifier>();
            foreach (var member in members)
            {
                object value;
                switch (member.MemberType)
                {
                    case MemberTypes.Field:
                        value = ((FieldInfo)member).GetValue(curentObject);
                        break;
                    case MemberTypes.Property:
                        value = ((PropertyInfo)member).GetValue(curentObject, null);
                        break;
                    default:
                        continue;
                }

                var attrs = member.GetCustomAttributes(false).Cast<Attribute>().ToArray();
                foreach (Attribute attribute in attrs)
                {

                    if (attribute is SmiObjectType)
                    {
                        // Duplicate checks cover only this call's own list and its siblings under
                        // the same parent name, not the objects already in the RootMib.
                        if (list.Any(c => (c.ObjectId == (int)(attribute as SmiObjectType).TypeId ||
                            c.Name == (attribute as SmiObjectType).Name) && c.Parent.Name == ParentObj.Name))
                        {
                            throw new NotSupportedException();
                        }

                        var obj = new MibObjectType
                        {
                            Parent = ParentObj,
                            Name = (attribute as SmiObjectType).Name,
                            Description = (attribute as SmiObjectType).Description,
                            Access = (attribute as SmiObjectType).Access,
                            Status = (attribute as SmiObjectType).Status,
                            ObjectId = (int)(attribute as SmiObjectType).TypeId,
                            Syntax = new MibSyntax
                            {
                                DataType = (attribute as SmiObjectType).Syntax.DataType,
                                MinSize = (attribute as SmiObjectType).Syntax.MinValue,
                                MaxSize = (attribute as SmiObjectType).Syntax.MaxValue
                            },
                            Reference = (attribute as SmiObjectType).Reference
                        };
                        list.Add(obj);
                        // Nested object types are registered in the same way as top-level ones and
                        // share one dictionary, so a duplicate key anywhere in the tree throws.
                        if (oidDictionary != null)
                            oidDictionary.Add(Base.ModuleIdentity.RootOid + obj.Oid, new DictionaryEntry(member, curentObject));
                    }
                    if (attribute is SmiObjectIdentity)
                    {
                        var obj = new MibObjectIdentity();

                        {
                            obj.Name = (attribute as SmiObjectIdentity).Name;
                            obj.ObjectId = (int)(attribute as SmiObjectIdentity).TypeId;

                            // Sibling object identities must differ in TypeId only; a name clash
                            // is not checked here.
                            if (list.Any(c => c.ObjectId == obj.ObjectId && c.Parent.Name == ParentObj.Name))
                            {
                                throw new NotSupportedException();
                            }

                            obj.Status = (attribute as SmiObjectIdentity).Status;
                            obj.Reference = (attribute as SmiObjectIdentity).Reference;
                            obj.Parent = ParentObj;
                            obj.Description = (attribute as SmiObjectIdentity).Description;

                            list.Add(obj);

                            // Recursion goes as deep as object identities nest, and each subtree
                            // is appended after its parent.
                            list.AddRange(GetFillChildsObjectIdentity(value, obj, oidDictionary));
                        }
                    }

                }
            }

            // Returns a flat array in visit order, which the caller appends after the parent
            // identity.
            return list.ToArray();
        }
    }
}
