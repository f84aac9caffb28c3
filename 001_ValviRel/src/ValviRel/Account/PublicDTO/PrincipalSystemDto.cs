namespace Valvirel.Account.PublicDto
{
    /// <summary>
    /// Primary Care system, or ALTATEC/SystmOne
    /// </summary>
    public enum PrincipalSystemDto
    {
        /// <summary>
        /// Numbering starts at 1, so default(PrincipalSystemDto) is 0 and matches no member.
        /// </summary>
        Altatec = 1,
        SystmOne = 2,
        Vision = 3,
    }
}
