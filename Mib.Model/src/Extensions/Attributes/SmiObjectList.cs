/*
 * Marker attribute for a property holding a list of objects.
 */
using System;

namespace Mib.Model.Extensions.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SmiObjectList : Attribute
    {
    }
}
