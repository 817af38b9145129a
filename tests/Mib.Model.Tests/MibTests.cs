/*
 * Tests for the Mib.Model reader, writer and generator. Most tests start from the SAMPLE-MIB.mib
 * file, or from its text edited with string replacements, and compare the parsed result through
 * Tree, which flattens a module into "name oid" strings so that whole trees compare in one
 * assertion. Unit, Station and TwiceNumbered are annotated sample objects:
 * RootMib.FromSampleObject turns them into a module and fills an OID map, and the rejection test
 * uses them for the cases it must refuse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mib.Model;
using Mib.Model.Base;
using Mib.Model.Enums;
using Mib.Model.Extensions.Attributes;
using Xunit;

namespace Mib.Model.Tests
{
    /// <summary>
    /// Identity number 1 puts this node at .80000.1 in the generated module, and its two fields
    /// become .80000.1.1 and .80000.1.2.
    /// </summary>
    [SmiObjectIdentity("unit", 1, Status.Current, Description = "One unit")]
    public class Unit : ObjectIdentity
    {
        /// <summary>
        /// No syntax type is given here, unlike Count, whose Integer32 the generation test reads
        /// back from the written module.
        /// </summary>
        [SmiObjectType("unitName", 1, Status.Current, Access.ReadOnly)]
        public string Name = "u1";
        [SmiObjectType("unitCount", 2, Status.Current, Access.ReadWrite, SyntaxDefaultType.Integer32)]
        public int Count = 3;
    }

    public class Station : ModuleIdentity
    {
        [SmiLastUpdate]
        public override DateTime? LastUpdated { get; set; } = new DateTime(2024, 1, 15);
        /// <summary>
        /// Has no attribute of its own: its place in the tree comes from the SmiObjectIdentity on
        /// Unit.
        /// </summary>
        public Unit Unit = new Unit();
        /// <summary>
        /// Number 2 sits beside Unit's number 1, giving .80000.2, which the OID map ties to the
        /// Station instance itself.
        /// </summary>
        [SmiObjectType("uptime", 2, Status.Current, Access.ReadOnly, SyntaxDefaultType.TimeTicks)]
        public int Uptime = 42;
    }

    /// <summary>
    /// Again reuses number 2, already taken by Uptime, so generating from this type must throw
    /// NotSupportedException.
    /// </summary>
    public class TwiceNumbered : Station
    {
        [SmiObjectType("again", 2, Status.Current, Access.ReadOnly)]
        public int Again = 1;
    }

    public class MibTests
    {
        /// <summary>
        /// The sample file is looked up beside the test assembly, so it has to be copied to the
        /// output folder.
        /// </summary>
        static readonly string SampleFile = Path.Combine(Path.GetDirectoryName(typeof(MibTests).Assembly.Location), "SAMPLE-MIB.mib");

        static string[] Tree(RootMib mib)
        {
            return mib.ObjectIdentifierList.Select(c => c.Name + " " + c.Oid).ToArray();
        }

        [Fact]
        public void ParsesMibFileIntoTreeWithOids()
        {
            var mib = RootMib.FromMibFileInfo(new FileInfo(SampleFile));

            Assert.Equal("SAMPLE-MIB", mib.Name);
            // OIDs are relative and begin at the module's number, because its parent, enterprises,
            // is imported rather than defined here.
            Assert.Equal(new[] { "sampleMib .99999", "sampleObjects .99999.1", "sampleName .99999.1.1", "sampleState .99999.1.2", "sampleStateChange .99999.2" }, Tree(mib));
            Assert.Equal("enterprises", mib.ModuleIdentity.Parent.Name);
            var level = Assert.Single(mib.DataTypes);
            Assert.Equal(new object[] { "SampleLevel", "Integer32", 0, 100 }, new object[] { level.Name, level.Type, level.MinSize, level.MaxSize });
            // Index 2 is sampleName, in the same order as the expected tree above; index 4 is the
            // notification.
            var name = (MibObjectType)mib.ObjectIdentifierList[2];
            Assert.Equal(new object[] { "DisplayString", 0, 32, Access.ReadOnly }, new object[] { name.Syntax.DataType, name.Syntax.MinSize, name.Syntax.MaxSize, name.Access });
            Assert.Equal("sampleState", Assert.Single(((MibNotificationType)mib.ObjectIdentifierList[4]).Objects).Name);
        }

        [Fact]
        public void DashesInQuotedTextAndSizeAlternativesAreRead()
        {
            // The first two replacements check that a range with alternatives keeps its lowest and
            // highest bounds, for example "(0 | 10..100)" gives 0 and 100. The last two put "--",
            // which starts an ASN.1 comment, inside quoted text, where it must be read as text.
            var text = File.ReadAllText(SampleFile).Replace("(0..100)", "(0 | 10..100)").Replace("(SIZE (0..32))", "(SIZE (0..8 | 32))")
                .Replace("\"State of the unit.\"", "\"State -- up or down.\"").Replace("\"The state of the unit changed.\"", "\"The state changed -- see sampleState.\"");

            var mib = RootMib.FromString(text);

            Assert.Equal(Tree(RootMib.FromMibFileInfo(new FileInfo(SampleFile))), Tree(mib));
            var level = Assert.Single(mib.DataTypes);
            Assert.Equal(new int?[] { 0, 100 }, new[] { level.MinSize, level.MaxSize });
            var name = (MibObjectType)mib.ObjectIdentifierList[2];
            Assert.Equal(new int?[] { 0, 32 }, new[] { name.Syntax.MinSize, name.Syntax.MaxSize });
            Assert.Equal("State -- up or down.", ((MibObjectType)mib.ObjectIdentifierList[3]).Description.Trim());
            Assert.Equal("sampleState", Assert.Single(((MibNotificationType)mib.ObjectIdentifierList[4]).Objects).Name);
        }

        [Fact]
        public void OneLineImportsAndTypesAndObjectIdentifierSyntaxAreRead()
        {
            // The imports are joined onto one line, three type assignments are added around
            // SampleLevel, and sampleState becomes OBJECT IDENTIFIER with write-only access. The
            // search strings assume "\n" line endings in the sample file.
            var text = File.ReadAllText(SampleFile)
                .Replace("IMPORTS\n    MODULE-IDENTITY", "IMPORTS MODULE-IDENTITY").Replace("enterprises\n        FROM SNMPv2-SMI\n    DisplayString\n        FROM", "enterprises FROM SNMPv2-SMI DisplayString FROM")
                .Replace("\nsampleMib MODULE-IDENTITY", "SampleCount ::= Integer32\nSampleText ::= DisplayString\n\nsampleMib MODULE-IDENTITY")
                .Replace("(0..100)\n", "(0..100)\nSampleRate ::= Integer32\n")
                .Replace("SYNTAX INTEGER { up(1), down(2) }\n    MAX-ACCESS read-write", "SYNTAX OBJECT IDENTIFIER\n    MAX-ACCESS write-only");
            // Replace leaves text unchanged when nothing matches, so this check makes a mismatch
            // in the edits above fail here, not later.
            Assert.Contains("IMPORTS MODULE-IDENTITY, OBJECT-TYPE, NOTIFICATION-TYPE, Integer32, enterprises FROM SNMPv2-SMI DisplayString FROM SNMPv2-TC;", text);

            var mib = RootMib.FromString(text);

            Assert.Equal(new[] { "MODULE-IDENTITY", "OBJECT-TYPE", "NOTIFICATION-TYPE", "Integer32", "enterprises", "DisplayString" }, mib.Imports.ImportItems.ToArray());
            // Data types keep file order: the two added before the module identity come first, and
            // SampleRate follows SampleLevel.
            Assert.Equal(new[] { "SampleCount", "SampleText", "SampleLevel", "SampleRate" }, mib.DataTypes.Select(c => c.Name).ToArray());
            Assert.Equal(Tree(RootMib.FromMibFileInfo(new FileInfo(SampleFile))), Tree(mib));
            var state = (MibObjectType)mib.ObjectIdentifierList[3];
            Assert.Equal(new object[] { "OBJECT IDENTIFIER", Access.WriteOnly }, new object[] { state.Syntax.DataType, state.Access });
        }

        [Fact]
        public void AModuleOfManyObjectsIsReadOnTheStackOfAWindowsMainThread()
        {
            // 12000 objects under "many", which is { enterprises 1 }, so the last OID expected is
            // .1.12000.
            var text = "MANY-MIB DEFINITIONS ::= BEGIN\nIMPORTS enterprises\n    FROM SNMPv2-SMI;\nmany OBJECT IDENTIFIER ::= { enterprises 1 }\n"
                + string.Concat(Enumerable.Range(1, 12000).Select(i => "o" + i + " OBJECT IDENTIFIER ::= { many " + i + " }\n")) + "END\n";
            RootMib mib = null;
            // A 1 MB stack (1024 * 1024) is the default for a Windows main thread, so the parse
            // has to fit in it. mib is set on that thread and read only after Join.
            var reader = new System.Threading.Thread(() => mib = RootMib.FromString(text), 1024 * 1024);
            reader.Start();
            reader.Join();

            Assert.Equal(".1.12000", mib.ObjectIdentifierList.Last().Oid);
        }

        [Fact]
        public void WrittenMibReadsBackIntoTheSameTree()
        {
            var mib = RootMib.FromMibFileInfo(new FileInfo(SampleFile));
            // The random name in the temp folder keeps runs apart; the finally block removes the
            // file even when an assertion fails.
            var file = mib.ToFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mib"));
            try
            {
                var again = RootMib.FromMibFileInfo(file);
                Assert.Equal(Tree(mib), Tree(again));
                Assert.Equal(mib.Imports.ToString(), again.Imports.ToString());
                Assert.Equal(mib.DataTypes.Single().ToString(), again.DataTypes.Single().ToString());
                Assert.Equal(new DateTime(2024, 1, 15), again.ModuleIdentity.Revisions.Single().RevisionDate);
            }
            finally
            {
                file.Delete();
            }
        }

        [Fact]
        public void GeneratesMibFromAnnotatedObjectWithOidMap()
        {
            // For each leaf object, the map holds the full OID as key and a DictionaryEntry whose
            // Key is the annotated member and whose Value is the instance that holds it.
            var map = new Dictionary<string, DictionaryEntry>();
            var station = new Station { Organization = "Org" };

            var mib = RootMib.FromSampleObject(station, map);

            // Only the three object types become keys; the identity node .80000.1 does not.
            Assert.Equal(new[] { "1.3.6.1.4.1.80000.1.1", "1.3.6.1.4.1.80000.1.2", "1.3.6.1.4.1.80000.2" }, map.Keys.OrderBy(c => c).ToArray());
            Assert.Equal("Count", ((MemberInfo)map["1.3.6.1.4.1.80000.1.2"].Key).Name);
            Assert.Same(station.Unit, map["1.3.6.1.4.1.80000.1.2"].Value);
            Assert.Same(station, map["1.3.6.1.4.1.80000.2"].Value);
            // The generated module is written to text and parsed again, so what is checked is what
            // a reader would see.
            var back = RootMib.FromString(mib.ToString());
            Assert.Equal(new[] { "telnolio .80000", "unit .80000.1", "unitName .80000.1.1", "unitCount .80000.1.2", "uptime .80000.2" }, Tree(back));
            Assert.Equal("Integer32", ((MibObjectType)back.ObjectIdentifierList[3]).Syntax.DataType);
            Assert.Equal("Org", back.ModuleIdentity.Organization.Trim());
        }

        [Fact]
        public void ImportsSplitPerFrom()
        {
            // Two FROM clauses, the second split across lines, must give one group each.
            var imports = MibImportList.FromString("IMPORTS a, b FROM X-MIB\n  c\n  FROM Y-MIB;");

            Assert.Equal(new[] { "X-MIB: a b", "Y-MIB: c" }, imports.Items.Select(c => c.From + ": " + string.Join(" ", c.Items)).ToArray());
            Assert.Equal(new[] { "a", "b", "c" }, imports.ImportItems.ToArray());
            Assert.Equal(new[] { "a", "b", "c" }, MibImportList.FromString(imports.ToString()).ImportItems.ToArray());
        }

        [Fact]
        public void ValueListSyntaxKeepsItsTypeWhenWrittenBack()
        {
            // The value list spans a line break, and after writing and reading it again the
            // INTEGER type must remain.
            var syntax = MibSyntax.FromString("SYNTAX INTEGER { up(1),\ndown(2) }");
            var again = MibSyntax.FromString(syntax.ToString());

            Assert.Equal("INTEGER", again.DataType);
            Assert.Equal(new[] { "up(1)", "down(2)" }, again.ValueList.Select(c => c.ToString()).ToArray());
        }

        [Fact]
        public void RejectsWhatItCannotReadOrWrite()
        {
            // Reading and writing both depend on the .mib extension.
            Assert.Throws<NotSupportedException>(() => RootMib.FromMibFileInfo(new FileInfo(Path.ChangeExtension(SampleFile, ".txt"))));
            Assert.Throws<NotSupportedException>(() => RootMib.FromMibFileInfo(new FileInfo(SampleFile)).ToFile(Path.Combine(Path.GetTempPath(), "out.txt")));
            // Unit is an ObjectIdentity, not a ModuleIdentity, so it cannot be the root of a
            // module.
            Assert.Throws<NotSupportedException>(() => RootMib.FromSampleObject(new Unit()));
            Assert.Throws<NotSupportedException>(() => RootMib.FromSampleObject(new TwiceNumbered()));
            // A parent that is neither defined before nor imported.
            var text = File.ReadAllText(SampleFile).Replace("{ enterprises 99999 }", "{ nowhere 99999 }");
            Assert.Throws<NotSupportedException>(() => RootMib.FromString(text));
        }
    }
}
