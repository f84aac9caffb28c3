namespace valviRel.Shared.MedicalRecord
{
    /// <summary>
    /// The required key data of a drug: its VTM id.
    /// </summary>
    public interface IDrugKey
    {
        /// <summary>
        /// The VTM id of the drug.
        /// </summary>
        string VTM { get; }
    }
}
