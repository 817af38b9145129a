/*
 * Marker attribute usable on revision classes, fields and properties.
 */
using System;

namespace Mib.Model.Extensions.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class)]
    public class SmiModuleIdRevision : Attribute
    {
    }
}
