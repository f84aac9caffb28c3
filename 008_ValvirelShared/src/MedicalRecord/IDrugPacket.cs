namespace valviRel.Shared.MedicalRecord
{
    /// <summary>
    /// A pharmaceutical drug packet (e.g. "Aspirin 300mg tablets 30 tablet").
    /// </summary>
    public interface IDrugPacket : IDrugPacketKey
    {
        /// <summary>
        /// The parent drug to which the packet belongs (e.g. "Aspirin 300mg tablets").
        /// </summary>
        IDrug ParentDrug { get; }
    }
}
