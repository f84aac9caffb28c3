namespace valviRel.Shared.MedicalRecord
{
    /// <summary>
    /// The required key data of a drug packet: its VMP id.
    /// </summary>
    public interface IDrugPacketKey
    {
        /// <summary>
        /// The VMP string is the key passed to IDrugProvider.GetDrugPacket.
        /// </summary>
        string VMP { get; }
    }
}
