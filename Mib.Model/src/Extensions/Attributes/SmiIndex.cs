/*
 * Marker attribute for fields, with no data of its own.
 */
using System;

namespace Mib.Model.Extensions.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SmiIndex : Attribute
    {
    }
}
