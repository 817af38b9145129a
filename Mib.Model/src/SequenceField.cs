using System;

namespace Mib.Model
{
    public class SequenceField
    {
        public SequenceField()
        {
            Name = Type = string.Empty;
        }

        /// <summary>
        /// Splits one SEQUENCE entry such as "ifIndex InterfaceIndex" at its first space or tab into Name
        /// and Type, after trimming and removing any trailing comment.
        /// </summary>
        private SequenceField(string sequenceItemBlock)
            : this()
        {
            var srl_ = sequenceItemBlock.TrimStart(SmiKeywords.StartEndTrim).TrimEnd(SmiKeywords.StartEndTrim);
            var commentIndex = srl_.IndexOf("--");
            if (commentIndex != -1)
            {
                srl_ = srl_.Remove(commentIndex);
            }

            var space = srl_.IndexOfAny(new[] { ' ', '\t' });

            // An entry with no space or tab gives an index of -1, and Substring throws.
            Name = srl_.Substring(0, space).Trim();
            Type = srl_.Substring(space).Trim();

            // Either part being empty is rejected.
            if (string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(Type))
            {
                throw new NotSupportedException();
            }
        }

        public string Name { get; set; }

        public string Type { get; set; }

        public override string ToString()
        {
            return Name + "               " + Type;
        }

        public static SequenceField FromString(string sequenceItemBlock)
        {
            return new SequenceField(sequenceItemBlock);
        }
    }
}
