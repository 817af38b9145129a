using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace GalvoRia.Common.Enums.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Returns the display title of an enum value, its Description, falling back to the member
        /// name when it has none.
        /// </summary>
        public static string GetTitle(this Enum obj)
        {
            FieldInfo fi = obj.GetType().GetField(obj.ToString());
            DescriptionAttribute attrib = fi == null ? null : fi.GetCustomAttributes(typeof(DescriptionAttribute), false).Cast<DescriptionAttribute>().FirstOrDefault();
            return attrib == null ? obj.ToString() : attrib.Description;
        }
    }
}
