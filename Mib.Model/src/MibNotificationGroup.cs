using System;
using System.Collections.Generic;

namespace Mib.Model
{
    /// <summary>
    /// MIB notification group.
    /// </summary>
    public class MibNotificationGroup : MibNotificationType
    {
        #region Constructors
        
        /// <summary>
        /// Creates a new instance of MibNotificationGroup.
        /// </summary>
        public MibNotificationGroup()
        {
        }

        /// <summary>
        /// Creates a new instance of MibNotificationGroup with values from a existing MibNotificationType.
        /// </summary>
        /// <param name="parentBase">Parent base</param>
        private MibNotificationGroup(MibNotificationType parentBase)
        {
            // Only these fields are copied from the parsed notification type; the object itself
            // keeps the group type so ToString swaps the keywords back.
            Name = parentBase.Name;
            ObjectId = parentBase.ObjectId;
            Objects = parentBase.Objects;
            Status = parentBase.Status;
            Description = parentBase.Description;
            Reference = parentBase.Reference;
            Parent = parentBase.Parent;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Returns a string building new MIB.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The group is written as a notification type with its keywords swapped back, the
            // reverse of the swap made in FromString.
            string val = base.ToString().Replace("NOTIFICATION-TYPE", "NOTIFICATION-GROUP").Replace("OBJECTS", "NOTIFICATIONS");

            return val;
        }

        #endregion
            
        #region Methods

        /// <summary>
        /// Gets a MibNotificationGroup from a given string block.
        /// </summary>
        /// <param name="mibNotificationGroup">Copy of a string block of a MIB notification group.</param>
        /// <param name="parentIdentifiers">List of parent identifiers.</param>
        /// <returns>MibNotificationGroup instance</returns>
        public static MibNotificationGroup FromString(string mibNotificationGroup, IEnumerable<MibObjectIdentifier> parentIdentifiers) { return new MibNotificationGroup(MibNotificationType.FromString(mibNotificationGroup.Replace(" NOTIFICATION-GROUP", " NOTIFICATION-TYPE").Replace("NOTIFICATIONS ", "OBJECTS "), parentIdentifiers)); }

        #endregion
    }
}
