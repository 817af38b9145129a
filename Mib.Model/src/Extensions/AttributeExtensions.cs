/*
 * Maps enum values to their MibTitle text and back. GetMibTitle reads the attribute from the enum
 * field. The two reverse lookups call it on each candidate member and return the first whose title
 * equals the given string.
 */
using System;
using System.Linq;
using System.Reflection;
using Mib.Model.Enums;
using Mib.Model.Extensions.Attributes;

namespace Mib.Model.Extensions
{
    /// <summary>
    /// Contains extension methods for reading and resolving the MibTitle attribute of enum values.
    /// </summary>
    public static class AttributeExtensions
    {
        public static string GetMibTitle(this Enum obj)
        {
            if (obj == null) return string.Empty;
            // ToString gives the member name for a defined value. An undefined or combined value
            // yields text that is no field name, so fi is null and that text is returned as is.
            FieldInfo fi = obj.GetType().GetField(obj.ToString());

            MibTitleAttribute attrib = null;

            if (fi != null)
            {

                attrib = fi.GetCustomAttributes(typeof(MibTitleAttribute), false).Cast<MibTitleAttribute>().
                    FirstOrDefault();
            }

            if (attrib == null) return obj.ToString();

            return attrib.Title;
        }
        /// <summary>
        /// Comparison is ordinal and case-sensitive, and members are tried in the listed order, so
        /// if two share a title the earlier one wins. A title matching none throws.
        /// </summary>
        public static Access GetAccessByMibTitle(this string title)
        {
            if (Access.AccessibleFoNotify.GetMibTitle() == title) return Access.AccessibleFoNotify;
            if (Access.NotAccessible.GetMibTitle() == title) return Access.NotAccessible;
            if (Access.ReadCreate.GetMibTitle() == title) return Access.ReadCreate;
            if (Access.ReadOnly.GetMibTitle() == title) return Access.ReadOnly;
            if (Access.ReadWrite.GetMibTitle() == title) return Access.ReadWrite;
            if (Access.WriteOnly.GetMibTitle() == title) return Access.WriteOnly;
            
            throw new Exception("Title: " + title + " is not present in Access enum");
            
        }
        /// <summary>
        /// Same scheme as the Access lookup; only these five members can be returned.
        /// </summary>
        public static Status GetStatusByMibTitle(this string title)
        {
            if (Status.Current.GetMibTitle() == title) return Status.Current;
            if (Status.Deprecated.GetMibTitle() == title) return Status.Deprecated;
            if (Status.Mandatory.GetMibTitle() == title) return Status.Mandatory;
            if (Status.Obsolete.GetMibTitle() == title) return Status.Obsolete;
            if (Status.Optional.GetMibTitle() == title) return Status.Optional;

            throw new Exception("Title: " + title + " is not present in Status enum");
        }
    }
}
