/*
 * Marker attribute for the property or field holding an object id.
 */
using System;

namespace Mib.Model.Extensions.Attributes
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class SmiObjectId : Attribute
    {
    }
}
