namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// What is left this month of the limited messaging features (SMS attachments, patient
    /// responses); null is unknown or unlimited.
    /// </summary>
    public sealed record FeatureLimit(int? SmsAttachmentsRemaining, int? SmsPatientResponseRemaining)
    {
        public static FeatureLimit Empty { get; } = new FeatureLimit(null, null);

        public bool AreSameContent(FeatureLimit other) => Equals(other);
    }
}
