/*
 * Abstract base for a module's identity: last-update time, organization, contact, description and
 * a revision list, each tagged with a matching Smi attribute. Subclasses must supply LastUpdated.
 * Every instance starts with one import of enterprises from SNMPv2-SMI and a fixed Oid.
 */
using System;
using System.Collections.Generic;
using Mib.Model.Extensions.Attributes;

namespace Mib.Model.Base
{
    /// <summary>
    /// Marks the module as "telnolio" under "enterprises"; with no object id given, the attribute's
    /// TypeId stays at its default 80000.
    /// </summary>
    [SmiModuleIdentity("telnolio", "enterprises")]
    public abstract class ModuleIdentity
    {
        public const string RootOid = "1.3.6.1.4.1";
        [SmiLastUpdate]
        public abstract DateTime? LastUpdated { get; set; }
        [SmiOrganization]
        public virtual string Organization { get; set; }
        [SmiContactInfo]
        public virtual string ContactInfo { get; set; }
        [SmiDescription]
        public virtual string Description { get; set; }
        /// <summary>
        /// Revisions has no setter; callers add to the list this getter returns, which is created
        /// once per instance.
        /// </summary>
        [SmiModuleIdRevision]
        public List<ModuleIdRevision> Revisions
        {
            get { return _revisionsList; }
        }
        
        private List<ModuleIdRevision> _revisionsList = new List<ModuleIdRevision>();
        [SmiImportList]
        public readonly MibImportList ImportList = new MibImportList
        {
            Items = new List<MibImport>
                        {new MibImport
                             {
                                 Items = new[] {"enterprises"},
                                 From = "SNMPv2-SMI"
                             }
                        }
        };
        /// <summary>
        /// Oid is RootOid followed by .80000, the same number the class attribute leaves as its
        /// TypeId. The two are separate literals, so editing one does not change the other.
        /// </summary>
        public readonly string Oid = "1.3.6.1.4.1.80000";
        protected ModuleIdentity()
        { }
    }
}
