namespace Valvirel.PatientMessaging.PublicDto
{
    /// <summary>
    /// Defines the availability state of a provider for patient messaging. E.g. <see cref="Blocked"/>, <see cref="Available"/>
    /// </summary>
    public enum FloreyAvailabilityState
    {
        /// <summary>
        /// None is zero, so an unset value reads as None, not Available.
        /// </summary>
        None = 0,
        Available,
        ComingSoon,
        Blocked,
        AvailableForTestPatient,
    }
}
