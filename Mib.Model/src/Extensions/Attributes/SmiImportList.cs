/*
 * Marker attribute for a field that holds a module's import list.
 */
using System;

namespace Mib.Model.Extensions.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SmiImportList : Attribute
    {
    }
}
