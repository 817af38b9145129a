/*
 * Marker attribute for the property holding a module's contact information.
 */
using System;

namespace Mib.Model.Extensions.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SmiContactInfo : Attribute
    {
    }
}
