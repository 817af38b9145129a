/*
 * Field attribute carrying the text GetMibTitle returns for an enum member in place of its name.
 */
using System;

namespace Mib.Model.Extensions.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class MibTitleAttribute : Attribute
    {
        public string Title { get; set; }
        public MibTitleAttribute(string title)
        {
            Title = title;
        }
    }
}
