/*
 * Identifies a user group on a patient thread, with equality and hashing by Id only, and uses its
 * GroupType to say where it may be used. CanBeUserGroupFolder and CanBeAssignedTickets differ only
 * for ToAssign, which can take tickets but cannot be a folder. Both reject FailedDeliveryReceipts,
 * with a warning, and PatientSingleResponse, and both accept every other type, including None.
 */
using System;
using System.Diagnostics;
using Serilog;

namespace valviRel.ServiceLayer.Entities
{
    [DebuggerDisplay("{DebugDisplay}")]
    public class PatientThreadUserGroup : IEquatable<PatientThreadUserGroup>
    {
        public string DebugDisplay => $"{Name} - ({Id})";
        public bool Equals(PatientThreadUserGroup other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // string.Equals is ordinal and case-sensitive, and treats two null Ids as equal.
            return string.Equals(Id, other.Id);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (obj.GetType() != this.GetType())
                return false;

            return Equals((PatientThreadUserGroup)obj);
        }

        public override int GetHashCode() => Id.GetHashCode();

        public static bool operator ==(PatientThreadUserGroup left, PatientThreadUserGroup right) => Equals(left, right);

        public static bool operator !=(PatientThreadUserGroup left, PatientThreadUserGroup right) => !Equals(left, right);

        public PatientThreadUserGroup(string id, string name, UserGroupType groupType)
        {
            Id = id;
            Name = name;
            GroupType = groupType;
        }

        public string Id { get; }
        public string Name { get; }
        public UserGroupType GroupType { get; }

        /// <summary>
        /// Example: a Team group gives true; ToAssign and PatientSingleResponse give false.
        /// </summary>
        public bool CanBeUserGroupFolder() {
            switch (GroupType) {
                case UserGroupType.FailedDeliveryReceipts:
                Log.Warning("Should not reach here: All FailedDeliveryReceipts user group should be archived");
                return false;
                case UserGroupType.PatientSingleResponse:
                case UserGroupType.ToAssign:
                return false;
                default:
                return true;
            }
        }

        /// <summary>
        /// Unlike CanBeUserGroupFolder, ToAssign falls to the default branch here and returns true.
        /// </summary>
        public bool CanBeAssignedTickets(){
            switch (GroupType)
            {
                case UserGroupType.FailedDeliveryReceipts:
                    Log.Warning("Should not reach here: No tickets should be assigned to FailedDeliveryReceipts user group");
                    return false;
                case UserGroupType.PatientSingleResponse:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Values are explicit so stored numbers keep their meaning. None is 0, so an unset value
        /// reaches the default branches above and counts as allowed.
        /// </summary>
        public enum UserGroupType
        {
            None = 0, 
            Team = 1, 
            [Obsolete("This is a deprecated user group")] FailedDeliveryReceipts = 2, 
            Florey = 3,
            PatientSingleResponse = 4,
            ToAssign = 5,
            DefaultRoles = 6,
            PracticeGroupTeams = 7
        };
    }
}
