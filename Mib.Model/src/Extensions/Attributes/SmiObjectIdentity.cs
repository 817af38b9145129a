/*
 * Attribute naming an object identity with its object id, status, description and reference.
 * TypeId returns the id, which ObjectIdentity casts back to int.
 */
using System;
using Mib.Model.Enums;

namespace Mib.Model.Extensions.Attributes
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class)]
    public class SmiObjectIdentity : Attribute
    {
        public override object TypeId
        {
            get { return oid; }
        }
        public string Name { get; set; }
        private int oid;
        private Status _status;
        public Status Status
        {
            get { return _status; }
        }

        [SmiDescription]
        public virtual string Description { get; set; }

        [SmiReference]
        public virtual string Reference { get; set; }

        /// <summary>
        /// Without a status argument, Status keeps the enum's default value.
        /// </summary>
        public SmiObjectIdentity(string name, int objectId)
        {
            Name = name;
            oid = objectId;
        }

        public SmiObjectIdentity(string name, int objectId, Status status):this(name,objectId)
        {
            _status = status;
        }
    }
}
