/*
 * Marker attribute for description properties, with no data of its own.
 */
using System;

namespace Mib.Model.Extensions.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SmiDescription : Attribute
    {
    }
}
