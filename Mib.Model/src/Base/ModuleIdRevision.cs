/*
 * Holds one module revision, a date and a description, each property tagged with an Smi marker
 * attribute.
 */
using System;
using Mib.Model.Extensions.Attributes;

namespace Mib.Model.Base
{
    [SmiModuleIdRevision]
    public class ModuleIdRevision
    {
        [SmiDateTime]
        public virtual DateTime RevisionDate { get; set; }
        [SmiDescription]
        public virtual string Description { get; set; }

    }
}
