namespace valviRel.Shared.DTO
{
    /// <summary>
    /// Represents the type of appointment on a calendar.
    /// </summary>
    public enum AppointmentType
    {
        /// <summary>
        /// Zero is the default for an unset field, so keep it as None.
        /// </summary>
        None = 0,  // This isn't a recognised AppointmentType, but represents null/unset
        /// <summary>
        /// Values are fixed numbers; never renumber them.
        /// </summary>
        FaceToFace = 1,
        VideoCall = 2,
        Telephone = 3,
        TelephoneOrTelemedicine = 4,
        FaceToFaceFollowUp = 5,
        TelephoneOrTelemedicineFollowUp = 6,
        VirtualAdmin = 7,
        Other = 8,
    }
}
