using System;

namespace valviRel.Shared.DTO
{
    /// <summary>
    /// Groups of users to whom a <see cref="PatientThread"/> can be assigned
    /// </summary>
    public class PatientThreadUserGroup
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Nullable, so a group without a type is distinct from None.
        /// </summary>
        public UserGroupType? GroupType { get; set; }

        /// <summary>
        /// Values are implicit and follow declaration order (None = 0, Team = 1, and so on).
        /// Inserting or reordering members renumbers everything after that point.
        /// </summary>
        public enum UserGroupType
        {
            None,
            Team,

            [Obsolete("This is a deprecated user group")]
            FailedDeliveryReceipts,
            Florey,

            /// <summary>
            /// Please avoid using this
            /// </summary>
            PatientSingleResponse,

            /// <summary>
            /// Please avoid using this
            /// </summary>
            ToAssign,
            DefaultRoles,
            PracticeGroup
        }
    }
}
