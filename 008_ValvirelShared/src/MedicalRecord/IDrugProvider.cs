/*
 * Looks up a drug, a drug packet or a branded drug packet by its VTM, VMP or AMP id.
 */
namespace valviRel.Shared.MedicalRecord
{
    public interface IDrugProvider
    {
        IDrug GetDrug(string vtm);
        IDrugPacket GetDrugPacket(string vmp);
        IBrandedDrugPacket GetBrandedDrugPacket(string amp);
    }
}
