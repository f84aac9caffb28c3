namespace valviRel.Shared.MedicalRecord
{
    /// <summary>
    /// A branded drug packet (e.g. "Elevit 1 Tablet").
    /// </summary>
    public interface IBrandedDrugPacket : IBrandedDrugPacketKey
    {
        /// <summary>
        /// Links the branded packet (AMP) to its generic packet (VMP).
        /// </summary>
        IDrugPacket DrugPacket { get; }
    }
}
