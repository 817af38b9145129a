/*
 * Attribute describing an object type: name, object id, status, access, syntax, reference and
 * description. Each constructor chains toward the two-argument one and adds one setting, and
 * TypeId exposes the id.
 */
using System;
using Mib.Model.Enums;

namespace Mib.Model.Extensions.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SmiObjectType : Attribute
    {
        public string Name { get; set; }
        private int oid;
        private Status _status;
        private Access _access;
        public Status Status
        {
            get { return _status; }
        }
        public Access Access
        {
            get { return _access; }
        }

        [SmiReference]
        public virtual string Reference { get; set; }
        /// <summary>
        /// The default syntax is OCTET STRING limited to 0..255. Syntax has no setter, so only the
        /// five-argument constructor replaces it.
        /// </summary>
        private SmiSyntax _syntax = new SmiSyntax("OCTET STRING") { MinValue = 0, MaxValue = 255 };
        public SmiSyntax Syntax
        {
            get { return _syntax; }
        }
        public string Description { get; set; }
        /// <summary>
        /// The getter reads through TypeId and the setter writes the same field, so ObjectId and
        /// TypeId always agree.
        /// </summary>
        public int ObjectId { get { return (int)TypeId; } set { oid = value; } }
        public SmiObjectType(string name, int objectId)
        {
            Name = name;
            oid = objectId;
        }

        public SmiObjectType(string name, int objectId, Status status):this(name,objectId)
        {
            _status = status;
        }

        public SmiObjectType(string name, int objectId, Status status, Access access):this(name,objectId,status)
        {
            _access = access;
        }

        /// <summary>
        /// Status keeps the enum's default value here.
        /// </summary>
        public SmiObjectType(string name, int objectId, Access access):this(name,objectId)
        {
            _access = access;
        }

        public SmiObjectType(string name, int objectId, Status status, Access access, SyntaxDefaultType syntax)
            : this(name, objectId, status, access)
        {
            // The new syntax takes its type from the enum's MibTitle and leaves MinValue and
            // MaxValue null, dropping the 0..255 range.
            _syntax = new SmiSyntax(syntax.GetMibTitle());
        }

        public override object TypeId
        {
            get { return oid; }
        }
    }
}
