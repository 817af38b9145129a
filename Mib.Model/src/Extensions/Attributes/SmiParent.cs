/*
 * Marker attribute for the property or field linking to a parent object.
 */
using System;

namespace Mib.Model.Extensions.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SmiParent : Attribute
    {

    }
}
