/*
 * Marker attribute for reference-text properties, carrying no data.
 */
using System;

namespace Mib.Model.Extensions.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SmiReference : Attribute
    {
    }
}
