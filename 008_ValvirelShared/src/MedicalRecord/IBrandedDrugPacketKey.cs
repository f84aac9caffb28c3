namespace valviRel.Shared.MedicalRecord
{
    /// <summary>
    /// The required key data of a branded drug packet: its AMP id.
    /// </summary>
    public interface IBrandedDrugPacketKey
    {
        /// <summary>
        /// The AMP string is the only key, matched against the amp argument of
        /// IDrugProvider.GetBrandedDrugPacket.
        /// </summary>
        string AMP { get; }
    }
}
