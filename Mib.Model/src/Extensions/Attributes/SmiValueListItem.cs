/*
 * Field attribute pairing a name with an integer value; only the constructor sets them.
 */
namespace Mib.Model.Extensions.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.Field)]
    public class SmiValueListItem : Attribute
    {
        public string Name { get; private set; }
        public int Value { get; private set; }

        public SmiValueListItem(string name, int value)
        {
            Name = name;
            Value = value;
        }
    }
}
