namespace valviRel.Shared.MedicalRecord
{
    /// <summary>
    /// A pharmaceutical drug (e.g. "Aspirin 300mg tablets").
    /// </summary>
    public interface IDrug : IDrugKey
    {
        /// <summary>
        /// The human-readable name of the drug (e.g. "Aspirin 300mg tablets").
        /// </summary>
        string Name { get; }
    }
}
