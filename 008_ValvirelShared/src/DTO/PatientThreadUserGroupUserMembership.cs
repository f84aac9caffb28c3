namespace valviRel.Shared.DTO
{
    /// <summary>
    /// useful for checking the state of a particular user for a given user group
    /// </summary>
    public class PatientThreadUserGroupUserMembership : PatientThreadUserGroup
    {
        /// <summary>
        /// if current user is member or not
        /// </summary>
        public bool? CurrentUserIsMember { get; set; }
        
        /// <summary>
        /// if the user has confirmed membership or not
        /// </summary>
        public bool? UserHasConfirmedMembership { get; set; }
    }
}
