/*
 * Marker attribute for the property holding a module's organization.
 */
using System;

namespace Mib.Model.Extensions.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SmiOrganization : Attribute
    {
    }
}
