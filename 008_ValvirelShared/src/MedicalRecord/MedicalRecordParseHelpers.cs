namespace valviRel.Shared.MedicalRecord
{
    public static class MedicalRecordParseHelpers
    {
        /// <summary>
        /// "M"/"Male" and "F"/"Female" in any case; anything else, null included, is Unknown.
        /// </summary>
        public static Gender TryParseGender(string sex)
        {
            switch (sex?.Trim().ToUpperInvariant())
            {
                case "M":
                case "MALE":
                    return Gender.Male;
                case "F":
                case "FEMALE":
                    return Gender.Female;
                default:
                    return Gender.Unknown;
            }
        }
    }
}
