using System.Collections.Generic;

namespace Mib.Model
{
    /// <summary>
    /// Reuses the notification-type parser and writer by swapping the keyword, since both
    /// constructs share the same properties.
    /// </summary>
    public class MibObjectGroup : MibNotificationType
    {
        public MibObjectGroup()
        { }

        private MibObjectGroup(MibNotificationType parentBase)
        {
            Name = parentBase.Name;
            ObjectId = parentBase.ObjectId;
            // The object list is shared with the parsed instance, not copied.
            Objects = parentBase.Objects;
            Status = parentBase.Status;
            Description = parentBase.Description;
            Reference = parentBase.Reference;
            Parent = parentBase.Parent;
        }

        /// <summary>
        /// Represents the object-group as its defining MIB string.
        /// </summary>
        /// <returns>The string representing the object-group.</returns>
        public override string ToString()
        {
            // Replaces every occurrence, including any inside the description or reference text.
            return base.ToString().Replace("NOTIFICATION-TYPE", "OBJECT-GROUP");
        }

        /// <summary>
        /// Will instantiate a object-group from its defining MIB string.
        /// </summary>
        /// <param name="mibNotificationType">A string containing a "OBJECT-GROUP" definition.</param>
        /// <param name="parentIdentifiers">A list of identifier the passed notification-type might be the child of.</param>
        /// <returns>The OBJECT-GROUP as defined.</returns>
        public static MibObjectGroup FromString(string mibNotificationType, IEnumerable<MibObjectIdentifier> parentIdentifiers)
        {
            // The leading space limits the swap to the keyword after the name; a definition with
            // the keyword at line start or after a tab is not rewritten and parsing throws.
            return new MibObjectGroup(MibNotificationType.FromString(mibNotificationType.Replace(" OBJECT-GROUP", " NOTIFICATION-TYPE"), parentIdentifiers));
        }
    }
}
